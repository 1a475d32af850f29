/*
 * Defines editable records that load from XML nodes and write themselves back to XmlDocument
 * trees. It also holds a numeric service-error type that looks up its messages, and inventory
 * items and sources that report the machine, domain and user names. Each record derives from
 * EditableBase: its XML constructor fills private fields directly, while each public setter first
 * calls EnsureEditable, which throws until IsEditable is true. ToXml builds its document through
 * XmlHelper and skips empty strings; text that parses as XML is merged in as markup, and other
 * text becomes plain element content. All element names and message texts come from
 * Strings.GetString by numeric id.
 */
using System;
using System.Collections.Generic;
using System.Text;

#pragma warning disable 1591
// Disable warnings for missing doc comments

internal class GroupSettings : EditableBase
{
    /// <summary>
    /// Holds one group's ordering number and nine descriptive text fields. The text fields start as
    /// empty strings rather than null, so ToXml's IsNullOrEmpty checks skip them until a value is
    /// set or read.
    /// </summary>
    private int order = 0;
    private string code = string.Empty;
    private string title = string.Empty;
    private string summary = string.Empty;
    private string owner = string.Empty;
    private string category = string.Empty;
    private string keywords = string.Empty;
    private string source = string.Empty;
    private string target = string.Empty;
    private string remark = string.Empty;

    /// <summary>
    /// Leaves every default in place; because IsEditable starts false, the caller must set
    /// IsEditable to true before any property setter will accept a value.
    /// </summary>
    public GroupSettings()
    {
    }

    /// <summary>
    /// Writes straight into the backing fields, bypassing EnsureEditable, so an instance that stays
    /// read-only can still be loaded; Order is read as an integer and the other nine fields as
    /// text.
    /// </summary>
    internal GroupSettings(System.Xml.XmlNode xndDoc)
    {
        XmlHelper.ReadInt(xndDoc, Strings.GetString(57741), ref order);
        XmlHelper.ReadString(xndDoc, Strings.GetString(57782), ref code);
        XmlHelper.ReadText(xndDoc, Strings.GetString(57824), ref title, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(57643), ref summary, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(57684), ref owner, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(59009), ref category, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(59084), ref keywords, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(59130), ref source, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(58912), ref target, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(58990), ref remark, true);
    }

    /// <summary>
    /// Each setter calls EnsureEditable before assigning, so a write on an instance whose
    /// IsEditable is false throws InvalidOperationException and leaves the field unchanged; getters
    /// have no such check.
    /// </summary>
    public int Order
    {
        get { return order; }
        set { EnsureEditable(); order = value; }
    }

    public string Code
    {
        get { return code; }
        set { EnsureEditable(); code = value; }
    }

    public string Title
    {
        get { return title; }
        set { EnsureEditable(); title = value; }
    }

    public string Summary
    {
        get { return summary; }
        set { EnsureEditable(); summary = value; }
    }

    public string Owner
    {
        get { return owner; }
        set { EnsureEditable(); owner = value; }
    }

    public string Category
    {
        get { return category; }
        set { EnsureEditable(); category = value; }
    }

    public string Keywords
    {
        get { return keywords; }
        set { EnsureEditable(); keywords = value; }
    }

    public string Source
    {
        get { return source; }
        set { EnsureEditable(); source = value; }
    }

    public string Target
    {
        get { return target; }
        set { EnsureEditable(); target = value; }
    }

    public string Remark
    {
        get { return remark; }
        set { EnsureEditable(); remark = value; }
    }



    /// <summary>
    /// Builds a document whose root name comes from the string table, adds Order, then adds each
    /// text property only when it is neither null nor empty. Example: with Order 3, Code set and
    /// every other text empty, the result holds two child elements.
    /// </summary>
    internal virtual System.Xml.XmlDocument ToXml()
    {
        System.Xml.XmlDocument xndDoc = XmlHelper.CreateDocument(Strings.GetString(59285));
        // Order is passed to AddIntElement with no condition, so zero is written as well.
        XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(59305), Order);
        if (!string.IsNullOrEmpty(Code))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59327), Code);
        if (!string.IsNullOrEmpty(Title))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59322), Title);
        if (!string.IsNullOrEmpty(Summary))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59340), Summary);
        if (!string.IsNullOrEmpty(Owner))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59338), Owner);
        if (!string.IsNullOrEmpty(Category))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59328), Category);
        if (!string.IsNullOrEmpty(Keywords))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59352), Keywords);
        if (!string.IsNullOrEmpty(Source))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59347), Source);
        if (!string.IsNullOrEmpty(Target))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59370), Target);
        if (!string.IsNullOrEmpty(Remark))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(59362), Remark);

        return xndDoc;
    }
}

/// <summary>
/// Holds a numbered report section with four text fields and a free-form Fragment that may contain
/// XML markup. Unlike the other text fields, fragment has no initializer and is null until it is
/// set or read from XML.
/// </summary>
internal class ReportSection : EditableBase
{
    private int number = 0;
    private string fragment;
    private string title = string.Empty;
    private string subtitle = string.Empty;
    private string note = string.Empty;
    private string footer = string.Empty;

    public ReportSection()
    {
    }

    /// <summary>
    /// Loads the number and text fields straight into the backing fields without the editability
    /// check; fragment is read last, and with the final flag false where the other text reads pass
    /// true.
    /// </summary>
    internal ReportSection(System.Xml.XmlNode xndDoc)
    {
        XmlHelper.ReadInt(xndDoc, Strings.GetString(61061), ref number);
        XmlHelper.ReadText(xndDoc, Strings.GetString(61108), ref title, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(61152), ref subtitle, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60975), ref note, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(61019), ref footer, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(61318), ref fragment, false);
    }

    /// <summary>
    /// All setters share the EnsureEditable guard, so an instance built with the public constructor
    /// must be switched to editable before Number or any text can change.
    /// </summary>
    public int Number
    {
        get { return number; }
        set { EnsureEditable(); number = value; }
    }

    public string Title
    {
        get { return title; }
        set { EnsureEditable(); title = value; }
    }

    public string Subtitle
    {
        get { return subtitle; }
        set { EnsureEditable(); subtitle = value; }
    }

    public string Note
    {
        get { return note; }
        set { EnsureEditable(); note = value; }
    }

    public string Footer
    {
        get { return footer; }
        set { EnsureEditable(); footer = value; }
    }

    public string Fragment
    {
        get { return fragment; }
        set { EnsureEditable(); fragment = value; }
    }



    /// <summary>
    /// Writes Number unconditionally and each non-empty text field as its own element; Fragment is
    /// handled last because it may go in as markup rather than as text.
    /// </summary>
    internal virtual System.Xml.XmlDocument ToXml()
    {
        System.Xml.XmlDocument xndDoc = XmlHelper.CreateDocument(Strings.GetString(61363));
        XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(61384), Number);
        if (!string.IsNullOrEmpty(Title))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(61398), Title);
        if (!string.IsNullOrEmpty(Subtitle))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(61418), Subtitle);
        if (!string.IsNullOrEmpty(Note))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(61196), Note);
        if (!string.IsNullOrEmpty(Footer))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(61184), Footer);
        if (!string.IsNullOrEmpty(Fragment))
        {
            // bln records whether Fragment parsed as a well-formed XML document, and it decides
            // which of the two write paths follows.
            bool bln = true;
            System.Xml.XmlDocument xndFragment = new System.Xml.XmlDocument();
            // With XmlResolver cleared, LoadXml does not resolve external DTDs or entities that
            // the fragment text refers to.
            xndFragment.XmlResolver = null;
            // Any parse failure, such as plain text like "see page 4" or markup with two root
            // elements, is caught here and routes the fragment to the plain-text path instead of
            // propagating.
            try
            {
                xndFragment.LoadXml(Fragment);
            }
            catch
            {
                bln = false;
            }
            if (bln)
            {
                // The parsed fragment is merged into a wrapper document first, and that wrapper is
                // then merged into the section document; the wrapper uses the same element name as
                // the plain-text fallback, so both paths share one name.
                System.Xml.XmlDocument xndOuter = XmlHelper.CreateDocument(Strings.GetString(61207));
                XmlHelper.MergeDocument(ref xndOuter, xndFragment);
                XmlHelper.MergeDocument(ref xndDoc, xndOuter);
            }
            else
                XmlHelper.AddElement(ref xndDoc, Strings.GetString(61207), Fragment);
        }

        return xndDoc;
    }
}

/// <summary>
/// Describes one form field with an integer Index, twelve text settings and four boolean flags.
/// Enabled defaults to true, while Required, Hidden and Locked default to false.
/// </summary>
internal class FormField : EditableBase
{
    private int index = 0;
    private bool required = false;
    private bool hidden = false;
    private bool locked = false;

    private string label = string.Empty;
    private string caption = string.Empty;
    private string hint = string.Empty;
    private string prefix = string.Empty;
    private string suffix = string.Empty;
    private string format = string.Empty;
    private string unit = string.Empty;
    private string defaultValue = string.Empty;
    private string pattern = string.Empty;
    private string placeholder = string.Empty;
    private string category = string.Empty;
    private string tag = string.Empty;
    private bool enabled = true;


    public FormField()
    {
    }

    /// <summary>
    /// Reads Index, the twelve text settings and then the four booleans directly into the fields,
    /// so the editability guard is not applied during loading.
    /// </summary>
    internal FormField(System.Xml.XmlNode xndDoc)
    {
        XmlHelper.ReadInt(xndDoc, Strings.GetString(61224), ref index);
        XmlHelper.ReadText(xndDoc, Strings.GetString(61290), ref label, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60566), ref caption, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60611), ref hint, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60425), ref prefix, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60474), ref suffix, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60519), ref format, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60820), ref unit, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60892), ref defaultValue, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60683), ref pattern, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60725), ref placeholder, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(60773), ref category, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(58005), ref tag, true);
        XmlHelper.ReadBool(xndDoc, Strings.GetString(58059), ref enabled);
        XmlHelper.ReadBool(xndDoc, Strings.GetString(58096), ref required); 
        XmlHelper.ReadBool(xndDoc, Strings.GetString(57915), ref hidden); 
        XmlHelper.ReadBool(xndDoc, Strings.GetString(57954), ref locked);
    }

    /// <summary>
    /// Like the other records, each setter here goes through EnsureEditable first.
    /// </summary>
    public int Index
    {
        get { return index; }
        set { EnsureEditable(); index = value; }
    }

    public string Label
    {
        get { return label; }
        set { EnsureEditable(); label = value; }
    }

    public string Caption
    {
        get { return caption; }
        set { EnsureEditable(); caption = value; }
    }

    public string Hint
    {
        get { return hint; }
        set { EnsureEditable(); hint = value; }
    }
    public string Prefix
    {
        get { return prefix; }
        set { EnsureEditable(); prefix = value; }
    }
    public string Suffix
    {
        get { return suffix; }
        set { EnsureEditable(); suffix = value; }
    }
    public string Format
    {
        get { return format; }
        set { EnsureEditable(); format = value; }
    }
    public string Unit
    {
        get { return unit; }
        set { EnsureEditable(); unit = value; }
    }
    public string DefaultValue
    {
        get { return defaultValue; }
        set { EnsureEditable(); defaultValue = value; }
    }
    public string Pattern
    {
        get { return pattern; }
        set { EnsureEditable(); pattern = value; }
    }
    public string Placeholder
    {
        get { return placeholder; }
        set { EnsureEditable(); placeholder = value; }
    }
    public string Category
    {
        get { return category; }
        set { EnsureEditable(); category = value; }
    }
    public string Tag
    {
        get { return tag; }
        set { EnsureEditable(); tag = value; }
    }
    public bool Enabled
    {
        get { return enabled; }
        set { EnsureEditable(); enabled = value; }
    }

    public bool Required
    {
        get { return required; }
        set { EnsureEditable(); required = value; }
    }
    public bool Hidden
    {
        get { return hidden; }
        set { EnsureEditable(); hidden = value; }
    }
    public bool Locked
    {
        get { return locked; }
        set { EnsureEditable(); locked = value; }
    }


    /// <summary>
    /// Writes Index unconditionally, then each non-empty text setting, then all four booleans. The
    /// booleans are stored as bool.ToString() text, so they appear as True or False.
    /// </summary>
    internal virtual System.Xml.XmlDocument ToXml()
    {
        System.Xml.XmlDocument xndDoc = XmlHelper.CreateDocument(Strings.GetString(58279));
        XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(58302), Index);
        if (!string.IsNullOrEmpty(Label))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58291), Label);
        if (!string.IsNullOrEmpty(Caption))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58311), Caption);
        if (!string.IsNullOrEmpty(Hint))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58334), Hint);
        if (!string.IsNullOrEmpty(Prefix))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58322), Prefix);
        if (!string.IsNullOrEmpty(Suffix))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58341), Suffix);
        if (!string.IsNullOrEmpty(Format))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58364), Format);
        if (!string.IsNullOrEmpty(Unit))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58363), Unit);
        if (!string.IsNullOrEmpty(DefaultValue))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58121), DefaultValue);
        if (!string.IsNullOrEmpty(Pattern))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58152), Pattern);
        if (!string.IsNullOrEmpty(Placeholder))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(58144), Placeholder);
        if (!string.IsNullOrEmpty(Category))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(57587), Category);
        if (!string.IsNullOrEmpty(Tag))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(57353), Tag);

        // Booleans have no empty state to skip, so all four flags are emitted on every call, and
        // Enabled is written even at its default of true.
        XmlHelper.AddElement(ref xndDoc, Strings.GetString(57349), Enabled.ToString());
        XmlHelper.AddElement(ref xndDoc, Strings.GetString(57368), Required.ToString());
        XmlHelper.AddElement(ref xndDoc, Strings.GetString(57385), Hidden.ToString());
        XmlHelper.AddElement(ref xndDoc, Strings.GetString(57406), Locked.ToString());

        return xndDoc;
    }
}

/// <summary>
/// Base for the editable records: it carries one editability flag, false at construction, and the
/// guard that each subclass setter calls before changing a field.
/// </summary>
internal abstract class EditableBase
{
    /// <summary>
    /// Starts false, so every instance is read-only until some caller sets IsEditable.
    /// </summary>
    private bool isEditable = false;

    /// <summary>
    /// Internal and unguarded, so any code in the assembly can switch an instance between editable
    /// and read-only at any time.
    /// </summary>
    internal bool IsEditable
    {
        get { return isEditable; }
        set { isEditable = value; }
    }

    /// <summary>
    /// Throws InvalidOperationException with a message from the string table when the flag is
    /// false, and returns normally otherwise. It is virtual, so a subclass may replace the rule;
    /// the records here inherit it unchanged.
    /// </summary>
    internal virtual void EnsureEditable()
    {
        if (!IsEditable)
            throw new System.InvalidOperationException(Strings.GetString(57423)); 
    }

    /// <summary>
    /// Protected, so only subclasses can construct it; isEditable stays false.
    /// </summary>
    protected EditableBase()
    {
    }
}

/// <summary>
/// Pairs an integer severity with a detail text, starting at 0 and an empty string.
/// </summary>
internal class SeverityEntry : EditableBase
{
    private int severity = 0;
    private string detail = string.Empty;

    public SeverityEntry()
    { }
    /// <summary>
    /// Loads severity and detail directly, skipping the editability guard.
    /// </summary>
    internal SeverityEntry(System.Xml.XmlNode xndDoc)
    {
        XmlHelper.ReadInt(xndDoc, Strings.GetString(38276), ref severity);
        XmlHelper.ReadText(xndDoc, Strings.GetString(38347), ref detail, true);
    }

    /// <summary>
    /// The setter goes through EnsureEditable like the other records, while reading is always
    /// allowed.
    /// </summary>
    public int Severity
    {
        get
        {
            return severity;
        }
        set
        {
            EnsureEditable();
            severity = value;
        }
    }
    public string Detail
    {
        get
        {
            return detail;
        }
        set
        {
            EnsureEditable();
            detail = value;
        }
    }

    /// <summary>
    /// A positive Severity is written as a number under the element name that the XML constructor
    /// reads it from. The Detail text is written only when it is non-empty.
    /// </summary>
    internal virtual System.Xml.XmlDocument ToXml()
    {
        System.Xml.XmlDocument xndDoc = XmlHelper.CreateDocument(Strings.GetString(38152));

        // Example: a Severity of 0 or -2 produces no severity element at all, while 5 produces
        // one, because the > 0 test treats zero and negatives alike.
        if (Severity > 0)
            XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(38276), Severity);

        if (!string.IsNullOrEmpty(Detail))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(38175), Detail);

        return xndDoc;
    }
}

/// <summary>
/// Carries a numeric error code, an optional numeric sub-code and an optional inner exception, and
/// turns the codes into text through two lookup tables. It declares no base class.
/// </summary>
internal class ServiceException
{
    /// <summary>
    /// Codes fall in blocks 9001–9026, 9100–9107, 9200–9226, 9300–9303 and 9400–9405, plus zero for
    /// NoError. Message has one case for each non-zero constant, and any other value takes its
    /// default text.
    /// </summary>
    public const int NoError = 0;
    public const int ErrorCode9001 = 9001;
    public const int ErrorCode9002 = 9002;
    public const int ErrorCode9003 = 9003;
    public const int ErrorCode9004 = 9004;
    public const int ErrorCode9005 = 9005;
    public const int ErrorCode9006 = 9006;
    public const int ErrorCode9007 = 9007;
    public const int ErrorCode9008 = 9008;
    public const int ErrorCode9009 = 9009;
    public const int ErrorCode9010 = 9010;
    public const int ErrorCode9011 = 9011;
    public const int ErrorCode9012 = 9012;
    public const int ErrorCode9013 = 9013;
    public const int ErrorCode9014 = 9014;
    public const int ErrorCode9015 = 9015;
    public const int ErrorCode9016 = 9016;
    public const int ErrorCode9017 = 9017;
    public const int ErrorCode9018 = 9018;
    public const int ErrorCode9019 = 9019;
    public const int ErrorCode9020 = 9020;
    public const int ErrorCode9021 = 9021;
    public const int ErrorCode9022 = 9022;
    public const int ErrorCode9023 = 9023;
    public const int ErrorCode9024 = 9024;
    public const int ErrorCode9025 = 9025;
    public const int ErrorCode9026 = 9026;
    public const int ErrorCode9100 = 9100;
    public const int ErrorCode9101 = 9101;
    public const int ErrorCode9102 = 9102;
    public const int ErrorCode9103 = 9103;
    public const int ErrorCode9104 = 9104;
    public const int ErrorCode9105 = 9105;
    public const int ErrorCode9106 = 9106;
    public const int ErrorCode9107 = 9107;
    public const int ErrorCode9200 = 9200;
    public const int ErrorCode9201 = 9201;
    public const int ErrorCode9202 = 9202;
    public const int ErrorCode9203 = 9203;
    public const int ErrorCode9204 = 9204;
    public const int ErrorCode9205 = 9205;
    public const int ErrorCode9206 = 9206;
    public const int ErrorCode9207 = 9207;
    public const int ErrorCode9208 = 9208;
    public const int ErrorCode9209 = 9209;
    public const int ErrorCode9210 = 9210;
    public const int ErrorCode9211 = 9211;
    public const int ErrorCode9212 = 9212;
    public const int ErrorCode9213 = 9213;
    public const int ErrorCode9214 = 9214;
    public const int ErrorCode9215 = 9215;
    public const int ErrorCode9216 = 9216;
    public const int ErrorCode9217 = 9217;
    public const int ErrorCode9218 = 9218;
    public const int ErrorCode9219 = 9219;
    public const int ErrorCode9220 = 9220;
    public const int ErrorCode9221 = 9221;
    public const int ErrorCode9222 = 9222;
    public const int ErrorCode9223 = 9223;
    public const int ErrorCode9224 = 9224;
    public const int ErrorCode9225 = 9225;
    public const int ErrorCode9226 = 9226;
    public const int ErrorCode9300 = 9300;
    public const int ErrorCode9301 = 9301;
    public const int ErrorCode9302 = 9302;
    public const int ErrorCode9303 = 9303;
    public const int ErrorCode9400 = 9400;
    public const int ErrorCode9401 = 9401;
    public const int ErrorCode9402 = 9402;
    public const int ErrorCode9403 = 9403;
    public const int ErrorCode9404 = 9404;
    public const int ErrorCode9405 = 9405;
    /// <summary>
    /// errorCode selects the Message text, subCode is read only through DescribeError, and
    /// innerError contributes its own message to Message.
    /// </summary>
    private int errorCode;
    private int subCode;
    private System.Exception innerError;
    /// <summary>
    /// All five public constructors end in the three-argument Initialize; an overload without a
    /// sub-code stores 0, and one without an exception stores null.
    /// </summary>
    public ServiceException() => Initialize(0, null);
    public ServiceException(int i) => Initialize(i, null);
    /// <summary>
    /// Example: new ServiceException(9100, 5003) stores code 9100, sub-code 5003 and no inner
    /// exception.
    /// </summary>
    public ServiceException(int i, int j) => Initialize(i, j, null);
    public ServiceException(int i, System.Exception j) => Initialize(i, j);
    public ServiceException(int i, int j, System.Exception k) => Initialize(i, j, k);
    /// <summary>
    /// Forwards with a sub-code of 0.
    /// </summary>
    private void Initialize(int i, System.Exception j) => Initialize(i, 0, j);
    private void Initialize(int i, int j, System.Exception k)
    {
        errorCode = i;
        subCode = j;
        innerError = k;
    }

    public int ErrorCode
    {
        get { return errorCode; }
    }

    public int SubCode
    {
        get { return subCode; }
    }

    /// <summary>
    /// Picks the text for errorCode from the string table. Only when the code is non-zero and an
    /// inner exception is present, it appends a separator string and the inner exception's Message.
    /// Example: code 9001 with an inner message "timeout" yields the 9001 text, the separator and
    /// "timeout".
    /// </summary>
    public string Message
    {
        get
        {
            string str = "";
            switch (errorCode)
            {
                case 9001:
                    str = Strings.GetString(59386);
                    break;
                case 9002:
                    str = Strings.GetString(59139);
                    break;
                case 9003:
                    str = Strings.GetString(59174);
                    break;
                case 9004:
                    str = Strings.GetString(59200);
                    break;
                case 9005:
                    str = Strings.GetString(59245);
                    break;
                case 9006:
                    str = Strings.GetString(59256);
                    break;
                case 9007:
                    str = Strings.GetString(58501);
                    break;
                case 9008:
                    str = Strings.GetString(58517);
                    break;
                case 9009:
                    str = Strings.GetString(58573);
                    break;
                case 9010:
                    str = Strings.GetString(58617);
                    break;
                case 9011:
                    str = Strings.GetString(58405);
                    break;
                case 9012:
                    str = Strings.GetString(58449);
                    break;
                case 9013:
                    str = Strings.GetString(58483);
                    break;
                case 9014:
                    str = Strings.GetString(58798);
                    break;
                case 9015:
                    str = Strings.GetString(58808);
                    break;
                case 9016:
                    str = Strings.GetString(58834);
                    break;
                case 9017:
                    str = Strings.GetString(58870);
                    break;
                case 9018:
                    str = Strings.GetString(58648);
                    break;
                case 9019:
                    str = Strings.GetString(58687);
                    break;
                case 9020:
                    str = Strings.GetString(39679);
                    break;
                case 9021:
                    str = Strings.GetString(39503);
                    break;
                case 9022:
                    str = Strings.GetString(39774);
                    break;
                case 9023:
                    str = Strings.GetString(39838);
                    break;
                case 9024:
                    str = Strings.GetString(39877);
                    break;
                case 9025:
                    str = Strings.GetString(39925);
                    break;
                case 9026:
                    str = Strings.GetString(39717);
                    break;
                case 9100:
                    str = Strings.GetString(39078);
                    break;
                case 9101:
                    str = Strings.GetString(39134);
                    break;
                case 9102:
                    str = Strings.GetString(38941);
                    break;
                case 9103:
                    str = Strings.GetString(38974);
                    break;
                case 9104:
                    str = Strings.GetString(39011);
                    break;
                case 9105:
                    str = Strings.GetString(39321);
                    break;
                case 9106:
                    str = Strings.GetString(39184);
                    break;
                case 9107:
                    str = Strings.GetString(40619);
                    break;
                case 9200:
                    str = Strings.GetString(40651);
                    break;
                case 9201:
                    str = Strings.GetString(40682);
                    break;
                case 9202:
                    str = Strings.GetString(40787);
                    break;
                case 9203:
                    str = Strings.GetString(40075);
                    break;
                case 9204:
                    str = Strings.GetString(40082);
                    break;
                case 9205:
                    str = Strings.GetString(40139);
                    break;
                case 9206:
                    str = Strings.GetString(40458);
                    break;
                case 9207:
                    str = Strings.GetString(40502);
                    break;
                case 9208:
                    str = Strings.GetString(40573);
                    break;
                case 9209:
                    str = Strings.GetString(40876);
                    break;
                case 9210:
                    str = Strings.GetString(40905);
                    break;
                case 9211:
                    str = Strings.GetString(40744);
                    break;
                case 9212:
                    str = Strings.GetString(40952);
                    break;
                case 9213:
                    str = Strings.GetString(40169);
                    break;
                case 9214:
                    str = Strings.GetString(40003);
                    break;
                case 9215:
                    str = Strings.GetString(40059);
                    break;
                case 9216:
                    str = Strings.GetString(40323);
                    break;
                case 9217:
                    str = Strings.GetString(40356);
                    break;
                case 9218:
                    str = Strings.GetString(40428);
                    break;
                case 9219:
                    str = Strings.GetString(40216);
                    break;
                case 9220:
                    str = Strings.GetString(40243);
                    break;
                case 9221:
                    str = Strings.GetString(40281);
                    break;
                case 9222:
                    str = Strings.GetString(37511);
                    break;
                case 9223:
                    str = Strings.GetString(37554);
                    break;
                case 9224:
                    str = Strings.GetString(37630);
                    break;
                case 9225:
                    str = Strings.GetString(37433);
                    break;
                case 9226:
                    str = Strings.GetString(37495);
                    break;
                case 9300:
                    // 9300 uses the same string id as 9204, and 9301 below uses the same id as
                    // 9205, so each of those pairs produces identical text.
                    str = Strings.GetString(40082);
                    break;
                case 9301:
                    str = Strings.GetString(40139);
                    break;
                case 9302:
                    str = Strings.GetString(37804);
                    break;
                case 9303:
                    str = Strings.GetString(37868);
                    break;
                case 9400:
                    str = Strings.GetString(37677);
                    break;
                case 9401:
                    str = Strings.GetString(37757);
                    break;
                case 9402:
                    str = Strings.GetString(37017);
                    break;
                case 9403:
                    str = Strings.GetString(37074);
                    break;
                case 9404:
                    str = Strings.GetString(37107);
                    break;
                case 9405:
                    str = Strings.GetString(36881);
                    break;
                // NoError and any code outside the listed cases, such as 42 or 9027, all take this
                // shared default text.
                default:
                    str = Strings.GetString(36942);
                    break;
            }
            // With errorCode 0 the inner exception is never appended, even if one was passed to
            // the constructor.
            if (errorCode != 0 && innerError != null)
                str = str + Strings.GetString(36928) + innerError.Message;

            return str;
        }
    }

    /// <summary>
    /// Read-only; the inner exception can only be supplied through a constructor.
    /// </summary>
    public System.Exception InnerError { get { return innerError; } }

    /// <summary>
    /// Returns Message, so formatting an instance as a string yields the looked-up text.
    /// </summary>
    public override string ToString() { return this.Message; }
    /// <summary>
    /// Describes the sub-code, not the main error code, by forwarding ex.SubCode to
    /// DescribeSubCode. ex must not be null, since SubCode is read from it directly.
    /// </summary>
    public static string DescribeError(ServiceException ex)
    {
        return ServiceException.DescribeSubCode(ex.SubCode);
    }
    /// <summary>
    /// Maps a sub-code to text: 5000 through 5037 each have their own string id, and anything else
    /// goes to the default branch. The parameter is named errorCode, but DescribeError passes a
    /// sub-code into it.
    /// </summary>
    public static string DescribeSubCode(int errorCode)
    {
        string errdescrip = "";
		
        switch(errorCode)
		{
			case 5000 :
				errdescrip = Strings.GetString(36930);
				break;
			case 5001 :
				errdescrip = Strings.GetString(36970);
				break;
			case 5002 :
				errdescrip = Strings.GetString(36982);
				break;
			case 5003 :
				errdescrip = Strings.GetString(37251);
				break;
			case 5004 :
				errdescrip = Strings.GetString(37292);
				break;
			case 5005 :
				errdescrip = Strings.GetString(37307);
				break;
			case 5006 :
				errdescrip = Strings.GetString(37316);
				break;
			case 5007 :
				errdescrip = Strings.GetString(37357);
				break;
			case 5008 :
				errdescrip = Strings.GetString(37374);
				break;
			case 5009 :
				errdescrip = Strings.GetString(37126);
				break;
			case 5010 :
				errdescrip = Strings.GetString(37164);
				break;
			case 5011 :
				errdescrip = Strings.GetString(37182);
				break;
			case 5012 :
				errdescrip = Strings.GetString(37189);
				break;
			case 5013 :
				errdescrip = Strings.GetString(37229);
				break;
			case 5014 :
				errdescrip = Strings.GetString(37236);
				break;
			case 5015 :
				errdescrip = Strings.GetString(38528);
				break;
			case 5016 :
				errdescrip = Strings.GetString(38569);
				break;
			case 5017 :
				errdescrip = Strings.GetString(38576);
				break;
			case 5018 :
				errdescrip = Strings.GetString(38617);
				break;
			case 5019 :
				errdescrip = Strings.GetString(38626);
				break;
			case 5020 :
				errdescrip = Strings.GetString(38642);
				break;
			case 5021 :
				errdescrip = Strings.GetString(38419);
				break;
			case 5022 :
				errdescrip = Strings.GetString(38460);
				break;
			case 5023 :
				errdescrip = Strings.GetString(38472);
				break;
			case 5024 :
				errdescrip = Strings.GetString(38499);
				break;
			case 5025 :
				errdescrip = Strings.GetString(38798);
				break;
			case 5026 :
				errdescrip = Strings.GetString(38815);
				break;
			case 5027 :
				errdescrip = Strings.GetString(38817);
				break;
			case 5028 :
				errdescrip = Strings.GetString(38857);
				break;
			case 5029 :
				errdescrip = Strings.GetString(38866);
				break;
			case 5030 :
				errdescrip = Strings.GetString(38900);
				break;
			case 5031 :
				errdescrip = Strings.GetString(38703);
				break;
			case 5032 :
				errdescrip = Strings.GetString(38732);
				break;
			case 5033 :
				errdescrip = Strings.GetString(38047);
				break;
			case 5034 :
				errdescrip = Strings.GetString(38060);
				break;
			case 5035 :
				errdescrip = Strings.GetString(38127);
				break;
			case 5036 :
				errdescrip = Strings.GetString(37892);
				break;
			case 5037 :
				errdescrip = Strings.GetString(37938);
				break;
			default :
				// Within the default branch, 6000 to 6999 share one text, and every other value,
				// including 0 and 5038, gets a second fallback. Example: 6123 takes the first
				// text, 7000 the second.
				if (errorCode >= 6000 && errorCode < 7000)
					errdescrip = Strings.GetString(38009);
				else
					errdescrip = Strings.GetString(38284);
				break;
		}

        return errdescrip;
    }
}

/// <summary>
/// A ranked notice with a caption and a content body that may hold XML markup. rank and content
/// have no initializers, so they start at 0 and null.
/// </summary>
internal class Notice : EditableBase
{
    private int rank;
    private string content;
    private string caption = string.Empty;

    public Notice()
    {
    }

    /// <summary>
    /// Loads rank, caption and content directly into the fields; content is read with the final
    /// flag false, the caption with true.
    /// </summary>
    internal Notice(System.Xml.XmlNode xndDoc)
    {
        XmlHelper.ReadInt(xndDoc, Strings.GetString(38190), ref rank);
        XmlHelper.ReadText(xndDoc, Strings.GetString(38211), ref caption, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(35470), ref content, false);
    }

    /// <summary>
    /// Setters are guarded by EnsureEditable, as in the other records.
    /// </summary>
    public int Rank
    {
        get { return rank; }
        set { EnsureEditable(); rank = value; }
    }

    public string Caption
    {
        get { return caption; }
        set { EnsureEditable(); caption = value; }
    }
    public string Content
    {
        get { return content; }
        set { EnsureEditable(); content = value; }
    }

    /// <summary>
    /// Writes only the caption and the content, not Rank. The caption element is always present,
    /// because an empty caption is replaced by a fixed string-table text.
    /// </summary>
    internal virtual System.Xml.XmlDocument ToXml()
    {
        System.Xml.XmlDocument xndDoc = XmlHelper.CreateDocument(Strings.GetString(35514));
        if (!string.IsNullOrEmpty(Caption))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(35506), Caption);
        else
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(35506), Strings.GetString(35526));
        // Null or empty content adds nothing, so such a notice serializes to the root and the
        // caption only.
        if (!string.IsNullOrEmpty(Content))
        {
            bool bln = true;
            System.Xml.XmlDocument xndFilter = new System.Xml.XmlDocument();
            // With no resolver set, LoadXml does not fetch external resources named in the
            // content.
            xndFilter.XmlResolver = null;
            try
            {
                xndFilter.LoadXml(Content);
            }
            catch
            {
                bln = false;
            }
            // On a successful parse the content's nodes go in through a wrapper document; on
            // failure the raw text is stored in an element with the wrapper's name, so both paths
            // use one element name.
            if (bln)
            {
                System.Xml.XmlDocument xndIntor = XmlHelper.CreateDocument(Strings.GetString(35542));
                XmlHelper.MergeDocument(ref xndIntor, xndFilter);
                XmlHelper.MergeDocument(ref xndDoc, xndIntor);
            }
            else
                XmlHelper.AddElement(ref xndDoc, Strings.GetString(35542), Content);
        }

        return xndDoc;
    }
}

/// <summary>
/// Associates a priority, a label and a protocol code string with an optional XML fragment. The
/// protocol is stored only as text, and Protocol converts it to and from ProtocolKind on each
/// access.
/// </summary>
internal class ProtocolEntry : EditableBase
{
    private int priority;
    private string label = string.Empty;
    private string protocolCode = string.Empty;
    private string fragment = string.Empty;
    public ProtocolEntry()
    {
    }
    /// <summary>
    /// Loads the four fields directly, so protocolCode holds whatever text the XML had, including
    /// text that ParseProtocol does not match.
    /// </summary>
    internal ProtocolEntry(System.Xml.XmlNode xndDoc)
    {
        XmlHelper.ReadInt(xndDoc, Strings.GetString(35563), ref priority);
        XmlHelper.ReadText(xndDoc, Strings.GetString(35353), ref label, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(35395), ref protocolCode, true);
        XmlHelper.ReadText(xndDoc, Strings.GetString(35717), ref fragment, false);
    }

    public int Priority
    {
        get { return priority; }
        set { EnsureEditable(); priority = value; }
    }

    public string Label
    {
        get { return label; }
        set { EnsureEditable(); label = value; }
    }

    /// <summary>
    /// The getter parses protocolCode on every read, and the setter stores FormatProtocol's text.
    /// Both views share one backing string, so a value set through ProtocolCode shows up here too.
    /// Example: setting Senary stores an empty code, because FormatProtocol has no case for it.
    /// </summary>
    public ProtocolKind Protocol
    {
        get 
        { 
            return ParseProtocol(protocolCode); 
        }
        set 
        { 
            EnsureEditable();
            protocolCode = FormatProtocol(value);
        }
    }
    /// <summary>
    /// Gives raw access to the same string that Protocol converts. If this is set to null, the
    /// Protocol getter throws, since ParseProtocol calls ToUpperInvariant on its argument.
    /// </summary>
    public string ProtocolCode
    {
        get
        {
            return protocolCode;
        }
        set
        {
            EnsureEditable();
            protocolCode = value;
        }
    }
    public string Fragment
    {
        get
        {
            return fragment;
        }
        set
        {
            EnsureEditable();
            fragment = value;
        }
    }

    /// <summary>
    /// Upper-cases the input with the invariant culture and compares it against six string-table
    /// values in turn, returning the first match. Input case therefore does not matter, and any
    /// text matching none becomes Senary. The argument must not be null.
    /// </summary>
    internal static ProtocolKind ParseProtocol(string method)
    {
        string _temp = method.ToUpperInvariant();
        if (_temp == Strings.GetString(35791))
            return ProtocolKind.Primary;
        else if (_temp == Strings.GetString(35786))
            return ProtocolKind.Secondary;
        else if (_temp == Strings.GetString(35777))
            return ProtocolKind.Tertiary;
        else if (_temp == Strings.GetString(35804))
            return ProtocolKind.Quaternary;
        else if (_temp == Strings.GetString(35803))
            return ProtocolKind.Quinary;
        else if (_temp == Strings.GetString(35798))
            return ProtocolKind.Unspecified;
        else
            return ProtocolKind.Senary;
    }

    /// <summary>
    /// Maps each enum member except Senary to a string-table value; Senary and any value outside
    /// the enum skip the switch and return the empty string the variable starts with. Its string
    /// ids differ from the ones ParseProtocol compares against.
    /// </summary>
    internal static string FormatProtocol(ProtocolKind eucMethod)
    {
        string method = "";
        switch (eucMethod)
        {
            case ProtocolKind.Primary:
                method = Strings.GetString(35821);
                break;
            case ProtocolKind.Secondary:
                method = Strings.GetString(35816);
                break;
            case ProtocolKind.Tertiary:
                method = Strings.GetString(35815);
                break;
            case ProtocolKind.Quaternary:
                method = Strings.GetString(35810);
                break;
            case ProtocolKind.Quinary:
                method = Strings.GetString(35833);
                break;
            case ProtocolKind.Unspecified:
                method = Strings.GetString(35828);
                break;
        }
        return method;
    }


    /// <summary>
    /// Writes Label and ProtocolCode when non-empty, then Fragment by the same parse-or-text rule
    /// as ReportSection; Priority is not written. Example: "&lt;x/&gt;" is merged as markup, while
    /// "a &lt; b" fails to parse and is stored as text.
    /// </summary>
    internal virtual System.Xml.XmlDocument ToXml()
    {
        System.Xml.XmlDocument xndDoc = XmlHelper.CreateDocument(Strings.GetString(35608));
        if (!string.IsNullOrEmpty(Label))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(35639), Label);
        if (!string.IsNullOrEmpty(ProtocolCode))
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(34957), ProtocolCode);
        if (!string.IsNullOrEmpty(Fragment))
        {
            bool bln = true;
            System.Xml.XmlDocument xndFielder = new System.Xml.XmlDocument();
            // With no resolver set, parsing the fragment resolves no external references.
            xndFielder.XmlResolver = null;
            try
            {
                xndFielder.LoadXml(Fragment);
            }
            catch
            {
                bln = false;
            }
            if (bln)
            {
                System.Xml.XmlDocument xndTanult = XmlHelper.CreateDocument(Strings.GetString(34950));
                XmlHelper.MergeDocument(ref xndTanult, xndFielder);
                XmlHelper.MergeDocument(ref xndDoc, xndTanult);
            }
            else
                XmlHelper.AddElement(ref xndDoc, Strings.GetString(34950), Fragment);
        }

        return xndDoc;
    }

    /// <summary>
    /// The values Protocol converts to and from. Unspecified is 0, the default for an unset enum
    /// value, and Senary is what ParseProtocol returns for unmatched text.
    /// </summary>
    public enum ProtocolKind
    {
        Unspecified = 0,
        Primary = 1,
        Secondary = 2,
        Tertiary = 3,
        Quaternary = 4,
        Quinary = 5,
        Senary = 6,
    }
}
/// <summary>
/// Holds an id, a name, an enabled flag and three integer dimensions, starting at zero, false and
/// an empty string.
/// </summary>
internal class BoxSettings : EditableBase
{
    private int id = 0;
    private bool enabled = false;
    private int width = 0;
    private int height = 0;
    private int depth = 0;
    private string name = string.Empty;

    public BoxSettings()
    {
    }

    /// <summary>
    /// Sets every field at once through the backing fields, so the editability guard does not apply
    /// to this constructor.
    /// </summary>
    public BoxSettings(int id, string name, bool enabled, 
        int width, int height, int depth)
    {
        this.id = id;
        this.name = name;
        this.enabled = enabled;
        this.width = width;
        this.height = height;
        this.depth = depth;
    }

    /// <summary>
    /// Reads id, name, the flag and the three dimensions directly into the fields.
    /// </summary>
    internal BoxSettings(System.Xml.XmlNode xndDoc)
    {
        XmlHelper.ReadInt(xndDoc, Strings.GetString(34871), ref id);
        XmlHelper.ReadText(xndDoc, Strings.GetString(35235), ref name, true);
        XmlHelper.ReadBool(xndDoc, Strings.GetString(35118), ref enabled);
        XmlHelper.ReadInt(xndDoc, Strings.GetString(35191), ref width);
        XmlHelper.ReadInt(xndDoc, Strings.GetString(36458), ref height);
        XmlHelper.ReadInt(xndDoc, Strings.GetString(36825), ref depth);
    }

    /// <summary>
    /// Setters are guarded by EnsureEditable like the other records.
    /// </summary>
    public int Id
    {
        get { return id; }
        set { EnsureEditable(); id = value; }
    }

    public string Name
    {
        get { return name; }
        set { EnsureEditable(); name = value; }
    }

    public bool Enabled
    {
        get { return enabled; }
        set { EnsureEditable(); enabled = value; }
    }

    public int Width
    {
        get { return width; }
        set { EnsureEditable(); width = value; }
    }

    public int Height
    {
        get { return height; }
        set { EnsureEditable(); height = value; }
    }

    public int Depth
    {
        get { return depth; }
        set { EnsureEditable(); depth = value; }
    }

    /// <summary>
    /// Writes the other fields only when Id is positive; for Id 0 or below the result holds just
    /// the root, even if a name and dimensions are set. Example: Id 4, an empty Name and Width 10
    /// give Id, Enabled, Width 10, Height 0 and Depth 0, with no name element.
    /// </summary>
    internal virtual System.Xml.XmlDocument ToXml()
    {
        System.Xml.XmlDocument xndDoc = XmlHelper.CreateDocument(Strings.GetString(36680));

        if (Id > 0)
        {
            XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(36735), Id);

            if (!string.IsNullOrEmpty(Name))
                XmlHelper.AddElement(ref xndDoc, Strings.GetString(35968), Name);
            // Inside the Id block, Enabled and the three dimensions are written unconditionally,
            // zero values included; only Name is skipped when empty.
            XmlHelper.AddElement(ref xndDoc, Strings.GetString(36056), Enabled.ToString());
            XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(35853), Width);
            XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(33498), Height);
            XmlHelper.AddIntElement(ref xndDoc, Strings.GetString(33531), Depth);
        }

        return xndDoc;
    }
}

/// <summary>
/// Inventory item for the machine name. Its two shorter constructors build the item name from a
/// string-table prefix plus a per-class counter, while the longer ones pass their arguments to
/// InventoryItem.
/// </summary>
internal class MachineNameItem : InventoryItem
{
    /// <summary>
    /// Shared by all MachineNameItem instances and advanced once per auto-named construction.
    /// DomainNameItem and UserNameItem each declare a separate counter of their own.
    /// </summary>
    protected static int NextSequence = 1;

    public MachineNameItem()
        : base()
    {
        // name and itemValue are base-class fields, assigned here after the base constructor has
        // run. Example: two calls to new MachineNameItem() give names ending in 1 and 2.
        this.name = Strings.GetString(35827) + NextSequence.ToString();
        NextSequence++;
    }

    /// <summary>
    /// Uses a different prefix id from the parameterless constructor but the same counter, so the
    /// numbering continues across both: a parameterless item then this one end in 1 and 2.
    /// </summary>
    public MachineNameItem(string strValue)
        : base()
    {
        this.name = Strings.GetString(35630) + NextSequence.ToString();
        NextSequence++;
        this.itemValue = strValue;
    }

    /// <summary>
    /// Hands prefix and value to the base constructor and leaves the counter untouched.
    /// </summary>
    public MachineNameItem(string strPrefix, string strValue)
        : base(strPrefix, strValue)
    { }

    /// <summary>
    /// Supplies a fixed string-table value as the fourth base argument, alongside the caller's
    /// name, prefix and value.
    /// </summary>
    public MachineNameItem(string strName, string strPrefix, string strValue)
        : base(strName, strPrefix, strValue, Strings.GetString(35656))
    { }


    /// <summary>
    /// Returns a fixed type text from the string table, the same for every instance.
    /// </summary>
    public override string ItemType
    {
        get
        {
            return Strings.GetString(35665);
        }
    }
}

/// <summary>
/// Inventory source that reports one item built from System.Environment.MachineName.
/// </summary>
internal class MachineNameCollector : InventorySource
{
    protected const string ComputerName = "ComputerName";

    /// <summary>
    /// Passes a fixed source name from the string table to InventorySource.
    /// </summary>
    public MachineNameCollector() : base(Strings.GetString(35710)) { }



    /// <summary>
    /// Returns a new list on each call, holding one MachineNameItem made with the two-argument
    /// constructor, so collecting does not advance MachineNameItem's counter.
    /// </summary>
    public override System.Collections.Generic.List<InventoryItem> GetItems()
    {
        System.Collections.Generic.List<InventoryItem> tokenList = new System.Collections.Generic.List<InventoryItem>();
        tokenList.Add(new MachineNameItem(Strings.GetString(34971), System.Environment.MachineName));

        return tokenList;
    }
}

/// <summary>
/// Sealed item whose name is either supplied by the caller or generated from a counter when the
/// caller passes null or an empty string.
/// </summary>
internal sealed class GeneratedNameItem : InventoryItem
{
    /// <summary>
    /// Private to this class and advanced only when ResolveName has to generate a name.
    /// </summary>
    private static int nextSequence = 1;

    /// <summary>
    /// ResolveName runs before the base constructor, because its result is the base constructor's
    /// first argument.
    /// </summary>
    public GeneratedNameItem(string strName, string strPrefix, string strValue, string strSuffix)
        : base(ResolveName(strName), strPrefix, strValue, strSuffix)

    { }

    /// <summary>
    /// Returns the base class's kind value rather than a fixed string-table text, unlike the other
    /// item types.
    /// </summary>
    public override string ItemType
    {
        get
        {
            return kind;
        }
    }
    /// <summary>
    /// Returns strName unchanged when it has text; otherwise it appends the counter's current value
    /// to a fixed prefix, then advances the counter. Example: the first empty name gives prefix
    /// plus 1, the next prefix plus 2, and named items leave the counter alone.
    /// </summary>
    private static string ResolveName(string strName)
    {
        int _name;
        if (!string.IsNullOrEmpty(strName))
            return strName;
        else
        {
            string temp = Strings.GetString(34979);
            _name = nextSequence++;
            return temp + _name.ToString();
        }
    }
}

/// <summary>
/// Domain-name item with the same constructor pattern as MachineNameItem, but its own counter and
/// string ids.
/// </summary>
internal class DomainNameItem : InventoryItem
{
    /// <summary>
    /// Separate from MachineNameItem's counter; only the parameterless and one-argument
    /// constructors advance it.
    /// </summary>
    protected static int NextSequence = 1;

    public DomainNameItem() : base()
    {
        this.name = Strings.GetString(35016) + NextSequence.ToString();
        NextSequence++;
    }

    public DomainNameItem(string strValue)
        : base()
    {
        this.name = Strings.GetString(35031) + NextSequence.ToString();
        NextSequence++;
        this.itemValue = strValue;
    }

    public DomainNameItem(string strPrefix, string strValue)
        : base(strPrefix, strValue)
    { }

    /// <summary>
    /// The fourth base argument is a fixed string-table value.
    /// </summary>
    public DomainNameItem(string strName, string strPrefix, string strValue)
        : base(strName, strPrefix, strValue, Strings.GetString(35042))
    { }


    public override string ItemType
    {
        get
        {
            return Strings.GetString(34825);
        }
    }
}

/// <summary>
/// Reports one DomainNameItem built from System.Environment.UserDomainName.
/// </summary>
internal class DomainNameCollector : InventorySource
{
    protected const string DomainName = "DomainName";

    public DomainNameCollector()
        : base(Strings.GetString(34836))
    {

    }
    /// <summary>
    /// Builds a new single-item list on every call, using the two-argument constructor, which does
    /// not advance DomainNameItem's counter.
    /// </summary>
    public override System.Collections.Generic.List<InventoryItem> GetItems()
    {
        System.Collections.Generic.List<InventoryItem> tokenList = new System.Collections.Generic.List<InventoryItem>();
        tokenList.Add(new DomainNameItem(Strings.GetString(34857), System.Environment.UserDomainName));

        return tokenList;
    }
}

/// <summary>
/// User-name item with the same constructor pattern as MachineNameItem, but its own counter and
/// string ids.
/// </summary>
internal class UserNameItem : InventoryItem
{
    /// <summary>
    /// Separate from the other item classes' counters; only the parameterless and one-argument
    /// constructors advance it.
    /// </summary>
    protected static int NextSequence = 1;

    public UserNameItem() : base()
    {
        this.name = Strings.GetString(35202) + NextSequence.ToString();
        NextSequence++;
    }

    public UserNameItem(string strValue)
        : base()
    {
        this.name = Strings.GetString(35081) + NextSequence.ToString();
        NextSequence++;
        this.itemValue = strValue;
    }

    public UserNameItem(string strPrefix, string strValue)
        : base(strPrefix, strValue)
    { }

    /// <summary>
    /// The fourth base argument is a fixed string-table value.
    /// </summary>
    public UserNameItem(string strName, string strPrefix, string strValue)
        : base(strName, strPrefix, strValue, Strings.GetString(36574))
    { }


    /// <summary>
    /// Returns a fixed type text from the string table for every instance.
    /// </summary>
    public override string ItemType
    {
        get
        {
            return Strings.GetString(36607);
        }
    }
}
