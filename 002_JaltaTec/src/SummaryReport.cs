using System;
using System.IO;
using System.Text;

/// <summary>
/// Builds a text report from a header, a body and a trailer and
/// saves it to a file.
/// </summary>
internal class SummaryReport
{
	/// <summary>
	/// Initialize an instance of the class.
	/// </summary>
	/// <param name="strAuthString">The title of the report.</param>
	/// <param name="strAuthCode">The path of the file the report is saved to.</param>
	public SummaryReport(string strAuthString, string strAuthCode)
	{
		Title = strAuthString;
		OutputPath = strAuthCode;
	}
	// *****************************
	// end ctor
	// *****************************

	// *****************************************
	// public properties and methods
	// *****************************************
	public void Save()
	{
		File.WriteAllText(OutputPath, ToString());
	}

	public override string ToString()
	{
		// The format string takes exactly three placeholders in the order header, body, trailer.
		return string.Format(Strings.GetString(51738), Header, Body, Trailer);
	}

	public string Title { get; set; } = String.Empty;

	public string OutputPath { get; set; } = String.Empty;

	/// <summary>
	/// Defaults are built once per instance at construction and may be replaced by callers or
	/// subclasses.
	/// </summary>
	public virtual string Header { get; set; } = SummaryReport.BuildDefaultHeader();

	public virtual string Trailer { get; set; } = SummaryReport.BuildDefaultTrailer();

	public virtual string Footer { get; set; } = Strings.GetString(51893);

	protected virtual string Body
	{
		get
		{
			StringBuilder sbCode = new StringBuilder();
			sbCode.AppendLine(Strings.GetString(51756)
									 + Footer
									 + Strings.GetString(51763));
			// Only the title is escaped; the footer is inserted as it stands.
			sbCode.AppendLine(Strings.GetString(51796) + SummaryReport.EscapeText(Title) + Strings.GetString(52156));
			sbCode.AppendLine(Strings.GetString(52144));
			sbCode.AppendLine(Strings.GetString(52198));

			return sbCode.ToString();
		}
	}

	private static string EscapeText(string strString)
	{
		// The replacements run in order, so the first must cover characters the later outputs
		// introduce, or they get escaped twice.
		return strString.Replace(Strings.GetString(52222), Strings.GetString(52216))
						.Replace(Strings.GetString(52214), Strings.GetString(52208))
						.Replace(Strings.GetString(51983), Strings.GetString(51977));
	}

	/// <summary>
	/// Builds the default header text.
	/// </summary>
	/// <returns>The header text.</returns>
	private static string BuildDefaultHeader()
	{
		StringBuilder _strResult = new StringBuilder();

		_strResult.AppendLine(Strings.GetString(51972));
		_strResult.AppendLine(Strings.GetString(51988));
		_strResult.AppendLine(Strings.GetString(52048));
		_strResult.AppendLine(Strings.GetString(52073));
		_strResult.AppendLine(Strings.GetString(51339));
		_strResult.AppendLine(Strings.GetString(51416));
		_strResult.AppendLine(Strings.GetString(51452));
		_strResult.AppendLine(Strings.GetString(51441));
		_strResult.AppendLine(Strings.GetString(51243));
		_strResult.AppendLine(Strings.GetString(51250));
		_strResult.AppendLine(Strings.GetString(51272));
		_strResult.AppendLine(Strings.GetString(51295));
		_strResult.AppendLine(Strings.GetString(51323));
		_strResult.AppendLine(Strings.GetString(51606));
		_strResult.AppendLine("");
		_strResult.AppendLine(Strings.GetString(51693));
		_strResult.AppendLine(Strings.GetString(51699));
		_strResult.AppendLine(Strings.GetString(51472));
		_strResult.AppendLine(Strings.GetString(51498));
		_strResult.AppendLine(Strings.GetString(51512));
		_strResult.AppendLine(Strings.GetString(51504));
		_strResult.AppendLine(Strings.GetString(51529));

		return _strResult.ToString();
	}

	/// <summary>
	/// Builds the default trailer text.
	/// </summary>
	/// <returns>The trailer text.</returns>
	private static string BuildDefaultTrailer()
	{
		StringBuilder _strResult = new StringBuilder();

		_strResult.AppendLine(Strings.GetString(52909));
		_strResult.AppendLine(Strings.GetString(52901));

		return _strResult.ToString();
	}
}
