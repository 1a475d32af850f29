/*
 * Turns an Item's hardware tag name into a packed CIP symbolic path held as a byte list. Each
 * constructor runs BuildPath once. BuildPath walks the dot-separated name segment by segment,
 * using a TagNameParser on each part to find array indexes. For each part it writes a name segment
 * and any index segments, then overwrites the leading placeholder byte with the path length in
 * 16-bit words. ToBytes, Length and the indexer expose the finished bytes.
 */
using System;
using System.Collections.Generic;

using JaltaTec.EvtaVel.AB.Logix;
using JaltaTec.EvtaVel.AB.Protocol.CIP;
using JaltaTec.Util;

internal class RoutePathBuilder
{
    /// <summary>
    /// Packed path. Byte 0 holds the word count, which BuildPath writes last.
    /// </summary>
    List<byte> _pathToTag = new List<byte>();

    /// <summary>
    /// Without subix, the offset added to the final index is 0.
    /// </summary>
    internal RoutePathBuilder(Item ix) { BuildPath(ix, 0); }
    internal RoutePathBuilder(Item ix, int subix) { BuildPath(ix, subix); }

    /// <summary>
    /// Any failure of List.Add is rethrown as ArgumentOutOfRangeException carrying the current
    /// Length; AddChar below does the same.
    /// </summary>
    void AddByte(byte v)
    {
        try
        {
            _pathToTag.Add(v);
        }
        catch
        {
            throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(64580), Length, ResourceStrings2.Lookup(62415));
        }
    }
    void AddChar(char v)
    {
        try
        {
            _pathToTag.Add((byte)v);
        }
        catch
        {
            throw new ArgumentOutOfRangeException(ResourceStrings2.Lookup(62364), Length, ResourceStrings2.Lookup(62354));
        }
    }


    public byte[] ToBytes()
    {
        return _pathToTag.ToArray();
    }

    /// <summary>
    /// subix is added to the first index of the final indexed segment, or used alone for a BOOL
    /// array. This lets one Item address a later element without changing its name.
    /// </summary>
    bool BuildPath(Item tinfo, int subix)
    {
        int period;
        int arrayix;

        string tname;
        TagNameParser tv;

        // Start the path
        //
        AddByte(0x00);

        period = 0;
        arrayix = 0;

        tname = tinfo.HWTagName;

        while (true)
        {
            // period is -1 on the last segment. It decides both where the name is cut and how the
            // index is chosen.
            period = tname.IndexOf('.');

            // 0x91 opens a symbolic segment, which is followed by a length byte and the name's
            // characters.
            AddByte(0x91);

            string nameparameter = period > 0 ? tname.Substring(0, tname.IndexOf('.')) : tname;
            tv = new TagNameParser(nameparameter);
            // Brackets are cut off the name; e.g. "Arr[2,3]" is sent as "Arr" followed by two
            // index segments.
            if (tv.DimensionCount > 0)
                nameparameter = tname.Substring(0, tname.IndexOf('['));
            // Convert.ToByte throws OverflowException for a name longer than 255 characters.
            byte namestrlen = Convert.ToByte(nameparameter.Length);
            AddByte(namestrlen);
            for (int ii = 0; ii < namestrlen; ii++)
            {
                AddChar(nameparameter[ii]);
            }
            // An odd-length name gets a zero pad byte so the next segment starts on a 16-bit
            // boundary; e.g. "Tag" yields 0x91, 3, the three letters and 0x00, six bytes in all.
            if ((namestrlen & 0x01) == 1)
                AddByte(0x00);

            // A BOOL array uses its own first index on a middle segment, and subix alone on the
            // last segment even without brackets. Otherwise subix is added to the first index when
            // this is the last segment or no later text has '['; e.g. "Arr[2]" with subix 3 gives
            // 5.
            if (tv.DimensionCount >= 1 || (tinfo.IsBoolArray && period == -1))
            {
                if (tinfo.IsBoolArray && period != -1)
                    arrayix = tv.Dim1Index;
                else if (tinfo.IsBoolArray)
                    arrayix = subix;
                else
                    arrayix = tv.Dim1Index + ((period == -1 || tname.IndexOf('[', period + 1) == -1) ? subix : 0);
                // Each index uses the smallest form that fits. Up to 255 it is 0x28 plus one byte.
                // Up to 65535 it is 0x29, a pad byte and two bytes low first. Anything larger is
                // 0x2A, a pad byte and four bytes. E.g. 300 becomes 0x29 0x00 0x2C 0x01.
                if (arrayix <= 0xFF)
                {
                    AddByte(0x28);
                    AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                }
                else if (arrayix <= 0xFFFF)
                {
                    AddByte(0x29);
                    AddByte(0x00);
                    AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                    AddByte(DataHelper.HIBYTE(DataHelper.LOWORD(arrayix)));
                }
                else
                {
                    AddByte(0x2A);
                    AddByte(0x00);
                    AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                    AddByte(DataHelper.HIBYTE(DataHelper.LOWORD(arrayix)));
                    AddByte(DataHelper.LOBYTE(DataHelper.HIWORD(arrayix)));
                    AddByte(DataHelper.HIBYTE(DataHelper.HIWORD(arrayix)));
                }

                // The second and third indexes follow the same size rule and never receive subix.
                if (tv.DimensionCount >= 2)
                {
                    arrayix = tv.Dim2Index;
                    if (arrayix <= 0xFF)
                    {
                        AddByte(0x28);
                        AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                    }
                    else if (arrayix <= 0xFFFF)
                    {
                        AddByte(0x29);
                        AddByte(0x00);
                        AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                        AddByte(DataHelper.HIBYTE(DataHelper.LOWORD(arrayix)));
                    }
                    else
                    {
                        AddByte(0x2A);
                        AddByte(0x00);
                        AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                        AddByte(DataHelper.HIBYTE(DataHelper.LOWORD(arrayix)));
                        AddByte(DataHelper.LOBYTE(DataHelper.HIWORD(arrayix)));
                        AddByte(DataHelper.HIBYTE(DataHelper.HIWORD(arrayix)));
                    }
                }
                if (tv.DimensionCount == 3)
                {
                    arrayix = tv.Dim3Index;
                    if (arrayix <= 0xFF)
                    {
                        AddByte(0x28);
                        AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                    }
                    else if (arrayix <= 0xFFFF)
                    {
                        AddByte(0x29);
                        AddByte(0x00);
                        AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                        AddByte(DataHelper.HIBYTE(DataHelper.LOWORD(arrayix)));
                    }
                    else
                    {
                        AddByte(0x2A);
                        AddByte(0x00);
                        AddByte(DataHelper.LOBYTE(DataHelper.LOWORD(arrayix)));
                        AddByte(DataHelper.HIBYTE(DataHelper.LOWORD(arrayix)));
                        AddByte(DataHelper.LOBYTE(DataHelper.HIWORD(arrayix)));
                        AddByte(DataHelper.HIBYTE(DataHelper.HIWORD(arrayix)));
                    }
                }
            }
            // Stops at the last segment, or when the text after the dot starts with a digit, as in
            // "Flags.5"; such a bit number is not encoded in the path.
            if (period == -1 || char.IsDigit(tname[period + 1]))
            {
                break;
            }
            tname = tname.Substring(period + 1);
        }

        // Each segment adds an even number of bytes, so the count after byte 0 halves exactly. It
        // is stored as one byte via LOBYTE; e.g. 1 + 6 bytes gives (7 - 1) / 2 = 3.
        int words = (_pathToTag.Count - 1) / 2;
        _pathToTag[0] = DataHelper.LOBYTE(DataHelper.LOWORD(words));
        return true;
    }

    public int Length => _pathToTag.Count;

    /// <summary>
    /// Both accessors turn an out-of-range index into ArgumentOutOfRangeException naming that
    /// index.
    /// </summary>
    public byte this[int index]
    {
        get
        {
            try
            {
                return _pathToTag[index];
            }
            catch
            {
                throw new ArgumentOutOfRangeException("PackedTagName index", index, "Invalid indexer (in progress)");
            }

        }
        set
        {
            try
            {
                _pathToTag[index] = value;
            }
            catch
            {
                throw new ArgumentOutOfRangeException("PackedTagName index", index, "Invalid indexer (in progress)");
            }
        }
    }

}
