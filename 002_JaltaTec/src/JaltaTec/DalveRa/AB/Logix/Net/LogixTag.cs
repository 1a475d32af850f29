/*
 * Describes one tag on a Logix controller: its name, controller type name, element count and flags
 * for the type family it belongs to. The constructor sets every value and the public properties
 * only read them. The name, type and element-count fields are internal, so other code in the
 * assembly can change them after construction. IsSystemTag is the only value derived from the
 * others.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.ComponentModel;

namespace JaltaTec.DalveRa.AB.Logix.Net
{
    public class LogixTag
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string strName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string strType;
        /// <summary>
        /// The caller passes 1 for a non-array tag; the constructor stores the value as given, with
        /// no check.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int iElements;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool bAtomic;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool bPDT;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool bMDT;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool bIsString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool bADT;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool bUDT;

        [Description("Number of array elements. For non-arrays, Elements = 1.")]
        public int Elements
        {
            get
            {
                return iElements;
            }
        }

        [Description("True if tag is atomic type; False if tag is a structure.")]
        public bool IsAtomic
        {
            get
            {
                return bAtomic;
            }
        }

        [Description("Tag type on Logix controller.")]
        public string LogixType
        {
            get
            {
                return strType;
            }
        }

        [Description("Tag name.")]
        public string Name
        {
            get
            {
                return strName;
            }
        }

        [Description("True if the tag is a standard or custom string.")]
        public bool IsStringFamily
        {

            get
            {
                return bIsString;
            }
        }
        [Description("True if tag is a pre-defined type.")]
        public bool IsPDT
        { get => bPDT; }

        [Description("True if tag is a module-defined type.")]
        public bool IsMDT
        { get => bMDT; }

        [Description("True if tag is an addon-defined type.")]
        public bool IsADT
        { get => bADT; }

        [Description("True if tag is a user-defined type.")]
        public bool IsUDT
        { get => bUDT; }

        [Description("True if tag is an addon-defined type, module-defined type, or pre-defined type except string.")]
        public bool IsSystemTag
        {
            get
            {
                // Strings are excluded only from the pre-defined case. Examples: pdt and
                // stringFamily both true gives false; adt true gives true whatever the other flags
                // are; udt alone gives false.
                return bADT || bMDT || (bPDT && !IsStringFamily);
            }
        }

        /// <summary>
        /// The flags are stored exactly as passed, with no check that they agree with each other.
        /// </summary>
        public LogixTag(string name, string logixType, int elements, bool atomic, bool stringFamily, bool adt, bool mdt, bool pdt, bool udt)
        {
            strName = name;
            strType = logixType;
            iElements = elements;
            bAtomic = atomic;
            bIsString = stringFamily;
            bADT = adt;
            bMDT = mdt;
            bPDT = pdt;
            bUDT = udt;
        }

    }
}
