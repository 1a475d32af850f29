/*
 * Supplies one HostNameItem whose value is the local host name resolved through DNS; GetHostEntry
 * throws if resolution fails, and nothing here catches that.
 */
using System.Collections.Generic;
using System.Text;
using System.Net;

internal class HostNameSource : InventorySource
{

    protected const string ServerHostNameKey = "ServerHostName";

    public HostNameSource()
        :
        base(Strings.GetString(33713))
    {
    }

    public override List<InventoryItem> GetItems()
    {
        return new List<InventoryItem>() { new HostNameItem(Strings.GetString(33734), Dns.GetHostEntry(Dns.GetHostName()).HostName) } ;

    }

}
