/*
 * Runs a fixed command through ShellCommand and pulls one value from its standard output,
 * returning an empty string when there is no output or the value cannot be found.
 */
using System;
using System.Security.Permissions;

internal class ValueExtractor
{
    private ValueExtractor() { }

    internal static string ReadValue()
    {
        string retval = string.Empty;

        ShellCommand es = new ShellCommand();
        es.FileName = ResourceStrings2.Lookup(89063);
        es.Arguments = ResourceStrings2.Lookup(88853);
        es.RunCapturingBothStreams();

        if (string.IsNullOrEmpty(es.StandardOutput))
        {
            return string.Empty;
        }

        bool hdrOmitaddrsite = false;
        string omitaddrsite = es.StandardOutput;
        int idx = omitaddrsite.IndexOf(ResourceStrings2.Lookup(88889));
        if (idx != -1)
        {
            // Skips 14 characters past the start of the marker and reads up to the next
            // Environment.NewLine; a marker at 20 with the line end at 50 gives Substring(34, 16).
            // RunCapturingBothStreams ends every captured line with that newline.
            idx += 14;
            int jdx = omitaddrsite.IndexOf(Environment.NewLine, idx);
            if (jdx != -1)
            {
                retval = omitaddrsite.Substring(idx, jdx - idx).TrimStart();
                hdrOmitaddrsite = true;
            }
        }

        // If the value could not be parsed from the output,
        // return an empty string.
        if (!hdrOmitaddrsite)
        {
            return string.Empty;
        }

        return retval;
    }
}
