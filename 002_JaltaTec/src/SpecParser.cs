/*
 * Turns a comma-separated spec into a byte path plus its length in 16-bit words. The first part is
 * ignored. The second and third parts each become one byte, defaulting to 1 and 0 when they don't
 * parse, and any later parts must come in port/address pairs. A numeric address adds two bytes;
 * any other address adds the port with 0x10 set, a length byte and the ASCII text padded to an
 * even length. A spec with one part gives a null path and 0 words.
 */
using System;
using System.Text;

internal sealed class SpecParser
{
    internal static void ParseEntries(string spec, out byte[] path, out byte pathWords)
    {
        // A fixed 512-byte work area is used, so a spec whose path exceeds it throws
        // IndexOutOfRangeException.
        byte[] buffer = new byte[512];
        int length = 0;
        string[] parts = spec.Split(new char[] { ',' });
        byte first = 1;

        if (parts.Length > 1)
        {
            try
            {
                first = byte.Parse(parts[1]);
            }
            catch
            {
            }
            buffer[length++] = first;

            byte second = 0;
            if (parts.Length > 2)
            {
                try
                {
                    second = byte.Parse(parts[2]);
                }
                catch
                {
                }
                buffer[length++] = second;

                if (parts.Length > 3)
                {
                    // Parts 0 to 2 plus whole pairs give an odd count, so an even count means an
                    // unpaired port. For example, "x,1,0,2,10" has 5 parts and gives the path
                    // {1,0,2,10} with 2 words.
                    if ((parts.Length & 1) != 1) throw new ApplicationException(Strings.GetString(18483));

                    int index = 3;
                    while (index < parts.Length)
                    {
                        string portText = parts[index++].Trim();
                        string addressText = parts[index++].Trim();
                        if (portText.Length == 0) throw new ApplicationException(Strings.GetString(18911));

                        byte port;
                        if (portText == Strings.GetString(20105) || portText == Strings.GetString(20221))
                            port = 2;
                        else if (portText == Strings.GetString(20077) || portText == Strings.GetString(20079))
                            port = 3;
                        else
                        {
                            // A port that matches none of the names and is not numeric throws
                            // FormatException here, since this parse is not caught.
                            port = byte.Parse(portText);
                            // Ports up to 15 fit in the low nibble, so setting 0x10 for an
                            // extended address leaves the port number intact.
                            if (port > 15) throw new ApplicationException(Strings.GetString(20073));
                        }

                        try
                        {
                            byte address = byte.Parse(addressText);
                            buffer[length++] = port;
                            buffer[length++] = address;
                        }
                        catch
                        {
                            // Non-numeric address: extended link address segment
                            buffer[length++] = (byte)(port | 0x10);
                            ASCIIEncoding encoding = new ASCIIEncoding();
                            byte[] addressBytes = encoding.GetBytes(addressText);
                            buffer[length++] = (byte)addressBytes.Length;
                            Buffer.BlockCopy(addressBytes, 0, buffer, length, addressBytes.Length);
                            length += addressBytes.Length;
                            // The segment is padded to an even byte count: port 2 with address
                            // "abc" gives 0x12, 3, the three letters and 0, which is 6 bytes.
                            if ((addressBytes.Length & 1) == 1) buffer[length++] = 0;
                        }
                    }
                }
            }
        }

        if (length > 0)
        {
            path = new byte[length];
            Buffer.BlockCopy(buffer, 0, path, 0, length);
            // Integer division truncates, so a spec of only "x,1" gives the one-byte path {1} with
            // pathWords 0.
            pathWords = (byte)(length / 2);
        }
        else
        {
            path = null;
            pathWords = 0;
        }
    }
}
