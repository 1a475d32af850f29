/*
 * Acts as the LicenseProvider for the .NET component licensing model. At design time it loads and
 * validates a ProductLicense from a file, converts it into a ComponentLicense, and saves that key
 * in the LicenseContext for the type. At run time it reads the saved key from the context, or
 * failing that from an embedded resource of the entry assembly, and returns at once for a
 * registered standard edition. Otherwise it tries the license file, then falls back to the saved
 * key before throwing.
 */
using System;
using System.ComponentModel;
using System.IO;

internal class ProductLicenseProvider : LicenseProvider
{
    void CreateLicense(out ProductLicense license, Type type, object instance)
    {
        // Only LogixDevice is supported; any other type ends in the LicenseException at the
        // bottom.
        if (type == typeof(JaltaTec.DalveRa.AB.Logix.Net.LogixDevice))
        {
            license = new ProductLicense(Strings.GetString(30567), Strings.GetString(29869), Strings.GetString(29941), Strings.GetString(29714), 426904, Strings.GetString(30100), Strings.GetString(30157), Strings.GetString(29976), ProductLicense.LicenseKind.Trial);

            var licFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Strings.GetString(27283), license.LicenseFileName);
            if (!System.IO.File.Exists(licFile))
            {
                throw new LicenseException(type, instance, Strings.GetString(27391) + licFile + Strings.GetString(27148));
            }

            // A failed load reports the file path together with the license's own Status message.
            if(!license.LoadFile(licFile))
                throw new LicenseException(type, instance, Strings.GetString(27188) + licFile + Strings.GetString(27227) + license.Status.Message);

            return;
        }

        throw new LicenseException(type, instance, Strings.GetString(30020) + type.ToString());
    }

    bool IsValidLicenseKey(string key, Type type, object instance)
    {
        // A key passes when it has 11 fields and field 0 equals type.FullName, and either has a
        // serial, an 8-character activation code, or two parseable dates in fields 4 and 5.
        if (key == null)
            return false;
        var array = key.Split(',');
        if (array.Length != 11)
        {
            return false;
        }

        if (type.FullName != array[0])
        {
            return false;
        }

        if (array[1].Length > 0)
        {
            return true;
        }

        if (array[2].Length == 8)
            return true;
        try
        {
            var dateTime = DateTime.Parse(array[4]);
            var dateTime2 = DateTime.Parse(array[5]);
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the index of the occurrence-th separator, counting from 1, or -1 if there are fewer;
    /// for "a,b,c" with occurrence 2 it returns 3.
    /// </summary>
    private static int IndexOfNth(string text, char separator, int occurrence)
    {
        for (int i = 0, j = 0; i < text.Length; i++)
            if (text[i] == separator)
            {
                if (++j == occurrence)
                    return i;
            }
        return -1;
    }

    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
        if (context == null)
        {
            return null;
        }

        if (context.UsageMode == LicenseUsageMode.Designtime)
        {
            ProductLicense license = null;
            CreateLicense(out license, type, instance);
            // Design time has no fallback: a missing or invalid license throws with its Status
            // message.
            if (license == null) throw new LicenseException(type, instance, Strings.GetString(27527));
            if (!license.ValidateLicense())
            {
                throw new LicenseException(type, instance, license.Status.Message);
            }

            // Priority 1 and any priority other than 2 build the same key from serial, activation,
            // sequence and priority; priority 2 throws NotImplementedException.
            if (license.ProcessId.Length > 0 || license.Website.Length == 8)
            {
                if (license.Priority == 1)
                {
                    var bojj = new ComponentLicense(this, type, license.ProcessId, license.Website, license.Sequence.ToString(), license.Priority);
                    context.SetSavedLicenseKey(type, bojj.LicenseKey);
                    return bojj;
                }

                if (license.Priority == 2)
                {
                    throw new NotImplementedException(Strings.GetString(27473));
                }

                var bobj = new ComponentLicense(this, type, license.ProcessId, license.Website, license.Sequence.ToString(), license.Priority);
                context.SetSavedLicenseKey(type, bobj.LicenseKey);
                return bobj;
            }

            // The dated constructor takes a start and then an end, so EndDate fills the start
            // field and ReviewDate fills the end field.
            var boj = new ComponentLicense(this, type, license.EndDate, license.ReviewDate);
            context.SetSavedLicenseKey(type, boj.LicenseKey);
            return boj;
        }

        if (context.UsageMode == LicenseUsageMode.Runtime)
        {
            ComponentLicense boj2 = null;
            var savedLicenseKey = "";
            try
            {
                try
                {
                    savedLicenseKey = context.GetSavedLicenseKey(type, null);
                    // A null key is turned into NotSupportedException, so a null result and a
                    // context that cannot supply keys share the resource fallback.
                    if (savedLicenseKey == null)
                        throw new NotSupportedException(Strings.GetString(26828));
                }
                catch (NotSupportedException)
                {
                    var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
                    var manifestResourceNames = entryAssembly.GetManifestResourceNames();
                    if (manifestResourceNames != null && manifestResourceNames.Length > 0)
                    {
                        var num2 = Array.FindIndex(manifestResourceNames,
                            (Predicate<string>)(str3 =>
                                str3.EndsWith(Strings.GetString(27740), StringComparison.OrdinalIgnoreCase)));
                        if (num2 >= 0)
                        {
                            var name = manifestResourceNames[num2];
                            using (var manifestResourceStream = entryAssembly.GetManifestResourceStream(name))
                            {
                                using (var streamReader = new StreamReader(manifestResourceStream))
                                {
                                    var result = streamReader.ReadToEnd();
                                    var value = type.ToString();
                                    // The key starts at the last occurrence of the type name and
                                    // runs through the 10th comma. "T,a,b,c,d,e,f,g,h,i,x" is cut
                                    // to "T,a,...,i,", which splits into 11 fields with the last
                                    // one empty.
                                    var num = result.LastIndexOf(value);
                                    if (num >= 0)
                                    {
                                        var text = result.Substring(num);
                                        var num3 = IndexOfNth(text, ',', 10);
                                        if (num3 != -1)
                                        {
                                            savedLicenseKey = text.Substring(0, num3 + 1);
                                        }
                                    }
                                    else
                                    {
                                        // When no cut is made, or no matching resource exists,
                                        // savedLicenseKey keeps its earlier value: null after a
                                        // null saved key, or the empty string when the context
                                        // itself threw.
                                        savedLicenseKey = Strings.GetString(26743);
                                    }
                                }
                            }
                        }
                    }
                }

                if (savedLicenseKey != null)
                {
                    // A key that does not split into 11 fields throws LicenseException here; the
                    // catch below rethrows it, which ends GetLicense.
                    boj2 = new ComponentLicense(this, savedLicenseKey);
                    if (boj2 != null && boj2.IsRegistered)
                    {
                        // Only a registered standard-edition key returns at once; every other key
                        // is kept in boj2 for the fallback after the file check.
                        if (boj2.IsStandardEdition)
                        {
                            return boj2;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            ProductLicense license2 = null;
            // Any exception from loading or validating the file, including the LicenseException
            // for a failed validation, is discarded here, and control moves on to the saved-key
            // fallback.
            try
            {
                CreateLicense(out license2, type, instance);
                if (license2 != null)
                {
                    if (!license2.ValidateLicense())
                    {
                        throw new LicenseException(type, instance, license2.Status.Message);
                    }

                    if (license2.HasLicenseKey)
                    {
                        return new ComponentLicense(this, type, license2.ProcessId.ToString(), license2.Website, license2.Sequence.ToString(), license2.Priority);
                    }

                    return new ComponentLicense(this, type, license2.EndDate, license2.ReviewDate);
                }
            }
            catch (System.Exception)
            {
            }

            // A saved key whose start date has passed is returned whatever its edition.
            if (boj2 != null && boj2.IsStartDateReached)
                return boj2;
            if (boj2 != null)
            {
                if (boj2.IsTrialLicense)
                {
                    if (!boj2.IsStartDateReached)
                    {
                        throw new LicenseException(type, instance,
                            Strings.GetString(27016) + boj2.StartDate.ToString() +
                            Strings.GetString(28282) +
                            boj2.EndDate.ToString() + Strings.GetString(28617) + DateTime.UtcNow.ToString());
                    }

                    return boj2;
                }

                if (boj2.IsStandardEdition)
                    return boj2;
            }

            // Reached when no saved key exists and the license file gave no result.
            throw new LicenseException(type, instance, Strings.GetString(28633));
        }

        // Usage modes other than design time and run time get no license.
        return null;
    }
}
