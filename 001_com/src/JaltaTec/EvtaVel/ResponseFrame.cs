using JaltaTec.EvtaVel.AB.Protocol.CIP.Decode;
using System;

namespace JaltaTec.EvtaVel
{
	class ResponseFrame
	{
		internal const int HeaderSize = 16;

		private byte[] data;

		internal byte[] Data => data;

		public ushort Sequence => BitConverter.ToUInt16(data, 0);

		public ushort Status => BitConverter.ToUInt16(data, 2);

		public ushort Offset => BitConverter.ToUInt16(data, 4);

		public ushort Size2 => BitConverter.ToUInt16(data, 6 + (int)Offset);

		public ushort Length => BitConverter.ToUInt16(data, 8 + (int)Offset);

		// The names the Logix channel reads them under: address item type and length, data item
		// type and length.
		internal ushort kyf => Status;
		internal ushort kyg => Offset;
		internal ushort kyh => Size2;
		internal ushort kyi => Length;
		internal ushort Options => Offset;
		internal ushort ItemTypeId => Size2;

		public ResponseFrame(byte[] source, int offset)
		{
			data = new byte[source.Length - offset];
			Buffer.BlockCopy(source, offset, data, 0, source.Length - offset);
			short fieldOffset = (short)((data[5] << 8) | data[4]);
			// Ensures the frame holds the length field.
			_ = data[9 + fieldOffset];
			_ = data[8 + fieldOffset];
		}
	}
}
