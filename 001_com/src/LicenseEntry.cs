using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// Base of all identifier items (twin: 002 InventoryItem; ns SystemIdentifier). Items compare
/// equal by Kind and Digest, never by Name or raw Value. The string ids in this file are 002's.
/// </summary>
internal abstract class LicenseEntry
{
	protected static int nextId = 1;

	protected string name = "";
	protected string itemValue = "";
	protected string kind = "";
	// When non-empty, Digest returns this text instead of hashing itemValue.
	protected string digestOverride = "";

	public LicenseEntry()
	{
		name = ResourceStrings2.Lookup(33768) + nextId.ToString();
		nextId++;
		kind = ResourceStrings2.Lookup(33545);
	}

	public LicenseEntry(string text, string value)
	{
		name = text;
		itemValue = value;
		kind = ResourceStrings2.Lookup(33584);
	}

	// writableValue becomes the digest override, so the item compares by that text.
	public LicenseEntry(string text, string value, string writableValue, string valueType)
	{
		name = text;
		itemValue = value;
		digestOverride = writableValue;
		kind = valueType;
	}

	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	public abstract string Kind
	{
		get;
	}

	public string KeyType
	{
		get { return Kind; }
	}

	protected string TypeName
	{
		get { return kind; }
	}

	public string Value
	{
		get { return itemValue; }
		set { itemValue = value; }
	}

	public string Digest
	{
		get
		{
			// Base64 of a SHA-512 hash over the ASCII bytes of the value.
			if (string.IsNullOrEmpty(digestOverride))
			{
				using (SHA512CryptoServiceProvider sha512 = new SHA512CryptoServiceProvider())
				{
					return Convert.ToBase64String(sha512.ComputeHash(Encoding.ASCII.GetBytes(itemValue)));
				}
			}
			else
				return digestOverride;
		}
		set
		{
			digestOverride = value;
		}
	}

	// Writes Name, Kind and Digest as root attributes. The raw Value is never written.
	public XmlDocument ToXmlDocument()
	{
		XmlDocument xd = XmlHelper.CreateDocument(ResourceStrings2.Lookup(33012));

		XmlAttribute textAttribute = xd.CreateAttribute(ResourceStrings2.Lookup(32775));
		textAttribute.Value = Name;
		xd.DocumentElement.Attributes.Append(textAttribute);

		XmlAttribute valueAttribute = xd.CreateAttribute(ResourceStrings2.Lookup(32770));
		valueAttribute.Value = Kind;
		xd.DocumentElement.Attributes.Append(valueAttribute);

		XmlAttribute writableValueAttribute = xd.CreateAttribute(ResourceStrings2.Lookup(32793));
		writableValueAttribute.Value = Digest;
		xd.DocumentElement.Attributes.Append(writableValueAttribute);

		return xd;
	}

	public override bool Equals(Object obj)
	{
		return this == (LicenseEntry)obj;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static bool operator ==(LicenseEntry a, LicenseEntry b)
	{
		if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
			return true;
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			return false;
		// Same kind and digest are equal whatever the names.
		if (a.Kind == b.Kind)
			return a.Digest == b.Digest;
		else
			return false;
	}

	public static bool operator !=(LicenseEntry a, LicenseEntry b)
	{
		return !(a == b);
	}

	/// <summary>
	/// Reads the first item element of the text (twin: TryParseItem). Returns false when there is
	/// none or when anything throws.
	/// </summary>
	public static bool hve(string xmlWkt, out LicenseEntry reference)
	{
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.XmlResolver = null;

		string text = "";
		string valuetype = "";
		string value = "";

		try
		{
			xmlDocument.LoadXml(xmlWkt);
			XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(ResourceStrings2.Lookup(32791));

			foreach (XmlNode node in xmlNodeList)
			{
				// Two layouts are accepted: child elements or attributes.
				if (node.SelectSingleNode(ResourceStrings2.Lookup(32806)) != null)
				{
					if (node.SelectSingleNode(ResourceStrings2.Lookup(32829)) != null)
						text = node.SelectSingleNode(ResourceStrings2.Lookup(32829)).InnerText;
					valuetype = node.SelectSingleNode(ResourceStrings2.Lookup(32806)).InnerText;
					value = node.SelectSingleNode(ResourceStrings2.Lookup(32824)).InnerText;
				}
				else if (node.Attributes[ResourceStrings2.Lookup(32822)] != null)
				{
					if (node.Attributes[ResourceStrings2.Lookup(32845)] != null)
						text = node.Attributes[ResourceStrings2.Lookup(32845)].Value;
					valuetype = node.Attributes[ResourceStrings2.Lookup(32822)].Value;
					value = node.Attributes[ResourceStrings2.Lookup(32840)].Value;
				}

				// A kind with no class of its own becomes a UniqueNameItem that keeps text, value
				// and kind as given.
				if (valuetype == ResourceStrings2.Lookup(102747))
					reference = new SequentialItem();
				else if (valuetype == NetworkAdapterItem.ItemKind)
					reference = new NetworkAdapterItem();
				else if (valuetype == UserNameItem.ItemKind)
					reference = new UserNameItem();
				else
					reference = new UniqueNameItem(text, value, value, valuetype);

				if (!(reference is UniqueNameItem))
				{
					if (!String.IsNullOrEmpty(text))
						reference.Name = text;
					reference.Value = value;
					// The parsed value is a digest, as ToXmlDocument writes digests.
					reference.Digest = value;
				}

				return true;
			}
		}
		catch (Exception)
		{
			reference = null;
			return false;
		}

		reference = null;
		return false;
	}

	/// <summary>
	/// Returns null for an empty list (twin: BuildDocument). Each item's document is merged under a
	/// references node, which is then wrapped in the outer root.
	/// </summary>
	public static XmlDocument hvf(List<LicenseEntry> references)
	{
		if (references.Count < 1)
			return null;

		XmlDocument referencesXml = XmlHelper.CreateDocument(ResourceStrings2.Lookup(33224));

		foreach (LicenseEntry reference in references)
			XmlHelper.AppendDocument(ref referencesXml, reference.ToXmlDocument());

		XmlDocument startNodeXml = XmlHelper.CreateDocument(ResourceStrings2.Lookup(33244));

		XmlHelper.AppendDocument(ref startNodeXml, referencesXml);

		return startNodeXml;
	}
}

// A hardware address of a network interface (twin: 002 NetworkAdapterItem).
internal class NetworkAdapterItem : LicenseEntry
{
	internal static readonly string ItemKind = ResourceStrings2.Lookup(35908);

	protected static int nextIndex = 1;

	public NetworkAdapterItem()
	{
		name = ResourceStrings2.Lookup(36042) + nextIndex.ToString();
		nextIndex++;
	}

	public NetworkAdapterItem(string text, string value)
		: base(text, value)
	{
	}

	public override string Kind
	{
		get { return ItemKind; }
	}
}

// The serial or key of a disk volume (twin: 002 UserNameItem, as DiskInventory makes it).
internal class UserNameItem : LicenseEntry
{
	internal static readonly string ItemKind = ResourceStrings2.Lookup(36607);

	protected static int NextSequence = 1;

	public UserNameItem()
		: base()
	{
		this.name = ResourceStrings2.Lookup(35202) + NextSequence.ToString();
		NextSequence++;
	}

	public UserNameItem(string strPrefix, string strValue)
		: base(strPrefix, strValue)
	{
	}

	public override string Kind
	{
		get { return ItemKind; }
	}
}
