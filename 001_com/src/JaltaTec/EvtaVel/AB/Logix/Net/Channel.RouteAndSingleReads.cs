/*
 * Manages a connection over the CIP channel and runs single-item reads. ForwardOpenAsync sends an
 * open request and retries with a fresh random sequenceId while the device answers one particular
 * status. On success it stores requestCounter, sets needsReroute and remembers lastRoutePath.
 * ForwardCloseAsync later builds its close path from lastRoutePath and sequenceId, then clears
 * them. The four ReadItem variants send service 111 on connectionId2 and copy the reply bytes into
 * a buffer of item.StringLength bytes. ReadFragmentsAsync sends service 112 with requestCounter
 * and a rising connectionId until the reply stops reporting status 6, then records the tag's type
 * and size on the item.
 */
#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
	public partial class Channel : JaltaTec.EvtaVel.Channel
	{
		/// <summary>
		/// One generator shared by every Channel instance. It supplies the random sequenceId used
		/// by each ForwardOpenAsync attempt.
		/// </summary>
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static Random transactionRandom = new Random();

		/// <summary>
		/// Sends open requests until the reply's Field2 is zero, then keeps the reply's counter and
		/// the route path for ForwardCloseAsync. Only status 16777473 is retried. Any other
		/// non-zero status throws DeviceException, and a malformed reply throws ChannelException.
		/// </summary>
		private async Task ForwardOpenAsync(Device device)
		{
			// Skips reopening while an open is still recorded and the last send or receive
			// happened no more than 30 seconds ago.
			if (needsReroute && DateTime.Now - lastActivity <= new TimeSpan(0, 0, 30))
			{
				return;
			}
			CipRequest request = default(CipRequest);
			int status = default(int);
			int retriesLeft = 10;
			ItemTable table = null;
			while (true)
			{
				// Each attempt, retries included, gets a new sequenceId from 0 to 65534.
				// ForwardCloseAsync sends this value back, so it must survive until the close.
				sequenceId = (ushort)(transactionRandom.Next(0, 65535) & 0xFFFF);
				request = BuildStandardForwardOpenRequest(device);
				CipResponse response;
				try
				{
					response = await _SendReceivedAsync(request, device).ConfigureAwait(continueOnCapturedContext: false);
					lastActivity = DateTime.Now;
				}
				catch
				{
					// Any send failure, whatever its type, is replaced by a ChannelException
					// carrying CIP_FORWARD_OPEN.
					throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.CIP_FORWARD_OPEN));
				}
				// A valid reply has a Null address item of zero length and an UnconnectedData data
				// item. Anything else counts as a framing error.
				if (response.Data.AddressItemType != (ushort)PathWriter.ItemType.Null || response.Data.AddressLength != 0)
				{
					throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
				}
				if (response.Data.DataItemType != (ushort)PathWriter.ItemType.UnconnectedData)
				{
					throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
				}
				table = new ItemTable(response.Data);
				if (table.FirstByte != 212)
				{
					throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
				}
				if (table.Field2 == 0)
				{
					break;
				}
				// For example, Field2 = 257 and Field4 = 256 give 257 | (256 << 16) = 16777473,
				// which is the one status that is retried.
				status = table.Field2;
				if (status > 255)
				{
					status |= table.Field4 << 16;
				}
				// The counter is read before it is decremented, so the loop continues while
				// remaining is 10 down to 1. That allows 10 retries and at most 11 requests before
				// the status is thrown.
				if (status == 16777473)
				{
					int remaining = retriesLeft;
					retriesLeft = remaining - 1;
					if (remaining > 0)
					{
						continue;
					}
				}
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status));
			}
			// Bytes 4 to 7 of the successful reply become requestCounter, read in the machine's
			// byte order. ReadFragmentsAsync sends this value with every request.
			requestCounter = BitConverter.ToUInt32(table.Bytes, 4);
			// These three assignments mark the connection as open. ForwardCloseAsync does nothing
			// unless needsReroute is set, and it parses lastRoutePath.
			needsReroute = true;
			lastRoutePath = device.RoutePath;
			device.Initialized = false;
		}

		/// <summary>
		/// Runs the read built by setControllerNameData over connectionId2. On success it stores
		/// one byte array of exactly item.StringLength bytes as the item's value and returns true.
		/// On failure it marks the item bad, raises the error on the item and on the device or
		/// channel, stores the error in result, and returns false.
		/// </summary>
		internal bool ReadItem(Item item, Result result, Device device)
		{
			CipService service = new CipService((ServiceCode)111, connectionId2);
			byte[] routePath = null;
			// A route path is built only when RoutePath has three or more comma-separated parts.
			// Otherwise the request is sent with a null path.
			if (device.RoutePath.Split(',').Length >= 3)
			{
				try
				{
					BuildRoutePath(device, false, out routePath, out var _);
				}
				catch
				{
					DeviceEventArgs deviceEventArgs = new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT);
					device.FireError(deviceEventArgs);
					ItemEventArgs itemEventArgs = new ItemEventArgs(deviceEventArgs.Message);
					item.MarkBad();
					item.RaiseError(itemEventArgs, IsDisposed);
					result.SetEvArgs(itemEventArgs);
					return false;
				}
			}
			ItemRequest itemRequest = new ItemRequest(currentConnectionSize);
			itemRequest.setControllerNameData();
			CipRequest request = new CipRequest(service, itemRequest, routePath);
			ItemTable table = new ItemTable(_SendReceived(request, device).Data);
			// A non-zero SecondByte counts as a framing error. The connection is reset before the
			// error is reported.
			if (table.SecondByte != 0)
			{
				ResetConnection();
				ChannelEventArgs channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
				FireError(channelEventArgs);
				ItemEventArgs itemEventArgs2 = new ItemEventArgs(ResourceStrings2.Lookup(102227));
				item.MarkBad();
				item.RaiseError(itemEventArgs2, IsDisposed);
				result.SetEvArgs(itemEventArgs2);
				return false;
			}
			// Non-zero statuses are combined as in ForwardOpenAsync, with the extended word in the
			// upper 16 bits, and then reported on both the device and the item.
			if (table.Field2 != 0)
			{
				int status = table.Field2;
				if (status > 255)
				{
					status |= table.Field4 << 16;
				}
				DeviceEventArgs deviceEventArgs2 = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status);
				device.FireError(deviceEventArgs2);
				ItemEventArgs itemEventArgs3 = new ItemEventArgs(ItemEventArgs.Categories.AB_CIP, status);
				item.MarkBad();
				item.RaiseError(itemEventArgs3, IsDisposed);
				result.SetEvArgs(itemEventArgs3);
				return false;
			}
			item.LoadValues();
			byte[] data = new byte[item.StringLength];
			_ = (byte[])item.Values[0];
			// The payload starts at byte 7, and anything beyond StringLength is dropped. For
			// example, a 20-byte reply with StringLength 10 copies bytes 7 to 16. A reply of 7
			// bytes or fewer copies nothing and leaves an all-zero buffer.
			int length = Math.Min(Math.Max(table.Bytes.Length - 7, 0), item.StringLength);
			Buffer.BlockCopy(table.Bytes, 7, data, 0, length);
			item.SetValues(new object[] { data });
			result.ClearEvArgs();
			return true;
		}

		/// <summary>
		/// Asynchronous form of ReadItem, with the same checks, error reporting and result layout.
		/// The send is awaited instead of blocking.
		/// </summary>
		internal async Task<bool> ReadItemAsync(Item item, Result result, Device device)
		{
			CipService service = new CipService((ServiceCode)111, connectionId2);
			byte[] routePath = null;
			if (device.RoutePath.Split(',').Length >= 3)
			{
				try
				{
					BuildRoutePath(device, false, out routePath, out var _);
				}
				catch
				{
					DeviceEventArgs deviceEventArgs = new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT);
					device.FireError(deviceEventArgs);
					ItemEventArgs itemEventArgs = new ItemEventArgs(deviceEventArgs.Message);
					item.MarkBad();
					item.RaiseError(itemEventArgs, IsDisposed);
					result.SetEvArgs(itemEventArgs);
					return false;
				}
			}
			ItemRequest itemRequest = new ItemRequest(currentConnectionSize);
			itemRequest.setControllerNameData();
			CipRequest request = new CipRequest(service, itemRequest, routePath);
			ItemTable table = new ItemTable((await _SendReceivedAsync(request, device).ConfigureAwait(continueOnCapturedContext: false)).Data);
			if (table.SecondByte != 0)
			{
				ResetConnection();
				ChannelEventArgs channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
				FireError(channelEventArgs);
				ItemEventArgs itemEventArgs2 = new ItemEventArgs(ResourceStrings2.Lookup(63610));
				item.MarkBad();
				item.RaiseError(itemEventArgs2, IsDisposed);
				result.SetEvArgs(itemEventArgs2);
				return false;
			}
			if (table.Field2 != 0)
			{
				int status = table.Field2;
				if (status > 255)
				{
					status |= table.Field4 << 16;
				}
				DeviceEventArgs deviceEventArgs2 = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status);
				device.FireError(deviceEventArgs2);
				ItemEventArgs itemEventArgs3 = new ItemEventArgs(ItemEventArgs.Categories.AB_CIP, status);
				item.MarkBad();
				item.RaiseError(itemEventArgs3, IsDisposed);
				result.SetEvArgs(itemEventArgs3);
				return false;
			}
			item.LoadValues();
			byte[] data = new byte[item.StringLength];
			_ = (byte[])item.Values[0];
			int length = Math.Min(Math.Max(table.Bytes.Length - 7, 0), item.StringLength);
			Buffer.BlockCopy(table.Bytes, 7, data, 0, length);
			item.SetValues(new object[] { data });
			result.ClearEvArgs();
			return true;
		}

		/// <summary>
		/// Same flow as ReadItem, but the request is built by setCpuInfoData and the payload starts
		/// at byte 4 instead of 7.
		/// </summary>
		internal bool ReadItemSized(Item item, Result result, Device device)
		{
			CipService service = new CipService((ServiceCode)111, connectionId2);
			byte[] routePath = null;
			if (device.RoutePath.Split(',').Length >= 3)
			{
				try
				{
					BuildRoutePath(device, false, out routePath, out var _);
				}
				catch
				{
					DeviceEventArgs deviceEventArgs = new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT);
					device.FireError(deviceEventArgs);
					ItemEventArgs itemEventArgs = new ItemEventArgs(deviceEventArgs.Message);
					item.MarkBad();
					item.RaiseError(itemEventArgs, IsDisposed);
					result.SetEvArgs(itemEventArgs);
					return false;
				}
			}
			ItemRequest itemRequest = new ItemRequest(currentConnectionSize);
			itemRequest.setCpuInfoData();
			CipRequest request = new CipRequest(service, itemRequest, routePath);
			ItemTable table = new ItemTable(_SendReceived(request, device).Data);
			if (table.SecondByte != 0)
			{
				ResetConnection();
				ChannelEventArgs channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
				FireError(channelEventArgs);
				ItemEventArgs itemEventArgs2 = new ItemEventArgs(ResourceStrings2.Lookup(98551));
				item.MarkBad();
				item.RaiseError(itemEventArgs2, IsDisposed);
				result.SetEvArgs(itemEventArgs2);
				return false;
			}
			if (table.Field2 != 0)
			{
				int status = table.Field2;
				if (status > 255)
				{
					status |= table.Field4 << 16;
				}
				DeviceEventArgs deviceEventArgs2 = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status);
				device.FireError(deviceEventArgs2);
				ItemEventArgs itemEventArgs3 = new ItemEventArgs(ItemEventArgs.Categories.AB_CIP, status);
				item.MarkBad();
				item.RaiseError(itemEventArgs3, IsDisposed);
				result.SetEvArgs(itemEventArgs3);
				return false;
			}
			item.LoadValues();
			// For example, a 12-byte reply with StringLength 20 copies 8 bytes from offset 4 into
			// a 20-byte buffer. The last 12 bytes stay zero.
			int length = Math.Min(Math.Max(table.Bytes.Length - 4, 0), item.StringLength);
			byte[] data = new byte[item.StringLength];
			_ = (byte[])item.Values[0];
			Buffer.BlockCopy(table.Bytes, 4, data, 0, length);
			item.SetValues(new object[] { data });
			result.ClearEvArgs();
			return true;
		}

		/// <summary>
		/// Asynchronous form of ReadItemSized, with the same offset-4 copy and the same error
		/// reporting.
		/// </summary>
		internal async Task<bool> ReadItemSizedAsync(Item item, Result result, Device device)
		{
			CipService service = new CipService((ServiceCode)111, connectionId2);
			byte[] routePath = null;
			if (device.RoutePath.Split(',').Length >= 3)
			{
				try
				{
					BuildRoutePath(device, false, out routePath, out var _);
				}
				catch
				{
					DeviceEventArgs deviceEventArgs = new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT);
					device.FireError(deviceEventArgs);
					ItemEventArgs itemEventArgs = new ItemEventArgs(deviceEventArgs.Message);
					item.MarkBad();
					item.RaiseError(itemEventArgs, IsDisposed);
					result.SetEvArgs(itemEventArgs);
					return false;
				}
			}
			ItemRequest itemRequest = new ItemRequest(currentConnectionSize);
			itemRequest.setCpuInfoData();
			CipRequest request = new CipRequest(service, itemRequest, routePath);
			ItemTable table = new ItemTable((await _SendReceivedAsync(request, device).ConfigureAwait(continueOnCapturedContext: false)).Data);
			if (table.SecondByte != 0)
			{
				ResetConnection();
				ChannelEventArgs channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
				FireError(channelEventArgs);
				ItemEventArgs itemEventArgs2 = new ItemEventArgs(ResourceStrings2.Lookup(120453));
				item.MarkBad();
				item.RaiseError(itemEventArgs2, IsDisposed);
				result.SetEvArgs(itemEventArgs2);
				return false;
			}
			if (table.Field2 != 0)
			{
				int status = table.Field2;
				if (status > 255)
				{
					status |= table.Field4 << 16;
				}
				DeviceEventArgs deviceEventArgs2 = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status);
				device.FireError(deviceEventArgs2);
				ItemEventArgs itemEventArgs3 = new ItemEventArgs(ItemEventArgs.Categories.AB_CIP, status);
				item.MarkBad();
				item.RaiseError(itemEventArgs3, IsDisposed);
				result.SetEvArgs(itemEventArgs3);
				return false;
			}
			item.LoadValues();
			int length = Math.Min(Math.Max(table.Bytes.Length - 4, 0), item.StringLength);
			byte[] data = new byte[item.StringLength];
			_ = (byte[])item.Values[0];
			Buffer.BlockCopy(table.Bytes, 4, data, 0, length);
			item.SetValues(new object[] { data });
			result.ClearEvArgs();
			return true;
		}

		/// <summary>
		/// Builds a close request from lastRoutePath, the device timeout and sequenceId, then sends
		/// it. The reply is checked like the open reply, but its first byte must be 206. On success
		/// it clears requestCounter and lastRoutePath.
		/// </summary>
		private async Task ForwardCloseAsync(Device device)
		{
			if (!needsReroute)
			{
				return;
			}
			// The flag is cleared before anything is sent. If the close later throws, a following
			// call returns at once rather than retrying.
			needsReroute = false;
			CipRequest request = default(CipRequest);
			RoutePathBuilder2 pathBuilder = default(RoutePathBuilder2);
			PathWriter path = default(PathWriter);
			char[] separator = default(char[]);
			string[] segments = default(string[]);
			int count = default(int);
			CipResponse response = default(CipResponse);
			ItemTable table = default(ItemTable);
			int status = default(int);
			// After a close, only a ControlLogix device is treated as initialized.
			device.Initialized = device.Model == Model.ControlLogix;
			request = new CipRequest(new CipService((ServiceCode)111, connectionId2));
			uint interfaceHandle = 0u;
			request.AppendBytes(interfaceHandle);
			ushort encapsulationTimeout = 5;
			request.AppendBytes(encapsulationTimeout);
			pathBuilder = new RoutePathBuilder2();
			pathBuilder.Add(new PathWriter(PathWriter.ItemType.Null));
			path = new PathWriter((PathWriter.ItemType)178);
			separator = new char[1]
			{
				','
			};
			segments = lastRoutePath.Split(separator);
			count = segments.Length;
			// Only route paths with 1, 2, 3 or 7 comma-separated parts are accepted. Any other
			// count throws DeviceException before anything is sent.
			if ((count >= 1 && count <= 3) || count == 7)
			{
				path.AddByte(78);
				path.AddByte(2);
				path.AddByte(32);
				path.AddByte(6);
				path.AddByte(36);
				path.AddByte(1);
				// The device timeout is clamped to 32767 so the cast to short cannot overflow. It is
				// sent as a tick of 2^timeTick ms and a count of ticks, with the smallest tick whose
				// count fits a byte: 8500 ms gives tick 6 and 132 ticks, 32767 ms tick 7 and 255.
				short timeout = ((device.TimeoutTransaction <= 32767) ? ((short)device.TimeoutTransaction) : ((short)32767));
				byte timeTick = 0;
				while (timeout >> timeTick > 255)
				{
					timeTick++;
				}
				path.AddByte(timeTick);
				byte timeoutTicks = Convert.ToByte(timeout >> timeTick);
				path.AddByte(timeoutTicks);
				path.AddUInt16(sequenceId);
				path.AddByte(65);
				path.AddByte(83);
				path.AddByte(1);
				path.AddByte(2);
				path.AddByte(4);
				path.AddByte(8);
				// Path size byte. One or two parts give 3. Three parts give 2 + 2 / 2 = 3, and
				// seven parts give 2 + 6 / 2 = 5.
				path.AddByte((segments.Length < 3) ? ((byte)3) : ((byte)(2 + (segments.Length - 1) / 2)));
				path.AddByte(0);
				// A missing or unparsable second part leaves the port at 1. A missing or
				// unparsable third part leaves the slot at 0, because both parse failures are
				// swallowed.
				byte port = 1;
				if (segments.Length > 1)
				{
					try
					{
						port = byte.Parse(segments[1]);
					}
					catch
					{
					}
				}
				path.AddByte(port);
				byte slot = 0;
				if (segments.Length > 2)
				{
					try
					{
						slot = byte.Parse(segments[2]);
					}
					catch
					{
					}
				}
				path.AddByte(slot);
				// With seven parts, indexes 3 to 6 each add one byte. The four matched lookup
				// strings give 2 or 3, an empty part gives 0, and any other part goes through
				// byte.Parse, which throws on text that isn't a number from 0 to 255.
				for (int i = 3; i < segments.Length; i++)
				{
					if (segments[i] == ResourceStrings2.Lookup(124175) || segments[i] == ResourceStrings2.Lookup(118853))
					{
						path.AddByte(2);
						continue;
					}
					if (segments[i] == ResourceStrings2.Lookup(118855) || segments[i] == ResourceStrings2.Lookup(118879))
					{
						path.AddByte(3);
						continue;
					}
					if (segments[i].Length == 0)
					{
						path.AddByte(0);
						continue;
					}
					path.AddByte(byte.Parse(segments[i]));
				}
				path.AddByte(32);
				path.AddByte(2);
				path.AddByte(36);
				path.AddByte(1);
				pathBuilder.Add(path);
				request.WriteBytes(pathBuilder.GetBytes());
				request.WriteTable();
			}
			else
			{
				DeviceEventArgs eventArgs = new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT);
				throw new DeviceException(eventArgs);
			}
			try
			{
				response = await _SendReceivedAsync(request, device).ConfigureAwait(continueOnCapturedContext: false);
				lastActivity = DateTime.Now;
			}
			catch (Exception)
			{
				throw;
			}
			if (response.Data.AddressItemType != (ushort)PathWriter.ItemType.Null || response.Data.AddressLength != 0)
			{
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
			}
			if (response.Data.DataItemType != (ushort)PathWriter.ItemType.UnconnectedData)
			{
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
			}
			table = new ItemTable(response.Data);
			if (table.FirstByte != 206)
			{
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
			}
			if (table.Field2 != 0)
			{
				// As for the other replies, a general status with an extended status (Field2 above
				// 255) has the extended status word packed into the upper 16 bits.
				status = table.Field2;
				if (status > 255)
				{
					status |= table.Field4 << 16;
				}
				DeviceEventArgs eventArgs2 = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status);
				throw new DeviceException(eventArgs2);
			}
			// Returns the channel to the unopened state that ForwardOpenAsync checks before
			// reusing a connection.
			requestCounter = 0u;
			needsReroute = false;
			lastRoutePath = "";
		}

		/// <summary>
		/// Reads the tag's data in fragments to learn its size and type, and stores them on item.
		/// Requests go out on a copy of the item whose HWTagName may be rewritten. A reply with
		/// status 257 throws DeviceException, and any other status except 0 and 6 throws
		/// ItemException.
		/// </summary>
		internal async Task ReadFragmentsAsync(Item item, Device device)
		{
			Item tagItem = new Item(item);
			// When the name contains '[', everything from the last '[' on is replaced by a lookup
			// string chosen by TagInfo.kvt. Values other than 1, 2 or 3 leave the copy's name
			// unchanged.
			int bracket = item.HWTagName.LastIndexOf('[', item.HWTagName.Length - 1);
			if (bracket > -1)
			{
				switch (item.TagInfo.kvt)
				{
				case 1:
					tagItem.HWTagName = item.HWTagName.Substring(0, bracket) + ResourceStrings2.Lookup(65477);
					break;
				case 2:
					tagItem.HWTagName = item.HWTagName.Substring(0, bracket) + ResourceStrings2.Lookup(65529);
					break;
				case 3:
					tagItem.HWTagName = item.HWTagName.Substring(0, bracket) + ResourceStrings2.Lookup(65138);
					break;
				}
				// If a '.' follows that bracket and the text after it starts with a digit, the
				// name from that dot onward is added back onto the rewritten name.
				int dot = item.HWTagName.IndexOf('.', bracket + 1, item.HWTagName.Length - bracket - 1);
				if (dot > bracket)
				{
					string text = item.HWTagName.Substring(dot + 1);
					if (text[0] >= '0' && text[0] <= '9')
					{
						tagItem.HWTagName += item.HWTagName.Substring(dot);
					}
				}
			}
			CipService service = new CipService((ServiceCode)112, connectionId2);
			int totalLength = 0;
			int fragmentOffset = 0;
			while (true)
			{
				ItemRequest itemRequest = new ItemRequest(currentConnectionSize, tagItem);
				itemRequest.setCountedFragmentData(fragmentOffset, 1);
				// connectionId is incremented before each request, so every fragment goes out with
				// a new value.
				CipRequest req = new CipRequest(service, itemRequest, requestCounter, ++connectionId);
				CipResponse r = await _SendReceivedAsync(req, device).ConfigureAwait(continueOnCapturedContext: false);
				ItemTable rsp = new ItemTable(r.Data);
				if (rsp.SecondByte != 0)
				{
					throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
				}
				// Status 6 means more data follows. The loop keeps the fragment and asks again at
				// the new offset.
				if (rsp.Field2 != 0 && rsp.Field2 != 6)
				{
					int status = rsp.Field2;
					if (status > 255)
					{
						status |= rsp.Field4 << 16;
					}
					// The exception type depends on the raw Field2 being 257, not on the combined
					// status.
					if (rsp.Field2 == 257)
					{
						throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status));
					}
					throw new ItemException(new ItemEventArgs(ItemEventArgs.Categories.AB_CIP, status));
				}
				// The header is 10 bytes when ItemCountAlt is 672 and 8 bytes otherwise. For
				// example, a DataLength of 508 with type 672 adds 498 bytes to both the total and
				// the next offset.
				int headerLength = ((rsp.ItemCountAlt != 672) ? 8 : 10);
				totalLength += r.Data.DataLength - headerLength;
				fragmentOffset += r.Data.DataLength - headerLength;
				// On the final fragment, the type is set from ItemCountAlt. Only types 7 and 6
				// keep Flags as StructureId and the summed length as StringLength. All other types
				// get zero for both.
				if (rsp.Field2 != 6)
				{
					SetKindFromType(rsp.ItemCountAlt, item, device);
					if (item.InternalType == (LogixTagDataType)7 || item.InternalType == (LogixTagDataType)6)
					{
						item.StructureId = rsp.Flags;
						item.StringLength = totalLength;
					}
					else
					{
						item.StructureId = 0;
						item.StringLength = 0;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Writes the label, description, tag, device count, each device and the open flag, each
		/// under a key looked up from the resource table.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(ResourceStrings2.Lookup(129211), _label);
			info.AddValue(ResourceStrings2.Lookup(128318), _description);
			info.AddValue(ResourceStrings2.Lookup(128202), _tag);
			int index = 0;
			// The count written here includes null entries. The devices themselves are written
			// only when non-null, with an index that rises only for those, so keys stay contiguous
			// but can be fewer than the count.
			info.AddValue(ResourceStrings2.Lookup(128214), Devices.Count);
			foreach (Device item in Devices)
			{
				if (item != null)
				{
					info.AddValue(ResourceStrings2.Lookup(125477) + index.ToString(), item, typeof(Device));
					index++;
				}
			}
			info.AddValue(ResourceStrings2.Lookup(125123), isOpen);
		}

		/// <summary>
		/// hasPendingRead acts as a one-time guard, so repeated calls do nothing. The connection is
		/// reset only when disposing is true, and base.Dispose runs even if that reset throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!hasPendingRead)
			{
				hasPendingRead = true;
				try
				{
					if (disposing)
					{
						ResetConnection();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
}


#pragma warning restore 1591
