/*
 * Connects the channel to the device named by the first comma-separated element of its route path,
 * optionally written as "host:port", and resolves a host name through DNS to an IPv4 address. If
 * the resolved endpoint differs from the remembered one, the existing connection is reset first.
 * An already connected transport returns early. A cancelled connect is reported as a socket
 * timeout, and the reroute and session flags are cleared after each connect attempt.
 */
#pragma warning disable 1591 // disable warning for XML comment in public methods

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using JaltaTec.EvtaVel;
using JaltaTec.Util;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
    public partial class Channel : EvtaVel.Channel
    {
        /// <exception cref="ChannelException"></exception>
        /// <exception cref="DeviceException"></exception>
        public async Task ConnectAsync(Device target)
        {
            IPEndPoint ep;
            string[] addrString = target.RoutePath.Split(new[] { ',' });
            if (addrString[0].Length < 1)
                throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));
            string hostNameOrIP;
            int port = 44818;
            //pattern: [203.0.113.1:44818 - default CIP port]
            hostNameOrIP = addrString[0];
            int colIndex = addrString[0].IndexOf(':');
            if (colIndex != -1)
            {
                try
                {
                    // ushort.Parse limits the port to 0–65535; empty, non-numeric or out-of-range
                    // text after the colon throws, and that is rethrown as a DeviceException.
                    port = ushort.Parse(addrString[0].Substring(colIndex + 1));
                    hostNameOrIP = addrString[0].Substring(0, colIndex);
                }
                catch
                {
                    throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT));
                }
            }
            hostNameOrIP = hostNameOrIP.Trim();
            if (SocketHelper.IsValidIPAddress(hostNameOrIP))
            {
                ep = new IPEndPoint(IPAddress.Parse(hostNameOrIP), port);
            }
            else
            {
                // host name? lookup IP
                IPHostEntry hostentry = await Dns.GetHostEntryAsync(hostNameOrIP).ConfigureAwait(false);
                // Picks the first IPv4 address from the lookup and skips any IPv6 entries.
                ep = new IPEndPoint(Array.Find(hostentry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork), port);
            }

            // if this channel was earlier connected to a different device, make sure to reset the connection
            if (currentEndPoint == null)
            {
                // The first call adopts the endpoint, so the comparison below does not reset the
                // connection.
                currentEndPoint = ep;
            }

            // currentEndPoint is updated on every switch, so a later switch compares
            // against the most recent endpoint.
            if (!currentEndPoint.Equals(ep))
            {
                ResetConnection();
                currentEndPoint = ep;
            }

            // Returning here leaves the reroute and session flags untouched.
            if (this.transport.IsConnected())
                return;
            try
            {
                await this.transport.ConnectAsync(ep, target.TimeoutConnect).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // This SocketException is built only to supply the standard timed-out message and
                // inner exception.
                SocketException sockEx = new SocketException((int)SocketError.TimedOut);
                throw new ChannelException(new ChannelEventArgs(sockEx.Message), sockEx);
            }
            finally
            {
                // These flags are cleared whether the connect succeeded or threw.
                needsReroute = false;
                sessionRegistered = false;
            }
        }
    }
}
#pragma warning restore 1591
