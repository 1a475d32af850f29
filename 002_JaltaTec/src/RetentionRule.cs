/*
 * Decides whether a RecordStore's records are acceptable. CountValidRecords reads each record,
 * rewrites some unreadable ones from the newest record, and reports how many are valid. Check then
 * rejects a future LastUpdated, may reload the store from a newer record, and applies MinimumCount
 * to the valid count. Its failure code comes either from the counting step or from these checks.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal class RetentionRule : CheckRule
{
    public const int NoLimit = -1;

    private RecordStore store;

    private bool backupEnabled = true;

    private string backupPath = "";

    /// <summary>
    /// NoLimit (-1) requires every record to be valid, a positive value is the least number of
    /// valid records, and 0 also allows an empty store.
    /// </summary>
    private int minimumCount = -1;

    /// <summary>
    /// When true, records whose Read fails with 9200 are rewritten from the newest record and read
    /// again.
    /// </summary>
    private bool keepUnknown = true;


    public RetentionRule(RecordStore subscription)
    {
        this.store = subscription;
    }

    public bool BackupEnabled
    {
        get
        {
            return backupEnabled;
        }
        set
        {
            backupEnabled = value;
        }
    }

    public string BackupPath
    {
        get
        {
            return backupPath;
        }
        set
        {
            backupPath = value;
        }
    }

    public int MinimumCount
    {
        get
        {
            return minimumCount;
        }
        set
        {
            minimumCount = value;
        }
    }

    public bool KeepUnknown
    {
        get
        {
            return keepUnknown;
        }
        set
        {
            keepUnknown = value;
        }
    }

    public override bool Check()
    {
        if (0 == store.Records.Count)
        {
            if (0 == minimumCount)
                return true;  // A minimum of 0 allows for no records

            lastResult = new ServiceException(9204);  // No records to validate against
            return false;
        }

        int registered = 0;
        int validated = 0;
        bool isWrittenRequired = false;
        int rid = 0;
        int regid = 0;

        isWrittenRequired = this.CountValidRecords(out rid, out regid);

        // The counting result is held aside so the time and backup steps start from a clean code,
        // and it is restored only if the count fails.
        ServiceException hold = lastResult;
        lastResult = new ServiceException(0);

        try
        {
            if (store.LastUpdated > DateTime.UtcNow)
            {
                lastResult = new ServiceException(9205);
                return false;
            }
        }
        catch (Exception ex)
        {
            lastResult = new ServiceException(9205, ex);
            return false;
        }

        if (backupEnabled)
        {
            TimestampedDocument newest = TimestampedDocument.Newest(store.Records);

            // Only a record newer than LastUpdated triggers this step. An existing file at
            // BackupPath is overwritten with that record's content, but a missing file is not
            // created. The store is then reloaded from the record and verified, and the results of
            // Load and Verify are not used here.
            if (newest.Timestamp > store.LastUpdated)
            {
                if (!string.IsNullOrEmpty(backupPath))
                    if (File.Exists(backupPath))
                        store.WriteRecord(newest, backupPath);

                store.Load(newest.Content);

                int actionCount;
                int actionFailures;

                store.Verify(out actionCount, out actionFailures);
            }
        }

        // When every record is valid, Check passes whatever MinimumCount is.
        if (!isWrittenRequired)
        {
            // With NoLimit, the held code is returned unless regid equals the current record count
            // and the held code is not 9205. Otherwise, e.g. MinimumCount 2 with three records of
            // which two are valid passes unless counting ended with 9205; one valid record fails
            // with the held code.
            if (minimumCount == -1) // Unlimited usage
            {
                if (regid == store.Records.Count && hold.ErrorCode != 9205)
                {
                    // Let it slide
                }
                else
                {
                    lastResult = hold;
                    return false;
                }
            }
            else if (regid < minimumCount || hold.ErrorCode == 9205 )
            {
                lastResult = hold;
                return false;
            }
        }

        return true;
    }

    private bool CountValidRecords(out int rid, out int regid)
    {

        // Collects records that failed with 9200 and may be rewritten.
        List<TimestampedDocument> writtenRegs = new List<TimestampedDocument>();
        ServiceException temp = new ServiceException(0);

        rid = store.Records.Count;
        regid = 0;

        if (rid == 0)
            return true;

        foreach (TimestampedDocument registeredMessage in store.Records)
        {
            if (registeredMessage.Read())
                regid++;
            else
            {
                // temp ends as the error of the last failing record, whether or not that record
                // was collected.
                if (keepUnknown && registeredMessage.LastError.ErrorCode == 9200)
                {
                    writtenRegs.Add(registeredMessage);
                    temp = registeredMessage.LastError;
                }
                else
                    temp = registeredMessage.LastError;
            }
        }

        // A rewrite needs both a failed record and at least one readable one; the newest record's
        // content is written into each collected record, which is then read back.
        if (writtenRegs.Count != 0 && regid != 0)
        {
            TimestampedDocument gnarly = TimestampedDocument.Newest(store.Records);

            foreach (TimestampedDocument msg in writtenRegs)
            {
                if (msg.Write(gnarly.Content) && msg.Read())
                    regid++;
                else
                    temp = msg.LastError;
            }

            // If the last error is still 9200 but some record is valid, lastResult is cleared; any
            // other error leaves lastResult as it was.
            if (temp.ErrorCode == 9200 && regid > 0)
                lastResult = new ServiceException(0);
        }
        else
            lastResult = temp;

        // True only when all records are valid after rewriting, e.g. 3 records with 2 read and 1
        // rewritten gives 3 of 3.
        return (regid == rid);
    }

}
