using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
	/// <summary>
	/// The request/reply exchange on the socket, the route and Forward Open encoders, the type
	/// mapping of discovered tags, and the synchronous forms of the route methods (Channel.RouteAndSingleReads.cs, Channel.RouteSetup.cs).
	/// </summary>
	public partial class Channel : JaltaTec.EvtaVel.Channel
	{
		/// <summary>
		/// Sends one encapsulation packet and reads the reply: its 24-byte header, then the length
		/// the header gives. A short read resets the connection; a non-zero encapsulation status is
		/// a device error.
		/// </summary>
		private CipResponse _SendReceived(CipRequest request, Device device)
		{
			request.WriteTable();
			transport.Write3(request.GetBytes(), device.TimeoutTransaction);
			byte[] header = new byte[CipRequest.HeaderSize];
			if (transport.Read2(header, 0, header.Length, device.TimeoutTransaction) != header.Length)
			{
				ResetConnection();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
			}
			byte[] reply = new byte[header.Length + BitConverter.ToUInt16(header, 2)];
			Buffer.BlockCopy(header, 0, reply, 0, header.Length);
			if (transport.Read2(reply, header.Length, reply.Length - header.Length, device.TimeoutTransaction) != reply.Length - header.Length)
			{
				ResetConnection();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
			}
			return Reply(reply);
		}

		private async Task<CipResponse> _SendReceivedAsync(CipRequest request, Device device)
		{
			request.WriteTable();
			await transport.WriteAsync3(request.GetBytes(), device.TimeoutTransaction).ConfigureAwait(false);
			byte[] header = new byte[CipRequest.HeaderSize];
			if (await transport.ReadAsync2(header, 0, header.Length, device.TimeoutTransaction).ConfigureAwait(false) != header.Length)
			{
				ResetConnection();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
			}
			byte[] reply = new byte[header.Length + BitConverter.ToUInt16(header, 2)];
			Buffer.BlockCopy(header, 0, reply, 0, header.Length);
			if (reply.Length > header.Length && await transport.ReadAsync2(reply, header.Length, reply.Length - header.Length, device.TimeoutTransaction).ConfigureAwait(false) != reply.Length - header.Length)
			{
				ResetConnection();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
			}
			return Reply(reply);
		}

		private static CipResponse Reply(byte[] reply)
		{
			uint status = BitConverter.ToUInt32(reply, 8);
			if (status != 0)
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, (int)status));
			return new CipResponse(reply);
		}

		private Task<CipResponse> SendRequestAsync(CipRequest request, Device device) => _SendReceivedAsync(request, device);

		/// <summary>
		/// The route bytes of the device's route path after the address: port (default 1), slot
		/// (default 0), then further port/link values as Forward Close encodes them; with
		/// toMessageRouter the Message Router path (20 02 24 01) follows. Throws on a value that is
		/// not a byte.
		/// </summary>
		private void BuildRoutePath(Device device, bool toMessageRouter, out byte[] routePath, out int words)
		{
			string[] segments = device.RoutePath.Split(',');
			var path = new List<byte>();
			path.Add(segments.Length > 1 ? byte.Parse(segments[1]) : (byte)1);
			path.Add(segments.Length > 2 ? byte.Parse(segments[2]) : (byte)0);
			for (int i = 3; i < segments.Length; i++)
			{
				if (segments[i] == ResourceStrings2.Lookup(124175) || segments[i] == ResourceStrings2.Lookup(118853))
					path.Add(2);
				else if (segments[i] == ResourceStrings2.Lookup(118855) || segments[i] == ResourceStrings2.Lookup(118879))
					path.Add(3);
				else if (segments[i].Length == 0)
					path.Add(0);
				else
					path.Add(byte.Parse(segments[i]));
			}
			if ((path.Count & 1) == 1)
				path.Add(0);
			if (toMessageRouter)
				path.AddRange(new byte[] { 0x20, 0x02, 0x24, 0x01 });
			routePath = path.ToArray();
			words = routePath.Length / 2;
		}

		/// <summary>
		/// Forward Open (0x54) to the Connection Manager, connection size currentConnectionSize.
		/// </summary>
		private CipRequest BuildStandardForwardOpenRequest(Device device)
		{
			return ForwardOpenRequest(device, 0x54, currentConnectionSize);
		}

		/// <summary>
		/// Large Forward Open (0x5B), connection size MaxConnectionSize.
		/// </summary>
		private CipRequest BuildForwardOpenRequest(Device device)
		{
			// A fresh serial for every request, as ForwardOpenAsync draws for BuildStandardForwardOpenRequest, so a retry does
			// not resend the triad the controller refused.
			sequenceId = (ushort)(transactionRandom.Next(0, 65535) & 0xFFFF);
			return ForwardOpenRequest(device, 0x5B, MaxConnectionSize);
		}

		/// <summary>
		/// Serial number, vendor and originator serial are the ones Forward Close sends back.
		/// </summary>
		private CipRequest ForwardOpenRequest(Device device, byte service, int size)
		{
			CipRequest request = new CipRequest(new CipService(ServiceCode.SendRRData, connectionId2));
			request.AppendBytes((uint)0);
			request.AppendBytes((ushort)5);
			PathWriter path = new PathWriter(PathWriter.ItemType.UnconnectedData);
			path.AddBytes(new byte[] { service, 0x02, 0x20, 0x06, 0x24, 0x01, 0x0A, 0x05 });
			path.AddUInt32(0);								// O->T connection id, chosen by the target
			path.AddUInt32((uint)transactionRandom.Next());	// T->O connection id
			path.AddUInt16(sequenceId);
			path.AddUInt16(0x5341);
			path.AddUInt32(0x08040201);
			path.AddBytes(new byte[] { 1, 0, 0, 0 });		// timeout multiplier, reserved
			path.AddUInt32(2000000);							// O->T RPI
			if (service == 0x5B) path.AddUInt32((uint)(0x42000000 | size)); else path.AddUInt16((ushort)(0x4200 | size));
			path.AddUInt32(2000000);							// T->O RPI
			if (service == 0x5B) path.AddUInt32((uint)(0x42000000 | size)); else path.AddUInt16((ushort)(0x4200 | size));
			path.AddByte(0xA3);								// transport class 3, application trigger
			byte[] route;
			int words;
			try
			{
				BuildRoutePath(device, true, out route, out words);
			}
			catch
			{
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT));
			}
			path.AddByte((byte)words);
			path.AddBytes(route);
			RoutePathBuilder2 cpf = new RoutePathBuilder2();
			cpf.Add(new PathWriter(PathWriter.ItemType.Null));
			cpf.Add(path);
			request.WriteBytes(cpf.GetBytes());
			request.WriteTable();
			return request;
		}

		/// <summary>
		/// Sets the item's kind from the CIP type a Read Tag Fragmented reply gives. A structure is a
		/// STRING when the item asked for one, else raw structure bytes.
		/// </summary>
		private void SetKindFromType(short type, Item item, Device device)
		{
			switch ((ushort)type)
			{
				case 0xC1: item.InternalType = DataKind.BOOL; break;
				case 0xC2: item.InternalType = DataKind.SINT; break;
				case 0xC3: item.InternalType = DataKind.INT; break;
				case 0xC4: item.InternalType = DataKind.DINT; break;
				case 0xC5: item.InternalType = DataKind.LINT; break;
				case 0xC6: item.InternalType = DataKind.USINT; break;
				case 0xC7: item.InternalType = DataKind.UINT; break;
				case 0xC8: item.InternalType = DataKind.UDINT; break;
				case 0xC9: item.InternalType = DataKind.ULINT; break;
				case 0xCA: item.InternalType = DataKind.REAL; break;
				case 0xCB: item.InternalType = DataKind.LREAL; break;
				case 0xD3: item.InternalType = DataKind.DWORD; break;
				case 0xDA: item.InternalType = DataKind.STRINGASCII; break;
				case 0x02A0:
					if (item.InternalType != DataKind.STRING)
						item.InternalType = DataKind.BINARY;
					break;
				default:
					throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE));
			}
		}

		private void ForwardOpen(Device device) => ForwardOpenAsync(device).GetAwaiter().GetResult();

		private void CloseRoute(Device device) => ForwardCloseAsync(device).GetAwaiter().GetResult();

		private void SetupRoute(Device device) => TryInitializeConnectionNative(device).GetAwaiter().GetResult();

		private Task SetupRouteAsync(Device device) => TryInitializeConnectionNative(device);

		internal void GetItemTag(Item item, Device device) => ReadFragmentsAsync(item, device).GetAwaiter().GetResult();

		internal Task GetItemTagAsync(Item item, Device device) => ReadFragmentsAsync(item, device);
	}
}
