/*
 * Inventory item holding a host name. The parameterless and one-argument constructors name it with
 * a fixed prefix plus a new GUID, so each instance gets a unique name, while the other
 * constructors take name and value as given.
 */
using System;
using System.Text;

internal class HostNameItem : InventoryItem
{
    public HostNameItem()
    {
        name = Strings.GetString(33459) + System.Guid.NewGuid().ToString();
    }

    public HostNameItem(string name)
    {
        this.name = Strings.GetString(33300) + System.Guid.NewGuid().ToString();
        itemValue = name;
    }

    public HostNameItem(string text, string value)
        :
        base(text, value)
    {

    }

    public HostNameItem(string text, string value, string writableValue)
        :
        base(text, value, writableValue, Strings.GetString(33383))
    {

    }

    public override string ItemType
    {
        get
        {
            return Strings.GetString(33710);
        }
    }

}
