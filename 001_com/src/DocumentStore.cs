using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
///     Container for an XML document with an issue date and support functions
///     All derived instances must implement Load(), Save() and Write()
/// </summary>
internal abstract class DocumentStore
{
	/// <summary>
	/// Where is the document held?
	/// </summary>
	public enum StoreKind
	{
		None = 0,
		File = 1,
		Network = 2
	}

	private StoreKind vLocation;
	private KeyStoreSession vOptions;
	private string vLastXml;
	private string vPath = "";
	/// <summary>
	/// Verify the document signature
	/// </summary>
	private bool vVerify = true;
	private DateTime vIssued = DateTime.MinValue; //Issue date in UTC
	protected ErrorInfo error = new ErrorInfo(0);

	public DocumentStore(string sPath, StoreKind location, KeyStoreSession options, bool bVerify)
	{
		vPath = sPath;
		vLocation = location;
		vVerify = bVerify;
		// Only status 0 or 9019 keeps the options; any other status is stored as this store's
		// error and the options stay unset.
		if (options.Status.ErrorCode == 0 || options.Status.ErrorCode == 9019)
		{
			this.vOptions = options;
		}
		else
		{
			error = options.Status;
		}
	}

	public string Path
	{
		get { return vPath; }
	}

	public StoreKind Kind
	{
		get { return vLocation; }
	}

	public ErrorInfo Error
	{
		get { return error; }
	}

	public DateTime Timestamp
	{
		get { return vIssued; }
	}

	public string LastXml
	{
		get { return vLastXml; }
	}

	/// <summary>
	/// Loads and validates an existing document
	/// </summary>
	/// <returns>True: status true, False: see Error for any errors</returns>
	public abstract bool Load();

	/// <summary>
	/// Saves the document
	/// </summary>
	/// <returns></returns>
	public abstract bool Save();

	/// <summary>
	/// Writes a caller supplied document
	/// </summary>
	/// <returns></returns>
	public abstract bool Write(string license);

	/// <summary>
	/// Parses and validates the given document
	/// </summary>
	/// <param name="license">Caller supplied document</param>
	/// <returns></returns>
	protected virtual bool Load(string license)
	{
		vLastXml = license;
		// These codes end parsing at once, but vLastXml is set first so the raw text is still
		// available.
		if (9003 == error.ErrorCode || 9002 == error.ErrorCode || 9020 == error.ErrorCode)
		{
			return false;
		}

		XmlDocument xml;
		try
		{
			xml = new XmlDocument();
			// A null resolver stops the parser from fetching any external entity or DTD while
			// loading.
			xml.XmlResolver = null;
			xml.LoadXml(license);
		}
		catch (Exception errUnknown)
		{
			error = new ErrorInfo(9001, errUnknown);
			return false;
		}

		try
		{
			var processor = new XmlDecryptionProcessor(vOptions, license);
			if (!vVerify)
			{
				// With verification off the processor's Scope is set to Priority.None; otherwise
				// its default stays.
				processor.Scope = Priority.None;
			}

			processor.KeepOriginal = true;
			if (!processor.Process())
			{
				// In Fast mode, when the level is not BigEndian and the source holds the looked-up
				// marker, the failure is reported as 9226 rather than the processor's own error.
				if (processor.Provider.Settings.Mode == SamplingRate.Fast && processor.Level != Endianness.BigEndian && processor.SourceDocument.OuterXml.Contains(ResourceStrings2.Lookup(88886)))
				{
					error = new ErrorInfo(9226);
				}
				else
				{
					error = processor.Error;
				}

				return false;
			}
			xml = processor.ResultDocument;
		}
		catch (Exception errT)
		{
			error = new ErrorInfo(9004, errT);
			return false;
		}
		// The issue date is read from the decrypted result, not the raw input, and is kept in UTC.
		XmlHelper.ReadDateTime(xml, ResourceStrings2.Lookup(88646), ref vIssued);

		// A missing or unparsable date reads as MinValue and is rejected, as is a date later than
		// now in UTC.
		if (vIssued == DateTime.MinValue)
		{
			error = new ErrorInfo(9204, new Exception(ResourceStrings2.Lookup(83495)));
			return false;
		}
		else if (vIssued > DateTime.UtcNow)
		{
			error = new ErrorInfo(9205, new Exception(ResourceStrings2.Lookup(83344)));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Given a list of document instances find latest based upon UTC
	/// </summary>
	public static DocumentStore SelectLatest(List<DocumentStore> lsFees)
	{
		// The list must hold at least one item. On equal timestamps the earlier entry wins, as
		// only a strictly later one replaces it.
		var choice = lsFees[0];
		foreach (var fee in lsFees)
		{
			if (fee.Timestamp > choice.Timestamp)
			{
				choice = fee;
			}
		}
		return choice;
	}
}

/// <summary>
/// Loads an existing document from a disk file
/// </summary>
internal class FileDocumentStore : DocumentStore
{
	private string vFileContext = string.Empty;

	public FileDocumentStore(string sPath, KeyStoreSession a_vOptions, bool bVerify) : base(sPath, StoreKind.File, a_vOptions, bVerify)
	{
		this.vFileContext = a_vOptions.StoreName;
	}

	private enum FileState
	{
		Missing = 0,
		Present = 1
	}

	/// <summary>
	/// State of the backing file
	/// </summary>
	private FileState vMode
	{
		get
		{
			var result = FileState.Present;
			if (!SourceReader.IsAvailable(Path))
			{
				result = FileState.Missing;
			}

			return result;
		}
	}

	/// <summary>
	/// Reads and validates the file
	/// </summary>
	/// <returns></returns>
	public override bool Load()
	{
		var fileBuffer = string.Empty;

		// Both the plain existence test and the SourceReader availability test must pass; either
		// failing gives 9200.
		if (!File.Exists(Path) || FileState.Present != vMode)
		{
			error = new ErrorInfo(9200);
			return false;
		}

		try
		{
			var fileLocal = new SourceReader(Path, vFileContext);
			if (!fileLocal.Load())
			{
				// A reader failure is rethrown so its description ends up wrapped in the 9200
				// error below.
				throw new Exception(fileLocal.Error.Description);
			}
			fileBuffer = fileLocal.FileBuffer;
		}
		catch (Exception errLoad)
		{
			error = new ErrorInfo(9200, errLoad);
			return false;
		}
		return base.Load(fileBuffer);
	}
	/// <summary>
	/// Saves the file
	/// </summary>
	public override bool Save()
	{
		try
		{
			if (FileState.Present != vMode)
			{
				// An empty exception just routes a missing file into the 9209 handler.
				throw new Exception();
			}

			try
			{
				if (File.Exists(Path))
				{
					// A failure of this hook is ignored so the save still goes ahead.
					PathUtilities.ReservedHook(Path);
				}
			}
			catch (Exception)
			{
				//ignore
			}
			var fileLocal = new SourceReader(Path, vFileContext);
			if (!fileLocal.Save())
			{
				error = fileLocal.Error;
				return false;
			}
		}
		catch (Exception errSav)
		{
			error = new ErrorInfo(9209, errSav);
			return false;
		}
		return true;
	}
	/// <summary>
	/// Writes the caller supplied document to the file
	/// </summary>
	/// <param name="license"></param>
	public override bool Write(string license)
	{
		// Write needs the file to be present already; it reports 9201 rather than creating the
		// file.
		if (FileState.Present != vMode)
		{
			error = new ErrorInfo(9201);
			return false;
		}
		try
		{
			try
			{
				if (File.Exists(Path))
				{
					PathUtilities.ReservedHook(Path);
				}
			}
			catch (Exception)
			{
				//ignore
			}

			var fileLocal = new SourceReader(Path, vFileContext);
			if (!fileLocal.Write(license))
			{
				error = fileLocal.Error;
				return false;
			}
		}
		catch (Exception err)
		{
			error = new ErrorInfo(9201, err);
			return false;
		}
		return true;
	}
}
