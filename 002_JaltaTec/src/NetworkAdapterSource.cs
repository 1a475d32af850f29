/*
 * Lists network adapters as items keyed by physical address. GetItems walks every interface the OS
 * reports, skips those IsExcluded rejects, and names the rest with a running number. IsExcluded
 * applies its tests in a fixed order, and the first decisive one wins: excluded interface types,
 * an empty address, a Unix name-prefix allowlist, an address prefix, a description keep-string,
 * and finally a name or description denylist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;

internal class NetworkAdapterSource : InventorySource
{

    private const string NicMacKey = "NicMac";

    public NetworkAdapterSource()
        :
        base(Strings.GetString(35930))
    {
    }

    public override List<InventoryItem> GetItems()
    {
        // counter advances only for kept adapters, so names run 1, 2, 3 with no gaps, and they
        // depend on the order in which the OS returns interfaces.
        int counter = 1;
        List<InventoryItem> nics = new List<InventoryItem>();

        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (var ni in interfaces)
        {
            if (!IsExcluded(ni))
            {
                PhysicalAddress address = ni.GetPhysicalAddress();
                nics.Add(new NetworkAdapterItem(Strings.GetString(35923) + counter.ToString(), address.ToString()));
                counter++;
            }
        }

        return nics;
    }

    protected static bool IsExcluded(NetworkInterface networkInterface)
    {
        switch (networkInterface.NetworkInterfaceType)
        {
            // Point-to-point, loopback and tunnel interfaces are excluded before their address is
            // read.
            case NetworkInterfaceType.Ppp:
            case NetworkInterfaceType.Loopback:
            case NetworkInterfaceType.Tunnel:
                return true;
            default:
                {
                    PhysicalAddress address = networkInterface.GetPhysicalAddress();

                    // An interface whose address text is empty has no hardware address and is
                    // excluded.
                    if (string.IsNullOrEmpty(address.ToString()))
                        return true;

                    // When the runtime reports PlatformID.Unix, an interface is kept only if its
                    // name starts, ignoring case, with one of these prefixes; any other name is
                    // excluded here.
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        string[] virtualLikePatterns = new string[] {
                                                                Strings.GetString(35937),
                                                                Strings.GetString(35938),
                                                                Strings.GetString(35967),
                                                                Strings.GetString(35963),
                                                                Strings.GetString(35956)
                                                            };

                        bool isKnownName = false;

                        foreach (string virtualLikePattern in virtualLikePatterns)
                        {
                            if (networkInterface.Name.StartsWith(virtualLikePattern, StringComparison.OrdinalIgnoreCase))
                            {
                                isKnownName = true;
                                break;
                            }
                        }

                        if (!isKnownName) return true;
                    }

                    string[] addressPatterns = new string[] { Strings.GetString(35953)}; 

                    foreach (string pattern in addressPatterns)
                    {
                        // The length test keeps Substring from throwing on short addresses; a
                        // prefix match excludes the adapter.
                        if ((address.ToString().Length >= pattern.Length) && address.ToString().Substring(0, pattern.Length).Equals(pattern, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }


                    // A description containing this string keeps the adapter and returns before
                    // the denylist below is checked; the earlier exclusions still apply.
                    if (networkInterface.Description.IndexOf(Strings.GetString(36232), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return false;
                    }

                    string[] patterns = new string[] {
                                                        Strings.GetString(36267),
                                                        Strings.GetString(36256),
                                                        Strings.GetString(36276),
                                                        Strings.GetString(36302),
                                                        Strings.GetString(36309),
                                                        Strings.GetString(36327),
                                                        Strings.GetString(36339),
                                                        Strings.GetString(36139),
                                                        Strings.GetString(36155),
                                                        Strings.GetString(36170),
                                                        Strings.GetString(36188),
                                                        Strings.GetString(36196),
                                                        Strings.GetString(36208)
                                                    };

                    foreach (string pattern in patterns)
                    {
                        // A substring match anywhere in the name or description, ignoring case,
                        // excludes the adapter.
                        if ((networkInterface.Name.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0) || (networkInterface.Description.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            return true;
                        }
                    }

                    // An adapter that passes every test is kept.
                    return false;
                }
        }
    }
}
