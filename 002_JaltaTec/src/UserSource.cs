/*
 * Supplies one UserItem under a fixed name, whose value is Environment.UserName, the user name of
 * the current thread.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal class UserSource : InventorySource
{

    protected const string UserNameKey = "UserName";

    public UserSource()
        :
        base(Strings.GetString(33057))
    {
    }

    public override List<InventoryItem> GetItems()
    {
        return new List<InventoryItem>() { new UserItem(Strings.GetString(33080), Environment.UserName) };

    }

}
