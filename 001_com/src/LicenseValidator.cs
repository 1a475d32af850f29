/*
 * Checks the product license kept by the base document source. The constructor builds a key-store
 * session from four split key parts, adds a file-backed store under the common application data
 * folder, and works out the license path that ValidateLicense saves to. ValidateLicense runs fixed
 * checks in order and copies the error of a failing step into LastError. It then checks activation
 * keys and clock consistency, and may save the newest store and recheck everything. The status
 * properties are derived from Ticket, Remark and RetryCount, and StatusMessage turns LastError's
 * code into text.
 */
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Validates the product license and reports its status.
/// </summary>
internal sealed class LicenseValidator : DocumentSourceBase {

    private string baseName;
    private string licensePath;

    /// <summary>
    /// The four static key parts are static readonly fields, so they are initialized before this
    /// base call runs. The same concatenated key text feeds both this base session and the store
    /// session built below. The fragment providers are passed in a fixed order.
    /// </summary>
    public LicenseValidator(string productName, string baseName, string activationKey, string encryptionSalt, int version, string serialNumber, string ownerName, string licenseFileName, ActivationKind activationKind) : base(new KeyStoreSession(string.Concat(firstKeyStart, firstKeyEnd), string.Concat(secondKeyStart, secondKeyEnd)), true, true, version, "", new List<FragmentProvider>() {new FirstStep(), new ComputerNameSource(), new ThirdStep()}) {

        this.baseName = baseName;
        // AppVersion is a static setting, so constructing a second validator overwrites the value
        // for every instance.
        LicenseSettings.AppVersion = version;
        KeyStoreSession keySession = new KeyStoreSession(firstKeyStart + firstKeyEnd, secondKeyStart + secondKeyEnd);
        // The looked-up suffix is appended with no separator added, and licenseFileName is later
        // appended the same way, so any separators must come from those strings.
        string dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ResourceStrings2.Lookup(15280);
        // CreateDirectory also creates missing parent folders and does nothing if the folder
        // already exists, so the check only skips a redundant call.
        if (!Directory.Exists(dataDirectory)) {
            Directory.CreateDirectory(dataDirectory);
        }

        // This store joins Operations, which ValidateLicense later passes to
        // DocumentStore.SelectLatest.
        AddOperation(new FileDocumentStore(dataDirectory + licenseFileName, keySession, true));

        Label = GetType().Assembly.GetName().Version.ToString();

        string licenseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + ResourceStrings2.Lookup(14949);

        // This is a plain concatenation with no separator. The result is the target of SaveTo in
        // ValidateLicense.
        licensePath = licenseDirectory + baseName;
    }

    public string BaseName {
        get { 
            return baseName; 
        }
    }
    
    /// <summary>
    /// Returns the message for the last license error.
    /// </summary>
    public string StatusMessage {
        get {
            // Codes 5000–5023, 9001–9008, 9100–9102, 9200–9206, 9300–9301 and 9400 each map to a
            // looked-up text, and any other code gets the default text. Codes 5019 and 9203 look
            // up the same entry.
            switch (LastError.ErrorCode) {
            case 5000:
                return ResourceStrings2.Lookup(9697);
            case 5001:
                return ResourceStrings2.Lookup(9639);
            case 5002:
                return ResourceStrings2.Lookup(9419);
            case 5003:
                return ResourceStrings2.Lookup(9375);
            case 5004:
                return ResourceStrings2.Lookup(9376);
            case 5005:
                return ResourceStrings2.Lookup(8089);
            case 5006:
                return ResourceStrings2.Lookup(7959);
            case 5007:
                return ResourceStrings2.Lookup(7886);
            case 5008:
                return ResourceStrings2.Lookup(7921);
            case 5009:
                return ResourceStrings2.Lookup(7833);
            case 5010:
                return ResourceStrings2.Lookup(7864);
            case 5011:
                return ResourceStrings2.Lookup(7750);
            case 5012:
                return ResourceStrings2.Lookup(7789);
            case 5013:
                return ResourceStrings2.Lookup(7688);
            case 5014:
                return ResourceStrings2.Lookup(7699);
            case 5015:
                return ResourceStrings2.Lookup(7719);
            case 5016:
                return ResourceStrings2.Lookup(7631);
            case 5017:
                return ResourceStrings2.Lookup(7638);
            case 5018:
                return ResourceStrings2.Lookup(7679);
            case 5019:
                return ResourceStrings2.Lookup(7576);
            case 5020:
                return ResourceStrings2.Lookup(7592);
            case 5021:
                return ResourceStrings2.Lookup(7497);
            case 5022:
                return ResourceStrings2.Lookup(7514);
            case 5023:
                return ResourceStrings2.Lookup(7534);
            case 9001:
                return ResourceStrings2.Lookup(7461);
            case 9002:
                return ResourceStrings2.Lookup(4699);
            case 9003:
                return ResourceStrings2.Lookup(4160);
            case 9004:
                return ResourceStrings2.Lookup(4181);
            case 9005:
                return ResourceStrings2.Lookup(6030);
            case 9006:
                return ResourceStrings2.Lookup(6068);
            case 9007:
                return ResourceStrings2.Lookup(5540);
            case 9008:
                return ResourceStrings2.Lookup(228);
            case 9100:
                return ResourceStrings2.Lookup(8);
            case 9101:
                return ResourceStrings2.Lookup(1978);
            case 9102:
                return ResourceStrings2.Lookup(1824);
            case 9200:
                return ResourceStrings2.Lookup(1740);
            case 9201:
                return ResourceStrings2.Lookup(1288);
            case 9202:
                return ResourceStrings2.Lookup(1297);
            case 9203:
                return ResourceStrings2.Lookup(7576);
            case 9204:
                return ResourceStrings2.Lookup(1133);
            case 9205:
                return ResourceStrings2.Lookup(1037);
            case 9206:
                return ResourceStrings2.Lookup(31707);
            case 9300:
                return ResourceStrings2.Lookup(31364);
            case 9301:
                return ResourceStrings2.Lookup(31396);
            case 9400:
                return ResourceStrings2.Lookup(31304);
            default:
                return ResourceStrings2.Lookup(31342);
            }
        }
    }

    public bool IsUnlicensed {
        get {
            // This is the exact negation of IsLicensed. For example, an empty Ticket with a
            // 7-character Remark counts as unlicensed, while an 8-character Remark alone counts as
            // licensed.
            return (Ticket.Length == 0 && !(Remark.Length == 8));
        }
    }

    /// <summary>
    /// Sets the expiry error when the expiry date has passed.
    /// </summary>
    public bool IsExpiredByDate {
        get {
            // The comparison is by whole UTC days. An expiry day equal to today gives 0 and sets
            // no error, and an expiry day that is yesterday gives 1 and sets error 9203.
            DateTime myToday = DateTime.UtcNow;
            myToday = myToday.Date;
            double diffDays = myToday.Subtract(ExpiresAt.Date).TotalDays;

            if (diffDays > 0) {
                LastError = new ErrorInfo(9203);
                return true;
            }
            return true;
        }
    }

    public bool IsLicensed {
        get {
            return (Ticket.Length > 0 || Remark.Length == 8);
        }
    }

    public bool HasSerial {
        get {
            return Ticket.Length > 0;
        }
    }

    public bool HasActivationKey {
        get {
            return Remark.Length == 8;
        }
    }

    public bool IsFullLicense {
        get {
            // The license tier comes from RetryCount: 0 is full, 1 is standard and 2 is premium.
            // Any other count leaves all three tier flags false even when IsLicensed is true.
            return IsLicensed && RetryCount == 0;
        }
    }

    public bool IsStandardLicense {
        get {
            return IsLicensed && RetryCount == 1;
        }
    }

    public bool IsPremiumLicense {
        get {
            return IsLicensed && RetryCount == 2;
        }
    }

    /// <summary>
    /// License validation - This is where license rules will be defined.
    /// </summary>
    public bool ValidateLicense() {

        // Each check is built fresh and run in this order. The first failure stops validation with
        // that check's error.
        CheckBase check = new InitialCheck();

        if (!check.Validate()) {
            LastError = check.Error;
            return false;
        }

        check = new ModuleCheck(this);

        if (!check.Validate()) {
            LastError = check.Error;
            return false;
        }

        check = new ProductCheck(this, ChannelId2);

        if (!check.Validate()) {
            LastError = check.Error;
            return false;
        }

        // One ActivationCheck is reused, and Attempts is set before each ValidateKey call. Every
        // failure overwrites LastError, but validation only stops if no key passed. If the first
        // key passes and the second fails, passedCount is 1, validation continues, and LastError
        // still holds the second failure.
        ActivationCheck activation = new ActivationCheck(Elements, SelectedElements, 1);
        int passedCount = 0;

        activation.Attempts = 1;
        if (activation.ValidateKey(ResourceStrings2.Lookup(31275))) {
            passedCount++;
        } else {
            LastError = activation.Error;
        }

        activation.Attempts = -1;
        if (activation.ValidateKey(ResourceStrings2.Lookup(31215))) {
            passedCount++;
        } else {
            LastError = activation.Error;
        }

        // The third key is only tried when some entry's KeyType matches. The loop breaks after the
        // first match whether or not it passes, so at most one extra check runs.
        foreach (LicenseEntry entry in Elements) {
            if (entry.KeyType == ResourceStrings2.Lookup(31061)) {
                activation.Attempts = -1;
                if (activation.ValidateKey(ResourceStrings2.Lookup(31061))) {
                    passedCount++;
                    break;
                } else {
                    LastError = activation.Error;
                    break;
                }
            }
        }

        if (passedCount < 1) {
            return false;
        }
        DateTime nextDay;

        // Only unlicensed or premium states get these clock checks. Each one fails if a stored
        // time lies in the future: LastUpdated is compared to the full current time, and UpdatedAt
        // and CreatedAt by whole days. For example, an UpdatedAt of tomorrow gives -1 days and
        // error 9202.
        if (IsUnlicensed || IsPremiumLicense) {
            if (DateTime.UtcNow < LastUpdated) {
                LastError = new ErrorInfo(9202);
                return false;
            }
            nextDay = DateTime.UtcNow;
            nextDay = nextDay.Date;
            if (nextDay.Subtract(UpdatedAt.Date).TotalDays < 0) {
                LastError = new ErrorInfo(9202);
                return false;
            }

            nextDay = DateTime.UtcNow;
            nextDay = nextDay.Date;
            if (nextDay.Subtract(CreatedAt.Date).TotalDays < 0) {
                LastError = new ErrorInfo(9301);
                return false;
            }
        }

        DocumentStore latest = DocumentStore.SelectLatest(Operations);

        // Only when the newest store is more recent than LastUpdated is it saved to licensePath
        // and every check rerun. A failure in either step ends validation.
        if (latest.Timestamp > LastUpdated) {
            if (!SaveTo(latest, licensePath)) {
                return false;
            }

            int checkedCount;
            int failedCount;

            if (!CheckAll(out checkedCount, out failedCount)) {
                return false;
            }
        }

        // This is reached whether or not a save happened. SharedCount must be at least 1,
        // otherwise error 9400 is set.
        if (SharedCount < 1) {
            LastError = new ErrorInfo(9400);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each key is split into a start and an end part, which the constructor joins as start plus
    /// end.
    /// </summary>
    private static readonly string firstKeyStart = ResourceStrings2.Lookup(30937);
    private static readonly string secondKeyStart = ResourceStrings2.Lookup(30854);
    private static readonly string firstKeyEnd = ResourceStrings2.Lookup(31846);
    private static readonly string secondKeyEnd = ResourceStrings2.Lookup(31760);

    internal enum ActivationKind : int {
        Inactive = 0,
        Active = 1,
    }
}
