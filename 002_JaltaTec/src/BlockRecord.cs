/*
 * Splits a byte buffer into a named record and its list of TableEntry items. The buffer begins
 * with one 8-byte header per entry, then a zero-terminated ASCII name, then one zero-terminated
 * label per entry. The name may end in a run of two-character codes after a separator. These codes
 * are split off and handed to the entries in order when there is one per entry. The stored type
 * word keeps a 12-bit type in its low bits and a flag in its top bit, and the range properties
 * combine both with the pseudo-entry test.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal class BlockRecord
{
    private readonly ushort recordType;

    private readonly bool longForm;

    private readonly List<TableEntry> blocks = new List<TableEntry>();

    private readonly string name;

    private readonly string codes;

    public BlockRecord(string recordName, ushort cls, bool connected)
    {
        name = recordName;
        recordType = cls;
        longForm = connected;
    }

    /// <summary>
    /// cntinstnc is the entry count, so the name starts right after cntinstnc*8 header bytes; with
    /// 3 entries the headers fill bytes 0–23 and the name starts at byte 24.
    /// </summary>
    public BlockRecord(byte[] buffer, int cntinstnc, ushort cls, bool connected)
    {
        recordType = cls;
        longForm = connected;
        // num is the index of the zero that ends the name, and the loop below moves it to the zero
        // that ends each label it reads.
        int num = Array.IndexOf(buffer, (byte)0, cntinstnc * 8, buffer.Length - cntinstnc * 8);
        ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
        name = aSCIIEncoding.GetString(buffer, cntinstnc * 8, num - cntinstnc * 8);
        List<string> list = new List<string>();
        int num2 = name.IndexOf(Strings.GetString(28039));
        // A separator found at position 0 is not treated as a split; the Substring skips two
        // characters from where the separator starts.
        if (num2 > 0)
        {
            codes = name.Substring(num2 + 2);
            name = name.Substring(0, num2);
            // Codes are cut into two-character pieces, and an odd final character becomes a
            // one-character piece: "ABCDE" gives "AB", "CD", "E".
            for (int i = 0; i < codes.Length; i += 2)
            {
                list.Add(codes.Substring(i, Math.Min(2, codes.Length - i)));
            }
        }

        // Codes are attached to entries only when their count equals cntinstnc exactly; otherwise
        // every entry is built without one.
        bool includingUDT = list.Count == cntinstnc;
        for (int num3 = 0; num3 < cntinstnc; num3++)
        {
            int num4 = Array.IndexOf(buffer, (byte)0, num + 1);
            // No entry is added when the next byte is zero or no further zero exists (IndexOf
            // gives -1), and num is not moved in that case.
            if (num4 > num + 1)
            {
                byte[] array = new byte[num4 - num - 1];
                Buffer.BlockCopy(buffer, num + 1, array, 0, array.Length);
                byte[] array2 = new byte[8];
                // Entry num3 takes its header from bytes num3*8 to num3*8+7, in the same order as
                // the labels.
                Buffer.BlockCopy(buffer, num3 * 8, array2, 0, 8);
                TableEntry item;
                if (includingUDT)
                    item = new TableEntry(array, array2, list[num3]);
                else
                    item = new TableEntry(array, array2);
                num = num4;
                blocks.Add(item);
            }
        }
    }

    public string Name
    {
        get { return name; }
    }

    public ushort RecordType
    {
        // Keeps the low 12 bits, so a stored 0x80D3 gives 211 (IsSpecialRecord) with HasHighBit
        // true.
        get { return (ushort)(recordType & 4095); }
    }

    public bool IsLongForm
    {
        get { return longForm; }
    }

    public bool HasHighBit
    {
        get { return (recordType & 32768) != 0; }
    }

    public bool IsSpecialRecord
    {
        get { return RecordType == 211; }
    }

    public List<TableEntry> Blocks
    {
        get { return blocks; }
    }

    public bool IsPseudoEntry
    {
        get
        {
            // Pseudo when the name, or failing that the first entry's label, starts with the
            // marker string.
            if (name.StartsWith(Strings.GetString(28054)))
                return true;
            if (Blocks.Count > 0)
            {
                if (Blocks[0].Label.StartsWith(Strings.GetString(28054)))
                    return true;
            }

            return false;
        }
    }

    public bool HasPathSeparator
    {
        get { return name.Contains(Strings.GetString(28111)); }
    }

    public bool IsReservedRange
    {
        // Reserved covers 3840–4095 and user covers 256–3839, both requiring the top bit and a
        // non-pseudo record; types below 256 fall in neither.
        get { return HasHighBit && RecordType >= 3840 && !IsPseudoEntry; }
    }

    public bool IsUserRange
    {
        get { return HasHighBit && RecordType >= 256 && RecordType <= 3839 && !IsPseudoEntry; }
    }
}
