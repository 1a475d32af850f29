/*
 * Inventory item holding a user name. The auto-named constructors number items from nextIndex, a
 * static counter separate from the base class's. The two- and three-argument forms take name and
 * value directly, and the three-argument form adds a digest override and a fixed type tag.
 */
using System.Text;

internal class UserItem : InventoryItem
{
    protected static int nextIndex = 1;   // Counter

    public UserItem()
    {
        name = Strings.GetString(33261) + nextIndex.ToString();
        nextIndex++;
    }

    public UserItem(string userName)
    {
        name = Strings.GetString(33278) + nextIndex.ToString();
        nextIndex++;
        itemValue = userName;
    }

    public UserItem(string text, string value)
        :
        base(text, value)
    {

    }

    public UserItem(string text, string value, string writableValue)
        :
        base(text, value, writableValue, Strings.GetString(33035))
    {

    }

    public override string ItemType
    {
        get
        {
            return Strings.GetString(33044);
        }
    }

}
