using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// A stored copy of the licence document with its issue date (UTC). Derived stores read, write and
/// save it.
/// </summary>
internal abstract class TimestampedDocument
{
    private readonly string path;
    private readonly KeyProtector protector;
    private readonly bool verify;
    private string content;
    private DateTime timestamp = DateTime.MinValue;
    protected ServiceException error = new ServiceException(0);

    protected TimestampedDocument(string path, KeyProtector protector, bool verify)
    {
        this.path = path;
        this.verify = verify;
        // Only status 0 or 9019 keeps the protector; any other status becomes this store's error.
        if (protector.LastError.ErrorCode == 0 || protector.LastError.ErrorCode == 9019)
            this.protector = protector;
        else
            error = protector.LastError;
    }

    public string Path
    {
        get { return path; }
    }

    public KeyProtector Protector
    {
        get { return protector; }
    }

    public ServiceException LastError
    {
        get { return error; }
    }

    public DateTime Timestamp
    {
        get { return timestamp; }
    }

    public string Content
    {
        get { return content; }
    }

    /// <summary>
    /// Reads and checks the stored document.
    /// </summary>
    public abstract bool Read();

    /// <summary>
    /// Writes the caller's document.
    /// </summary>
    public abstract bool Write(string document);

    /// <summary>
    /// Saves the stored document again.
    /// </summary>
    public abstract bool Delete();

    /// <summary>
    /// Parses and checks the given document and takes its issue date, the element RecordStore reads
    /// as its last update (Strings 33343).
    /// </summary>
    protected virtual bool Read(string document)
    {
        content = document;
        if (9003 == error.ErrorCode || 9002 == error.ErrorCode || 9020 == error.ErrorCode)
            return false;

        XmlDocument xml;
        try
        {
            var loader = new DocumentLoader(protector, document);
            if (!verify)
                loader.Mode = ValidationMode.None;
            loader.Strict = true;
            if (!loader.Process())
            {
                error = loader.Error;
                return false;
            }
            xml = loader.Document;
        }
        catch (Exception ex)
        {
            error = new ServiceException(9004, ex);
            return false;
        }

        XmlHelper.ReadDateTime(xml, Strings.GetString(33343), ref timestamp);
        if (timestamp == DateTime.MinValue)
        {
            error = new ServiceException(9204);
            return false;
        }
        else if (timestamp > DateTime.UtcNow)
        {
            error = new ServiceException(9205);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The document with the latest issue date; on equal dates the earlier one in the list.
    /// </summary>
    public static TimestampedDocument Newest(List<TimestampedDocument> documents)
    {
        var newest = documents[0];
        foreach (var document in documents)
        {
            if (document.Timestamp > newest.Timestamp)
                newest = document;
        }
        return newest;
    }
}

/// <summary>
/// A TimestampedDocument kept in a file.
/// </summary>
internal class PlainDocument : TimestampedDocument
{
    public PlainDocument(string path, KeyProtector protector, bool verify) : base(path, protector, verify)
    {
    }

    public override bool Read()
    {
        if (!File.Exists(Path))
        {
            error = new ServiceException(9200);
            return false;
        }

        string text;
        try
        {
            if (SealedFile.IsSealedFile(Path))
            {
                var file = new SealedFile(Path, Protector.KeyName);
                if (!file.ReadPayload())
                    throw new Exception(file.Error.Message);
                text = file.Text;
            }
            else
                text = File.ReadAllText(Path);
        }
        catch (Exception ex)
        {
            error = new ServiceException(9200, ex);
            return false;
        }
        return Read(text);
    }

    /// <summary>
    /// Writes the file's own text back to it; a missing file gives 9209.
    /// </summary>
    public override bool Delete()
    {
        try
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException(Path);
            File.WriteAllText(Path, File.ReadAllText(Path));
        }
        catch (Exception ex)
        {
            error = new ServiceException(9209, ex);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Needs the file to be present already; a missing file gives 9201.
    /// </summary>
    public override bool Write(string document)
    {
        if (!File.Exists(Path))
        {
            error = new ServiceException(9201);
            return false;
        }
        try
        {
            if (SealedFile.IsSealedFile(Path))
            {
                var file = new SealedFile(Path, Protector.KeyName);
                if (!file.Write(document))
                {
                    error = file.Error;
                    return false;
                }
            }
            else
                File.WriteAllText(Path, document);
        }
        catch (Exception ex)
        {
            error = new ServiceException(9201, ex);
            return false;
        }
        return true;
    }
}
