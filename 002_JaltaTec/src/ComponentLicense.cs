/*
 * Defines a License whose key is a comma-separated string that must split into exactly 11 fields.
 * One constructor takes such a key directly. The others build the key from a type with either a
 * date range or serial, activation, sequence and level values. Each constructor throws
 * LicenseException unless the result splits into 11 fields. The properties read fixed positions: 0
 * the type, 1 the serial, 2 the activation code (which counts only at 8 characters), 3 the product
 * code, 4 and 5 the start and end dates, and 6 the level.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

internal class ComponentLicense : License
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ProductLicenseProvider provider;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string licenseKey;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string[] parts;

    internal ComponentLicense(ProductLicenseProvider licenseProvider, string key)
    {
        provider = licenseProvider;
        licenseKey = key;
        // Split keeps empty fields, so any key with exactly 10 commas passes, even ",,,,,,,,,,".
        parts = key.Split(',');
        if (parts.Length != 11)
            throw new LicenseException(licenseProvider.GetType(), (object)this, Strings.GetString(29003));
    }

    internal ComponentLicense(ProductLicenseProvider licenseProvider, Type type, DateTime startDate, DateTime endDate)
    {
        provider = licenseProvider;
        // Field 0 is type.ToString(); the joining strings must supply the rest of the commas, or
        // the check below throws.
        licenseKey = type.ToString() + Strings.GetString(30350) + startDate.ToString() + Strings.GetString(30371) + endDate.ToString() + Strings.GetString(30397);
        parts = licenseKey.Split(',');
        if (parts.Length != 11)
            throw new LicenseException(licenseProvider.GetType(), (object)this, Strings.GetString(30439));
    }

    internal ComponentLicense(ProductLicenseProvider licenseProvider, Type type, string serial, string activation, string sequence, int level)
    {
        provider = licenseProvider;
        licenseKey =
            type.ToString() + Strings.GetString(30451) + serial + Strings.GetString(30451) + activation + Strings.GetString(30451) + sequence + Strings.GetString(30267) + level.ToString() + Strings.GetString(30263);
        parts = licenseKey.Split(',');
        if (parts.Length != 11)
            throw new LicenseException(licenseProvider.GetType(), (object)this, Strings.GetString(30258));
    }

    public override string LicenseKey
    {
        get { return licenseKey; }
    }

    public string ProductCode
    {
        get { return parts[3]; }
    }

    public bool IsTrialLicense
    {
        // The exact negation of IsRegistered: no serial and an activation field whose length is
        // not 8.
        get { return parts[1].Length == 0 && !(parts[2].Length == 8); }
    }

    public bool IsRegistered
    {
        get { return parts[1].Length > 0 || parts[2].Length == 8; }
    }

    public bool HasSerial
    {
        get { return parts[1].Length > 0; }
    }

    public bool HasActivation
    {
        get { return parts[2].Length == 8; }
    }

    public bool IsStartDateReached
    {
        get
        {
            try
            {
                // DateTime.Parse uses the current culture; text it cannot parse makes the start
                // date count as not reached.
                var afu = DateTime.Parse(parts[4]);
                return DateTime.UtcNow >= afu;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }

    public bool IsExpired
    {
        get
        {
            try
            {
                var afu = DateTime.Parse(parts[5]);
                return DateTime.UtcNow >= afu;
            }
            catch (System.Exception)
            {
                // An unreadable end date counts as expired.
                return true;
            }
        }
    }

    public DateTime StartDate
    {
        // Unlike IsStartDateReached and IsExpired, these getters let a parse failure escape as an
        // exception.
        get { return DateTime.Parse(parts[4]); }
    }

    public DateTime EndDate
    {
        get { return DateTime.Parse(parts[5]); }
    }

    public int LicenseLevel
    {
        // Convert.ToInt32 throws FormatException for empty or non-numeric text in field 6.
        get { return Convert.ToInt32(parts[6]); }
    }

    public bool IsStandardEdition
    {
        // Compares field 6 as text, not through LicenseLevel, so a non-numeric level does not
        // throw here.
        get { return IsRegistered && parts[6] == Strings.GetString(30472); }
    }

    public bool IsProfessionalEdition
    {
        get { return IsRegistered && parts[6] == Strings.GetString(30514); }
    }

    public override void Dispose()
    {
    }
}
