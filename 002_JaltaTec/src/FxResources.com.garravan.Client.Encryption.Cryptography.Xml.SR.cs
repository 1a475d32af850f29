/*
 * Supplies message text from an embedded resource set located through ResourceAnchor, with a
 * fallback text for each message. Each ResourceTextNN property gets a key and a fallback from
 * Strings.GetString by index and passes both to GetResourceString, which asks a lazily created
 * ResourceManager for the key. The FormatMessage methods then fill placeholders in a fetched text
 * with arguments from the call site. The resource manager is the only shared state; it is created
 * on first use and every later lookup reuses it.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

internal static class ResourceStrings
{
    private const string ResourceName = "FxResources.com.garravan.Client.Encryption.Cryptography.Xml.SR";
    /// <summary>
    /// Cached manager; null until ResourceManagerInstance is first read.
    /// </summary>
    private static ResourceManager resourceManager;

    private static ResourceManager ResourceManagerInstance
    {
        // Creates the manager on first access from ResourceType, so that type's assembly and full
        // name decide which embedded resource set is searched; later reads return the same
        // instance.
        get => resourceManager ?? (resourceManager = new ResourceManager(ResourceType));
    }

    /// <summary>
    /// Returns false, which sends each FormatMessage method to string.Format; a true value would
    /// make them append the arguments to the raw format text with a separator instead of
    /// substituting placeholders.
    /// </summary>
    private static bool UseResourceKeys() => false;

    /// <summary>
    /// Looks up resourceKey and returns the stored text. The supplied default replaces the result
    /// only when the stored value equals the key itself. If the lookup finds nothing or the
    /// manifest is missing, null is returned even when a default is given, because null never
    /// equals the key.
    /// </summary>
    internal static string GetResourceString(string resourceKey, string defaultString)
    {
        string resourceString = null;
        try
        {
            // ResourceManager.GetString returns null for an absent key and uses the current UI
            // culture. A missing manifest throws, the exception is swallowed below, and the result
            // stays null.
            resourceString = ResourceManagerInstance.GetString(resourceKey);
        }
        catch (MissingManifestResourceException)
        {
        }

        // Example with key K and default D: a stored value of K yields D, a stored value of X
        // yields X, and no stored value yields null. A null default skips the comparison, and the
        // stored value is returned as is.
        if (!(defaultString is null))
            if (resourceKey.Equals(resourceString, StringComparison.Ordinal))
                return defaultString;
        return resourceString;
    }

    /// <summary>
    /// Formats resourceFormat with any number of arguments. A null args array returns the format
    /// text unchanged, placeholders included. Example: ("{0}-{1}", 3, 4) gives "3-4". string.Format
    /// throws FormatException when a placeholder index is at or beyond the argument count.
    /// </summary>
    internal static string FormatMessageArray(string resourceFormat, params object[] args)
    {
        if (args != null)
        {
            if (UseResourceKeys())
                return resourceFormat + string.Join(Strings.GetString(14695), args);
            return string.Format(resourceFormat, args);
        }

        return resourceFormat;
    }

    /// <summary>
    /// Single-argument form: string.Format writes a null arg1 as an empty string. Example: ("Tag
    /// {0} missing", "X") yields "Tag X missing".
    /// </summary>
    internal static string FormatMessage1(string resourceFormat, object arg1)
    {
        if (UseResourceKeys())
            return string.Join(Strings.GetString(14688), new[] { resourceFormat, arg1 });
        return string.Format(resourceFormat, arg1);
    }

    /// <summary>
    /// Two-argument form. Arguments map to {0} and {1} in order, following the same rules as
    /// FormatMessage1.
    /// </summary>
    internal static string FormatMessage2(string resourceFormat, object arg1, object arg2)
    {
        if (UseResourceKeys())
            return string.Join(Strings.GetString(14717), new[] { resourceFormat, arg1, arg2 });
        return string.Format(resourceFormat, arg1, arg2);
    }

    /// <summary>
    /// The text stored under a key must use no placeholder above {2} here. A higher index makes
    /// string.Format throw, so each message must be paired with the overload that matches its
    /// placeholders.
    /// </summary>
    internal static string FormatMessage3(string resourceFormat, object arg1, object arg2, object arg3)
    {
        if (UseResourceKeys())
            return string.Join(Strings.GetString(14718), new[] { resourceFormat, arg1, arg2, arg3 });
        return string.Format(resourceFormat, arg1, arg2, arg3);
    }

    internal static string ResourceText01
    {
        // Each message property has this shape: one index for the resource key and one for the
        // fallback text, both resolved through Strings.GetString on every read. Only the
        // ResourceManager is cached; the resulting text is not.
        get => GetResourceString(Strings.GetString(14715), Strings.GetString(16002));
    }

    internal static string ResourceText02
    {
        // The index pair selects the message, not the property's position or number. Moving or
        // renaming a property does not change the text it returns.
        get => GetResourceString(Strings.GetString(16106), Strings.GetString(16112));
    }

    internal static string ResourceText03
    {
        get => GetResourceString(Strings.GetString(15888), Strings.GetString(15925));
    }

    internal static string ResourceText04
    {
        get => GetResourceString(Strings.GetString(15985), Strings.GetString(16274));
    }

    internal static string ResourceText05
    {
        get => GetResourceString(Strings.GetString(16312), Strings.GetString(16364));
    }

    internal static string ResourceText06
    {
        get => GetResourceString(Strings.GetString(16187), Strings.GetString(16236));
    }

    internal static string ResourceText07
    {
        get => GetResourceString(Strings.GetString(15492), Strings.GetString(15549));
    }

    internal static string ResourceText08
    {
        get => GetResourceString(Strings.GetString(15614), Strings.GetString(15384));
    }

    internal static string ResourceText09
    {
        get => GetResourceString(Strings.GetString(15422), Strings.GetString(15444));
    }

    internal static string ResourceText10
    {
        get => GetResourceString(Strings.GetString(15791), Strings.GetString(15818));
    }

    internal static string ResourceText11
    {
        get => GetResourceString(Strings.GetString(15842), Strings.GetString(15663));
    }

    internal static string ResourceText12
    {
        get => GetResourceString(Strings.GetString(15698), Strings.GetString(15730));
    }

    internal static string ResourceText13
    {
        get => GetResourceString(Strings.GetString(12955), Strings.GetString(13004));
    }

    internal static string ResourceText14
    {
        get => GetResourceString(Strings.GetString(13029), Strings.GetString(12805));
    }

    internal static string ResourceText15
    {
        get => GetResourceString(Strings.GetString(12858), Strings.GetString(12884));
    }

    internal static string ResourceText16
    {
        get => GetResourceString(Strings.GetString(12923), Strings.GetString(13203));
    }

    internal static string ResourceText17
    {
        get => GetResourceString(Strings.GetString(13308), Strings.GetString(13115));
    }

    internal static string ResourceText18
    {
        get => GetResourceString(Strings.GetString(12429), Strings.GetString(12450));
    }

    internal static string ResourceText19
    {
        get => GetResourceString(Strings.GetString(12504), Strings.GetString(12539));
    }

    internal static string ResourceText20
    {
        get => GetResourceString(Strings.GetString(12321), Strings.GetString(12358));
    }

    internal static string ResourceText21
    {
        get => GetResourceString(Strings.GetString(12699), Strings.GetString(12728));
    }

    internal static string ResourceText22
    {
        get => GetResourceString(Strings.GetString(12765), Strings.GetString(12799));
    }

    internal static string ResourceText23
    {
        get => GetResourceString(Strings.GetString(12565), Strings.GetString(13959));
    }

    internal static string ResourceText24
    {
        get => GetResourceString(Strings.GetString(13989), Strings.GetString(14019));
    }

    internal static string ResourceText25
    {
        get => GetResourceString(Strings.GetString(14072), Strings.GetString(13846));
    }

    internal static string ResourceText26
    {
        get => GetResourceString(Strings.GetString(13903), Strings.GetString(13947));
    }

    internal static string ResourceText27
    {
        get => GetResourceString(Strings.GetString(14243), Strings.GetString(14293));
    }

    internal static string ResourceText28
    {
        get => GetResourceString(Strings.GetString(14089), Strings.GetString(14118));
    }

    internal static string ResourceText29
    {
        get => GetResourceString(Strings.GetString(14182), Strings.GetString(13460));
    }

    internal static string ResourceText30
    {
        get => GetResourceString(Strings.GetString(13523), Strings.GetString(13315));
    }

    internal static string ResourceText31
    {
        get => GetResourceString(Strings.GetString(13395), Strings.GetString(13703));
    }

    internal static string ResourceText32
    {
        get => GetResourceString(Strings.GetString(13753), Strings.GetString(13776));
    }

    internal static string ResourceText33
    {
        get => GetResourceString(Strings.GetString(13808), Strings.GetString(13608));
    }

    internal static string ResourceText34
    {
        get => GetResourceString(Strings.GetString(13639), Strings.GetString(13667));
    }

    internal static string ResourceText35
    {
        get => GetResourceString(Strings.GetString(10882), Strings.GetString(10929));
    }

    internal static string ResourceText36
    {
        get => GetResourceString(Strings.GetString(10982), Strings.GetString(10781));
    }

    internal static string ResourceText37
    {
        get => GetResourceString(Strings.GetString(10812), Strings.GetString(10846));
    }

    internal static string ResourceText38
    {
        get => GetResourceString(Strings.GetString(10870), Strings.GetString(11158));
    }

    internal static string ResourceText39
    {
        get => GetResourceString(Strings.GetString(11195), Strings.GetString(11226));
    }

    internal static string ResourceText40
    {
        get => GetResourceString(Strings.GetString(11249), Strings.GetString(11028));
    }

    internal static string ResourceText41
    {
        get => GetResourceString(Strings.GetString(11097), Strings.GetString(11125));
    }

    internal static string ResourceText42
    {
        get => GetResourceString(Strings.GetString(10390), Strings.GetString(10460));
    }

    internal static string ResourceText43
    {
        get => GetResourceString(Strings.GetString(10465), Strings.GetString(10242));
    }

    internal static string ResourceText44
    {
        get => GetResourceString(Strings.GetString(10277), Strings.GetString(10305));
    }

    internal static string ResourceText45
    {
        get => GetResourceString(Strings.GetString(10347), Strings.GetString(10653));
    }

    internal static string ResourceText46
    {
        get => GetResourceString(Strings.GetString(10684), Strings.GetString(10694));
    }

    internal static string ResourceText47
    {
        get => GetResourceString(Strings.GetString(10742), Strings.GetString(10498));
    }

    internal static string ResourceText48
    {
        get => GetResourceString(Strings.GetString(10539), Strings.GetString(10573));
    }

    internal static string ResourceText49
    {
        get => GetResourceString(Strings.GetString(10614), Strings.GetString(11924));
    }

    internal static string ResourceText50
    {
        get => GetResourceString(Strings.GetString(11959), Strings.GetString(11988));
    }

    internal static string ResourceText51
    {
        get => GetResourceString(Strings.GetString(12022), Strings.GetString(11779));
    }

    internal static string ResourceText52
    {
        get => GetResourceString(Strings.GetString(11844), Strings.GetString(11883));
    }

    internal static string ResourceText53
    {
        get => GetResourceString(Strings.GetString(12198), Strings.GetString(12238));
    }

    internal static string ResourceText54
    {
        get => GetResourceString(Strings.GetString(12256), Strings.GetString(12047));
    }

    internal static string ResourceText55
    {
        get => GetResourceString(Strings.GetString(12056), Strings.GetString(12067));
    }

    internal static string ResourceText56
    {
        get => GetResourceString(Strings.GetString(12157), Strings.GetString(11401));
    }

    internal static string ResourceText57
    {
        get => GetResourceString(Strings.GetString(11449), Strings.GetString(11486));
    }

    internal static string ResourceText58
    {
        get => GetResourceString(Strings.GetString(11506), Strings.GetString(11308));
    }

    internal static string ResourceText59
    {
        get => GetResourceString(Strings.GetString(11336), Strings.GetString(11358));
    }

    internal static string ResourceText60
    {
        get => GetResourceString(Strings.GetString(11650), Strings.GetString(11687));
    }

    internal static string ResourceText61
    {
        get => GetResourceString(Strings.GetString(11715), Strings.GetString(11754));
    }

    internal static string ResourceText62
    {
        get => GetResourceString(Strings.GetString(11525), Strings.GetString(11539));
    }

    internal static string ResourceText63
    {
        get => GetResourceString(Strings.GetString(11580), Strings.GetString(11598));
    }

    internal static string ResourceText64
    {
        // ResourceManager.GetString picks the culture from the current UI culture. The same
        // property can therefore return different text on threads with different UI cultures.
        get => GetResourceString(Strings.GetString(8859), Strings.GetString(8868));
    }

    internal static string ResourceText65
    {
        get => GetResourceString(Strings.GetString(8927), Strings.GetString(8936));
    }

    internal static string ResourceText66
    {
        get => GetResourceString(Strings.GetString(8707), Strings.GetString(8745));
    }

    internal static string ResourceText67
    {
        get => GetResourceString(Strings.GetString(9129), Strings.GetString(9145));
    }

    internal static string ResourceText68
    {
        get => GetResourceString(Strings.GetString(9191), Strings.GetString(9202));
    }

    internal static string ResourceText69
    {
        get => GetResourceString(Strings.GetString(9050), Strings.GetString(9077));
    }

    internal static string ResourceText70
    {
        get => GetResourceString(Strings.GetString(8337), Strings.GetString(8368));
    }

    internal static string ResourceText71
    {
        get => GetResourceString(Strings.GetString(8209), Strings.GetString(8230));
    }

    internal static string ResourceText72
    {
        get => GetResourceString(Strings.GetString(8279), Strings.GetString(8316));
    }

    internal static string ResourceText73
    {
        get => GetResourceString(Strings.GetString(8606), Strings.GetString(8632));
    }

    internal static string ResourceText74
    {
        get => GetResourceString(Strings.GetString(8653), Strings.GetString(8687));
    }

    internal static string ResourceText75
    {
        get => GetResourceString(Strings.GetString(8672), Strings.GetString(8451));
    }

    internal static string ResourceText76
    {
        get => GetResourceString(Strings.GetString(8491), Strings.GetString(8519));
    }

    internal static string ResourceText77
    {
        get => GetResourceString(Strings.GetString(8555), Strings.GetString(8566));
    }

    internal static string ResourceText78
    {
        get => GetResourceString(Strings.GetString(9898), Strings.GetString(9905));
    }

    internal static string ResourceText79
    {
        get => GetResourceString(Strings.GetString(9962), Strings.GetString(9732));
    }

    internal static string ResourceText80
    {
        get => GetResourceString(Strings.GetString(9790), Strings.GetString(9813));
    }

    internal static string ResourceText81
    {
        get => GetResourceString(Strings.GetString(10123), Strings.GetString(10135));
    }

    internal static string ResourceText82
    {
        get => GetResourceString(Strings.GetString(10200), Strings.GetString(10233));
    }

    internal static string ResourceText83
    {
        get => GetResourceString(Strings.GetString(10108), Strings.GetString(9351));
    }

    internal static string ResourceText84
    {
        get => GetResourceString(Strings.GetString(9394), Strings.GetString(9439));
    }

    internal static string ResourceText85
    {
        get => GetResourceString(Strings.GetString(9466), Strings.GetString(9217));
    }

    internal static string ResourceText86
    {
        get => GetResourceString(Strings.GetString(9234), Strings.GetString(9270));
    }

    internal static string ResourceText87
    {
        // Like the others, this returns null rather than its fallback when the resource set cannot
        // be found. Callers that format or concatenate the result must allow for null.
        get => GetResourceString(Strings.GetString(9643), Strings.GetString(9675));
    }

    /// <summary>
    /// The anchor type's assembly and full name locate the embedded resources. Renaming the anchor
    /// class or moving it to another namespace changes which resource set the manager searches.
    /// </summary>
    internal static Type ResourceType
    {
        get => typeof(ResourceAnchor);
    }
}

/// <summary>
/// Anchor type of the resource set that ResourceStrings reads.
/// </summary>
internal sealed class ResourceAnchor
{
}
