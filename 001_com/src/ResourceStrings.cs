/*
 * Supplies message strings from a resource set found through ResourceAnchor. Each
 * ResourceMessageNN getter passes a key and a default to GetResourceOrDefault. That method reads
 * the key through a ResourceManager built on first use and cached, and it returns the default only
 * when the stored text equals the key itself. FormatArgs and the FormatWith helpers then fill
 * {0}-style placeholders in such a text with string.Format. Lookup turns an int id into a short
 * token without touching the resource set. Apart from the cached manager, the class keeps no state
 * between calls.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Resources;
using System.Runtime.CompilerServices;

internal static class ResourceStrings
{
	/// <summary>
	/// Cached manager. It is null until the ResourceManager getter first runs, and that getter is
	/// the only code that assigns it.
	/// </summary>
	private static ResourceManager s_resourceManager;

	private static ResourceManager ResourceManager
	{
		get
		{
			// The ?? assignment creates the manager on the first access and returns the same
			// cached instance on every later access.
			return s_resourceManager ?? (s_resourceManager = new ResourceManager(ResourceType));
		}
	}

	internal static Type ResourceType
	{
		get
		{
			// ResourceManager(Type) looks for the .resources set named after this type's full name
			// in this type's assembly. Renaming ResourceAnchor or moving it to another namespace
			// or assembly changes which resources every getter below finds.
			return typeof(ResourceAnchor);
		}
	}

	/// <summary>
	/// The code's own strings are hidden; each id gives only a neutral token made from the id.
	/// </summary>
	internal static string Lookup(int id)
	{
		// The token is a hash sign followed by the id in decimal. For example, Lookup(77761) gives
		// "#77761" and Lookup(-5) gives "#-5". The id is not range-checked, and no resource is
		// read.
		return "#" + id;
	}

	private static bool UsingResourceKeys()
	{
		// Returns the constant false. FormatArgs and the three FormatWith helpers test it to
		// choose between joining their arguments and calling string.Format.
		return false;
	}

	internal static string GetResourceOrDefault(string key, string defaultStr)
	{
		// s stays null if GetString throws MissingManifestResourceException. That happens when no
		// resource set for ResourceAnchor exists for the current UI culture or its fallbacks.
		string s = null;
		try
		{
			// GetString(key) uses the current UI culture. It returns null when the set exists but
			// has no such key, and it throws ArgumentNullException for a null key, which this
			// catch does not handle.
			s = ResourceManager.GetString(key);
		}
		catch (MissingManifestResourceException) { }
		// The default replaces the value only when the stored text equals the key, compared
		// ordinally and case-sensitively. For example, key "Abc" stored as "Abc" yields the
		// default. A missing key or a missing resource set yields null, because key.Equals(null)
		// is false.
		if (defaultStr != null)
		{
			if (key.Equals(s, StringComparison.Ordinal))
			{
				return defaultStr;
			}
		}
		// Without a default, the stored value is returned unchanged, even when it equals the key.
		return s;
	}

	internal static string FormatArgs(string resourceFormat, params object[] args)
	{
		// A null args array, as in FormatArgs(fmt, null), returns the format untouched, with no
		// placeholder substitution. An empty array still goes through string.Format, which throws
		// FormatException if the format holds a placeholder such as {0}.
		if (args != null)
		{
			if (UsingResourceKeys())
			{
				return resourceFormat + string.Join(ResourceStrings2.Lookup(71690), args);
			}
			// Arguments fill placeholders by position. For example, string.Format("{0} of {1}", 3,
			// 7) gives "3 of 7".
			return string.Format(resourceFormat, args);
		}
		return resourceFormat;
	}

	internal static string FormatWithOne(string resourceFormat, object p1)
	{
		if (UsingResourceKeys())
		{
			return string.Join(ResourceStrings2.Lookup(71736), new object[] { resourceFormat, p1 });
		}
		// A null p1 is written as an empty string, so "Port {0}" with null gives "Port ". A
		// placeholder beyond {0} throws FormatException.
		return string.Format(resourceFormat, p1);
	}

	internal static string FormatWithTwo(string resourceFormat, object p1, object p2)
	{
		if (UsingResourceKeys())
		{
			return string.Join(ResourceStrings2.Lookup(70582), new object[] { resourceFormat, p1, p2 });
		}
		// Placeholders {0} and {1} take p1 and p2. An argument the format never mentions is
		// ignored, but {2} or higher throws FormatException.
		return string.Format(resourceFormat, p1, p2);
	}

	internal static string FormatWithThree(string resourceFormat, object p1, object p2, object p3)
	{
		if (UsingResourceKeys())
		{
			return string.Join(ResourceStrings2.Lookup(70470), new object[] { resourceFormat, p1, p2, p3 });
		}
		// Here {2} refers to p3. For example, "{0}.{1}.{2}" with 1, 2, 3 gives "1.2.3".
		return string.Format(resourceFormat, p1, p2, p3);
	}

	internal static string ResourceMessage01
	{
		get
		{
			// No property caches its result. Every access calls GetResourceOrDefault again, so the
			// text follows the UI culture current at the moment of the call.
			return GetResourceOrDefault(ResourceStrings2.Lookup(70429), ResourceStrings2.Lookup(70436));
		}
	}

	internal static string ResourceMessage02
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(70284), ResourceStrings2.Lookup(70314));
		}
	}

	internal static string ResourceMessage03
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(70218), ResourceStrings2.Lookup(70231));
		}
	}

	internal static string ResourceMessage04
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(70187), ResourceStrings2.Lookup(70087));
		}
	}

	internal static string ResourceMessage05
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(70114), ResourceStrings2.Lookup(70046));
		}
	}

	internal static string ResourceMessage06
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69989), ResourceStrings2.Lookup(69920));
		}
	}

	internal static string ResourceMessage07
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69848), ResourceStrings2.Lookup(69873));
		}
	}

	internal static string ResourceMessage08
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69705), ResourceStrings2.Lookup(71675));
		}
	}

	internal static string ResourceMessage09
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(67795), ResourceStrings2.Lookup(67754));
		}
	}

	internal static string ResourceMessage10
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(67685), ResourceStrings2.Lookup(67610));
		}
	}

	internal static string ResourceMessage11
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(67634), ResourceStrings2.Lookup(69607));
		}
	}

	internal static string ResourceMessage12
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69538), ResourceStrings2.Lookup(69442));
		}
	}

	internal static string ResourceMessage13
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69483), ResourceStrings2.Lookup(69380));
		}
	}

	internal static string ResourceMessage14
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69437), ResourceStrings2.Lookup(69341));
		}
	}

	internal static string ResourceMessage15
	{
		get
		{
			// The key and the default come from two separate Lookup ids. The default is returned
			// only when the resource table maps this key to itself.
			return GetResourceOrDefault(ResourceStrings2.Lookup(69258), ResourceStrings2.Lookup(69292));
		}
	}

	internal static string ResourceMessage16
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69195), ResourceStrings2.Lookup(69219));
		}
	}

	internal static string ResourceMessage17
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69172), ResourceStrings2.Lookup(69103));
		}
	}

	internal static string ResourceMessage18
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(69049), ResourceStrings2.Lookup(68950));
		}
	}

	internal static string ResourceMessage19
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(68876), ResourceStrings2.Lookup(68911));
		}
	}

	internal static string ResourceMessage20
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(68821), ResourceStrings2.Lookup(68742));
		}
	}

	internal static string ResourceMessage21
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(68613), ResourceStrings2.Lookup(68642));
		}
	}

	internal static string ResourceMessage22
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(66511), ResourceStrings2.Lookup(66534));
		}
	}

	internal static string ResourceMessage23
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(66460), ResourceStrings2.Lookup(66481));
		}
	}

	internal static string ResourceMessage24
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(66399), ResourceStrings2.Lookup(85421));
		}
	}

	internal static string ResourceMessage25
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(85314), ResourceStrings2.Lookup(85004));
		}
	}

	internal static string ResourceMessage26
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(85055), ResourceStrings2.Lookup(82862));
		}
	}

	internal static string ResourceMessage27
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(82774), ResourceStrings2.Lookup(82742));
		}
	}

	internal static string ResourceMessage28
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(82093), ResourceStrings2.Lookup(81967));
		}
	}

	internal static string ResourceMessage29
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(83951), ResourceStrings2.Lookup(83797));
		}
	}

	internal static string ResourceMessage30
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(83752), ResourceStrings2.Lookup(83605));
		}
	}

	internal static string ResourceMessage31
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(83327), ResourceStrings2.Lookup(83057));
		}
	}

	internal static string ResourceMessage32
	{
		get
		{
			// As with each getter in this list, callers can receive null here when the resource
			// set or the key is missing.
			return GetResourceOrDefault(ResourceStrings2.Lookup(82987), ResourceStrings2.Lookup(106623));
		}
	}

	internal static string ResourceMessage33
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(106527), ResourceStrings2.Lookup(108503));
		}
	}

	internal static string ResourceMessage34
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(108435), ResourceStrings2.Lookup(105049));
		}
	}

	internal static string ResourceMessage35
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(104969), ResourceStrings2.Lookup(104930));
		}
	}

	internal static string ResourceMessage36
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(103355), ResourceStrings2.Lookup(103262));
		}
	}

	internal static string ResourceMessage37
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(103281), ResourceStrings2.Lookup(100318));
		}
	}

	internal static string ResourceMessage38
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(131024), ResourceStrings2.Lookup(131056));
		}
	}

	internal static string ResourceMessage39
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130973), ResourceStrings2.Lookup(131004));
		}
	}

	internal static string ResourceMessage40
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130899), ResourceStrings2.Lookup(130942));
		}
	}

	internal static string ResourceMessage41
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130875), ResourceStrings2.Lookup(130783));
		}
	}

	internal static string ResourceMessage42
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130800), ResourceStrings2.Lookup(130730));
		}
	}

	internal static string ResourceMessage43
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130743), ResourceStrings2.Lookup(130570));
		}
	}

	internal static string ResourceMessage44
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130581), ResourceStrings2.Lookup(130509));
		}
	}

	internal static string ResourceMessage45
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130519), ResourceStrings2.Lookup(130433));
		}
	}

	internal static string ResourceMessage46
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130464), ResourceStrings2.Lookup(130368));
		}
	}

	internal static string ResourceMessage47
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130326), ResourceStrings2.Lookup(130362));
		}
	}

	internal static string ResourceMessage48
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(130243), ResourceStrings2.Lookup(130285));
		}
	}

	internal static string ResourceMessage49
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(126484), ResourceStrings2.Lookup(126514));
		}
	}

	internal static string ResourceMessage50
	{
		get
		{
			// GetResourceOrDefault catches only MissingManifestResourceException. Any other
			// exception, such as InvalidOperationException when the entry under the key is not a
			// string, reaches the caller of this getter.
			return GetResourceOrDefault(ResourceStrings2.Lookup(123717), ResourceStrings2.Lookup(123775));
		}
	}

	internal static string ResourceMessage51
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(123665), ResourceStrings2.Lookup(123597));
		}
	}

	internal static string ResourceMessage52
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(123638), ResourceStrings2.Lookup(123464));
		}
	}

	internal static string ResourceMessage53
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(123261), ResourceStrings2.Lookup(123141));
		}
	}

	internal static string ResourceMessage54
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(123079), ResourceStrings2.Lookup(123114));
		}
	}

	internal static string ResourceMessage55
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(123135), ResourceStrings2.Lookup(123031));
		}
	}

	internal static string ResourceMessage56
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(122985), ResourceStrings2.Lookup(123005));
		}
	}

	internal static string ResourceMessage57
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(122925), ResourceStrings2.Lookup(124718));
		}
	}

	internal static string ResourceMessage58
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124626), ResourceStrings2.Lookup(124660));
		}
	}

	internal static string ResourceMessage59
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124367), ResourceStrings2.Lookup(124411));
		}
	}

	internal static string ResourceMessage60
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124327), ResourceStrings2.Lookup(124224));
		}
	}

	internal static string ResourceMessage61
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124260), ResourceStrings2.Lookup(124161));
		}
	}

	internal static string ResourceMessage62
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124192), ResourceStrings2.Lookup(124214));
		}
	}

	internal static string ResourceMessage63
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124123), ResourceStrings2.Lookup(124141));
		}
	}

	internal static string ResourceMessage64
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124094), ResourceStrings2.Lookup(123971));
		}
	}

	internal static string ResourceMessage65
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(124026), ResourceStrings2.Lookup(123924));
		}
	}

	internal static string ResourceMessage66
	{
		get
		{
			// If this text is passed to FormatArgs or a FormatWith helper, any literal brace in it
			// must be doubled as {{ or }}, or string.Format throws FormatException.
			return GetResourceOrDefault(ResourceStrings2.Lookup(121807), ResourceStrings2.Lookup(121813));
		}
	}

	internal static string ResourceMessage67
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(121685), ResourceStrings2.Lookup(121611));
		}
	}

	internal static string ResourceMessage68
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(121513), ResourceStrings2.Lookup(121346));
		}
	}

	internal static string ResourceMessage69
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(120878), ResourceStrings2.Lookup(122864));
		}
	}

	internal static string ResourceMessage70
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(122695), ResourceStrings2.Lookup(119574));
		}
	}

	internal static string ResourceMessage71
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(119449), ResourceStrings2.Lookup(119446));
		}
	}

	internal static string ResourceMessage72
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(119367), ResourceStrings2.Lookup(119404));
		}
	}

	internal static string ResourceMessage73
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(119310), ResourceStrings2.Lookup(119328));
		}
	}

	internal static string ResourceMessage74
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(114956), ResourceStrings2.Lookup(145826));
		}
	}

	internal static string ResourceMessage75
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(143804), ResourceStrings2.Lookup(143720));
		}
	}

	internal static string ResourceMessage76
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(143728), ResourceStrings2.Lookup(143636));
		}
	}

	internal static string ResourceMessage77
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(143664), ResourceStrings2.Lookup(143559));
		}
	}

	internal static string ResourceMessage78
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(143603), ResourceStrings2.Lookup(142144));
		}
	}

	internal static string ResourceMessage79
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(142205), ResourceStrings2.Lookup(142111));
		}
	}

	internal static string ResourceMessage80
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(142025), ResourceStrings2.Lookup(142060));
		}
	}

	internal static string ResourceMessage81
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(140414), ResourceStrings2.Lookup(140292));
		}
	}

	internal static string ResourceMessage82
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(138195), ResourceStrings2.Lookup(138153));
		}
	}

	internal static string ResourceMessage83
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(138004), ResourceStrings2.Lookup(138047));
		}
	}

	internal static string ResourceMessage84
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(137976), ResourceStrings2.Lookup(137869));
		}
	}

	internal static string ResourceMessage85
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(137888), ResourceStrings2.Lookup(137804));
		}
	}

	internal static string ResourceMessage86
	{
		get
		{
			return GetResourceOrDefault(ResourceStrings2.Lookup(137809), ResourceStrings2.Lookup(139235));
		}
	}

	internal static string ResourceMessage87
	{
		get
		{
			// The last getter has the same shape as the others. A new message follows the same
			// pattern: a key id, a default id, and one call to GetResourceOrDefault.
			return GetResourceOrDefault(ResourceStrings2.Lookup(139100), ResourceStrings2.Lookup(139110));
		}
	}
}

/// <summary>
/// Anchor type of the resource set that ResourceStrings reads.
/// </summary>
internal sealed class ResourceAnchor
{
}
