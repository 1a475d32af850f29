using System;
using System.Text;

/// <summary>
/// Reads a labelled value from the output of a system command.
/// </summary>
internal class OsVersionReader
{
	private OsVersionReader()
	{
	}

	internal static string ReadOsVersionString()
	{
		string strAbsAdd = String.Empty;

		ShellCommand oss1 = new ShellCommand();
		oss1.FileName = Strings.GetString(54562);
		oss1.Arguments = Strings.GetString(54621);
		oss1.RunWithEvents();

		if (String.IsNullOrEmpty(oss1.Output))
		{
			return String.Empty;
		}

		bool bFailOut = false;
		string _strFileOutput = oss1.Output;
		int iIdx1 = _strFileOutput.IndexOf(Strings.GetString(54652));

		if (iIdx1 != -1)
		{
			// The fixed 14 ties this offset to the length of the searched label; changing the
			// label needs a matching change here.
			iIdx1 += 14; // adjust for syntax preamble
			int iIdx2 = _strFileOutput.IndexOf(Environment.NewLine, iIdx1);

			if (iIdx2 != -1)
			{
				// An empty trim set removes leading white space.
				strAbsAdd = _strFileOutput.Substring(iIdx1, iIdx2 - iIdx1).TrimStart(Array.Empty<char>());
				// Despite its name the flag marks success; the value is returned only when a line
				// end follows the label.
				bFailOut = true;
			}
		}

		if (!bFailOut)
		{
			return String.Empty; // value not found
		}

		return strAbsAdd;
	}
}
