using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.garravan.Client.Encryption;
using com.garravan.Client.Utils;

namespace com.garravan.Client.Licensing
{
    /// <summary>	
    /// This abstract class extends the License class and allows for the writing, checking, and deleting of 
    /// aliases, as well as converting the license back into a new signed, encrypted XML string that can 
    /// be written out to the license file or sent to the Software Key web service to activate the product 
    /// or refresh the license.
    /// </summary>
    public abstract class WritableLicense : License
    {
        /// <summary>
        /// Aliases are added through AddAlias and kept in insertion order. Clearing and
        /// deduplication never happen here.
        /// </summary>
        private List<LicenseAlias> m_aliases = new List<LicenseAlias>();
        /// <summary>
        /// This stays MinValue until it is read from the XML or set by a successful activate or
        /// refresh.
        /// </summary>
        private System.DateTime m_lastUpdated = DateTime.MinValue;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="encryptionKey">An AuthorEncryptionKey object that can be used to decrypt the XML data.</param>
        /// <param name="useEncryptedFile">Whether the license file is encrypted.</param>
        /// <param name="useWebServiceEncryption">whether the Software Key web service requests/responses are encrypted.</param>
        /// <param name="productId">The Software Key product ID.</param>
        /// <param name="productVersion">The version of the application.</param>
        /// <param name="identifierAlgorithms">A list of System Identifier Algorithms to use.</param>
        public WritableLicense(AuthorEncryptionKey encryptionKey, bool useEncryptedFile, bool useWebServiceEncryption, int productId, string productVersion, List<SystemIdentifierAlgorithm> identifierAlgorithms)
            : base(encryptionKey, useEncryptedFile, useWebServiceEncryption, productId, productVersion, identifierAlgorithms)
        {
        }

        /// <summary>
        /// This property returns the time when the license was generated or when the refresh or activate messages were received by the application.
        /// </summary>
        public System.DateTime LastUpdated
        {
            get { return m_lastUpdated; }
        }

        /// <summary>
        /// This property provides access to a list of license aliases added when the license was loaded.
        /// </summary>
        public List<LicenseAlias> Aliases
        {
            get { return m_aliases; }
        }

        protected override bool initializeFromXml(XmlDocument xml)
        {
            bool result = false;

            try
            {
                // LastUpdated is read before the base initialization, so it is set even when the
                // base load later fails.
                XmlHelper.GetNodeValue(xml, "License/LastUpdated", ref m_lastUpdated);

                result = base.initializeFromXml(xml);

                // these properties are required to be present
                Author.RequiredElementsProvided = true;
                Customer.RequiredElementsProvided = true;
                Distributor.RequiredElementsProvided = true;
                Product.RequiredElementsProvided = true;
                ProductOption.RequiredElementsProvided = true;
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9200, e);
                return false;
            }

            return result;
        }

        /// <summary>
        /// This method loads the license encrypted data attributes, system activation attributes, and all editable 
        /// license version 2 properties.  The license will not become active until at least passing license 
        /// validation using a separate object.
        /// </summary>
        /// <param name="data">The license data in string form.</param>
        /// <returns>Whether the license data was loaded successfully.</returns>
        public override bool Load(string data)
        {
            // The license is marked inactive and unsigned before decryption, so a failed load
            // never leaves it marked as active.
            IsActive = false;
            IsSigned = false;

            // check for conditions which are unrecoverable
            if (9003 == LastError.ErrorNumber || 9002 == LastError.ErrorNumber)
                return false;

            XmlRsaDecryption decryption = new XmlRsaDecryption(GetEncryptionKey(), data);

            // if the license file is not encrypted, we will still need to decrypt it for loading into DataProperties
            if (!UseEncryptedFile)
                decryption.EncryptionOptions = XmlRsaEncryptionOptions.OmitEncryption;

            // Set the options to verify the license signature with either the dev or release keys
            decryption.VerifyWithBothKeys = true;

            if (!decryption.Process())
            {
                // check if the outer envelope version was upgraded and the customer is still using an old version
                if (decryption.EncryptionKey.EncryptionMode == XmlEncryptionMode.Aes256Envelope && decryption.EnvelopeUpgradeBehavior != EnvelopeUpgradeBehaviorOptions.AllowOlder && decryption.InputDocument.SelectSingleNode("exec/Encryption") == null)
                    LastError = new LicenseError(9226);
                else
                    LastError = decryption.LastError;
                return false;
            }

            // build the license properties from the decrypted data object
            m_xmlDocument = decryption.OutputDocument;
            // This is set to true before the properties are parsed, so IsActive can be true even
            // when initializeFromXml fails.
            IsActive = true;
            IsSigned = true;

            // load the properties
            return initializeFromXml(m_xmlDocument);
        }


        /// <summary>
        /// This method processes the response from an license system activation request.  If the activation was successfully 
        /// processed, the method will also attempt to load the license.
        /// </summary>
        /// <param name="response">The response data from an activation request.</param>
        /// <param name="licenseContent">The updated license file content if successfully processed.</param>
        /// <returns>Whether the license activation response was processed and the license file created.</returns>
        public override bool ProcessActivateInstallationLicenseFileResponse(XmlNode response, ref string licenseContent)
        {
            if (!base.ProcessActivateInstallationLicenseFileResponse(response, ref licenseContent))
                return false;

            // end using the existing license and reload the license object using the new license information
            try
            {
                // This calls base.Load, which bypasses the decryption and signature checks in the
                // Load override here.
                if (!base.Load(licenseContent))
                {
                    LastError = new LicenseError(9001);
                    return false;
                }

                // LastUpdated is stamped only after a successful reload, and it is used when
                // comparing aliases.
                m_lastUpdated = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9001, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method processes the response from an license system refresh request.  If the refresh was successfully 
        /// processed, the method will also attempt to load the license.
        /// </summary>
        /// <param name="response">The response data from a refresh request.</param>
        /// <param name="licenseContent">The updated license file content if successfully processed.</param>
        /// <returns>Whether the license refresh response was processed and the license file created.</returns>
        public override bool ProcessLicenseRefreshResponse(XmlNode response, ref string licenseContent)
        {
            if (!base.ProcessLicenseRefreshResponse(response, ref licenseContent))
                return false;

            // end using the existing license and reload the license object using the new license information
            try
            {
                if (!base.Load(licenseContent))
                {
                    LastError = new LicenseError(9001);
                    return false;
                }

                m_lastUpdated = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9001, e);
                return false;
            }

            return true;
        }


        /// <summary>
        /// This method processes the response from an license system deactivation request.
        /// </summary>
        /// <param name="response">The response data from a deactivation request.</param>
        /// <returns>Whether the license activation response was processed successfully.</returns>
        public override bool ProcessDeactivateInstallationResponse(XmlNode response)
        {
            // Local changes are made only when the server accepted the deactivation.
            bool result = base.ProcessDeactivateInstallationResponse(response);

            // reset the local license to keep it from allowing the use of this license
            if (result)
            {
                // set the InstallationID to an empty string
                InstallationID = "";

                // force the license to be expired
                EffectiveStartDate = DateTime.Now.AddDays(-1).Date;
                EffectiveEndDate = DateTime.Now.AddDays(-1).Date;
            }

            return result;
        }

        /// <summary>
        /// This method returns a license file XML document after resigning and reencrypting it.
        /// </summary>
        /// <returns>An updated license file XML document to write to the license file, store as an alias, or upload to activate the product.</returns>
        public virtual bool GetWritableLicenseFile(ref string lfContent)
        {
            // After 9020, this method refuses every later write until LastError changes.
            if (9003 == LastError.ErrorNumber || 9002 == LastError.ErrorNumber || 9020 == LastError.ErrorNumber)
                return false;

            // An expired evaluation key blocks producing new license content.
            if (GetEncryptionKey().IsEvaluationExpired)
            {
                // trying to write out a license with an expired evaluation key
                LastError = new LicenseError(9020);
                return false;
            }

            XmlDocument licenseData;
            try
            {
                licenseData = new XmlDocument();
                // The XmlDocument created on the line above is discarded. Only the result of
                // getLicenseDataXml is used.
                licenseData = this.getLicenseDataXml();
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9001, e);
                return false;
            }

            XmlRsaEncryption lfEncryption = new XmlRsaEncryption(GetEncryptionKey(), licenseData);

            if (UseEncryptedFile)
                lfEncryption.EncryptionOptions = XmlRsaEncryptionOptions.UseClientKey;
            else
                lfEncryption.EncryptionOptions = XmlRsaEncryptionOptions.OmitEncryption;

            // The content is always signed with the client key, whether or not it is encrypted.
            lfEncryption.SignatureOptions = XmlRsaSignatureOptions.UseClientKey;

            if (!lfEncryption.Process())
            {
                LastError = lfEncryption.LastError;
                return false;
            }

            lfContent = lfEncryption.OutputDocumentString;
            return true;
        }



        /// <summary>
        /// This method adds the passed in license alias to the list of additional aliases
        /// </summary>
        /// <param name="alias">The alias to add to the list.</param>
        public void AddAlias(LicenseAlias alias)
        {
            m_aliases.Add(alias);
        }

        /// <summary>
        /// This method writes all valid aliases and returns how many were found and how many were written.
        /// </summary>
        /// <param name="filesToWrite">The number of aliases that were expected to be written.</param>
        /// <param name="filesWritten">The number of aliases that were successfully written.</param>
        /// <returns>Whether the all aliases were successfully written.</returns>
        public virtual bool WriteAliases(out int filesToWrite, out int filesWritten)
        {
            return WriteAliases(out filesToWrite, out filesWritten, false);
        }

        /// <summary>
        /// This method writes all valid aliases and returns how many were found and how many were written.
        /// </summary>
        /// <param name="filesToWrite">The number of aliases that were expected to be written.</param>
        /// <param name="filesWritten">The number of aliases that were successfully written.</param>
        /// <param name="forceUpdate">Whether to write the license even if the LastUpdated timestamp appears to be incorrect.</param>
        /// <returns>Whether the all aliases were successfully written.</returns>
        public virtual bool WriteAliases(out int filesToWrite, out int filesWritten, bool forceUpdate)
        {
            // Either way, this method is required to quit without updating the aliases
            //  if the writable license file can't be converted into valid (and newer) contents.

            // get how many aliases need to be written (an alias is valid if it's for this application and is a signed license)
            filesWritten = 0;
            // With no aliases, this succeeds without building license content.
            filesToWrite = m_aliases.Count;
            if (filesToWrite == 0)
                return true;

            // get the latest writable content
            string wlContent = "";
            // The content is built and signed once and shared by all aliases. Its LastUpdated is
            // the time of this call.
            if (!GetWritableLicenseFile(ref wlContent))
                return false;       // License is probably expired
            
            // attempt to write the aliases
            foreach (LicenseAlias alias in Aliases)
            {
                // check that this license hasn't used the time equivalent of a crystal ball - we cannot
                //  write the aliases at a valid time if the license tries to write a license which hasn't
                //  been updated yet.
                if (!forceUpdate && alias.LastUpdated > DateTime.UtcNow)
                {
                    LastError = new LicenseError(9205);
                    // The loop stops at the first alias with a future timestamp. Later aliases are
                    // not written, so the return value is false.
                    break;
                }

                if (alias.WriteAlias(wlContent))
                    filesWritten++;
                else
                    LastError = alias.LastError;
            }

            return (filesWritten == filesToWrite);
        }

        /// <summary>
        /// This method checks all aliases to determine how many are valid.
        /// </summary>
        /// <param name="numToValidate">How many aliases need to be validated.</param>
        /// <param name="numValid">How many aliases are valid.</param>
        /// <returns>Whether the all aliases were successfully validated.</returns>
        public bool CheckAliases(out int numToValidate, out int numValid)
        {
            numToValidate = m_aliases.Count;
            numValid = 0;

            if (numToValidate == 0)
                return true;

            // attempt to check the aliases
            foreach (LicenseAlias alias in Aliases)
            {
                if (alias.CheckAlias())
                    numValid++;
                else
                    LastError = alias.LastError;
            }

            // This returns true only if all aliases are valid. An empty list counts as valid.
            return (numValid == numToValidate);
        }

        /// <summary>
        /// This method deletes all aliases.
        /// </summary>
        /// <returns>Whether the all aliases were successfully deleted.</returns>
        public bool DeleteAliases()
        {
            try
            {
                // Deletion stops at the first failure, so aliases after it stay in place.
                foreach (LicenseAlias alias in Aliases)
                {
                    if (!alias.DeleteAlias())
                    {
                        LastError = alias.LastError;
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9209, e);
                return false;
            }

            return true;
        }


        /// <summary>
        /// This method writes the license data to the local license file specified.
        /// </summary>
        /// <remarks>Ensure that the license has been validated first before writing it to the local license file.</remarks>
        /// <param name="path">The path to the license file to save.</param>
        /// <returns>Whether the license file was saved successfully.</returns>
        public bool WriteLicenseFile(string path)
        {
            // A future LastUpdated blocks the write with 9205, the same rule the alias writer
            // applies.
            if (LastUpdated > DateTime.UtcNow)
            {
                LastError = new LicenseError(9205);
                return false;
            }

            string lfContent = "";
            if (!GetWritableLicenseFile(ref lfContent))
                return false;       // License is probably expired
            return base.WriteLicenseFile(path, lfContent);
        }

        /// <summary>
        /// This method writes the license alias data to the license file specified.
        /// </summary>
        /// <remarks>Ensure that the license alias has been validated first before writing it to the license file.</remarks>
        /// <param name="alias">The license alias to save.</param>
        /// <param name="path">The path to the license file to save.</param>
        /// <returns>Whether the license file was saved successfully.</returns>
        public bool WriteAliasToLicenseFile(LicenseAlias alias, string path)
        {
            try
            {
                // The alias contents are written as they are, without being re-signed. The file is
                // overwritten.
                File.WriteAllText(path, alias.Contents);
                // Make a best-effort attempt to set common permissions on the written file
                try
                {
                    // A failure to set permissions does not fail the write.
                    IOHelper.SetCommonFilePermissions(path);
                }
                catch (Exception)
                {
                    // Errors can legitimately occur if the user is a regular account that doesn't own the file or the file
                    // is not on NTFS, so just suppress
                }
            }
            catch (Exception e)
            {
                LastError = new LicenseError(9201, e);
                return false;
            }

            return true;
        }

        #region Clone overrides
        /// <summary>
        /// Gets or sets the License ID provided by the registration system.
        /// </summary>
        /// <value>An integer.</value>
        public override int LicenseID
        {
            get { return m_licenseID; }
            set { m_licenseID = value; }
        }

        /// <summary>
        /// Gets or sets the activation password used to authenticate a portal request.
        /// </summary>
        /// <value>A string.</value>
        public override string ActivationPassword
        {
            get { return m_activationPassword; }
            set { m_activationPassword = value; }
        }

        /// <summary>
        /// Gets or sets the quantity of software licenses granted by the customer's purchase.
        /// </summary>
        /// <value>An integer.</value>
        public override int QuantityOrdered
        {
            get { return m_quantityOrdered; }
            set { m_quantityOrdered = value; }
        }

        /// <summary>
        /// Gets or sets the activation code that is used to generate this license.
        /// </summary>
        /// <value>A string.</value>
        public override string InstallationID
        {
            get { return m_installationID; }
            set { m_installationID = value; }
        }

        /// <summary>
        /// Gets or sets the date the license was signed.
        /// </summary>
        /// <value>The DateTime for the signature date.</value>
        public override DateTime SignatureDate
        {
            get { return m_signatureDate; }
            set { m_signatureDate = value; }
        }

        /// <summary>
        /// Gets or sets the effective start date the license becomes valid.
        /// </summary>
        /// <value>The DateTime for the start date, if one is provided.</value>
        public override DateTime EffectiveStartDate
        {
            get { return m_effectiveStartDate; }
            set { m_effectiveStartDate = value; }
        }

        /// <summary>
        /// Gets or sets the effective end date the license becomes expired.
        /// </summary>
        /// <value>The datetime for the end date, if one is provided.</value>
        public override DateTime EffectiveEndDate
        {
            get { return m_effectiveEndDate; }
            set { m_effectiveEndDate = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString1 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString1
        {
            get { return m_licenseUDString1; }
            set { m_licenseUDString1 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString2 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString2
        {
            get { return m_licenseUDString2; }
            set { m_licenseUDString2 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString3 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString3
        {
            get { return m_licenseUDString3; }
            set { m_licenseUDString3 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString4 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString4
        {
            get { return m_licenseUDString4; }
            set { m_licenseUDString4 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString5 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString5
        {
            get { return m_licenseUDString5; }
            set { m_licenseUDString5 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString6 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString6
        {
            get { return m_licenseUDString6; }
            set { m_licenseUDString6 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString7 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString7
        {
            get { return m_licenseUDString7; }
            set { m_licenseUDString7 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString8 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString8
        {
            get { return m_licenseUDString8; }
            set { m_licenseUDString8 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString9 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString9
        {
            get { return m_licenseUDString9; }
            set { m_licenseUDString9 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedString10 value, which can store extended licensing information.
        /// </summary>
        /// <value>A string.</value>
        public override string UserDefinedString10
        {
            get { return m_licenseUDString10; }
            set { m_licenseUDString10 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedDate1 value, which can store extended licensing information.
        /// </summary>
        /// <value>The DateTime object.</value>
        public override DateTime UserDefinedDate1
        {
            get { return m_licenseUDDate1; }
            set { m_licenseUDDate1 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedDate2 value, which can store extended licensing information.
        /// </summary>
        /// <value>The DateTime object.</value>
        public override DateTime UserDefinedDate2
        {
            get { return m_licenseUDDate2; }
            set { m_licenseUDDate2 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedDate3 value, which can store extended licensing information.
        /// </summary>
        /// <value>The DateTime object.</value>
        public override DateTime UserDefinedDate3
        {
            get { return m_licenseUDDate3; }
            set { m_licenseUDDate3 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedDate4 value, which can store extended licensing information.
        /// </summary>
        /// <value>The DateTime object.</value>
        public override DateTime UserDefinedDate4
        {
            get { return m_licenseUDDate4; }
            set { m_licenseUDDate4 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedDate5 value, which can store extended licensing information.
        /// </summary>
        /// <value>The DateTime object.</value>
        public override DateTime UserDefinedDate5
        {
            get { return m_licenseUDDate5; }
            set { m_licenseUDDate5 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedNumber1 value, which can store extended licensing information.
        /// </summary>
        /// <value>An integer.</value>
        public override int UserDefinedNumber1
        {
            get { return m_licenseUDNumber1; }
            set { m_licenseUDNumber1 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedNumber2 value, which can store extended licensing information.
        /// </summary>
        /// <value>An integer.</value>
        public override int UserDefinedNumber2
        {
            get { return m_licenseUDNumber2; }
            set { m_licenseUDNumber2 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedNumber3 value, which can store extended licensing information.
        /// </summary>
        /// <value>An integer.</value>
        public override int UserDefinedNumber3
        {
            get { return m_licenseUDNumber3; }
            set { m_licenseUDNumber3 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedNumber4 value, which can store extended licensing information.
        /// </summary>
        /// <value>An integer.</value>
        public override int UserDefinedNumber4
        {
            get { return m_licenseUDNumber4; }
            set { m_licenseUDNumber4 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedNumber5 value, which can store extended licensing information.
        /// </summary>
        /// <value>An integer.</value>
        public override int UserDefinedNumber5
        {
            get { return m_licenseUDNumber5; }
            set { m_licenseUDNumber5 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedFloat1 value, which can store extended licensing information.
        /// </summary>
        /// <value>A floating-point value.</value>
        public override decimal UserDefinedFloat1
        {
            get { return m_licenseUDFloat1; }
            set { m_licenseUDFloat1 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedFloat2 value, which can store extended licensing information.
        /// </summary>
        /// <value>A floating-point value.</value>
        public override decimal UserDefinedFloat2
        {
            get { return m_licenseUDFloat2; }
            set { m_licenseUDFloat2= value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedFloat3 value, which can store extended licensing information.
        /// </summary>
        /// <value>A floating-point value.</value>
        public override decimal UserDefinedFloat3
        {
            get { return m_licenseUDFloat3; }
            set { m_licenseUDFloat3 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedFloat4 value, which can store extended licensing information.
        /// </summary>
        /// <value>A floating-point value.</value>
        public override decimal UserDefinedFloat4
        {
            get { return m_licenseUDFloat4; }
            set { m_licenseUDFloat4 = value; }
        }

        /// <summary>
        /// Gets or sets the UserDefinedFloat5 value, which can store extended licensing information.
        /// </summary>
        /// <value>A floating-point value.</value>
        public override decimal UserDefinedFloat5
        {
            get { return m_licenseUDFloat5; }
            set { m_licenseUDFloat5 = value; }
        }

        /// <summary>
        /// Gets or sets the latest version number of the application
        /// </summary>
        /// <value>A string.</value>
        public override string LatestVersion
        {
            get { return m_licenseLatestVersion; }
            set { m_licenseLatestVersion = value; }
        }

        /// <summary>
        /// Gets or sets the current version number of the application
        /// </summary>
        /// <value>A string.</value>
        public override string CurrentVersion
        {
            get { return m_licenseCurrentVersion; }
            set { m_licenseCurrentVersion = value; }
        }

        /// <summary>
        /// Gets or sets the trigger code which must match for the license to be valid.
        /// </summary>
        /// <value>An integer.</value>
        public override int TriggerCode
        {
            get { return m_licenseTriggerCode; }
            set { m_licenseTriggerCode = value; }
        }

        /// <summary>
        /// Gets or sets the fixed trigger code which must match for the license to be valid.
        /// </summary>
        /// <value>An integer.</value>
        public override int TriggerCodeFixedValue
        {
            get { return m_licenseTriggerCodeFixedValue; }
            set { m_licenseTriggerCodeFixedValue = value; }
        }

        /// <summary>
        /// Gets or sets the license custom data value.
        /// </summary>
        /// <value>A string.</value>
        public override string LicenseCustomData
        {
            get { return m_licenseCustomData; }
            set { m_licenseCustomData = value; }
        }

        /// <summary>
        /// Gets or sets the warning threshold counter for the license.
        /// </summary>
        /// <value>An integer.</value>
        public override int LicenseCounter
        {
            get { return m_licenseCounter; }
            set { m_licenseCounter = value; }
        }

        /// <summary>
        /// Gets or sets the email of the licensee.
        /// </summary>
        /// <value>A string.</value>
        public override string LicenseeEmail
        {
            get { return m_emailAddress; }
            set { m_emailAddress = value; }
        }

        /// <summary>
        /// Gets or sets the name of the licensee.
        /// </summary>
        /// <value>A string.</value>
        public override string LicenseeName
        {
            get { return m_fullName; }
            set { m_fullName = value; }
        }

        /// <summary>
        /// Gets or sets the action to take to update the license.
        /// </summary>
        /// <value>A string.</value>
        public override string LicenseUpdate
        {
            get { return m_licenseUpdate; }
            set { m_licenseUpdate = value; }
        }

        /// <summary>
        /// Gets or sets the serial number of the license.
        /// </summary>
        /// <value>A string.</value>
        public override string SerialNumber
        {
            get { return m_transactionSerialNumber; }
            set { m_transactionSerialNumber = value; }
        }

        /// <summary>
        /// Gets or sets the license's first external data reference.
        /// </summary>
        /// <value>A string.</value>
        public override string ExternalReference1
        {
            get { return m_externalDataReference1; }
            set { m_externalDataReference1 = value; }
        }

        /// <summary>
        /// Gets or sets the source of the first external data reference.
        /// </summary>
        /// <value>A string.</value>
        public override string ExternalReference1Source
        {
            get { return m_externalDataReference1Source; }
            set { m_externalDataReference1Source = value; }
        }

        /// <summary>
        /// Gets or sets the license's second external data reference.
        /// </summary>
        /// <value>A string.</value>
        public override string ExternalReference2
        {
            get { return m_externalDataReference2; }
            set { m_externalDataReference2 = value; }
        }

        /// <summary>
        /// Gets or sets the source of the second external data reference.
        /// </summary>
        /// <value>A string.</value>
        public override string ExternalReference2Source
        {
            get { return m_externalDataReference2Source; }
            set { m_externalDataReference2Source = value; }
        }
        #endregion

        /// <summary>
        /// Adds LastUpdated, stamped with the current UTC time, and the current identifiers to the
        /// base license XML, so each call produces a new timestamp.
        /// </summary>
        internal override XmlDocument getLicenseDataXml()
        {
            // This function is only to be used in GetWritableLicenseFile.
            XmlDocument licenseDocument = base.getLicenseDataXml();

            // Safely use the License node guaranteed to be in this license document
            XmlElement licenseNode = (XmlElement)licenseDocument.DocumentElement.SelectSingleNode("License");

            // Write the LastUpdated date
            XmlHelper.AddNewElement(ref licenseDocument, ref licenseNode, "LastUpdated", DateTime.UtcNow);

            // Activation data is embedded only when identifiers exist. With no identifiers, no
            // element is added.
            if (CurrentIdentifiers.Count > 0)
                XmlHelper.ImportDocument(ref licenseDocument, ref licenseNode, SystemIdentifier.GenerateActivationDataXml(CurrentIdentifiers));

            return licenseDocument;
        }
    }
}
