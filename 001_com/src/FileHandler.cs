using System;
using System.IO;

// Holds a lock on a session file while it is in use (twin: com.garravan.Client.Utils.FileLock; gum = Lock, gun = Unlock).
internal class FileHandler
{
	private string filePath = "";
	private FileStream fileStream;

	public FileHandler(string filePath)
	{
		this.filePath = filePath;
	}

	public bool IsLocked
	{
		get
		{
			if (this.fileStream != null)
			{
				try
				{
					// Setting the length to its current value throws if the stream is closed or
					// unusable. A failure reports not locked.
					this.fileStream.SetLength(this.fileStream.Length);
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
			return false;
		}
	}

	// Locks the file. A missing file makes it fail.
	public bool gum()
	{
		if (this.IsLocked)
			return true;
		try
		{
			this.fileStream = new FileStream(this.filePath, FileMode.Open);
			this.fileStream.Lock(0, this.fileStream.Length);
		}
		catch (Exception)
		{
			this.fileStream = null;
			return false;
		}
		return true;
	}

	// Unlocks and closes the file. Unlocking when not locked reports success.
	public bool gun()
	{
		if (!this.IsLocked)
			return true;
		try
		{
			this.fileStream.Unlock(0, this.fileStream.Length);
			this.fileStream.Close();
			this.fileStream = null;
		}
		catch (Exception)
		{
			return false;
		}
		return true;
	}
}
