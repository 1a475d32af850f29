using System;

namespace com.garravan.Client.Licensing
{
    /// <summary>	
    /// This class can be used to validate that the EffectiveStartDate was in effect and the EffectiveEndDate
    /// has not yet occurred, and the signature date has not occurred yet.  It can be extended to create custom 
    /// constraints that must be met when validating a license such as whether to ignore the time in the date.
    /// </summary>
    /// <example> 
    /// return new LicenseEffectiveDateValidation(license).Validate();
    /// </example>
    public class LicenseEffectiveDateValidation : SystemValidation
    {
        private License m_license;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="license">The License object that is being validated.</param>
        public LicenseEffectiveDateValidation(License license)
        {
            m_license = license;
        }

        /// <summary>
        /// This method attempts to validate that the EffectiveStartDate was in effect and the EffectiveEndDate
        /// has not yet occurred, and the signature date has not occurred yet.
        /// </summary>
        /// <returns>Whether the validation was successful.</returns>
        public override bool Validate()
        {
            // All three checks compare calendar dates in UTC, so the time of day in the license
            // dates is ignored.
            DateTime val = DateTime.UtcNow.Date;

            // ensure license is not too early and has not started yet
            if (val.Subtract(m_license.EffectiveStartDate.Date).TotalDays < 0)
            {
                m_lastError = new LicenseError(9202);
                return false;
            }

            // ensure license is not too late, and has expired
            val = DateTime.UtcNow.Date;
            // The end date is exclusive. A license ending on 10 June fails from 10 June UTC
            // onward.
            if (val.Subtract(m_license.EffectiveEndDate.Date).TotalDays >= 0)
            {
                m_lastError = new LicenseError(9203);
                return false;
            }

            // if the revalidation signature date is after the current date, report an error
            val = DateTime.UtcNow.Date;
            // A signature date later than today suggests the clock was set back, and it is
            // reported as 9301.
            if (val.Subtract(m_license.SignatureDate.Date).TotalDays < 0)
            {
                m_lastError = new LicenseError(9301);
                return false;
            }

            return true;
        }
    }
}
