/*
 * Drives the license lifecycle against a floating license service and keeps the resulting
 * LicenseData. The operations share several pieces of state: the current Data, a file path guarded
 * by a FileLock, the encryption flags copied onto every call, and an inventory list gathered from
 * the sources. Data is null until a load or a successful call, and again after Reset. Each
 * operation has an overload that creates a new FloatingServiceTransport. All but VerifyCode reject
 * a null Data with 9208 and send Data.Product as the session token, and all but Activate go
 * through RunCall, which installs the service's LicenseData. Failures return false and set
 * LastError.
 */
using System;
using System.Collections.Generic;

internal class LicenseManager2 {
    private LicenseData licenseData;
    private KeyProtector context;
    private FileLock fileStore;
    private bool strictMode;
    private bool useEncryption = true;
    private bool requiresDecryption = true;
    private string filePath = string.Empty;
    private ServiceException lastError = new ServiceException(0);
    private List<InventorySource> sources = new List<InventorySource>();
    private List<InventoryItem> entries = new List<InventoryItem>();

    public LicenseManager2(KeyProtector Context, bool UseEncryption, bool RequiresDecryption, List<InventorySource> Sources, string FilePath, bool LoadExisting) {
        useEncryption = UseEncryption;
        requiresDecryption = RequiresDecryption;
        sources = Sources;
        filePath = FilePath;
        fileStore = new FileLock(FilePath);
        // Entries are collected once here; if a source changes later, RebuildEntries must be
        // called again before the next request. A null Sources list makes this throw.
        RebuildEntries();
        context = Context;
        // A file that loads with an error still leaves licenseData set, so Data is non-null but
        // holds default values while LastError carries the code.
        if (LoadExisting) {
            licenseData = new LicenseData(context, FilePath, UseEncryption, RequiresDecryption);
            if (licenseData.LastError.ErrorCode != 0) lastError = licenseData.LastError;
        }
    }
    private enum ErrorCode
    {
        None,
        Expired,
        Invalid,
        Tampered,
        Unknown,
    }

    public bool VerifyCode(int SessionNumber, string AccessKey) => VerifyCodeWithContext(SessionNumber, AccessKey, new FloatingServiceTransport());

    public bool VerifyCodeWithContext(int SessionNumber, string AccessKey, FloatingServiceTransport Transport) => VerifyCodeFully(SessionNumber, AccessKey, string.Empty, Transport);
    /// <summary>
    /// Unlike the other operations, this needs no existing Data. On success the service's
    /// LicenseData replaces the current one and, in strict mode with a file path set, is written to
    /// that path.
    /// </summary>
    public bool VerifyCodeFully(int SessionNumber, string AccessKey, string ExtraData, FloatingServiceTransport Transport) {
        OpenSessionCall call = new OpenSessionCall(Transport, context);
        call.SessionNumber = SessionNumber;
        call.AccessKey = AccessKey;
        call.ExtraData = ExtraData;
        if (Entries.Count > 0) call.RequestDocument = InventoryItem.BuildDocument(Entries);
        if (!RunCall(call)) return false;
        if (strictMode && !string.IsNullOrEmpty(filePath) && !Data.SaveDocument(filePath)) {
            lastError = Data.LastError;
            return false;
        }
        return true;
    }
    public bool ValidateOnline() => ValidateOnlineWith(new FloatingServiceTransport());
    public bool ValidateOnlineWith(FloatingServiceTransport Transport) {
        if (Data == null) {
            lastError = new ServiceException(9208);
            return false;
        }
        PollSessionCall call = new PollSessionCall(Transport, context);
        call.SessionToken = Data.Product;
        call.Reference = FilePath;
        // The file path reference is sent to the service only in strict mode.
        call.IncludeReference = strictMode;
        if (Entries.Count > 0) call.RequestDocument = InventoryItem.BuildDocument(Entries);
        if (!RunCall(call)) return false;
        // Data here is the response just installed by RunCall, so the save goes to the new
        // license's SavePath, not the one held before the call.
        if (strictMode && !string.IsNullOrEmpty(Data.SavePath) && !Data.SaveDocument(Data.SavePath)) {
            lastError = Data.LastError;
            return false;
        }
        return true;
    }
    public bool Activate() => ActivateWith(new FloatingServiceTransport());
    /// <summary>
    /// Runs a CloseSessionCall directly rather than through RunCall, so the response is not
    /// installed. On success Reset deletes the license file and clears Data, after which the other
    /// operations fail with 9208 until VerifyCode succeeds again.
    /// </summary>
    public bool ActivateWith(FloatingServiceTransport Transport) {
        if (Data == null) {
            lastError = new ServiceException(9208);
            return false;
        }
        CloseSessionCall call = new CloseSessionCall(Transport, context);
        call.SessionToken = Data.Product;
        call.UseEncryption = useEncryption;
        call.RequiresDecryption = requiresDecryption;
        if (call.RunRequest()) {
            Reset();
            return true;
        }
        lastError = call.LastError;
        return false;
    }
    public bool ConsumeCredits(decimal Amount) => ConsumeCreditsWith(Amount, new FloatingServiceTransport());
    public bool ConsumeCreditsWith(decimal Amount, FloatingServiceTransport Transport) {
        if (Data == null) {
            lastError = new ServiceException(9208);
            return false;
        }
        CheckoutSessionCall call = new CheckoutSessionCall(Transport, context);
        call.SessionToken = Data.Product;
        call.Reference = FilePath;
        call.Amount = Amount;
        if (Entries.Count > 0) call.RequestDocument = InventoryItem.BuildDocument(Entries);
        if (!RunCall(call)) return false;
        // This save happens regardless of strict mode; an empty SavePath in the response makes
        // SaveDocument fail with 9206 even though the call itself succeeded.
        if (!Data.SaveDocument(Data.SavePath)) {
            lastError = Data.LastError;
            return false;
        }
        // The store is locked only after a successful save, and only if a file exists at FilePath.
        PersistStore();
        return true;
    }
    public bool Deactivate() => DeactivateWith(new FloatingServiceTransport());
    public bool DeactivateWith(FloatingServiceTransport Transport) {
        if (Data == null) {
            lastError = new ServiceException(9208);
            return false;
        }
        // An unbound license needs no check-in, so this returns true without contacting the
        // service.
        if (!Data.IsBound) return true;
        CheckinSessionCall call = new CheckinSessionCall(Transport, context);
        call.SessionToken = Data.Product;
        call.Reference = Data.SavePath;
        call.IncludeReference = strictMode;
        if (Entries.Count > 0) call.RequestDocument = InventoryItem.BuildDocument(Entries);
        if (!RunCall(call)) return false;
        // The file at FilePath is removed before the strict-mode save, so if the response's
        // SavePath equals FilePath the file is written again.
        DeleteLicenseFile();
        if (strictMode && !string.IsNullOrEmpty(Data.SavePath) && !Data.SaveDocument(Data.SavePath)) {
            lastError = Data.LastError;
            return false;
        }
        return true;
    }
    public void RebuildEntries() {
        // Clearing first keeps repeated calls from accumulating; an item returned by several
        // sources is kept once per source.
        entries.Clear();
        foreach (var source in sources) {
            foreach (var item in source.GetItems()) entries.Add(item);
        }
    }
    public void Reset() {
        DeleteLicenseFile();
        licenseData = null;
    }
    public void PersistStore() {
        if (System.IO.File.Exists(FilePath)) Store.Lock();
    }
    public void ResetStore() => Store.Unlock();
    /// <summary>
    /// Unlocks first, then deletes; any delete exception is swallowed, so callers never learn that
    /// the file remained.
    /// </summary>
    public void DeleteLicenseFile() {
        ResetStore();
        try {
            if (System.IO.File.Exists(FilePath)) System.IO.File.Delete(FilePath);
        } catch (Exception) {
        }
    }
    public bool StrictMode {
        get => strictMode;
        set => strictMode = value;
    }
    public LicenseData Data {
        get => licenseData;
    }
    public string FilePath {
        get => filePath;
    }
    public FileLock Store {
        get => fileStore;
    }
    public ServiceException LastError {
        get => lastError;
    }
    public List<InventorySource> Sources {
        get => sources;
    }
    public List<InventoryItem> Entries {
        get => entries;
    }
    /// <summary>
    /// Copies the manager's flags onto the call so every request uses the same settings. On success
    /// the response replaces licenseData; on failure the previous Data is kept and only lastError
    /// changes.
    /// </summary>
    private bool RunCall(NetworkFloatingServiceCall Call) {
        Call.UseEncryption = useEncryption;
        Call.RequiresDecryption = requiresDecryption;
        if (Call.RunRequest()) {
            licenseData = Call.ResponseResult;
            return true;
        }
        lastError = Call.LastError;
        return false;
    }
}
