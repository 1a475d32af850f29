/*
 * Holds a private copy of a path and classifies it by the top three bits of its first byte.
 * CreateDecoder turns three of those kinds into decoders and returns null for the rest. For
 * example, a first byte of 32 shifts to 1, giving NULogicalSegment and a SegmentDecoder.
 */
using System;

namespace JaltaTec.EvtaVel
{
	internal class Packet
	{
		private byte[] data;

		public int Length => data.Length;

		public Packet(byte[] source)
		{
			data = (byte[])source.Clone();
		}

		public Packet(byte[] source, int offset, byte wordCount)
		{
			// Copies exactly wordCount × 2 bytes, so the source must hold that many past offset.
			data = new byte[wordCount * 2];
			Buffer.BlockCopy(source, offset, data, 0, wordCount * 2);
		}

		public FrameType GetSegmentKind()
		{
			switch (data[0] >> 5)
			{
			case 0:
				return FrameType.NUDataSegment;
			case 1:
				return FrameType.NULogicalSegment;
			case 2:
				return FrameType.NUNetworkSegment;
			case 3:
				return FrameType.NUSymbolicSegment;
			case 4:
				return FrameType.NUDataTypeConstructed;
			case 5:
				return FrameType.NUDataTypeElementary;
			case 6:
				return FrameType.NUReserved;
			default:
				return FrameType.NUReserved2;
			}
		}

		public RawBlock CreateDecoder()
		{
			switch (GetSegmentKind())
			{
			case FrameType.NUDataSegment:
				return new PortSegmentDecoder(data);
			case FrameType.NULogicalSegment:
				return new SegmentDecoder(data);
			case FrameType.NUDataTypeConstructed:
				return new SymbolicPathReader(data);
			default:
				return null;
			}
		}

		public byte[] Data => data;
	}
}
