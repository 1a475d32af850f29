/// <summary>
/// Compresses bytes written to a stream into bit-packed blocks. DeflateOutputStream buffers small
/// writes and hands chunks of at most 32768 bytes to BlockEncoder. BlockEncoder runs MatchFinder
/// over a SlidingWindow and HashChain, which turns each chunk into a TokenBuffer of literals,
/// matches and an end code. It then counts symbol frequencies, estimates the bit cost of a stored,
/// fixed-code and dynamic-code block, and writes the cheapest through BitWriter, which packs bits
/// low first into the base stream. Window, hash chain and bit buffer persist across blocks, so
/// chunks must arrive in stream order, and disposing the stream is what emits the final block.
/// </summary>
internal sealed class DeflateCompressor
{
    /// <summary>
    /// Write-only stream front end: Read, Seek, SetLength, Length and Position are inert and return
    /// zero or do nothing, so output cannot be rewound or measured through it.
    /// </summary>
    public sealed class DeflateOutputStream : System.IO.Stream, System.IDisposable
    {
        private System.IO.Stream baseStream;
        private bool leaveOpen;
        private bool isOpen;
        /// <summary>
        /// The encoder writes straight to the same base stream, so anything else writing to that
        /// stream while this one is open would land between bit-packed bytes.
        /// </summary>
        private BlockEncoder encoder;
        /// <summary>
        /// Staging area for writes under 8192 bytes; bufferCount is how many of its bytes are
        /// pending and never exceeds 8192.
        /// </summary>
        private byte[] buffer;
        private int bufferCount;
        public System.IO.Stream BaseStream
        {
            get
            {
                return baseStream;
            }
        }
        public DeflateOutputStream(System.IO.Stream stream) : this(stream, false)
        {
        }
        public DeflateOutputStream(System.IO.Stream stream, bool leaveOpen)
        {
            this.baseStream = stream;
            this.buffer = new byte[8192];
            this.isOpen = true;
            this.leaveOpen = leaveOpen;
            this.encoder = new BlockEncoder(stream);
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override long Length
        {
            get
            {
                return 0L;
            }
        }
        public override long Position
        {
            get
            {
                return 0L;
            }

            set
            {
            }
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return 0L;
        }

        public override void SetLength(long value)
        {
        }

        /// <summary>
        /// Guards Write and Flush once Dispose has cleared isOpen.
        /// </summary>
        private void EnsureOpen()
        {
            if (!isOpen)
            {
                throw new System.InvalidOperationException("Stream is closed.");
            }
        }

        public override int Read(byte[] data, int offset, int count)
        {
            return 0;
        }

        public override void Write(byte[] data, int offset, int count)
        {
            EnsureOpen();
            // Flushing first keeps byte order, because pending bytes must be compressed before any
            // of the new data. Example: 5000 buffered plus a 4000-byte write exceeds 8192, so the
            // 5000 go out as a block and the 4000 are then buffered.
            if (bufferCount + count > 8192)
            {
                FlushBuffer();
            }

            // Writes of 8192 bytes or more bypass the buffer and go to the encoder in chunks of at
            // most 32768 bytes, which is what the match finder's 65536-byte window can take after
            // keeping 32768 bytes of history. Example: 70000 bytes gives chunks of 32768, 32768
            // and 4464; exactly 32768 gives one chunk.
            if (count >= 8192)
            {
                int done = 0;
                for (; (done + 32768) < count; done = done + 32768)
                {
                    encoder.CompressBlock(data, offset + done, 32768, false);
                }

                encoder.CompressBlock(data, offset + done, count - done, false);
                return;
            }

            // Here count is under 8192 and the buffer was emptied if it could overflow, so the
            // copy always fits.
            System.Array.Copy(data, offset, buffer, bufferCount, count);
            bufferCount += count;
            // A full buffer is compressed at once instead of waiting for the next write.
            if (bufferCount == 8192)
            {
                FlushBuffer();
            }
        }

        /// <summary>
        /// Buffered chunks are compressed as non-final blocks; only WriteFinalBlock sets the final
        /// flag.
        /// </summary>
        private void FlushBuffer()
        {
            if (bufferCount > 0)
            {
                encoder.CompressBlock(buffer, 0, bufferCount, false);
                bufferCount = 0;
            }
        }

        /// <summary>
        /// Emits buffered data as a block, then an empty sync block so the output ends on a byte
        /// boundary, then flushes the base stream. The stream stays open, and later writes continue
        /// the same block sequence and window.
        /// </summary>
        public override void Flush()
        {
            EnsureOpen();
            if (bufferCount > 0)
            {
                FlushBuffer();
            }
            encoder.FinishBlock(true, false);
            BaseStream.Flush();
        }

        /// <summary>
        /// Buffered data, if any, becomes the final block; with nothing buffered, a fixed-code
        /// block holding only the end code is written as the final one. Either way the encoder pads
        /// the last partial byte because isFinal is true.
        /// </summary>
        private void WriteFinalBlock()
        {
            if (bufferCount > 0)
            {
                encoder.CompressBlock(buffer, 0, bufferCount, true);
            }
            else
            {
                encoder.FinishBlock(false, true);
            }
        }

        /// <summary>
        /// Runs its work once: isOpen guards the final block and the disposal of the base stream,
        /// and the closing Dispose() call reaches Dispose(bool), which then sees isOpen false and
        /// only calls the base class.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            if (isOpen)
            {
                WriteFinalBlock();
                buffer = null;
                encoder = null;
                // With leaveOpen the base stream stays usable by the caller after the final block
                // is written.
                if (!leaveOpen)
                {
                    baseStream.Dispose();
                    baseStream = null;
                }
                isOpen = false;
            }
            Dispose();
        }

        /// <summary>
        /// Close and Dispose through the Stream API (or a wrapping writer) end here, so they write
        /// the final block as the interface Dispose does.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && isOpen)
            {
                ((System.IDisposable)this).Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Turns one chunk at a time into a block on the output stream, keeping the match finder and
    /// bit writer across calls so matches may reach into earlier chunks and blocks pack without
    /// gaps.
    /// </summary>
    public sealed class BlockEncoder
    {
        public const int WindowSize = 32768;
        private System.IO.Stream outputStream;
        private BitWriter bitWriter;
        private MatchFinder matchFinder;
        public System.IO.Stream OutputStream
        {
            get
            {
                return outputStream;
            }
        }
        /// <summary>
        /// The four header settings below are static, so a value set here applies to every encoder
        /// in the process. The value -1 means unset and makes the getter return its default, so
        /// assigning -1 restores that default.
        /// </summary>
        private static int blockCodeBits = -1;
        public static int BlockCodeBits
        {
            get
            {
                if (blockCodeBits == -1)
                    return 4;

                return blockCodeBits;
            }

            set
            {
                blockCodeBits = value;
            }
        }
        private static int lengthXorMask = -1;
        public static int LengthXorMask
        {
            get
            {
                if (lengthXorMask == -1)
                    return 42730;

                return lengthXorMask;
            }

            set
            {
                lengthXorMask = value;
            }
        }
        private static int staticBlockCode = -1;
        public static int StaticBlockCode
        {
            get
            {
                if (staticBlockCode == -1)
                    return 5;

                return staticBlockCode;
            }

            set
            {
                staticBlockCode = value;
            }
        }
        private static int fixedBlockCode = -1;
        public static int FixedBlockCode
        {
            get
            {
                if (fixedBlockCode == -1)
                    return 11;

                return fixedBlockCode;
            }

            set
            {
                fixedBlockCode = value;
            }
        }
        private static int dynamicBlockCode = -1;
        public static int DynamicBlockCode
        {
            get
            {
                if (dynamicBlockCode == -1)
                    return 4;

                return dynamicBlockCode;
            }

            set
            {
                dynamicBlockCode = value;
            }
        }
        public BlockEncoder(System.IO.Stream stream)
        {
            this.outputStream = stream;
            this.bitWriter = new BitWriter(stream);
            this.matchFinder = new MatchFinder();
        }

        /// <summary>
        /// Walks the layout built by TokenBuffer: a symbol up to 256 is a single entry, and
        /// anything above starts a four-entry match (length code, length extra value, distance
        /// code, distance extra value) with two extraBits entries. Counts go into 286
        /// literal/length and 30 distance slots, and extraBitCount sums every match's extra bits so
        /// the cost estimates include them.
        /// </summary>
        internal void CountSymbolFrequencies(TokenBuffer tokens, out int[] literalFrequencies, out int[] distanceFrequencies, out int extraBitCount)
        {
            literalFrequencies = new int[286];
            distanceFrequencies = new int[30];
            extraBitCount = 0;
            int index = 0;
            int extraIndex = 0;
            while (index < tokens.symbols.mjs)
            {
                ushort symbol = (ushort)tokens.symbols[index];
                // Covers literal bytes and the end code 256, both one entry long.
                if (symbol <= 256)
                {
                    literalFrequencies[symbol]++;
                    index++;
                }
                else
                {
                    literalFrequencies[symbol]++;
                    distanceFrequencies[(ushort)tokens.symbols[index + 2]]++;
                    // Example: a match whose length and distance carry 1 and 5 extra bits adds 6.
                    extraBitCount = extraBitCount + (tokens.extraBits[extraIndex] + tokens.extraBits[extraIndex + 1]);
                    index = index + 4;
                    extraIndex = extraIndex + 2;
                }
            }
        }

        /// <summary>
        /// Writes a block with no data: the isFinal bit, then either the sync form or a fixed-code
        /// block holding only the end code. The GridPosition's Row is passed as the value and its
        /// Column as the bit count.
        /// </summary>
        public void FinishBlock(bool syncFlush, bool isFinal)
        {
            bitWriter.WriteBit(isFinal);
            if (syncFlush)
            {
                // A sync flush writes an empty stored block: after byte alignment the 16-bit
                // length field holds zero XORed with LengthXorMask, as in every stored block, so
                // the reader ends up on a byte boundary.
                bitWriter.WriteBits(StaticBlockCode, BlockCodeBits);
                bitWriter.FlushBits();
                bitWriter.WriteBits(0 ^ LengthXorMask, 16);
            }
            else
            {
                bitWriter.WriteBits(FixedBlockCode, BlockCodeBits);
                GridPosition endCode = DeflateTables.kcj[256];
                bitWriter.WriteBitsReversed(endCode.Row, endCode.Column);
            }
            // Only a final block pads the last partial byte; otherwise the leftover bits wait in
            // the buffer for the next block.
            if (isFinal)
            {
                bitWriter.FlushBits();
            }
        }

        /// <summary>
        /// Writes data uncompressed without tokenizing it, so the match finder never sees these
        /// bytes and later matches cannot refer to them. The count must fit the 16-bit length
        /// field.
        /// </summary>
        public void WriteStoredBlock(byte[] data, int offset, int count, bool isFinal)
        {
            bitWriter.WriteBit(isFinal);
            bitWriter.WriteBits(StaticBlockCode, BlockCodeBits);
            // Alignment is needed because WriteBytes goes straight to the stream and bypasses the
            // bit buffer.
            bitWriter.FlushBits();
            int length = count ^ LengthXorMask;
            bitWriter.WriteBits((ushort)length, 16);
            WriteBytes(data, offset, count);
        }

        public void CompressBlock(byte[] data, int offset, int count, bool isFinal)
        {
            // Tokenizing happens even when the block is later written stored, which keeps the
            // window and hash chain in step with every byte passed through here.
            TokenBuffer tokens = matchFinder.Tokenize(data, offset, count);
            tokens.AddEndOfBlock();
            int[] literalFrequencies, distanceFrequencies;
            int extraBitCount;
            CountSymbolFrequencies(tokens, out literalFrequencies, out distanceFrequencies, out extraBitCount);
            int[] literalLengths;
            literalLengths = DeflateTables.kdc(literalFrequencies);
            int[] distanceLengths;
            distanceLengths = DeflateTables.kdc(distanceFrequencies);
            int storedCost;
            // Stored cost is four bytes of length plus the data, in bits, plus padding to a byte
            // boundary based on FreeBits, the unused bits of the current partial byte. Example:
            // count 100 with 3 pending bits gives FreeBits 5, so 832 + 2 = 834; with 6 pending
            // bits FreeBits is 2, so 832 + 7 = 839.
            storedCost = (4 + count) * 8;
            if (bitWriter.FreeBits < 3)
            {
                storedCost += 5 + bitWriter.FreeBits;
            }
            else
            {
                storedCost += bitWriter.FreeBits - 3;
            }

            int dynamicCost;
            // Dynamic cost without its header: the coded symbol bits for both alphabets plus match
            // extra bits. The fixed cost comes from DeflateTables.kcs plus the same extra bits.
            dynamicCost = DeflateTables.kcr(literalLengths, literalFrequencies) + DeflateTables.kcr(distanceLengths, distanceFrequencies) + extraBitCount;
            int fixedCost;
            fixedCost = DeflateTables.kcs(literalLengths, distanceLengths) + extraBitCount;
            bool dynamicNotBest;
            // Cheap test first: if dynamic already loses without its header, the header cost is
            // never computed; otherwise the header is added and the test repeated. Dynamic is
            // chosen only when it is strictly cheaper than both others.
            dynamicNotBest = (fixedCost <= dynamicCost) || (storedCost <= dynamicCost);
            if (!dynamicNotBest)
            {
                int dynamicTotal;
                dynamicTotal = dynamicCost + ComputeDynamicHeaderCost(literalLengths, distanceLengths);
                dynamicNotBest = (fixedCost <= dynamicTotal) || (storedCost <= dynamicTotal);
            }

            bool storedBeatsFixed;
            // Ties between stored and fixed go to fixed.
            storedBeatsFixed = storedCost < fixedCost;
            bitWriter.WriteBit(isFinal);
            // Stored path: align, write the masked length, and copy the raw bytes past the bit
            // buffer; the tokens are discarded.
            if (storedBeatsFixed && dynamicNotBest)
            {
                bitWriter.WriteBits(StaticBlockCode, BlockCodeBits);
                bitWriter.FlushBits();
                int length;
                length = count ^ LengthXorMask;
                bitWriter.WriteBits(length, 16);
                bitWriter.FlushBits();
                WriteBytes(data, offset, count);
            }
            else if (dynamicNotBest)
            {
                // Fixed path codes the tokens with the shared tables DeflateTables.kcj and kck, so
                // no header is needed.
                bitWriter.WriteBits(FixedBlockCode, BlockCodeBits);
                WriteTokens(tokens, DeflateTables.kcj, DeflateTables.kck);
            }
            else
            {
                // The header built from the same lengths is written first, then the tokens, coded
                // with tables that DeflateTables.kct builds from those lengths.
                bitWriter.WriteBits(DynamicBlockCode, BlockCodeBits);
                GridPosition[] literalCodes, distanceCodes;
                WriteDynamicHeader(literalLengths, distanceLengths);
                literalCodes = DeflateTables.kct(literalLengths);
                distanceCodes = DeflateTables.kct(distanceLengths);
                WriteTokens(tokens, literalCodes, distanceCodes);
            }

            if (isFinal)
            {
                bitWriter.FlushBits();
            }
        }

        /// <summary>
        /// Replacing the match finder drops the window and hash history, so later blocks cannot
        /// match bytes written before this call.
        /// </summary>
        public void ResetMatchFinder()
        {
            matchFinder = new MatchFinder();
        }

        /// <summary>
        /// Mirrors the layout read in CountSymbolFrequencies: index moves one entry for a literal
        /// and four for a match, and extraIndex moves two per match. Extra values are written
        /// plainly, low bit first, and are skipped when their bit count is zero.
        /// </summary>
        private void WriteTokens(TokenBuffer tokens, GridPosition[] literalCodes, GridPosition[] distanceCodes)
        {
            for (int index = 0, extraIndex = 0; index < tokens.symbols.mjs;)
            {
                int symbol;
                symbol = (ushort)tokens.symbols[index];
                if (symbol <= 256)
                {
                    GridPosition code;
                    code = literalCodes[symbol];
                    // Codes are written reversed, while extra values below go through WriteBits
                    // unreversed.
                    bitWriter.WriteBitsReversed(code.Row, code.Column);
                    index++;
                }
                else
                {
                    GridPosition code;
                    code = literalCodes[symbol];
                    bitWriter.WriteBitsReversed(code.Row, code.Column);
                    if (tokens.extraBits[extraIndex] > 0)
                    {
                        bitWriter.WriteBits((ushort)tokens.symbols[index + 1], tokens.extraBits[extraIndex]);
                    }

                    index += 2;
                    extraIndex++;
                    code = distanceCodes[(ushort)tokens.symbols[index]];
                    bitWriter.WriteBitsReversed(code.Row, code.Column);
                    if (tokens.extraBits[extraIndex] > 0)
                    {
                        bitWriter.WriteBits((ushort)tokens.symbols[index + 1], tokens.extraBits[extraIndex]);
                    }

                    index += 2;
                    extraIndex++;
                }
            }
        }

        /// <summary>
        /// Goes directly to the underlying stream, so callers align the bit writer before calling.
        /// </summary>
        private void WriteBytes(byte[] data, int offset, int count)
        {
            OutputStream.Write(data, offset, count);
        }

        /// <summary>
        /// Trailing zero lengths are trimmed, keeping at least 257 literal/length and 1 distance
        /// entry, and both lists are joined and passed to DeflateTables.kde. In its output every
        /// entry of 16 or more is followed by one extra value, which the counting loop skips and
        /// the writing loop emits with DeflateTables.kdd(symbol) bits.
        /// </summary>
        private void WriteDynamicHeader(int[] literalLengths, int[] distanceLengths)
        {
            int[] codeLengthFrequencies = new int[19];
            int literalCount;
            literalCount = 286;
            while (literalCount > 257)
            {
                if (literalLengths[literalCount - 1] == 0)
                    literalCount--;
                else
                    break;
            }

            int distanceCount;
            distanceCount = 30;
            while (distanceCount > 1)
            {
                if (distanceLengths[distanceCount - 1] == 0)
                    distanceCount--;
                else
                    break;
            }

            int[] lengths;
            // Example: if the last nonzero literal length sits at index 269, literalCount is 270
            // and the first header field written below is 13.
            lengths = new int[literalCount + distanceCount];
            System.Array.Copy(literalLengths, 0, lengths, 0, literalCount);
            System.Array.Copy(distanceLengths, 0, lengths, literalCount, distanceCount);
            int[] encoded;
            encoded = DeflateTables.kde(lengths, 0, lengths.Length);
            for (int i = 0; i < encoded.Length; i++)
            {
                codeLengthFrequencies[encoded[i]]++;
                if (encoded[i] >= 16)
                {
                    i++;
                }
            }

            int[] codeLengthLengths, order;
            // Lengths for the 19 code-length symbols come from DeflateTables.kdb with 7 as its
            // second argument. They are written in the order given by DeflateTables.kcm, and
            // trailing zeros in that order are trimmed, keeping at least 4.
            codeLengthLengths = DeflateTables.kdb(codeLengthFrequencies, 7);
            order = DeflateTables.kcm;
            int codeLengthCount;
            codeLengthCount = 19;
            while (codeLengthCount > 4)
            {
                if (codeLengthLengths[order[codeLengthCount - 1]] == 0)
                    codeLengthCount--;
                else
                    break;
            }

            // The three counts are stored less 257, 1 and 4 in 5, 5 and 4 bits, followed by 3 bits
            // per code-length entry.
            int literalHeader;
            literalHeader = literalCount - 257;
            bitWriter.WriteBits(literalHeader, 5);
            int distanceHeader;
            distanceHeader = distanceCount - 1;
            bitWriter.WriteBits(distanceHeader, 5);
            int codeLengthHeader;
            codeLengthHeader = codeLengthCount - 4;
            bitWriter.WriteBits(codeLengthHeader, 4);
            for (int i = 0; i < codeLengthCount; i++)
            {
                bitWriter.WriteBits(codeLengthLengths[order[i]], 3);
            }

            GridPosition[] codeLengthCodes;
            codeLengthCodes = DeflateTables.kct(codeLengthLengths);
            for (int i = 0; i < encoded.Length; i++)
            {
                int symbol = encoded[i];
                bitWriter.WriteBitsReversed(codeLengthCodes[symbol].Row, codeLengthCodes[symbol].Column);
                if (symbol < 16)
                {
                    continue;
                }

                i++;
                bitWriter.WriteBits(encoded[i], DeflateTables.kdd(symbol));
            }
        }

        /// <summary>
        /// Bit cost of the dynamic header, used only for CompressBlock's choice. It trims like
        /// WriteDynamicHeader but passes the literal and distance lengths to DeflateTables.kde
        /// separately, gathers frequencies and extra bits over both results, and gets code-length
        /// lengths from DeflateTables.kdc.
        /// </summary>
        private int ComputeDynamicHeaderCost(int[] literalLengths, int[] distanceLengths)
        {
            int[] codeLengthFrequencies = new int[19];
            int extraBitCount = 0;
            int literalCount;
            literalCount = 286;
            while (literalCount > 257)
            {
                if (literalLengths[literalCount - 1] == 0)
                    literalCount--;
                else
                    break;
            }

            int[] encodedLiterals;
            encodedLiterals = DeflateTables.kde(literalLengths, 0, literalCount);
            for (int i = 0; i < encodedLiterals.Length; i++)
            {
                codeLengthFrequencies[encodedLiterals[i]]++;
                if (encodedLiterals[i] >= 16)
                {
                    extraBitCount = extraBitCount + DeflateTables.kdd(encodedLiterals[i]);
                    i++;
                }
            }

            int distanceCount;
            distanceCount = 30;
            while (distanceCount > 1)
            {
                if (distanceLengths[distanceCount - 1] == 0)
                    distanceCount--;
                else
                    break;
            }

            int[] encodedDistances;
            encodedDistances = DeflateTables.kde(distanceLengths, 0, distanceCount);
            for (int i = 0; i < encodedDistances.Length; i++)
            {
                codeLengthFrequencies[encodedDistances[i]]++;
                if (encodedDistances[i] >= 16)
                {
                    extraBitCount = extraBitCount + DeflateTables.kdd(encodedDistances[i]);
                    i++;
                }
            }

            int[] codeLengthLengths;
            codeLengthLengths = DeflateTables.kdc(codeLengthFrequencies);
            int codeLengthCount;
            codeLengthCount = 19;
            while (codeLengthCount > 4)
            {
                if (codeLengthLengths[DeflateTables.kcm[codeLengthCount - 1]] == 0)
                    codeLengthCount--;
                else
                    break;
            }

            int codeLengthCost, codeLengthHeader, total;
            codeLengthCost = DeflateTables.kcr(codeLengthFrequencies, codeLengthLengths);
            codeLengthHeader = codeLengthCount - 4;
            // Sum of 14 bits for the three count fields, 3 bits per code-length entry
            // (codeLengthHeader + 4 equals codeLengthCount), the coded code-length symbols and
            // their extra bits. Example: 15 entries, 120 coded bits and 20 extra bits give 14 + 45
            // + 120 + 20 = 199.
            total = 14 + ((codeLengthHeader + 4) * 3) + codeLengthCost + extraBitCount;
            return total;
        }
    }

    /// <summary>
    /// Search limits for MatchFinder: GoodLength cuts the chain budget once reached, LazyLength
    /// turns off the one-step lookahead for matches at least that long, NiceLength ends a search
    /// early and, at zero or less, selects the literal-only path, and MaxChain caps the candidates
    /// examined per search.
    /// </summary>
    private sealed class MatchConfig
    {
        public static readonly MatchConfig Default = new MatchConfig { GoodLength = 8, LazyLength = 32, NiceLength = 128, MaxChain = 256 };
        public int GoodLength;
        public int LazyLength;
        public int NiceLength;
        public int MaxChain;
    }

    /// <summary>
    /// Holds up to 65536 bytes of input in a SlidingWindow with a HashChain over it. The chain's
    /// counter is advanced once per byte, by insert or skip, so it lines up with window positions
    /// and relative distances stay valid across slides.
    /// </summary>
    private sealed class MatchFinder
    {
        /// <summary>
        /// Distance holds the candidate's position relative to the chunk start, not the backward
        /// distance, and is -1 with Length2 0 when nothing matched; TokenizeLazy converts it.
        /// </summary>
        internal struct Match
        {
            public int Distance;
            public int Length2;
        }

        internal MatchConfig Config
        {
            get
            {
                return config;
            }
        }
        private SlidingWindow window;
        private HashChain hashChain;
        private MatchConfig config;
        /// <summary>
        /// Window index up to which bytes have been inserted into the hash chain; bytes from there
        /// to the end of earlier input are inserted by the next Tokenize.
        /// </summary>
        private int hashedCount = 0;

        internal MatchFinder() : this(MatchConfig.Default)
        {
        }

        internal MatchFinder(MatchConfig matchConfig)
        {
            config = matchConfig;
            window = new SlidingWindow(65536);
            hashChain = new HashChain(32768);
        }

        /// <summary>
        /// Adds bytes to the window without tokenizing or hashing them, with the same slide and
        /// hashedCount bookkeeping as Tokenize, so the next Tokenize inserts them into the chain.
        /// </summary>
        public void AppendInput(byte[] data, int offset, int count)
        {
            if ((this.window.Count + count) > this.window.Capacity)
            {
                int shift = this.window.Count - 32768;
                this.window.Slide(shift);
                if (this.hashedCount < shift)
                {
                    hashChain.Skip(shift - this.hashedCount);
                    this.hashedCount = 0;
                }
                else
                {
                    this.hashedCount -= shift;
                }
            }

            this.window.Append(data, offset, count);
        }

        public TokenBuffer Tokenize(byte[] data, int offset, int count)
        {
            TokenBuffer tokens;
            // When the chunk would not fit, the window keeps its last 32768 bytes. Example: 60000
            // held plus 8192 arriving exceeds 65536, so shift is 27232. If some discarded bytes
            // were never hashed, the chain counter skips past them to stay aligned. This relies on
            // count being at most 32768.
            if ((window.Count + count) > window.Capacity)
            {
                int shift = window.Count - 32768;
                window.Slide(shift);
                if (hashedCount < shift)
                {
                    hashChain.Skip(shift - hashedCount);
                    hashedCount = 0;
                }
                else
                {
                    hashedCount -= shift;
                }
            }

            int start;
            start = window.Count;
            window.Append(data, offset, count);
            // Bytes the previous call left unhashed, such as its last two, which cannot start a
            // three-byte hash, are inserted before the new chunk is searched.
            if (this.hashedCount < start)
            {
                hashChain.InsertRange(window.Data, hashedCount, start - hashedCount);
            }

            if (this.Config.NiceLength > 0)
            {
                tokens = TokenizeLazy(hashChain, window.Data, start, count, out hashedCount);
            }
            else
            {
                tokens = TokenizeLiterals(window.Data, start, count);
            }

            return tokens;
        }

        private TokenBuffer TokenizeLiterals(byte[] data, int start, int count)
        {
            TokenBuffer tokens;
            tokens = new TokenBuffer();
            for (int i = 0; i < count; i++)
            {
                tokens.AddLiteral(data[i]);
            }

            return tokens;
        }

        /// <summary>
        /// Greedy matching with one step of lookahead. The loop stops two bytes before the end
        /// because the hash reads three bytes, and the remaining bytes become literals. hashedEnd
        /// reports the window index the chain has reached, so the next Tokenize inserts the rest.
        /// </summary>
        private TokenBuffer TokenizeLazy(HashChain chain, byte[] data, int start, int count, out int hashedEnd)
        {
            TokenBuffer tokens;
            tokens = new TokenBuffer();
            object pending = null;
            HashChain.ChainCursor candidates;
            Match match;
            int position = 0;
            while (position < (count - 2))
            {
                candidates = chain.GetCandidates(data, start + position);
                // No earlier position shares this hash, so the byte is a literal; it is still
                // inserted so later positions can match it.
                if (candidates == null)
                {
                    tokens.AddLiteral(data[start + position]);
                    chain.Insert(data, start + position);
                    position++;
                    continue;
                }

                // A match found by the previous iteration's lookahead is reused rather than
                // searched again.
                if (pending != null)
                {
                    match = (Match)pending;
                    pending = null;
                }
                else
                {
                    match = FindLongestMatch(data, start, count, position, candidates, 3);
                }

                bool useMatch;
                useMatch = match.Length2 >= 3;
                HashChain.ChainCursor nextCandidates;
                Match nextMatch;
                // For a match shorter than LazyLength, the next position is searched with a
                // minimum one longer. If that wins, this byte goes out as a literal and the longer
                // match is carried in pending. Example: length 4 here and 6 at the next position
                // gives a literal, then the length-6 match.
                if (useMatch && ((position < (count - 3)) && (match.Length2 < config.LazyLength)))
                {
                    nextCandidates = chain.GetCandidates(data, start + position + 1);
                    if (nextCandidates != null)
                    {
                        nextMatch = FindLongestMatch(data, start, count, position + 1, nextCandidates, match.Length2 + 1);
                        if (nextMatch.Length2 > match.Length2)
                        {
                            pending = nextMatch;
                            useMatch = false;
                        }
                    }
                }

                if (useMatch)
                {
                    // match.Distance is the candidate's chunk-relative position, so position minus
                    // it is the backward distance. Example: at position 100, a candidate 40 bytes
                    // back has Distance 60, giving 40.
                    tokens.AddMatch(position - match.Distance, match.Length2);
                    chain.Insert(data, start + position);
                    position += match.Length2;
                    // Only the match's first byte is hashed; Skip advances the chain counter over
                    // the other Length2 - 1 bytes so it keeps pace with position.
                    chain.Skip(match.Length2 - 1);
                }
                else
                {
                    tokens.AddLiteral(data[start + position]);
                    chain.Insert(data, start + position);
                    position++;
                }
            }

            hashedEnd = start + position;
            for (; position < count; position++)
            {
                tokens.AddLiteral(data[start + position]);
            }

            return tokens;
        }

        /// <summary>
        /// Walks candidates newest first. Before a full compare it tests the byte at checkIndex,
        /// first minLength - 1 and later the current best length, so a candidate that cannot reach
        /// the best is rejected with one comparison. Lengths stop at 258 and at the chunk end, and
        /// equal lengths replace the best, so ties go to the farther candidate.
        /// </summary>
        private Match FindLongestMatch(byte[] data, int start, int count, int position, HashChain.ChainCursor candidates, int minLength)
        {
            int chainLimit = config.MaxChain;
            int bestLength = 0;
            int bestPosition = -1;
            int steps = 0;
            int checkIndex = minLength - 1;
            int current = start + position;
            while (candidates.MoveNext())
            {
                // Candidate positions can be negative, pointing at earlier chunks still held in
                // the window before start.
                int candidatePosition = position - candidates.Position2;
                if (position + checkIndex >= count)
                {
                    break;
                }

                int candidateStart = start + candidatePosition;
                if (data[candidateStart + checkIndex] == data[current + checkIndex])
                {
                    int length = 0;
                    while (length < 258 && position + length < count && data[candidateStart + length] == data[current + length])
                    {
                        length++;
                    }

                    if (length >= bestLength)
                    {
                        bestLength = length;
                        checkIndex = length;
                        bestPosition = candidatePosition;
                        if (bestLength >= config.NiceLength)
                        {
                            break;
                        }
                    }

                    // The budget is quartered on every candidate that passes the byte test while
                    // the best is at least GoodLength. Example: MaxChain 256 drops to 64, then 16.
                    if (bestLength >= config.GoodLength)
                    {
                        chainLimit >>= 2;
                    }
                }

                if ((steps = (steps + 1)) >= chainLimit)
                {
                    break;
                }
            }

            return new Match { Distance = bestPosition, Length2 = bestLength };
        }
    }

    /// <summary>
    /// Hashes three bytes into 256 buckets. heads holds, per bucket, the counter value of the
    /// latest insert, with 65535 meaning empty, and chain holds at each counter slot modulo
    /// windowSize the gap back to the previous insert with the same hash, where 0 ends the chain.
    /// </summary>
    private sealed class HashChain
    {
        private int windowSize;
        private ushort[] chain;
        private int[] heads;
        private int position;
        internal HashChain(int size)
        {
            windowSize = size;
            chain = new ushort[windowSize];
            heads = new int[256];
            for (int i = 0; i < 256; i++)
            {
                heads[i] = 65535;
            }
        }

        /// <summary>
        /// Clears heads and the counter; chain entries are left in place but cannot be reached
        /// since every head is empty.
        /// </summary>
        internal void Reset()
        {
            position = 0;
            for (int i = 0; i < 256; i++)
            {
                heads[i] = 65535;
            }
        }

        /// <summary>
        /// Called before the current position is inserted, so position is the current byte's
        /// counter and the returned distance is how many bytes back the newest same-hash position
        /// lies. Returns null when the bucket is empty or its head is more than windowSize back.
        /// </summary>
        internal ChainCursor GetCandidates(byte[] data, int offset)
        {
            int hash = Hash(data, offset);
            if (heads[hash] == 65535)
            {
                return null;
            }

            if ((position - heads[hash]) > windowSize)
            {
                return null;
            }

            return new ChainCursor(this, position - heads[hash]);
        }

        internal void Insert(byte[] data, int offset)
        {
            int slot, rebase;
            int hash;
            hash = Hash(data, offset);
            slot = position % windowSize;
            // A head that is empty or a full window back ends the chain with gap 0, and stored
            // gaps stay below windowSize so they fit a ushort.
            if (heads[hash] == 65535 || (position - heads[hash]) >= windowSize)
            {
                chain[slot] = 0;
            }
            else
            {
                chain[slot] = (ushort)(position - heads[hash]);
            }

            heads[hash] = position;
            position++;
            // Once the counter reaches 16777216 it is lowered by a multiple of windowSize, so slot
            // numbers (counter modulo windowSize) and relative gaps are unchanged, and heads older
            // than that are set to 0. Example: with windowSize 32768, rebase is 16744448 and the
            // counter becomes 32768.
            if (position >= 16777216)
            {
                rebase = position - windowSize;
                rebase -= rebase % windowSize;
                for (int i = 0; i < heads.Length; i++)
                {
                    if (heads[i] < rebase)
                    {
                        heads[i] = 0;
                    }
                    else
                    {
                        heads[i] -= rebase;
                    }
                }

                position -= rebase;
            }
        }

        internal void InsertRange(byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Insert(data, offset + i);
            }
        }

        /// <summary>
        /// Advances the counter without storing anything, for bytes that are never hashed.
        /// </summary>
        internal void Skip(int count)
        {
            position = position + count;
        }

        /// <summary>
        /// Sum of the three bytes truncated to a byte; example: 200 + 100 + 10 = 310 gives bucket
        /// 54.
        /// </summary>
        private static int Hash(byte[] data, int offset)
        {
            return (byte)(data[offset] + data[offset + 1] + data[offset + 2]);
        }

        /// <summary>
        /// Yields the starting distance on the first MoveNext, then on each later call adds the gap
        /// stored at that position's slot. It ends after a zero gap or once the distance exceeds
        /// windowSize, and stays ended.
        /// </summary>
        internal sealed class ChainCursor
        {
            private HashChain owner;
            private int distance;
            private int state = 0;
            internal int Position2
            {
                get
                {
                    return distance;
                }
            }
            internal ChainCursor(HashChain owner, int distance)
            {
                this.owner = owner;
                this.distance = distance;
            }

            internal bool MoveNext()
            {
                if (state == 0)
                {
                    state = 1;
                    return true;
                }

                if (state == 1)
                {
                    ushort step = owner.chain[(owner.position - distance) % owner.windowSize];
                    if (step != 0)
                    {
                        distance += step;
                        if (distance <= owner.windowSize)
                        {
                            return true;
                        }
                    }

                    state = 2;
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Fixed byte array filled from the front, with Count as the used prefix; Append does not check
    /// capacity, so callers slide first.
    /// </summary>
    private sealed class SlidingWindow
    {
        private int capacity;
        private byte[] data;
        private int count = 0;
        public byte[] Data
        {
            get
            {
                return data;
            }
        }
        public int Capacity
        {
            get
            {
                return capacity;
            }
        }
        public int Count
        {
            get
            {
                return count;
            }
        }
        public SlidingWindow(int size)
        {
            capacity = size;
            data = new byte[size];
        }

        public void Append(byte[] source, int offset, int length)
        {
            System.Array.Copy(source, offset, data, count, length);
            this.count += length;
        }

        /// <summary>
        /// Drops the first shift bytes by moving the rest to the front, so every index into Data
        /// moves down by shift.
        /// </summary>
        public void Slide(int shift)
        {
            System.Array.Copy(data, shift, data, 0, Count - shift);
            this.count -= shift;
        }

        public void Clear()
        {
            this.count = 0;
        }
    }

    /// <summary>
    /// Token stream for one block: symbols holds a literal or end code as one entry and a match as
    /// four, extraBits holds two bit counts per match, and byteCount counts the input bytes
    /// covered.
    /// </summary>
    public sealed class TokenBuffer
    {
        internal int byteCount = 0;
        internal SymbolList symbols = new SymbolList();
        internal SymbolList extraBits = new SymbolList();
        public TokenBuffer()
        {
        }

        public void AddLiteral(byte value)
        {
            symbols.kdo(value);
            byteCount++;
        }

        /// <summary>
        /// Splits length and distance into the code, extra value and extra bit count that
        /// DeflateTables.kcz and kda return through their out parameters, stored in the order
        /// CountSymbolFrequencies and WriteTokens read them.
        /// </summary>
        public void AddMatch(int distance, int length)
        {
            int lengthCode;
            int lengthExtra;
            int lengthExtraBits;
            DeflateTables.kcz(length, out lengthCode, out lengthExtra, out lengthExtraBits);
            int distanceCode;
            int distanceExtra;
            int distanceExtraBits;
            DeflateTables.kda(distance, out distanceCode, out distanceExtra, out distanceExtraBits);
            symbols.kdo((ushort)lengthCode);
            symbols.kdo((ushort)lengthExtra);
            extraBits.kdo((byte)lengthExtraBits);
            symbols.kdo((ushort)distanceCode);
            symbols.kdo((ushort)distanceExtra);
            extraBits.kdo((byte)distanceExtraBits);
            byteCount += length;
        }

        /// <summary>
        /// CompressBlock appends this after tokenizing, so every compressed block ends with the end
        /// code 256.
        /// </summary>
        internal void AddEndOfBlock()
        {
            symbols.kdo(256);
        }
    }

    /// <summary>
    /// Packs bits low first: new bits go above those pending and each full byte is written to the
    /// stream at once, so at most 7 bits are held between calls.
    /// </summary>
    private sealed class BitWriter
    {
        private uint bitBuffer;
        private int bitCount;
        private System.IO.Stream stream;
        internal System.IO.Stream Stream
        {
            get
            {
                return stream;
            }
        }
        internal int FreeBits
        {
            get
            {
                // Unused bits in the current partial byte: bitCount 3 gives 5, and an empty buffer
                // gives 0.
                return (32 - bitCount) % 8;
            }
        }
        internal BitWriter(System.IO.Stream stream)
        {
            this.stream = stream;
        }

        internal void WriteBit(bool value)
        {
            WriteBits(value != false ? 1 : 0, 1);
        }

        /// <summary>
        /// value must fit in count bits, since higher bits stay in the buffer and mix into later
        /// output; a negative value throws OverflowException from the checked conversion to uint.
        /// With at most 7 bits pending, count up to 25 fits the 32-bit buffer.
        /// </summary>
        internal void WriteBits(int value, int count)
        {
            uint buffer;
            int pending;
            buffer = bitBuffer | checked((uint)value << bitCount);
            pending = bitCount + count;
            while (pending >= 8)
            {
                Stream.WriteByte((byte)buffer);
                buffer = buffer >> 8;
                pending = pending - 8;
            }

            bitCount = pending;
            bitBuffer = buffer;
        }

        /// <summary>
        /// Reverses the low count bits before writing, for codes sent most significant bit first.
        /// Example: value 6 (110) with count 3 is written as 3 (011).
        /// </summary>
        internal void WriteBitsReversed(int value, int count)
        {
            int reversed = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                reversed = reversed << 1;
                reversed |= value & 1;
                value = value >> 1;
            }

            WriteBits(reversed, count);
        }

        /// <summary>
        /// Pads the partial byte with zero bits and writes it; does nothing when already aligned.
        /// </summary>
        internal void FlushBits()
        {
            if (bitCount > 0)
            {
                Stream.WriteByte((byte)bitBuffer);
                bitBuffer = 0U;
                bitCount = 0;
            }
        }
    }
}
