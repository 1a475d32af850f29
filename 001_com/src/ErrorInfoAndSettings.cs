/*
 * Turns numeric error codes and sub-codes into text, and defines setting classes that load from
 * and save to XML. ErrorInfo stores a code, a sub-code and an optional exception; Description and
 * DescribeSubCode map numbers to messages through ResourceStrings2.Lookup. Threshold,
 * ParameterValue, SecuritySetting and WindowLayout derive from LockableBase. Each has an XmlNode
 * constructor that fills its fields through XmlHelper read calls, and property setters that first
 * call EnsureWritable. ToXml builds a fresh XmlDocument and usually leaves out empty or
 * non-positive values. SecuritySetting keeps its mode as a code string and converts it to and from
 * the SecurityMode enum on each access.
 */
using System;
using System.Xml;

// Identifies an error by code.
internal class ErrorInfo
{
	/// <summary>
	/// Codes come in blocks 9001–9026, 9100–9107, 9200–9226, 9300–9303 and 9400–9405. Description
	/// gives each declared code other than ErrorCode0 its own lookup, and gives 0 and every other
	/// value the default message.
	/// </summary>
	public const int ErrorCode0 = 0;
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
	/// errorCode selects the Description message. subCode is read only by DescribeSubCode through
	/// DescribeError. cause is the optional exception whose Message may be appended.
	/// </summary>
	private int errorCode;
	private int subCode;
	private System.Exception cause;

	// Default constructor.
	public ErrorInfo()
	{
		// Code 0, sub-code 0 and no cause, so Description returns just the default message.
		Initialize(0, null);
	}

	// Param 'ErrorNumber' - The error number.
	public ErrorInfo(int ErrorNumber)
	{
		Initialize(ErrorNumber, null);
	}

	// Param 'ErrorNumber' - The error number.
	// Param 'WrapErrorNumber' - The wrapped error number.
	public ErrorInfo(int ErrorNumber, int WrapErrorNumber)
	{
		// The three-argument Initialize stores a null cause here, so Description adds no exception
		// text for this instance.
		Initialize(ErrorNumber, WrapErrorNumber, null);
	}

	// Param 'ErrorNumber' - The error number.
	// Param 'Ex' - The Exception that describes the error.
	public ErrorInfo(int ErrorNumber, System.Exception Ex)
	{
		this.Initialize(ErrorNumber, Ex);
	}

	// Param 'ErrorNumber' - The error number.
	// Param 'WrapErrorNumber' - The wrapped error number.
	// Param 'e' - The Exception that describes the error.
	public ErrorInfo(int ErrorNumber, int WrapErrorNumber, System.Exception e)
	{
		Initialize(ErrorNumber, WrapErrorNumber, e);
	}

	// Param 'ErrorNumber' - The error number.
	// Param 'e' - The Exception that describes the error.
	private void Initialize(int ErrorNumber, System.Exception e)
	{
		// Fills in sub-code 0, so every constructor without a WrapErrorNumber leaves SubCode at 0.
		// DescribeSubCode sends 0 to its final fallback, because 0 is outside both 5000–5037 and
		// 6000–6999.
		Initialize(ErrorNumber, 0, e);
	}

	// Param 'ErrorNumber' - The error number.
	// Param 'WrapErrorNumber' - The wrapped error number.
	// Param 'e' - The Exception that describes the error.
	private void Initialize(int ErrorNumber, int WrapErrorNumber, System.Exception e)
	{
		// Every constructor ends here. The fields have no setters, so an ErrorInfo cannot change
		// after construction.
		errorCode = ErrorNumber;
		subCode = WrapErrorNumber;
		cause = e;
	}

	// Error number property.
	public int ErrorCode
	{
		get
		{
			return errorCode;
		}
	}

	// Wrapped error number property.
	public int SubCode
	{
		get
		{
			// Description never reads this value; only DescribeError and DescribeSubCode give it
			// meaning.
			return subCode;
		}
	}

	// The text description of the error.
	public string Description
	{
		get
		{
			string Msg = "";

			// Each case breaks, so the order of the cases does not matter. Codes 9300 and 9301 use
			// the same lookup numbers as 9204 and 9205 and return the same text.
			switch(errorCode)
			{
				case ErrorInfo.ErrorCode9001:
					Msg = ResourceStrings2.Lookup(127564);
					break;
				case ErrorInfo.ErrorCode9002:
					Msg = ResourceStrings2.Lookup(127525);
					break;
				case ErrorInfo.ErrorCode9003:
					Msg = ResourceStrings2.Lookup(127424);
					break;
				case ErrorInfo.ErrorCode9004:
					Msg = ResourceStrings2.Lookup(127471);
					break;
				case ErrorInfo.ErrorCode9005:
					Msg = ResourceStrings2.Lookup(127472);
					break;
				case ErrorInfo.ErrorCode9006:
					Msg = ResourceStrings2.Lookup(127367);
					break;
				case ErrorInfo.ErrorCode9007:
					Msg = ResourceStrings2.Lookup(127400);
					break;
				case ErrorInfo.ErrorCode9008:
					Msg = ResourceStrings2.Lookup(127416);
					break;
				case ErrorInfo.ErrorCode9009:
					Msg = ResourceStrings2.Lookup(127312);
					break;
				case ErrorInfo.ErrorCode9010:
					Msg = ResourceStrings2.Lookup(127236);
					break;
				case ErrorInfo.ErrorCode9011:
					Msg = ResourceStrings2.Lookup(127176);
					break;
				case ErrorInfo.ErrorCode9012:
					Msg = ResourceStrings2.Lookup(127228);
					break;
				case ErrorInfo.ErrorCode9013:
					Msg = ResourceStrings2.Lookup(127134);
					break;
				case ErrorInfo.ErrorCode9014:
					Msg = ResourceStrings2.Lookup(127157);
					break;
				case ErrorInfo.ErrorCode9015:
					Msg = ResourceStrings2.Lookup(127047);
					break;
				case ErrorInfo.ErrorCode9016:
					Msg = ResourceStrings2.Lookup(127089);
					break;
				case ErrorInfo.ErrorCode9017:
					Msg = ResourceStrings2.Lookup(127005);
					break;
				case ErrorInfo.ErrorCode9018:
					Msg = ResourceStrings2.Lookup(127015);
					break;
				case ErrorInfo.ErrorCode9019:
					Msg = ResourceStrings2.Lookup(128962);
					break;
				case ErrorInfo.ErrorCode9020:
					Msg = ResourceStrings2.Lookup(126876);
					break;
				case ErrorInfo.ErrorCode9021:
					Msg = ResourceStrings2.Lookup(126828);
					break;
				case ErrorInfo.ErrorCode9023:
					Msg = ResourceStrings2.Lookup(126663);
					break;
				case ErrorInfo.ErrorCode9024:
					Msg = ResourceStrings2.Lookup(126421);
					break;
				case ErrorInfo.ErrorCode9025:
					Msg = ResourceStrings2.Lookup(126359);
					break;
				case ErrorInfo.ErrorCode9026:
					Msg = ResourceStrings2.Lookup(126279);
					break;
				case ErrorInfo.ErrorCode9022:
					Msg = ResourceStrings2.Lookup(126320);
					break;
				case ErrorInfo.ErrorCode9100:
					Msg = ResourceStrings2.Lookup(121146);
					break;
				case ErrorInfo.ErrorCode9101:
					Msg = ResourceStrings2.Lookup(121042);
					break;
				case ErrorInfo.ErrorCode9102:
					Msg = ResourceStrings2.Lookup(120977);
					break;
				case ErrorInfo.ErrorCode9103:
					Msg = ResourceStrings2.Lookup(121010);
					break;
				case ErrorInfo.ErrorCode9104:
					Msg = ResourceStrings2.Lookup(120368);
					break;
				case ErrorInfo.ErrorCode9105:
					Msg = ResourceStrings2.Lookup(117956);
					break;
				case ErrorInfo.ErrorCode9106:
					Msg = ResourceStrings2.Lookup(117866);
					break;
				case ErrorInfo.ErrorCode9107:
					Msg = ResourceStrings2.Lookup(115589);
					break;
				case ErrorInfo.ErrorCode9200:
					Msg = ResourceStrings2.Lookup(115528);
					break;
				case ErrorInfo.ErrorCode9201:
					Msg = ResourceStrings2.Lookup(115358);
					break;
				case ErrorInfo.ErrorCode9206:
					Msg = ResourceStrings2.Lookup(146416);
					break;
				case ErrorInfo.ErrorCode9207:
					Msg = ResourceStrings2.Lookup(146255);
					break;
				case ErrorInfo.ErrorCode9208:
					Msg = ResourceStrings2.Lookup(146290);
					break;
				case ErrorInfo.ErrorCode9209:
					Msg = ResourceStrings2.Lookup(146213);
					break;
				case ErrorInfo.ErrorCode9210:
					Msg = ResourceStrings2.Lookup(146136);
					break;
				case ErrorInfo.ErrorCode9212:
					Msg = ResourceStrings2.Lookup(146062);
					break;
				case ErrorInfo.ErrorCode9211:
					Msg = ResourceStrings2.Lookup(146110);
					break;
				case ErrorInfo.ErrorCode9202:
					Msg = ResourceStrings2.Lookup(146041);
					break;
				case ErrorInfo.ErrorCode9203:
					Msg = ResourceStrings2.Lookup(145529);
					break;
				case ErrorInfo.ErrorCode9204:
					Msg = ResourceStrings2.Lookup(147016);
					break;
				case ErrorInfo.ErrorCode9205:
					Msg = ResourceStrings2.Lookup(147064);
					break;
				case ErrorInfo.ErrorCode9213:
					Msg = ResourceStrings2.Lookup(146973);
					break;
				case ErrorInfo.ErrorCode9214:
					Msg = ResourceStrings2.Lookup(146935);
					break;
				case ErrorInfo.ErrorCode9215:
					Msg = ResourceStrings2.Lookup(146875);
					break;
				case ErrorInfo.ErrorCode9216:
					Msg = ResourceStrings2.Lookup(146777);
					break;
				case ErrorInfo.ErrorCode9217:
					Msg = ResourceStrings2.Lookup(146786);
					break;
				case ErrorInfo.ErrorCode9218:
					Msg = ResourceStrings2.Lookup(144226);
					break;
				case ErrorInfo.ErrorCode9219:
					Msg = ResourceStrings2.Lookup(144656);
					break;
				case ErrorInfo.ErrorCode9220:
					Msg = ResourceStrings2.Lookup(144577);
					break;
				case ErrorInfo.ErrorCode9221:
					Msg = ResourceStrings2.Lookup(144599);
					break;
				case ErrorInfo.ErrorCode9222:
					Msg = ResourceStrings2.Lookup(144541);
					break;
				case ErrorInfo.ErrorCode9223:
					Msg = ResourceStrings2.Lookup(143075);
					break;
				case ErrorInfo.ErrorCode9224:
					Msg = ResourceStrings2.Lookup(142861);
					break;
				case ErrorInfo.ErrorCode9225:
					Msg = ResourceStrings2.Lookup(142784);
					break;
				case ErrorInfo.ErrorCode9226:
					Msg = ResourceStrings2.Lookup(142726);
					break;
				case ErrorInfo.ErrorCode9300:
					Msg = ResourceStrings2.Lookup(147016);
					break;
				case ErrorInfo.ErrorCode9301:
					Msg = ResourceStrings2.Lookup(147064);
					break;
				case ErrorInfo.ErrorCode9302:
					Msg = ResourceStrings2.Lookup(142783);
					break;
				case ErrorInfo.ErrorCode9303:
					Msg = ResourceStrings2.Lookup(142616);
					break;
				case ErrorInfo.ErrorCode9400:
					Msg = ResourceStrings2.Lookup(142479);
					break;
				case ErrorInfo.ErrorCode9401:
					Msg = ResourceStrings2.Lookup(142456);
					break;
				case ErrorInfo.ErrorCode9402:
					Msg = ResourceStrings2.Lookup(137668);
					break;
				case ErrorInfo.ErrorCode9403:
					Msg = ResourceStrings2.Lookup(137537);
					break;
				case ErrorInfo.ErrorCode9404:
					Msg = ResourceStrings2.Lookup(137413);
					break;
				case ErrorInfo.ErrorCode9405:
					Msg = ResourceStrings2.Lookup(137443);
					break;
				// ErrorCode0 and any undeclared number, such as 42 or 9027, land here.
				default:
					Msg = ResourceStrings2.Lookup(137368);
					break;
			}

			// The exception text is added only when the code is nonzero and a cause exists. For
			// example, new ErrorInfo(9001, ex) yields the string for 127564, then the string for
			// 137362, then ex.Message. new ErrorInfo(0, ex) yields only the default message.
			if(errorCode != ErrorInfo.ErrorCode0 && cause != null)
			{
				Msg = Msg + ResourceStrings2.Lookup(137362) + cause.Message;
			}

			return Msg;
		}
	}

	// The Exception associated with this error.
	public System.Exception Cause
	{
		get
		{
			// Returns the stored exception, which may be null, even when ErrorCode is 0 and
			// Description ignores it.
			return cause;
		}
	}

	// Returns the string text description of the error.
	public override string ToString()
	{
		// Description is recomputed on every call, so the text reflects what ResourceStrings2
		// returns at that moment.
		return Description;
	}

	// Returns the text description of the wrapped error.
	// Param 'qp' - The error whose wrapped error is described.
	public static string DescribeError(ErrorInfo qp)
	{
		// qp must not be null, or reading SubCode throws a NullReferenceException. Its sub-code,
		// not its error code, chooses the message.
		return DescribeSubCode(qp.SubCode);
	}

	// Returns the text description of the wrapped error.
	// Param 'WrapErrorNumber' - The wrapped error number in question.
	public static string DescribeSubCode(int WrapErrorNumber)
	{
		string Msg = "";
		// Each value from 5000 through 5037 has its own message; every other value falls to the
		// default branch.
		switch(WrapErrorNumber)
		{
			case 5000:
				Msg = ResourceStrings2.Lookup(137364);
				break;
			case 5001:
				Msg = ResourceStrings2.Lookup(138908);
				break;
			case 5002:
				Msg = ResourceStrings2.Lookup(138912);
				break;
			case 5003:
				Msg = ResourceStrings2.Lookup(138933);
				break;
			case 5004:
				Msg = ResourceStrings2.Lookup(138845);
				break;
			case 5005:
				Msg = ResourceStrings2.Lookup(138770);
				break;
			case 5006:
				Msg = ResourceStrings2.Lookup(138719);
				break;
			case 5007:
				Msg = ResourceStrings2.Lookup(138724);
				break;
			case 5008:
				Msg = ResourceStrings2.Lookup(138633);
				break;
			case 5009:
				Msg = ResourceStrings2.Lookup(138641);
				break;
			case 5010:
				Msg = ResourceStrings2.Lookup(138663);
				break;
			case 5011:
				Msg = ResourceStrings2.Lookup(138569);
				break;
			case 5012:
				Msg = ResourceStrings2.Lookup(138526);
				break;
			case 5013:
				Msg = ResourceStrings2.Lookup(138534);
				break;
			case 5014:
				Msg = ResourceStrings2.Lookup(138433);
				break;
			case 5015:
				Msg = ResourceStrings2.Lookup(138453);
				break;
			case 5016:
				Msg = ResourceStrings2.Lookup(138490);
				break;
			case 5017:
				Msg = ResourceStrings2.Lookup(138373);
				break;
			case 5018:
				Msg = ResourceStrings2.Lookup(138410);
				break;
			case 5019:
				Msg = ResourceStrings2.Lookup(138423);
				break;
			case 5020:
				Msg = ResourceStrings2.Lookup(138311);
				break;
			case 5021:
				Msg = ResourceStrings2.Lookup(138340);
				break;
			case 5022:
				Msg = ResourceStrings2.Lookup(138249);
				break;
			case 5023:
				Msg = ResourceStrings2.Lookup(138269);
				break;
			case 5024:
				Msg = ResourceStrings2.Lookup(138292);
				break;
			case 5025:
				Msg = ResourceStrings2.Lookup(136155);
				break;
			case 5026:
				Msg = ResourceStrings2.Lookup(136168);
				break;
			case 5027:
				Msg = ResourceStrings2.Lookup(136178);
				break;
			case 5028:
				Msg = ResourceStrings2.Lookup(136090);
				break;
			case 5029:
				Msg = ResourceStrings2.Lookup(136103);
				break;
			case 5030:
				Msg = ResourceStrings2.Lookup(136004);
				break;
			case 5031:
				Msg = ResourceStrings2.Lookup(136063);
				break;
			case 5032:
				Msg = ResourceStrings2.Lookup(135955);
				break;
			case 5033:
				Msg = ResourceStrings2.Lookup(135815);
				break;
			case 5034:
				Msg = ResourceStrings2.Lookup(135828);
				break;
			case 5035:
				Msg = ResourceStrings2.Lookup(135767);
				break;
			case 5036:
				Msg = ResourceStrings2.Lookup(135692);
				break;
			case 5037:
				Msg = ResourceStrings2.Lookup(135730);
				break;
			default:
				// The default branch splits by range. 6000 up to and including 6999 share one
				// message, for example 6500. All other values, such as 0, 4999 or 7000, share
				// another.
				if(WrapErrorNumber >= 6000 && WrapErrorNumber < 7000)
				{
					Msg = ResourceStrings2.Lookup(135677);
				}
				else
				{
					Msg = ResourceStrings2.Lookup(135560);
				}
				break;
		}

		return Msg;
	}
}

/// <summary>
/// Holds an integer limit and a text label. Setters go through EnsureWritable, which throws
/// InvalidOperationException unless IsLocked is true.
/// </summary>
internal class Threshold : LockableBase
{
	private int limit;

	/// <summary>
	/// Starts as string.Empty, so Label never returns null on a default instance unless it is set
	/// to null.
	/// </summary>
	private string label = string.Empty;

	// The default constructor.
	public Threshold()
	{
	}

	// The overloaded constructor.
	// Param 'Node' - The XmlNode to load settings from.
	internal Threshold(System.Xml.XmlNode Node)
	{
		// Values are written into the fields by ref, so loading from XML skips the property
		// setters and EnsureWritable. This works whatever IsLocked is.
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(87638), ref this.limit);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(87588), ref this.label, true);
	}

	// Gets or sets the Limit property.
	public int Limit
	{
		get
		{
			return limit;
		}
		set
		{
			// The check runs before the assignment, so a rejected set leaves the old value in
			// place.
			EnsureWritable();
			limit = value;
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

	// Converts the instance to XML.
	internal virtual System.Xml.XmlDocument ToXml()
	{
		// Create a XML document.
		System.Xml.XmlDocument X = XmlHelper.CreateDocument(ResourceStrings2.Lookup(87525));

		// A limit of 0 or below is left out. A default Threshold therefore serializes to the root
		// element alone, plus the label if one is set.
		if(Limit > 0)
		{
			XmlHelper.AppendIntElement(ref X, ResourceStrings2.Lookup(87638), Limit);
		}

		if(!(string.IsNullOrEmpty(Label)))
		{
			XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(87439), Label);
		}

		return X;
	}
}

/// <summary>
/// An index, a name and a content string. Unlike name, content starts as null, so Content can
/// return null on a default instance.
/// </summary>
internal class ParameterValue : LockableBase
{
	private int index;

	private string content;

	private string name = "";

	// The default constructor.
	public ParameterValue()
	{
	}

	// The overloaded constructor.
	// Param 'Node' - The XmlNode to load settings from.
	internal ParameterValue(System.Xml.XmlNode Node)
	{
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(87474), ref this.index);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(87339), ref this.name, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(87262), ref this.content, false);
	}

	// Gets or sets the Index property.
	public int Index
	{
		get
		{
			return index;
		}
		set
		{
			EnsureWritable();
			index = value;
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

	/// <summary>
	/// Converts the instance to XML.
	/// </summary>
	internal virtual System.Xml.XmlDocument ToXml()
	{
		// Create a XML document.
		System.Xml.XmlDocument X = XmlHelper.CreateDocument(ResourceStrings2.Lookup(87170));

		// Set the name value.
		if(!string.IsNullOrEmpty(Name))
		{
			XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(87162), Name);
		}
		else
		{
			// A null or empty Name is replaced by a fixed looked-up value, so the name element is
			// always written.
			XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(87162), ResourceStrings2.Lookup(87158));
		}
		
		// Set the content value.
		if(!string.IsNullOrEmpty(Content))
		{
			// Content is first tried as XML. The XmlResolver is set to null so that loading does
			// not fetch external resources such as DTDs.
			bool locIsGood = true;
			XmlDocument tmpDoc = new XmlDocument();
			tmpDoc.XmlResolver = null;
			try
			{
				// LoadXml needs exactly one root element. Plain text, or markup with several
				// top-level elements, throws and goes to the catch.
				tmpDoc.LoadXml(Content);
			}
			catch
			{
				// The catch accepts any exception, so every load failure is treated as "not XML"
				// rather than passed on.
				locIsGood = false;
			}
			if(locIsGood)
			{
				// Parsed content is nested: the loaded document goes under a wrapper element, and
				// the wrapper goes under X, so the markup stays as elements.
				var param = XmlHelper.CreateDocument(ResourceStrings2.Lookup(84879));
				XmlHelper.AppendDocument(ref param, tmpDoc);
				XmlHelper.AppendDocument(ref X, param);
			}
			else
			{
				// Unparsable content is stored as text under the same wrapper name. A reader finds
				// that element in both cases.
				XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(84879), Content);
			}
		}

		return X;
	}
}

/// <summary>
/// Holds a level, a title, a mode code and a detail string. The Mode property has no field of its
/// own; it reads and writes modeCode.
/// </summary>
internal class SecuritySetting : LockableBase
{
	private int level;

	private string title = "";

	private string modeCode = "";

	private string detail = "";

	// The default constructor.
	public SecuritySetting()
	{
	}

	// The overloaded constructor.
	// Param 'Node' - The XmlNode to load settings from.
	internal SecuritySetting(System.Xml.XmlNode Node)
	{
		// Like the other XML constructors, this writes the fields directly and skips
		// EnsureWritable.
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(84825), ref this.level);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(84855), ref this.title, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(84785), ref this.modeCode, true);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(84731), ref this.detail, false);
	}

	// Gets or sets the Level property.
	public int Level
	{
		get
		{
			return level;
		}
		set
		{
			EnsureWritable();
			level = value;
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

	// Gets or sets the Mode property.
	public SecurityMode Mode
	{
		get
		{
			// The mode is parsed again on every read. If ModeCode has been set to null, this
			// getter throws, because ParseMode calls ToUpperInvariant on it.
			return ParseMode(modeCode);
		}
		set
		{
			EnsureWritable();
			// The value goes through FormatMode, so Anonymous, or any number outside the enum, is
			// stored as an empty code.
			modeCode = FormatMode(value);
		}
	}

	// Gets or sets the ModeCode property.
	public string ModeCode
	{
		get
		{
			return modeCode;
		}
		set
		{
			EnsureWritable();
			modeCode = value;
		}
	}

	// Gets or sets the Detail property.
	public string Detail
	{
		get
		{
			return detail;
		}
		set
		{
			EnsureWritable();
			detail = value;
		}
	}

	// Converts the code to a security mode.
	// Param 'rc' - The mode code.
	// It returns the security mode.
	internal static SecurityMode ParseMode(string rc)
	{
		SecurityMode rc_ = default(SecurityMode);
		// The input is upper-cased with the invariant culture and compared ordinally against each
		// looked-up string. A match needs that string to equal the upper-cased input exactly.
		string code = rc.ToUpperInvariant();
		if(code == ResourceStrings2.Lookup(84361))
		{
			rc_ = SecurityMode.Basic;
		}
		else if(code == ResourceStrings2.Lookup(84257))
		{
			rc_ = SecurityMode.Digest;
		}
		else if(code == ResourceStrings2.Lookup(84193))
		{
			rc_ = SecurityMode.Ntlm;
		}
		else if(code == ResourceStrings2.Lookup(84196))
		{
			rc_ = SecurityMode.Kerberos;
		}
		else if(code == ResourceStrings2.Lookup(84071))
		{
			rc_ = SecurityMode.Negotiate;
		}
		else if(code == ResourceStrings2.Lookup(84027))
		{
			rc_ = SecurityMode.Unspecified;
		}
		else
		{
			// A code that matches none of the six strings maps to Anonymous, so Anonymous is the
			// fallback rather than Unspecified.
			rc_ = SecurityMode.Anonymous;
		}

		return rc_;
	}

	// Converts the security mode to its code.
	// Param 'rc' -  The security mode to convert.
	// It returns the mode code.
	internal static string FormatMode(SecurityMode rc)
	{
		string rc_ = "";
		// No case handles Anonymous and there is no default, so Anonymous or an undefined enum
		// value returns the initial empty string. ParseMode and FormatMode use different lookup
		// numbers, so a round trip through Mode relies on those strings matching after
		// upper-casing.
		switch(rc)
		{
			case SecurityMode.Basic:
				rc_ = ResourceStrings2.Lookup(85836);
				break;
			case SecurityMode.Digest:
				rc_ = ResourceStrings2.Lookup(85855);
				break;
			case SecurityMode.Ntlm:
				rc_ = ResourceStrings2.Lookup(85842);
				break;
			case SecurityMode.Kerberos:
				rc_ = ResourceStrings2.Lookup(85771);
				break;
			case SecurityMode.Negotiate:
				rc_ = ResourceStrings2.Lookup(85781);
				break;
			case SecurityMode.Unspecified:
				rc_ = ResourceStrings2.Lookup(85271);
				break;
		}

		return rc_;
	}

	// Converts the instance to XML.
	internal virtual System.Xml.XmlDocument ToXml()
	{
		// Create a XML document.
		System.Xml.XmlDocument X = XmlHelper.CreateDocument(ResourceStrings2.Lookup(85284));

		// Set the title.
		if(!string.IsNullOrEmpty(Title))
		{
			XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(85139), Title);
		}

		// Set the mode code value.
		if(!string.IsNullOrEmpty(ModeCode))
		{
			// An empty ModeCode, which FormatMode produces for Anonymous, leaves the mode element
			// out.
			XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(82400), ModeCode);
		}

		// Set the detail value.
		if(!string.IsNullOrEmpty(Detail))
		{
			// Detail gets the same parse-or-text handling as ParameterValue.Content, under its own
			// looked-up wrapper name. Markup stays as elements, and anything else becomes element
			// text.
			bool locIsGood = true;
			XmlDocument tmpDoc = new XmlDocument();
			tmpDoc.XmlResolver = null;
			try
			{
				tmpDoc.LoadXml(Detail);
			}
			catch
			{
				locIsGood = false;
			}
			if(locIsGood)
			{
				var param = XmlHelper.CreateDocument(ResourceStrings2.Lookup(82429));
				XmlHelper.AppendDocument(ref param, tmpDoc);
				XmlHelper.AppendDocument(ref X, param);
			}
			else
			{
				XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(82429), Detail);
			}
		}

		return X;
	}

	// Identifies a security mode.
	public enum SecurityMode
	{
		/// <summary>
		/// The values are set explicitly with Unspecified as 0, so default(SecurityMode), used to
		/// initialize rc_ in ParseMode, is Unspecified until a branch overwrites it.
		/// </summary>
		Unspecified = 0,

		Basic = 1,

		Digest = 2,

		Ntlm = 3,

		Kerberos = 4,

		Negotiate = 5,

		Anonymous = 6
	}
}

/// <summary>
/// Holds an index, a caption, a visibility flag and left, top and right positions. The six-argument
/// constructor assigns the fields directly, so it works whatever IsLocked is and skips
/// EnsureWritable.
/// </summary>
internal class WindowLayout : LockableBase
{
	private int index;

	private string caption = string.Empty;

	private bool isVisible;

	private int left;

	private int top;

	private int right;

	// The default constructor.
	public WindowLayout()
	{
	}

	// The overloaded constructor.
	public WindowLayout(int Index, string Caption, bool IsVisible, int Left, int Top, int Right)
	{
		index = Index;
		caption = Caption;
		isVisible = IsVisible;
		left = Left;
		top = Top;
		right = Right;
	}

	// The overloaded constructor.
	// Param 'Node' - The XmlNode to load settings from.
	internal WindowLayout(System.Xml.XmlNode Node)
	{
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(85298), ref this.index);
		XmlHelper.ReadText(Node, ResourceStrings2.Lookup(85164), ref this.caption, true);
		// The visibility flag is read with ReadBool. ToXml writes it with bool.ToString(), which
		// gives "True" or "False".
		XmlHelper.ReadBool(Node, ResourceStrings2.Lookup(113951), ref this.isVisible);
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(113913), ref this.left);
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(113728), ref this.top);
		XmlHelper.ReadInt(Node, ResourceStrings2.Lookup(113696), ref this.right);
	}

	// Gets or sets the Index property.
	public int Index
	{
		get
		{
			return index;
		}
		set
		{
			EnsureWritable();
			index = value;
		}
	}
	// Gets or sets the Caption property.
	public string Caption
	{
		get
		{
			return caption;
		}
		set
		{
			EnsureWritable();
			caption = value;
		}
	}


	// Gets or sets the IsVisible property.
	public bool IsVisible
	{
		get
		{
			return isVisible;
		}
		set
		{
			EnsureWritable();
			isVisible = value;
		}
	}

	// Gets or sets the Left property.
	public int Left
	{
		get
		{
			return left;
		}
		set
		{
			EnsureWritable();
			left = value;
		}
	}

	// Gets or sets the Top property.
	public int Top
	{
		get
		{
			return top;
		}
		set
		{
			EnsureWritable();
			top = value;
		}
	}

	// Gets or sets the Right property.
	public int Right
	{
		get
		{
			return right;
		}
		set
		{
			EnsureWritable();
			right = value;
		}
	}

	// Converts the instance to XML.
	internal virtual System.Xml.XmlDocument ToXml()
	{
		// Create a XML document.
		System.Xml.XmlDocument X = XmlHelper.CreateDocument(ResourceStrings2.Lookup(111503));

		// Come up with a container.
		if(index > 0)
		{
			// Every value is written only when the index is positive. With an index of 0 or below,
			// ToXml returns the root element alone. For example, new WindowLayout(0, "Main", true,
			// 10, 20, 300).ToXml() contains none of those values.
			XmlHelper.AppendIntElement(ref X, ResourceStrings2.Lookup(111460), index);

			if(!string.IsNullOrEmpty(caption))
			{
				XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(111297), caption);
			}

			// Visibility is written even when false, unlike the caption, which is skipped when
			// null or empty.
			XmlHelper.AppendElement(ref X, ResourceStrings2.Lookup(111341), isVisible.ToString());

			// The three positions are always written inside the positive-index branch, including
			// zero or negative coordinates.
			XmlHelper.AppendIntElement(ref X, ResourceStrings2.Lookup(109635), left);

			XmlHelper.AppendIntElement(ref X, ResourceStrings2.Lookup(107055), top);

			XmlHelper.AppendIntElement(ref X, ResourceStrings2.Lookup(106956), right);
		}

		return X;
	}
}
