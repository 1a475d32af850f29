/*
 * Parses a text data-table address into a file designator, element, sub-element and bit number,
 * and derives from those the numeric values used to build requests. Parse chooses one form by
 * which of ':', '.' and '/' occur and stores the pieces as text. The numeric properties convert
 * that text each time they are read, so bad text fails at read time, not during parsing.
 * FileTypePrefix and FileTypeCode both read the designator. Parse uses FileTypePrefix to choose a
 * 16- or 32-bit word width for bit addresses. Category and ElementSize are both derived from
 * FileTypeCode.
 */
using System;
internal class TagAddress2
{
    private string rawTag;
    private string fileDesignator;
    private string element;
    private string subElement;
    /// <summary>
    /// Stays 0 when the tag has no bit part, so "no bit" and "bit 0" are stored the same way.
    /// </summary>
    private short bitNumber = 0;
    private bool isWord = false;
    private bool hasSubElement;
    /// <summary>
    /// True for every form that contains '/'; it drives the bit carry step at the end of Parse.
    /// </summary>
    private bool isIndirect = false;

    public TagAddress2()
    {
    }

    public TagAddress2(string tag)
    //用字符串tag初始化一个地址对象
    {
        Parse(tag);
    }

    /// <summary>
    /// Copies all eight fields, so the copy can be re-parsed or have its element changed without
    /// affecting the original.
    /// </summary>
    public TagAddress2(TagAddress2 other)
    {
        rawTag = other.rawTag;
        fileDesignator = other.fileDesignator;
        element = other.element;
        subElement = other.subElement;
        bitNumber = other.bitNumber;
        isWord = other.isWord;
        hasSubElement = other.hasSubElement;
        isIndirect = other.isIndirect;
    }

    [Flags]
    internal enum AddressFlags
    {
        Read = 1,
        Write = 2,
        Bit = 4,
        Extended = 8
    }

    /// <summary>
    /// Branches are tested in this order: all three separators, colon and dot, colon and slash,
    /// colon only, slash only, dot only, none. All fields are reset first, so an instance can be
    /// parsed again.
    /// </summary>
    internal void Parse(string tag)
    {
        rawTag = tag;
        var colonIndex = tag.IndexOf(':');
        var dotIndex = tag.IndexOf('.');
        var slashIndex = tag.IndexOf('/');
        bitNumber = 0;
        fileDesignator = "";
        element = "";
        subElement = "";
        isWord = false;
        hasSubElement = false;
        isIndirect = false;
        if (colonIndex != -1 && dotIndex != -1 && slashIndex != -1)
        {
            // The tag is upper-cased first, so the comparisons below do not depend on its
            // original case.
            tag = tag.ToUpper();
            isWord = false;
            hasSubElement = true;
            isIndirect = true;
            fileDesignator = tag.Substring(0, colonIndex);
            element = tag.Substring(colonIndex + 1, dotIndex - colonIndex - 1);
            subElement = tag.Substring(dotIndex + 1, slashIndex - dotIndex - 1);
            var bitText = tag.Substring(slashIndex + 1);
            // A tag that ends in '/' leaves bitText empty, and indexing it throws
            // IndexOutOfRangeException.
            if (char.IsLetter(bitText[0]))
            {
                bitText.ToUpper();
                // Each group of looked-up names maps to one bit number from 15 down to 7. A letter
                // name that matches none of them leaves bitNumber at 0 from the reset above.
                if (bitText == ResourceStrings2.Lookup(57338) || bitText == ResourceStrings2.Lookup(57220))
                {
                    bitNumber = 15;
                }
                else if (bitText == ResourceStrings2.Lookup(57241) || bitText == ResourceStrings2.Lookup(51286) || bitText == ResourceStrings2.Lookup(51307) || bitText == ResourceStrings2.Lookup(51308))
                {
                    bitNumber = 14;
                }
                else if (bitText == ResourceStrings2.Lookup(51297))
                {
                    bitNumber = 13;
                }
                else if (bitText == ResourceStrings2.Lookup(51298) || bitText == ResourceStrings2.Lookup(52888) || bitText == ResourceStrings2.Lookup(52893))
                {
                    bitNumber = 12;
                }
                else if (bitText == ResourceStrings2.Lookup(52894) || bitText == ResourceStrings2.Lookup(52893) || bitText == ResourceStrings2.Lookup(52883))
                {
                    bitNumber = 11;
                }
                else if (bitText == ResourceStrings2.Lookup(52884) || bitText == ResourceStrings2.Lookup(52905) || bitText == ResourceStrings2.Lookup(52906))
                {
                    bitNumber = 10;
                }
                else if (bitText == ResourceStrings2.Lookup(52911) || bitText == ResourceStrings2.Lookup(52896))
                {
                    bitNumber = 9;
                }
                else if (bitText == ResourceStrings2.Lookup(52901) || bitText == ResourceStrings2.Lookup(52812))
                {
                    bitNumber = 8;
                }
                else if (bitText == ResourceStrings2.Lookup(52844))
                {
                    bitNumber = 7;
                }
            }
            else
            {
                // Convert.ToInt16 throws FormatException on non-numeric text and OverflowException
                // outside the range of short.
                bitNumber = Convert.ToInt16(bitText);
            }
        }
        else if (colonIndex != -1 && dotIndex != -1)
        {
            tag = tag.ToUpper();
            hasSubElement = true;
            isIndirect = false;
            fileDesignator = tag.Substring(0, colonIndex);
            element = tag.Substring(colonIndex + 1, dotIndex - colonIndex - 1);
            subElement = tag.Substring(dotIndex + 1);
        }
        else if (colonIndex != -1 && slashIndex != -1)
        {
            tag = tag.ToUpper();
            isWord = true;
            hasSubElement = false;
            isIndirect = true;
            fileDesignator = tag.Substring(0, colonIndex);
            // For the two designators given by these looked-up strings, the element text (and
            // below, a numeric bit) is read as octal and stored as decimal text.
            if (fileDesignator.ToUpper() == ResourceStrings2.Lookup(52833) || fileDesignator.ToUpper() == ResourceStrings2.Lookup(52837))
            {
                element = JaltaTec.Util.DataHelper.OctalToDecimal(tag.Substring(colonIndex + 1, slashIndex - colonIndex - 1));
            }
            else
            {
                element = tag.Substring(colonIndex + 1, slashIndex - colonIndex - 1);
            }

            // No sub-element is written in this form; a looked-up default takes its place.
            subElement = ResourceStrings2.Lookup(52839);
            var bitText = tag.Substring(slashIndex + 1);
            if (char.IsLetter(bitText[0]))
            {
                bitText.ToUpper();
                if (bitText == ResourceStrings2.Lookup(57338) || bitText == ResourceStrings2.Lookup(57220))
                {
                    bitNumber = 15;
                }
                else if (bitText == ResourceStrings2.Lookup(57241) || bitText == ResourceStrings2.Lookup(51286) || bitText == ResourceStrings2.Lookup(51307) || bitText == ResourceStrings2.Lookup(51308))
                {
                    bitNumber = 14;
                }
                else if (bitText == ResourceStrings2.Lookup(51297))
                {
                    bitNumber = 13;
                }
                else if (bitText == ResourceStrings2.Lookup(51298) || bitText == ResourceStrings2.Lookup(52888) || bitText == ResourceStrings2.Lookup(52893))
                {
                    bitNumber = 12;
                }
                else if (bitText == ResourceStrings2.Lookup(52894) || bitText == ResourceStrings2.Lookup(52893) || bitText == ResourceStrings2.Lookup(52883))
                {
                    bitNumber = 11;
                }
                else if (bitText == ResourceStrings2.Lookup(52884) || bitText == ResourceStrings2.Lookup(52905) || bitText == ResourceStrings2.Lookup(52906))
                {
                    bitNumber = 10;
                }
                else if (bitText == ResourceStrings2.Lookup(52911) || bitText == ResourceStrings2.Lookup(52896))
                {
                    bitNumber = 9;
                }
                else if (bitText == ResourceStrings2.Lookup(52901) || bitText == ResourceStrings2.Lookup(52812))
                {
                    bitNumber = 8;
                }
                else if (bitText == ResourceStrings2.Lookup(52844))
                {
                    bitNumber = 7;
                }
            }
            else if (fileDesignator.ToUpper() == ResourceStrings2.Lookup(52833) || fileDesignator.ToUpper() == ResourceStrings2.Lookup(52837))
            {
                bitNumber = Convert.ToInt16(JaltaTec.Util.DataHelper.OctalToDecimal(bitText));
            }
            else
            {
                bitNumber = Convert.ToInt16(bitText);
            }

            // A negative bit number is rejected here with ItemException; this is the only form
            // that checks the sign.
            if (bitNumber < 0)
            {
                throw new JaltaTec.EvtaVel.ItemException(new JaltaTec.EvtaVel.ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.HW_TAG_NAME_INVALID_VALUE));
            }
        }
        else if (colonIndex != -1)
        {
            // Example: "N7:10" gives designator "N7", element "10" and an empty sub-element,
            // marked as a word address.
            tag = tag.ToUpper();
            isWord = true;
            hasSubElement = false;
            isIndirect = false;
            fileDesignator = tag.Substring(0, colonIndex);
            element = tag.Substring(colonIndex + 1);
            subElement = "";
        }
        else if (slashIndex != -1)
        {
            tag = tag.ToUpper();
            isWord = true;
            hasSubElement = false;
            isIndirect = true;
            fileDesignator = tag.Substring(0, slashIndex);
            subElement = ResourceStrings2.Lookup(52839);
            var bitText = tag.Substring(slashIndex + 1);
            // With no colon, a letter bit name uses the default element text, while a numeric bit
            // is split below into an element and a bit within it.
            if (char.IsLetter(bitText[0]))
            {
                element = ResourceStrings2.Lookup(52839);
                bitText.ToUpper();
                if (bitText == ResourceStrings2.Lookup(57338) || bitText == ResourceStrings2.Lookup(57220))
                {
                    bitNumber = 15;
                }
                else if (bitText == ResourceStrings2.Lookup(57241) || bitText == ResourceStrings2.Lookup(51286) || bitText == ResourceStrings2.Lookup(51307))
                {
                    bitNumber = 14;
                }
                else if (bitText == ResourceStrings2.Lookup(51297))
                {
                    bitNumber = 13;
                }
                else if (bitText == ResourceStrings2.Lookup(51298) || bitText == ResourceStrings2.Lookup(52888))
                {
                    bitNumber = 12;
                }
                else if (bitText == ResourceStrings2.Lookup(52894) || bitText == ResourceStrings2.Lookup(52893))
                {
                    bitNumber = 11;
                }
                else if (bitText == ResourceStrings2.Lookup(52884) || bitText == ResourceStrings2.Lookup(52905))
                {
                    bitNumber = 10;
                }
                else if (bitText == ResourceStrings2.Lookup(52911))
                {
                    bitNumber = 9;
                }
                else if (bitText == ResourceStrings2.Lookup(52901))
                {
                    bitNumber = 8;
                }
            }
            else
            {
                // Example: with a 16-bit width, "B3/37" gives element 2 and bit 5; with the 32-bit
                // width it gives element 1 and bit 5. Only the 16-bit case returns early; the
                // 32-bit case reaches the carry step, but its bit is already below 32.
                if (FileTypePrefix.ToUpper() != ResourceStrings2.Lookup(52602))
                {
                    element = (Convert.ToInt16(bitText) / 16).ToString();
                    subElement = ResourceStrings2.Lookup(52839);
                    bitNumber = (short)(Convert.ToInt16(bitText) % 16);
                    return;
                }
                element = (Convert.ToInt16(bitText) / 32).ToString();
                subElement = ResourceStrings2.Lookup(52839);
                bitNumber = (short)(Convert.ToInt16(bitText) % 32);
            }
        }
        else if (dotIndex != -1)
        {
            // This branch and the next do not upper-case the tag, so the designator keeps the
            // caller's case, and the letter checks in FileNumber and FileTypeCode are
            // case-sensitive.
            isWord = false;
            hasSubElement = true;
            isIndirect = false;
            fileDesignator = tag.Substring(0, dotIndex);
            element = ResourceStrings2.Lookup(52839);
            subElement = tag.Substring(dotIndex + 1);
        }
        else
        {
            isWord = true;
            hasSubElement = false;
            isIndirect = false;
            fileDesignator = tag;
            element = ResourceStrings2.Lookup(52839);
            subElement = "";
        }

        // Only forms with a bit part can carry, because a bit number above the word width has to
        // be folded into the element.
        if (!isIndirect)
        {
            return;
        }

        // Example: with a 16-bit width, bit 20 adds 1 to the element and leaves bit 4; with the
        // 32-bit width, bit 20 is kept as it is and bit 40 becomes element +1, bit 8.
        if (FileTypePrefix.ToUpper() != ResourceStrings2.Lookup(52602))
        {
            if (bitNumber / 16 > 0)
            {
                AddToElement((short)(bitNumber / 16));
                bitNumber -= (short)(bitNumber / 16 * 16);
                return;
            }
        }
        else if (bitNumber / 32 > 0)
        {
            AddToElement((short)(bitNumber / 32));
            bitNumber -= (short)(bitNumber / 32 * 32);
        }
    }

    /// <summary>
    /// Both methods re-parse the element text as a short, so element must hold numeric text when
    /// they are called; the sum is stored back as text.
    /// </summary>
    internal void IncrementElement()
    {
        element = (short.Parse(element) + 1).ToString();
    }

    internal void AddToElement(short amount)
    {
        element = (short.Parse(element) + amount).ToString();
    }

    public bool IsWord
    {
        get
        {
            return isWord;
        }
    }

    public bool HasSubElement
    {
        get
        {
            return hasSubElement;
        }
    }

    public bool IsIndirect
    {
        get
        {
            return isIndirect;
        }
    }

    public string FileDesignator
    {
        get
        {
            return fileDesignator;
        }
    }

    /// <summary>
    /// Single letters O, I, S, B, T, C, R, N and F map to files 0–8. If the first two characters
    /// are letters, the number after them is used, so "ST9" gives 9. One letter followed by digits
    /// uses those digits, so "N7" gives 7. A designator starting with a non-letter gives 0. A lone
    /// letter outside the table reaches the two-letter check, which reads index 1 and throws.
    /// </summary>
    public short FileNumber
    {
        get
        {
            if (fileDesignator.Length == 1 && char.IsLetter(fileDesignator[0]))
            {
                if (fileDesignator[0] == 'O')
                {
                    return 0;
                }

                if (fileDesignator[0] == 'I')
                {
                    return 1;
                }

                if (fileDesignator[0] == 'S')
                {
                    return 2;
                }

                if (fileDesignator[0] == 'B')
                {
                    return 3;
                }

                if (fileDesignator[0] == 'T')
                {
                    return 4;
                }

                if (fileDesignator[0] == 'C')
                {
                    return 5;
                }

                if (fileDesignator[0] == 'R')
                {
                    return 6;
                }

                if (fileDesignator[0] == 'N')
                {
                    return 7;
                }

                if (fileDesignator[0] == 'F')
                {
                    return 8;
                }
            }

            if (char.IsLetter(fileDesignator[0]) && char.IsLetter(fileDesignator[1]))
            {
                return Convert.ToInt16(fileDesignator.Substring(2));
            }

            if (char.IsLetter(fileDesignator[0]))
            {
                return Convert.ToInt16(fileDesignator.Substring(1));
            }

            return 0;
        }
    }

    public short Element
    {
        get
        {
            // The text is converted again on every read, so a non-numeric element throws
            // FormatException here.
            return Convert.ToInt16(element);
        }
    }

    public short SubElement
    {
        // An empty sub-element gives 0, and text starting with a digit is converted as a number.
        // Otherwise the text is compared to looked-up names, the first match decides the value,
        // and an unmatched name gives 0.
        get
        {
            if (subElement.Length == 0)
            {
                return 0;
            }

            if (char.IsNumber(subElement[0]))
            {
                return Convert.ToInt16(subElement);
            }

            if (subElement == ResourceStrings2.Lookup(80898))
            {
                return 1;
            }

            if (subElement == ResourceStrings2.Lookup(80902))
            {
                return 2;
            }

            if (subElement == ResourceStrings2.Lookup(80922))
            {
                return 0;
            }

            if (subElement == ResourceStrings2.Lookup(78655))
            {
                return 1;
            }

            if (subElement == ResourceStrings2.Lookup(75959))
            {
                return 2;
            }

            if (subElement == ResourceStrings2.Lookup(75851))
            {
                return 1;
            }

            if (subElement == ResourceStrings2.Lookup(75784))
            {
                return 2;
            }

            if (subElement == ResourceStrings2.Lookup(75791))
            {
                return 3;
            }

            if (subElement == ResourceStrings2.Lookup(75778))
            {
                return 3;
            }

            if (subElement == ResourceStrings2.Lookup(75801))
            {
                return 2;
            }

            if (subElement == ResourceStrings2.Lookup(75802))
            {
                return 4;
            }

            if (subElement == ResourceStrings2.Lookup(75807))
            {
                return 6;
            }

            if (subElement == ResourceStrings2.Lookup(75792))
            {
                return 8;
            }

            if (subElement == ResourceStrings2.Lookup(75797))
            {
                return 26;
            }

            if (subElement == ResourceStrings2.Lookup(80922))
            {
                return 1;
            }

            if (subElement == ResourceStrings2.Lookup(75851))
            {
                return 2;
            }

            if (subElement == ResourceStrings2.Lookup(75784))
            {
                return 3;
            }

            return 0;
        }
    }

    public short BitNumber
    {
        get
        {
            return bitNumber;
        }
    }

    /// <summary>
    /// Returns the first two characters when the second is a letter, otherwise the first character,
    /// so "N7" gives "N" and "ST9" gives "ST". An empty designator throws ItemException.
    /// </summary>
    public string FileTypePrefix
    {
        get
        {
            if (fileDesignator.Length == 0)
            {
                throw new JaltaTec.EvtaVel.ItemException(new JaltaTec.EvtaVel.ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
            }

            if (fileDesignator.Length >= 2 && char.IsLetter(fileDesignator[1]))
            {
                return fileDesignator.Substring(0, 2);
            }

            return fileDesignator.Substring(0, 1);
        }
    }

    /// <summary>
    /// Two-letter prefixes are checked first against two looked-up names, giving 141 or 165.
    /// Otherwise the first letter selects a code through the switch. An unknown letter, or a
    /// designator that does not start with a letter, throws ItemException.
    /// </summary>
    public byte FileTypeCode
    {
        get
        {
            if (fileDesignator.Length >= 2 && char.IsLetter(fileDesignator[0]) && char.IsLetter(fileDesignator[1]))
            {
                if (fileDesignator.Substring(0, 2) == ResourceStrings2.Lookup(75818))
                {
                    return 141;
                }

                if (fileDesignator.Substring(0, 2) == ResourceStrings2.Lookup(75809))
                {
                    return 165;
                }
            }

            if (fileDesignator.Length >= 1 && char.IsLetter(fileDesignator[0]))
            {
                switch (fileDesignator[0])
                {
                    case 'S':
                        return 132;
                    case 'B':
                        return 133;
                    case 'T':
                        return 134;
                    case 'C':
                        return 135;
                    case 'R':
                        return 136;
                    case 'N':
                        return 137;
                    case 'F':
                        return 138;
                    case 'O':
                        return 139;
                    case 'I':
                        return 140;
                    case 'A':
                        return 142;
                    case 'D':
                        return 143;
                    case 'L':
                        return 145;
                    default:
                        throw new JaltaTec.EvtaVel.ItemException(new JaltaTec.EvtaVel.ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
                }
            }

            throw new JaltaTec.EvtaVel.ItemException(new JaltaTec.EvtaVel.ItemEventArgs(JaltaTec.EvtaVel.ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
        }
    }

    public LegacyTagDataType Category
    {
        get
        {
            // Reads FileTypeCode, so an unrecognisable designator throws here too. Codes 132, 133,
            // 137, 139 and 140 all report Int16.
            byte code = FileTypeCode;
            switch (code)
            {
                case 132:
                case 133:
                case 137:
                case 139:
                case 140:
                    return LegacyTagDataType.Int16;
                case 134:
                    return LegacyTagDataType.Timer;
                case 135:
                    return LegacyTagDataType.Counter;
                case 136:
                    return LegacyTagDataType.Control;
                case 138:
                    return LegacyTagDataType.Float;
                case 141:
                    return LegacyTagDataType.String;
                case 142:
                    return LegacyTagDataType.Ascii;
                case 143:
                    return LegacyTagDataType.Bcd;
                case 145:
                    return LegacyTagDataType.Int32;
                case 165:
                    return LegacyTagDataType.Structure;
                default:
                    return LegacyTagDataType.Unknown;
            }
        }
    }

    /// <summary>
    /// Bytes per element: 2 for the one-word codes, 6 for codes 134–136, 4 for float and long, 84
    /// for 141 and 80 for 165. Any other code gives 0, and an unrecognisable designator throws
    /// through FileTypeCode.
    /// </summary>
    public byte ElementSize
    {
        get
        {
            byte code = FileTypeCode;
            switch (code)
            {
                case 132:
                case 133:
                case 137:
                case 139:
                case 140:
                case 142:
                case 143:
                    return 2;
                case 134:
                case 135:
                case 136:
                    return 6;
                case 138:
                case 145:
                    return 4;
                case 141:
                    return 84;
                case 165:
                    return 80;
                default:
                    return 0;
            }
        }
    }
}
