/*
 * Base for inventory items that are compared by type and digest. Each item holds a name, a value,
 * a value-type tag and an optional digest override; Digest is either that override or a Base64
 * SHA-512 hash of the value. ToXmlDocument writes name, type and digest but not the raw value.
 * TryParseItem reads such XML back into the matching subclass with the stored digest as both Value
 * and Digest, so a parsed item compares equal to the item it came from. BuildDocument wraps a list
 * of items in two nested documents.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Security.Cryptography;

internal abstract class InventoryItem
{
    /// <summary>
    /// Shared by all subclasses. Subclass constructors that call no base constructor run the
    /// parameterless one here, which still increments it.
    /// </summary>
    protected static int nextId = 1;   // Counter

    protected string name = "";  // ID
    protected string itemValue = "";  // Value
    protected string kind = "";  // ValueType
    /// <summary>
    /// Empty means Digest is hashed from itemValue; any other text is returned as the digest
    /// unchanged.
    /// </summary>
    protected string digestOverride = "";  // Digest

    public InventoryItem()
    {
        // The name is a fixed prefix plus the counter, e.g. with nextId 4 the prefix followed by
        // "4", after which nextId becomes 5.
        name = Strings.GetString(33768) + nextId.ToString();
        nextId++;
        kind = Strings.GetString(33545);
    }

    public InventoryItem(string value)
    {
        name = Strings.GetString(33580) + nextId.ToString();
        nextId++;
        kind = Strings.GetString(33569);
        itemValue = value;
    }

    /// <summary>
    /// Named constructors leave digestOverride empty, so Digest is hashed from the value.
    /// </summary>
    public InventoryItem(string text, string value)
    {
        name = text;
        itemValue = value;
        kind = Strings.GetString(33584);
    }

    public InventoryItem(string text, string value, string writableValue, string valueType)
    {
        name = text;
        itemValue = value;
        digestOverride = writableValue;
        kind = valueType;

    }
    

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public abstract string ItemType
    {
        get;
    }

    public string Value
    {
        get
        {
            return itemValue;
        }
        set
        {
            itemValue = value;
        }
    }


    /// <summary>
    /// Computed on every read with no caching; setting it to empty brings the hash back.
    /// </summary>
    public string Digest
    {
        get
        {
            if (string.IsNullOrEmpty(digestOverride))
            {
                using (SHA512CryptoServiceProvider sha512 = new SHA512CryptoServiceProvider())
                {
                    // Encoding.ASCII turns each non-ASCII character into '?', so values differing
                    // only in such characters share a digest, and a null itemValue makes GetBytes
                    // throw. The 64-byte hash becomes an 88-character Base64 string.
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



    public override string ToString()
    {
        // Only the digest is printed, never the raw value.
        return Strings.GetString(33603) + name + Strings.GetString(33651) + this.ItemType + Strings.GetString(32897) + Digest + Strings.GetString(32918);
    }

    public string ToLogString()
    {
        return Strings.GetString(32954) + name + Strings.GetString(32989) + this.ItemType + Strings.GetString(32980) + Digest + Strings.GetString(33006);
    }

    public XmlDocument ToXmlDocument()
    {
        // The attributes hold Name, ItemType and Digest; Value is not written, so the XML cannot
        // restore the original value.
        XmlDocument xd = XmlHelper.CreateDocument(Strings.GetString(33012));

        XmlAttribute textAttribute = xd.CreateAttribute(Strings.GetString(32775));
        textAttribute.Value = Name;
        xd.DocumentElement.Attributes.Append(textAttribute);

        XmlAttribute valueAttribute = xd.CreateAttribute(Strings.GetString(32770));
        valueAttribute.Value = ItemType;
        xd.DocumentElement.Attributes.Append(valueAttribute);

        XmlAttribute writableValueAttribute = xd.CreateAttribute(Strings.GetString(32793));
        writableValueAttribute.Value = Digest;
        xd.DocumentElement.Attributes.Append(writableValueAttribute);

        return xd;

    }

    public override bool Equals(Object obj)
    {
        // Delegates to the operator, so equality ignores Name and Value.
        return this == (InventoryItem)obj;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }



    public static bool operator ==(InventoryItem a, InventoryItem b)
    {
        // If both are null, or both are same instance, return true.
        if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)a == null) && ((object)b != null))
        {
            return false;
        }

        if (((object)a != null) && ((object)b == null))
        {
            return false;
        }

        // Items of different ItemType are never equal; items of the same type compare digests with
        // ordinal string equality, so two items with matching digests are equal whatever their
        // names.
        if (a.ItemType == b.ItemType)
            return a.Digest == b.Digest;
        else
            return false;
    }

    public static bool operator !=(InventoryItem a, InventoryItem b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Accepts either child-element or attribute form for the first element with the item tag; it
    /// returns true after that first element, and false if no such element exists or parsing
    /// throws.
    /// </summary>
    public static bool TryParseItem(string xmlWkt, out InventoryItem reference)
    {
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.XmlResolver = null; // Prevent XML External Entities (XXE) attacks

        string text = "";  // Human identifiable word to associate with value
        string valuetype = "";
        string value = "";

        try
        {
            // Malformed XML throws here and ends in the catch with reference set to null.
            xmlDocument.LoadXml(xmlWkt);
            XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(Strings.GetString(32791));
            
            foreach (XmlNode node in xmlNodeList)
            {
                if (node.SelectSingleNode(Strings.GetString(32806)) != null)
                {
                    if (node.SelectSingleNode(Strings.GetString(32829)) != null)
                        text = node.SelectSingleNode(Strings.GetString(32829)).InnerText;
                    valuetype = node.SelectSingleNode(Strings.GetString(32806)).InnerText;
                    // A missing value child gives a null node, so this line throws and the method
                    // returns false; the attribute form behaves the same at its value attribute.
                    value = node.SelectSingleNode(Strings.GetString(32824)).InnerText;
                }
                else if (node.Attributes[Strings.GetString(32822)] != null)
                {
                    if (node.Attributes[Strings.GetString(32845)] != null)
                        text = node.Attributes[Strings.GetString(32845)].Value;
                    valuetype = node.Attributes[Strings.GetString(32822)].Value;
                    value = node.Attributes[Strings.GetString(32840)].Value;
                }
                
                // An element with neither form leaves valuetype empty and falls through to a
                // GeneratedNameItem. Unknown types become GeneratedNameItem with the parsed text,
                // type tag and value, using the value as its digest as well.
                if (valuetype == Strings.GetString(32838))
                    reference = new MachineNameItem();
                else if (valuetype == Strings.GetString(32879))
                    reference = new DomainNameItem();
                else if (valuetype == Strings.GetString(32890))
                    reference = new LicenseItem();
                else if (valuetype == Strings.GetString(33158))
                    reference = new NetworkAdapterItem();
                else if (valuetype == Strings.GetString(33172))
                    reference = new HostNameItem();
                else if (valuetype == Strings.GetString(33215))
                    reference = new UserItem();
                else
                    reference = new GeneratedNameItem(text, value, value, valuetype);

                if (!(reference is GeneratedNameItem))
                {
                    // Known types keep the generated name from their parameterless constructor
                    // unless text is non-empty.
                    if (!String.IsNullOrEmpty(text))
                        reference.Name = text;
                    reference.Value = value;
                    // Setting Digest to the stored value makes the item compare by the digest read
                    // from XML rather than rehashing it.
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


    public static XmlDocument BuildDocument(List<InventoryItem> references)
    {
        // An empty list gives null instead of a document, so callers must check before merging; a
        // null list throws here.
        if (references.Count < 1)
            return null;

        XmlDocument referencesXml = XmlHelper.CreateDocument(Strings.GetString(33224));

        // Each item's document is merged into the inner container in list order, and the container
        // is then merged under the outer root.
        foreach (InventoryItem reference in references)
            XmlHelper.MergeDocument(ref referencesXml, reference.ToXmlDocument());

        XmlDocument startNodeXml = XmlHelper.CreateDocument(Strings.GetString(33244));

        XmlHelper.MergeDocument(ref startNodeXml, referencesXml);

        return startNodeXml;
    }

}
