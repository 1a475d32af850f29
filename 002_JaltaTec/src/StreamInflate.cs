/*
 * Decompresses a stream made of stored blocks and Huffman-coded blocks, and writes the expanded
 * bytes to another stream. Inflate pulls output in 4096-byte chunks from an Inflater. The Inflater
 * reads block headers, builds or selects Huffman trees, and decodes literals and back-references.
 * All input passes through a BitReader, which hands out bits least-significant first. Every
 * emitted byte is also written to an OutputWindow, a circular history that back-references copy
 * from, so a partly copied match can resume on the next Read.
 */
using System;
using System.IO;

internal sealed class StreamInflate
{
    /// <summary>
    /// Loops until Inflater.Read returns 0, which happens only after the final block is finished or
    /// when no block can be opened.
    /// </summary>
    public static void Inflate(Stream input, Stream output)
    {
        byte[] array = new byte[4096];
        Inflater inflater = new Inflater(input);
        while (true)
        {
            int num = inflater.Read(array, 0, array.Length);
            if (num <= 0)
            {
                break;
            }
            output.Write(array, 0, num);
        }
    }

    /// <summary>
    /// Pull-style decoder: each Read fills the caller's buffer from the current block and parses a
    /// new header whenever blockType is -1.
    /// </summary>
    public sealed class Inflater
    {
        private const int StoredBlock = 7;
        private const int FixedBlock = 13;
        private const int DynamicBlock = 6;
        private const int StoredLengthKey = 60685;
        private const int EndOfBlockSymbol = 256;

        private BitReader bits;
        private BlockCodes codes;
        /// <summary>
        /// Set from the first header bit; once it is true, the next header request returns false
        /// and Read reports end of stream.
        /// </summary>
        private bool isFinalBlock;
        private int storedRemaining;
        private long blockStartBit;
        private long blockEndBit;
        private bool endOfStream;
        /// <summary>
        /// copyLength and copyDistance hold the unfinished part of a back-reference that did not
        /// fit in the caller's buffer, so the next Read can complete it before decoding new
        /// symbols.
        /// </summary>
        private int copyLength;
        private bool endOfBlock;
        /// <summary>
        /// History used by back-references; ReadBlockData rejects any distance larger than its
        /// size.
        /// </summary>
        private OutputWindow window = new OutputWindow(32769);
        private int blockType = -1;
        private int copyDistance = -1;

        public Inflater(Stream input)
        {
            bits = new BitReader(input);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0 || endOfStream)
            {
                return 0;
            }
            int total = 0;
            while (total < count)
            {
                // Parsing a header sets blockType, so this loop exits once a block is open or none
                // remains.
                while (blockType < 0 && !endOfStream)
                {
                    endOfStream = !ReadBlockHeader();
                }
                if (endOfStream)
                {
                    break;
                }
                int read = ReadBlockData(buffer, offset + total, count - total);
                // Zero means the current block is used up (stored bytes consumed, or the
                // end-of-block symbol already seen), so resetting blockType makes the next pass
                // read a new header.
                if (read <= 0)
                {
                    blockType = -1;
                }
                else
                {
                    total += read;
                }
            }
            return total;
        }

        private bool ReadBlockHeader()
        {
            if (isFinalBlock)
            {
                return false;
            }
            blockStartBit = bits.bitPosition;
            // One bit flags the last block, then four bits give the block kind, which is compared
            // against the three constants; the fields set in each branch tell ReadBlockData how to
            // proceed.
            isFinalBlock = bits.ReadBits(1) > 0;
            blockType = bits.ReadBits(4);
            if (blockType == StoredBlock)
            {
                // Stored data begins on a byte boundary, so the rest of the current byte is
                // dropped. After the 16-bit read the bit buffer is empty, which ReadBytes relies
                // on because it reads the stream directly.
                bits.AlignToByte();
                int length = bits.ReadBits(16) ^ StoredLengthKey;
                storedRemaining = length;
                codes = null;
                endOfBlock = true;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                codes = DeflateTables.FixedCodes;
                endOfBlock = false;
            }
            else if (blockType == DynamicBlock)
            {
                HuffmanEntry[] literalEntries;
                HuffmanEntry[] distanceEntries;
                ReadDynamicTrees(bits, out literalEntries, out distanceEntries);
                storedRemaining = 0;
                codes = DeflateTables.BuildCodes(literalEntries, distanceEntries);
                endOfBlock = false;
            }
            blockEndBit = bits.bitPosition;
            return true;
        }

        private int ReadBlockData(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == StoredBlock)
            {
                if (storedRemaining > 0)
                {
                    // Copies no more than the caller asked for; the remainder stays in
                    // storedRemaining for later calls.
                    int length = Math.Min(count, storedRemaining);
                    bits.ReadBytes(buffer, offset, length);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                // A back-reference cut off by the previous call is finished before any new symbol
                // is decoded.
                if (copyLength > 0)
                {
                    CopyMatch(buffer, ref offset, ref count);
                }
                while (count > 0)
                {
                    int symbol = DecodeSymbol(bits, codes.LiteralTree);
                    // The end-of-block symbol produces no output: the bytes already produced are
                    // returned, and the next call returns 0.
                    endOfBlock = symbol == EndOfBlockSymbol;
                    if (endOfBlock)
                    {
                        break;
                    }
                    if (symbol < 256)
                    {
                        buffer[offset++] = (byte)symbol;
                        window.WriteByte((byte)symbol);
                        count -= 1;
                    }
                    else if (symbol <= 285)
                    {
                        // A length symbol is followed by its extra length bits, then by a distance
                        // code decoded from the distance tree.
                        int length = ReadLength(bits, symbol);
                        int distance = ReadDistance(bits, codes.DistanceTree);
                        if (distance <= 0 || distance > window.size)
                        {
                            throw new InvalidDataException("Invalid back-reference distance.");
                        }
                        copyDistance = distance;
                        copyLength = length;
                        // If count runs out mid-copy, CopyMatch leaves the remainder in
                        // copyLength.
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }
            blockEndBit = bits.bitPosition;
            return offset - start;
        }

        /// <summary>
        /// Copies min(copyLength, count) bytes from copyDistance back. History is fetched once and
        /// is at most copyDistance bytes long, so a match longer than its distance repeats that
        /// chunk, reproducing the periodic pattern. For example, distance 3 and length 7 copy 3, 3,
        /// then 1 byte. Each chunk also goes into the window so a resumed copy sees the current
        /// history.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(copyLength, count);
            byte[] history = window.CopyFromHistory(copyDistance, Math.Min(length, copyDistance));
            count -= length;
            copyLength -= length;
            while (length > history.Length)
            {
                Array.Copy(history, 0, buffer, offset, history.Length);
                offset += history.Length;
                length -= history.Length;
                window.Write(history, 0, history.Length);
            }
            Array.Copy(history, 0, buffer, offset, length);
            offset += length;
            window.Write(history, 0, length);
        }

        /// <summary>
        /// Decodes and discards up to count bytes, and returns true only if all of them were
        /// produced before end of stream.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return count <= 0;
        }

        public void Drain()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        /// <summary>
        /// Follows One for a 1 bit and Zero for a 0 bit until reaching a leaf; a missing child
        /// means no code matches, so it throws.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, HuffmanTree node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
            }
            if (node == null)
            {
                throw new InvalidDataException("Invalid Huffman code.");
            }
            return node.Value;
        }

        private static int ReadLength(BitReader reader, int symbol)
        {
            int baseLength;
            int extraBits;
            DeflateTables.GetLengthBase(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + reader.ReadBits(extraBits);
            }
            return baseLength;
        }

        private static int ReadDistance(BitReader reader, HuffmanTree tree)
        {
            int code = DecodeSymbol(reader, tree);
            // Codes outside either distance table are rejected before indexing.
            if (code < 0 || code >= DeflateTables.DistanceBase.Length || code >= DeflateTables.DistanceExtraBits.Length)
            {
                throw new InvalidDataException("Invalid distance code.");
            }
            int baseDistance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtraBits[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }
            int extra = reader.ReadBits(extraBits);
            return baseDistance + extra;
        }

        private void ReadDynamicTrees(BitReader reader, out HuffmanEntry[] literalEntries, out HuffmanEntry[] distanceEntries)
        {
            // Header counts: 257 to 288 literal/length lengths, 1 to 32 distance lengths, and 4 to
            // 19 code-length code lengths of 3 bits each.
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = DeflateTables.CodeLengthOrder;
            int[] codeLengths = new int[19];
            // Code-length code lengths arrive in the order given by CodeLengthOrder; entries not
            // sent stay 0.
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = reader.ReadBits(3);
            }
            HuffmanTree codeLengthTree = DeflateTables.BuildTree(DeflateTables.CreateEntries(codeLengths));
            // Literal and distance lengths are read as one sequence and then split, so a repeat
            // run can cross the boundary between them.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
            literalEntries = new HuffmanEntry[literalCount];
            for (int j = 0; j < literalCount; j++)
            {
                literalEntries[j].Length = lengths[j];
            }
            DeflateTables.AssignCodes(literalEntries);
            distanceEntries = new HuffmanEntry[distanceCount];
            for (int k = 0; k < distanceCount; k++)
            {
                distanceEntries[k].Length = lengths[k + literalCount];
            }
            DeflateTables.AssignCodes(distanceEntries);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths. Symbol 16 repeats the previous length 3 to 6 times. Symbols
        /// 17 and 18 skip 3 to 10 and 11 to 138 entries, which stay 0 because the array starts
        /// zeroed. i advances by repeat - 1 because the loop adds one more.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, HuffmanTree tree, int count)
        {
            int[] lengths = new int[count];
            for (int i = 0; i < count; i++)
            {
                int symbol = DecodeSymbol(reader, tree);
                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = reader.ReadBits(2) + 3;
                    // A repeat at index 0 has no previous length, and a run past count would
                    // overrun the array, so both cases throw.
                    if (i == 0 || i + repeat > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat.");
                    }
                    for (int j = 0; j < repeat; j++)
                    {
                        lengths[i + j] = lengths[i - 1];
                    }
                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int repeat = reader.ReadBits(3) + 3;
                    i += repeat - 1;
                }
                else if (symbol == 18)
                {
                    int repeat = reader.ReadBits(7) + 11;
                    i += repeat - 1;
                }
            }
            return lengths;
        }
    }

    /// <summary>
    /// buffer holds bitCount loaded bits, bitIndex of which are consumed; bitPosition counts every
    /// bit consumed, including bits skipped by alignment.
    /// </summary>
    private sealed class BitReader
    {
        private uint buffer;
        private int bitIndex;
        private int bitCount;
        private Stream stream;
        internal long bitPosition;

        internal BitReader(Stream input)
        {
            stream = input;
        }

        internal int ReadBits(int count)
        {
            bitPosition += count;
            // Loads whole bytes above the existing bits until enough unconsumed bits are present.
            // Example: bitCount 8, bitIndex 6, count 5 needs 3 more bits, so one byte is loaded
            // (bitCount 16); bits 6 to 10 are returned, then the buffer shifts by 11, leaving
            // bitCount 5 and bitIndex 0. At end of input ReadByte returns -1 and the checked cast
            // throws OverflowException.
            for (int needed = count - (bitCount - bitIndex); needed > 0; needed -= 8)
            {
                buffer |= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
            }
            int result = (int)(buffer >> bitIndex) & ((1 << count) - 1);
            bitIndex += count;
            if (bitCount == bitIndex)
            {
                bitCount = bitIndex = 0;
                buffer = 0u;
                return result;
            }
            if (bitIndex >= 8)
            {
                buffer >>= bitIndex;
                bitCount -= bitIndex;
                bitIndex = 0;
            }
            return result;
        }

        /// <summary>
        /// Buffered bits always come from whole bytes, so discarding the unconsumed ones moves the
        /// reader to the next byte boundary of the stream; bitPosition still counts them.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitCount != bitIndex)
            {
                bitPosition += bitCount - bitIndex;
            }
            bitCount = bitIndex = 0;
            buffer = 0u;
        }

        /// <summary>
        /// Bypasses the bit buffer and adds eight times the bytes actually read to bitPosition.
        /// </summary>
        internal void ReadBytes(byte[] target, int offset, int count)
        {
            int read = stream.Read(target, offset, count);
            bitPosition += read << 3;
        }
    }

    /// <summary>
    /// Circular buffer of the last size bytes written; position is the next write index.
    /// </summary>
    private sealed class OutputWindow
    {
        private byte[] data;
        private int position;
        internal int size;
        internal long totalWritten;

        internal OutputWindow(int windowSize)
        {
            size = windowSize;
            data = new byte[windowSize];
        }

        internal void WriteByte(byte value)
        {
            data[position++] = value;
            if (position >= size)
            {
                position = 0;
            }
            totalWritten++;
        }

        internal void Write(byte[] source, int offset, int count)
        {
            totalWritten += count;
            // A write at least as large as the window keeps only its last size bytes.
            if (count >= size)
            {
                Array.Copy(source, offset + count - size, data, 0, size);
                position = 0;
                return;
            }
            // Wrapping write: with size 10, position 8 and count 5, 2 bytes go at the end and 3 at
            // the start, leaving position 3.
            if (position + count > size)
            {
                int first = size - position;
                int rest = position + count - size;
                Array.Copy(source, offset, data, position, first);
                Array.Copy(source, offset + first, data, 0, rest);
                position = rest;
                return;
            }
            Array.Copy(source, offset, data, position, count);
            position += count;
            if (position == size)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Returns length bytes starting distance bytes before position; the caller keeps length at
        /// most distance. A start before index 0 wraps to the end. Example: size 10, position 2,
        /// distance 5, length 4 takes data[7..9] and then data[0].
        /// </summary>
        internal byte[] CopyFromHistory(int distance, int length)
        {
            byte[] result = new byte[length];
            if (position >= distance)
            {
                Array.Copy(data, position - distance, result, 0, length);
            }
            else
            {
                int back = distance - position;
                if (back < length)
                {
                    Array.Copy(data, size - back, result, 0, back);
                    Array.Copy(data, 0, result, back, length - back);
                }
                else
                {
                    Array.Copy(data, size - back, result, 0, length);
                }
            }
            return result;
        }
    }
}
