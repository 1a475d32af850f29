/*
 * Copies the data item out of a ResponseFrame and reads fields from it at fixed positions, all
 * assembled low byte first. The constructor picks where the item starts from the frame's address
 * item type. Each item accessor checks the index against the count in bytes 4–5, then looks up the
 * item's position in an offset table.
 */
using System;
using JaltaTec.EvtaVel.AB.Protocol.CIP;

namespace JaltaTec.EvtaVel
{
	class ItemTable
	{
		private byte[] bytes;

		internal byte[] Bytes => bytes;

		public byte FirstByte => bytes[0];

		public byte SecondByte => bytes[1];

		public short Field2 => (short)((bytes[3] << 8) | bytes[2]);

		public short Field4 => (short)((bytes[5] << 8) | bytes[4]);

		public short ItemCount => (short)((bytes[5] << 8) | bytes[4]);

		public short ItemCountAlt => (short)((bytes[5] << 8) | bytes[4]);

		public ushort Flags => (ushort)((bytes[7] << 8) | bytes[6]);

		public short GetItemOffset(int index)
		{
			if (index >= ItemCount)
			{
				throw new IndexOutOfRangeException();
			}
			// Reads the table entry at 6 + 2 × index and adds 4; for example, index 0 reads bytes
			// 6–7, and a stored 10 gives offset 14.
			return (short)(BitConverter.ToInt16(bytes, 6 + index * 2) + 4);
		}

		public short GetItemShort(int index)
		{
			if (index >= ItemCount)
			{
				throw new IndexOutOfRangeException();
			}
			return (short)((bytes[GetItemOffset(index) + 3] << 8) | bytes[GetItemOffset(index) + 2]);
		}

		public short GetItemValue(int index)
		{
			if (index >= ItemCount)
			{
				throw new IndexOutOfRangeException();
			}
			return BitConverter.ToInt16(bytes, GetItemOffset(index) + 4);
		}

		public byte GetItemByte(int index)
		{
			if (index >= ItemCount)
			{
				throw new IndexOutOfRangeException();
			}
			return bytes[GetItemOffset(index)];
		}

		public short GetItemInt16(int index)
		{
			if (index >= ItemCount)
			{
				throw new IndexOutOfRangeException();
			}
			return BitConverter.ToInt16(bytes, GetItemOffset(index) + 4);
		}

		internal ItemTable(ResponseFrame frame)
		{
			// Data begins at 10 + address length, after the two type and two length fields. For
			// connected addresses a further 2 bytes are skipped and dropped from the length. Type
			// 133 starts at 16 + address length. Any other type leaves bytes null.
			if (frame.AddressItemType == (ushort)PathWriter.ItemType.Null)
			{
				bytes = new byte[(int)frame.DataLength];
				Buffer.BlockCopy(frame.Data, 10 + (int)frame.AddressLength, bytes, 0, (int)frame.DataLength);
			}
			else if (frame.AddressItemType == (ushort)PathWriter.ItemType.ConnectedAddress)
			{
				bytes = new byte[frame.DataLength - 2];
				Buffer.BlockCopy(frame.Data, 12 + (int)frame.AddressLength, bytes, 0, frame.DataLength - 2);
			}
			else if (frame.AddressItemType == 133)
			{
				bytes = new byte[(int)frame.DataLength];
				Buffer.BlockCopy(frame.Data, 16 + (int)frame.AddressLength, bytes, 0, (int)frame.DataLength);
			}
		}
	}
}
