using JaltaTec.EvtaVel.AB.Legacy.Net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

class ProductLicense : License
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	readonly string _licenseKey;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	readonly string[] _licenseComponents;

	internal ProductLicense(ProductLicenseProvider cmglicenseprovider, string licenseKey)
	{
		_licenseKey = licenseKey;
		_licenseComponents = licenseKey.Split(new char[] { ',' });
		if (_licenseComponents.Length != 11)
			throw new LicenseException(cmglicenseprovider.GetType(), this, ResourceStrings2.Lookup(77318));
	}

	internal ProductLicense(ProductLicenseProvider cmglicenseprovider, Type assemblyType, DateTime startTrialPeriodOn, DateTime endTrialPeriodOn)
	{
		this._licenseKey = assemblyType.ToString() + ResourceStrings2.Lookup(77278) + startTrialPeriodOn.ToString(ResourceStrings2.Lookup(77290)) + ResourceStrings2.Lookup(76971) + endTrialPeriodOn.ToString(ResourceStrings2.Lookup(77290)) + ResourceStrings2.Lookup(76973);
		_licenseComponents = _licenseKey.Split(new char[] { ',' });
		if (_licenseComponents.Length != 11)
			throw new LicenseException(cmglicenseprovider.GetType(), this, ResourceStrings2.Lookup(74393));
	}

	internal ProductLicense(ProductLicenseProvider cmglicenseprovider, Type assemblyType, string companyName, string lfcLocation, string customerId, int productCode)
	{
		this._licenseKey = assemblyType.ToString() + ResourceStrings2.Lookup(71319) + companyName + ResourceStrings2.Lookup(71319) + lfcLocation + ResourceStrings2.Lookup(71319) + customerId + ResourceStrings2.Lookup(71359) + productCode.ToString() + ResourceStrings2.Lookup(71251);
		_licenseComponents = _licenseKey.Split(new char[] { ',' });
		if (_licenseComponents.Length != 11)
			throw new LicenseException(cmglicenseprovider.GetType(), this, ResourceStrings2.Lookup(71254));
	}

	public override string LicenseKey { get { return _licenseKey; } }

	public string Customer { get { return _licenseComponents[3]; } }

	public bool IsTrialOnly
	{
		get { return _licenseComponents[1].Length == 0 && !(_licenseComponents[2].Length == 8); }
	}

	public bool IsLicensed
	{
		get { return _licenseComponents[1].Length > 0 || _licenseComponents[2].Length == 8; }
	}

	public bool HasDeviceBinding { get { return _licenseComponents[1].Length > 0; } }

	public bool HasSerialCode { get { return _licenseComponents[2].Length == 8; } }

	[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Bad rule.")]
	public bool HasStarted
	{
		get
		{
			try
			{
				DateTime trialStart = System.DateTime.Parse(_licenseComponents[4]);
				return System.DateTime.UtcNow >= trialStart;
			}
			catch (System.Exception) { return false; }
		}
	}

	[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Bad rule.")]
	public bool IsExpired
	{
		get
		{
			try
			{
				DateTime trialEnd = System.DateTime.Parse(_licenseComponents[5]);
				return System.DateTime.UtcNow >= trialEnd;
			}
			catch (System.Exception) { return true; }
		}
	}

	public DateTime StartDate
	{
		get { return System.DateTime.Parse(_licenseComponents[4]); }
	}

	public DateTime EndDate { get { return System.DateTime.Parse(_licenseComponents[5]); } }

	public int Level { get { return System.Convert.ToInt32(_licenseComponents[6]); } }

	public bool IsFullLicense { get { return IsLicensed && _licenseComponents[6] == ResourceStrings2.Lookup(71201); } }

	public bool IsEvaluation { get { return IsLicensed && _licenseComponents[6] == ResourceStrings2.Lookup(71125); } }

	public override void Dispose() { }
}

class ProductLicenseProvider : LicenseProvider
{
	public override License GetLicense(LicenseContext context, Type type, object instance,
		bool allowExceptions)
	{
		if (context == null) return null;
		if (context.UsageMode == LicenseUsageMode.Designtime)
		{
			LicenseValidator gkCmgLic = null;
			TypeProxy(out gkCmgLic, type, instance);
			if (gkCmgLic == null)
				throw new LicenseException(type, instance, ResourceStrings2.Lookup(84645));
			if (!gkCmgLic.ValidateLicense())
				throw new LicenseException(type, instance, gkCmgLic.LastError.Description);
			if (gkCmgLic.Ticket.Length > 0 || gkCmgLic.Remark.Length == 8)
			{
				if (gkCmgLic.RetryCount == 1)
				{
					ProductLicense res = new ProductLicense(this, type, gkCmgLic.Ticket, gkCmgLic.Remark, gkCmgLic.RecordId.ToString(), gkCmgLic.RetryCount);
					context.SetSavedLicenseKey(type, res.LicenseKey);
					return res;
				}
				else if (gkCmgLic.RetryCount == 2)
				{
					throw new System.NotImplementedException(ResourceStrings2.Lookup(84364));
				}
				else
				{
					ProductLicense res = new ProductLicense(this, type, gkCmgLic.Ticket, gkCmgLic.Remark, gkCmgLic.RecordId.ToString(), gkCmgLic.RetryCount);
					context.SetSavedLicenseKey(type, res.LicenseKey);
					return res;
				}
			}
			else
			{
				ProductLicense res = new ProductLicense(this, type, gkCmgLic.UpdatedAt, gkCmgLic.ExpiresAt);
				context.SetSavedLicenseKey(type, res.LicenseKey);
				return res;
			}
		}
		else if (context.UsageMode == LicenseUsageMode.Runtime)
		{
			ProductLicense runtimeLicense = null;
			string trialLicense = "";
			try
			{
				try
				{
					trialLicense = context.GetSavedLicenseKey(type, null);
					if (trialLicense == null)
					{
						throw new NotSupportedException();
					}
				}
				catch (NotSupportedException)
				{
					var entryasm = Assembly.GetEntryAssembly();
					if (entryasm != null)
					{
						var exportedTypes = entryasm.GetManifestResourceNames();
						if (exportedTypes.Length > 0)
						{
							var idx = Array.FindIndex(exportedTypes, n => n.EndsWith(ResourceStrings2.Lookup(77252), StringComparison.OrdinalIgnoreCase));
							if (idx >= 0)
							{
								string sample = exportedTypes[idx];
								using (var stream = entryasm.GetManifestResourceStream(sample))
								{
									using (var reader = new System.IO.StreamReader(stream))
									{
										string allText = reader.ReadToEnd();
										string needle = type.ToString();
										int pos = allText.LastIndexOf(needle);
										if (pos >= 0)
										{
											var lineWithKey = allText.Substring(pos);
											int nextSemicolon = IndexOfNthChar(lineWithKey, ',', 10);
											if (nextSemicolon != -1)
											{
												trialLicense = lineWithKey.Substring(0, nextSemicolon + 1);
											}
										}
										else
										{
											trialLicense = ResourceStrings2.Lookup(113494);
										}
									}
								}
							}
						}
					}
				}
				if (trialLicense != null)
				{
					runtimeLicense = new ProductLicense(this, trialLicense);
					if (runtimeLicense != null && runtimeLicense.IsLicensed &&
						runtimeLicense.IsFullLicense) return runtimeLicense;
				}
			}
			catch (Exception) { throw; }

			LicenseValidator gkCmgLic = null;

			try
			{
				TypeProxy(out gkCmgLic, type, instance);
				if (gkCmgLic != null)
				{
					if (!gkCmgLic.ValidateLicense())
						throw new LicenseException(type, instance, gkCmgLic.LastError.Description);
					if (gkCmgLic.IsLicensed)
					{
						return new ProductLicense(this, type, gkCmgLic.Ticket.ToString(), gkCmgLic.Remark, gkCmgLic.RecordId.ToString(), gkCmgLic.RetryCount);
					}
					return new ProductLicense(this, type, gkCmgLic.UpdatedAt, gkCmgLic.ExpiresAt);
				}
			}
			catch (Exception) { }

			if (runtimeLicense != null)
			{
				if (runtimeLicense.HasStarted) return runtimeLicense;
				if (runtimeLicense.IsTrialOnly &&
					 !runtimeLicense.HasStarted)
				{
					throw new LicenseException(type, instance, ResourceStrings2.Lookup(113507) +
						runtimeLicense.StartDate.ToString() + ResourceStrings2.Lookup(113292) + runtimeLicense.EndDate.ToString() + ResourceStrings2.Lookup(111652) +
						System.DateTime.UtcNow.ToString());
				}
				else if (runtimeLicense.IsTrialOnly)
				{
					return runtimeLicense;
				}
				else if (runtimeLicense.IsFullLicense) return runtimeLicense;
			}
			throw new LicenseException(type, instance, ResourceStrings2.Lookup(109492));
		}
		return null;
	}

	void TypeProxy(out LicenseValidator xkCmgLic, Type type, object instance)
	{
		if (type == typeof(JaltaTec.EvtaVel.AB.Legacy.Net.Channel))
		{
			xkCmgLic = new LicenseValidator(ResourceStrings2.Lookup(71147), ResourceStrings2.Lookup(71066), ResourceStrings2.Lookup(70981), ResourceStrings2.Lookup(70910), 100001, ResourceStrings2.Lookup(70738), ResourceStrings2.Lookup(97136), ResourceStrings2.Lookup(97065), LicenseValidator.ActivationKind.Inactive);
		}
		else if (type == typeof(JaltaTec.EvtaVel.AB.Logix.Net.Channel))
		{
			xkCmgLic = new LicenseValidator(ResourceStrings2.Lookup(96785), ResourceStrings2.Lookup(96528), ResourceStrings2.Lookup(98294), ResourceStrings2.Lookup(98142), 100002, ResourceStrings2.Lookup(97915), ResourceStrings2.Lookup(97620), ResourceStrings2.Lookup(97549), LicenseValidator.ActivationKind.Inactive);
		}
		else if (type == typeof(JaltaTec.EvtaVel.GE.SRTP.Net.Channel))
		{
			xkCmgLic = new LicenseValidator(ResourceStrings2.Lookup(97419), ResourceStrings2.Lookup(97434), ResourceStrings2.Lookup(97340), ResourceStrings2.Lookup(95225), 100003, ResourceStrings2.Lookup(94847), ResourceStrings2.Lookup(94740), ResourceStrings2.Lookup(94669), LicenseValidator.ActivationKind.Inactive);
		}
		else if (type == typeof(JaltaTec.EvtaVel.MB.Client.Net.Channel))
		{
			xkCmgLic = new LicenseValidator(ResourceStrings2.Lookup(94680), ResourceStrings2.Lookup(94448), ResourceStrings2.Lookup(94314), ResourceStrings2.Lookup(96252), 100004, ResourceStrings2.Lookup(96114), ResourceStrings2.Lookup(95953), ResourceStrings2.Lookup(92185), LicenseValidator.ActivationKind.Inactive);
		}
		else if (type == typeof(JaltaTec.EvtaVel.SI.S7.Net.Channel))
		{
			xkCmgLic = new LicenseValidator(ResourceStrings2.Lookup(92180), ResourceStrings2.Lookup(94170), ResourceStrings2.Lookup(94199), ResourceStrings2.Lookup(94055), 100005, ResourceStrings2.Lookup(94000), ResourceStrings2.Lookup(93835), ResourceStrings2.Lookup(93819), LicenseValidator.ActivationKind.Inactive);
		}
		else
		{
			throw new LicenseException(type, instance, ResourceStrings2.Lookup(88472) + type.ToString());
		}
		string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			ResourceStrings2.Lookup(88501), xkCmgLic.BaseName);
		if (!System.IO.File.Exists(path))
			throw new LicenseException(type, instance, ResourceStrings2.Lookup(88425) + path + ResourceStrings2.Lookup(88422));
		if (!xkCmgLic.LoadFromPath(path))
			throw new LicenseException(type, instance, ResourceStrings2.Lookup(88434) + path + ResourceStrings2.Lookup(88337) +
				xkCmgLic.LastError.Description);
	}

	bool IsMatchingLicense(string key, Type t, object instance)
	{
		if (key == null)
			return false;
		string[] lics = key.Split(new char[] { ',' });
		if (lics.Length != 11)
			return false;
		if (t.FullName != lics[0])
			return false;
		if (lics[1].Length > 0)
			return true;
		if (lics[2].Length == 8)
			return true;
		try
		{
			System.DateTime.Parse(lics[4]);
			System.DateTime.Parse(lics[5]);
		}
		catch { return false; }

		return true;
	}

	static int IndexOfNthChar(String sstring, char ch, int nthOccurance)
	{
		int pos = 0;
		int count = 0;

		for (; pos < sstring.Length; pos++)
		{
			if (sstring[pos] == ch)
			{
				if (++count == nthOccurance) return pos;
			}
		}
		return -1;
	}
}

namespace PLUSManaged.Properties
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class Resources
	{
		private static System.Resources.ResourceManager resourceMan;
		private static System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager Manager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					System.Resources.ResourceManager temp = new System.Resources.ResourceManager(ResourceStrings2.Lookup(77043), typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}
		
		internal static string PrimaryMessage {
			get {
				return Manager.GetString(ResourceStrings2.Lookup(72525), resourceCulture);
			}
		}
		
		internal static string SecondaryMessage {
			get {
				return Manager.GetString(ResourceStrings2.Lookup(72504), resourceCulture);
			}
		}
		
		internal static string TertiaryMessage {
			get {
				return Manager.GetString(ResourceStrings2.Lookup(72221), resourceCulture);
			}
		}

		internal static string QuaternaryMessage
		{
			get
			{
				return Manager.GetString(ResourceStrings2.Lookup(71827), resourceCulture);
			}
		}
	}
}
