/*
 * Inventory item holding an adapter's physical address. The auto-named constructors number items
 * from nextIndex, a counter separate from the base class's, and also run the base parameterless
 * constructor. PhysicalAddress.ToString gives uppercase hex digits without separators, so an item
 * built from a string matches one built from a PhysicalAddress only when the string uses that
 * layout.
 */
using System.Text;
using System.Net.NetworkInformation;

internal class NetworkAdapterItem : InventoryItem
{
    /// <summary>
    /// Static, so numbering continues across all adapter items created in the process and never
    /// resets.
    /// </summary>
    protected static int nextIndex = 1;   // Counter

    public NetworkAdapterItem()
    {
        name = Strings.GetString(36042) + nextIndex.ToString();
        nextIndex++;
    }

    public NetworkAdapterItem(string physicalAddress)
    {
        name = Strings.GetString(36095) + nextIndex.ToString();
        nextIndex++;
        itemValue = physicalAddress;
    }

    public NetworkAdapterItem(PhysicalAddress physicalAddress)
    {
        name = Strings.GetString(35858) + nextIndex.ToString();
        nextIndex++;
        itemValue = physicalAddress.ToString();
    }

    public NetworkAdapterItem(NetworkInterface networkInterface)
    {
        name = Strings.GetString(35872) + nextIndex.ToString();
        nextIndex++;
        itemValue = networkInterface.GetPhysicalAddress().ToString();
    }


    public NetworkAdapterItem(string text, string value)
        :
        base(text, value)
    {

    }

    public NetworkAdapterItem(string text, string value, string writableValue)
        :
        base(text, value, writableValue, Strings.GetString(35894))
    {

    }

    public override string ItemType
    {
        get
        {
            return Strings.GetString(35908);
        }
    }


}
