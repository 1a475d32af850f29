using com.garravan.Client.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.garravan.Client.Licensing
{
    /// <summary>	
    /// This class can be used to validate that a license has enough valid aliases, and can be extended to 
    /// create custom constraints that must be met when validating a writable license such as the types of 
    /// system identifiers required.
    /// </summary>
    /// <example> 
    /// return new LicenseAliasValidation(license).Validate();
    /// </example>
    public class LicenseAliasValidation : SystemValidation
    {
        /// <summary>
        /// This is a special value that is used as the parameter for the NumberOfValidAliasesRequired 
        /// property to indicate that ALL licenses must be valid.
        /// </summary>
        public const int REQUIRE_ALL_ALIASES = -1;

        private WritableLicense m_license;
        private bool m_overwriteOlder = true;
        private string m_licenseDirectory = "";
        private int m_numberOfValidAliasesRequired = REQUIRE_ALL_ALIASES;
        private bool m_writeMissingAliases = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="license">The WritableLicense object that is being validated.</param>
        public LicenseAliasValidation(WritableLicense license)
        {
            m_license = license;
        }

        /// <summary>
        /// This property determines whether a newer alias can overwrite the contents of the active license file.
        /// </summary>
        /// <value>The default value is TRUE.</value>
        public bool OverwriteOlder
        {
            get { return m_overwriteOlder; }
            set { m_overwriteOlder = value; }
        }

        /// <summary>
        /// The path of the local license file that we'll attempt to overwrite if a more recent alias is found.
        /// </summary>
        public string LicenseFilePath
        {
            get { return m_licenseDirectory; }
            set { m_licenseDirectory = value; }
        }

        /// <summary>
        /// The number of valid aliases that are required.
        /// </summary>
        /// <value>The default value requires all aliases be valid.</value>
        public int NumberOfValidAliasesRequired
        {
            get { return m_numberOfValidAliasesRequired; }
            set { m_numberOfValidAliasesRequired = value; }
        }

        /// <summary>
        /// This property determines whether we'll attempt to write invalid aliases.
        /// </summary>
        /// <value>The default value is TRUE.</value>
        public bool WriteMissingAliases
        {
            get { return m_writeMissingAliases; }
            set { m_writeMissingAliases = value; }
        }

        /// <summary>
        /// This method will validate each individual license alias as well as count how many of the total
        /// aliases were valid.  It can recover invalid aliases and overwrite the active license file if newer.
        /// </summary>
        /// <returns>Whether the validation was successful.</returns>
        public override bool Validate()
        {
            // With no aliases, success comes only when zero valid aliases are required. The
            // REQUIRE_ALL_ALIASES default fails here with 9204.
            if (m_license.Aliases.Count == 0)
            {
                // return success if we don't require any valid aliases
                if (m_numberOfValidAliasesRequired == 0)
                    return true;

                m_lastError = new LicenseError(9204);
                return false;
            }

            // check that each alias in the list is readable and updateable
            int totalAliasCount;
            int totalValidCount;
            bool result = CheckAndUpdateAliases(out totalAliasCount, out totalValidCount);
            // The error is captured before m_lastError is reset, so the later decision can still
            // report the alias failure.
            LicenseError validationError = m_lastError;

            // reset the local error prior to returning success
            m_lastError = new LicenseError(0);

            // we should not be able to create a license with a date in the future, but verify again here
            try
            {
                // A LastUpdated value ahead of the clock fails the validation regardless of the
                // alias results.
                if (m_license.LastUpdated > DateTime.UtcNow)
                {
                    m_lastError = new LicenseError(9205);
                    return false;
                }
            }
            catch (Exception e)
            {
                m_lastError = new LicenseError(9205, e);
                return false;
            }

            if (m_overwriteOlder)
            {
                LicenseAlias mostCurrentAlias = LicenseAlias.GetMostCurrentAlias(m_license.Aliases);
                // If an alias is newer than the loaded license, it replaces the loaded content and
                // is written back to every alias. When the path names an existing file, that file
                // is overwritten too.
                if (mostCurrentAlias.LastUpdated > m_license.LastUpdated)
                {
                    // overwrite the local file if possible
                    if (!string.IsNullOrEmpty(m_licenseDirectory) && File.Exists(m_licenseDirectory))
                        m_license.WriteAliasToLicenseFile(mostCurrentAlias, m_licenseDirectory);

                    // sync the current license
                    m_license.Load(mostCurrentAlias.Contents);
                    // This runs after Load, so every alias receives the content newly loaded from
                    // the most current alias.
                    m_license.WriteAliases(out int _, out int _);
                }
            }

            // if not all aliases are valid
            if (!result)
            {
                // if all aliases are required, every alias must be valid
                bool validationError9205 = validationError.ErrorNumber == 9205;
                // A 9205 error from the alias checks fails the validation even when enough aliases
                // were valid.
                if (REQUIRE_ALL_ALIASES == m_numberOfValidAliasesRequired)
                {
                    if (totalValidCount != m_license.Aliases.Count || validationError9205)
                    {
                        m_lastError = validationError;
                        return false;
                    }
                }
                else if (totalValidCount < m_numberOfValidAliasesRequired || validationError9205)
                {
                    m_lastError = validationError;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when every alias ends up valid. Aliases that failed with 9200 are
        /// rewritten from the most current alias, but only if at least one alias was already valid.
        /// </summary>
        private bool CheckAndUpdateAliases(out int totalCount, out int totalValidCount)
        {
            var invalidAliases = new List<LicenseAlias>();
            var lastError = new LicenseError(0);
            totalCount = m_license.Aliases.Count;
            totalValidCount = 0;

            if (totalCount == 0)
                return true;

            foreach (LicenseAlias alias in m_license.Aliases)
            {
                if (alias.CheckAlias())
                    totalValidCount++;
                else
                {
                    if (m_writeMissingAliases && alias.LastError.ErrorNumber == 9200)
                    {
                        invalidAliases.Add(alias);
                        // When several aliases fail, only the last failure's error is kept.
                        lastError = alias.LastError;
                    }
                    else
                        lastError = alias.LastError;
                }
            }

            // write missing aliases
            if (invalidAliases.Count > 0 && totalValidCount > 0)
            {
                // determine which valid alias should be written to replace the invalid ones
                LicenseAlias mostCurrentAlias = LicenseAlias.GetMostCurrentAlias(m_license.Aliases);

                // write the most recent alias to the invalid aliases
                foreach (LicenseAlias alias in invalidAliases)
                {
                    // An alias counts as valid only if both the write and the re-check succeed.
                    if (alias.WriteAlias(mostCurrentAlias.Contents) && alias.CheckAlias())
                        totalValidCount++;
                    else
                        lastError = alias.LastError;
                }

                // If the only remaining error is 9200 and some aliases are valid, the error is
                // cleared. Otherwise m_lastError keeps the value it had when this method was
                // called.
                if (lastError.ErrorNumber == 9200 && totalValidCount > 0)
                    m_lastError = new LicenseError(0);
            }
            else
                m_lastError = lastError;

            return totalValidCount == totalCount;
        }
    }
}
