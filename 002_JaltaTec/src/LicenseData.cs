/*
 * Holds the license fields read from one XML packet. Both constructors end in LoadDocument, which
 * keeps a verbatim copy of the incoming packet and passes the packet through a DocumentLoader. The
 * two flags can switch off the loader's validation and feature modes. LoadDocument then reads each
 * field by ref from the loader's document and parses the feature elements. A failed load, a
 * nonzero error count in the packet or a failed save is stored in LastError rather than thrown, so
 * callers check LastError.ErrorCode after construction and after SaveDocument.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal class LicenseData {
    private int maxUsers;
    private int usedUsers;
    private bool isBound;
    private int graceDays;
    private int tier;
    private int seats;
    private int level;
    private int revision;
    private int buildNumber;
    private int minimum;
    private decimal balance;
    private decimal creditLimit;
    /// <summary>
    /// Verbatim copy of the packet as received; SaveDocument writes this, not the loader's output
    /// document.
    /// </summary>
    private XmlDocument document = new XmlDocument();
    private string savePath = "";
    private string product = "";
    private string owner = "";
    private DateTime validFrom = DateTime.MinValue;
    private DateTime lastChecked = DateTime.MinValue;
    private DateTime expiresOn = DateTime.MinValue;
    private List<InventoryItem> features = new List<InventoryItem>();
    /// <summary>
    /// Starts with code 0, which LicenseManager2 treats as no error; it is replaced only when
    /// something fails.
    /// </summary>
    private ServiceException lastError = new ServiceException(0);

    public LicenseData(KeyProtector Context, XmlDocument Packet, bool UseEncryption, bool RequiresDecryption) => LoadDocument(Context, Packet, UseEncryption, RequiresDecryption);

    public LicenseData(KeyProtector Context, string DocumentFileName, bool UseEncryption, bool RequiresDecryption) {
        XmlDocument Packet = new XmlDocument();
        // Clearing the resolver stops the reader from fetching external DTDs or entities; a
        // missing or malformed file throws from Load instead of landing in LastError.
        Packet.XmlResolver = null;
        Packet.Load(DocumentFileName);
        LoadDocument(Context, Packet, UseEncryption, RequiresDecryption);
    }
    #region Properties

    public string Product => product;

    public string Owner => owner;

    public DateTime ValidFrom => validFrom;

    public DateTime LastChecked => lastChecked;

    public DateTime ExpiresOn => expiresOn;

    public int MaxUsers => maxUsers;

    public int UsedUsers => usedUsers;

    public bool IsBound => isBound;

    public int GraceDays => graceDays;

    public int Tier => tier;

    public int Seats => seats;

    public int Level => level;

    public int Revision => revision;

    public int BuildNumber => buildNumber;

    public int Minimum => minimum;

    public decimal Balance => balance;

    public decimal CreditLimit => creditLimit;

    public ServiceException LastError => lastError;
    public string SavePath => savePath;

    public XmlDocument Document => document;

    public List<InventoryItem> Features => features;
    #endregion

    /// <summary>
    /// Loads the license data from the given document and checks it.
    /// </summary>
    private void LoadDocument(KeyProtector Context, XmlDocument Packet, bool UseEncryption, bool RequiresDecryption) {
        //Keep a copy of the raw document
        document.XmlResolver = null;
        // The copy is taken before the loader runs, so it holds the packet exactly as passed in,
        // whatever the loader later produces as Loader.Document.
        document.LoadXml(Packet.OuterXml);
        //Validate the document
        DocumentLoader Loader = new DocumentLoader(Context, Packet);
        // UseEncryption false sets the validation mode to None and RequiresDecryption false sets
        // the feature mode to None; otherwise both modes are left as the loader sets them.
        if (!UseEncryption) Loader.ValidationMode = ValidationMode.None;
        if (!RequiresDecryption) Loader.FeatureMode = FeatureMode.None;
        // On a failed load the method returns early. Every field keeps its initial value (zero,
        // false, empty string or DateTime.MinValue), Features stays empty and LastError carries
        // the loader's error.
        if (!Loader.Load()) {
            lastError = Loader.LastError;
            return;
        }
        //
        Packet = Loader.Document;
        #region "Load license data"
        // The error count is read first but acted on only after every field and feature has been
        // loaded, so a packet with errors still fills the object.
        int NumErrors = 0;
        string tmpString = "";
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(33642), ref NumErrors);
        XmlHelper.ReadString(Packet.DocumentElement, Strings.GetString(33092), ref tmpString);
        XmlHelper.ReadString(Packet.DocumentElement, Strings.GetString(33110), ref product);
        XmlHelper.ReadString(Packet.DocumentElement, Strings.GetString(34456), ref owner);
        XmlHelper.ReadDateTime(Packet.DocumentElement, Strings.GetString(34480), ref validFrom);
        XmlHelper.ReadDateTime(Packet.DocumentElement, Strings.GetString(34558), ref lastChecked);
        XmlHelper.ReadDateTime(Packet.DocumentElement, Strings.GetString(34357), ref expiresOn);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(34411), ref maxUsers);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(34690), ref usedUsers);
        XmlHelper.ReadBool(Packet.DocumentElement, Strings.GetString(34740), ref isBound);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(34770), ref graceDays);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(34565), ref tier);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(34623), ref seats);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(34669), ref level);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(33931), ref revision);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(33958), ref buildNumber);
        XmlHelper.ReadInt(Packet.DocumentElement, Strings.GetString(34013), ref minimum);
        XmlHelper.ReadDecimal(Packet.DocumentElement, Strings.GetString(34037), ref balance);
        XmlHelper.ReadDecimal(Packet.DocumentElement, Strings.GetString(33846), ref creditLimit);
        XmlHelper.ReadString(Packet.DocumentElement, Strings.GetString(33891), ref savePath);

        //Load features
        features.Clear();
        // Each matching element is parsed from its outer XML; elements that TryParseItem rejects
        // are dropped without any error being recorded.
        foreach (object node in Packet.GetElementsByTagName(Strings.GetString(34216))) {
            if (InventoryItem.TryParseItem(((System.Xml.XmlNode)node).OuterXml, out var item)) features.Add(item);
        }
        // A nonzero count, say 3, yields error 9102 with sub-code 3 and a message built from the
        // count and its sub-code description, even though all the data was loaded.
        if (NumErrors != 0) lastError = new ServiceException(9102, NumErrors, new Exception(Strings.GetString(34227) + NumErrors.ToString() + Strings.GetString(34252) + ServiceException.DescribeSubCode(NumErrors)));
        #endregion
    }

    /// <summary>
    /// Saves the raw document to a file. An existing file is overwritten.
    /// </summary>
    public bool SaveDocument(string FileName) {
        // Save throws on an empty or unwritable path; that exception is caught and wrapped in
        // error 9206, and the method returns false.
        try {
            document.Save(FileName);
        } catch (Exception ex) {
            lastError = new ServiceException(9206, ex);
            return false;
        }
        return true;
    }
}
