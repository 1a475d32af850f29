using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JaltaTec.Util;

namespace JaltaTec.EvtaVel.SI.S7.Net
{
	/// <summary>
	/// Siemens S7 channel over ISO-on-TCP (RFC 1006, port 102): TPKT/COTP connect with the TSAPs
	/// from the route path "ip[:port],rack,slot" and the device's Link, setup communication for
	/// the PDU size, then read/write var requests batched by OptimizeReads and PDU size.
	/// </summary>
	[Serializable]
	[LicenseProvider(typeof(ProductLicenseProvider))]
	public partial class Channel : EvtaVel.Channel
	{
		private const int DefaultPort = 102;
		private const int RequestedPduSize = 960;
		private const int MaxItemsPerRequest = 20;

		[NonSerialized] private TcpTransport transport = new TcpTransport(DefaultPort);
		[NonSerialized] private IPEndPoint currentEndPoint;
		[NonSerialized] private ushort currentRemoteTsap;
		[NonSerialized] private bool isoConnected;
		[NonSerialized] private int pduSize;
		[NonSerialized] private ushort pduReference;

		public Channel()
		{
			ValidateLicenseLocked(typeof(Channel), "7E571A35-700C-4B04-AE45-BDE75EC27BDA");

			if (Description.Length == 0)
			{
				Description = GetType().ToString().Substring("JaltaTec.EvtaVel.SI.S7.Net.".Length);
			}
		}

		protected Channel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			ReadDevices(info, typeof(Device));

			ValidateLicenseLocked(typeof(Channel), "61562264-217B-4B6E-8F6E-AE41E3E86A48");
		}

		internal override void Transact(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			TransactCore(items, null, results, device);
		}

		internal override Task TransactAsync(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			return Task.Run(() => TransactCore(items, null, results, device));
		}

		internal override void Transact(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			if (values == null) throw new ArgumentNullException("values");
			TransactCore(items, values, results, device);
		}

		internal override Task TransactAsync(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			if (values == null) throw new ArgumentNullException("values");
			return Task.Run(() => TransactCore(items, values, results, device));
		}

		/// <summary>
		/// The work after the licence check: connect, look up each item's address for the model,
		/// then read (values null) or write. Item errors go to the item and its result, and one
		/// DeviceException ends a transaction in which any item failed. A connection or protocol
		/// error fails every item and is charged to the channel (ChannelException) or, as an S7
		/// error code under Categories.SI_S7, to the device.
		/// </summary>
		internal void TransactCore(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			Transactions++;
			using (channelState.Lock())
			{
				for (int index = 0; index < items.Count; index++)
				{
					if (items[index] == null) continue;
					items[index].dataIndex = index;
					results[index].ClearEvArgs();
					// Values are loaded before the work, so an item that fails stays BAD when its
					// Values are read (the getter would load them as UNCERTAIN).
					items[index].LoadValues();
				}
				bool allGood = true;
				try
				{
					Connect((Device)device);

					var work = new List<Item>();
					var workValues = new List<object>();
					foreach (Item item in items)
					{
						if (item == null) continue;
						if (item.TagChanged)
						{
							TagLookup.TagInfo tagInfo;
							if (!TagLookup.TryGetTagInfo(((Device)device).Model, item.TagAddress, out tagInfo))
							{
								ItemError(item, results, new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
								allGood = false;
								continue;
							}
							item.ReadGroup = tagInfo.ReadGroup;
						}
						if (!item.IsBatchable)
						{
							ItemError(item, results, new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_FOR_DATA_TYPE));
							allGood = false;
							continue;
						}
						work.Add(item);
						if (values != null) workValues.Add(values[item.dataIndex]);
					}
					if (work.Count > 0)
						allGood &= values == null ? ReadItems(work, results, (Device)device) : WriteItems(work, workValues, results, (Device)device);
				}
				catch (S7Exception sex)
				{
					// Codes below 8000h are this side's (disconnect, bad framing): the connection
					// starts over. Codes from the PLC leave it open.
					if (sex.ErrorCode < 0x8000) ResetConnection();
					MarkAllBad(items, results, sex.Message);
					DeviceEventArgs args = new DeviceEventArgs(DeviceEventArgs.Categories.SI_S7, sex.ErrorCode);
					device.Errors++;
					device.FireError(args);
					throw new DeviceException(args);
				}
				catch (Exception ex)
				{
					if (!(ex is DeviceException)) ResetConnection();
					FailTransaction(ex, items, results, device);
					throw;
				}
				if (!allGood)
					throw new DeviceException(new DeviceEventArgs(values == null ? DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS : DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
			}
		}

		private void ItemError(Item item, IList<Result> results, ItemEventArgs e)
		{
			item.MarkBad();
			item.RaiseError(e, IsDisposed);
			results[item.dataIndex].SetEvArgs(e);
		}

		#region Connection

		/// <summary>
		/// Opens the TCP connection, the ISO connection (COTP CR/CC) and the S7 communication
		/// (PDU size) when not open, or when the end point or the remote TSAP has changed.
		/// </summary>
		private void Connect(Device device)
		{
			string[] pathParts = device.RoutePath.Split(',');
			int rack = 0, slot = 0;
			if (pathParts.Length != 3 || !int.TryParse(pathParts[1].Trim(), out rack) || !int.TryParse(pathParts[2].Trim(), out slot) || rack < 0 || rack > 7 || slot < 0 || slot > 31)
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT));
			IPEndPoint ep = ParseEndPoint(pathParts[0], DefaultPort);

			// Remote TSAP: the connection type (PG 1, OP 2, PC 3) in the high byte, rack * 32 +
			// slot in the low byte. The S7-200 has fixed TSAPs.
			ushort localTsap = device.Model == Model.S7_200 ? (ushort)0x1000 : (ushort)0x0100;
			int connectionType = device.Link == LinkType.PG ? 1 : device.Link == LinkType.OP ? 2 : 3;
			ushort remoteTsap = device.Model == Model.S7_200 ? (ushort)0x1001 : (ushort)((connectionType << 8) | (rack * 0x20 + slot));

			if (!Equals(currentEndPoint, ep) || currentRemoteTsap != remoteTsap || !transport.IsConnected())
				ResetConnection();
			if (isoConnected)
				return;
			transport.Connect(ep, device.TimeoutConnect);
			currentEndPoint = ep;
			currentRemoteTsap = remoteTsap;

			// TPKT, then COTP connection request: class 0, TPDU size 1024, calling and called TSAP.
			byte[] request = { 3, 0, 0, 22, 17, 0xE0, 0, 0, 0, 1, 0, 0xC0, 1, 0x0A, 0xC1, 2, (byte)(localTsap >> 8), (byte)localTsap, 0xC2, 2, (byte)(remoteTsap >> 8), (byte)remoteTsap };
			transport.Write3(request, device.TimeoutTransaction);
			byte[] reply = ReceivePacket(device);
			if (reply == null || reply.Length < 6 || reply[5] != 0xD0)
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ISO_CONNECT_ERROR), new S7Exception(AlarmLevel.TCPError, 4));

			// Setup communication: one call each way, and the PDU size the PLC grants.
			byte[] pdu = Exchange(device, new byte[] { 0xF0, 0, 0, 1, 0, 1, RequestedPduSize >> 8, RequestedPduSize & 0xFF }, new byte[0]);
			if (pdu.Length < 20)
				throw new S7Exception(AlarmLevel.TCPError, 133);
			pduSize = (pdu[18] << 8) | pdu[19];
			isoConnected = true;
		}

		private void ResetConnection()
		{
			isoConnected = false;
			currentEndPoint = null;
			transport.Close();
		}

		/// <summary>
		/// Reads one TPKT packet; null when the PLC closed the connection.
		/// </summary>
		private byte[] ReceivePacket(Device device)
		{
			byte[] header = new byte[4];
			if (transport.Read2(header, 0, 4, device.TimeoutTransaction) < 4)
				return null;
			int length = (header[2] << 8) | header[3];
			if (header[0] != 3 || length < 7)
				throw new S7Exception(AlarmLevel.TCPError, 133);
			byte[] packet = new byte[length];
			Buffer.BlockCopy(header, 0, packet, 0, 4);
			if (transport.Read2(packet, 4, length - 4, device.TimeoutTransaction) < length - 4)
				return null;
			return packet;
		}

		/// <summary>
		/// Sends one S7 job (COTP DT, header 32 01) and returns the S7 part of the ack-data reply,
		/// from its protocol id on. A reply that is not S7 (protocol id other than 32h) is refused;
		/// an error class/code in its header becomes that S7 error (class * 256 + code).
		/// </summary>
		private byte[] Exchange(Device device, byte[] param, byte[] data)
		{
			pduReference++;
			int length = 17 + param.Length + data.Length;
			byte[] packet = new byte[length];
			packet[0] = 3;
			packet[2] = (byte)(length >> 8);
			packet[3] = (byte)length;
			packet[4] = 2;
			packet[5] = 0xF0;
			packet[6] = 0x80;
			packet[7] = 0x32;
			packet[8] = 1;
			packet[11] = (byte)(pduReference >> 8);
			packet[12] = (byte)pduReference;
			packet[13] = (byte)(param.Length >> 8);
			packet[14] = (byte)param.Length;
			packet[15] = (byte)(data.Length >> 8);
			packet[16] = (byte)data.Length;
			Buffer.BlockCopy(param, 0, packet, 17, param.Length);
			Buffer.BlockCopy(data, 0, packet, 17 + param.Length, data.Length);
			transport.Write3(packet, device.TimeoutTransaction);

			byte[] reply = ReceivePacket(device);
			if (reply == null)
				throw new S7Exception(AlarmLevel.TCPError, 5);
			if (reply[5] != 0xF0)
				throw new S7Exception(AlarmLevel.TCPError, 133);
			if (reply.Length < 8 || reply[7] != 0x32)
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.S7COMM_PROTOCOL_ID_NOT_SUPPORTED), new S7Exception(AlarmLevel.ProtocolError, 14));
			if (reply.Length < 19)
				throw new S7Exception(AlarmLevel.TCPError, 133);
			byte[] pdu = new byte[reply.Length - 7];
			Buffer.BlockCopy(reply, 7, pdu, 0, pdu.Length);
			int error = (pdu[10] << 8) | pdu[11];
			if (error != 0)
				throw new S7Exception(AlarmLevel.TCPError, error);
			return pdu;
		}

		#endregion Connection

		#region Read and write var

		/// <summary>
		/// One request item: an area range (bytes, one bit, or timers/counters) of one Item, and
		/// where its bytes sit in that Item's buffer.
		/// </summary>
		private class Part
		{
			internal Item Item;
			internal byte TransportSize;
			internal byte Area;
			internal int Db;
			internal int Address;
			internal int Count;
			internal int Bytes;
			internal int BufferOffset;
			internal byte[] Data;
		}

		private static int ElementSize(Item item)
		{
			switch (item.HWDataType)
			{
				case DataType.Int16:
				case DataType.UInt16:
				case DataType.BCD16:
					return 2;
				case DataType.Int32:
				case DataType.UInt32:
				case DataType.BCD32:
				case DataType.Single:
					return 4;
				case DataType.String:
					return item.StringLength + 2;
				case DataType.WString:
					return 4 + 2 * item.StringLength;
				case DataType.Structure:
					return item.StructureLength;
				default:
					return 1;
			}
		}

		/// <summary>
		/// Splits an item's range into parts of at most maxBytes: bytes of I/Q/M/DB (V is DB1),
		/// or 2-byte timers and counters counted by number.
		/// </summary>
		private static List<Part> Parts(Item item, int totalBytes, int maxBytes)
		{
			TagAddress address = item.TagAddress;
			var parts = new List<Part>();
			bool timerOrCounter = address.Area == 'T' || address.Area == 'C';
			if (timerOrCounter)
				maxBytes &= ~1;
			for (int done = 0; done < totalBytes; done += maxBytes)
			{
				int bytes = Math.Min(maxBytes, totalBytes - done);
				Part part = new Part { Item = item, Bytes = bytes, BufferOffset = done };
				if (timerOrCounter)
				{
					part.TransportSize = part.Area = address.Area == 'T' ? (byte)0x1D : (byte)0x1C;
					part.Address = address.ByteOffset + done / 2;
					part.Count = bytes / 2;
				}
				else
				{
					part.TransportSize = 2;
					part.Area = address.Area == 'I' ? (byte)0x81 : address.Area == 'Q' ? (byte)0x82 : address.Area == 'M' ? (byte)0x83 : (byte)0x84;
					part.Db = address.Area == 'V' ? 1 : address.DbNumber;
					part.Address = (address.ByteOffset + done) * 8;
					part.Count = bytes;
				}
				parts.Add(part);
			}
			return parts;
		}

		/// <summary>
		/// Puts parts into requests: an item with OptimizeReads shares requests with the others
		/// that have it, up to MaxItemsPerRequest and the PDU size; any other item gets requests
		/// of its own. size gives the bytes a part adds to the larger of request and reply.
		/// </summary>
		private List<List<Part>> Batch(List<Part> parts, int baseSize, Func<Part, int> size)
		{
			var batches = new List<List<Part>>();
			List<Part> shared = new List<Part>();
			int sharedSize = baseSize;
			foreach (Part part in parts)
			{
				if (!part.Item.OptimizeReads)
				{
					batches.Add(new List<Part> { part });
					continue;
				}
				if (shared.Count == MaxItemsPerRequest || shared.Count > 0 && sharedSize + size(part) > pduSize)
				{
					batches.Add(shared);
					shared = new List<Part>();
					sharedSize = baseSize;
				}
				shared.Add(part);
				sharedSize += size(part);
			}
			if (shared.Count > 0)
				batches.Add(shared);
			return batches;
		}

		private static void WriteItemSpec(byte[] param, int offset, Part part)
		{
			param[offset] = 0x12;
			param[offset + 1] = 0x0A;
			param[offset + 2] = 0x10;
			param[offset + 3] = part.TransportSize;
			param[offset + 4] = (byte)(part.Count >> 8);
			param[offset + 5] = (byte)part.Count;
			param[offset + 6] = (byte)(part.Db >> 8);
			param[offset + 7] = (byte)part.Db;
			param[offset + 8] = part.Area;
			param[offset + 9] = (byte)(part.Address >> 16);
			param[offset + 10] = (byte)(part.Address >> 8);
			param[offset + 11] = (byte)part.Address;
		}

		/// <summary>
		/// An item return code other than FFh: the address is not there (0Ah no object, 05h out of
		/// range) or the PLC will not serve it.
		/// </summary>
		private static ItemEventArgs ReturnCodeError(int returnCode)
		{
			S7Exception error = returnCode == 0x0A || returnCode == 0x05 ? new S7Exception(AlarmLevel.ProtocolError, 20) : new S7Exception(AlarmLevel.TCPError, 3);
			return new ItemEventArgs(error.Message);
		}

		private bool ReadItems(List<Item> items, IList<Result> results, Device device)
		{
			var buffers = new Dictionary<Item, byte[]>();
			var failed = new Dictionary<Item, int>();
			var parts = new List<Part>();
			foreach (Item item in items)
			{
				TagAddress address = item.TagAddress;
				int totalBytes = address.isBoolean ? (address.BitOffset + item.Elements + 7) / 8 : ElementSize(item) * item.Elements;
				buffers[item] = new byte[totalBytes];
				// A reply holds 12 header, 2 parameter and 4 data-header bytes around one part.
				parts.AddRange(Parts(item, totalBytes, pduSize - 18));
			}
			foreach (List<Part> batch in Batch(parts, 14, part => Math.Max(12, 5 + part.Bytes)))
			{
				byte[] param = new byte[2 + 12 * batch.Count];
				param[0] = 4;
				param[1] = (byte)batch.Count;
				for (int i = 0; i < batch.Count; i++)
					WriteItemSpec(param, 2 + 12 * i, batch[i]);
				byte[] reply = Exchange(device, param, new byte[0]);
				int position = 12 + ((reply[6] << 8) | reply[7]);
				for (int i = 0; i < batch.Count; i++)
				{
					if (position + 4 > reply.Length)
						throw new S7Exception(AlarmLevel.TCPError, 133);
					int returnCode = reply[position];
					int transportSize = reply[position + 1];
					int length = (reply[position + 2] << 8) | reply[position + 3];
					// Lengths of bit and byte/word data are in bits; octet strings in bytes.
					int bytes = transportSize == 3 || transportSize == 4 || transportSize == 5 ? (length + 7) / 8 : length;
					position += 4;
					if (returnCode != 0xFF)
					{
						failed[batch[i].Item] = returnCode;
						continue;
					}
					if (position + bytes > reply.Length)
						throw new S7Exception(AlarmLevel.TCPError, 133);
					Buffer.BlockCopy(reply, position, buffers[batch[i].Item], batch[i].BufferOffset, Math.Min(bytes, batch[i].Bytes));
					position += bytes + (bytes & 1);
				}
			}
			bool allGood = true;
			foreach (Item item in items)
			{
				int returnCode;
				if (failed.TryGetValue(item, out returnCode))
				{
					ItemError(item, results, ReturnCodeError(returnCode));
					allGood = false;
					continue;
				}
				try
				{
					item.UpdateValues(Decode(item, buffers[item]));
				}
				catch (Exception ex)
				{
					ItemError(item, results, new ItemEventArgs(ex.Message));
					allGood = false;
				}
			}
			return allGood;
		}

		private bool WriteItems(List<Item> items, List<object> values, IList<Result> results, Device device)
		{
			bool allGood = true;
			var parts = new List<Part>();
			for (int n = 0; n < items.Count; n++)
			{
				Item item = items[n];
				object value = values[n];
				TagAddress address = item.TagAddress;
				try
				{
					object[] elements = Elements(item, value);
					if (elements == null)
					{
						ItemError(item, results, new ItemEventArgs(ItemEventArgs.ErrorCodes.INSUFFICIENT_WRITE_DATA));
						allGood = false;
						continue;
					}
					if (address.isBoolean)
					{
						// Bits are written one request item each (transport size BIT, count 1).
						for (int i = 0; i < elements.Length; i++)
						{
							int bit = address.ByteOffset * 8 + address.BitOffset + i;
							parts.Add(new Part { Item = item, TransportSize = 1, Area = address.Area == 'I' ? (byte)0x81 : address.Area == 'Q' ? (byte)0x82 : address.Area == 'M' ? (byte)0x83 : (byte)0x84, Db = address.Area == 'V' ? 1 : address.DbNumber, Address = bit, Count = 1, Bytes = 1, Data = new byte[] { Convert.ToBoolean(elements[i]) ? (byte)1 : (byte)0 } });
						}
						continue;
					}
					byte[] data = Encode(item, elements);
					if (data == null)
					{
						ItemError(item, results, new ItemEventArgs(ItemEventArgs.ErrorCodes.STRING_LENGTH_EXCEEDED));
						allGood = false;
						continue;
					}
					// A request holds 10 header, 2 parameter, 12 item and 4 data-header bytes
					// around one part.
					foreach (Part part in Parts(item, data.Length, pduSize - 28))
					{
						part.Data = new byte[part.Bytes];
						Buffer.BlockCopy(data, part.BufferOffset, part.Data, 0, part.Bytes);
						parts.Add(part);
					}
				}
				catch (Exception ex)
				{
					ItemError(item, results, new ItemEventArgs(ex.Message));
					allGood = false;
				}
			}
			var failed = new Dictionary<Item, int>();
			foreach (List<Part> batch in Batch(parts, 12, part => 17 + part.Bytes))
			{
				byte[] param = new byte[2 + 12 * batch.Count];
				param[0] = 5;
				param[1] = (byte)batch.Count;
				int dataLength = 0;
				for (int i = 0; i < batch.Count; i++)
				{
					WriteItemSpec(param, 2 + 12 * i, batch[i]);
					dataLength += 4 + batch[i].Bytes + (i < batch.Count - 1 ? batch[i].Bytes & 1 : 0);
				}
				byte[] data = new byte[dataLength];
				int position = 0;
				foreach (Part part in batch)
				{
					// Data transport size: 03h bits and 04h bytes, lengths in bits; 09h octets
					// (timers, counters), length in bytes.
					byte transportSize = part.TransportSize == 1 ? (byte)3 : part.TransportSize == 2 ? (byte)4 : (byte)9;
					int length = transportSize == 3 ? 1 : transportSize == 4 ? part.Bytes * 8 : part.Bytes;
					data[position + 1] = transportSize;
					data[position + 2] = (byte)(length >> 8);
					data[position + 3] = (byte)length;
					Buffer.BlockCopy(part.Data, 0, data, position + 4, part.Bytes);
					position += 4 + part.Bytes + (part.Bytes & 1);
				}
				byte[] reply = Exchange(device, param, data);
				int codes = 12 + ((reply[6] << 8) | reply[7]);
				if (codes + batch.Count > reply.Length)
					throw new S7Exception(AlarmLevel.TCPError, 133);
				for (int i = 0; i < batch.Count; i++)
				{
					if (reply[codes + i] != 0xFF)
						failed[batch[i].Item] = reply[codes + i];
				}
			}
			foreach (KeyValuePair<Item, int> failure in failed)
			{
				ItemError(failure.Key, results, ReturnCodeError(failure.Value));
				allGood = false;
			}
			return allGood;
		}

		/// <summary>
		/// The values to write: one for a single value, Elements for an array (null when it is
		/// shorter). Raw structure bytes count as one value.
		/// </summary>
		private static object[] Elements(Item item, object value)
		{
			Array array = value as Array;
			if (array == null || (item.HWDataType == DataType.Structure && value is byte[]))
				return new object[] { value };
			if (array.Length < item.Elements)
				return null;
			object[] elements = new object[item.Elements];
			for (int i = 0; i < elements.Length; i++)
				elements[i] = array.GetValue(i);
			return elements;
		}

		/// <summary>
		/// Decodes an item's bytes (big-endian) into its Values, in the types GetValueType gives.
		/// </summary>
		private static object[] Decode(Item item, byte[] buffer)
		{
			object[] decoded = new object[item.Elements];
			TagAddress address = item.TagAddress;
			int size = ElementSize(item);
			for (int i = 0; i < decoded.Length; i++)
			{
				if (address.isBoolean)
				{
					int bit = address.BitOffset + i;
					decoded[i] = (buffer[bit / 8] & (1 << (bit % 8))) != 0;
					continue;
				}
				int offset = i * size;
				switch (item.HWDataType)
				{
					case DataType.Byte:
						decoded[i] = buffer[offset];
						break;
					case DataType.SByte:
						decoded[i] = (sbyte)buffer[offset];
						break;
					case DataType.BCD8:
						decoded[i] = (sbyte)DataHelper.BcdToDecimal(buffer[offset]);
						break;
					case DataType.Int16:
						decoded[i] = BigEndianConverter.ReadInt16(buffer, offset);
						break;
					case DataType.UInt16:
						decoded[i] = BigEndianConverter.ReadUInt16(buffer, offset);
						break;
					case DataType.BCD16:
						decoded[i] = (short)DataHelper.BcdToDecimal(BigEndianConverter.ReadUInt16(buffer, offset));
						break;
					case DataType.Int32:
						decoded[i] = BigEndianConverter.ReadInt32(buffer, offset);
						break;
					case DataType.UInt32:
						decoded[i] = BigEndianConverter.ReadUInt32(buffer, offset);
						break;
					case DataType.BCD32:
						decoded[i] = (int)DataHelper.BcdToDecimal(BigEndianConverter.ReadUInt32(buffer, offset));
						break;
					case DataType.Single:
						decoded[i] = BigEndianConverter.ReadSingle(buffer, offset);
						break;
					case DataType.String:
						// [maximum length][current length][characters]
						decoded[i] = Encoding.Latin1.GetString(buffer, offset + 2, Math.Min(buffer[offset + 1], item.StringLength));
						break;
					case DataType.WString:
						// [maximum length (2)][current length (2)][UTF-16BE characters]
						decoded[i] = Encoding.BigEndianUnicode.GetString(buffer, offset + 4, 2 * Math.Min(BigEndianConverter.ReadUInt16(buffer, offset + 2), item.StringLength));
						break;
					default:
						// Structure: one row of StructureLength bytes for GetStructuredValues.
						byte[] row = new byte[size];
						Buffer.BlockCopy(buffer, offset, row, 0, size);
						decoded[i] = row;
						break;
				}
			}
			return decoded;
		}

		/// <summary>
		/// Encodes the values to write (big-endian); null when a string is longer than
		/// StringLength. A structure value is raw bytes, or a PDT/UDT object that the Item lays
		/// out and encodes.
		/// </summary>
		private static byte[] Encode(Item item, object[] elements)
		{
			if (item.HWDataType == DataType.Structure && elements.Length == 1 && elements[0] is byte[])
				return (byte[])elements[0];
			int size = ElementSize(item);
			byte[] data = new byte[size * elements.Length];
			for (int i = 0; i < elements.Length; i++)
			{
				object value = elements[i];
				int offset = i * size;
				byte[] bytes;
				switch (item.HWDataType)
				{
					case DataType.Byte:
						bytes = new byte[] { Convert.ToByte(value) };
						break;
					case DataType.SByte:
						bytes = new byte[] { (byte)Convert.ToSByte(value) };
						break;
					case DataType.BCD8:
						bytes = new byte[] { DataHelper.DecimalToBcd(Convert.ToByte(value)) };
						break;
					case DataType.Int16:
						bytes = BigEndianConverter.GetBytesInt16(Convert.ToInt16(value));
						break;
					case DataType.UInt16:
						bytes = BigEndianConverter.GetBytesUInt16(Convert.ToUInt16(value));
						break;
					case DataType.BCD16:
						bytes = BigEndianConverter.GetBytesUInt16(DataHelper.DecimalToBcd(Convert.ToUInt16(value)));
						break;
					case DataType.Int32:
						bytes = BigEndianConverter.GetBytesInt32(Convert.ToInt32(value));
						break;
					case DataType.UInt32:
						bytes = BigEndianConverter.GetBytesUInt32(Convert.ToUInt32(value));
						break;
					case DataType.BCD32:
						bytes = BigEndianConverter.GetBytesUInt32(DataHelper.DecimalToBcd(Convert.ToUInt32(value)));
						break;
					case DataType.Single:
						bytes = BigEndianConverter.GetBytesSingle(Convert.ToSingle(value));
						break;
					case DataType.String:
						string text = Convert.ToString(value);
						if (text.Length > item.StringLength)
							return null;
						bytes = new byte[2 + text.Length];
						bytes[0] = (byte)item.StringLength;
						bytes[1] = (byte)text.Length;
						Encoding.Latin1.GetBytes(text, 0, text.Length, bytes, 2);
						break;
					case DataType.WString:
						string wide = Convert.ToString(value);
						if (wide.Length > item.StringLength)
							return null;
						bytes = new byte[4 + 2 * wide.Length];
						Buffer.BlockCopy(BigEndianConverter.GetBytesUInt16((ushort)item.StringLength), 0, bytes, 0, 2);
						Buffer.BlockCopy(BigEndianConverter.GetBytesUInt16((ushort)wide.Length), 0, bytes, 2, 2);
						Encoding.BigEndianUnicode.GetBytes(wide, 0, wide.Length, bytes, 4);
						break;
					default:
						bytes = value as byte[] ?? EncodeStructure(item, value);
						break;
				}
				Buffer.BlockCopy(bytes, 0, data, offset, Math.Min(bytes.Length, size));
			}
			return data;
		}

		/// <summary>
		/// Lays out a PDT/UDT object with the Item's CollectLayout and encodes it with
		/// WriteValuesToBytes into StructureLength bytes. The Item's cached layout is dropped, so
		/// its next GetStructuredValues lays out again.
		/// </summary>
		private static byte[] EncodeStructure(Item item, object value)
		{
			lock (item.syncRoot)
			{
				item.valueLocations.Clear();
				item.lastStructureHash = 0;
				int offset = 0;
				item.CollectLayout(value, ref offset);
				byte[] bytes = new byte[Math.Max(item.StructureLength, item.DataByteSize)];
				int index = 0;
				item.WriteValuesToBytes(ref value, ref index, ref bytes);
				return bytes;
			}
		}

		#endregion Read and write var

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
					transport.Close();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			WriteDevices(info, typeof(Device));
		}
	}
}
