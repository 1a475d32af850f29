using System;
using System.Xml;

/// <summary>
/// Settings for one connection. Every setter calls EnsureWritable, so it succeeds only while
/// IsLocked is true. A new instance is not locked, so its setters throw until IsLocked is set.
/// </summary>
internal class ConnectionSettings : LockableBase
{
	private int timeout;

	private string content;

	private string host = "";

	private string username = "";

	private string password = "";

	private string domain = "";

	// The default constructor.
	public ConnectionSettings()
	{
	}

	// The overloaded constructor.
	// Param 'Node' - The XmlNode to load settings from.
	internal ConnectionSettings(System.Xml.XmlNode Node)
	{
		// Fields whose element is absent keep their initial values: zero for timeout, empty
		// strings for the text fields, and null for content.
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(140994), ref this.timeout);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(140972), ref this.host, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(140880), ref this.username, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(140807), ref this.password, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(140747), ref this.domain, true);
		// Content is read with the last flag false, unlike the other text fields, and stays null
		// when no value is read.
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(140798), ref this.content, false);

	}

	// Gets or sets the Timeout property.
	public int Timeout
	{
		get
		{
			return timeout;
		}
		set
		{
			// Throws InvalidOperationException unless IsLocked is true.
			EnsureWritable();
			timeout = value;
		}
	}

	// Gets or sets the Host property.
	public string Host
	{
		get
		{
			return host;
		}
		set
		{
			EnsureWritable();
			host = value;
		}
	}

	// Gets or sets the Username property.
	public string Username
	{
		get
		{
			return username;
		}
		set
		{
			EnsureWritable();
			username = value;
		}
	}

	// Gets or sets the Password property.
	public string Password
	{
		get
		{
			return password;
		}
		set
		{
			EnsureWritable();
			password = value;
		}
	}

	// Gets or sets the Domain property.
	public string Domain
	{
		get
		{
			return domain;
		}
		set
		{
			EnsureWritable();
			domain = value;
		}
	}

	// Gets or sets the Content property.
	public string Content
	{
		get
		{
			return content;
		}
		set
		{
			EnsureWritable();
			content = value;
		}
	}

	// Converts the instance to XML.
	internal virtual System.Xml.XmlDocument ToXml()
	{
		// Create an XML document.
		var rc = XmlHelper.CreateDocument(ResourceStrings2.Lookup(140707));

		// Set the values.
		XmlHelper.AppendIntElement(ref rc, ResourceStrings2.Lookup(140728), Timeout);

		// Empty or null text fields are left out of the document entirely, so a read-back leaves
		// those fields at their empty defaults.
		if (!string.IsNullOrEmpty(Host))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(140723), Host);
		}

		if (!string.IsNullOrEmpty(Username))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(140623), Username);
		}

		if (!string.IsNullOrEmpty(Password))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(140634), Password);
		}

		if (!string.IsNullOrEmpty(Domain))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(140630), Domain);
		}
		// Content is written as nested XML when it parses, and as plain element text when it does
		// not.
		if (!string.IsNullOrEmpty(Content))
		{
			bool locIsGood = true;
			XmlDocument tmpDoc = new XmlDocument();
			// With no resolver, LoadXml cannot fetch external entities or DTDs named in the
			// content.
			tmpDoc.XmlResolver = null;
			// Any parse failure is swallowed here; the only effect is that the text fallback below
			// is taken.
			try
			{
				tmpDoc.LoadXml(Content);
			}
			catch
			{
				locIsGood = false;
			}
			if (locIsGood)
			{
				// The parsed content is placed inside its own wrapper document first, then that
				// wrapper is appended, so the content's root ends up one level below rc.
				var param = XmlHelper.CreateDocument(ResourceStrings2.Lookup(140645));
				XmlHelper.AppendDocument(ref param, tmpDoc);
				XmlHelper.AppendDocument(ref rc, param);
			}
			else
			{
				// Non-XML content is stored as element text under the same element name used by
				// the nested form.
				XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(140645), Content);
			}
		}

		// Return the value.
		return rc;
	}
}

/// <summary>
/// Export rule settings, with the same lock rule as the other LockableBase types: setters work only
/// while IsLocked is true.
/// </summary>
internal class ExportRule : LockableBase
{
	private int priority;

	private bool isRecursive;

	private bool isHidden;

	private bool isArchived;

	private string name = "";

	private string pattern = "";

	private string folder = "";

	private string extension = "";

	private string description = "";

	private string category = "";

	private string owner = "";

	private string tag = "";

	private string label = "";

	private string notes = "";

	private string source = "";

	private string target = "";

	/// <summary>
	/// The default is true, so a node with no enabled element yields an enabled rule.
	/// </summary>
	private bool isEnabled = true;

	// The default constructor.
	public ExportRule()
	{
	}

	// The overloaded constructor.
	// Param 'Node' - The XmlNode to load settings from.
	internal ExportRule(XmlNode Node)
	{
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(89513), ref this.priority);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(89367), ref this.name, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(82941), ref this.pattern, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(82688), ref this.folder, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(82190), ref this.extension, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(113171), ref this.description, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(113092), ref this.category, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(111838), ref this.owner, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(109290), ref this.tag, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(110068), ref this.label, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(109896), ref this.notes, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(109838), ref this.source, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(109886), ref this.target, true);
		// The boolean fields keep their defaults when their elements are absent: enabled stays
		// true and the others stay false.
		XmlHelper.ReadBool(Node, ResourceStrings2.Lookup(109720), ref this.isEnabled);
		XmlHelper.ReadBool(Node, ResourceStrings2.Lookup(109664), ref this.isRecursive);
		XmlHelper.ReadBool(Node, ResourceStrings2.Lookup(107505), ref this.isHidden);
		XmlHelper.ReadBool(Node, ResourceStrings2.Lookup(107448), ref this.isArchived);

	}

	// Gets or sets the Priority property.
	public int Priority
	{
		get
		{
			return priority;
		}
		set
		{
			EnsureWritable();
			priority = value;
		}
	}

	// Gets or sets the Name property.
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			EnsureWritable();
			name = value;
		}
	}

	// Gets or sets the Pattern property.
	public string Pattern
	{
		get
		{
			return pattern;
		}
		set
		{
			EnsureWritable();
			pattern = value;
		}
	}

	// Gets or sets the Folder property.
	public string Folder
	{
		get
		{
			return folder;
		}
		set
		{
			EnsureWritable();
			folder = value;
		}
	}

	// Gets or sets the Extension property.
	public string Extension
	{
		get
		{
			return extension;
		}
		set
		{
			EnsureWritable();
			extension = value;
		}
	}

	// Gets or sets the Description property.
	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			EnsureWritable();
			description = value;
		}
	}

	// Gets or sets the Category property.
	public string Category
	{
		get
		{
			return category;
		}
		set
		{
			EnsureWritable();
			category = value;
		}
	}

	// Gets or sets the Owner property.
	public string Owner
	{
		get
		{
			return owner;
		}
		set
		{
			EnsureWritable();
			owner = value;
		}
	}

	// Gets or sets the Tag property.
	public string Tag
	{
		get
		{
			return tag;
		}
		set
		{
			EnsureWritable();
			tag = value;
		}
	}

	// Gets or sets the Label property.
	public string Label
	{
		get
		{
			return label;
		}
		set
		{
			EnsureWritable();
			label = value;
		}
	}

	// Gets or sets the Notes property.
	public string Notes
	{
		get
		{
			return notes;
		}
		set
		{
			EnsureWritable();
			notes = value;
		}
	}

	// Gets or sets the Source property.
	public string Source
	{
		get
		{
			return source;
		}
		set
		{
			EnsureWritable();
			source = value;
		}
	}

	// Gets or sets the Target property.
	public string Target
	{
		get
		{
			return target;
		}
		set
		{
			EnsureWritable();
			target = value;
		}
	}

	// Gets or sets the IsEnabled property.
	public bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
		set
		{
			EnsureWritable();
			isEnabled = value;
		}
	}

	// Gets or sets the IsRecursive property.
	public bool IsRecursive
	{
		get
		{
			return isRecursive;
		}
		set
		{
			EnsureWritable();
			isRecursive = value;
		}
	}

	// Gets or sets the IsHidden property.
	public bool IsHidden
	{
		get
		{
			return isHidden;
		}
		set
		{
			EnsureWritable();
			isHidden = value;
		}
	}

	// Gets or sets the IsArchived property.
	public bool IsArchived
	{
		get
		{
			return isArchived;
		}
		set
		{
			EnsureWritable();
			isArchived = value;
		}
	}

	// Converts the instance to XML.
	internal virtual System.Xml.XmlDocument ToXml()
	{
		// Create an XML document.
		var rc = XmlHelper.CreateDocument(ResourceStrings2.Lookup(107179));

		// Set the values.
		XmlHelper.AppendIntElement(ref rc, ResourceStrings2.Lookup(107090), Priority);

		if (!string.IsNullOrEmpty(Name))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(106624), Name);
		}

		if (!string.IsNullOrEmpty(Pattern))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(106650), Pattern);
		}

		if (!string.IsNullOrEmpty(Folder))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(106647), Folder);
		}

		if (!string.IsNullOrEmpty(Extension))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(106659), Extension);
		}

		if (!string.IsNullOrEmpty(Description))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(106682), Description);
		}

		if (!string.IsNullOrEmpty(Category))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(105245), Category);
		}

		if (!string.IsNullOrEmpty(Owner))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(105269), Owner);
		}

		if (!string.IsNullOrEmpty(Tag))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(105155), Tag);
		}

		if (!string.IsNullOrEmpty(Label))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(105180), Label);
		}

		if (!string.IsNullOrEmpty(Notes))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(105184), Notes);
		}

		if (!string.IsNullOrEmpty(Source))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(105106), Source);
		}

		if (!string.IsNullOrEmpty(Target))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(105128), Target);
		}
		// The four flags are always written, using bool.ToString, which gives "True" or "False".
		XmlHelper.AppendElement( ref rc, ResourceStrings2.Lookup(105132), IsEnabled.ToString());
		XmlHelper.AppendElement( ref rc, ResourceStrings2.Lookup(105147), IsRecursive.ToString());
		XmlHelper.AppendElement( ref rc, ResourceStrings2.Lookup(105032), IsHidden.ToString());
		XmlHelper.AppendElement( ref rc, ResourceStrings2.Lookup(105080), IsArchived.ToString());

		// Return the value.
		return rc;
	}
}
/// <summary>
/// Base for settings objects. Setters in derived classes call EnsureWritable before changing a
/// field.
/// </summary>
internal abstract class LockableBase
{
	// Indicates whether the object is locked.
	private bool isLocked;

	// Gets or sets a value indicating whether the object is locked.
	internal bool IsLocked
	{
		get
		{
			return isLocked;
		}

		// There is no check here; any caller inside the assembly can switch the state either way.
		set
		{
			isLocked = value;
		}
	}

	// Throws an exception when IsLocked is not set.
	internal virtual void EnsureWritable()
	{
		// The setter proceeds only when IsLocked is true. In every other state it throws with the
		// looked-up message.
		if (!IsLocked)
		{
			throw (new System.InvalidOperationException(ResourceStrings2.Lookup(104851)));
		}
	}
	protected LockableBase()
	{
	}
}

/// <summary>
/// Column settings, with the same lock rule as the other LockableBase types.
/// </summary>
internal class ColumnDefinition : LockableBase
{
	private int ordinal;

	private string key = "";

	private string title = "";

	private string format = "";

	private string width = "";

	private string alignment = "";

	private string style = "";

	private string prefix = "";

	private string suffix = "";

	private string defaultValue = "";

	// The default constructor.
	public ColumnDefinition()
	{
	}

	// The overloaded constructor.
	// Param 'Node' - The XmlNode to load settings from.
	internal ColumnDefinition(System.Xml.XmlNode Node)
	{
		XmlHelper.ReadInt( Node, ResourceStrings2.Lookup(104723), ref ordinal);
		// The key is read as text, like the other string fields.
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(104626), ref key, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(104548), ref title, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(104502), ref format, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(106377), ref width, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(106426), ref alignment, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(102185), ref style, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(102111), ref prefix, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(101621), ref suffix, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(101563), ref defaultValue, true);
	}

	// Gets or sets the Ordinal property.
	public int Ordinal
	{
		get
		{
			return ordinal;
		}
		set
		{
			EnsureWritable();
			ordinal = value;
		}
	}

	// Gets or sets the Key property.
	public string Key
	{
		get
		{
			return key;
		}
		set
		{
			EnsureWritable();
			key = value;
		}
	}

	// Gets or sets the Title property.
	public string Title
	{
		get
		{
			return title;
		}
		set
		{
			EnsureWritable();
			title = value;
		}
	}

	// Gets or sets the Format property.
	public string Format
	{
		get
		{
			return format;
		}
		set
		{
			EnsureWritable();
			format = value;
		}
	}

	// Gets or sets the Width property.
	public string Width
	{
		get
		{
			return width;
		}
		set
		{
			EnsureWritable();
			width = value;
		}
	}

	// Gets or sets the Alignment property.
	public string Alignment
	{
		get
		{
			return alignment;
		}
		set
		{
			EnsureWritable();
			alignment = value;
		}
	}

	// Gets or sets the Style property.
	public string Style
	{
		get
		{
			return style;
		}
		set
		{
			EnsureWritable();
			style = value;
		}
	}

	// Gets or sets the Prefix property.
	public string Prefix
	{
		get
		{
			return prefix;
		}
		set
		{
			EnsureWritable();
			prefix = value;
		}
	}

	// Gets or sets the Suffix property.
	public string Suffix
	{
		get
		{
			return suffix;
		}
		set
		{
			EnsureWritable();
			suffix = value;
		}
	}

	// Gets or sets the DefaultValue property.
	public string DefaultValue
	{
		get
		{
			return defaultValue;
		}
		set
		{
			EnsureWritable();
			defaultValue = value;
		}
	}

	// Converts the instance to XML.
	internal virtual System.Xml.XmlDocument ToXml()
	{
		// Create an XML document.
		var rc = XmlHelper.CreateDocument(ResourceStrings2.Lookup(99943));

		// Set the values.
		XmlHelper.AppendIntElement(ref rc, ResourceStrings2.Lookup(99847), Ordinal);

		if (!string.IsNullOrEmpty(Key))
		{
			// The key is written back with AppendElement as element text, matching how it is
			// read.
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(99861), Key);
		}

		if (!string.IsNullOrEmpty(Title))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(130032), Title);
		}

		if (!string.IsNullOrEmpty(Format))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(129925), Format);
		}

		if (!string.IsNullOrEmpty(Width))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(129868), Width);
		}

		if (!string.IsNullOrEmpty(Alignment))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(129858), Alignment);
		}

		if (!string.IsNullOrEmpty(Style))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(129886), Style);
		}

		if (!string.IsNullOrEmpty(Prefix))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(129902), Prefix);
		}

		if (!string.IsNullOrEmpty(Suffix))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(129913), Suffix);
		}

		if (!string.IsNullOrEmpty(DefaultValue))
		{
			XmlHelper.AppendElement(ref rc, ResourceStrings2.Lookup(129841), DefaultValue);
		}

		// Return the value.
		return rc;
	}
}
