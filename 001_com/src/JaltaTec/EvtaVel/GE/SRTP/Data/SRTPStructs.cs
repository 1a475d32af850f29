using System;

namespace JaltaTec.EvtaVel.GE.SRTP.Data
{
    /// <summary>
    /// Structure containing data returned by
    /// srtpGetControllerInformation() function
    /// </summary>
    public struct ControllerInfo
    {
        /// <summary>
        /// Controller identifier string
        /// </summary>
        public string SnpId
        {
            get { return snpId; }
        }

        /// <summary>
        /// Major PLC type constant:  
        /// 3 = Rel. 3.0, 4.0, 5.0 or 7.0
        /// </summary>
        public byte CpuMajorType
        {
            get { return cpuMajorType; }
        }

        /// <summary>
        /// Minor PLC type constant:
        /// (Each PLC has a unique value, see SNP
        /// documentation for internal details)
        /// </summary>
        public byte CpuMinorType
        {
            get { return cpuMinorType; }
        }

        /// <summary>
        /// Number of programs listed in the controller block
        /// (REL files)
        /// </summary>
        public byte NumCtlProgs
        {
            get { return numCtlProgs; }
        }

        /// <summary>
        /// Name of the currently running program (READ file)
        /// </summary>
        public string TaskName
        {
            get { return taskName; }
        }

        /// <summary>
        /// Number of program blocks
        /// </summary>
        public short NumProgBlocks
        {
            get { return numProgBlocks; }
        }

        /// <summary>
        /// Total number of words in program blocks
        /// </summary>
        public int TotProgLen
        {
            get { return totProgLen; }
        }

        /// <summary>
        /// Program address checksum (XOR word of addresses
        /// of all program blocks)
        /// </summary>
        public short ProgAddChk
        {
            get { return progAddChk; }
        }

        /// <summary>
        /// Checksum of all program words
        /// </summary>
        public int ProgCrcChk
        {
            get { return progCrcChk; }
        }

        /// <summary>
        /// Total number of configuration words
        /// (Returned from PLC as global length of the
        /// PLC configuration block)
        /// </summary>
        public short TotCfgLen
        {
            get { return totCfgLen; }
        }

        /// <summary>
        /// Configuration area address checksum
        /// </summary>
        public short CfgAddChk
        {
            get { return cfgAddChk; }
        }

        /// <summary>
        /// Checksum of configuration area
        /// </summary>
        public int CfgCrcChk
        {
            get { return cfgCrcChk; }
        }

        /// <summary>
        /// Builds the record from a raw reply laid out at fixed byte offsets. The array must hold
        /// at least 40 bytes, because the last field is a 4-byte value read at offset 36. A shorter
        /// array makes the copy or the BitConverter calls throw, so no partial record is returned.
        /// </summary>
        internal ControllerInfo(byte[] arr)
        {
            //Convert identifier string from byte[] to Latin-1 text
            byte[] short_byte = new byte[8];
            // Code page 28591 maps every byte to exactly one char, so the 8 bytes always decode to
            // an 8-char string before trimming.
            System.Text.Encoding enc =
               System.Text.Encoding.GetEncoding(28591);
            // Bytes 0 to 7 hold the identifier, zero-padded when shorter than 8 characters.
            Buffer.BlockCopy(arr, 0, short_byte, 0, short_byte.Length);
            // The same 8-byte buffer is reused for the task name, so the identifier must be
            // decoded here, before the second copy overwrites it.
            snpId = enc.GetString(short_byte);

            // Fix string size
            int pos = snpId.IndexOf(Convert.ToChar(0x0));
            if (pos > -1)
            {
                snpId = snpId.Substring(0, pos);
            }

            //Convert non-character values
            cpuMajorType = (byte)arr[8];
            cpuMinorType = (byte)arr[9];
            numCtlProgs = (byte)arr[10];

            //Convert 8-character string
            Buffer.BlockCopy(arr, 12, short_byte, 0, short_byte.Length);
            taskName = enc.GetString(short_byte);

            // Fix string size
            pos = taskName.IndexOf(Convert.ToChar(0x0));
            if (pos > -1)
            {
                taskName = taskName.Substring(0, pos);
            }

            // Convert numeric values
            numProgBlocks = BitConverter.ToInt16(arr, 20);
            totProgLen = BitConverter.ToInt32(arr, 22);
            progAddChk = BitConverter.ToInt16(arr, 26);
            progCrcChk = BitConverter.ToInt32(arr, 28);
            totCfgLen = BitConverter.ToInt16(arr, 32);
            cfgAddChk = BitConverter.ToInt16(arr, 34);
            cfgCrcChk = BitConverter.ToInt32(arr, 36);
        }

        /// <summary>
        /// Create new ControllerInfo object based on an
        /// existing ControllerInfo object
        /// </summary>
        /// <param name="ci"></param>
        public ControllerInfo(ControllerInfo ci)
        {
            snpId = ci.snpId;
            cpuMajorType = ci.cpuMajorType;
            cpuMinorType = ci.CpuMinorType;
            numCtlProgs = ci.NumCtlProgs;
            taskName = ci.taskName;
            numProgBlocks = ci.NumProgBlocks;
            totProgLen = ci.TotProgLen;
            progAddChk = ci.ProgAddChk;
            progCrcChk = ci.ProgCrcChk;
            totCfgLen = ci.TotCfgLen;
            cfgAddChk = ci.CfgAddChk;
            cfgCrcChk = ci.CfgCrcChk;
        }

        /// <summary>
        ///    Provides a standard "Equals" method for the structure.
        /// </summary>
        /// <param name="obj">
        ///    An object with which this object will be compared.
        /// </param>
        /// <returns>
        ///    If this object and the comparison object are the same return 
        ///   true, otherwise return false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Exact type match, so a boxed value of any other type, including another record
            // struct here, is never equal. Field comparison is left to the == operator, so the two
            // always agree.
            Type myType = typeof(ControllerInfo);
            if (obj == null || obj.GetType() != myType)
            {
                return false;
            }
            return (this == (ControllerInfo)obj);
        }
        /// <summary>
        ///    Provides a simple hash function for the structure.
        /// </summary>
        /// <returns>
        ///    A hash value for the structure.
        /// </returns>
        public override int GetHashCode()
        {
            // XORs the field hashes. Equal records give equal hashes, as Equals requires. The
            // SnpId hash needs a non-null identifier, which the byte[] constructor always sets.
            return this.SnpId.GetHashCode()
                     ^ this.CpuMajorType.GetHashCode()
                     ^ this.CpuMinorType.GetHashCode()
                     ^ this.NumCtlProgs.GetHashCode()
                     ^ this.TaskName.GetHashCode()
                     ^ this.NumProgBlocks.GetHashCode()
                     ^ this.TotProgLen.GetHashCode()
                     ^ this.ProgAddChk.GetHashCode()
                     ^ this.ProgCrcChk.GetHashCode()
                     ^ this.TotCfgLen.GetHashCode()
                     ^ this.CfgAddChk.GetHashCode()
                     ^ this.CfgCrcChk.GetHashCode();
        }
        /// <summary>
        ///    Provides a standard ToString method for the structure.
        /// </summary>
        /// <returns>
        ///    The values of the structure, delimited by tabs.
        /// </returns>
        public override string ToString()
        {
            // Fields are joined with tabs in declaration order. The two text fields come from at
            // most 8 Latin-1 bytes and are emitted unescaped.
            return (
                this.SnpId
               + "\t" + this.CpuMajorType.ToString()
               + "\t" + this.CpuMinorType.ToString()
               + "\t" + this.NumCtlProgs.ToString()
               + "\t" + this.TaskName
               + "\t" + this.NumProgBlocks.ToString()
               + "\t" + this.TotProgLen.ToString()
               + "\t" + this.ProgAddChk.ToString()
               + "\t" + this.ProgCrcChk.ToString()
               + "\t" + this.TotCfgLen.ToString()
               + "\t" + this.CfgAddChk.ToString()
               + "\t" + this.CfgCrcChk.ToString()
            );
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static bool operator ==(ControllerInfo a, ControllerInfo b)
        {
            if (a.SnpId == b.SnpId)
            {
                if (a.CpuMajorType == b.CpuMajorType)
                {
                    if (a.CpuMinorType == b.CpuMinorType)
                    {
                        if (
                              a.NumCtlProgs == b.NumCtlProgs
                           && a.TaskName == b.TaskName
                           && a.NumProgBlocks == b.NumProgBlocks
                           && a.TotProgLen == b.TotProgLen
                           && a.ProgAddChk == b.ProgAddChk
                           && a.ProgCrcChk == b.ProgCrcChk
                           && a.TotCfgLen == b.TotCfgLen
                           && a.cfgAddChk == b.CfgAddChk
                           && a.CfgCrcChk == b.CfgCrcChk
                           )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static bool operator !=(ControllerInfo a, ControllerInfo b)
        {
            // Defined as the exact negation of ==, so the two operators can never disagree.
            return !(a == b);
        }

        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        string snpId;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte cpuMajorType;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte cpuMinorType;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte numCtlProgs;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        string taskName;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        short numProgBlocks;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        int totProgLen;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        short progAddChk;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        int progCrcChk;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        short totCfgLen;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        short cfgAddChk;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        int cfgCrcChk;
    }

    /// <summary>Structure containing data returned by 
    /// srtpGetCpuStatus() function.</summary>
    public struct CpuStatus
    {
        /// <summary>
        /// Currently running program number
        /// </summary>
        public byte ProgramNumber
        {
            get { return programNumber; }
        }

        /// <summary>
        /// Current PLC access level
        /// </summary>
        public byte AccessLevel
        {
            get { return accessLevel; }
        }

        /// <summary>
        /// Period of control program execution
        /// (0 if sweep mode is on)
        /// </summary>
        public short ScanTime
        {
            get { return scanTime; }
        }

        /// <summary>
        /// True if the scan time is greater than the
        /// constant sweep time (if specified)
        /// </summary>
        public bool OversweepFlag
        {
            get { return oversweepFlag; }
        }

        /// <summary>
        /// True when a controller is configured for
        /// Constant Sweep operation
        /// </summary>
        public bool ConstSweepMode
        {
            get { return constSweepMode; }
        }

        /// <summary>
        /// True when there is a PLC fault
        /// from period of last CPU clear
        /// </summary>
        public bool PlcFaultSince
        {
            get { return plcFaultSince; }
        }

        /// <summary>
        /// True when there is an IO fault
        /// from period of last CPU clear
        /// </summary>
        public bool IoFaultSince
        {
            get { return ioFaultSince; }
        }

        /// <summary>
        /// True when there is a PLC fault
        /// present right now
        /// </summary>
        public bool PlcFaultPresent
        {
            get { return plcFaultPresent; }
        }

        /// <summary>
        /// True when there is an IO fault
        /// present right now
        /// </summary>
        public bool IoFaultPresent
        {
            get { return ioFaultPresent; }
        }

        /// <summary>
        /// True if a control program is attached
        /// </summary>
        public bool ProgramAttached
        {
            get { return programAttached; }
        }

        /// <summary>
        /// True if output data is sent to outputs
        /// </summary>
        public bool OutputsEnabled
        {
            get { return outputsEnabled; }
        }

        /// <summary>
        /// True if the PLC run/stop switch is on
        /// </summary>
        public bool RunSwitchOn
        {
            get { return runSwitchOn; }
        }

        /// <summary>
        /// OEM protected bit
        /// </summary>
        public bool OemProtectedBit
        {
            get { return oemProtectedBit; }
        }

        /// <summary>
        /// True if a new program is uploaded since
        /// last check
        /// </summary>
        public bool ProgramChanged
        {
            get { return programChanged; }
        }

        /// <summary>
        /// Constant value specifies current CPU mode
        /// </summary>
        public short CurrentPlcMode
        {
            get { return currentPlcMode; }
        }

        /// <summary>
        /// Builds the status record from a raw reply. The array must hold at least 6 bytes, or
        /// indexing throws.
        /// </summary>
        internal CpuStatus(byte[] arr)
        {
            //Convert values from byte[]
            programNumber = arr[0];
            accessLevel = arr[1];

            //Convert values from short
            scanTime = BitConverter.ToInt16(arr, 2);

            //Convert bit-field values
            oversweepFlag = ((uint)arr[4] & 0x0001) == 0x0001;
            constSweepMode = ((uint)arr[4] & 0x0002) == 0x0002;
            plcFaultSince = ((uint)arr[4] & 0x0004) == 0x0004;
            ioFaultSince = ((uint)arr[4] & 0x0008) == 0x0008;
            plcFaultPresent = ((uint)arr[4] & 0x0010) == 0x0010;
            ioFaultPresent = ((uint)arr[4] & 0x0020) == 0x0020;
            programAttached = ((uint)arr[4] & 0x0040) == 0x0040;
            outputsEnabled = ((uint)arr[4] & 0x0080) == 0x0080;
            // Byte 5 uses its low three bits as flags and its high nibble as the mode. Bit 3
            // (0x08) is not read.
            runSwitchOn = ((uint)arr[5] & 0x0001) == 0x0001;
            oemProtectedBit = ((uint)arr[5] & 0x0002) == 0x0002;
            programChanged = ((uint)arr[5] & 0x0004) == 0x0004;
            // The shift drops the low flag bits, so the mode ranges from 0 to 15. For example,
            // byte 5 = 0x35 gives mode 3, with RunSwitchOn and ProgramChanged set (0x01 and 0x04).
            currentPlcMode = (short)(arr[5] >> 4);
        }

        /// <summary>
        /// Create new CpuStatus object based on an
        /// existing CpuStatus object
        /// </summary>
        /// <param name="cs"></param>
        public CpuStatus(CpuStatus cs)
        {
            programNumber = cs.ProgramNumber;
            accessLevel = cs.AccessLevel;
            scanTime = cs.ScanTime;
            oversweepFlag = cs.OversweepFlag;
            constSweepMode = cs.ConstSweepMode;
            plcFaultSince = cs.PlcFaultSince;
            ioFaultSince = cs.IoFaultSince;
            plcFaultPresent = cs.PlcFaultPresent;
            ioFaultPresent = cs.IoFaultPresent;
            programAttached = cs.ProgramAttached;
            outputsEnabled = cs.OutputsEnabled;
            runSwitchOn = cs.RunSwitchOn;
            oemProtectedBit = cs.OemProtectedBit;
            programChanged = cs.ProgramChanged;
            currentPlcMode = cs.CurrentPlcMode;
        }
        /// <summary>
        ///    Provides a standard <see cref="object.Equals(Object)" /> 
        ///    method for the structure.
        /// </summary>
        /// <param name="obj">
        ///    An object with which this object will be compared.
        /// </param>
        /// <returns>
        ///    If this object and the comparison object are the same return 
        ///   true, otherwise return false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Exact type match, then the == operator decides, so Equals and == always agree.
            Type myType = typeof(CpuStatus);
            if (obj == null || obj.GetType() != myType)
            {
                return false;
            }
            return (this == (CpuStatus)obj);
        }
        /// <summary>
        ///    Provides a simple hash function for the structure.
        /// </summary>
        /// <returns>
        ///    A hash value for the structure.
        /// </returns>
        public override int GetHashCode()
        {
            // XORs the field hashes. Two bool fields that are both true cancel each other's hash
            // in the XOR. That only causes collisions; equal values still get equal hashes.
            return this.ProgramNumber.GetHashCode()
                     ^ this.AccessLevel.GetHashCode()
                     ^ this.ScanTime.GetHashCode()
                     ^ this.OversweepFlag.GetHashCode()
                     ^ this.ConstSweepMode.GetHashCode()
                     ^ this.PlcFaultSince.GetHashCode()
                     ^ this.IoFaultSince.GetHashCode()
                     ^ this.PlcFaultPresent.GetHashCode()
                     ^ this.IoFaultPresent.GetHashCode()
                     ^ this.ProgramAttached.GetHashCode()
                     ^ this.OutputsEnabled.GetHashCode()
                     ^ this.RunSwitchOn.GetHashCode()
                     ^ this.OemProtectedBit.GetHashCode()
                     ^ this.ProgramChanged.GetHashCode();
        }
        /// <summary>
        ///    Provides a standard <see cref="Object.ToString" /> method for 
        ///    the structure.
        /// </summary>
        /// <returns>
        ///    The values of the structure, delimited by tabs.
        /// </returns>
        public override string ToString()
        {
            // Flags print as True or False through bool.ToString, and fields are tab-separated in
            // declaration order.
            return (
                this.ProgramNumber.ToString()
               + "\t" + this.AccessLevel.ToString()
               + "\t" + this.ScanTime.ToString()
               + "\t" + this.OversweepFlag.ToString()
               + "\t" + this.ConstSweepMode.ToString()
               + "\t" + this.PlcFaultSince.ToString()
               + "\t" + this.IoFaultSince.ToString()
               + "\t" + this.PlcFaultPresent.ToString()
               + "\t" + this.IoFaultPresent.ToString()
               + "\t" + this.ProgramAttached.ToString()
               + "\t" + this.OutputsEnabled.ToString()
               + "\t" + this.RunSwitchOn.ToString()
               + "\t" + this.OemProtectedBit.ToString()
               + "\t" + this.ProgramChanged.ToString()
            );
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static bool operator ==(CpuStatus a, CpuStatus b)
        {
            if (a.ProgramNumber == b.ProgramNumber)
            {
                if (a.AccessLevel == b.AccessLevel)
                {
                    if (a.ScanTime == b.ScanTime)
                    {
                        if (
                              a.OversweepFlag == b.OversweepFlag
                           && a.ConstSweepMode == b.ConstSweepMode
                           && a.PlcFaultSince == b.PlcFaultSince
                           && a.IoFaultSince == b.IoFaultSince
                           && a.PlcFaultPresent == b.PlcFaultPresent
                           && a.IoFaultPresent == b.IoFaultPresent
                           && a.ProgramAttached == b.ProgramAttached
                           && a.OutputsEnabled == b.OutputsEnabled
                           && a.RunSwitchOn == b.RunSwitchOn
                           && a.OemProtectedBit == b.OemProtectedBit
                           && a.ProgramChanged == b.ProgramChanged
                           && a.CurrentPlcMode == b.CurrentPlcMode
                           )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static bool operator !=(CpuStatus a, CpuStatus b)
        {
            // Defined as the exact negation of ==.
            return !(a == b);
        }

        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte programNumber;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        byte accessLevel;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        short scanTime;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool oversweepFlag;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool constSweepMode;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool plcFaultSince;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool ioFaultSince;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool plcFaultPresent;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool ioFaultPresent;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool programAttached;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool outputsEnabled;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool runSwitchOn;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool oemProtectedBit;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        bool programChanged;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never)]
        short currentPlcMode;
    }

    /// <summary>
    /// Structure containing data returned by srtpGetTimeOfDay() function.
    /// </summary>
    public struct TimeOfDay
    {
        /// <summary>
        /// Seconds portion
        /// 0 to 59
        /// </summary>
        public byte Second
        {
            get { return second; }
        }

        /// <summary>
        /// Minutes portion
        /// 0 to 59
        /// </summary>
        public byte Minute
        {
            get { return minute; }
        }

        /// <summary>
        /// Hour portion
        /// 0 to 23
        /// </summary>
        public byte Hour
        {
            get { return hour; }
        }

        /// <summary>
        /// Day portion
        /// </summary>
        public byte Day
        {
            get { return day; }
        }

        /// <summary>
        /// Month portion
        /// 1 to 12
        /// </summary>
        public byte Month
        {
            get { return month; }
        }

        /// <summary>
        /// Year portion
        /// 0 to 99
        /// </summary>
        public byte Year
        {
            get { return year; }
        }

        /// <summary>
        /// Each of the 6 bytes holds two decimal digits, tens in the high nibble and units in the
        /// low. For example, 0x59 gives 5 * 10 + 9 = 59. The array must hold at least 6 bytes, in
        /// the order second, minute, hour, day, month, year.
        /// </summary>
        internal TimeOfDay(byte[] arr)
        {
            // Nibbles above 9 are not rejected. 0xFF gives 15 * 10 + 15 = 165, which still fits in
            // a byte, so no value overflows and the ranges in the property comments are not
            // enforced here.
            second = (byte)((10 * (arr[0] >> 4)) + (arr[0] & 0x0f));
            minute = (byte)((10 * (arr[1] >> 4)) + (arr[1] & 0x0f));
            hour = (byte)((10 * (arr[2] >> 4)) + (arr[2] & 0x0f));
            day = (byte)((10 * (arr[3] >> 4)) + (arr[3] & 0x0f));
            month = (byte)((10 * (arr[4] >> 4)) + (arr[4] & 0x0f));
            year = (byte)((10 * (arr[5] >> 4)) + (arr[5] & 0x0f));
        }

        /// <summary>
        /// Create new TimeOfDay object based on an
        /// existing TimeOfDay object
        /// </summary>
        /// <param name="tod"></param>
        public TimeOfDay(TimeOfDay tod)
        {
            second = tod.Second;
            minute = tod.Minute;
            hour = tod.Hour;
            day = tod.Day;
            month = tod.Month;
            year = tod.Year;
        }

        /// <summary>
        ///    Provides a standard "Equals" method for the
        ///    structure.  The object must be of type "TimeOfDay".
        /// </summary>
        /// <param name="obj">
        ///    An object with which this object will be compared.
        /// </param>
        /// <returns>
        ///    If this object and the comparison object are the same return 
        ///   true, otherwise return false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Exact type match, then the == operator decides, so Equals and == always agree.
            Type myType = typeof(TimeOfDay);
            if (obj == null || obj.GetType() != myType)
            {
                return false;
            }
            return (this == (TimeOfDay)obj);
        }
        /// <summary>
        ///    Provides a simple hash function for the structure.
        /// </summary>
        /// <returns>
        ///    A hash value for the structure.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR of small byte values. Different times that share the same set of field values,
            // such as 10:20 and 20:10, hash alike. Equal times always hash alike.
            return this.Hour.GetHashCode()
                     ^ this.Minute.GetHashCode()
                     ^ this.Second.GetHashCode()
                     ^ this.Month.GetHashCode()
                     ^ this.Day.GetHashCode()
                     ^ this.Year.GetHashCode();
        }
        /// <summary>
        ///    Provides a standard ToString method for the structure.
        /// </summary>
        /// <returns>
        ///    The time followed by the date.
        /// </returns>
        public override string ToString()
        {
            // Numbers are printed without zero padding, so 9:05:07 comes out as 9:5:7. The date
            // follows as month/day/two-digit year.
            return (
               this.Hour.ToString()
               + ":" + this.Minute.ToString()
               + ":" + this.Second.ToString()
               + ", " + this.Month.ToString()
               + "/" + this.Day.ToString()
               + "/" + this.Year.ToString()
            );
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static bool operator ==(TimeOfDay a, TimeOfDay b)
        {
            if (a.Second == b.Second)
            {
                if (a.Minute == b.Minute)
                {
                    if (a.Hour == b.Hour)
                    {
                        if (a.Day == b.Day)
                        {
                            if (a.Month == b.Month)
                            {
                                if (a.Year == b.Year)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static bool operator !=(TimeOfDay a, TimeOfDay b)
        {
            // Defined as the exact negation of ==.
            return !(a == b);
        }

        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte second;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte minute;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte hour;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte day;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte month;
        [System.Diagnostics.DebuggerBrowsableAttribute(
            System.Diagnostics.DebuggerBrowsableState.Never
            )]
        byte year;
    }
}
