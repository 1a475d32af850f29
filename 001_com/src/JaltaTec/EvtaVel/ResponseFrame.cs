/*
 * Copies a frame from offset to the end and reads 16-bit fields from it. The positions of the data
 * type and data length move with the address length at bytes 4–5.
 */
using JaltaTec.EvtaVel.AB.Protocol.CIP.Decode;
using System;

namespace JaltaTec.EvtaVel
{
	class ResponseFrame
	{
		internal const int HeaderSize = 16;

		private byte[] data;

		internal byte[] Data => data;

		public ushort ItemCount => BitConverter.ToUInt16(data, 0);

		public ushort AddressItemType => BitConverter.ToUInt16(data, 2);

		public ushort AddressLength => BitConverter.ToUInt16(data, 4);

		public ushort DataItemType => BitConverter.ToUInt16(data, 6 + (int)AddressLength);

		public ushort DataLength => BitConverter.ToUInt16(data, 8 + (int)AddressLength);

		public ResponseFrame(byte[] source, int offset)
		{
			data = new byte[source.Length - offset];
			Buffer.BlockCopy(source, offset, data, 0, source.Length - offset);
			// Example: address length 4 puts the data length at bytes 12–13. A shorter frame
			// throws here, at construction, instead of on a later read.
			short fieldOffset = (short)((data[5] << 8) | data[4]);
			// Ensures the frame holds the length field.
			_ = data[9 + fieldOffset];
			_ = data[8 + fieldOffset];
		}
	}
}
