/*
 * Decides whether the manager's current license may be used. The item-match rule must pass, the
 * last check may not lie more than OfflineMinutes ahead of now, the expiry must not have passed,
 * and a bound license must belong to the manager's file. The first failing test sets lastResult
 * and returns false, and Manager.Data is read on every Check, so it must not be null.
 */
using System;
using System.Collections.Generic;

internal class LicenseValidator : CheckRule {
    private LicenseManager2 manager;
    private bool checkBound = true;
    private ItemMatchRule options = new ItemMatchRule();
    private double offlineMinutes = 10d;

    /// <summary>
    /// Options.Items points at the Features list of the Data present now; if a later call replaces
    /// Manager.Data, this rule keeps checking the old list.
    /// </summary>
    public LicenseValidator(LicenseManager2 LicenseManager) {
        Manager = LicenseManager;
        Options.RequiredCount = -1;
        Options.Items = Manager.Data.Features;
        Options.ExpectedItems = Manager.Entries;
    }
    public LicenseValidator(LicenseManager2 LicenseManager, ItemMatchRule Rule) {
        manager = LicenseManager;
        options = Rule;
    }
    public LicenseValidator(LicenseManager2 LicenseManager, bool InheritEntries, int AccessLevel, bool VerifyBound) {
        Manager = LicenseManager;
        checkBound = VerifyBound;
        if (InheritEntries) {
            Options.RequiredCount = -1;
            Options.Items = Manager.Data.Features;
            Options.ExpectedItems = Manager.Entries;
        } else {
            Options.RequiredCount = 0;
            Options.Items = new List<InventoryItem>();
            Options.ExpectedItems = new List<InventoryItem>();
        }
    }
    public override bool Check() {
        if (Options != null && !Options.Check()) {
            lastResult = ((CheckRule)Options).LastResult;
            return false;
        }
        //Last check lies too far in the future
        if ((int)DateTime.UtcNow.Subtract(Manager.Data.LastChecked).TotalMinutes < -1 * offlineMinutes) {
            lastResult = new ServiceException(9202);
            return false;
        }
        //License has expired
        if ((int)Manager.Data.ExpiresOn.Subtract(DateTime.UtcNow).TotalMinutes < 0) {
            lastResult = new ServiceException(9203);
            return false;
        }
        //Bound license belongs to another file
        if (checkBound && Manager.Data.IsBound && Manager.FilePath != Manager.Data.SavePath) {
            lastResult = new ServiceException(9207);
            return false;
        }
        return true;
    }
    #region Properties
    public bool CheckBound {
        get => checkBound;
        set => checkBound = value;
    }

    public LicenseManager2 Manager {
        get => manager;
        set => manager = value;
    }

    public ItemMatchRule Options {
        get => options;
        set => options = value;
    }

    public double OfflineMinutes {
        get => offlineMinutes;
        set => offlineMinutes = value;
    }
    #endregion

    #region Enumerations
    public enum ValidationStatus {
        Valid,
        Stale,
        Expired
    }
    #endregion
}
