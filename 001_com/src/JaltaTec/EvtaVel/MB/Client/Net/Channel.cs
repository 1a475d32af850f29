using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using JaltaTec.Util;

namespace JaltaTec.EvtaVel.MB.Client.Net
{
	/// <summary>
	/// Modbus TCP client channel: MBAP frames over TCP (port 502, or ip:port in the route path) to the unit id
	/// of the device's NodeAddress.
	/// </summary>
	[Serializable]
	[LicenseProvider(typeof(ProductLicenseProvider))]
	public partial class Channel : EvtaVel.Channel
	{
		[NonSerialized()]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const int DefaultPort = 502;

		[NonSerialized()]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TcpTransport transport = new TcpTransport(DefaultPort);

		[NonSerialized()]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IPEndPoint currentEndPoint;

		[NonSerialized()]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort transactionId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Driver driver = Driver.TCP;

		/// <summary>
		/// Gets or sets the network driver. Modbus over TCP is the only one.
		/// </summary>
		[DefaultValue(Driver.TCP)]
		[Category("Channel Settings")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Gets or sets the network driver. Modbus over TCP is the only one.")]
		public Driver Driver
		{
			get { return driver; }
			set { driver = value; }
		}

		public Channel()
		{
			ValidateLicenseLocked(typeof(Channel), "7E571A35-700C-4B04-AE45-BDE75EC27BDA");

			if (Description.Length == 0)
			{
				Description = GetType().ToString().Substring("JaltaTec.EvtaVel.MB.Client.Net.".Length);
			}
		}

		protected Channel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			ReadDevices(info, typeof(Device));

			ValidateLicenseLocked(typeof(Channel), "61562264-217B-4B6E-8F6E-AE41E3E86A48");
		}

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
			await Task.Run(() => TransactCore(items, null, results, device)).ConfigureAwait(false);
		}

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
			await Task.Run(() => TransactCore(items, values, results, device)).ConfigureAwait(false);
		}

		/// <summary>
		/// One transaction, the work behind the licence check: connect, then each item on its own (values == null
		/// reads, else values[i] is written to items[i]). A channel failure (socket, framing, transaction or
		/// protocol id) marks every item bad and is rethrown; an item failure (address, Modbus exception reply) marks
		/// that item bad, and the transaction ends with a DeviceException.
		/// </summary>
		internal void TransactCore(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device anyDevice)
		{
			Device device = (Device)anyDevice;
			Transactions++;
			using (channelState.Lock())
			{
				// Values are loaded before the work, so an item that fails stays BAD when its
				// Values are read (the getter would load them as UNCERTAIN).
				foreach (EvtaVel.Item i in items)
				{
					i?.LoadValues();
				}
				bool allGood = true;
				int index = -1;
				try
				{
					Connect(device);
					foreach (EvtaVel.Item i in items)
					{
						index++;
						Item item = i as Item;
						if (item == null)
						{
							continue;
						}
						item.dataIndex = index;
						try
						{
							if (values == null)
							{
								item.SetValues(ReadItem(item, device));
							}
							else
							{
								WriteItem(item, values[index], device);
							}
							results[index].ClearEvArgs();
						}
						catch (ItemException iex)
						{
							allGood = false;
							var ie = new ItemEventArgs(iex.Category, iex.ErrorCode);
							item.MarkBad();
							item.RaiseError(ie, IsDisposed);
							results[index].SetEvArgs(ie);
							if (iex.Category == ItemEventArgs.Categories.MODBUS)
							{
								device.Errors++;
								device.FireError(new DeviceEventArgs(DeviceEventArgs.Categories.MODBUS, iex.ErrorCode));
							}
						}
						catch (ChannelException)
						{
							throw;
						}
						catch (DeviceException)
						{
							throw;
						}
						catch (Exception ex)
						{
							allGood = false;
							item.MarkBad();
							item.RaiseError(new ItemEventArgs(ex.Message), IsDisposed);
							results[index].SetSystemMessage(ex.Message);
						}
					}
				}
				catch (Exception ex)
				{
					FailTransaction(ex, items, results, device);
					throw;
				}

				if (!allGood)
				{
					throw new DeviceException(new DeviceEventArgs(values == null ? DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS : DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
				}
			}
		}

		/// <summary>
		/// Opens the socket to the route path's "ip[:port]" (port 502 by default); a new end point closes the old socket.
		/// </summary>
		internal void Connect(Device device)
		{
			string part0 = device.RoutePath.Split(new char[] { ',' })[0];
			if (part0.Trim().Length < 1)
			{
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH));
			}
			IPEndPoint ep = ParseEndPoint(part0, DefaultPort);
			if (currentEndPoint != null && !Equals(currentEndPoint, ep))
			{
				transport.Close();
			}
			if (!transport.IsConnected())
			{
				transport.Connect(ep, device.TimeoutConnect);
			}
			currentEndPoint = ep;
		}

		/// <summary>
		/// Sends one request PDU in an MBAP frame to the device's unit id and returns the reply PDU, trying again
		/// (Retries times, reconnecting) on channel failures. An exception reply throws ItemException under
		/// Categories.MODBUS.
		/// </summary>
		internal byte[] Request(Device device, byte[] pdu)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					if (attempt > 0)
					{
						Connect(device);
					}
					return RequestOnce(device, pdu);
				}
				catch (ChannelException)
				{
					if (attempt >= device.Retries)
					{
						throw;
					}
				}
			}
		}

		private byte[] RequestOnce(Device device, byte[] pdu)
		{
			ushort tid = ++transactionId;
			byte[] frame = new byte[7 + pdu.Length];
			frame[0] = DataHelper.HIBYTE(tid);
			frame[1] = DataHelper.LOBYTE(tid);
			frame[4] = (byte)((pdu.Length + 1) >> 8);
			frame[5] = (byte)(pdu.Length + 1);
			frame[6] = device.NodeAddress;
			Buffer.BlockCopy(pdu, 0, frame, 7, pdu.Length);
			transport.Write3(frame, device.TimeoutTransaction);

			byte[] header = new byte[7];
			if (transport.Read2(header, 0, 7, device.TimeoutTransaction) != 7)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
			}
			int length = header[4] << 8 | header[5];
			if (length < 3 || length > 254)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_REPLY_PACKET_LENGTH));
			}
			byte[] reply = new byte[length - 1];
			if (transport.Read2(reply, 0, reply.Length, device.TimeoutTransaction) != reply.Length)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_SOCKET_RECV));
			}
			if (header[2] != 0 || header[3] != 0)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_MB_PROTOCOL_ID));
			}
			if ((header[0] << 8 | header[1]) != tid)
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_TRANSACTION_ID));
			}
			if (reply[0] == (pdu[0] | 0x80))
			{
				throw new ItemException(new ItemEventArgs(ItemEventArgs.Categories.MODBUS, reply[1]));
			}
			if (reply[0] != pdu[0])
			{
				transport.Close();
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING));
			}
			return reply;
		}

		private static byte[] Pdu(byte function, params int[] words)
		{
			byte[] pdu = new byte[1 + 2 * words.Length];
			pdu[0] = function;
			for (int i = 0; i < words.Length; i++)
			{
				pdu[1 + 2 * i] = (byte)(words[i] >> 8);
				pdu[2 + 2 * i] = (byte)words[i];
			}
			return pdu;
		}

		private static void CheckLength(byte[] reply, int length)
		{
			if (reply.Length < length)
			{
				throw new ChannelException(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_REPLY_PACKET_LENGTH));
			}
		}

		/// <summary>
		/// Reads one item and returns its values.
		/// </summary>
		internal object[] ReadItem(Item item, Device device)
		{
			item.ResolveAddress(device.AddressType);
			switch (item.HWTagType)
			{
				case TagType.COIL:
				case TagType.DISCRETE_INPUT:
					return item.FromBits(ReadBits(item.HWTagType == TagType.COIL ? (byte)1 : (byte)2, item.address, item.Elements, device));
				case TagType.HOLDING_REGISTER:
				case TagType.INPUT_REGISTER:
					return item.FromRegisters(ReadRegisters(item.HWTagType == TagType.HOLDING_REGISTER ? (byte)3 : (byte)4, item.address, item.Elements * item.RegistersPerElement, device), device.WordSwapLong, device.WordSwapFloat);
				case TagType.FILE_RECORD:
					return item.FromRegisters(ReadRecords(item.fileNumber, item.address, item.Elements * item.RegistersPerElement, device), device.WordSwapLong, device.WordSwapFloat);
				case TagType.FIFO_QUEUE:
					{
						byte[] reply = Request(device, Pdu(24, item.address));
						CheckLength(reply, 5);
						int count = reply[3] << 8 | reply[4];
						CheckLength(reply, 5 + 2 * count);
						UInt16[] regs = new UInt16[count];
						for (int k = 0; k < count; k++)
						{
							regs[k] = (UInt16)(reply[5 + 2 * k] << 8 | reply[6 + 2 * k]);
						}
						return item.FromRegisters(regs, device.WordSwapLong, device.WordSwapFloat);
					}
				case TagType.EXCEPTION_STATUS:
					{
						byte[] reply = Request(device, new byte[] { 7 });
						CheckLength(reply, 2);
						return item.FromBytes(new byte[] { reply[1] });
					}
				case TagType.COMM_EVENT_COUNTER:
					{
						byte[] reply = Request(device, new byte[] { 11 });
						CheckLength(reply, 5);
						byte[] data = new byte[4];
						Buffer.BlockCopy(reply, 1, data, 0, 4);
						return item.FromBytes(data);
					}
				default:
					{
						// COMM_EVENT_LOG (FC12) and SLAVE_ID (FC17): the bytes after the byte count
						byte[] reply = Request(device, new byte[] { item.HWTagType == TagType.COMM_EVENT_LOG ? (byte)12 : (byte)17 });
						CheckLength(reply, 2);
						CheckLength(reply, 2 + reply[1]);
						byte[] data = new byte[reply[1]];
						Buffer.BlockCopy(reply, 2, data, 0, data.Length);
						return item.FromBytes(data);
					}
			}
		}

		/// <summary>
		/// FC1/FC2 in blocks of MaxDataBytesRead bytes of bits.
		/// </summary>
		private bool[] ReadBits(byte function, int start, int count, Device device)
		{
			bool[] bits = new bool[count];
			int block = device.MaxDataBytesRead * 8;
			for (int done = 0; done < count; done += block)
			{
				int qty = Math.Min(block, count - done);
				byte[] reply = Request(device, Pdu(function, start + done, qty));
				CheckLength(reply, 2 + (qty + 7) / 8);
				for (int k = 0; k < qty; k++)
				{
					bits[done + k] = (reply[2 + k / 8] & (1 << (k % 8))) != 0;
				}
			}
			return bits;
		}

		/// <summary>
		/// FC3/FC4 in blocks of MaxDataBytesRead / 2 registers (at least one).
		/// </summary>
		private UInt16[] ReadRegisters(byte function, int start, int count, Device device)
		{
			UInt16[] regs = new UInt16[count];
			int block = Math.Max(1, device.MaxDataBytesRead / 2);
			for (int done = 0; done < count; done += block)
			{
				int qty = Math.Min(block, count - done);
				byte[] reply = Request(device, Pdu(function, start + done, qty));
				CheckLength(reply, 2 + 2 * qty);
				for (int k = 0; k < qty; k++)
				{
					regs[done + k] = (UInt16)(reply[2 + 2 * k] << 8 | reply[3 + 2 * k]);
				}
			}
			return regs;
		}

		/// <summary>
		/// FC20, one sub-request per block of (MaxDataBytesRead - 2) / 2 registers (at least one).
		/// </summary>
		private UInt16[] ReadRecords(int file, int record, int count, Device device)
		{
			UInt16[] regs = new UInt16[count];
			int block = Math.Max(1, (device.MaxDataBytesRead - 2) / 2);
			for (int done = 0; done < count; done += block)
			{
				int qty = Math.Min(block, count - done);
				// byte count 7, reference type 6
				byte[] reply = Request(device, Pdu(20, 0x0706, file, record + done, qty));
				CheckLength(reply, 4 + 2 * qty);
				for (int k = 0; k < qty; k++)
				{
					regs[done + k] = (UInt16)(reply[4 + 2 * k] << 8 | reply[5 + 2 * k]);
				}
			}
			return regs;
		}

		/// <summary>
		/// Writes one item: coils with the device's WriteCoilFunction, holding registers with its WriteRegisterFunction,
		/// file records with FC21. Other tag types are read-only.
		/// </summary>
		internal void WriteItem(Item item, object value, Device device)
		{
			item.ResolveAddress(device.AddressType);
			object[] data = item.WriteValues(value);
			switch (item.HWTagType)
			{
				case TagType.COIL:
					if (device.WriteCoilFunction == WriteCoilFunction.FC5)
					{
						for (int k = 0; k < data.Length; k++)
						{
							Request(device, Pdu(5, item.address + k, Convert.ToBoolean(data[k]) ? 0xFF00 : 0x0000));
						}
					}
					else
					{
						int block = device.MaxDataBytesWrite * 8;
						for (int done = 0; done < data.Length; done += block)
						{
							int qty = Math.Min(block, data.Length - done);
							byte[] head = Pdu(15, item.address + done, qty);
							byte[] pdu = new byte[head.Length + 1 + (qty + 7) / 8];
							Buffer.BlockCopy(head, 0, pdu, 0, head.Length);
							pdu[head.Length] = (byte)((qty + 7) / 8);
							for (int k = 0; k < qty; k++)
							{
								if (Convert.ToBoolean(data[done + k]))
								{
									pdu[head.Length + 1 + k / 8] |= (byte)(1 << (k % 8));
								}
							}
							Request(device, pdu);
						}
					}
					break;
				case TagType.HOLDING_REGISTER:
					{
						UInt16[] regs = item.ToRegisters(data, device.WordSwapLong, device.WordSwapFloat);
						if (device.WriteRegisterFunction == WriteRegisterFunction.FC6)
						{
							for (int k = 0; k < regs.Length; k++)
							{
								Request(device, Pdu(6, item.address + k, regs[k]));
							}
						}
						else
						{
							int block = Math.Max(1, device.MaxDataBytesWrite / 2);
							for (int done = 0; done < regs.Length; done += block)
							{
								int qty = Math.Min(block, regs.Length - done);
								byte[] head = Pdu(16, item.address + done, qty);
								byte[] pdu = new byte[head.Length + 1 + 2 * qty];
								Buffer.BlockCopy(head, 0, pdu, 0, head.Length);
								pdu[head.Length] = (byte)(2 * qty);
								for (int k = 0; k < qty; k++)
								{
									pdu[head.Length + 1 + 2 * k] = (byte)(regs[done + k] >> 8);
									pdu[head.Length + 2 + 2 * k] = (byte)regs[done + k];
								}
								Request(device, pdu);
							}
						}
					}
					break;
				case TagType.FILE_RECORD:
					{
						UInt16[] regs = item.ToRegisters(data, device.WordSwapLong, device.WordSwapFloat);
						int block = Math.Max(1, (device.MaxDataBytesWrite - 8) / 2);
						for (int done = 0; done < regs.Length; done += block)
						{
							int qty = Math.Min(block, regs.Length - done);
							byte[] pdu = new byte[9 + 2 * qty];
							pdu[0] = 21;
							pdu[1] = (byte)(7 + 2 * qty);
							pdu[2] = 6;
							pdu[3] = (byte)(item.fileNumber >> 8);
							pdu[4] = (byte)item.fileNumber;
							pdu[5] = (byte)((item.address + done) >> 8);
							pdu[6] = (byte)(item.address + done);
							pdu[7] = (byte)(qty >> 8);
							pdu[8] = (byte)qty;
							for (int k = 0; k < qty; k++)
							{
								pdu[9 + 2 * k] = (byte)(regs[done + k] >> 8);
								pdu[10 + 2 * k] = (byte)regs[done + k];
							}
							Request(device, pdu);
						}
					}
					break;
				default:
					throw new ItemException(new ItemEventArgs(ItemEventArgs.ErrorCodes.READ_ONLY_TAG));
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			WriteDevices(info, typeof(Device));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && transport != null)
			{
				transport.Close();
			}
			base.Dispose(disposing);
		}
	}
}
