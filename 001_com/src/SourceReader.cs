using System;
using System.IO;

/// <summary>
/// Reads and writes the text of one document file for FileDocumentStore. The context (the key
/// store name the file belongs to) is not used.
/// </summary>
internal class SourceReader
{
	private string path;
	private string fileBuffer = string.Empty;
	private ErrorInfo error = new ErrorInfo(0);

	public SourceReader(string path, string context)
	{
		this.path = path;
	}

	public static bool IsAvailable(string path)
	{
		return File.Exists(path);
	}

	public string FileBuffer
	{
		get { return fileBuffer; }
	}

	public ErrorInfo Error
	{
		get { return error; }
	}

	public bool Load()
	{
		try
		{
			fileBuffer = File.ReadAllText(path);
		}
		catch (Exception ex)
		{
			error = new ErrorInfo(9200, ex);
			return false;
		}
		return true;
	}

	// Writes the file's own text back to it.
	public bool Save()
	{
		if (!Load())
			return false;
		try
		{
			File.WriteAllText(path, fileBuffer);
		}
		catch (Exception ex)
		{
			error = new ErrorInfo(9209, ex);
			return false;
		}
		return true;
	}

	public bool Write(string text)
	{
		try
		{
			File.WriteAllText(path, text);
			fileBuffer = text;
		}
		catch (Exception ex)
		{
			error = new ErrorInfo(9201, ex);
			return false;
		}
		return true;
	}
}
