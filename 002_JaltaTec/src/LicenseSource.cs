/*
 * Source of license items: GetItems always returns an empty list, so license items come only from
 * CreateLicenseItems, which wraps one id in a GUID-named LicenseItem.
 */
using System.Collections.Generic;
using System.Text;

internal class LicenseSource : InventorySource
{

    protected const string LicenseIdKey = "LicenseID";

    public LicenseSource()
        :
        base(Strings.GetString(36016))
    {
    }

    public override List<InventoryItem> GetItems()
    {

        return new List<InventoryItem>();
    }

    public List<InventoryItem> CreateLicenseItems(int LicenseId)
    {
        return new List<InventoryItem>() { new LicenseItem(LicenseId) };
    }

}
