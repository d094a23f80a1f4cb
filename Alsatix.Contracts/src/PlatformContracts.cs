/*
 * Shared account contracts plus validation helpers for recovery input. Email trims an address and
 * requires it to parse exactly. It limits the local part to plain ASCII, converts the domain to
 * ASCII labels and returns the lowercased result, or null on any failure. Code accepts eight
 * digits, including Eastern Arabic digits.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record PasswordRecoveryCompleted(string UserName);

public static class AccountPasswordRules
{
    public const int MinimumLength = 6, MaximumLength = 128;
    /// <summary>
    /// Null, or a length outside 6 to 128, gives false.
    /// </summary>
    public static bool Valid([System.Diagnostics.CodeAnalysis.NotNullWhen(true)]string password)
        => password?.Length is >= MinimumLength and <= MaximumLength;
}

public static class AccountRecoveryInput
{
    public const int CodeLength = 8;
    public static bool ValidPassword([System.Diagnostics.CodeAnalysis.NotNullWhen(true)]string password)
        => AccountPasswordRules.Valid(password);

    public static string? Email(string? value)
    {
        var s=value?.Trim();
        if(s==null||s.Length is<3 or >254||s.Any(char.IsControl)
            ||!System.Net.Mail.MailAddress.TryCreate(s,out var m)
            ||m.Address!=s)return null;
        // The local part runs up to the last '@'.
        var t=s.LastIndexOf('@');var local=s[..t];
        if(local.Length>64||local.Any(c=>c>127||char.IsWhiteSpace(c)||c=='"'||c=='\\'))return null;
        string domain;
        // GetAscii throws ArgumentException on an invalid domain, which becomes null here.
        try{domain=new System.Globalization.IdnMapping().GetAscii(s[(t+1)..]).ToLowerInvariant();}
        catch(ArgumentException){return null;}
        // Every dot-separated label must be 1 to 63 letters, digits or hyphens, with no hyphen at
        // either end.
        if(!domain.Contains('.')||domain.StartsWith('.')||domain.EndsWith('.')
            ||domain.Split('.').Any(label=>label.Length is>63 or 0||label.StartsWith('-')||label.EndsWith('-')
                ||label.Any(c=>!char.IsAsciiLetterOrDigit(c)&&c!='-')))return null;
        var normalized=local.ToLowerInvariant()+"@"+domain;
        // The length is checked again because ASCII conversion can lengthen the domain.
        return normalized.Length<=254?normalized:null;
    }

    public static string? Code(string? value)
    {
        var s=value?.Trim();if(s?.Length!=CodeLength)return null;
        // Both Eastern Arabic digit ranges map to ASCII, so "۱۲۳۴۵۶۷۸" becomes "12345678".
        var digits=s.Select(c=>c is>='۰'and<='۹'?(char)('0'+c-'۰'):c is>='٠'and<='٩'?(char)('0'+c-'٠'):c).ToArray();
        return digits.All(char.IsAsciiDigit)?new(digits):null;
    }

    public static string MaskEmail(string value)
    {
        var t=value.LastIndexOf('@');
        return value[..1]+"•••"+value[t..];
    }
}

public sealed record AccountPrivacyPreferences(long Version,bool ShowPresence,bool AllowCouncilInvites,bool AllowSeatInvites=true);
public sealed record AccountPrivacyUpdate(long ExpectedVersion,bool ShowPresence,bool AllowCouncilInvites,bool? AllowSeatInvites=null);
public sealed record AccountDeviceLabel(string Name);
public sealed record AccountDeviceSession(Guid Id,string Name,DateTimeOffset SignedInAt,DateTimeOffset RefreshedAt,bool Current);
public sealed record AccountSecurityView(AccountPrivacyPreferences Privacy,IReadOnlyList<AccountDeviceSession> Sessions);

public sealed record AppleCoinProduct(string ProductId,long Diamonds,long Gold);
