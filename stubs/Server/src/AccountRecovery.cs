// Stand-in part: the recovery e-mail (read, and set after a code) and the forgotten-password steps (code, then a new
// password) as AccountRecoveryClient sends them, against the e-mail each account keeps here. No mail is sent: the
// stand-in's log shows each mail as a mail stand-in would, with its code. In memory only.
using System.Security.Cryptography;
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>A code sent to an address: for a new recovery e-mail (Binding) or for a password reset.</summary>
public sealed record RecoveryChallenge(Guid Player, string Email, string Code, DateTimeOffset Expires, bool Binding);

public sealed partial class Store
{
    const int ChallengeSeconds = 600, ResendSeconds = 60;
    readonly Dictionary<Guid, string> _emails = [];
    readonly Dictionary<Guid, RecoveryChallenge> _challenges = [];
    readonly Dictionary<string, (Guid Player, DateTimeOffset Expires)> _resets = [];

    static IResult Refused(string code, int status = StatusCodes.Status400BadRequest) => Results.Json(new AccountError(code, code), statusCode: status);

    public AccountRecoveryEmail RecoveryEmail(Account me) =>
        new(true, _emails.TryGetValue(me.Id, out var email) ? AccountRecoveryInput.MaskEmail(email) : null, true);

    /// <summary>Sends a code to the address to be set, once the player's password is confirmed.</summary>
    public IResult RequestEmail(Account me, RequestRecoveryEmail input, ILogger mail)
    {
        if (AccountRecoveryInput.Email(input.Email) is not { } email) return Refused("wrong_email");
        if (string.IsNullOrEmpty(input.Password)) return Refused("password_required");
        if (input.Password != me.Password) return Refused("invalid_password");
        if (_emails.Any(p => p.Key != me.Id && p.Value == email)) return Refused("email_in_use", StatusCodes.Status409Conflict);
        return Results.Ok(Challenge(me, email, true, mail));
    }

    /// <summary>Sends a reset code to the account that keeps this address; for an address none keeps, no mail goes.</summary>
    public IResult RequestReset(RequestPasswordRecovery input, ILogger mail)
    {
        if (AccountRecoveryInput.Email(input.Email) is not { } email) return Refused("wrong_email");
        if (_emails.FirstOrDefault(p => p.Value == email).Key is var id && Find(id) is { } account)
            return Results.Ok(Challenge(account, email, false, mail));
        mail.LogInformation("Mail to {Email}: not sent, no account keeps this address.", email);
        return Results.Ok(new AccountRecoveryChallenge(Guid.NewGuid(), ChallengeSeconds, ResendSeconds));
    }

    AccountRecoveryChallenge Challenge(Account account, string email, bool binding, ILogger mail)
    {
        var challenge = new RecoveryChallenge(account.Id, email, RandomNumberGenerator.GetInt32(100_000_000).ToString("D8"),
            DateTimeOffset.UtcNow.AddSeconds(ChallengeSeconds), binding);
        var id = Guid.NewGuid();
        _challenges[id] = challenge;
        mail.LogInformation("Mail to {Email}: Alsatix {Purpose} code for {UserName}: {Code} (valid {Minutes} minutes).",
            email, binding ? "recovery e-mail" : "password reset", account.UserName, challenge.Code, ChallengeSeconds / 60);
        return new(id, ChallengeSeconds, ResendSeconds);
    }

    /// <summary>Takes a right, unexpired code once; null with the refusal otherwise.</summary>
    RecoveryChallenge? Proved(VerifyRecoveryCode input, bool binding, Guid? player, out IResult refusal)
    {
        refusal = Refused("invalid_code");
        if (!_challenges.TryGetValue(input.ChallengeId, out var challenge) || challenge.Binding != binding || player is { } id && challenge.Player != id)
            return null;
        if (challenge.Expires < DateTimeOffset.UtcNow)
        {
            _challenges.Remove(input.ChallengeId);
            refusal = Refused("code_expired");
            return null;
        }
        if (AccountRecoveryInput.Code(input.Code) != challenge.Code) return null;
        _challenges.Remove(input.ChallengeId);
        return challenge;
    }

    public IResult VerifyEmail(Account me, VerifyRecoveryCode input)
    {
        if (Proved(input, true, me.Id, out var refusal) is not { } challenge) return refusal;
        _emails[me.Id] = challenge.Email;
        return Results.NoContent();
    }

    public IResult VerifyReset(VerifyRecoveryCode input)
    {
        if (Proved(input, false, null, out var refusal) is not { } challenge) return refusal;
        var token = NewToken();
        _resets[token] = (challenge.Player, DateTimeOffset.UtcNow.AddSeconds(ChallengeSeconds));
        return Results.Ok(new AccountRecoveryGrant(token, ChallengeSeconds));
    }

    public IResult CompleteReset(CompletePasswordRecovery input)
    {
        if (!_resets.TryGetValue(input.ResetToken, out var reset) || reset.Expires < DateTimeOffset.UtcNow || Find(reset.Player) is not { } account)
            return Refused("code_expired");
        if (!AccountPasswordRules.Valid(input.Password)) return Refused("invalid_password");
        _resets.Remove(input.ResetToken);
        account.Password = input.Password;
        return Results.Ok(new PasswordRecoveryCompleted(account.UserName));
    }
}

public static class AccountRecoveryRoutes
{
    const string Recovery = "api/v1/account/recovery", Email = "api/v1/account/recovery-email";

    public static void Map(WebApplication app, Store store)
    {
        var mail = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Alsatix.Server.Mail");
        app.MapGet(Recovery, () => Results.Ok(new AccountRecoveryAvailability(true)));
        app.MapPost(Recovery, (RequestPasswordRecovery input) => store.Locked(() => store.RequestReset(input, mail)));
        app.MapPost(Recovery + "/verify", (VerifyRecoveryCode input) => store.Locked(() => store.VerifyReset(input)));
        app.MapPost(Recovery + "/complete", (CompletePasswordRecovery input) => store.Locked(() => store.CompleteReset(input)));
        app.MapGet(Email, (HttpContext http) => store.Serve(http, me => Results.Ok(store.RecoveryEmail(me))));
        app.MapPost(Email, (HttpContext http, RequestRecoveryEmail input) => store.Serve(http, me => store.RequestEmail(me, input, mail)));
        app.MapPost(Email + "/verify", (HttpContext http, VerifyRecoveryCode input) => store.Serve(http, me => store.VerifyEmail(me, input)));
    }
}
