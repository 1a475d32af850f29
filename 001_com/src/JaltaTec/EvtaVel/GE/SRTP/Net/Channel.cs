using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace JaltaTec.EvtaVel.GE.SRTP.Net
{
	/// <summary>
	/// GE SRTP channel. What every channel shares (licence check, serialization, devices) is
	/// here; its protocol work (Transact/TransactAsync) comes with issue 7.
	/// </summary>
	[Serializable]
	[LicenseProvider(typeof(ProductLicenseProvider))]
	public partial class Channel : EvtaVel.Channel
	{
		[Category("Channel Collections")]
		[Description("The device collection for this channel.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public override EvtaVel.Channel.DeviceCollection Devices
		{
			get { return _devices ?? (_devices = new EvtaVel.Channel.DeviceCollection(this)); }
		}

		public Channel()
		{
			ValidateLicenseLocked("7E571A35-700C-4B04-AE45-BDE75EC27BDA");

			if (Description.Length == 0)
			{
				Description = GetType().ToString().Substring("JaltaTec.EvtaVel.GE.SRTP.Net.".Length);
			}
		}

		protected Channel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			int deviceCount = info.GetInt32("deviceCount");
			for (int i = 0; i < deviceCount; i++)
			{
				Device dev = (Device)info.GetValue("device" + i.ToString(), typeof(Device));
				Devices.Add(dev);
			}

			ValidateLicenseLocked("61562264-217B-4B6E-8F6E-AE41E3E86A48");
		}

		/// <summary>
		/// Licence validation runs under a named system-wide mutex, as in the Logix channel; where
		/// named mutexes are unsupported, an unnamed one is used.
		/// </summary>
		private void ValidateLicenseLocked(string mutexName)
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
						ValidateLicense();
					}
					finally
					{
						if (lockWasTaken) mymutex.ReleaseMutex();
					}
				}
			}
		}

		private void ValidateLicense()
		{
			try
			{
				session = (ProductLicense)LicenseManager.Validate(typeof(Channel), this);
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

		internal override void Transact(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			throw new NotSupportedException("GE SRTP reads come with issue 7.");
		}

		internal override Task TransactAsync(IList<EvtaVel.Item> items, IList<Result> results, EvtaVel.Device device)
		{
			throw new NotSupportedException("GE SRTP reads come with issue 7.");
		}

		internal override void Transact(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			throw new NotSupportedException("GE SRTP writes come with issue 7.");
		}

		internal override Task TransactAsync(IList<EvtaVel.Item> items, object[] values, IList<Result> results, EvtaVel.Device device)
		{
			throw new NotSupportedException("GE SRTP writes come with issue 7.");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			int index = 0;
			foreach (Device item in Devices)
			{
				if (item != null)
				{
					info.AddValue("device" + index.ToString(), item, typeof(Device));
					index++;
				}
			}
			info.AddValue("deviceCount", index);
		}
	}
}
