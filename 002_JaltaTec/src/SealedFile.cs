using System;
using System.IO;

/// <summary>
/// A licence file kept under the key protector's name. Written from its callers: no sealed format
/// is known, so a sealed file is any existing file and its text is read and written as it is.
/// </summary>
internal class SealedFile
{
    private readonly string path;
    private readonly string keyName;
    private string text = string.Empty;
    private ServiceException error = new ServiceException(0);

    internal SealedFile(string path, string keyName)
    {
        this.path = path;
        this.keyName = keyName;
    }

    internal static bool IsSealedFile(string path)
    {
        return File.Exists(path);
    }

    internal string Text
    {
        get { return text; }
    }

    internal ServiceException Error
    {
        get { return error; }
    }

    internal bool ReadPayload()
    {
        try
        {
            text = File.ReadAllText(path);
            return true;
        }
        catch (Exception ex)
        {
            error = new ServiceException(9200, ex);
            return false;
        }
    }

    internal bool Write(string content)
    {
        try
        {
            File.WriteAllText(path, content);
            text = content;
            return true;
        }
        catch (Exception ex)
        {
            error = new ServiceException(9201, ex);
            return false;
        }
    }
}
