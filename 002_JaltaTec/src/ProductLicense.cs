/*
 * Specializes RecordStore for one product. The constructor builds a KeyProtector, registers three
 * hardware inventory sources, makes sure a folder under common application data exists, adds a
 * record document there, and sets Channel to the assembly version. ValidateLicense runs a chain of
 * checks: timing, retention and id rules, then hardware item matches, date checks for trial and
 * enterprise keys, a write and verify when a newer record exists, and a final match count. Each
 * failing check leaves its result in Status. ProcessId serves as the serial, Website as the
 * activation code (valid at 8 characters), and Priority as the edition: 0, 1 or 2.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class ProductLicense : RecordStore
{
    private const int ReservedValue = 1;

    private static readonly string PrimaryKeyHead = Strings.GetString(31608);
    private static readonly string SecondaryKeyHead = Strings.GetString(30925);
    private static readonly string PrimaryKeyTail = Strings.GetString(31767);
    private static readonly string SecondaryKeyTail = Strings.GetString(31847);

    private string licenseFileName;
    private string licensePath;

    internal enum LicenseKind
    {
        Trial,
        Full
    }

    public ProductLicense(string libraryName, string licenseFile, string productName, string componentName, int quantity, string productId, string productKey, string recordFileName, LicenseKind kind)
        : base(new KeyProtector(PrimaryKeyHead + PrimaryKeyTail, SecondaryKeyHead + SecondaryKeyTail), true, true, quantity, "", new List<InventorySource>() { new NetworkAdapterSource(), new MachineNameCollector(), new DiskInventory() })
    {
        licenseFileName = licenseFile;

        Amount.Rank = quantity;

        var s = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + Strings.GetString(17204);
        // The folder is created if absent, so the record document added next has a parent
        // directory.
        if(!Directory.Exists(s))
        {
            Directory.CreateDirectory(s);
        }

        var protector = new KeyProtector(PrimaryKeyHead + PrimaryKeyTail, SecondaryKeyHead + SecondaryKeyTail);
        AddRecord(new PlainDocument(s + recordFileName, protector, true));

        // Channel is the full four-part assembly version string.
        Channel = GetType().Assembly.GetName().Version.ToString();

        // licensePath is built from a different folder string than s, and that folder is not
        // created here; ValidateLicense writes to licensePath.
        var l = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + Strings.GetString(17256);

        licensePath = l + licenseFile;
    }

    public string LicenseFileName
    {
        get { return licenseFileName; }
    }

    public string StatusMessage
    {
        get
        {
            // Codes 5000–5023 and the 9xxx codes each map to a message, with 5019 and 9203 sharing
            // one; any other code gets the default message.
            switch (Status.ErrorCode)
            {
                case 5000: return Strings.GetString(16538);
                case 5001: return Strings.GetString(16562);
                case 5002: return Strings.GetString(16479);
                case 5003: return Strings.GetString(16488);
                case 5004: return Strings.GetString(16823);
                case 5005: return Strings.GetString(16848);
                case 5006: return Strings.GetString(16699);
                case 5007: return Strings.GetString(16704);
                case 5008: return Strings.GetString(18119);
                case 5009: return Strings.GetString(17978);
                case 5010: return Strings.GetString(17984);
                case 5011: return Strings.GetString(18002);
                case 5012: return Strings.GetString(18041);
                case 5013: return Strings.GetString(18305);
                case 5014: return Strings.GetString(18344);
                case 5015: return Strings.GetString(18356);
                case 5016: return Strings.GetString(18396);
                case 5017: return Strings.GetString(18407);
                case 5018: return Strings.GetString(18188);
                case 5019: return Strings.GetString(18193);
                case 5020: return Strings.GetString(18209);
                case 5021: return Strings.GetString(18246);
                case 5022: return Strings.GetString(18259);
                case 5023: return Strings.GetString(18303);
                case 9001: return Strings.GetString(17564);
                case 9002: return Strings.GetString(17555);
                case 9003: return Strings.GetString(17596);
                case 9004: return Strings.GetString(17609);
                case 9005: return Strings.GetString(17627);
                case 9006: return Strings.GetString(17639);
                case 9007: return Strings.GetString(17649);
                case 9008: return Strings.GetString(17414);
                case 9100: return Strings.GetString(17450);
                case 9101: return Strings.GetString(17477);
                case 9102: return Strings.GetString(17490);
                case 9200: return Strings.GetString(17526);
                case 9201: return Strings.GetString(17823);
                case 9202: return Strings.GetString(17828);
                case 9203: return Strings.GetString(18193);
                case 9204: return Strings.GetString(17870);
                case 9205: return Strings.GetString(17902);
                case 9206: return Strings.GetString(17671);
                case 9300: return Strings.GetString(17696);
                case 9301: return Strings.GetString(17728);
                case 9400: return Strings.GetString(17772);
                default: return Strings.GetString(31370);
            }
        }
    }

    public bool IsTrial
    {
        // The same rule as ComponentLicense.IsTrialLicense, and the negation of HasLicenseKey.
        get { return ProcessId.Length == 0 && !(Website.Length == 8); }
    }

    public bool IsDateValid
    {
        get
        {
            var vf = DateTime.UtcNow;

            // This getter has a side effect: when today's UTC date is after ReviewDate, it sets
            // Status to code 9203.
            if (vf.Date.Subtract(ReviewDate.Date).TotalDays > 0)
            {
                Status = new ServiceException(9203);
                return true;
            }
            else
            {
                return true;
            }
        }
    }

    public bool HasLicenseKey
    {
        get { return ProcessId.Length > 0 || Website.Length == 8; }
    }

    public bool HasSerialNumber
    {
        get { return ProcessId.Length > 0; }
    }

    public bool HasActivationCode
    {
        get { return Website.Length == 8; }
    }

    public bool IsStandardLicense
    {
        // Priority 0, 1 and 2 select standard, pro and enterprise; any other priority matches none
        // of them.
        get { return HasLicenseKey && (Priority == 0); }
    }

    public bool IsProLicense
    {
        get { return HasLicenseKey && Priority == 1; }
    }

    public bool IsEnterpriseLicense
    {
        get { return HasLicenseKey && Priority == 2; }
    }

    public bool ValidateLicense()
    {
        // The three rules run in this order, and the first failure returns at once with its
        // LastResult as Status.
        CheckRule rule = new TimingRule();
        if (rule.Check() == false)
        {
            Status = rule.LastResult;
            return false;
        }

        rule = new RetentionRule(this);
        if (rule.Check() == false)
        {
            Status = rule.LastResult;
            return false;
        }

        rule = new IdRule(this, Version);
        if (rule.Check() == false)
        {
            Status = rule.LastResult;
            return false;
        }

        // A single ItemMatchRule is reused, with RequiredCount changed before each category. Each
        // matching category adds one to num, while a miss only records Status. If the first
        // category fails and the second matches, num is 1, validation continues, and Status still
        // holds the first failure.
        ItemMatchRule matchRule = new ItemMatchRule(ParsedFragmentList, ActiveFragmentList, 1);
        int num = 0;
        matchRule.RequiredCount = 1;
        if (matchRule.CheckMatches(Strings.GetString(31423)))
        {
            num++;
        }
        else
        {
            Status = matchRule.LastResult;
        }

        matchRule.RequiredCount = -1;
        if (matchRule.CheckMatches(Strings.GetString(31437)))
        {
            num++;
        }
        else
        {
            Status = matchRule.LastResult;
        }

        // The third category is checked only when a parsed item of that type exists, and only once
        // because of the break.
        foreach (InventoryItem item in ParsedFragmentList)
        {
            if (item.ItemType == Strings.GetString(31450))
            {
                matchRule.RequiredCount = -1;
                if (matchRule.CheckMatches(Strings.GetString(31450)))
                {
                    num++;
                }
                else
                {
                    Status = matchRule.LastResult;
                }

                break;
            }
        }

        if (num < 1)
        {
            return false;
        }

        // Only trial and enterprise keys go through these date checks; a current time earlier than
        // LastUpdated fails with code 9202.
        if (IsTrial || IsEnterpriseLicense)
        {
            if (DateTime.UtcNow < LastUpdated)
            {
                Status = new ServiceException(9202);
                return false;
            }

            if (DateTime.UtcNow.Date.Subtract(EndDate.Date).TotalDays < 0.0)
            {
                Status = new ServiceException(9202);
                return false;
            }

            if (DateTime.UtcNow.Date.Subtract(StartDate.Date).TotalDays < 0.0)
            {
                Status = new ServiceException(9301);
                return false;
            }
        }

        TimestampedDocument newest = TimestampedDocument.Newest(Records);
        // Only when the newest record is later than LastUpdated is it written to licensePath and
        // verified; a failure in either step returns false without setting Status here.
        if (newest.Timestamp > LastUpdated)
        {
            bool flag2 = WriteRecord(newest, licensePath);
            if (flag2 == false)
            {
                return false;
            }

            int verified, total;
            flag2 = Verify(out verified, out total);
            if (flag2 == false)
            {
                return false;
            }
        }

        // Reaching this point still fails with code 9400 unless MatchCount is at least one.
        if (MatchCount < 1)
        {
            Status = new ServiceException(9400);
            return false;
        }

        return true;
    }
}
