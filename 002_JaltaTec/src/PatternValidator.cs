/*
 * Checks whether a string contains six hyphen-separated two-character alphanumeric groups.
 */
using System.Text.RegularExpressions;

internal static class PatternValidator
{
    public static bool MatchesPattern(string str)
    {
        // The pattern is unanchored, so a match inside longer text counts.
        return Regex.IsMatch(str, @"([0-9A-Za-z]{2}-){5}([0-9A-Za-z]{2})");
    }
}
