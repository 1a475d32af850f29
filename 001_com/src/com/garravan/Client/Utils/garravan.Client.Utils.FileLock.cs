namespace com.garravan.Client.Utils
{
    using System;
    using System.IO;

    /// <summary>
    /// Encapsulates advanced file locking features in a consistent manner
    /// </summary>
    public class FileLock
    {
        private string filePath = "";
        private System.IO.FileStream fileStream;
        private System.Exception lastException;
        private FileLock.FileLockDeleteMode deleteMode;
        private bool createMissing;

        /// <summary>
        /// Encapsulates advanced file locking features in a consistent manner
        /// </summary>
        /// <param name="filePath">File path of the file to lock</param>
        public FileLock(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Encapsulates advanced file locking features in a consistent manner
        /// </summary>
        /// <param name="filePath">File path of the file to lock</param>
        /// <param name="deleteMode">Requirement for the lock file to be deleted upon unlocking</param>
        public FileLock(string filePath, FileLock.FileLockDeleteMode deleteMode)
        {
            this.filePath = filePath;
            this.deleteMode = deleteMode;
        }

        /// <summary>
        /// Encapsulates advanced file locking features in a consistent manner
        /// </summary>
        /// <param name="filePath">File path of the file to lock</param>
        /// <param name="createMissing">Value that declares whether a lock file should be created if one does not exist at the specified file path</param>
        /// <param name="deleteMode">Requirement for the lock file to be deleted upon unlocking</param>
        public FileLock(string filePath, bool createMissing, FileLock.FileLockDeleteMode deleteMode)
        {
            this.filePath = filePath;
            this.createMissing = createMissing;
            this.deleteMode = deleteMode;
        }
        /// <summary>
        /// The file path of the file that was locked
        /// </summary>
        public string FilePath
        {
            get
            {
                return this.filePath;
            }
        }
        /// <summary>
        /// Gets whether the file is locked
        /// </summary>
        public bool IsLocked
        {
            get
            {
                if (this.fileStream != null)
                {
                    try
                    {
                        // Setting the length to its current value is a no-op write that throws if
                        // the stream is closed or unusable. A failure reports not locked and
                        // records the exception.
                        this.fileStream.SetLength(this.fileStream.Length);
                    }
                    catch (System.Exception ex)
                    {
                        this.lastException = ex;
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Gets the last exception
        /// </summary>
        public System.Exception LastException
        {
            get
            {
                return this.lastException;
            }
        }
        /// <summary>
        /// Locks the file
        /// </summary>
        /// <returns>Value that indicates success</returns>
        public bool Lock()
        {
            this.lastException = null;
            // Locking is idempotent. An already-held lock returns true without reopening the file.
            if ((this.IsLocked == true))
                return true;
            try
            {
                // Without createMissing, a missing file makes Lock fail. The exception is kept in
                // LastException.
                this.fileStream = new System.IO.FileStream(this.filePath, (this.createMissing ? System.IO.FileMode.OpenOrCreate : System.IO.FileMode.Open));
                // The range covers only the current length, so bytes appended later are not
                // locked. For an empty new file, the length is 0.
                this.fileStream.Lock(0, ((long)(this.fileStream.Length)));
            }
            catch (System.Exception ex)
            {
                this.fileStream = null;
                this.lastException = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlocks the file and deletes the lock file if configured to do so
        /// </summary>
        /// <returns>Value that indicates success or failure</returns>
        public bool Unlock()
        {
            this.lastException = null;
            // Unlocking when not locked reports success and does not delete the file.
            if ((this.IsLocked == false))
                return true;
            try
            {
                this.fileStream.Unlock(0, ((long)(this.fileStream.Length)));
                this.fileStream.Close();
                this.fileStream = null;
            }
            catch (System.Exception ex)
            {
                this.lastException = ex;
                return false;
            }
            // The stream is already closed here. A deletion failure fails Unlock only in
            // AlwaysRequired mode; in WhenPossible mode the exception is recorded but true is
            // returned.
            if ((this.deleteMode != FileLock.FileLockDeleteMode.Never))
            {
                try
                {
                    File.Delete(this.filePath);
                }
                catch (System.Exception ex)
                {
                    this.lastException = ex;
                    if ((this.deleteMode == FileLockDeleteMode.AlwaysRequired))
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Defines the possible FileLockDeleteMode values
        /// </summary>
        public enum FileLockDeleteMode
        {
            /// <summary>
            /// Lock files will not become deleted upon a lock being unlocked
            /// </summary>
            Never,
            /// <summary>
            /// Lock files will attempt to become deleted upon a lock being unlocked
            /// </summary>
            WhenPossible,
            /// <summary>
            /// Lock files will become deleted upon a lock being unlocked
            /// </summary>
            AlwaysRequired,
        }
    }
}
