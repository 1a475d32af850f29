/*
 * Converts a text tag address into the binary address field of a PCCC request, and formats an
 * address back into text. BuildRequest and BuildRequestWithOffset parse the tag into a TagAddress2
 * and pass it to BuildRequestBytes. BuildRequestBytes writes a flag byte and a zero byte, then the
 * file number, the element and, optionally, the sub-element. Each of those fields is one byte
 * below 255, or 0xFF followed by the low and high bytes. The flag byte goes into position 0 only
 * after every field has been added.
 */
using System;
using System.Collections;
#region PCCC ITEM KERNEL GENERATING
/// <summary>
/// 用于产生PCCC数据项格式字符串的结构
/// </summary>
internal struct RequestBuilder
{
    public static byte[] BuildRequestBytes(TagAddress2 address, int offset, bool includeSubElement)
    //将一个字符串转换形式（如B3:2/5、N10:13类型）的数据项格式转换成PCCC系统要求的2进制格式
    //在于用它来生成产生处理PCCC协议的存取子
    {
        var arrayList = new ArrayList(20);
        // The flag byte records which fields follow. Bit 0x01 is always set, and 0x02, 0x04 and
        // 0x08 mark the file, element and sub-element fields. This first entry only reserves the
        // slot; it is overwritten once the fields are known.
        byte flags = 0;
        arrayList.Add(flags);
        flags |= 1;
        arrayList.Add((byte)0);
        // Like the element and sub-element, the file field switches to the wide form from 255
        // (a lone 0xFF is the escape byte).
        if (address.FileNumber < 255)
        {
            flags = (byte)(flags | 2);
            arrayList.Add(JaltaTec.Util.DataHelper.LOBYTE(address.FileNumber));
        }
        else
        {
            flags = (byte)(flags | 2);
            arrayList.Add(byte.MaxValue);
            arrayList.Add(JaltaTec.Util.DataHelper.LOBYTE(address.FileNumber));
            arrayList.Add(JaltaTec.Util.DataHelper.HIBYTE(address.FileNumber));
        }

        // The offset addresses a later element of the same file. For the one file type prefix
        // compared here, the sum is doubled, so element 3 with offset 1 is sent as 8.
        int element = address.Element + offset;
        if (address.FileTypePrefix == ResourceStrings2.Lookup(55368))
        {
            element *= 2;
        }
        // Example: element 300 (0x12C) is written as FF 2C 01, while element 254 is the single
        // byte FE.
        if (element < 255)
        {
            flags = (byte)(flags | 4);
            arrayList.Add(JaltaTec.Util.DataHelper.LOBYTE(JaltaTec.Util.DataHelper.LOWORD(element)));
        }
        else
        {
            flags = (byte)(flags | 4);
            arrayList.Add(byte.MaxValue);
            arrayList.Add(JaltaTec.Util.DataHelper.LOBYTE(JaltaTec.Util.DataHelper.LOWORD(element)));
            arrayList.Add(JaltaTec.Util.DataHelper.HIBYTE(JaltaTec.Util.DataHelper.LOWORD(element)));
        }

        // The sub-element is written only when the caller asks for it and the parsed tag has one;
        // otherwise flag bit 0x08 stays clear and the request ends after the element.
        if (includeSubElement && address.HasSubElement)
        {
            if (address.SubElement < 255)
            {
                flags = (byte)(flags | 8);
                arrayList.Add(JaltaTec.Util.DataHelper.LOBYTE(address.SubElement));
            }
            else
            {
                flags = (byte)(flags | 8);
                arrayList.Add(byte.MaxValue);
                arrayList.Add(JaltaTec.Util.DataHelper.LOBYTE(address.SubElement));
                arrayList.Add(JaltaTec.Util.DataHelper.HIBYTE(address.SubElement));
            }
        }

        arrayList[0] = flags;
        var result = new byte[arrayList.Count];
        arrayList.CopyTo(result);
        return result;
    }

    public static byte[] BuildRequestWithOffset(string tag, int offset, bool includeSubElement)
    {
        var address = new TagAddress2(tag);
        return BuildRequestBytes(address, offset, includeSubElement);
    }

    public static byte[] BuildRequest(string tag, bool includeSubElement)
    {
        return BuildRequestWithOffset(tag, 0, includeSubElement);
    }
}

internal struct AddressFormatter
{
    /// <summary>
    /// Joins the prefix, file number and element with looked-up separators, and appends the bit
    /// part only when bit is nonzero, so bit 0 never appears in the text.
    /// </summary>
    public static string FormatAddress(string prefix, int fileNumber, int element, int bit)
    {
        if (bit != 0)
        {
            return prefix + fileNumber + ResourceStrings2.Lookup(57242) + element + ResourceStrings2.Lookup(80896) + bit;
        }
        return prefix + fileNumber + ResourceStrings2.Lookup(57242) + element;
    }
}
#endregion
namespace JaltaTec.EvtaVel.AB.Protocol.PCCC
{
    /// <summary>
    /// The FileType values share their numbers with the codes that TagAddress2.FileTypeCode returns
    /// for the same file letters.
    /// </summary>
    public class DataType
    {
        //定义了AB文件数据类型常量
        #region FILE DATA TYPE DEFINITION
        public enum FileType : byte
        {
            UNKNOWN = 0,
            STATUS = 132,
            BIT = 133,
            TIMER = 134,
            COUNTER = 135,
            CONTROL = 136,
            INTEGER = 137,
            FLOAT = 138,
            STRING = 141,
            ASCII = 142,
            BCD = 143,
            LONG = 145
        }
        #endregion
    }
}
