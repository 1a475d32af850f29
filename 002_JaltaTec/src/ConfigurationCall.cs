/*
 * Builds a configuration request as flat XML from profile and device properties and reads the
 * result back. GetRawXml checks that either a profile key or a revision-plus-name pair is present,
 * then writes only the fields that are set. ProcessXml stops on a non-zero result code and
 * otherwise stores a status code for StatusCode. Encryption and decryption are forced off by the
 * constructors and by property overrides that ignore any value assigned later. The caller sets the
 * input properties before asking for the XML and reads StatusCode only after ProcessXml returns
 * true.
 */
using System;
using System.Xml;

internal class ConfigurationCall: XmlRequestBase {
	/// <summary>
	/// The default constructor creates its own ResourceXmlFactory and passes a null KeyProtector.
	/// That fits the encryption settings, which are always off.
	/// </summary>
	public ConfigurationCall():base(Strings.GetString(15101), Strings.GetString(14863), new ResourceXmlFactory(), null) {
		UseEncryption = false;
		RequiresDecryption = false;
	}

    public ConfigurationCall(ResourceXmlFactory factory) : base(Strings.GetString(14849), Strings.GetString(14867), factory, null)
    {
		UseEncryption = false;
		RequiresDecryption = false;
	}

	/// <summary>
	/// Lets the caller choose the service and method names. The protector is stored by the base
	/// even though this class never encrypts.
	/// </summary>
	internal ConfigurationCall(string serviceName, string methodName, ResourceXmlFactory factory, KeyProtector keyProtector): base(serviceName, methodName, factory, keyProtector) {
		UseEncryption = false;
		RequiresDecryption = false;
	}

	public override string GetRawXml() {
		// The request is only valid in two cases: with no profile key, Revision must be at least 1
		// and ProfileName non-empty; with a key, MajorVersion must be at least 1. For example, key
		// "" with Revision 0 fails with 9001 and returns "", while a set key with MajorVersion 2
		// passes even when Revision is 0.
		if (string.IsNullOrEmpty(ProfileKey)) {
			if (Revision < 1 || string.IsNullOrEmpty(ProfileName)) {
                LastError = new ServiceException(9001);
				return String.Empty;
			}
		} else if (MajorVersion < 1) {
            LastError = new ServiceException(9001);
			return String.Empty;
		}

		XmlDocument document = XmlHelper.CreateDocument(Strings.GetString(14885));

		// Optional fields are written only when set, so a zero int or an empty or null string
		// produces no element. Revision and ProfileName are still written on the profile-key path
		// if they hold values.
		if (Revision > 0) XmlHelper.AddIntElement(ref document, Strings.GetString(14908), Revision);
		if (!string.IsNullOrEmpty(ProfileName)) XmlHelper.AddElement(ref document, Strings.GetString(14902), ProfileName);

		if (!string.IsNullOrEmpty(ProfileKey)) XmlHelper.AddElement(ref document, Strings.GetString(14921), ProfileKey);
		if (MajorVersion > 0) XmlHelper.AddIntElement(ref document, Strings.GetString(14940), MajorVersion);
		if (!string.IsNullOrEmpty(Locale)) XmlHelper.AddElement(ref document, Strings.GetString(14934), Locale);
		if (!string.IsNullOrEmpty(TimeZone)) XmlHelper.AddElement(ref document, Strings.GetString(14958), TimeZone);
		if (!string.IsNullOrEmpty(Platform)) XmlHelper.AddElement(ref document, Strings.GetString(14944), Platform);
		if (!string.IsNullOrEmpty(DeviceModel)) XmlHelper.AddElement(ref document, Strings.GetString(14971), DeviceModel);
		if (!string.IsNullOrEmpty(OsVersion)) XmlHelper.AddElement(ref document, Strings.GetString(14962), OsVersion);
		if (!string.IsNullOrEmpty(Carrier)) XmlHelper.AddElement(ref document, Strings.GetString(15237), Carrier);
		if (!string.IsNullOrEmpty(Manufacturer)) XmlHelper.AddElement(ref document, Strings.GetString(15232), Manufacturer);
		if (!string.IsNullOrEmpty(Brand)) XmlHelper.AddElement(ref document, Strings.GetString(15254), Brand);
		if (!string.IsNullOrEmpty(AppName)) XmlHelper.AddElement(ref document, Strings.GetString(15275), AppName);
		if (!string.IsNullOrEmpty(AppBuild)) XmlHelper.AddElement(ref document, Strings.GetString(15267), AppBuild);
		if (!string.IsNullOrEmpty(InstallId)) XmlHelper.AddElement(ref document, Strings.GetString(15289), InstallId);
		if (!string.IsNullOrEmpty(AppVersion)) XmlHelper.AddElement(ref document, Strings.GetString(15285), AppVersion);
		if (!string.IsNullOrEmpty(PackageName)) XmlHelper.AddElement(ref document, Strings.GetString(15283), PackageName);
		if (!string.IsNullOrEmpty(Signature)) XmlHelper.AddElement(ref document, Strings.GetString(15305), Signature);
		if (!string.IsNullOrEmpty(Language)) XmlHelper.AddElement(ref document, Strings.GetString(15327), Language);
		if (!string.IsNullOrEmpty(Region)) XmlHelper.AddElement(ref document, Strings.GetString(15314), Region);
		if (!string.IsNullOrEmpty(Token)) XmlHelper.AddElement(ref document, Strings.GetString(15355), Token);

		// OuterXml of the document gives the complete markup, which is what the base sends.
		return document.OuterXml;
	}

	public override bool ProcessXml(ref XmlNode node) {
		// The inherited content check runs first, and a rejected node returns false before
		// anything is read.
		if (!ValidateContent(node)) return false;

		// - Create an XML Document object from the incoming node
		XmlDocument document = new XmlDocument();
		// The response is copied into a fresh document with no resolver, so external entities in
		// the payload are not fetched while loading.
		document.XmlResolver = null;
		document.LoadXml(node.OuterXml);

		// - Parse the result envelope
		ResponseNode = document.DocumentElement;

		// - Result Handling
		int resultCode = 0;
        // resultCode starts at 0, so a response the reader leaves it untouched for counts as
        // success. ErrorNumber records the code in either case.
        XmlHelper.ReadInt(ResponseNode, Strings.GetString(15119), ref resultCode);
		ErrorNumber = resultCode;

		// - A non-zero result code means the request failed, so set an error and move on
        if (resultCode != 0)
        {
            // The service's code is kept both as the exception's code and in the message text, for
            // example "...7" for code 7. This lets callers tell server-side refusals apart from
            // the local 9001 validation failure.
            LastError = new ServiceException(9102, resultCode, new Exception(Strings.GetString(15104) + resultCode.ToString()));
            return false;
        }

		// The status code is read only after a zero result, so on failure StatusCode keeps
		// whatever it held before.
		XmlHelper.ReadInt(ResponseNode, Strings.GetString(15140), ref statusCode);

		return true;
	}
	
	/// <summary>
	/// The getter always returns false and the setter ignores its value, so assigning true, as the
	/// constructors or any caller might, still leaves encryption off in the base.
	/// </summary>
	public override bool UseEncryption {
	    get {
	        return false;
	    }
	    set {

	        base.UseEncryption = false;
	    }
	}

	/// <summary>
	/// Same pattern as UseEncryption: responses are never treated as needing decryption, whatever
	/// is assigned.
	/// </summary>
	public override bool RequiresDecryption {
	    get {
	        return false;
	    }
	    set {

	        base.RequiresDecryption = false;
	    }
	}


	private int revision;
	public int Revision {
		get {
			return revision;
		}
		set {
			revision = value;
		}
	}

	private String profileName = String.Empty;
	public string ProfileName {
		get {
			return profileName;
		}
		set {
			profileName = value;
		}
	}

	/// <summary>
	/// A non-empty key switches GetRawXml's validation from Revision and ProfileName to
	/// MajorVersion.
	/// </summary>
	private String profileKey = String.Empty;
	public string ProfileKey {
		get {
			return profileKey;
		}
		set {
			profileKey = value;
		}
	}

	private int majorVersion;
	public int MajorVersion {
		get {
			return majorVersion;
		}
		set {
			majorVersion = value;
		}
	}

    private string locale = String.Empty;
	public string Locale {
		get {
			return locale;
		}
		set {
			locale = value;
		}
	}

	private String timeZone = String.Empty;
	public string TimeZone {
		get {
			return timeZone;
		}
		set {
			timeZone = value;
		}
	}

	private String platform = String.Empty;
	public string Platform {
		get {
			return platform;
		}
		set {
			platform = value;
		}
	}

	private String deviceModel = String.Empty;
	public string DeviceModel {
		get {
			return deviceModel;
		}
		set {
			deviceModel = value;
		}
	}

	private String osVersion = String.Empty;
	public string OsVersion {
		get {
			return osVersion;
		}
		set {
			osVersion = value;
		}
	}

	private String carrier = String.Empty;
	public string Carrier {
		get {
			return carrier;
		}
		set {
			carrier = value;
		}
	}

	private String manufacturer = String.Empty;
	public string Manufacturer {
		get {
			return manufacturer;
		}
		set {
			manufacturer = value;
		}
	}

	private String brand = String.Empty;
	public string Brand {
		get {
			return brand;
		}
		set {
			brand = value;
		}
	}

	private String appName = String.Empty;
	public string AppName {
		get {
			return appName;
		}
		set {
			appName = value;
		}
	}

	private String appVersion = String.Empty;
	public string AppVersion {
		get {
			return appVersion;
		}
		set {
			appVersion = value;
		}
	}

	private String appBuild = String.Empty;
	public string AppBuild {
		get {
			return appBuild;
		}
		set {
			appBuild = value;
		}
	}

	private String installId = String.Empty;
	public string InstallId {
		get {
			return installId;
		}
		set {
			installId = value;
		}
	}

	private String packageName = String.Empty;
	public string PackageName {
		get {
			return packageName;
		}
		set {
			packageName = value;
		}
	}

	private String signature = String.Empty;
	public string Signature {
		get {
			return signature;
		}
		set {
			signature = value;
		}
	}

	private String language = String.Empty;
	public string Language {
		get {
			return language;
		}
		set {
			language = value;
		}
	}

	private String region = String.Empty;
	public string Region {
		get {
			return region;
		}
		set {
			region = value;
		}
	}

	private String token = String.Empty;
	public string Token {
		get {
			return token;
		}
		set {
			token = value;
		}
	}

	/// <summary>
	/// Has no setter; the only place it is filled is ProcessXml after a zero result code.
	/// </summary>
	private int statusCode;
	public int StatusCode {
		get {
			return statusCode;
		}
	}
}
