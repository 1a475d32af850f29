namespace com.garravan.Client.Licensing
{
    /// <summary>	
    /// This class provides a convenient set of existing validation types in the form of child classes that can 
    /// be easily extended to perform customized validations on the license after the license is loaded.
    /// </summary>
    /// <example> 
    /// if (!licenseObject.Load(data))<br />
    /// &#9;return false;<br />
    /// <br />
    /// SystemValidation validation = new LicenseAliasValidation(licenseObject);<br />
    /// if (!validation.Validate())<br />
    /// &#9;return false;
    /// </example> 
    public abstract class SystemValidation
    {
        /// <summary>
        /// This is internal so that derived validations in this assembly can set it directly. Each
        /// Validate call leaves its outcome here.
        /// </summary>
        internal LicenseError m_lastError = new LicenseError(0);

        /// <summary>
        /// Classes will define their own validation method.
        /// </summary>
        /// <returns>A bool indicating whether the validation attempt succeeded.</returns>
        public abstract bool Validate();

        /// <summary>
        /// This property indicates the LicenseError object generated when performing the last validation method invocation.
        /// </summary>
        public virtual LicenseError LastError
        {
            get { return m_lastError; }
            set { m_lastError = value; }
        }
    }
}
