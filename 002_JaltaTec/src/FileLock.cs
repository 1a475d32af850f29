using System;
using System.IO;

/// <summary>
/// A utility class to create simple file locks with
/// the classes from the System.IO namespace.
/// </summary>
internal class FileLock
{
	public enum LockReleaseMode
	{
		/// <summary>
		/// KeepFile is the default when no mode is passed.
		/// </summary>
		KeepFile = 0,
		DeleteFile = 1,
		DeleteFileOrFail = 2
	} ;

	private FileStream stream;
	private Exception lastException;
	private FileLock.LockReleaseMode releaseMode;
	private bool createIfMissing;
	private string path = "";

	/// <summary>
	/// Initialize an instance of the class.
	/// </summary>
	/// <param name="strPath">The path and file name.</param>
	public FileLock(string strPath)
	{
		path = strPath;
	}

	public FileLock(string strPath, FileLock.LockReleaseMode eSecure)
	{
		path = strPath;
		releaseMode = eSecure;
	}

	public FileLock(string strPath, bool createIfMissing, FileLock.LockReleaseMode eSecure)
	{
		path = strPath;
		this.createIfMissing = createIfMissing;
		releaseMode = eSecure;
	}

	public string Path
	{
		get { return path; }
	}

	public bool IsLocked
	{
		get
		{
			if (stream != null)
			{
				// Rewriting the current length is a cheap write that throws once the stream is
				// closed or invalid.
				try
				{
					// fails if the stream is no longer usable
					stream.SetLength(stream.Length);
				}
				catch (Exception eLockInconsistent)
				{
					lastException = eLockInconsistent;
					return false;
				}

				return true;
			}

			return false; // no file locked
		}
	}

	public Exception LastException
	{
		get { return lastException; }
	}

	public bool Lock()
	{
		lastException = null;

		if (IsLocked)
		{
			return true;
		}

		try
		{
			stream = new FileStream(path, createIfMissing ? FileMode.OpenOrCreate : FileMode.Open);
			// The lock covers the current length only; bytes appended later are outside the locked
			// range.
			stream.Lock(0, stream.Length);
		}
		catch (Exception eLockAlreadyExists)
		{
			// If the open worked but the lock failed, the stream is dropped without being closed.
			stream = null;
			lastException = eLockAlreadyExists;
			return false; // could not create a lock
		}

		return true;
	}

	public bool Unlock()
	{
		lastException = null;

		// Unlocking a file that was never locked succeeds and deletes nothing.
		if (!IsLocked)
		{
			return true;
		}

		try
		{
			stream.Unlock(0, stream.Length);
			stream.Close();
			stream = null;
		}
		catch (Exception eUnlockFailed)
		{
			// do not delete as the unlock operation failed
			lastException = eUnlockFailed;
			return false;
		}

		// delete the file unless the caller wants to keep it
		if (releaseMode != FileLock.LockReleaseMode.KeepFile)
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception eFileDeleteFailed)
			{
				lastException = eFileDeleteFailed;
				
				// With DeleteFile a failed delete still returns true, but LastException holds the
				// error.
				if (releaseMode == FileLock.LockReleaseMode.DeleteFileOrFail)
				{
					// return false if the caller required the delete
					return false;
				}
			}
		}

		return true;
	}
}
