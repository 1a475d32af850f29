namespace JaltaTec.EvtaVel.AB.Legacy.Net
{
	using System;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.ComponentModel;
	using System.Threading;
	using System.Net.Sockets;
	using System.Collections.Generic;

	using JaltaTec.EvtaVel.AB.Protocol.CIP.Decode;
	using CipDataType = JaltaTec.EvtaVel.AB.Protocol.CIP.DataType;
	using DType = JaltaTec.EvtaVel.AB.Protocol.PCCC.DataType;

	/// <summary>
	/// The UnsolicitedMessage class allows unsolicited write commands sent via the
	/// PCCC protocol to be received by applications.
	///
	/// An application can create instance(s) of this class to listen for
	/// unsolicited commands on a local address and port, using either the
	/// EtherNet/IP or the CSP encapsulation.
	/// </summary>
	public class UnsolicitedMessage
	{
		#region Constructors, Fields, Properties
		public UnsolicitedMessage()
		{
			//
			// Early bind to the Channel object instance via LicenseManager
			// to enable "licensed" access to the licensed component type/class (i.e. Channel)
			//
			try
			{
				license = (ProductLicense)
					LicenseManager.Validate(typeof(JaltaTec.EvtaVel.AB.Legacy.Net.Channel), this);

				this._licenseValid = true;
			}

			catch (LicenseException e)
			{
				this._licenseValid = false;
			}

			//
			// Check to assure a valid early bind to licensed object instance has occurred.
			// If not, throw a LicenseException.
			//
			if (this.license == null || this._licenseValid == false)
			{
				throw new LicenseException(this.GetType(), this, "Failed to bootstrap license");
			}

			else
			{
				//
				// A trial license must have started and must not have expired
				//
				if (this.license.IsTrialOnly == true)
				{
					if (this.license.HasStarted == false)
					{
						throw new LicenseException(this.GetType(), this,
							"Specified class is not licensed for this type of object instance");
					}

					else if (this.license.IsExpired == true)
					{
						throw new LicenseException(this.GetType(), this,
							"Specified methods and properties are not enabled for licensed specified class");
					}
				}
			}

			//
			// Call the "real" constructor and init the "real" class instance
			//
			Init();
		}

		public UnsolicitedMessage(Protocol msgProtocol)
		{
			//
			// Early bind to the Channel object instance via LicenseManager
			// to enable "licensed" access to the licensed component type/class (i.e. Channel)
			//
			try
			{
				license = (ProductLicense)
					LicenseManager.Validate(typeof(JaltaTec.EvtaVel.AB.Legacy.Net.Channel), this);

				this._licenseValid = true;
			}

			catch (LicenseException e)
			{
				this._licenseValid = false;
			}

			//
			// Check to assure a valid early bind to licensed object instance has occurred.
			// If not, throw a LicenseException.
			//
			if (this.license == null || this._licenseValid == false)
			{
				throw new LicenseException(this.GetType(), this, "Failed to bootstrap license");
			}

			else
			{
				//
				// A trial license must have started and must not have expired
				//
				if (this.license.IsTrialOnly == true)
				{
					if (this.license.HasStarted == false)
					{
						throw new LicenseException(this.GetType(), this,
							"Specified class is not licensed for this type of object instance");
					}

					else if (this.license.IsExpired == true)
					{
						throw new LicenseException(this.GetType(), this,
							"Specified methods and properties are not enabled for licensed specified class");
					}
				}
			}

			this._msgProtocol = msgProtocol;

			//
			// Call the "real" constructor and init the "real" class instance
			//
			Init();
		}

		//
		// Internal fields
		//
		[NonSerialized] internal		 ProductLicense license;
		[NonSerialized] protected bool _licenseValid;
		[NonSerialized]					 bool _IsDisposed = false;
										 bool _PortOpen = false;
		[NonSerialized]					 TcpListener _TcpListener = null;
		[NonSerialized]					 Thread _ListenerThread = null;
		[NonSerialized]					 object _PortLock = new object();
		private							 int _maxAccessTimeout = 50;
		private							 Encoding _encoding;
		private							 int _remoteConnectionCount;
		private							 object _RemoteConnectionCountLock = new object();
		private							 SequenceGenerator _sessionSequence = new SequenceGenerator();

		//
		// Internal properties
		//
		[Description("Gets a flag indicating whether the listen port is open.")]
		internal bool IsPortOpen
		{
			get { return this._PortOpen; }
		}

		[Description("Gets a flag indicating whether the UnsolicitedMessage object instance has been disposed")]
		internal bool IsDisposed
		{
			get { return this._IsDisposed; }
		}
		#endregion

		#region Public Properties
		private string _description = null;
		[Description("Gets or sets user-defined description associated with the component. " +
					 "This property is for information purposes only and does not affect operation.")]
		public string Description
		{
			get { return this._description; }
			set { this._description = value; }
		}

		private object _tag = null;
		[Description("Gets or sets user-defined data associated with the component. This property is for " +
					 "information purposes only and does not affect operation.")]
		[Localizable(false)]
		[DefaultValue(null)]
		[TypeConverter(typeof(StringConverter))]
		public object Tag
		{
			get { return this._tag; }
			set { this._tag = value; }
		}

		private Protocol _msgProtocol = 0;
		[Description("Gets or sets the message protocol (CSP or EIP) supported by this object instance.")]
		public Protocol MsgProtocol
		{
			get { return this._msgProtocol; }
			set { this._msgProtocol = value; }
		}

		private IPAddress _localAddress = IPAddress.Any;
		[Description("Gets or sets the NIC address that will be used by this object instance.")]
		public IPAddress LocalAddress
		{
			get { return this._localAddress; }
			set
			{
				if (value == null)
				{
					throw new NullReferenceException("Local address cannot be null");
				}

				if (value != this._localAddress)
				{
					this._localAddress = value;
				}
			}
		}

		private List<ClientConnection> _abConnectionList;
		[NonSerialized] private Object _abListLock = new Object();
		[Description("Gets the total number of open client connections")]
		internal int ClientCount
		{
			get
			{
				// lock the list to assure no asynch slammers
				lock (this._abListLock)
				{
					// return total connections
					return this._abConnectionList.Count;
				}
			}
		}

		private int _ListenPort;
		[Description("Gets or sets the IP listen port that will be used by this object instance.")]
		public int ListenPort
		{
			get { return this._ListenPort; }
		}
		#endregion

		#region Initialization and port open/close steps
		private void Init()
		{
			//
			// setup list for asynchronous connections
			//
			this._abConnectionList = new List<ClientConnection>();

			//
			// set local, internal references to null values
			//
			this._TcpListener = null;
			this._ListenerThread = null;

			//
			// setup default behavior...
			//
			this._PortOpen = false;			// port to listen on isn't open yet...
			this._maxAccessTimeout = 50;	// idle wait (ms) of the listener threads between accept polls
			this._encoding = Encoding.ASCII;// support ASCII only
			this._remoteConnectionCount = 0;// defensive programming...
		}

		public void OpenPort()
		{
			if (this._msgProtocol == Protocol.EIP)
			{
				this._ListenPort = 44818;
			}
			else
			{
				this._ListenPort = 2222;
			}

			OpenPort(new IPEndPoint(_localAddress, this._ListenPort));
		}

		public void OpenPort(IPAddress localAddress)
		{
			this._localAddress = localAddress;

			if (this._msgProtocol == Protocol.EIP)
			{
				this._ListenPort = 44818;
			}
			else
			{
				this._ListenPort = 2222;
			}

			OpenPort(new IPEndPoint(localAddress, this._ListenPort));
		}

		public void OpenPort(IPEndPoint localEndPoint)
		{
			// lock the port action to assure no asynch slammers
			lock (this._PortLock)
			{
				//
				// quick exit if port says it is open...maybe an error?
				//
				if (this._PortOpen == true) return;

				//
				// validate listen port assignment
				//
				if (localEndPoint.Port < 0)
				{
					throw new ArgumentException("localPort must be >= 0");
				}

				//
				// assign passed parameter as local listen port in this class instance
				//
				this.LocalAddress = localEndPoint.Address;
				this._ListenPort = localEndPoint.Port;

				//
				// setup the TcpListener
				//
				this._TcpListener = new TcpListener(localEndPoint);
				this._TcpListener.Start(5);
				this._PortOpen = true;

				//
				// setup the application listener thread
				//
				// ENIP
				//
				if (this._msgProtocol == Protocol.EIP)
				{
					this._ListenerThread =
						new Thread(new ThreadStart(this.ENIPListenerThreadRoutine));
				}

				//
				// CSP UDRIVER
				//
				else
				{
					this._ListenerThread =
						new Thread(new ThreadStart(this.CSPListenerThreadRoutine));
				}

				//
				// start the application listener thread
				//
				this._ListenerThread.Start();
			}
		}

		public void ClosePort()
		{
			// lock the list to assure no asynch slammers
			lock (this._abListLock)
			{
				//
				// make sure all child threads are closed...
				//
				foreach (ClientConnection a in this._abConnectionList)
				{
					//
					// if child thread exists, signal it to end
					//
					if (a.LocalTcpThread.IsAlive)
					{
						a.m_StopClient = true;

						// signal the client's stop event to wake its I/O wait
						a.m_StopEvent.Set();

						// yield current thread to other waking threads
						Thread.Sleep(0);

						// and wait for all child threads to terminate before
						// closing the port library...
						a.LocalTcpThread.Join();
					}
				}

				//
				// clear the list
				//
				try
				{
					this._abConnectionList.Clear();
				}
				catch {}
			}

			//
			// if listener thread is running, kill it...even a closed port hangs...
			//
			if (this._ListenerThread != null)
			{
				this._PortOpen = false;
				this._ListenerThread.Join();
				this._ListenerThread = null;
			}

			//
			// free up TCP listener object - MUST be here for proper port release sequencing on Win9x!
			//
			if (this._TcpListener != null)
			{
				this._TcpListener.Stop();
				this._TcpListener = null;
			}
		}

		internal void RequestClientStop(ClientConnection pTcpConnBlock)
		{
			pTcpConnBlock.m_StopClient = true;	// stop this thread...
		}
		#endregion

		#region Common event generation for unsolicited message notification
		private void RaiseEvent(System.Delegate TargetMethod, params object[] Param)
		{
			// if target method is null, delegate is a no-op
			if (TargetMethod == null) return;

			// get a temporary ref to the sink to see of it's an invoker or just a no-op
			System.ComponentModel.ISynchronizeInvoke SyncInvoke = TargetMethod.Target as System.ComponentModel.ISynchronizeInvoke;

			// if not synchronize invoke, or doesn't require invokation, then invoke directly
			if (SyncInvoke == null || SyncInvoke.InvokeRequired == false)
			{
				try
				{
					TargetMethod.DynamicInvoke(Param);
				}
				catch {}
			}

			// otherwise, sink is IsynchronizeInvoke and invokation is required...
			else
			{
				// as such, we'll asynchronously invoke it
				try
				{
					SyncInvoke.BeginInvoke(TargetMethod, Param);
				}
				catch {}
			}
		}

		internal void RaiseWriteReceived(UnsolicitedMessageReceivedEventArgs e, bool NoEvents)
		{
			// if event suppression flag is true, return w/o raising any events...
			if (NoEvents == true) return;

			// if no event handlers registered, then also exit...(no-op)
			if (this.OnWriteReceived == null) return;

			if (this._licenseValid == false)
			{
				RaiseError(
					new UnsolicitedMessageErrorEventArgs("", "", System.DateTime.Now, "Failed to bootstrap license."),
					false);
				return;
			}
			else
			{
				// an expired trial license does not deliver any writes
				if (this.license.IsTrialOnly == true)
				{
					if (this.license.IsExpired == true)
					{
						RaiseError(
							new UnsolicitedMessageErrorEventArgs("", "", System.DateTime.Now, "Property not licensed."),
							false);
						return;
					}
				}
			}

			//
			// raise the event to all the registered listeners
			//
			foreach (System.Delegate Target in OnWriteReceived.GetInvocationList())
			{
				RaiseEvent(Target, this, e);
			}
		}

		internal void RaiseError(UnsolicitedMessageErrorEventArgs e, bool NoEvents)
		{
			// if event suppression flag is true, return w/o raising any events...
			if (NoEvents == true) return;

			// if no event handlers registered, then also exit...(no-op)
			if (this.OnError == null) return;	// nothing to do...

			//
			// raise the event to all the registered listeners
			//
			foreach (System.Delegate Target in OnError.GetInvocationList())
			{
				RaiseEvent(Target, this, e);
			}
		}
		#endregion

		#region Common test listener thread routine...
		//
		// CSP LISTENER
		//
		private void CSPListenerThreadRoutine()
		{
			TcpClient LocalTcpClient = null;

			//
			// loop until stopped
			//
			while (this._PortOpen == true && this._ListenPort >= 0)
			{
				//
				// wait to accept any pending requests for receive new unsolicited message
				// connections (async multi-thread model)...
				//
				try
				{
					// Asynchronously accept queued connections
					if (this._TcpListener.Pending())
					{
						// Accept client...
						LocalTcpClient = this._TcpListener.AcceptTcpClient();

						ClientConnection Block = new ClientConnection(LocalTcpClient, this._encoding);
						Block.LocalTcpThread = new Thread(() => CSPMessagePortThreadRoutine(Block));
						lock (this._RemoteConnectionCountLock)
						{
							this._remoteConnectionCount++;
						}
						Block.LocalTcpThread.Start();

						// lock the list to assure no asynch slammers (thread safe?)
						lock (this._abListLock)
						{
							// walk entire list and remove the connections we no longer need
							for (int i = this._abConnectionList.Count - 1; i >= 0; i--)
							{
								if (this._abConnectionList[i].m_InactiveClient == true)
								{
									this._abConnectionList.RemoveAt(i);
								}
							}

							// now add the new handler to the list...
							this._abConnectionList.Add(Block);
						}

					}
					else
					{
						// yield briefly to other threads - prevent busy wait...
						Thread.Sleep(this._maxAccessTimeout);
					}
				}

				// if we were blocked waiting for client connection, thread gets nuked if port dropped...
				catch (ThreadInterruptedException e) {}

				// catch all other exceptions
				catch {}

				//
				// loop back up and see if port has been shut...if not, loop back and check for client connection...
				//
			}
		}

		private int Receive(NetworkStream networkStream, ref Byte[] buffer)
		{

			if (!networkStream.CanRead)
			{
				throw new IOException();
			}
			int TotBytesRead = 0;
			int bytesRead = 0;

			//
			// read until the buffer is full or the stream ends
			//
			while (TotBytesRead < buffer.Length)
			{
				bytesRead = networkStream.Read(buffer, TotBytesRead, buffer.Length - TotBytesRead);

				if (bytesRead <= 0)
				{
					break;
				}

				TotBytesRead += bytesRead;
			}

			return TotBytesRead;
		}

		private int Receive(NetworkStream networkStream, int length, out Byte[] buffer)
		{
			if (!networkStream.CanRead)
			{
				throw new IOException();
			}
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException("length");
			}

			//
			// read in chunks so the buffer only grows with the data actually received
			//
			using (MemoryStream received = new MemoryStream())
			{
				Byte[] chunk = new Byte[Math.Min(length, 4096)];
				int TotBytesRead = 0;

				while (TotBytesRead < length)
				{
					int bytesRead = networkStream.Read(chunk, 0, Math.Min(chunk.Length, length - TotBytesRead));

					if (bytesRead <= 0)
					{
						break;
					}

					received.Write(chunk, 0, bytesRead);
					TotBytesRead += bytesRead;
				}

				buffer = received.ToArray();
				return TotBytesRead;
			}
		}
		#endregion

		#region CSP message port listener thread routine...
		//
		// CSP RECEIVE
		//
		private void CSPMessagePortThreadRoutine(Object obj)
		{
			ClientConnection TcpConnBlockObj = (ClientConnection)obj;

			//
			// Get a few locals automatically
			//
			const int HeaderSize = 28;
			Byte[] InputBuffer = new Byte[HeaderSize];
			int bytesRead = 0;

			// register remote endpoint data
			EndPoint RemoteEnd = TcpConnBlockObj.LocalTcpClient.Client.RemoteEndPoint;
			EndPoint LocalEnd = TcpConnBlockObj.LocalTcpClient.Client.LocalEndPoint;
			TcpConnBlockObj.LocalTcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, true);

			UInt32 sessionHandle = 0;

			// create generic event object for async I/O
			ManualResetEvent readDone = new ManualResetEvent(false);
			ManualResetEvent[] WaitHandles = new ManualResetEvent[]{readDone, TcpConnBlockObj.m_StopEvent};

			// safe port handle was opened...start level II receive!
			NetworkStream stream = TcpConnBlockObj.LocalTcpClient.GetStream();

			try
			{
				while (TcpConnBlockObj.m_StopClient == false)
				{
					try
					{
						//
						// asynchronously wait on socket data ready status...
						//
						InputBuffer = new Byte[HeaderSize];
						stream.BeginRead(InputBuffer, 0, InputBuffer.Length, ar =>
						{
							try
							{
								bytesRead = stream.EndRead(ar);
								readDone.Set();
							}
							catch
							{
								TcpConnBlockObj.m_StopEvent.Set();
							}
						}, null);

						//
						// wait for data to be asynchronously received...
						//
						if (WaitHandle.WaitAny(WaitHandles) == 0)
						{
							// I/O Complete event - reset waiting asynch handle event here...
							readDone.Reset();
						}
						else
						{
							// Stop Communications event - set stop client flag and leave the loop
							TcpConnBlockObj.m_StopClient = true;
							break;
						}

						// remote end closed the connection
						if (bytesRead == 0)
						{
							TcpConnBlockObj.m_StopClient = true;
							break;
						}

						// a header split across TCP segments is read to its end before it is checked
						if (bytesRead < HeaderSize)
						{
							Byte[] rest;
							int restRead = Receive(stream, HeaderSize - bytesRead, out rest);
							Buffer.BlockCopy(rest, 0, InputBuffer, bytesRead, restRead);
							bytesRead += restRead;
						}

						// end async waiter - check to make sure we have a valid 28 byte header...
						if (bytesRead != HeaderSize)
						{
							RaiseError(
								new UnsolicitedMessageErrorEventArgs(
								RemoteEnd.ToString(),
								LocalEnd.ToString(),
								System.DateTime.Now,
								ResourceStrings2.Lookup(75854) + bytesRead.ToString() + ResourceStrings2.Lookup(75481)),
								false);

							// flush the NetworkStream object and wait for the next header...
							stream.Flush();
							continue;
						}

						EncapsulationHeader header = new EncapsulationHeader(InputBuffer);

						if (header.Kind == CommandCode.Standard)
						{
							switch (header.Command)
							{
								case CommandCode2.NoOperation:
									break;

								//
								// register a new session
								//
								case CommandCode2.Register:
								{
									sessionHandle = this._sessionSequence.NextSequence() & 0x07FFFFFF;
									RegisterSessionRequest register = new RegisterSessionRequest(sessionHandle, header.SenderContext);
									stream.Write(register.ToArray(), 0, register.ByteCount);
									break;
								}

								//
								// remote end ends the session
								//
								case CommandCode2.Unregister:
									RequestClientStop(TcpConnBlockObj);
									break;

								//
								// PCCC command
								//
								case CommandCode2.ExecutePccc:
								{
									byte[] body = null;
									try
									{
										bytesRead = Receive(stream, (int)header.Length, out body);
									}
									catch (IOException)
									{
										RequestClientStop(TcpConnBlockObj);
										break;
									}
									catch (ObjectDisposedException)
									{
										RequestClientStop(TcpConnBlockObj);
										break;
									}

									if (bytesRead != (int)header.Length)
									{
										RaiseError(
											new UnsolicitedMessageErrorEventArgs(
											RemoteEnd.ToString(),
											LocalEnd.ToString(),
											System.DateTime.Now,
											ResourceStrings2.Lookup(75486) + header.Length.ToString() +
											ResourceStrings2.Lookup(75442) + bytesRead.ToString() +
											ResourceStrings2.Lookup(75481)),
											false);
										stream.Flush();
										continue;
									}

									int prefixLength = 4;
									if (body[3] == 1)
									{
										prefixLength = 15;
									}

									byte[] prefix = new byte[prefixLength];
									Buffer.BlockCopy(body, 0, prefix, 0, prefixLength);
									byte[] request = new byte[header.Length - prefixLength];
									Buffer.BlockCopy(body, prefixLength, request, 0, header.Length - prefixLength);

									try
									{
										CommandRequest reply = DecodeRequest(request, TcpConnBlockObj);
										SendDataRequest send = new SendDataRequest(sessionHandle, header.SenderContext, prefix, reply.GetBytes());
										stream.Write(send.ToArray(), 0, send.ByteCount);
									}
									catch (Exception e)
									{
										RaiseError(
											new UnsolicitedMessageErrorEventArgs(
											RemoteEnd.ToString(),
											LocalEnd.ToString(),
											System.DateTime.Now,
											e.Message),
											false);
										stream.Flush();
									}
									break;
								}

								default:
									break;
							}
						}
					}
					catch (Exception e)
					{
						RaiseError(
							new UnsolicitedMessageErrorEventArgs(
							RemoteEnd.ToString(),
							LocalEnd.ToString(),
							System.DateTime.Now,
							e.Message),
							false);

						// flush the NetworkStream object and go on...
						stream.Flush();
					}
				}

				// socket port closed...flush and close the stream...
				try
				{
					TcpConnBlockObj.LocalTcpClient.Client.Shutdown(SocketShutdown.Send);
					stream.Flush();
					TcpConnBlockObj.LocalTcpClient.Client.Shutdown(SocketShutdown.Both);
					TcpConnBlockObj.LocalTcpClient.Client.Close();
				}
				catch { }
			}

			// just in case we have a network layer exception here...
			finally
			{
				//
				// Make sure we aren't holding any connector objects as
				// a just in case...
				//
				if (stream != null)
					((IDisposable)stream).Dispose();
			}

			//
			// clean up our connected client counters...
			//
			lock (this._RemoteConnectionCountLock)
			{
				this._remoteConnectionCount--;
			}

			//
			// ...flag this thread to be deleted from the available list object next pass thr main UM object thread...
			//
			TcpConnBlockObj.m_InactiveClient = true;
		}
		#endregion

		#region ENIP listener thread routine...
		//
		// ENIP LISTENER
		//
		private void ENIPListenerThreadRoutine()
		{
			TcpClient LocalTcpClient = null;

			//
			// loop until stopped
			//
			while (this._PortOpen == true && this._ListenPort >= 0)
			{
				//
				// wait to accept any pending requests for receive new unsolicited message
				// connections (async multi-thread model)...
				//
				try
				{
					// Asynchronously accept queued connections
					if (this._TcpListener.Pending())
					{
						// Accept client...
						LocalTcpClient = this._TcpListener.AcceptTcpClient();

						ClientConnection Block = new ClientConnection(LocalTcpClient, this._encoding);
						Block.LocalTcpThread = new Thread(() => ENIPMessagePortThreadRoutine(Block));
						lock (this._RemoteConnectionCountLock)
						{
							this._remoteConnectionCount++;
						}
						Block.LocalTcpThread.Start();

						// lock the list to assure no asynch slammers (thread safe?)
						lock (this._abListLock)
						{
							// walk entire list and remove the connections we no longer need
							for (int i = this._abConnectionList.Count - 1; i >= 0; i--)
							{
								if (this._abConnectionList[i].m_InactiveClient == true)
								{
									this._abConnectionList.RemoveAt(i);
								}
							}

							// now add the new handler to the list...
							this._abConnectionList.Add(Block);
						}

					}
					else
					{
						// yield briefly to other threads - prevent busy wait...
						Thread.Sleep(this._maxAccessTimeout);
					}
				}

				// if we were blocked waiting for client connection, thread gets nuked if port dropped...
				catch (ThreadInterruptedException e) {}

				// catch all other exceptions
				catch {}

				//
				// loop back up and see if port has been shut...if not, loop back and check for client connection...
				//
			}
		}
		#endregion

		#region ENIP message port listener thread routine...
		//
		// ENIP RECEIVE
		//
		private void ENIPMessagePortThreadRoutine(Object obj)
		{
			ClientConnection TcpConnBlockObj = (ClientConnection)obj;

			//
			// Get a few locals automatically
			//
			const int HeaderSize = 24;
			Byte[] InputBuffer = new Byte[HeaderSize];
			int bytesRead = 0;

			// register remote endpoint data
			EndPoint RemoteEnd = TcpConnBlockObj.LocalTcpClient.Client.RemoteEndPoint;
			EndPoint LocalEnd = TcpConnBlockObj.LocalTcpClient.Client.LocalEndPoint;

			UInt32 sessionHandle = 0;
			UInt16 lastConnectionSerial = 0;
			UInt16 lastVendorId = 0;
			UInt32 lastOriginatorSerial = 0;
			UInt32 connectionId = 0;

			SequenceGenerator connectionIds = new SequenceGenerator();

			// create generic event object for async I/O
			ManualResetEvent readDone = new ManualResetEvent(false);

			// wait event for StopCommunications() event call...
			ManualResetEvent[] WaitHandles = new ManualResetEvent[]{readDone, TcpConnBlockObj.m_StopEvent};
			NetworkStream stream = TcpConnBlockObj.LocalTcpClient.GetStream();

			try
			{
				while (TcpConnBlockObj.m_StopClient == false)
				{
					try
					{
						//
						// asynchronously wait on socket data ready status...
						//
						InputBuffer = new Byte[HeaderSize];

						stream.BeginRead(InputBuffer, 0, InputBuffer.Length, ar =>
						{
							try
							{
								bytesRead = stream.EndRead(ar);
								readDone.Set();
							}
							catch
							{
								TcpConnBlockObj.m_StopEvent.Set();
							}
						}, null);

						//
						// wait for data to be asynchronously received...
						//
						switch (WaitHandle.WaitAny(WaitHandles))
						{
							//
							// I/O Complete event...
							//
							case 0:
								// reset waiting asynch handle event here...
								readDone.Reset();
								break;

							//
							// Stop Communications event...
							//
							default:
								TcpConnBlockObj.m_StopClient = true;
								return ;
						}

						// remote end closed the connection
						if (bytesRead == 0)
						{
							TcpConnBlockObj.m_StopClient = true;
							break;
						}

						// a header split across TCP segments is read to its end before it is checked
						if (bytesRead < HeaderSize)
						{
							Byte[] rest;
							int restRead = Receive(stream, HeaderSize - bytesRead, out rest);
							Buffer.BlockCopy(rest, 0, InputBuffer, bytesRead, restRead);
							bytesRead += restRead;
						}

						// end async waiter - check to make sure we have a valid 24 byte packet...
						if (bytesRead != HeaderSize)
						{
							RaiseError(
								new UnsolicitedMessageErrorEventArgs(
								RemoteEnd.ToString(),
								LocalEnd.ToString(),
								System.DateTime.Now,
								ResourceStrings2.Lookup(72089) + bytesRead.ToString() + ResourceStrings2.Lookup(71999)),
								false);

							stream.Flush();
							continue;
						}

						EipRequest request = new EipRequest(InputBuffer);

						switch (request.Command)
						{
							//
							// List Services
							//
							case ServiceCode.ListServices:
							{
								EipResponse listReply = new EipResponse(request.SenderContext);
								stream.Write(listReply.ToArray(), 0, listReply.ByteCount);
								break;
							}

							//
							// Register Session
							//
							case ServiceCode.RegisterSession:
							{
								if (request.Length != 4)
								{
									stream.Flush();
									continue;
								}

								byte[] registerData = new byte[4];
								try
								{
									bytesRead = Receive(stream, ref registerData);
								}
								catch (IOException)
								{
									RequestClientStop(TcpConnBlockObj);
									break;
								}
								catch (ObjectDisposedException)
								{
									RequestClientStop(TcpConnBlockObj);
									break;
								}

								if (bytesRead != registerData.Length)
								{
									RaiseError(
										new UnsolicitedMessageErrorEventArgs(
										RemoteEnd.ToString(),
										LocalEnd.ToString(),
										System.DateTime.Now,
										ResourceStrings2.Lookup(71988) + request.Length.ToString() +
										ResourceStrings2.Lookup(73669) + bytesRead.ToString() +
										ResourceStrings2.Lookup(71999)),
										false);
									stream.Flush();
									continue;
								}

								sessionHandle = this._sessionSequence.NextSequence();
								SessionReply sessionReply = new SessionReply(request.SenderContext, sessionHandle);
								stream.Write(sessionReply.ToArray(), 0, sessionReply.ByteCount);
								break;
							}

							//
							// Send RR Data (unconnected messaging)
							//
							case ServiceCode.SendRRData:
							{
								byte[] rrData = null;
								try
								{
									bytesRead = Receive(stream, (int)request.Length, out rrData);
								}
								catch (IOException)
								{
									RequestClientStop(TcpConnBlockObj);
									continue;
								}
								catch (ObjectDisposedException)
								{
									RequestClientStop(TcpConnBlockObj);
									continue;
								}

								if (bytesRead != (int)request.Length)
								{
									RaiseError(
										new UnsolicitedMessageErrorEventArgs(
										RemoteEnd.ToString(),
										LocalEnd.ToString(),
										System.DateTime.Now,
										ResourceStrings2.Lookup(71988) + request.Length.ToString() +
										ResourceStrings2.Lookup(73669) + bytesRead.ToString() +
										ResourceStrings2.Lookup(71999)),
										false);
									stream.Flush();
									continue;
								}

								CipRequestPacket packet = new CipRequestPacket(rrData);
								if (packet.GetItem(1).TypeId != 178)
								{
									RaiseError(
										new UnsolicitedMessageErrorEventArgs(
										RemoteEnd.ToString(),
										LocalEnd.ToString(),
										System.DateTime.Now,
										ResourceStrings2.Lookup(73661) + packet.GetItem(1).TypeId.ToString()),
										this._IsDisposed);
									break;
								}

								CipServiceData serviceData = new CipServiceData(packet.GetItem(1));
								Packet segment = ResponseParser.ParseHeader(serviceData.Data);
								FrameType segmentKind = segment.GetSegmentKind();

								switch (segmentKind)
								{
									case FrameType.Port:
										break;

									case FrameType.Logical:
									{
										byte service = serviceData.Data[0];
										SegmentDecoder decoder = (SegmentDecoder)segment.CreateDecoder();
										uint classId = decoder.GetSegmentValue(SegmentLogicalType.ClassID);

										switch (classId)
										{
											//
											// Connection Manager object
											//
											case 6:
											{
												if (service == 84)
												{
													//
													// Forward Open
													//
													CipStateQuery openRequest = new CipStateQuery(serviceData.Data);
													ExtendedServiceRequest openReply = null;

													if (lastConnectionSerial == openRequest.ConnectionSerial &&
														lastVendorId == openRequest.VendorId &&
														lastOriginatorSerial == openRequest.OriginatorSerial)
													{
														// duplicate forward open
														openReply = new ExtendedServiceRequest((byte)1, (byte)1, new ushort[] { 256 });
													}
													else
													{
														TableHeader connection = default(TableHeader);
														if (openRequest.OtConnectionId != 0u)
														{
															connection.BaseAddress = openRequest.OtConnectionId;
														}
														else
														{
															connection.BaseAddress = connectionIds.NextSequence();
														}
														connection.Size = openRequest.ToConnectionId;
														connection.Flags = openRequest.ConnectionSerial;
														connection.Reserved = openRequest.VendorId;
														connection.Offset = openRequest.OriginatorSerial;
														connection.Count = openRequest.OtRpi;
														connection.Checksum = openRequest.ToRpi;

														connectionId = openRequest.ToConnectionId;
														openReply = new ExtendedServiceRequest((byte)0, (byte)0, (ushort[])null, connection);

														lastConnectionSerial = openRequest.ConnectionSerial;
														lastVendorId = openRequest.VendorId;
														lastOriginatorSerial = openRequest.OriginatorSerial;
													}

													CipReplyEnvelope openEnvelope = new CipReplyEnvelope(sessionHandle, request.SenderContext, openReply);
													openEnvelope.WriteBody();
													stream.Write(openEnvelope.ToArray(), 0, openEnvelope.ByteCount);
												}
												else if (service == 78)
												{
													//
													// Forward Close
													//
													TagRequest closeRequest = new TagRequest(serviceData.Data);
													SymbolRequest closeReply = new SymbolRequest(closeRequest.ConnectionSerial, closeRequest.VendorId, closeRequest.OriginatorSerial);
													CipReplyEnvelope closeEnvelope = new CipReplyEnvelope(sessionHandle, request.SenderContext, closeReply);
													closeEnvelope.WriteBody();
													stream.Write(closeEnvelope.ToArray(), 0, closeEnvelope.ByteCount);
												}
												else
												{
													if (service == 77 || service == 83)
													{
														RaiseError(
															new UnsolicitedMessageErrorEventArgs(
															RemoteEnd.ToString(),
															LocalEnd.ToString(),
															System.DateTime.Now,
															ResourceStrings2.Lookup(73533) + service.ToString(ResourceStrings2.Lookup(73409)) +
															ResourceStrings2.Lookup(73412) + service.ToString(ResourceStrings2.Lookup(73409)) +
															ResourceStrings2.Lookup(73386)),
															this._IsDisposed);
													}
													else
													{
														RaiseError(
															new UnsolicitedMessageErrorEventArgs(
															RemoteEnd.ToString(),
															LocalEnd.ToString(),
															System.DateTime.Now,
															ResourceStrings2.Lookup(73533) + service.ToString(ResourceStrings2.Lookup(73409)) +
															ResourceStrings2.Lookup(73293) + decoder.GetClassIdValue().ToString(ResourceStrings2.Lookup(71107))),
															this._IsDisposed);
													}

													ReplyRequest defaultReply = new ReplyRequest(service, 8, 0, null);
													CipReplyEnvelope defaultEnvelope = new CipReplyEnvelope(sessionHandle, request.SenderContext, defaultReply);
													defaultEnvelope.WriteBody();
													stream.Write(defaultEnvelope.ToArray(), 0, defaultEnvelope.ByteCount);
												}
												break;
											}

											//
											// PCCC object
											//
											case 103:
											{
												ReplyRequest pcccReply = ENIPMessageTypeSwitch(TcpConnBlockObj, service, serviceData.Data);
												CipReplyEnvelope pcccEnvelope = new CipReplyEnvelope(sessionHandle, request.SenderContext, pcccReply);
												pcccEnvelope.WriteBody();
												stream.Write(pcccEnvelope.ToArray(), 0, pcccEnvelope.ByteCount);
												break;
											}

											default:
											{
												RaiseError(
													new UnsolicitedMessageErrorEventArgs(
													RemoteEnd.ToString(),
													LocalEnd.ToString(),
													System.DateTime.Now,
													ResourceStrings2.Lookup(73533) + service.ToString(ResourceStrings2.Lookup(73409)) +
													ResourceStrings2.Lookup(73293) + decoder.GetClassIdValue().ToString(ResourceStrings2.Lookup(71107))),
													this._IsDisposed);
												break;
											}
										}
										break;
									}

									case FrameType.Data:
									{
										byte dataService = serviceData.Data[0];

										if (dataService == 77 || dataService == 83)
										{
											RaiseError(
												new UnsolicitedMessageErrorEventArgs(
												RemoteEnd.ToString(),
												LocalEnd.ToString(),
												System.DateTime.Now,
												ResourceStrings2.Lookup(73533) + dataService.ToString(ResourceStrings2.Lookup(73409)) +
												ResourceStrings2.Lookup(73412) + dataService.ToString(ResourceStrings2.Lookup(73409)) +
												ResourceStrings2.Lookup(73386)),
												this._IsDisposed);
										}
										else
										{
											RaiseError(
												new UnsolicitedMessageErrorEventArgs(
												RemoteEnd.ToString(),
												LocalEnd.ToString(),
												System.DateTime.Now,
												ResourceStrings2.Lookup(73533) + dataService.ToString(ResourceStrings2.Lookup(73409)) +
												ResourceStrings2.Lookup(68095)),
												this._IsDisposed);
										}

										ReplyRequest dataReply = new ReplyRequest(dataService, 8, 0, null);
										CipReplyEnvelope dataEnvelope = new CipReplyEnvelope(sessionHandle, request.SenderContext, dataReply);
										dataEnvelope.WriteBody();
										stream.Write(dataEnvelope.ToArray(), 0, dataEnvelope.ByteCount);
										break;
									}

									default:
									{
										RaiseError(
											new UnsolicitedMessageErrorEventArgs(
											RemoteEnd.ToString(),
											LocalEnd.ToString(),
											System.DateTime.Now,
											ResourceStrings2.Lookup(68006)),
											this._IsDisposed);
										break;
									}
								}
								break;
							}

							//
							// Send Unit Data (connected messaging)
							//
							case ServiceCode.SendUnitData:
							{
								byte[] unitData = null;
								try
								{
									bytesRead = Receive(stream, (int)request.Length, out unitData);
								}
								catch (IOException)
								{
									RequestClientStop(TcpConnBlockObj);
									break;
								}
								catch (ObjectDisposedException)
								{
									RequestClientStop(TcpConnBlockObj);
									break;
								}

								if (bytesRead != (int)request.Length)
								{
									RaiseError(
										new UnsolicitedMessageErrorEventArgs(
										RemoteEnd.ToString(),
										LocalEnd.ToString(),
										System.DateTime.Now,
										ResourceStrings2.Lookup(71988) + request.Length.ToString() +
										ResourceStrings2.Lookup(73669) + bytesRead.ToString() +
										ResourceStrings2.Lookup(71999)),
										false);
									stream.Flush();
									continue;
								}

								CipConnectedPacket connectedPacket = new CipConnectedPacket(unitData);
								ushort addressItemType = connectedPacket.GetItem(0).TypeId;
								ushort dataItemType = connectedPacket.GetItem(1).TypeId;

								if (addressItemType == 161 && dataItemType != 177)
								{
									RaiseError(
										new UnsolicitedMessageErrorEventArgs(
										RemoteEnd.ToString(),
										LocalEnd.ToString(),
										System.DateTime.Now,
										ResourceStrings2.Lookup(67926) + dataItemType.ToString(ResourceStrings2.Lookup(67800))),
										this._IsDisposed);
								}
								else
								{
									new CipSegmentA(connectedPacket.GetItem(0));
									CipSegmentB connectedData = new CipSegmentB(connectedPacket.GetItem(1));
									Packet connectedSegment = ResponseParser.ParseHeader(connectedData.Data);
									FrameType connectedKind = connectedSegment.GetSegmentKind();

									if (connectedKind == FrameType.Logical)
									{
										byte connectedService = connectedData.GetPayload()[0];
										if (((SegmentDecoder)connectedSegment.CreateDecoder()).GetSegmentValue(SegmentLogicalType.ClassID) == 103u)
										{
											ReplyRequest connectedReply = ENIPMessageTypeSwitch(TcpConnBlockObj, connectedService, connectedData.Data);
											CipReplyWithId connectedEnvelope = new CipReplyWithId(sessionHandle, request.SenderContext, connectionId, connectedData.SequenceNumber, connectedReply);
											connectedEnvelope.WriteBody();
											stream.Write(connectedEnvelope.ToArray(), 0, connectedEnvelope.ByteCount);
										}
									}
								}
								break;
							}

							case ServiceCode.Nop:
								break;
						}
					}
					catch
					{
					}
				}

			}

			// just in case we have a network layer exception here...
			finally
			{
				//
				// Make sure we aren't holding any connector objects as
				// a just in case...
				//
				if (stream != null)
					((IDisposable)stream).Dispose();

				//
				// clean up our connected client counters and flag this thread to be deleted from the list
				// (here in the finally, so the stop event's return passes through it too)...
				//
				lock (this._RemoteConnectionCountLock)
				{
					this._remoteConnectionCount--;
				}
				TcpConnBlockObj.m_InactiveClient = true;
			}

		}

		private ReplyRequest ENIPMessageTypeSwitch(ClientConnection parent, Byte command, Byte[] commData)
		{
			// register remote endpoint data
			EndPoint RemoteEnd = parent.LocalTcpClient.Client.RemoteEndPoint;
			EndPoint LocalEnd = parent.LocalTcpClient.Client.LocalEndPoint;

			switch (command)
			{
				//
				// 0x4B
				//
				case 0x4B:
				{
					Byte[] PCCCfields = ResponseParser.ExtractPayload(commData);

					//
					// Echo the requestor id in front of the PCCC reply
					//
					int pathSize = commData[1] * 2 + 2;
					int requestorIdSize = commData[pathSize];
					Byte[] requestorId = new Byte[requestorIdSize];
					Buffer.BlockCopy(commData, pathSize, requestorId, 0, requestorIdSize);

					CommandRequest pcccReply = DecodeRequest(PCCCfields, parent);
					ReplyRequest reply = new ReplyRequest(command, 0, 0, null);
					reply.WriteBytes(requestorId);
					reply.WriteBytes(pcccReply.GetBytes());
					return reply;
				}

				//
				// 0x4C
				//
				case 0x4C:
				{
					Byte[] PCCCfields = ResponseParser.ExtractPayload(commData);

					int pathSize = commData[1] * 2 + 2;
					Byte[] firstId = new Byte[4];
					Byte[] secondId = new Byte[4];
					Buffer.BlockCopy(commData, pathSize, firstId, 0, firstId.Length);
					Buffer.BlockCopy(commData, pathSize + 4, secondId, 0, secondId.Length);

					CommandRequest pcccReply = DecodeRequest(PCCCfields, parent);
					ReplyRequest reply = new ReplyRequest(command, 0, 0, null);
					reply.WriteBytes(firstId);
					reply.WriteBytes(secondId);
					reply.WriteBytes(pcccReply.GetBytes());
					return reply;
				}

				//
				// 0x4D
				//
				case 0x4D:
				{
					Byte[] PCCCfields = ResponseParser.ExtractPayload(commData);

					CommandRequest pcccReply = DecodeRequest(PCCCfields, parent);
					ReplyRequest reply = new ReplyRequest(command, 0, 0, null);
					reply.WriteBytes(pcccReply.GetBytes());
					return reply;
				}

				//
				// Error or default command
				//
				default:
				{
					RaiseError(
						new UnsolicitedMessageErrorEventArgs(
						RemoteEnd.ToString(),
						LocalEnd.ToString(),
						System.DateTime.Now,
						ResourceStrings2.Lookup(68850) + command.ToString(ResourceStrings2.Lookup(68691)) +
						ResourceStrings2.Lookup(68692)),
						this._IsDisposed);
					break;
				}

			}
			return new ReplyRequest(command, 8, 0, null);
		}

		internal CommandRequest DecodeRequest(Byte[] PCCCfields, ClientConnection parent)
		{
			Byte command = ResponseHeader.GetCommand(PCCCfields);
			UInt16 sequence = ResponseHeader.GetSequence(PCCCfields);

			switch (command)
			{
				//
				// PLC2 unprotected write
				//
				case 0x08:
				{
					LegacyRequest _unproWrite2 = new LegacyRequest(PCCCfields);

					ushort byteoffset = _unproWrite2.ByteOffset;
					Byte[] returnData = new Byte[_unproWrite2.Data.Length * 2];
					Buffer.BlockCopy(_unproWrite2.Data, 0, returnData, 0, returnData.Length);

					Type codeType5 = CipDataType.ToSystemType(195);
					RaiseWriteReceived(
						new UnsolicitedMessageReceivedEventArgs(
						parent.LocalTcpClient.Client.RemoteEndPoint.ToString(),
						parent.LocalTcpClient.Client.LocalEndPoint.ToString(),
						byteoffset.ToString(),
						_unproWrite2.Data.Length,
						DType.FileType.INTEGER,
						codeType5,
						System.DateTime.Now,
						MessageType.PCCC_PLC2_UNPROTECTED_WRITE,
						returnData),
						this.IsDisposed);

					return new CommandRequest(command, 0, sequence, null);
				}

				case 0x0F:
				{
					Byte function = ResponseHeader.GetErrorCode(PCCCfields);

					//
					// PLC5 typed write
					//
					if (function == 0x67)
					{
						DataResponse _TypedWrite5 = new DataResponse(PCCCfields);

						int datafileParseIndex = 0;
						DataAddressInfo dfAddress = new DataAddressInfo(_TypedWrite5.Payload);
						datafileParseIndex += dfAddress.DFSize;

						ElementInfo subAddress =
							new ElementInfo(_TypedWrite5.Payload, datafileParseIndex);
						datafileParseIndex += subAddress.DescriptorSize;

						StringBuilder s5SendBuf2 = new StringBuilder();
						string FileTypeStr;
						if (dfAddress.FileType >= 0 && dfAddress.FileType <= 8)
						{
							FileTypeStr = PcccTypeResolver.GetFileCode(dfAddress.FileType);
							s5SendBuf2.Append (FileTypeStr);
						}
						else
						{
							FileTypeStr = PcccTypeResolver.GetFileAbrivByType(subAddress.SubElementType);
							s5SendBuf2.Append (FileTypeStr);
						}

						s5SendBuf2.Append (dfAddress.FileType.ToString());
						s5SendBuf2.Append (":");
						s5SendBuf2.Append (dfAddress.FileElement.ToString());

						string plcAddress = s5SendBuf2.ToString();

						Int32 tsize = _TypedWrite5.RecordCount * subAddress.SESize;
						Byte[] returnData = new Byte[tsize];
						Buffer.BlockCopy (_TypedWrite5.Payload, datafileParseIndex,
							returnData, 0, tsize);

						Type codeType = PcccTypeResolver.Get(FileTypeStr);

						RaiseWriteReceived (
							new UnsolicitedMessageReceivedEventArgs (
							parent.LocalTcpClient.Client.RemoteEndPoint.ToString (),
							parent.LocalTcpClient.Client.LocalEndPoint.ToString (),
							plcAddress,
							_TypedWrite5.RecordCount,
							PcccTypeResolver.GetFileTypeByCode(subAddress.SubElementType),
							codeType,
							System.DateTime.Now,
							MessageType.PCCC_PLC5_TYPED_WRITE,
							returnData),
							this.IsDisposed);

						return new CommandRequest(command, 0, sequence, null);
					}

					//
					// SLC typed write
					//
					else if (function == 0xAA)
					{
						TypedWriteRequest _TypedWrite2 = new TypedWriteRequest(PCCCfields);

						string dfAddress = _TypedWrite2.GetAddress();

						Byte[] returnData = new Byte[_TypedWrite2.Data.Length * 2];
						Buffer.BlockCopy (_TypedWrite2.Data, 0,
							returnData, 0, returnData.Length);

						Type codeType = PcccTypeResolver.GetSlcSystemType(_TypedWrite2.FileTypeCode);
						DType.FileType fileType = PcccTypeResolver.GetSlcFileType(_TypedWrite2.FileTypeCode);
						short elementCount = (short)(_TypedWrite2.Data.Length /
							PcccTypeResolver.GetSlcElementSize(_TypedWrite2.FileTypeCode));

						RaiseWriteReceived (
							new UnsolicitedMessageReceivedEventArgs (
							parent.LocalTcpClient.Client.RemoteEndPoint.ToString (),
							parent.LocalTcpClient.Client.LocalEndPoint.ToString (),
							dfAddress,
							elementCount,
							fileType,
							codeType,
							System.DateTime.Now,
							MessageType.PCCC_SLC_TYPED_WRITE,
							returnData),
							this.IsDisposed);

						return new CommandRequest(command, 0, sequence, null);
					}

					//
					// Unknown or unimplemented typed writes
					//
					RaiseError (
						new UnsolicitedMessageErrorEventArgs (
						parent.LocalTcpClient.Client.RemoteEndPoint.ToString (),
						parent.LocalTcpClient.Client.LocalEndPoint.ToString (),
						System.DateTime.Now,
						ResourceStrings2.Lookup(97109) + command.ToString(ResourceStrings2.Lookup(97151)) +
						ResourceStrings2.Lookup(98250) + function.ToString(ResourceStrings2.Lookup(97151)) +
						ResourceStrings2.Lookup(95189)),
						false);

					return new CommandRequest(command, 16, sequence, null);
				}

				default:
					return new CommandRequest(command, 16, sequence, null);
			}
		}
		#endregion

		#region Message events...
		//
		// OnWriteReceived event...
		//
		public delegate void WriteReceivedEventHandler(object sender, UnsolicitedMessageReceivedEventArgs e);
		private event WriteReceivedEventHandler OnWriteReceived;
		[Description("Event to indicate that a valid write message has been received.")]
		public event WriteReceivedEventHandler WriteReceived
		{
			add { this.OnWriteReceived += value; }
			remove { this.OnWriteReceived -= value; }
		}

		public delegate void ErrorEventHandler(object sender, UnsolicitedMessageErrorEventArgs e);
		private event ErrorEventHandler OnError;
		[Description("Event to indicate that an unsupported message has been recevied")]
		public event ErrorEventHandler Error
		{
			add { this.OnError += value; }
			remove { this.OnError -= value; }
		}

		public enum MessageType
		{
			///
			/// PLC5 typed write
			///
			PCCC_PLC5_TYPED_WRITE,

			///
			/// SLC typed write
			///
			PCCC_SLC_TYPED_WRITE,

			///
			/// PLC2 unprotected write
			///
			PCCC_PLC2_UNPROTECTED_WRITE,
		}

		public enum Protocol
		{
			///
			/// EIP (i.e. EtherNet/IP Protocol - port 44818)
			///
			EIP,

			///
			/// CSP (i.e. CIP Serial Port - port 2222)
			///
			CSP
		}
		#endregion
	}
}
