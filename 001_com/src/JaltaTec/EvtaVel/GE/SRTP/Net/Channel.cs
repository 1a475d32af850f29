using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using JaltaTec.Util;
using JaltaTec.EvtaVel.GE.SRTP.Data;

namespace JaltaTec.EvtaVel.GE.SRTP.Net
{
	/// <summary>
	/// GE SRTP channel: reads and writes GE PLC memory over SRTP on TCP (port 18245, or "ip:port"
	/// as the first part of the device's route path). Every request is a 56-byte header, followed
	/// by data when it carries more than the header holds.
	/// </summary>
	[Serializable]
	[LicenseProvider(typeof(ProductLicenseProvider))]
	public partial class Channel : EvtaVel.Channel
	{
		public Channel()
		{
			ValidateLicenseLocked(typeof(Channel), "7E571A35-700C-4B04-AE45-BDE75EC27BDA");

			if (Description.Length == 0)
			{
				Description = GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.Net.".Length);
			}
		}

		protected Channel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			ReadDevices(info, typeof(Device));

			ValidateLicenseLocked(typeof(Channel), "61562264-217B-4B6E-8F6E-AE41E3E86A48");
		}

		#region SRTP constants and state

		private const int DefaultPort = 18245;

		/// <summary>Every SRTP message starts with a 56-byte header.</summary>
		private const int HeaderLength = 56;

		private const byte ServiceShortStatus = 0x00;
		private const byte ServiceReadSystemMemory = 0x04;
		private const byte ServiceWriteSystemMemory = 0x07;
		private const byte ServiceTimeOfDay = 0x25;
		private const byte ServiceControllerType = 0x43;

		/// <summary>Reply message types: ack with up to 6 data bytes in the header, error. Any other ack carries its data after the header.</summary>
		private const byte AckInline = 0xD4;
		private const byte ErrorReply = 0xD1;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TcpTransport transport = new TcpTransport(DefaultPort);

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IPEndPoint currentEndPoint;

		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort sequenceNumber;

		#endregion SRTP constants and state

		#region Licensed entry points

		/// <exception cref="System.ObjectDisposedException"></exception>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.ComponentModel.LicenseException"></exception>
		/// <exception cref="EvtaVel.ChannelException"></exception>
		/// <exception cref="EvtaVel.DeviceException"></exception>
		internal override void Transact(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			TransactCore(items, null, results, device);
		}

		internal override async Task TransactAsync(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			await Task.Run(() => TransactCore(items, null, results, device));
		}

		internal override void Transact(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			TransactCore(items, values, results, device);
		}

		internal override async Task TransactAsync(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			CheckTransact(typeof(Channel), items, results, device);
			await Task.Run(() => TransactCore(items, values, results, device));
		}

		/// <summary>The licence checks of CheckTransaction for the status queries, which carry no items.</summary>
		private void CheckQuery(Device device)
		{
			if (IsDisposed) throw new ObjectDisposedException(Label);
			if (device == null) throw new ArgumentNullException("device");
			CheckLicensed(typeof(Channel), new EvtaVel.Item[0], new Result[0]);
		}

		/// <summary>Controller type and identity (SRTP service 0x43); Device.srtpGetControllerInformation calls this.</summary>
		internal ControllerInfo GetControllerInformation(Device device)
		{
			CheckQuery(device);
			return GetControllerInformationCore(device);
		}

		/// <summary>PLC short status (SRTP service 0x00); Device.srtpGetCpuStatus calls this.</summary>
		internal CpuStatus GetCpuStatus(Device device)
		{
			CheckQuery(device);
			return GetCpuStatusCore(device);
		}

		/// <summary>PLC clock (SRTP service 0x25); Device.srtpGetTimeOfDay calls this.</summary>
		internal TimeOfDay GetTimeOfDay(Device device)
		{
			CheckQuery(device);
			return GetTimeOfDayCore(device);
		}

		#endregion Licensed entry points

		#region Work behind the licence check

		internal ControllerInfo GetControllerInformationCore(Device device)
		{
			return new ControllerInfo(Query(device, ServiceControllerType));
		}

		internal CpuStatus GetCpuStatusCore(Device device)
		{
			return new CpuStatus(Query(device, ServiceShortStatus));
		}

		internal TimeOfDay GetTimeOfDayCore(Device device)
		{
			return new TimeOfDay(Query(device, ServiceTimeOfDay));
		}

		/// <summary>
		/// One status query under the channel lock. Channel failures are counted and raised on the
		/// channel, PLC status errors on the device; both are rethrown.
		/// </summary>
		private byte[] Query(Device device, byte service)
		{
			Transactions++;
			using (channelState.Lock())
			{
				try
				{
					Connect(device);
					return Request(device, service, 0, 0, 0, null);
				}
				catch (ChannelException cex)
				{
					Errors++;
					FireError(cex.SourceEventArgs);
					throw;
				}
				catch (DeviceException dex)
				{
					device.Errors++;
					device.FireError(dex.SourceArgs);
					throw;
				}
			}
		}

		/// <summary>
		/// Reads every item (values == null) or writes values[i] to items[i] (a scalar to the first
		/// element or an array to as many elements as it holds), each with its own request. A
		/// channel failure marks every item bad and ends the transaction; a PLC status or item
		/// error marks that item bad and the others are still done. Any failed item ends in
		/// ERROR_READ_ONE_OR_MORE_ITEMS or ERROR_WRITE_ONE_OR_MORE_ITEMS.
		/// </summary>
		internal void TransactCore(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			Transactions++;
			using (channelState.Lock())
			{
				// Values are loaded before the work, so an item that fails stays BAD when its
				// Values are read (the getter would load them as UNCERTAIN).
				foreach (EvtaVel.Item item in items)
					item?.LoadValues();
				ConnectForItems(items, results, (Device)device);

				bool allGood = true;
				int index = -1;
				foreach (Item item in items)
				{
					index++;
					if (item == null) continue;
					try
					{
						if (values == null)
							ReadItem(item, (Device)device);
						else
							WriteItem(item, values[index], (Device)device);
						results[index].ClearEvArgs();
					}
					catch (Exception ex)
					{
						allGood = false;
						if (HandleItemError(ex, item, index, items, results, device))
							break;
					}
				}
				if (!allGood)
					throw new DeviceException(new DeviceEventArgs(values == null ? DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS : DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
			}
		}

		/// <summary>
		/// Connects (and initialises the session) for a transaction; on failure every item is
		/// marked bad, the error is raised on the channel or the device, and rethrown.
		/// </summary>
		private void ConnectForItems(IList<EvtaVel.Item> items, IList<Result> results, Device device)
		{
			try
			{
				Connect(device);
			}
			catch (Exception ex)
			{
				FailTransaction(ex, items, results, device);
				throw;
			}
		}

		/// <summary>
		/// Marks a failed item bad and records its error. A PLC status error (DeviceException) is
		/// kept as a GE_SRTP item error and raised on the device. Returns true for a channel
		/// failure, after marking every item bad, because the connection is then lost for the
		/// rest of the transaction.
		/// </summary>
		private bool HandleItemError(Exception ex, Item item, int index, IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			if (ex is ChannelException)
			{
				FailTransaction(ex, items, results, device);
				return true;
			}
			ItemEventArgs mie;
			if (ex is DeviceException dex)
			{
				mie = new ItemEventArgs(ItemEventArgs.Categories.GE_SRTP, dex.SourceArgs.ErrorCode);
				device.Errors++;
				device.FireError(dex.SourceArgs);
			}
			else if (ex is ItemException iex)
				mie = new ItemEventArgs(iex.Category, iex.ErrorCode);
			else
				mie = new ItemEventArgs(ex.Message);
			item.MarkBad();
			item.RaiseError(mie, IsDisposed);
			results[index].SetEvArgs(mie);
			return false;
		}

		#endregion Work behind the licence check

		#region SRTP session and messages

		/// <summary>
		/// Opens the socket to the route path's address ("ip" or "ip:port", then ",slot,rack") and
		/// initialises the SRTP session on every new connection. A different address closes the
		/// current connection first.
		/// </summary>
		private void Connect(Device device)
		{
			string part0 = device.RoutePath.Split(',')[0].Trim();
			IPEndPoint ep = ParseEndPoint(part0, DefaultPort);
			if (!ep.Equals(currentEndPoint))
				transport.Close();
			if (!transport.IsConnected())
			{
				currentEndPoint = ep;
				transport.Connect(ep, device.TimeoutConnect);
				InitSession(device);
			}
		}

		/// <summary>
		/// Session initialisation: 56 zero bytes, answered by a 56-byte header whose first byte is
		/// 1. No answer within the transaction timeout is GE_SRTP_SESSION_RESPONSE_TIMEOUT.
		/// </summary>
		private void InitSession(Device device)
		{
			transport.Write3(new byte[HeaderLength], device.TimeoutTransaction);
			byte[] reply = new byte[HeaderLength];
			int received;
			try
			{
				received = transport.Read3(reply, device.TimeoutTransaction);
			}
			catch (ChannelException)
			{
				received = 0;
			}
			if (received != HeaderLength)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.GE_SRTP_SESSION_RESPONSE_TIMEOUT));
			}
			if (reply[0] != 0x01)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
			}
		}

		/// <summary>
		/// Sends one request and returns the reply's data: the 6 bytes in the header for an inline
		/// ack, else the bytes that follow the header. Without data the service block sits at bytes
		/// 42-47 (message type 0xC0); with data it moves to 50-55 and the data follows the header
		/// (message type 0x80). A reply with another sequence number is SEQUENCE_ERROR; an error
		/// reply is a DeviceException under GE_SRTP with code major &lt;&lt; 8 | minor.
		/// </summary>
		private byte[] Request(Device device, byte service, byte segment, int start, int count, byte[] data)
		{
			int dataLength = data == null ? 0 : data.Length;
			byte[] frame = new byte[HeaderLength + dataLength];
			ushort seq = ++sequenceNumber;
			frame[0] = 0x02;
			BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(2), seq);
			BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(4), (ushort)dataLength);
			frame[9] = 0x01;
			frame[17] = 0x01;
			frame[30] = (byte)seq;
			frame[31] = (byte)(data == null ? 0xC0 : 0x80);
			frame[36] = 0x10;
			frame[37] = 0x0E;
			frame[38] = device.Slot;
			frame[39] = device.Rack;
			frame[40] = 0x01;
			frame[41] = 0x01;
			int block = 42;
			if (data != null)
			{
				frame[48] = 0x01;
				frame[49] = 0x01;
				block = 50;
				Buffer.BlockCopy(data, 0, frame, HeaderLength, dataLength);
			}
			frame[block] = service;
			frame[block + 1] = segment;
			BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(block + 2), (ushort)start);
			BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(block + 4), (ushort)count);
			transport.Write3(frame, device.TimeoutTransaction);

			byte[] reply = new byte[HeaderLength];
			if (transport.Read3(reply, device.TimeoutTransaction) != HeaderLength)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
			}
			byte[] text = new byte[BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(4))];
			if (text.Length > 0 && transport.Read3(text, device.TimeoutTransaction) != text.Length)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.RECEIVED_PARTIAL_REPLY));
			}
			if (BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(2)) != seq)
			{
				// Replies can no longer be matched to requests on this socket.
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.SEQUENCE_ERROR));
			}
			if (reply[31] == ErrorReply)
				throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.Categories.GE_SRTP, reply[42] << 8 | reply[43]));
			if (reply[31] == AckInline)
				return reply.AsSpan(44, 6).ToArray();
			return text;
		}

		#endregion SRTP session and messages

		#region Item data

		/// <summary>
		/// Bit memories are read in byte mode, the bytes that hold the item's bits; registers in
		/// word mode, Elements times the words of one value.
		/// </summary>
		private void ReadItem(Item item, Device device)
		{
			TagStore ts = item.TagStore;
			object[] vals = new object[item.Elements];
			if (ts.Kind == CommandClass.Bit)
			{
				int first = ts.Offset / 8;
				int last = (ts.Offset + item.Elements - 1) / 8;
				byte[] data = Request(device, ServiceReadSystemMemory, ts.Segment, first, last - first + 1, null);
				for (int k = 0; k < item.Elements; k++)
				{
					int bit = ts.Offset + k - first * 8;
					vals[k] = ((data[bit / 8] >> (bit % 8)) & 1) != 0;
				}
			}
			else
			{
				int words = ts.WordsPerElement(item.HWDataType);
				byte[] data = Request(device, ServiceReadSystemMemory, ts.Segment, ts.Offset, words * item.Elements, null);
				if (data.Length < words * 2 * item.Elements)
					throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH));
				for (int k = 0; k < item.Elements; k++)
					vals[k] = Decode(item, data, k * words * 2);
			}
			item.UpdateValues(vals);
		}

		/// <summary>
		/// Bits are written by reading, changing and writing back whole coil units: one byte on
		/// Series 90, one 16-bit word on PACSystems (see Model). Registers are written directly.
		/// </summary>
		private void WriteItem(Item item, object value, Device device)
		{
			TagStore ts = item.TagStore;
			object[] vals;
			if (value is Array array)
			{
				vals = new object[Math.Min(array.Length, item.Elements)];
				Array.Copy(array, vals, vals.Length);
			}
			else
				vals = new object[] { value };

			if (ts.Kind == CommandClass.Bit)
			{
				int unit = device.Model == Model.PAC_SYSTEMS ? 2 : 1;
				int first = ts.Offset / 8 / unit * unit;
				int count = (ts.Offset + vals.Length - 1) / 8 / unit * unit + unit - first;
				byte[] data = Request(device, ServiceReadSystemMemory, ts.Segment, first, count, null);
				Array.Resize(ref data, count);
				for (int k = 0; k < vals.Length; k++)
				{
					int bit = ts.Offset + k - first * 8;
					if (Convert.ToBoolean(vals[k]))
						data[bit / 8] |= (byte)(1 << (bit % 8));
					else
						data[bit / 8] &= (byte)~(1 << (bit % 8));
				}
				Request(device, ServiceWriteSystemMemory, ts.Segment, first, count, data);
			}
			else
			{
				int words = ts.WordsPerElement(item.HWDataType);
				byte[] data = new byte[words * 2 * vals.Length];
				for (int k = 0; k < vals.Length; k++)
					Encode(item, vals[k], data, k * words * 2);
				Request(device, ServiceWriteSystemMemory, ts.Segment, ts.Offset, words * vals.Length, data);
			}
		}

		/// <summary>
		/// One register value: little-endian words, 32-bit values low word first; BCD packed; a
		/// string two characters per word, the first in the word's high byte.
		/// </summary>
		private static object Decode(Item item, byte[] data, int offset)
		{
			switch (item.HWDataType)
			{
				case DataType.UInt16:
					return BitConverter.ToUInt16(data, offset);
				case DataType.BCD16:
					return DataHelper.BcdToDecimal(BitConverter.ToUInt16(data, offset));
				case DataType.Int32:
					return BitConverter.ToInt32(data, offset);
				case DataType.UInt32:
					return BitConverter.ToUInt32(data, offset);
				case DataType.BCD32:
					return DataHelper.BcdToDecimal(BitConverter.ToUInt32(data, offset));
				case DataType.Single:
					return BitConverter.ToSingle(data, offset);
				case DataType.String:
					{
						int words = item.TagStore.WordsPerElement(DataType.String);
						char[] chars = new char[words * 2];
						for (int i = 0; i < words; i++)
						{
							chars[2 * i] = (char)data[offset + 2 * i + 1];
							chars[2 * i + 1] = (char)data[offset + 2 * i];
						}
						int length = item.TagStore.StringLength > 0 ? item.TagStore.StringLength : chars.Length;
						return new string(chars, 0, length).TrimEnd('\0');
					}
				default:
					return BitConverter.ToInt16(data, offset);
			}
		}

		private static void Encode(Item item, object value, byte[] data, int offset)
		{
			switch (item.HWDataType)
			{
				case DataType.UInt16:
					BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(offset), Convert.ToUInt16(value));
					break;
				case DataType.BCD16:
					BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(offset), DataHelper.DecimalToBcd(Convert.ToUInt16(value)));
					break;
				case DataType.Int32:
					BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(offset), Convert.ToInt32(value));
					break;
				case DataType.UInt32:
					BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset), Convert.ToUInt32(value));
					break;
				case DataType.BCD32:
					BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset), DataHelper.DecimalToBcd(Convert.ToUInt32(value)));
					break;
				case DataType.Single:
					BinaryPrimitives.WriteSingleLittleEndian(data.AsSpan(offset), Convert.ToSingle(value));
					break;
				case DataType.String:
					{
						int words = item.TagStore.WordsPerElement(DataType.String);
						int length = item.TagStore.StringLength > 0 ? item.TagStore.StringLength : words * 2;
						byte[] chars = Encoding.ASCII.GetBytes(Convert.ToString(value));
						for (int i = 0; i < Math.Min(chars.Length, length); i++)
							data[offset + (i ^ 1)] = chars[i];
						break;
					}
				default:
					BinaryPrimitives.WriteInt16LittleEndian(data.AsSpan(offset), Convert.ToInt16(value));
					break;
			}
		}

		#endregion Item data

		/// <summary>Closes the connection with the channel.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && transport != null)
				transport.Close();
			base.Dispose(disposing);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			WriteDevices(info, typeof(Device));
		}
	}
}
