/*
 * Builds a request from a fixed six-byte prefix followed by a table of queued item requests.
 * TryAddEntry only queues requests while the finished table would fit. WriteTable then emits a
 * count, one offset per entry, and the entry bytes. Reset must run before reusing the writer.
 */
using JaltaTec.Util;
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace JaltaTec.EvtaVel
{
	class PacketWriter : ByteWriterBase
	{
		private int usedLength;
		private int capacity;
		private ArrayList entries = new ArrayList(100);

		internal PacketWriter(int size)
		{
			// The capacity excludes the six prefix bytes written below.
			capacity = size - 6;
			WriteByte(10);
			WriteByte(2);
			WriteByte(32);
			WriteByte(2);
			WriteByte(36);
			WriteByte(1);
		}

		internal static int SubtractTwenty(int value)
		{
			return value - 14 - 6;
		}

		internal static int SubtractEighteen(int value)
		{
			return value - 12 - 6;
		}

		internal int TryAddEntry(ItemRequest request)
		{
			// Counts the new request, the bytes already written, the 2-byte count, two offset
			// bytes per entry including the new one, and earlier requests. Example: size 500 gives
			// capacity 494; a 20-byte first request totals 20+6+2+2 = 30 ≤ 492, so it gets index
			// 0. A request that does not fit returns -1.
			if (request.Length + base.Length + 2 + (entries.Count + 1) * 2 + usedLength <= capacity - 2)
			{
				usedLength += request.Length;
				return entries.Add(request);
			}
			return -1;
		}

		override internal void WriteTable()
		{
			WriteByte(JaltaTec.Util.DataHelper.LOBYTE(JaltaTec.Util.DataHelper.LOWORD(entries.Count)));
			WriteByte(JaltaTec.Util.DataHelper.HIBYTE(JaltaTec.Util.DataHelper.LOWORD(entries.Count)));
			// Offsets are measured from the count field. Two entries of 10 and 12 bytes get
			// offsets 6 and 16.
			int offset = 2 + entries.Count * 2;
			foreach (ItemRequest item in entries)
			{
				WriteByte(JaltaTec.Util.DataHelper.LOBYTE(JaltaTec.Util.DataHelper.LOWORD(offset)));
				WriteByte(JaltaTec.Util.DataHelper.HIBYTE(JaltaTec.Util.DataHelper.LOWORD(offset)));
				offset += item.Length;
			}
			foreach (ItemRequest entry in entries)
			{
				WriteBytes(entry.GetBytes());
			}
		}

		/// <summary>
		/// Reset writes the same prefix as the constructor, so the buffer matches a new writer.
		/// </summary>
		internal void Reset()
		{
			usedLength = 0;
			entries.Clear();
			ClearBuffer();
			WriteByte(10);
			WriteByte(2);
			WriteByte(32);
			WriteByte(2);
			WriteByte(36);
			WriteByte(1);
		}

		internal int EntryCount => entries.Count;

		internal int Capacity => capacity;

		internal int DataLimit => capacity - 10;

		internal int HeaderLimit => capacity - 8;
	}
}
