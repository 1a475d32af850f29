using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using JaltaTec.Util;

namespace JaltaTec.EvtaVel
{
	public abstract partial class Channel
	{
		/// <summary>
		/// The licence check of a protocol channel, as the Logix channel makes it: it runs under a named
		/// system-wide mutex (an unnamed one where named mutexes are unsupported), sets the session and
		/// _licenseValid, and every failure leaves the flag false and leaves as a LicenseException.
		/// </summary>
		internal void ValidateLicenseLocked(Type channelType, string mutexName)
		{
			Mutex mymutex;
			try
			{
				mymutex = new Mutex(false, mutexName);
			}
			catch (NotSupportedException) // mono does not support any but local mutexes
			{
				mymutex = new Mutex();
			}
			using (mymutex)
			{
				bool lockWasTaken = false;
				try
				{
					lockWasTaken = mymutex.WaitOne();
				}
				catch (AbandonedMutexException) { }
				finally
				{
					try
					{
						ValidateLicense(channelType);
					}
					finally
					{
						if (lockWasTaken) mymutex.ReleaseMutex();
					}
				}
			}
		}

		private void ValidateLicense(Type channelType)
		{
			try
			{
				session = (ProductLicense)LicenseManager.Validate(channelType, this);
				_licenseValid = true;
				if (session.IsTrialOnly)
				{
					if (session.IsExpired)
					{
						throw new LicenseException(GetType(), this, "THE ALLOTTED TIME FOR THIS TRIAL VERSION HAS EXPIRED.");
					}
					if (!session.HasStarted)
					{
						throw new LicenseException(GetType(), this, "NON-RUNTIME EXECUTION OF TRIAL VERSION FORBIDDEN.");
					}
				}
			}
			catch (LicenseException lex)
			{
				_licenseValid = false;
				if (lex.Message.Contains("Value cannot be null."))
				{
					throw new LicenseException(GetType(), this, "INVALID LICENSE OR NO EVTAVEL ENTRY IN ..\\BIN\\DEBUG\\LICENSES.LIC (OR ..\\BIN64\\RELEASE\\LICENSES.LIC)");
				}
				else
				{
					throw;
				}
			}
			catch (Exception ex)
			{
				_licenseValid = false;
				throw new LicenseException(GetType(), this, "LICENSE VALIDATION FAULT: " + ex.Message);
			}
		}

		/// <summary>
		/// The argument and licence checks every transaction of a protocol channel makes first, as in the
		/// Logix channel.
		/// </summary>
		internal void CheckTransact(Type channelType, IList<Item> items, IList<Result> results, Device device)
		{
			if (IsDisposed) throw new ObjectDisposedException(Label);

			if (items == null) throw new ArgumentNullException("items");
			if (results == null) throw new ArgumentNullException("results");
			if (device == null) throw new ArgumentNullException("device");
			if (items.Count == 0) throw new ArgumentException("The collection size cannot be zero (0)", "items");
			CheckLicensed(channelType, items, results);
		}

		/// <summary>
		/// The licence part of CheckTransact; the status queries, which carry no items, call it alone.
		/// </summary>
		internal void CheckLicensed(Type channelType, IList<Item> items, IList<Result> results)
		{
			if (!_licenseValid)
			{
				int i = 0;
				foreach (Item item in items)
				{
					item.MarkBad();
					item.RaiseError(new ItemEventArgs("FATAL ERROR. UNLICENSED USE."), IsDisposed);
					results[i++].SetSystemMessage("FATAL ERROR. UNLICENSED USE.");
				}
				throw new LicenseException(this.GetType(), this, "FATAL ERROR. UNLICENSED USE." + Environment.NewLine + Environment.NewLine + "LICENSE VALIDATION: Licensed Channel not found in LICENSES.LIC there in ..\\BIN\\DEBUG\\ (or ..\\BIN64\\RELEASE\\)," + Environment.NewLine + Environment.NewLine + "SEE: Lib/Net45/EvtaVel/Docs/EvtaVel_V4_Net45.chm or Lib/NetCore8/EvtaVel/Docs/EvtaVel_V4_NetCore8.chm or Lib/NetCore9/EvtaVel/Docs/EvtaVel_V4_NetCore9.chm (Lib/Netstandard2/EvtaVel/Docs/EvtaVel_V4_Netstandard2.chm) : Type:" + channelType.FullName + " for full documentation.");
			}

			if (session.IsTrialOnly && session.IsExpired)
			{
				int i = 0;
				foreach (Item item in items)
				{
					item.MarkBad();
					item.RaiseError(new ItemEventArgs("TRIAL VERSION EXPIRED."), IsDisposed);
					results[i++].SetSystemMessage("TRIAL VERSION EXPIRED.");
				}
				throw new LicenseException(this.GetType(), this, "TRIAL VERSION EXPIRED.");
			}
		}

		/// <summary>
		/// Marks every item of a failed transaction bad, raises its error and sets its result's message.
		/// </summary>
		protected void MarkAllBad(IList<Item> items, IList<Result> results, string message)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i] == null) continue;
				items[i].MarkBad();
				items[i].RaiseError(new ItemEventArgs(message), IsDisposed);
				results[i].SetSystemMessage(message);
			}
		}

		/// <summary>
		/// A transaction that failed before its items were done: every item bad, the error charged to
		/// the device (DeviceException) or to the channel (anything else). The caller rethrows.
		/// </summary>
		protected void FailTransaction(Exception ex, IList<Item> items, IList<Result> results, Device device)
		{
			MarkAllBad(items, results, ex.Message);
			if (ex is DeviceException dex)
			{
				device.Errors++;
				device.FireError(dex.SourceArgs);
			}
			else
			{
				Errors++;
				FireError(ex is ChannelException cex ? cex.SourceEventArgs : new ChannelEventArgs(ex.Message));
			}
		}

		/// <summary>
		/// The end point of a route path's first part, "ip[:port]" (defaultPort when no port is given); a host
		/// name resolves to its first IPv4 address. A port that is not a number from 0 to 65535 is
		/// ERROR_INVALID_ROUTEPATH_FORMAT.
		/// </summary>
		internal static IPEndPoint ParseEndPoint(string part0, int defaultPort)
		{
			int port = defaultPort;
			string ip = part0;
			int colon = part0.IndexOf(':');
			if (colon != -1)
			{
				ushort givenPort;
				if (!ushort.TryParse(part0.Substring(colon + 1), out givenPort))
					throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_INVALID_ROUTEPATH_FORMAT));
				port = givenPort;
				ip = part0.Substring(0, colon);
			}
			ip = ip.Trim();
			if (SocketHelper.IsValidIPAddress(ip))
				return new IPEndPoint(IPAddress.Parse(ip), port);
			return new IPEndPoint(Array.Find(Dns.GetHostEntry(ip).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork), port);
		}

		/// <summary>
		/// Reads the devices a protocol channel saved under "deviceCount" and "device" + i, as the
		/// Logix channel does.
		/// </summary>
		internal void ReadDevices(SerializationInfo info, Type deviceType)
		{
			int deviceCount = info.GetInt32("deviceCount");
			for (int i = 0; i < deviceCount; i++)
			{
				Devices.Add((Device)info.GetValue("device" + i.ToString(), deviceType));
			}
		}

		/// <summary>
		/// Saves the devices of a protocol channel under "deviceCount" and "device" + i.
		/// </summary>
		internal void WriteDevices(SerializationInfo info, Type deviceType)
		{
			int index = 0;
			foreach (Device item in Devices)
			{
				if (item != null)
				{
					info.AddValue("device" + index.ToString(), item, deviceType);
					index++;
				}
			}
			info.AddValue("deviceCount", index);
		}
	}
}
