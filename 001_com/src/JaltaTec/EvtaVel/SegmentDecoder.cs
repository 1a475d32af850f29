/*
 * Decodes a path made only of logical segments into a map from segment type to numeric value, and
 * throws on anything else. Bits 0x20 must be set in each segment's first byte. That byte, masked
 * with 0xFC, picks class, instance, member or attribute. Its low two bits pick an 8-, 16- or
 * 32-bit value. Example: {32, 6, 36, 1} yields ClassID 6 and InstanceID 1. The getters return a
 * stored value or throw naming the missing type.
 */
using System;
using System.Collections.Generic;
using JaltaTec.EvtaVel.AB.Protocol.CIP.Decode;

namespace JaltaTec.EvtaVel
{
	internal class SegmentDecoder : RawBlock
	{
		private Dictionary<SegmentLogicalType, uint> segments = new Dictionary<SegmentLogicalType, uint>(4);

		public SegmentDecoder(byte[] path)
			: base(path)
		{
			if (path.Length < 2)
			{
				throw new ApplicationException("A CIP path must be at least two bytes long");
			}
			int index = 0;
			while (index < path.Length)
			{
				if ((path[index] & 0x20) != 32)
				{
					throw new ApplicationException("Indecipherable logical segment structure at byte ");
				}
				SegmentLogicalType key;
				// Masking clears the size bits, so only multiples of four reach this switch.
				switch ((byte)(path[index] & 0xFC))
				{
				case 32:
				case 33:
				case 34:
					key = SegmentLogicalType.ClassID;
					break;
				case 36:
				case 37:
				case 38:
					key = SegmentLogicalType.InstanceID;
					break;
				case 40:
				case 41:
				case 42:
					key = SegmentLogicalType.MemberID;
					break;
				case 48:
				case 49:
				case 50:
					key = SegmentLogicalType.AttributeID;
					break;
				default:
					throw new ApplicationException("Cannot decode logical segment in path");
				}
				uint value = 0u;
				// Sizes 0, 1 and 2 consume 2, 4 and 6 bytes. The wider values start at index + 2,
				// skipping one pad byte. A truncated final segment makes the read throw.
				switch (path[index] & 3)
				{
				case 0:
					value = path[index + 1];
					index += 2;
					break;
				case 1:
					value = BitConverter.ToUInt16(path, index + 2);
					index += 4;
					break;
				case 2:
					value = BitConverter.ToUInt32(path, index + 2);
					index += 6;
					break;
				default:
					throw new ApplicationException("Cannot decode logical segment in path");
				}
				// Dictionary.Add throws on a second segment of the same type.
				segments.Add(key, value);
			}
		}

		public uint GetSegmentValue(SegmentLogicalType type)
		{
			if (segments.TryGetValue(type, out var value))
			{
				return value;
			}
			throw new ApplicationException(type.ToString() + " not specified in path");
		}

		public uint GetClassIdValue()
		{
			if (segments.TryGetValue(SegmentLogicalType.ClassID, out var value))
			{
				return value;
			}
			throw new ApplicationException("ClassID not specified in path");
		}

		public uint GetInstanceIdValue()
		{
			if (segments.TryGetValue(SegmentLogicalType.InstanceID, out var value))
			{
				return value;
			}
			throw new ApplicationException("InstanceID not specified in path");
		}

		public uint GetAttributeIdValue()
		{
			if (segments.TryGetValue(SegmentLogicalType.AttributeID, out var value))
			{
				return value;
			}
			throw new ApplicationException("AttributeID not specified in path");
		}

		public uint GetMemberIdValue()
		{
			if (segments.TryGetValue(SegmentLogicalType.MemberID, out var value))
			{
				return value;
			}
			throw new ApplicationException("MemberID not specified in path");
		}
	}
}
