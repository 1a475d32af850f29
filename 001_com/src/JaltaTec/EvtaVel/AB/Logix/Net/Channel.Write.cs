using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using JaltaTec.EvtaVel.AB.Logix.Data;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
	/// <summary>
	/// Writing Logix tags (Write Tag 0x4D, Write Tag Fragmented 0x53) and the item-by-item
	/// fragmented read (Read Tag Fragmented 0x52) that Transact uses for every Micro800 item and for
	/// items too large for a Multiple Service Packet.
	/// </summary>
	public partial class Channel : JaltaTec.EvtaVel.Channel
	{
		/// <exception cref="System.ObjectDisposedException"></exception>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.ComponentModel.LicenseException"></exception>
		/// <exception cref="EvtaVel.ChannelException"></exception>
		/// <exception cref="EvtaVel.DeviceException"></exception>
		internal override void Transact(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			if (values == null) throw new ArgumentNullException("values");
			TransactCore(items, values, results, device);
		}

		internal override async Task TransactAsync(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			if (values == null) throw new ArgumentNullException("values");
			await TransactCoreAsync(items, values, results, device);
		}

		/// <summary>
		/// The work of the write Transact after its checks: under the channel lock, session and
		/// route as for a read, then each item written on its own; one failed item does not stop
		/// the others, and the batch ends with ERROR_WRITE_ONE_OR_MORE_ITEMS if any failed.
		/// </summary>
		internal void TransactCore(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			Transactions++;
			using (channelState.Lock())
			{
				// Values first, as in the read, so a failed item stays BAD when they are read.
				foreach (EvtaVel.Item item in items)
					_ = item?.Values;
				if (!transport.IsConnected())
				{
					ResetConnection();
					if (isOpen)
						FireError(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.INFO_SOCKET_CLOSED_BY_REMOTE_HOST));
				}
				Route(() =>
				{
					RegisterSession((Device)device);
					transport.Timeout = device.TimeoutTransaction;
					ReadRouteRevision((Device)device);
					if (needsReroute && lastRoutePath != device.RoutePath)
						CloseRoute((Device)device);
					if (((Device)device).Initialized)
						SetupRoute((Device)device);
					ForwardOpen((Device)device);
					return Task.CompletedTask;
				}, items, results, device).GetAwaiter().GetResult();
				if (!WriteItems(items, values, results, (Device)device))
					throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
			}
		}

		internal async Task TransactCoreAsync(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			Transactions++;
			using (channelState.Lock())
			{
				// Values first, as in the read, so a failed item stays BAD when they are read.
				foreach (EvtaVel.Item item in items)
					_ = item?.Values;
				if (!transport.IsConnected())
				{
					ResetConnection();
					if (isOpen)
						FireError(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.INFO_SOCKET_CLOSED_BY_REMOTE_HOST));
				}
				await Route(async () =>
				{
					await RegisterSessionAsync((Device)device);
					transport.Timeout = device.TimeoutTransaction;
					ReadRouteRevision((Device)device);
					if (needsReroute && lastRoutePath != device.RoutePath)
						CloseRoute((Device)device);
					if (((Device)device).Initialized)
						await SetupRouteAsync((Device)device);
					await ForwardOpenAsync((Device)device);
				}, items, results, device);
				if (!await Task.Run(() => WriteItems(items, values, results, (Device)device)))
					throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
			}
		}

		/// <summary>
		/// The controller's major firmware revision, read once per session as the read path does;
		/// it decides the alignment of 64-bit fields in the structures written.
		/// </summary>
		private void ReadRouteRevision(Device device)
		{
			if (device.RouteRevision != 0)
				return;
			var cpuItem = new Item(DateTime.Now.ToString(), "@@@CPU_INFO@@@") { StringLength = 200, StructureId = 2, InternalType = DataKind.BINARY };
			ReadItemSized(cpuItem, new Result(), device);
			CPU_INFO cpu = new CPU_INFO();
			cpuItem.GetStructuredValues(cpu);
			device.RouteRevision = cpu.MajorFirmwareVersion;
		}

		/// <summary>
		/// Session and route set-up with the read path's error handling: every item bad, the error
		/// charged to the channel or the device, and rethrown.
		/// </summary>
		private async Task Route(Func<Task> setup, IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			try
			{
				await setup();
			}
			catch (Exception ex)
			{
				FailTransaction(ex, items, results, device);
				throw;
			}
		}

		/// <summary>
		/// Writes each item with its value (values[i] for items[i]) and fills its result. A
		/// ChannelException fails every item and ends the batch as the read path does.
		/// </summary>
		private bool WriteItems(IList<EvtaVel.Item> items, object[] values, IList<Result> results, Device device)
		{
			bool allGood = true;
			for (int index = 0; index < items.Count; index++)
			{
				Item item = (Item)items[index];
				if (item == null)
					continue;
				item.dataIndex = index;
				item.ControllerFamily = device.RouteRevision;
				try
				{
					SetKind(item, device);
					WriteItem(item, values[index], device);
					results[index].ClearEvArgs();
				}
				catch (ChannelException cex)
				{
					FailTransaction(cex, items, results, device);
					throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
				}
				catch (DeviceException dex)
				{
					allGood = false;
					item.MarkBad();
					item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
					device.Errors++;
					device.FireError(dex.SourceArgs);
					results[index].SetSystemMessage(dex.SourceArgs.Message);
				}
				catch (ItemException iex)
				{
					allGood = false;
					var ie = new ItemEventArgs(iex.Category, iex.ErrorCode);
					item.MarkBad();
					item.RaiseError(ie, IsDisposed);
					results[index].SetEvArgs(ie);
				}
				catch (Exception ex)
				{
					allGood = false;
					var ie = new ItemEventArgs(ex.Message);
					item.MarkBad();
					item.RaiseError(ie, IsDisposed);
					results[index].SetSystemMessage(ie.Message);
				}
			}
			return allGood;
		}

		/// <summary>
		/// The item's kind from its HWTagType, looked up on the controller as the read path does
		/// when it is still unknown or a structure id is missing.
		/// </summary>
		private void SetKind(Item item, Device device)
		{
			switch (item.HWTagType)
			{
				case TagType.BOOL: item.InternalType = DataKind.BOOL; break;
				case TagType.SINT: item.InternalType = DataKind.SINT; break;
				case TagType.INT: item.InternalType = DataKind.INT; break;
				case TagType.DINT: item.InternalType = DataKind.DINT; break;
				case TagType.LINT: item.InternalType = DataKind.LINT; break;
				case TagType.REAL: item.InternalType = DataKind.REAL; break;
				case TagType.STRING: item.InternalType = (device.Model == Model.ControlLogix) ? DataKind.STRING : DataKind.STRINGASCII; break;
				case TagType.USINT: item.InternalType = DataKind.USINT; break;
				case TagType.UINT: item.InternalType = DataKind.UINT; break;
				case TagType.UDINT: item.InternalType = DataKind.UDINT; break;
				case TagType.ULINT: item.InternalType = DataKind.ULINT; break;
				case TagType.LREAL: item.InternalType = DataKind.LREAL; break;
				case TagType.DWORD: item.InternalType = DataKind.DWORD; break;
			}
			if ((device.Model == Model.ControlLogix && item.InternalType == DataKind.STRING && item.StructureId == 0) || (item.InternalType == DataKind.BINARY && item.StructureId == 0) || (item.InternalType == 0))
				GetItemTag(item, device);
		}

		/// <summary>
		/// Writes one item: bits of an integer and BOOL arrays as read-modify-write of the words the
		/// read path addresses, everything else encoded from the value. Data longer than one
		/// request goes out as Write Tag Fragmented pieces.
		/// </summary>
		private void WriteItem(Item item, object value, Device device)
		{
			item.LoadValues();
			int count = ItemRequest.ElementCount(item);
			byte[] data;
			if (item.TagInfo.atomicBit || item.IsBoolArray)
			{
				data = ReadWords(item, device);
				int first = item.TagInfo.atomicBit ? item.TagInfo.atomicBitNumber : item.TagInfo.structBitBitNumber % 32;
				for (int i = 0; i < item.Elements; i++)
				{
					int bit = first + i;
					if (Convert.ToBoolean(Element(value, i)))
						data[bit / 8] |= (byte)(1 << (bit % 8));
					else
						data[bit / 8] &= (byte)~(1 << (bit % 8));
				}
			}
			else
			{
				// An array gives one value per element; a scalar (or one structure's bytes) the first.
				bool many = value is Array && !(value is byte[] && item.InternalType == DataKind.BINARY);
				count = many ? Math.Min(((Array)value).Length, item.Elements) : 1;
				data = Encode(item, value, count, many);
			}
			ushort type = TypeCode(item);
			int room = (PacketWriter.SubtractTwenty(currentConnectionSize) - new ItemRequest(currentConnectionSize, item).PathLength - 12) & ~7;
			int offset = 0;
			do
			{
				bool fragmented = data.Length > room;
				int take = Math.Min(data.Length - offset, room);
				byte[] piece = new byte[take];
				Buffer.BlockCopy(data, offset, piece, 0, take);
				ItemRequest request = new ItemRequest(currentConnectionSize, item);
				request.setWriteData(type, count, piece, offset, fragmented);
				Check(_SendReceived(new CipRequest(new CipService(ServiceCode.SendUnitData, connectionId2), request, requestCounter, ++connectionId), device));
				lastActivity = DateTime.Now;
				offset += take;
			}
			while (offset < data.Length);
		}

		/// <summary>
		/// The words holding an item's bits, read with the read path's own request.
		/// </summary>
		private byte[] ReadWords(Item item, Device device)
		{
			ItemRequest request = new ItemRequest(currentConnectionSize, item);
			int itemOffset = 0;
			request.setPacketData(ref itemOffset);
			ItemTable reply = Check(_SendReceived(new CipRequest(new CipService(ServiceCode.SendUnitData, connectionId2), request, requestCounter, ++connectionId), device));
			byte[] data = new byte[reply.Bytes.Length - 6];
			Buffer.BlockCopy(reply.Bytes, 6, data, 0, data.Length);
			return data;
		}

		private static object Element(object value, int index)
		{
			return value is Array array ? array.GetValue(index) : (index == 0 ? value : throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED)));
		}

		/// <summary>
		/// The bytes of count elements of the value in the item's kind.
		/// </summary>
		private static byte[] Encode(Item item, object value, int count, bool many)
		{
			var data = new List<byte>();
			for (int i = 0; i < count; i++)
			{
				object v = many ? Element(value, i) : value;
				switch (item.InternalType)
				{
					case DataKind.BOOL: data.Add(Convert.ToBoolean(v) ? (byte)1 : (byte)0); break;
					case DataKind.SINT: data.Add((byte)Convert.ToSByte(v)); break;
					case DataKind.USINT: data.Add(Convert.ToByte(v)); break;
					case DataKind.INT: data.AddRange(BitConverter.GetBytes(Convert.ToInt16(v))); break;
					case DataKind.UINT: data.AddRange(BitConverter.GetBytes(Convert.ToUInt16(v))); break;
					case DataKind.DINT: data.AddRange(BitConverter.GetBytes(Convert.ToInt32(v))); break;
					case DataKind.UDINT: data.AddRange(BitConverter.GetBytes(Convert.ToUInt32(v))); break;
					case DataKind.LINT: data.AddRange(BitConverter.GetBytes(Convert.ToInt64(v))); break;
					case DataKind.ULINT: data.AddRange(BitConverter.GetBytes(Convert.ToUInt64(v))); break;
					case DataKind.REAL: data.AddRange(BitConverter.GetBytes(Convert.ToSingle(v))); break;
					case DataKind.LREAL: data.AddRange(BitConverter.GetBytes(Convert.ToDouble(v))); break;
					case DataKind.STRINGASCII:
					{
						byte[] text = Encoding.GetEncoding(28591).GetBytes(Convert.ToString(v));
						data.Add(Convert.ToByte(text.Length));
						data.AddRange(text);
						break;
					}
					case DataKind.STRING:
					{
						// LEN, then the characters, in the element's StringLength bytes.
						byte[] text = Encoding.GetEncoding(28591).GetBytes(Convert.ToString(v));
						if (text.Length > item.StringLength - 4)
							throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_BOUNDRY_EXCEEDED));
						byte[] element = new byte[item.StringLength];
						BitConverter.GetBytes(text.Length).CopyTo(element, 0);
						text.CopyTo(element, 4);
						data.AddRange(element);
						break;
					}
					case DataKind.BINARY:
					{
						byte[] element = v as byte[];
						if (element == null)
						{
							// A user structure, laid out by MeasureFields and packed by PackFields.
							int size = 0, ptr = 0;
							item.ClearFieldLayout();
							item.MeasureFields(v, ref size, item.ControllerFamily);
							element = new byte[item.DataSize];
							item.PackFields(ref v, ref ptr, ref element);
						}
						if (element.Length != item.StringLength)
							throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH));
						data.AddRange(element);
						break;
					}
					default:
						throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE));
				}
			}
			return data.ToArray();
		}

		/// <summary>
		/// The CIP type code of the item's kind.
		/// </summary>
		private static ushort TypeCode(Item item)
		{
			switch (item.InternalType)
			{
				case DataKind.BOOL: return 0xC1;
				case DataKind.SINT: return 0xC2;
				case DataKind.INT: return 0xC3;
				case DataKind.DINT: return 0xC4;
				case DataKind.LINT: return 0xC5;
				case DataKind.USINT: return 0xC6;
				case DataKind.UINT: return 0xC7;
				case DataKind.UDINT: return 0xC8;
				case DataKind.ULINT: return 0xC9;
				case DataKind.REAL: return 0xCA;
				case DataKind.LREAL: return 0xCB;
				case DataKind.DWORD: return 0xD3;
				case DataKind.STRINGASCII: return 0xDA;
				case DataKind.STRING:
				case DataKind.BINARY: return 0x02A0;
				default: throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE));
			}
		}

		/// <summary>
		/// The reply of a single connected request, its status checked as ReadFragmentsAsync does:
		/// general status 0x101 is a device fault, others are item faults.
		/// </summary>
		private ItemTable Check(CipResponse response)
		{
			ItemTable reply = new ItemTable(response.Data);
			if (reply.SecondByte != 0)
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
			if (reply.Field2 != 0 && reply.Field2 != 6)
			{
				int status = reply.Field2;
				if (status > 255)
					status |= reply.Field4 << 16;
				if (reply.Field2 == 257)
					throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, status));
				throw new ItemException(new ItemEventArgs(ItemEventArgs.Categories.AB_CIP, status));
			}
			return reply;
		}

		/// <summary>
		/// Reads each item on its own with Read Tag Fragmented, piece by piece while the controller
		/// answers "partial" (status 6), and decodes the whole. The name is the code's; the work is
		/// a read. Item faults fail only their item; a ChannelException ends the batch.
		/// </summary>
		private bool DoWriteTransaction(IList<Item> items, IList<Result> results, Device device)
		{
			bool allGood = true;
			foreach (Item item in items)
			{
				try
				{
					item.LoadValues();
					var data = new List<byte>();
					ItemTable reply;
					do
					{
						ItemRequest request = new ItemRequest(PacketWriter.SubtractTwenty(currentConnectionSize), item);
						request.setFragmentData(data.Count);
						reply = Check(_SendReceived(new CipRequest(new CipService(ServiceCode.ReadTagFragmented, connectionId2), request, requestCounter, ++connectionId), device));
						lastActivity = DateTime.Now;
						int head = reply.ItemCountAlt == 0x02A0 ? 8 : 6;
						for (int i = head; i < reply.Bytes.Length; i++)
							data.Add(reply.Bytes[i]);
					}
					while (reply.Field2 == 6);
					item.SetValues(Decode(item, data.ToArray()));
					results[item.dataIndex].ClearEvArgs();
				}
				catch (ChannelException)
				{
					throw;
				}
				catch (DeviceException dex)
				{
					allGood = false;
					item.MarkBad();
					item.RaiseError(new ItemEventArgs(dex.Message), IsDisposed);
					device.FireError(dex.SourceArgs);
					results[item.dataIndex].SetSystemMessage(dex.SourceArgs.Message);
				}
				catch (ItemException iex)
				{
					allGood = false;
					var ie = new ItemEventArgs(iex.Category, iex.ErrorCode);
					item.MarkBad();
					item.RaiseError(ie, IsDisposed);
					results[item.dataIndex].SetEvArgs(ie);
				}
				catch (Exception ex)
				{
					allGood = false;
					var ie = new ItemEventArgs(ex.Message);
					item.MarkBad();
					item.RaiseError(ie, IsDisposed);
					results[item.dataIndex].SetSystemMessage(ie.Message);
				}
			}
			return allGood;
		}

		private Task<bool> DoWriteTransactionAsync(IList<Item> items, IList<Result> results, Device device)
		{
			return Task.Run(() => DoWriteTransaction(items, results, device));
		}

		/// <summary>
		/// The item's values from its whole data, by the same rules as the packed read: bits counted
		/// from the start bit through little-endian words, strings with a one-byte length packed
		/// back to back or with a 4-byte LEN every StringLength bytes, structures StringLength bytes
		/// each. Data shorter than the item needs is a DATA_SIZE_MISMATCH.
		/// </summary>
		private static object[] Decode(Item item, byte[] data)
		{
			object[] values = new object[item.Elements];
			try
			{
				int offset = 0;
				for (int i = 0; i < item.Elements; i++)
				{
					if (item.TagInfo.atomicBit || item.IsBoolArray)
					{
						int bit = (item.TagInfo.atomicBit ? item.TagInfo.atomicBitNumber % (item.GetElementSize() * 8) : item.TagInfo.structBitBitNumber % 32) + i;
						values[i] = ((data[bit / 8] >> (bit % 8)) & 1) == 1;
						continue;
					}
					switch (item.InternalType)
					{
						case DataKind.BOOL: values[i] = data[i] != 0; break;
						case DataKind.SINT: values[i] = (sbyte)data[i]; break;
						case DataKind.USINT: values[i] = data[i]; break;
						case DataKind.INT: values[i] = BitConverter.ToInt16(data, i * 2); break;
						case DataKind.UINT: values[i] = BitConverter.ToUInt16(data, i * 2); break;
						case DataKind.DINT: values[i] = BitConverter.ToInt32(data, i * 4); break;
						case DataKind.UDINT: values[i] = BitConverter.ToUInt32(data, i * 4); break;
						case DataKind.LINT: values[i] = BitConverter.ToInt64(data, i * 8); break;
						case DataKind.ULINT: values[i] = BitConverter.ToUInt64(data, i * 8); break;
						case DataKind.REAL: values[i] = BitConverter.ToSingle(data, i * 4); break;
						case DataKind.LREAL: values[i] = BitConverter.ToDouble(data, i * 8); break;
						case DataKind.STRINGASCII:
							values[i] = Encoding.GetEncoding(28591).GetString(data, offset + 1, data[offset]);
							offset += data[offset] + 1;
							break;
						case DataKind.STRING:
							values[i] = Encoding.GetEncoding(28591).GetString(data, i * item.StringLength + 4, BitConverter.ToInt32(data, i * item.StringLength));
							break;
						case DataKind.BINARY:
							byte[] element = new byte[item.StringLength];
							Buffer.BlockCopy(data, i * item.StringLength, element, 0, item.StringLength);
							values[i] = element;
							break;
						default:
							throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE));
					}
				}
			}
			catch (ArgumentException)
			{
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH));
			}
			catch (IndexOutOfRangeException)
			{
				throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH));
			}
			return values;
		}
	}
}
