namespace com.garravan.Client.Utils
{
    using System;

    /// <summary>
    /// Represents an author encryption key
    /// </summary>
    public class AuthorEncryptionKey : System.IDisposable
    {
        //Data
        private string encryptionKeyId = string.Empty;
        private ng privateKey;
        private ng publicKey;
        private ng secondaryPrivateKey;
        private ng secondaryPublicKey;
        private mk envelopeData;
        private com.garravan.Client.Licensing.LicenseError lastError = new com.garravan.Client.Licensing.LicenseError(0);
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorEncryptionKey"/> class.
        /// </summary>
        /// <param name="envelopeKey">Serialized envelope key data</param>
        /// <param name="envelope">Serialized envelope data</param>
        public AuthorEncryptionKey(string envelopeKey, string envelope)
        {
            // The constructor does not throw on a bad envelope. Failures are recorded in LastError
            // and must be checked after construction.
            this.LoadEnvelope(envelopeKey, envelope);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorEncryptionKey"/> class.
        /// </summary>
        /// <param name="envelopeKey">Serialized envelope key data</param>
        /// <param name="envelope">Serialized envelope data</param>
        /// <param name="useMachineKeyStore">NOTE: Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the AuthorEncryptionKey constructor that does not specify the KeyStore.</param>
        [System.Obsolete("Specifying the KeyStore has no effect as the .NET data protection system employs a discovery mechanism by default to determine where cryptographic keys should be persisted. Use the AuthorEncryptionKey constructor that does not specify the KeyStore.", false)]
        public AuthorEncryptionKey(string envelopeKey, string envelope, bool useMachineKeyStore)
        {
            LoadEnvelope(envelopeKey, envelope);
        }
        
        internal AuthorEncryptionKey(string encryptionKeyId, ng privateKey, ng publicKey)
        {
            this.encryptionKeyId = encryptionKeyId;
            this.privateKey = privateKey;
            this.publicKey = publicKey;
        }

        /// <summary>
        /// If the second load step fails, its error is stored and evaluation status is not
        /// examined. An evaluation key sets error 9019 even though it loaded.
        /// </summary>
        private void LoadEnvelope(string envelopeKey, string envelope)
        {
            //' Load and decrypt the encryption keys
            this.envelopeData = new mk();
            this.envelopeData.isa(envelopeKey);
            if ((this.envelopeData.isb(envelope) == false))
            {
                this.lastError = this.envelopeData.lrn;
                return;
            }
            if ((this.envelopeData.lru == true))
                this.lastError = new com.garravan.Client.Licensing.LicenseError(9019);
        }

        /// <summary>
        /// Key getters prefer the envelope when one was loaded. Only the internal constructor path,
        /// with no envelope, uses the directly supplied keys.
        /// </summary>
        internal ng lrw
        {
            get
            {
                if (envelopeData == null)
                    return this.privateKey;
                return envelopeData.lrq;
            }
        }

        internal ng lrx
        {
            get
            {
                if (envelopeData == null)
                    return this.publicKey;
                return envelopeData.lrr;
            }
        }

        /// <summary>
        /// The secondary keys are only ever set from an envelope. Without one they return the
        /// unassigned null fields.
        /// </summary>
        internal ng lry
        {
            get
            {
                if (envelopeData == null)
                    return this.secondaryPrivateKey;
                return envelopeData.lrs;
            }
        }

        internal ng lrz
        {
            get
            {
                if (envelopeData == null)
                    return this.secondaryPublicKey;
                return envelopeData.lrt;
            }
        }

        internal mk lsa
        {
            get
            {
                return this.envelopeData;
            }
        }

        /// <summary>
        /// Gets the authors Encryption Key ID
        /// </summary>
        public string EncryptionKeyID
        {
            get
            {
                if (envelopeData == null)
                    return this.encryptionKeyId;
                return envelopeData.lro;
            }
        }

        /// <summary>
        /// Gets the LastError
        /// </summary>
        public com.garravan.Client.Licensing.LicenseError LastError
        {
            get
            {
                return lastError;
            }
        }

        /// <summary>
        /// Gets whether this is an evaluation encryption key
        /// </summary>
        public bool IsEvaluation
        {
            get
            {
                if (envelopeData == null)
                    return false;
                return envelopeData.lru;
            }
        }

        /// <summary>
        /// Gets whether this is an expired evaluation encryption key
        /// </summary>
        public bool IsEvaluationExpired
        {
            get
            {
                if (envelopeData == null)
                    return false;
                return envelopeData.lrv;
            }
        }

        /// <summary>
        /// This getter does not check for a null envelope, so it fails on instances built by the
        /// internal constructor or after disposal.
        /// </summary>
        internal mm lsb
        {
            get
            {
                return envelopeData.lrp;
            }
        }

        /// <summary>
        /// Clear data from memory.
        /// </summary>
        [System.Obsolete("The Clear method is obsolete as the IDisposable pattern is implemented on this class.", false)]
        public void Clear()
        {
            // After Clear, the key getters fall back to the directly held fields, which are also
            // nulled here.
            if (this.envelopeData != null)
            {
                this.envelopeData.isc();
                this.envelopeData = null;
            }
            if (!string.IsNullOrEmpty(this.encryptionKeyId))
                this.encryptionKeyId = "";
            if (this.privateKey != null)
            {
                this.privateKey.jiq();
                this.privateKey = null;
            }
            if (this.publicKey != null)
            {
                this.publicKey.jiq();
                this.publicKey = null;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated call is a no-op. With disposing false, nothing is released, but the
            // instance is still marked disposed.
            if ((!this.disposed))
            {
                if (disposing)
                {
                    // ' Dispose of managed resources.
                    if (this.envelopeData != null)
                    {
                        this.envelopeData.Dispose();
                        this.envelopeData = null;
                    }
                    if (!string.IsNullOrEmpty(this.encryptionKeyId))
                        this.encryptionKeyId = string.Empty;
                    if (this.privateKey != null)
                    {
                        this.privateKey.Dispose();
                        this.privateKey = null;
                    }
                    if (this.publicKey != null)
                    {
                        this.publicKey.Dispose();
                        this.publicKey = null;
                    }
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
