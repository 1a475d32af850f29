/*
 * Holds one counter element as six status flags and two 16-bit values, and converts it between
 * three forms: a 6-byte block read from a PLC buffer, a slash-separated text string, and a 6-byte
 * block for writing back. Both byte constructors decode the flags from bits 15-10 of the first
 * word with masks, and ToBytes sets those same bits again. GetBit serves single-bit reads by word
 * and bit number. Equals and GetHashCode compare elements by value.
 */
using System;
using System.Collections;
using System.Diagnostics;
using JaltaTec.Util;

namespace JaltaTec.EvtaVel.AB.Legacy.Data
{
    /// <summary>
    /// Represents a MicroLogix 'C' file element
    /// </summary>
    public class Counter
    {
        #region Private variables...

        /// <summary>
        /// The number after each flag is its bit in status word 0, shared by the byte constructors,
        /// GetBit and ToBytes. Bits 9-0 have no field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _cu; // 15
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _cd; // 14
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _dn; // 13
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _ov; // 12
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _un; // 11
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _ua; // 10
        /// <summary>
        /// Word 1 of the element, at byte offset 2.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _pre;
        /// <summary>
        /// Word 2 of the element, at byte offset 4.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _acc;

        #endregion Private variables...

        public Counter() { }

        /// <summary>
        /// Element n starts at offset + n * 6; for example, element 2 with offset 0 reads bytes 12
        /// through 17. There is no length check, so a short buffer makes BitConverter throw.
        /// </summary>
        internal Counter(byte[] fromPLC, int offset, int element)
        {
            // Read in the host's byte order. Only bits 15-10 are kept, so the other bits of this
            // word are not carried into ToBytes.
            ushort temp = BitConverter.ToUInt16(fromPLC, offset + element * 6);
            _cu     = ((temp & 0x8000) == 0x8000);
            _cd     = ((temp & 0x4000) == 0x4000);
            _dn     = ((temp & 0x2000) == 0x2000);
            _ov     = ((temp & 0x1000) == 0x1000);
            _un     = ((temp & 0x800) == 0x800);
            _ua     = ((temp & 0x400) == 0x400);
            _pre    = BitConverter.ToInt16(fromPLC, (int)offset + 2 + element * 6);
            _acc    = BitConverter.ToInt16(fromPLC, (int)offset + 4 + element * 6);
        }

        /// <summary>
        /// Decodes the same 6-byte layout as the constructor above, whatever model is passed.
        /// </summary>
        internal Counter(byte[] fromPLC, int offset, int element, Model model)
        {
            ushort temp = BitConverter.ToUInt16(fromPLC, offset + element * 6);
            _cu = ((temp & 0x8000) == 0x8000);
            _cd = ((temp & 0x4000) == 0x4000);
            _dn = ((temp & 0x2000) == 0x2000);
            _ov = ((temp & 0x1000) == 0x1000);
            _un = ((temp & 0x800) == 0x800);
            _ua = ((temp & 0x400) == 0x400);
            _pre = BitConverter.ToInt16(fromPLC, (int)offset + 2 + element * 6);
            _acc = BitConverter.ToInt16(fromPLC, (int)offset + 4 + element * 6);
        }

        public Counter(bool CU, bool CD, bool DN, bool OV, bool UN, bool UA, short PRE, short ACC)
        {
            _cu = CU;
            _cd = CD;
            _dn = DN;
            _ov = OV;
            _un = UN;
            _ua = UA;
            _pre = PRE;
            _acc = ACC;
        }

        public Counter(string values)
        {
            // Expects exactly eight fields in ToString's order: six flags, then PRE and ACC.
            string[] temp = values.Split('/');
            if(temp.Length != 8)
                throw new ArgumentException("Invalid string to convert to Counter data type");

            // Only "1", "TRUE" and "True" give true, and everything else gives false. ToString
            // writes "True" or "False", so its output parses back unchanged.
            _cu = (temp[0] == "1" || temp[0] == "TRUE" || temp[0] == "True") ? true : false;
            _cd = (temp[1] == "1" || temp[1] == "TRUE" || temp[1] == "True") ? true : false;
            _dn = (temp[2] == "1" || temp[2] == "TRUE" || temp[2] == "True") ? true : false;
            _ov = (temp[3] == "1" || temp[3] == "TRUE" || temp[3] == "True") ? true : false;
            _un = (temp[4] == "1" || temp[4] == "TRUE" || temp[4] == "True") ? true : false;
            _ua = (temp[5] == "1" || temp[5] == "TRUE" || temp[5] == "True") ? true : false;
            // short.Parse throws for text that is not a number or lies outside -32768 to 32767.
            _pre = short.Parse(temp[6]);
            _acc = short.Parse(temp[7]);
        }

        /// <summary>
        /// Gets or sets PRE of counter
        /// </summary>
        public short Preset { get { return _pre; } set { _pre = value; } }

        /// <summary>
        /// Gets or sets ACC of counter
        /// </summary>
        public short Accumulated { get { return _acc; } set { _acc = value; } }

        /// <summary>
        /// Count up
        /// </summary>
        public bool CountUp { get { return _cu; } set { _cu = value; } }

        /// <summary>
        /// Count down
        /// </summary>
        public bool CountDown { get { return _cd; } set { _cd = value; } }

        /// <summary>
        /// Done
        /// </summary>
        public bool Done { get { return _dn; } set { _dn = value; } }

        /// <summary>
        /// Overflow
        /// </summary>
        public bool Overflow { get { return _ov; } set { _ov = value; } }

        /// <summary>
        /// Underflow
        /// </summary>
        public bool Underflow { get { return _un; } set { _un = value; } }

        /// <summary>
        /// Update accumulator
        /// </summary>
        public bool UpdateAccumulator { get { return _ua; } set { _ua = value; } }

        /// <summary>
        /// Returns a specific bit
        /// </summary>
        /// <param name="bitIndex">Bit Number</param>
        /// <param name="wordIndex">Word Number</param>
        /// <returns></returns>
        internal bool GetBit(short bitIndex, short wordIndex)
        {
            // Word 0 maps to the flags, while words 1 and 2 test one bit of PRE or ACC. Other word
            // numbers throw.
            switch((int)wordIndex)
            {
                case  0: // .CU, .CD, .DN, .OV, .UN, .UA
                    // Bits 9-0 of word 0 have no flag here and throw.
                    switch((int)bitIndex)
                    {
                        case 15: return _cu;
                        case 14: return _cd;
                        case 13: return _dn;
                        case 12: return _ov;
                        case 11: return _un;
                        case 10: return _ua;
                        default: throw new ArgumentException("Invalid word number");
                    }
                // For example, PRE 5 (binary 101) gives true for bits 0 and 2 and false for bit 1.
                case 1: return ((_pre & (1 << bitIndex)) == (1 << bitIndex));
                case 2: return ((_acc & (1 << bitIndex)) == (1 << bitIndex));
                default: throw new ArgumentException("Invalid word number");
            }
        }

        /// <summary>
        /// Returns a string representation of Counter element
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return _cu.ToString() + "/" +
                _cd.ToString() + "/" +
                _dn.ToString() + "/" +
                _ov.ToString() + "/" +
                _un.ToString() + "/" +
                _ua.ToString() + "/" +
                _pre.ToString() + "/" +
                _acc.ToString();
        }

        /// <summary>
        /// Returns a byte array representation of Counter element
        /// </summary>
        /// <returns></returns>
        internal byte[] ToBytes()
        {
            // Bits 0-9 are never set, so after CopyTo the first byte is zero and the flags sit in
            // t2[1]. CU and DN alone give the bytes 0x00, 0xA0.
            BitArray temp = new BitArray(16);
            temp.Set(15, _cu); temp.Set(14, _cd); temp.Set(13, _dn); temp.Set(12, _ov);
            temp.Set(11, _un); temp.Set(10, _ua);
            byte[] t2 = new byte[2];
            temp.CopyTo(t2, 0);
            // Same order the constructors read: status word, PRE, then ACC, each split through
            // DataHelper's LOBYTE and HIBYTE.
            return new byte[] { t2[0], t2[1], DataHelper.LOBYTE(_pre), DataHelper.HIBYTE(_pre), DataHelper.LOBYTE(_acc), DataHelper.HIBYTE(_acc) };
        }

        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so a derived instance never equals a base
            // Counter.
            if (obj == null || this.GetType() != obj.GetType()) return false;
            var c = (Counter)obj;
            return c.CountUp == this.CountUp && c.CountDown == this.CountDown && c.Done == this.Done && c.Overflow == this.Overflow && c.Underflow == this.Underflow &&
                     c.UpdateAccumulator == this.UpdateAccumulator && c.Preset == this.Preset && c.Accumulated == this.Accumulated;
        }

        public override int GetHashCode()
        {
            // PRE goes in the upper 16 bits and ACC in the lower 16; the ushort cast stops a
            // negative ACC from filling the upper half with ones. PRE 100 and ACC 7 give
            // 0x00640007. Flags are ignored, which still keeps equal counters hashing alike.
            return (_pre << 0x10) | ((ushort)_acc);
        }
    }
}
