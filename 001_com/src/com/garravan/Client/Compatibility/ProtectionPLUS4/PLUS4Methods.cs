using com.garravan.Client.Compatibility.ProtectionPLUS4;
using com.garravan.Client.Licensing;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;


namespace com.garravan.Client.Compatibility.ProtectionPLUS4
{
    /// <summary>
    /// Provides various methods for obtaining product codes and related numeric routines.
    /// </summary>
    public static class PLUS4Methods
    {
        private const int kInvalidFieldValue = -1;
        private const int mclMaskKey = 1107566625;
        private const uint mclMaskKey2 = 3263439913;
        private const int mclMaskKey1 = 271651458;

        /// <summary>
        /// Validates the v4 four-part trigger code.
        /// </summary>
        /// <param name="activationCode1"> The first part of the trigger code.</param>
        /// <param name="activationCode2">The second part of the trigger code.</param>
        /// <param name="userCode1">The first part of the hardware identifier.</param>
        /// <param name="userCode2">The second part of the hardware identifier.</param>
        /// <param name="tcSeed">The seed used for decoding the third part of the trigger code.</param>
        /// <param name="dataSeed">The seed used for decoding the fourth part of the trigger code.</param>
        /// <param name="code">The resulting decoded value of the third part of the trigger code (IsTrial Flag).</param>
        /// <param name="tcData">The resulting decoded value of the fourth part of the trigger code (features).</param>
        /// <returns>true if the trigger code is valid; otherwise false.</returns>
        public static bool ValidateTriggerCode(int activationCode1, int activationCode2, int userCode1, int userCode2, int tcSeed, int dataSeed, out int code, out int tcData)
        {
            // Both parts are always decoded, so code and tcData hold their results even when
            // validation fails.
            code = TCode(activationCode1, userCode1, userCode2, tcSeed);
            tcData = NDecrypt(activationCode2, dataSeed);

            // A tcData of -1 is only treated as invalid when activationCode2 is nonzero. A zero
            // fourth part therefore passes, and tcData stays -1.
            if (code == 0 || (kInvalidFieldValue == tcData && activationCode2 != 0))
                    return false;

            return true;
        }

        /// <summary>
        /// Decodes the v4 four-part trigger code.
        /// </summary>
        /// <param name="activationCode1"> The first part of the trigger code.</param>
        /// <param name="userCode1">The first part of the hardware identifier.</param>
        /// <param name="userCode2">The second part of the hardware identifier.</param>
        /// <param name="seed">The seed used for decoding the third part of the trigger code.</param>
        /// <returns>The decoded value, or zero if the trigger code is invalid.</returns>
        public static int TCode(int activationCode1, int userCode1, int userCode2, int seed)
        {
            return PlusFields(activationCode1, userCode1, userCode2, seed);
        }

        /// <summary>
        /// Encodes a v4 trigger code with provided numerical value and seed.
        /// </summary>
        /// <param name="number">The trigger code field value.</param>
        /// <param name="seed">The seed used for encoding.</param>
        /// <returns>The encoded value, or -1 if the number is out of range.</returns>
        public static int NEncrypt(int number, int seed)
        {
            return NMaskEncode(number, seed);
        }

        /// <summary>
        /// Decodes a four-part trigger code.
        /// </summary>
        /// <param name="number">The trigger code field value.</param>
        /// <param name="seed">The seed used for decoding the third part of the trigger code.</param>
        /// <returns>The decoded value, or -1 if the value is invalid.</returns>
        public static int NDecrypt(int number, int seed)
        {
            return NMaskDecode(number, seed);
        }

        /// <summary>
        /// Returns the first four-part trigger code activation value for use with GeneratePlus4AssignmentCode.
        /// </summary>
        /// <returns>The first user code value.</returns>
        public static int GenerateUserCode1Value()
        {
            return PlusCode1();
        }

        /// <summary>
        /// Returns the second four-part trigger code activation value generated with the hardware identifier for use with GeneratePlus4AssignmentCode.
        /// </summary>
        /// <param name="identifiers">The hardware identifier.</param>
        /// <returns>The second user code value.</returns>
        public static int GenerateUserCode2Value(List<SystemIdentifier> identifiers)
        {
            // The identifiers are serialized to XML first, so the result depends on the exact
            // OuterXml text, not just on the identifier values.
            return GenerateUserCode2Value(SystemIdentifier.GenerateActivationDataXml(identifiers).OuterXml);
        }

        /// <summary>
        /// Returns the second four-part trigger code activation value generated with the hardware identifier for use with GeneratePlus4AssignmentCode.
        /// </summary>
        /// <param name="identifiers">The hardware identifier.</param>
        /// <returns>The second user code value.</returns>
        public static int GenerateUserCode2Value(string identifiers)
        {
            // UTF-8 bytes of the string are hashed with SHA-1, which gives 20 bytes for the fold
            // that follows.
            byte[] laData = Encoding.UTF8.GetBytes(identifiers.ToCharArray());
            byte[] laHash = new SHA1CryptoServiceProvider().ComputeHash(laData);

            return GenerateUserCode2Value(laHash);
        }

        private static int PlusFields(int anActivationCode, int anUserCode1, int anUserCode2, int anSeed)
        {
            int liMonth = 0;
            int liDay = 0;
            int liYear = 0;
            int liDays = 0;
            int liWorkingCode = 0;
            int liCode = 0;
            int liTemp = 0;

            // The seed is offset by 52 before use, so callers pass the raw seed.
            anSeed += 52;

            // A user code 2 below 1 is treated as 1, so zero and negative values all give the same
            // result.
            if (anUserCode2 < 1)
                anUserCode2 = 1;

            // The field layout of user code 1 matches what PlusCode1 packs: month in bits 19-22,
            // year minus 1980 in bits 13-18, and day in bits 8-12.
            liTemp = anUserCode1 & 0x00780000;
            liMonth = liTemp >> 19;

            liTemp = anUserCode1 & 0x00001F00;
            liDay = liTemp >> 8;

            liTemp = anUserCode1 & 0x0007E000;
            liYear = (liTemp >> 13) + 1980;

            liTemp = anUserCode1 & 0x000000FF;
            liDays = liTemp;
            // The random bits 23-30 are shifted down to bits 8-15 and added to the low byte. This
            // gives a value from 0 to 65535.
            liTemp = (anUserCode1 & 0x7F800000) >> 15;
            liDays += liTemp;

            liWorkingCode = liMonth * 264 + liDay * 243 + liYear * 68;
            // Arithmetic here and in the loop is unchecked, so it may wrap. The & int.MaxValue
            // below clears the sign bit before comparing.
            liCode = (liDays + anUserCode2 + anSeed * 3) * 2 + liDays + anSeed;

            // The first multiplier from 29+2i that reproduces the activation code gives the
            // result, which is from 1 to 50. A result of 0 means no multiplier matched.
            for (int i = 1; i <= 50; i++)
            {
                if ((((liWorkingCode * (29 + 2 * i) + liCode) & int.MaxValue) == anActivationCode))
                    return i;
            }

            return 0;
        }

        private static int NMaskEncode(int anNumber, int anSeed)
        {
            int liReturn = 0;
            int liTemp = 0;

            // Only the low 14 bits of the number are mapped into the result. A value above 16383
            // (0x3FFF) is rejected with -1.
            if (anNumber > 16383)
                return kInvalidFieldValue;

            // Fixed marker bits come first. NMaskDecode rejects any value whose masked bits differ
            // from this constant.
            liReturn = mclMaskKey;

            // Only the low 8 bits of the seed are used. Each seed bit sets one fixed position, and
            // NMaskDecode must use the same table.
            if ((anSeed & 0x00000001) != 0)
                liTemp |= 0x00100000;

            if ((anSeed & 0x00000002) != 0)
                liTemp |= 0x10000000;

            if ((anSeed & 0x00000004) != 0)
                liTemp |= 0x00000200;

            if ((anSeed & 0x00000008) != 0)
                liTemp |= 0x00000002;

            if ((anSeed & 0x00000010) != 0)
                liTemp |= 0x00000080;

            if ((anSeed & 0x00000020) != 0)
                liTemp |= 0x00001000;

            if ((anSeed & 0x00000040) != 0)
                liTemp |= 0x00200000;

            if ((anSeed & 0x00000080) != 0)
                liTemp |= 0x00010000;

            liReturn |= liTemp;

            // Each number bit goes to a fixed position. For example, number 1 with seed 0 encodes
            // to mclMaskKey | 0x00020000. NMaskDecode reverses this mapping, so any change here
            // must be mirrored there.
            if ((anNumber & 0x00000001) != 0)
                liReturn |= 0x00020000;

            if ((anNumber & 0x00000002) != 0)
                liReturn |= 0x00400000;

            if ((anNumber & 0x00000004) != 0)
                liReturn |= 0x00000010;

            if ((anNumber & 0x00000008) != 0)
                liReturn |= 0x00000004;

            if ((anNumber & 0x00000010) != 0)
                liReturn |= 0x20000000;

            if ((anNumber & 0x00000020) != 0)
                liReturn |= 0x00000100;

            if ((anNumber & 0x00000040) != 0)
                liReturn |= 0x00004000;

            if ((anNumber & 0x00000080) != 0)
                liReturn |= 0x00080000;

            if ((anNumber & 0x00000100) != 0)
                liReturn |= 0x08000000;

            if ((anNumber & 0x00000200) != 0)
                liReturn |= 0x00008000;

            if ((anNumber & 0x00000400) != 0)
                liReturn |= 0x01000000;

            if ((anNumber & 0x00000800) != 0)
                liReturn |= 0x00000040;

            if ((anNumber & 0x00001000) != 0)
                liReturn |= 0x00000800;

            if ((anNumber & 0x00002000) != 0)
                liReturn |= 0x04000000;

            return liReturn;
        }

        private static int NMaskDecode(int anNumber, int anSeed)
        {
            int liReturn = 0;
            int liTemp = 0;

            // Matches the encoder, which also reads only seed bits 0-7.
            anSeed &= 0x000000FF;

            //check trigger code
            if (mclMaskKey != ((uint)anNumber & mclMaskKey2))
                return kInvalidFieldValue;

            if ((anSeed & 0x00000001) != 0)
                liTemp |= 0x00100000;

            if ((anSeed & 0x00000002) != 0)
                liTemp |= 0x10000000;

            if ((anSeed & 0x00000004) != 0)
                liTemp |= 0x00000200;

            if ((anSeed & 0x00000008) != 0)
                liTemp |= 0x00000002;

            if ((anSeed & 0x00000010) != 0)
                liTemp |= 0x00000080;

            if ((anSeed & 0x00000020) != 0)
                liTemp |= 0x00001000;

            if ((anSeed & 0x00000040) != 0)
                liTemp |= 0x00200000;

            if ((anSeed & 0x00000080) != 0)
                liTemp |= 0x00010000;

            //check seed
            if (liTemp != (anNumber & mclMaskKey1))
               return kInvalidFieldValue;

            // Inverse of the number-bit mapping in NMaskEncode. The result is always from 0 to
            // 16383.
            if ((anNumber & 0x00020000) != 0)
                liReturn |= 0x00000001;

            if ((anNumber & 0x00400000) != 0)
                liReturn |= 0x00000002;

            if ((anNumber & 0x00000010) != 0)
                liReturn |= 0x00000004;

            if ((anNumber & 0x00000004) != 0)
                liReturn |= 0x00000008;

            if ((anNumber & 0x20000000) != 0)
                liReturn |= 0x00000010;

            if ((anNumber & 0x00000100) != 0)
                liReturn |= 0x00000020;

            if ((anNumber & 0x00004000) != 0)
                liReturn |= 0x00000040;

            if ((anNumber & 0x00080000) != 0)
                liReturn |= 0x00000080;

            if ((anNumber & 0x08000000) != 0)
                liReturn |= 0x00000100;

            if ((anNumber & 0x00008000) != 0)
                liReturn |= 0x00000200;

            if ((anNumber & 0x01000000) != 0)
                liReturn |= 0x00000400;

            if ((anNumber & 0x00000040) != 0)
                liReturn |= 0x00000800;

            if ((anNumber & 0x00000800) != 0)
                liReturn |= 0x00001000;

            if ((anNumber & 0x04000000) != 0)
                liReturn |= 0x00002000;

            return liReturn;
        }

        private static int PlusCode1()
        {
            int liTemp = 0;
            int liMonth = 0;
            int liDay = 0;
            int liYear = 0;

            // The date is taken in UTC, so the result depends on the UTC day, not the local one.
            DateTime loNow = DateTime.UtcNow.Date;

            liMonth = loNow.Month;

            // Month goes to bits 19-22, day to bits 8-12 and year minus 1980 to bits 13-18, which
            // is the layout that PlusFields unpacks.
            int liReturn = liTemp + (liMonth << 19);

            liDay = loNow.Day;
            int liValue = liReturn + (liDay << 8);

            // Six bits hold the year offset, so years from 1980 to 2043 fit without spilling into
            // the month bits.
            liYear = loNow.Year - 1980;
            liReturn = liValue + (liYear << 13);

            // Two random bytes fill bits 0-7 and bits 23-30. Because bit 31 stays clear, the
            // result is non-negative.
            liTemp = new Random().Next();
            liValue = (liTemp & 0x0000FF00) >> 8;
            liReturn = liReturn + (liTemp & 0x000000FF);

            return liReturn + (liValue << 23);
        }

        /// <summary>
        /// Folds the hash 4 bytes at a time. Each later block is divided by its byte offset (4, 8,
        /// 12, 16 for SHA-1) before the XOR.
        /// </summary>
        private static int GenerateUserCode2Value(byte[] aUserCode2Value)
        {
            // Needs at least 4 bytes; shorter input throws. A trailing group of fewer than 4 bytes
            // would also throw, but 20-byte SHA-1 hashes divide evenly.
            int lc = BitConverter.ToInt32(aUserCode2Value, 0);

            for (int i = 4 ; i < aUserCode2Value.Length ; i += 4)
            {
                lc ^= BitConverter.ToInt32(aUserCode2Value, i) / i;
            }

            // The sign bit is cleared so the user code is never negative.
            return lc & (int.MaxValue);
        }
    }
}
