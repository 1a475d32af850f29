/*
 * Inventory item holding a license id as decimal text. The parameterless and id-only constructors
 * name it with a fixed prefix plus a new GUID; the four-argument form sets a digest override and a
 * fixed type tag.
 */
using System;
using System.Text;

internal class LicenseItem : InventoryItem
{
    public LicenseItem()
    {
        name = Strings.GetString(36813) + System.Guid.NewGuid().ToString();
    }

    public LicenseItem(int id)
    {
        name = Strings.GetString(36668) + System.Guid.NewGuid().ToString();
        itemValue = id.ToString();
    }

    public LicenseItem(string text, int id)
        :
        base(text, id.ToString())
    {

    }

    public LicenseItem(string text, int id, string value)
        :
        base(text, id.ToString(), value, Strings.GetString(36691))
    {

    }


    public override string ItemType
    {
        get
        {
            return Strings.GetString(36004);
        }
    }


}
