/*
 * Holds one control element as eight status flags, an 8-bit error code and two 16-bit values, and
 * converts it between three forms: a 6-byte block read from a PLC buffer, a slash-separated text
 * string, and a 6-byte block for writing back. The byte constructors decode the first word with
 * bit masks, and ToBytes rebuilds that word from the same bit positions. GetBit serves single-bit
 * reads by word and bit number. Equals and GetHashCode let elements be compared by value.
 */
using System;
using System.Collections;
using JaltaTec.Util;
using System.Diagnostics;

namespace JaltaTec.EvtaVel.AB.Legacy.Data
{
    /// <summary>
    /// Represents a MicroLogix 'R' file element
    /// </summary>
    public class Control
    {
        #region Private variables...

        /// <summary>
        /// The number after each flag is its bit position in status word 0. The byte constructors,
        /// GetBit and ToBytes all rely on these same positions, so a change to one must be made in
        /// all of them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _en; // 15
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _eu; // 14
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _dn; // 13
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _em; // 12
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _er; // 11
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _ul; // 10
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _in; // 9
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _fd; // 8
        /// <summary>
        /// Error code taken from bits 7-0 of status word 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte _err; // 7-0
        /// <summary>
        /// Word 1 of the element, at byte offset 2.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _len;
        /// <summary>
        /// Word 2 of the element, at byte offset 4.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _pos;

        #endregion Private variables...

        /// <summary>
        /// Leaves every flag false and every number zero.
        /// </summary>
        public Control() { }

        /// <summary>
        /// Element n starts at offset + n * 6; for example, element 3 with offset 4 reads bytes 22
        /// through 27. No length check is done here, so BitConverter throws when the buffer is too
        /// short.
        /// </summary>
        internal Control(byte[] fromPLC, int offset, int element)
        {
            // BitConverter reads the word in the host's byte order. On a little-endian machine the
            // first byte therefore holds the error code and the second byte holds the flags.
            ushort temp = BitConverter.ToUInt16(fromPLC, offset + element * 6);
            _en     = ((temp & 0x8000) == 0x8000);
            _eu     = ((temp & 0x4000) == 0x4000);
            _dn     = ((temp & 0x2000) == 0x2000);
            _em     = ((temp & 0x1000) == 0x1000);
            _er     = ((temp & 0x800) == 0x800);
            _ul     = ((temp & 0x400) == 0x400);
            _in     = ((temp & 0x200) == 0x200);
            _fd     = ((temp & 0x100) == 0x100);
            // Masking with 0xFF keeps only bits 7-0. For example, 0xA005 gives EN and DN set and
            // an error code of 5.
            _err    = (byte)(temp & 0xFF);
            _len    = BitConverter.ToInt16(fromPLC, (int)offset + 2 + element * 6);
            _pos    = BitConverter.ToInt16(fromPLC, (int)offset + 4 + element * 6);
        }

        /// <summary>
        /// Decodes the same 6-byte layout as the constructor above, whatever model is passed.
        /// </summary>
        internal Control(byte[] fromPLC, int offset, int element, Model model)
        {
            ushort temp = BitConverter.ToUInt16(fromPLC, offset + element * 6);
            _en = ((temp & 0x8000) == 0x8000);
            _eu = ((temp & 0x4000) == 0x4000);
            _dn = ((temp & 0x2000) == 0x2000);
            _em = ((temp & 0x1000) == 0x1000);
            _er = ((temp & 0x800) == 0x800);
            _ul = ((temp & 0x400) == 0x400);
            _in = ((temp & 0x200) == 0x200);
            _fd = ((temp & 0x100) == 0x100);
            _err = (byte)(temp & 0xFF);
            _len = BitConverter.ToInt16(fromPLC, (int)offset + 2 + element * 6);
            _pos = BitConverter.ToInt16(fromPLC, (int)offset + 4 + element * 6);
        }

        public Control(bool EN, bool EU, bool DN, bool EM, bool ER, bool UL, bool IN, bool FD, byte ERR, short LEN, short POS)
        {
            _en     = EN;
            _eu     = EU;
            _dn     = DN;
            _em     = EM;
            _er     = ER;
            _ul     = UL;
            _in     = IN;
            _fd     = FD;
            _err    = ERR;
            _len    = LEN;
            _pos    = POS;
        }

        /// <summary>
        /// Constructor using string: EN/EU/DN/EM/ER/UL/IN/FD/ERR/LEN/POS
        /// </summary>
        /// <param name="values"></param>
        public Control(string values)
        {
            // Fields must come in ToString's order: eight flags, then ERR, LEN and POS.
            string[] temp = values.Split('/');
            if(temp.Length != 11)
                throw new ArgumentException("Invalid string to convert to Control data type");

            // Only "1", "TRUE" and "True" give true; any other text, including "true" or "0",
            // gives false. Because bool.ToString writes "True" or "False", the output of ToString
            // parses back to the same flags.
            _en = (temp[0] == "1" || temp[0] == "TRUE" || temp[0] == "True") ? true : false;
            _eu = (temp[1] == "1" || temp[1] == "TRUE" || temp[1] == "True") ? true : false;
            _dn = (temp[2] == "1" || temp[2] == "TRUE" || temp[2] == "True") ? true : false;
            _em = (temp[3] == "1" || temp[3] == "TRUE" || temp[3] == "True") ? true : false;
            _er = (temp[4] == "1" || temp[4] == "TRUE" || temp[4] == "True") ? true : false;
            _ul = (temp[5] == "1" || temp[5] == "TRUE" || temp[5] == "True") ? true : false;
            _in = (temp[6] == "1" || temp[6] == "TRUE" || temp[6] == "True") ? true : false;
            _fd = (temp[7] == "1" || temp[7] == "TRUE" || temp[7] == "True") ? true : false;
            // byte.Parse and short.Parse throw on non-numeric or out-of-range text, for example
            // "256" for ERR or "40000" for LEN.
            _err = byte.Parse(temp[8]);
            _len = short.Parse(temp[9]);
            _pos = short.Parse(temp[10]);
        }

        /// <summary>
        /// Enable
        /// </summary>
        public bool Enabled { get { return _en; } set { _en = value; } }

        /// <summary>
        /// Enable Unload
        /// </summary>
        public bool UnloadEnabled { get { return _eu; } set { _eu = value; } }

        /// <summary>
        /// Done
        /// </summary>
        public bool Done { get { return _dn; } set { _dn = value; } }

        /// <summary>
        /// Empty
        /// </summary>
        public bool Empty { get { return _em; } set { _em = value; } }

        /// <summary>
        /// Error
        /// </summary>
        public bool Error { get { return _er; } set { _er = value; } }

        /// <summary>
        /// Unload
        /// </summary>
        public bool Unload { get { return _ul; } set { _ul = value; } }

        /// <summary>
        /// Inhibit stack addressing
        /// </summary>
        public bool Inhibit { get { return _in; } set { _in = value; } }

        /// <summary>
        /// Found
        /// </summary>
        public bool Full { get { return _fd; } set { _fd = value; } }

        /// <summary>
        /// Error code
        /// </summary>
        public byte ERR { get { return _err; } set { _err = value; } }

        /// <summary>
        /// Stack length
        /// </summary>
        public short LEN { get { return _len; } set { _len = value; } }

        /// <summary>
        /// Stack position
        /// </summary>
        public short POS { get { return _pos; } set { _pos = value; } }

        /// <summary>
        /// Returns a specific bit
        /// </summary>
        /// <param name="bitIndex">Bit Number</param>
        /// <param name="wordIndex">Word Number</param>
        /// <returns></returns>
        internal bool GetBit(short bitIndex, short wordIndex)
        {
            // Word 0 gives the named flags, while words 1 and 2 test one bit of LEN or POS. Any
            // other word number throws.
            switch((int)wordIndex)
            {
                case  0: // .EN, .EU, .DN, .EM, .ER, .UL, .IN, .FD
                    // Only bits 15-8 are mapped, so asking for bits 7-0 of word 0, where ERR
                    // lives, also throws.
                    switch((int)bitIndex)
                    {
                        case 15: return _en;
                        case 14: return _eu;
                        case 13: return _dn;
                        case 12: return _em;
                        case 11: return _er;
                        case 10: return _ul;
                        case  9: return _in;
                        case  8: return _fd;
                        default: throw new ArgumentException("Invalid word number");
                    }
                // The short is widened to int before masking. For example, LEN 10 (binary 1010)
                // returns true for bit 1 and false for bit 0, and a negative LEN reports bit 15 as
                // set.
                case 1: return ((_len & (1 << bitIndex)) == (1 << bitIndex));
                case 2: return ((_pos & (1 << bitIndex)) == (1 << bitIndex));
                default: throw new ArgumentException("Invalid word number");
            }
        }

        /// <summary>
        /// Returns a string representation of Control element
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return _en.ToString() + "/" +
                _eu.ToString() + "/" +
                _dn.ToString() + "/" +
                _em.ToString() + "/" +
                _er.ToString() + "/" +
                _ul.ToString() + "/" +
                _in.ToString() + "/" +
                _fd.ToString() + "/" +
                _err.ToString() + "/" +
                _len.ToString() + "/" +
                _pos.ToString();
        }

        /// <summary>
        /// Returns a byte array representation of Control element
        /// </summary>
        /// <returns></returns>
        internal byte[] ToBytes()
        {
            // BitArray.CopyTo packs bit 0 into the lowest bit of the first byte. Bits 8-15
            // therefore land in t2[1], and t2[0] stays zero until the error code is written into
            // it.
            BitArray temp = new BitArray(16);
            temp.Set(15, _en); temp.Set(14, _eu); temp.Set(13, _dn); temp.Set(12, _em);
            temp.Set(11, _er); temp.Set(10, _ul); temp.Set(9, _in); temp.Set(8, _fd);
            byte[] t2 = new byte[2];
            temp.CopyTo(t2, 0);
            // Overwrites the low status byte with the error code. With EN and DN set and ERR 5,
            // the status bytes become 0x05, 0xA0.
            t2[0] = _err;
            // Six bytes in the same order the constructors read: status word, LEN, then POS, each
            // split through DataHelper's LOBYTE and HIBYTE in that order.
            return new byte[] { t2[0], t2[1], DataHelper.LOBYTE(_len), DataHelper.HIBYTE(_len), DataHelper.LOBYTE(_pos), DataHelper.HIBYTE(_pos) };
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain Control.
            if (obj == null || this.GetType() != obj.GetType()) return false;

            var c = (Control)obj;

            // All eleven values must match.
            return  c.Enabled == this.Enabled && c.UnloadEnabled == this.UnloadEnabled && c.Done == this.Done && c.Empty == this.Empty && c.Error == this.Error && 
                    c.Unload == this.Unload && c.Inhibit == this.Inhibit && c.Full == this.Full && c.ERR == this.ERR && c.LEN == this.LEN && c.POS == this.POS;
        }

        public override int GetHashCode()
        {
            // LEN fills the upper 16 bits and POS the lower 16; the ushort cast keeps a negative
            // POS from sign-extending over LEN. LEN 10 and POS 3 give 0x000A0003. Flags and ERR
            // are left out, so elements that differ only there share a hash, which stays
            // consistent with Equals.
            return (_len << 0x10) | ((ushort)_pos);
        }
    }
}
