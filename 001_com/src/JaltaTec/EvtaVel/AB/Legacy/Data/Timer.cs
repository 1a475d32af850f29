/*
 * Holds one timer element as three status flags and two 16-bit values, and converts it between a
 * PLC byte buffer, a slash-separated text string and a 6-byte block for writing. Decoding from
 * bytes depends on the model, which fixes the element stride and the ACC position. The buffer
 * length is checked before any bytes are read. ToBytes writes the 6-byte layout whatever model the
 * element came from, and Equals and GetHashCode compare by value.
 */
using System;
using System.Collections;
using JaltaTec.Util;
using System.Diagnostics;

namespace JaltaTec.EvtaVel.AB.Legacy.Data
{
    /// <summary>
    /// Represents a MicroLogix 'T' file element
    /// </summary>
    public class Timer
    {
        #region Private variables...

        /// <summary>
        /// Bit numbers in status word 0, shared by the constructor, GetBit and ToBytes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _en; // 15
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _tt; // 14
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _dn; // 13
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _pre;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _acc;

        #endregion Private variables...

        public Timer() { }

        /// <summary>
        /// A model outside the four listed cases reads nothing and leaves all fields false or zero.
        /// </summary>
        internal Timer(byte[] fromPLC, int offset, int element, Model model)
        {
            // Element size depends on the model: 10 bytes for ControlLogix and 6 bytes for
            // PLC-5, MicroLogix and SLC 500.
            switch(model)
            {
                case Model.ControlLogix:
                    // Checks that a whole element fits. With a 20-byte buffer and offset 0,
                    // element 1 passes (10 bytes left) and element 2 throws (0 bytes left).
                    if((fromPLC.Length - offset - element * 10) < 10)
                        throw new ArgumentException("Not enough bytes in fromPLC parameter to construct Timer object");

                    ushort temp = BitConverter.ToUInt16(fromPLC, offset + element * 10);
                    _en  = ((temp & 0x8000) == 0x8000);
                    _tt  = ((temp & 0x4000) == 0x4000);
                    _dn  = ((temp & 0x2000) == 0x2000);
                    // PRE is read at byte 2 and ACC at byte 6 of the 10-byte element, 16 bits
                    // each, so bytes 4-5 and 8-9 are not read.
                    _pre = BitConverter.ToInt16(fromPLC, (int)offset + 2 + element * 10);
                    _acc = BitConverter.ToInt16(fromPLC, (int)offset + 6 + element * 10);
                    break;
                case Model.PLC5:
                case Model.MicroLogix:
                case Model.SLC_500:
                    // Same fit check with a 6-byte stride; for example, a 12-byte buffer allows
                    // only elements 0 and 1.
                    if ((fromPLC.Length - offset - element * 6) < 6)
                        throw new ArgumentException("Not enough bytes in fromPLC parameter to construct Timer object");

                    ushort temp1 = BitConverter.ToUInt16(fromPLC, offset + element * 6);
                    _en = ((temp1 & 0x8000) == 0x8000);
                    _tt = ((temp1 & 0x4000) == 0x4000);
                    _dn = ((temp1 & 0x2000) == 0x2000);
                    _pre = BitConverter.ToInt16(fromPLC, (int)offset + 2 + element * 6);
                    _acc = BitConverter.ToInt16(fromPLC, (int)offset + 4 + element * 6);
                    break;
            }
        }

        public Timer(bool EN, bool TT, bool DN, short PRE, short ACC)
        {
            _en     = EN;
            _tt     = TT;
            _dn     = DN;
            _pre    = PRE;
            _acc    = ACC;
        }

        public Timer(string values)
        {
            // Expects exactly five fields in ToString's order: EN, TT, DN, PRE, ACC.
            string[] temp = values.Split('/');
            if(temp.Length != 5)
                throw new ArgumentException("Invalid string to convert to Timer data type");

            // Only "1", "TRUE" and "True" give true. ToString's "True" and "False" output
            // therefore parses back unchanged.
            _en = (temp[0] == "1" || temp[0] == "TRUE" || temp[0] == "True") ? true : false;
            _tt = (temp[1] == "1" || temp[1] == "TRUE" || temp[1] == "True") ? true : false;
            _dn = (temp[2] == "1" || temp[2] == "TRUE" || temp[2] == "True") ? true : false;
            // short.Parse throws on non-numeric or out-of-range text.
            _pre = short.Parse(temp[3]);
            _acc = short.Parse(temp[4]);
        }
        
        /// <summary>
        /// Enable
        /// </summary>
        public bool Enabled { get { return _en; } set { _en = value; } }

        /// <summary>
        /// Timing
        /// </summary>
        public bool Timing { get { return _tt; } set { _tt = value; } }

        /// <summary>
        /// Done
        /// </summary>
        public bool Done { get { return _dn; } set { _dn = value; } }

        /// <summary>
        /// PRE of Timer
        /// </summary>
        public short Preset { get { return _pre; } set { _pre = value; } }

        /// <summary>
        /// ACC of Timer
        /// </summary>
        public short Accumulated { get { return _acc; } set { _acc = value; } }

        /// <summary>
        /// Returns a specific bit
        /// </summary>
        /// <param name="bitIndex">Bit Number</param>
        /// <param name="wordIndex">Word Number</param>
        /// <returns></returns>
        internal bool GetBit(short bitIndex, short wordIndex)
        {
            // Word 0 gives EN, TT or DN, while words 1 and 2 test one bit of PRE or ACC. Any other
            // word number throws.
            switch((int)wordIndex)
            {
                case  0: // .EN, .TT, .DN
                    // Bits 12-0 of word 0 have no flag and throw.
                    switch((int)bitIndex)
                    {
                        case 15: return _en;
                        case 14: return _tt;
                        case 13: return _dn;
                        default: throw new ArgumentException("Invalid word number");
                    }
                // For example, PRE 1000 (0x03E8) gives true for bit 3 and false for bit 0.
                case 1: return ((_pre & (1 << bitIndex)) == (1 << bitIndex));
                case 2: return ((_acc & (1 << bitIndex)) == (1 << bitIndex));
                default: throw new ArgumentException("Invalid word number");
            }
        }

        /// <summary>
        /// Returns a string representation of Timer element
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return _en.ToString() + "/" +
                _tt.ToString() + "/" +
                _dn.ToString() + "/" +
                _pre.ToString() + "/" +
                _acc.ToString();

        }

        /// <summary>
        /// Returns a byte array representation of Timer element
        /// </summary>
        /// <returns></returns>
        internal byte[] ToBytes()
        {
            // Only bits 13-15 are set, so the first status byte is always zero. EN and DN give the
            // bytes 0x00, 0xA0.
            BitArray temp = new BitArray(16);
            temp.Set(15, Enabled); temp.Set(14, Timing); temp.Set(13, Done); byte[] t2 = new byte[2];
            temp.CopyTo(t2, 0);
            // Always six bytes in the 6-byte layout, even for a timer decoded from a 10-byte
            // ControlLogix element.
            return new byte[] { t2[0], t2[1], DataHelper.LOBYTE(_pre), DataHelper.HIBYTE(_pre), DataHelper.LOBYTE(_acc), DataHelper.HIBYTE(_acc) };
        }

        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so a derived instance never equals a base
            // Timer.
            if (obj == null || this.GetType() != obj.GetType()) return false;

            var t = (Timer)obj;
            return t.Accumulated == this.Accumulated && t.Done == this.Done && t.Enabled == this.Enabled && t.Preset == this.Preset && t.Timing == this.Timing;
        }

        public override int GetHashCode()
        {
            // PRE goes in the upper 16 bits and ACC in the lower 16 through the ushort cast. PRE
            // 1000 and ACC 250 give 0x03E800FA, and the flags do not affect the hash.
            return (_pre << 0x10) | ((ushort)_acc);
        }
    }
}
