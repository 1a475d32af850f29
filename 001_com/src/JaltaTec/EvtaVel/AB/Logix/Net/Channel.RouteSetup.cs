/*
 * Sends a connection request to the device and checks the reply's item types, first byte and
 * status before marking the route as set. Exactly one status value leads to a retry, and another
 * leads to a quiet return. On success it stores a counter read from the reply, records the route
 * path and flags the device as initialized.
 */
using JaltaTec.EvtaVel;
using System;
using System.Threading.Tasks;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
    public partial class Channel : JaltaTec.EvtaVel.Channel
    {
        private async Task TryInitializeConnectionNative(Device ct)
        {
            // Micro800 devices are flagged uninitialized first, so a skipped or failed attempt
            // leaves them that way.
            if (ct.Model == Model.Micro800) ct.Initialized = false;
            // The exchange runs when no route is recorded or the last activity is over 30 seconds
            // old; otherwise nothing is sent.
            if (!needsReroute || DateTime.Now - lastActivity > TimeSpan.FromSeconds((double)30))
            {
                // The check num-- > 0 passes for 10 down to 1, allowing up to 11 attempts in all.
                int num = 10;
                CipResponse response;
                while (true)
                {
                    CipRequest request = BuildForwardOpenRequest(ct);
                    try
                    {
                        response = await SendRequestAsync(request, ct).ConfigureAwait(continueOnCapturedContext: false);
                        lastActivity = DateTime.Now;
                    }
                    catch
                    {
                        // Any send failure becomes a channel error, and the original exception is
                        // dropped.
                        throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.CIP_FORWARD_OPEN));
                    }
                    if (response.Data.AddressItemType != (ushort)PathWriter.ItemType.Null || response.Data.AddressLength != 0)
                    {
                        throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
                    }
                    if (response.Data.DataItemType != (ushort)PathWriter.ItemType.UnconnectedData)
                    {
                        throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
                    }
                    ItemTable reply = new ItemTable(response.Data);
                    if (reply.FirstByte != 219)
                    {
                        throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
                    }
                    if (reply.Field2 != 0)
                    {
                        int num2 = reply.Field2;
                        // Statuses above 255 take Field4 into bits 16 and up; for example, Field2
                        // 256 and Field4 1 give 65792.
                        if (num2 > 255)
                        {
                            num2 |= reply.Field4 << 16;
                        }
                        if (num2 == 16777473 && num-- > 0)
                        {
                            continue;
                        }
                        // This status clears the route flag and returns without raising an error,
                        // leaving the device uninitialized.
                        if (num2 == 8)
                        {
                            needsReroute = false;
                            ct.Initialized = false;
                            return;
                        }
                        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, num2));
                    }
                    // Reads the four bytes at offset 4 of the reply.
                    requestCounter = BitConverter.ToUInt32(reply.Bytes, 4);
                    needsReroute = true;
                    lastRoutePath = ct.RoutePath;
                    ct.Initialized = true;
                    break;
                }
            }
        }
    }
}
