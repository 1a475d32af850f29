using System;
using System.Text.RegularExpressions;

/// <Summary> A string matching class (which uses regular expressions with wildcard characters *,?) </Summary>
internal class WildcardRegex : Regex
{
    /// <Summary> Initializes a new instance of the WildcardRegex class. </Summary>
    /// <Param name="pattern"> A string which can contain the wildcards *,? </Param>
    public WildcardRegex(string pattern) : base(WildcardToPattern(pattern))
    {
    }

    /// <Summary> Initializes a new instance of the WildcardRegex class. </Summary>
    /// <Param name="pattern"> A string which can contain the wildcards *,? </Param>
    /// <Param name="options"> A set of RegularExpressionOptions </Param>
    public WildcardRegex(string pattern, RegexOptions options) : base(WildcardToPattern(pattern), options)
    {
    }

     /// <Summary> Transforms the input text into a regular expression string (by escaping \ and treating *,? as wildcard characters) </Summary>
    public static string WildcardToPattern(string input)
    {
        // Regex.Escape turns ? and * into \? and \*, so replacing those escaped forms restores
        // them as wildcards while every other metacharacter stays literal. The anchors force a
        // whole-string match, e.g. "ab*" becomes "^ab.*$".
        return @"^" + Escape(input).Replace(@"\?", ".").Replace(@"\*", ".*") + @"$";
	}
}
