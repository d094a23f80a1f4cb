using System;
using System.Linq;
using System.Globalization;
using System.Text;

namespace Alsatix.Contracts;

/// One visible number comes from immutable storage identity. Keeping this
/// pure lets every client and test agree on spoken digits and search input.
public static class PublicPlayerNumber
{
    public static string Format(long number)=>number<=0?string.Empty:number.ToString(CultureInfo.InvariantCulture);

    public static string Spoken(long number)=>string.Join("، ",Format(number).Select(c=>c.ToString()));

    public static string NormalizeLookup(string input)
    {
        var digits=new StringBuilder();
        foreach(var c in input)
        {
            if(char.IsWhiteSpace(c))
                continue;
            if(c is >='0'and<='9')
                digits.Append(c);
            else if(c is>='\u0660'and<='\u0669')
                digits.Append((char)('0'+c-'\u0660'));
            else if(c is>='\u06F0'and<='\u06F9')
                digits.Append((char)('0'+c-'\u06F0'));
            else
                return input.Trim();
        }
        return digits.ToString();
    }
}
