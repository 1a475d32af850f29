using System.Collections.Generic;

namespace com.garravan.Client.Licensing
{
    /// <summary>	
    /// This class can be used to validate that the license has one of the valid Product Id values specified, 
    /// and optionally that it also has one of the valid Product Option Id values specified.  It can be extended 
    /// to create custom constraints that must be met when validating a license.
    /// </summary>
    /// <example> 
    /// return new LicenseProductValidation(license, validProductID).Validate();
    /// </example>
    public class LicenseProductValidation : SystemValidation
    {
        private License m_license;
        private List<int> m_productIDs = new List<int>();
        private List<int> m_productOptionIDs = new List<int>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="license">The License object that is being validated.</param>
        /// <param name="validProductID">The valid product ID value.</param>
        public LicenseProductValidation(License license, int validProductID)
        {
            m_license = license;
            m_productIDs.Add(validProductID);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="license">The License object that is being validated.</param>
        /// <param name="validProductID">The valid product ID value.</param>
        /// <param name="validProductOptionID">The valid product option ID value.</param>
        public LicenseProductValidation(License license, int validProductID, int validProductOptionID)
        {
            m_license = license;
            m_productIDs.Add(validProductID);
            m_productOptionIDs.Add(validProductOptionID);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="license">The License object that is being validated.</param>
        /// <param name="validProductIDs">The array of valid product ID values.</param>
        public LicenseProductValidation(License license, IEnumerable<int> validProductIDs)
        {
            m_license = license;
            foreach (int item in validProductIDs)
                m_productIDs.Add(item);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="license">The License object that is being validated.</param>
        /// <param name="validProductID">The valid product ID value.</param>
        /// <param name="validProductOptionIDs">The array of valid product option ID values.</param>
        public LicenseProductValidation(License license, int validProductID, IEnumerable<int> validProductOptionIDs)
        {
            m_license = license;
            m_productIDs.Add(validProductID);
            foreach (int item in validProductOptionIDs)
                m_productOptionIDs.Add(item);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="license">The License object that is being validated.</param>
        /// <param name="validProductIDs">The array of valid product ID values.</param>
        /// <param name="validProductOptionIDs">The array of valid product option ID values.</param>
        public LicenseProductValidation(License license, IEnumerable<int> validProductIDs, IEnumerable<int> validProductOptionIDs)
        {
            m_license = license;
            foreach (int item in validProductIDs)
                m_productIDs.Add(item);
            foreach (int item in validProductOptionIDs)
                m_productOptionIDs.Add(item);
        }

        /// <summary>
        /// This method attempts to validate that the license has one of the valid Product Id values specified, 
        /// and optionally that it also has one of the valid Product Option Id values specified.
        /// </summary>
        /// <returns>Whether the validation was successful.</returns>
        public override bool Validate()
        {
            // The error is cleared first, so a success never leaves a stale error behind.
            m_lastError = new LicenseError(0);

            // if no product id values were specified, allow success for all values
            if (m_productIDs.Count == 0)
                return true;

            // check whether the valid product ID values contain the license's value
            bool foundProductId = false;
            foreach (int prodId in m_productIDs)
            {
                // This compares against m_license.Product.ProductID, so Product must not be null
                // when product IDs are given.
                if (prodId == m_license.Product.ProductID)
                {
                    foundProductId = true;
                    break;
                }
            }

            // if the valid product list didn't contain the license's value, return an error
            if (!foundProductId)
            {
                m_lastError = new LicenseError(9021);
                return false;
            }

            // if no product option values were specified, return success
            if (m_productOptionIDs.Count == 0)
                return true;

            // check whether the valid product option ID values contain the license's value
            bool foundOptionId = false;
            foreach (int prodOptionId in m_productOptionIDs)
            {
                // This compares against m_license.ProductOption.ProdOptionID, so ProductOption
                // must not be null when option IDs are given.
                if (prodOptionId == m_license.ProductOption.ProdOptionID)
                {
                    foundOptionId = true;
                    break;
                }
            }

            // if the valid product options list didn't contain the license's value, return an error
            if (!foundOptionId)
            {
                // 9022 is reported only when the product matched but the option did not.
                m_lastError = new LicenseError(9022);
                return false;
            }

            return true;
        }
    }
}
