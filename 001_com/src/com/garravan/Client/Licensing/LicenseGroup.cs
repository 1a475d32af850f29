#region LicenseGroup.cs

using System.Xml;
using com.garravan.Client.Utils;

namespace com.garravan.Client.Licensing
{
    /// <summary>
    /// Class defining data members used for selecting a license group.
    /// </summary>
    public class LicenseGroup : LicenseDataObject
    {
        private int _licenseGroupID;
        string _licenseGroupName = string.Empty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LicenseGroup()
            : base()
        {
        }

        /// <summary>
        /// Constructs a LicenseGroup object from an XML node.
        /// </summary>
        /// <param name="node"></param>
        internal LicenseGroup(XmlNode node)
        {
            
            // The ID stays 0 when the helper does not set it, and the name stays empty. Written
            // back out, such an object sends neither element.
            XmlHelper.GetNodeValue(node, "LicenseGroupID", ref _licenseGroupID );
            XmlHelper.GetNodeValue(node, "LicenseGroupName", ref _licenseGroupName, true);
        }

        /// <summary>
        /// The unique identifier of the license group which identifies this license group in the GarraVan database.
        /// May not be changed after the object has been initialized.  For SSAutomation method calls, only one of
        /// LicenseGroupID or LicenseGroupName is required.  If both are specified, the LicenseGroupID will take priority.
        /// You can obtain the available values by using SSAutomation.GetLicenseGroups.
        /// 
        /// XML Tag: <c>LicenseGroupID</c>
        /// <para>Required: No; Maximum Length: 50</para>
        /// </summary>
        public int LicenseGroupID
        {
            get
            {
                return _licenseGroupID;
            }
            set
            {
                // The setters follow the same lock rule as the other data objects. Once
                // isImmutable is true, an ID change throws.
                throwIfImmutable();
                _licenseGroupID = value;
            }
        }

        /// <summary>
        /// Name of the License Group.  For SSAutomation method calls, only one of LicenseGroupID or LicenseGroupName is required.
        /// If both are specified, the LicenseGroupID will take priority.  You can obtain the available values by using SSAutomation.GetLicenseGroups.
        /// 
        /// XML Tag: <c>LicenseGroupName</c>
        /// <para>Required: No</para>
        /// <para>Maximum Length: 50</para>
        /// </summary>
        public string LicenseGroupName
        {
            get
            {
                return _licenseGroupName;
            }
            set
            {
                throwIfImmutable();
                _licenseGroupName = value;
            }
        }

        /// <summary>
        /// Builds the LicenseGroup element. Unlike the other objects, no element is required. The
        /// ID is written only when it is positive, and the name only when it is non-empty, so a
        /// default object produces an empty LicenseGroup element.
        /// </summary>
        internal virtual XmlDocument getXMLDocument()
        {
            XmlDocument xmlDocument = XmlHelper.CreateDocument("LicenseGroup");

            // Zero and negative IDs are both left out. Zero, the default, therefore means that no
            // ID is given.
            if (this.LicenseGroupID > 0)
                XmlHelper.AddNewElement(ref xmlDocument, "LicenseGroupID", this.LicenseGroupID);

            if (!string.IsNullOrEmpty(this.LicenseGroupName))
                XmlHelper.AddNewElement(ref xmlDocument, "LicenseGroupName", this.LicenseGroupName);

            return xmlDocument;
        }
    }
}
#endregion
