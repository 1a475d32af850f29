/*
 * Holds one lock flag for the license data classes: the property setters call throwIfImmutable
 * first, so once isImmutable is set to true, further changes throw instead of being applied.
 */
#region LicenseDataObject.cs

using System;

namespace com.garravan.Client.Licensing
{
    /// <summary>
    /// Base class for LicenseCustomer and LicenseAuthor.
    /// </summary>
    public abstract class LicenseDataObject
    {
        /// <summary>
        /// Defaults to false, so new objects stay editable until the flag is set.
        /// </summary>
        private bool _immutable;

        internal bool isImmutable
        {
            get
            {
                return _immutable;
            }
            set
            {
                _immutable = value;
            }
        }

        internal virtual void throwIfImmutable()
        {
            // Throws rather than ignoring the write, so callers never silently lose a change.
            if (isImmutable == true)
                throw new InvalidOperationException("License objects that have already been used to open a secure context may not be modified.");
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected LicenseDataObject()
        {
        }
    }
}
#endregion
