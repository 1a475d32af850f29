/*
 * Reads a batch of items from a device over one connection by grouping element requests into
 * size-limited packets, sending each packet and decoding the reply straight into each item's
 * values. One method runs an outer loop over items and an inner loop over element chunks. Each
 * chunk is built as an ItemRequest and added to a shared PacketWriter until the next chunk would
 * overflow currentConnectionSize or the last item is complete. Each send increments the channel's
 * connectionId and updates lastActivity. Every failure is recorded on the item's slot in results,
 * found through its dataIndex, and the item is marked bad.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
	public partial class Channel : JaltaTec.EvtaVel.Channel
  {
    /// <summary>
    /// Reads every item in one batch, packing element requests into packets bounded by
    /// currentConnectionSize bytes. Returns false on a channel or framing failure; returns keepReading,
    /// which goes false when any item, device or status error occurs, but later items are still
    /// attempted unless a device-level failure breaks out.
    /// </summary>
    private async Task<bool> ExecuteItemsAsync(IList<Item> items, IList<Result> results, Device targetDevice)
    {
      bool keepReading = true;
      CipService session = new CipService(ServiceCode.ARRAY_READ, this.connectionId2);
      CipRequest request = new CipRequest(session, this.requestCounter);
      // The writer is reused for every packet; it is reset after each send so it only ever holds
      // entries that have not been transmitted yet.
      PacketWriter packetBuilder = new PacketWriter(this.currentConnectionSize);
      int itemIndex = 0;
      // Index of the first item whose reply entries are expected in the next response; the decode
      // loop starts reading items here.
      int responseStartIndex = 0;
      Item currentItem = null;
      // Running total of response bytes already promised by the entries in the current packet,
      // used by the fit check before each add.
      int packetOffset = 0;
      while (itemIndex < items.Count)
      {
        currentItem = items[itemIndex];
        currentItem.LoadValues();
        int groupStartIndex = itemIndex;
        int elementIndex = 0;
        // For plain items the request count equals the item's element count; bit-addressed and
        // bool-array items are converted to a count of whole words below.
        int elementCount = currentItem.Elements;
        if (currentItem.TagInfo.IsBitAddress)
        {
          switch (currentItem.InternalType)
          {
            case DataKind.SINT:
            case DataKind.BYTE:
              // Counts the bytes that cover the bit range. For example, BitOffset 5 and 10
              // elements gives (5 + 10 - 1) / 8 + 1 = 2 bytes.
              elementCount = (currentItem.TagInfo.BitOffset + currentItem.Elements - 1) / 8 + 1;
              break;
            case DataKind.INT:
            case DataKind.UINT:
              elementCount = (currentItem.TagInfo.BitOffset + currentItem.Elements - 1) / 16 + 1;
              break;
            case DataKind.DINT:
            case DataKind.UDINT:
            case DataKind.BOOLARRAY:
              // Bool arrays share the 32-bit word path with DINT and UDINT here, so each covering
              // 32-bit word counts as one element.
              elementCount = (currentItem.TagInfo.BitOffset + currentItem.Elements - 1) / 32 + 1;
              break;
            case DataKind.LINT:
            case DataKind.ULINT:
              elementCount = (currentItem.TagInfo.BitOffset + currentItem.Elements - 1) / 64 + 1;
              break;
          }
        }
        else if (currentItem.IsBoolArray)
        {
          // Only the start bit's position within its 32-bit word matters. For example, StartIndex
          // 40 and 30 elements gives (8 + 29) / 32 + 1 = 2 words.
          elementCount = (currentItem.TagInfo.StartIndex % 32 + currentItem.Elements - 1) / 32 + 1;
        }
        // A zero or negative count cannot be requested, so the item gets an error and is skipped
        // while the rest of the batch continues.
        if (elementCount < 1)
        {
          ItemEventArgs invalidArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.ELEMENTS_INVALID_VALUE);
          currentItem.MarkBad();
          currentItem.RaiseError(invalidArgs, this.IsDisposed);
          results[currentItem.dataIndex].SetEvArgs(invalidArgs);
          keepReading = false;
          itemIndex++;
          continue;
        }
        while (elementIndex < elementCount)
        {
          // The request's size budget comes from PacketWriter.SubtractTwenty applied to the
          // connection size, not the full connection size.
          ItemRequest itemRequest = new ItemRequest(PacketWriter.SubtractTwenty(this.currentConnectionSize), currentItem);
          int requestStartElement = elementIndex;
          try
          {
            // Build advances elementIndex past the elements it managed to fit, so one item may
            // take several passes through this loop.
            itemRequest.Build(ref elementIndex);
          }
          catch (Exception ex)
          {
            // A build failure ends the element loop for this item; its partial requests stay
            // unsent until a later send.
            ItemEventArgs buildArgs = new ItemEventArgs(ex.Message);
            currentItem.MarkBad();
            currentItem.RaiseError(buildArgs, this.IsDisposed);
            results[currentItem.dataIndex].SetEvArgs(buildArgs);
            keepReading = false;
            itemIndex++;
            break;
          }
          int responseSize = ItemRequest.GetResponseSize(currentItem);
          int addResult = 0;
          // Checks whether the reply would fit: the bytes already promised, this reply, 6 fixed
          // bytes and 2 bytes per entry, counting the new one. For example, with a connection size
          // of 500, 400 bytes promised, 3 entries and a 90-byte reply, 90 + 400 + 6 + 8 = 504
          // exceeds 500, so the packet is sent first.
          if (responseSize + packetOffset + 6 + (packetBuilder.EntryCount + 1) * 2 > this.currentConnectionSize)
          {
            // -1 forces the current packet to be sent without this request; elementIndex is
            // rewound so this request's elements are built again for the next packet.
            elementIndex = requestStartElement;
            addResult = -1;
          }
          if (addResult >= 0)
          {
            // TryAddEntry is only tried when the fit check passed; its result drives both the item
            // advance and the send decision below.
            addResult = packetBuilder.TryAddEntry(itemRequest);
          }
          // The item is counted as done, and its reply bytes are added to the total, only when the
          // entry was accepted and Build has consumed all of its elements.
          if (addResult >= 0 && elementIndex >= elementCount)
          {
            packetOffset += responseSize;
            itemIndex++;
          }
          // The loop continues without sending while entries are being added and items remain, and
          // also on any negative result other than -1. A send happens on -1 or once the last item
          // has been added.
          if (addResult != -1 && (addResult < 0 || itemIndex != items.Count))
          {
            continue;
          }
          // The packet being sent is finished, so the offset total starts again at zero for the
          // next packet.
          packetOffset = 0;
          packetBuilder.WriteTable();
          try
          {
            // The connection id is incremented before it is stamped into the request, so every
            // packet sent carries a new value.
            request.SetData(packetBuilder, (ushort)(++this.connectionId));
          }
          finally
          {
            // Resetting in finally empties the writer even if SetData throws.
            packetBuilder.Reset();
          }
          CipResponse response;
          try
          {
            try
            {
              // ConfigureAwait(false) lets the rest of the method run on whichever thread
              // completes the transaction.
              response = await this.TransactAsync(request, targetDevice).ConfigureAwait(false);
              this.lastActivity = DateTime.Now;
            }
            catch (ChannelException ex)
            {
              ItemEventArgs channelArgs = new ItemEventArgs(ex.Message);
              foreach (Item item in items)
              {
                results[item.dataIndex].SetEvArgs(channelArgs);
                item.MarkBad();
              }
              this.FireError(ex.SourceEventArgs);
              return false;
            }
            catch (DeviceException ex)
            {
              ItemEventArgs deviceArgs = new ItemEventArgs(ex.Message);
              // Only the items from the current group up to itemIndex are marked; the loop bound
              // keeps l inside the list when itemIndex has already reached items.Count.
              for (int l = groupStartIndex; l <= itemIndex && l < items.Count; l++)
              {
                results[items[l].dataIndex].SetEvArgs(deviceArgs);
                items[l].MarkBad();
              }
              targetDevice.FireError(ex.SourceArgs);
              keepReading = false;
              responseStartIndex = groupStartIndex;
              // Leaves the element loop; the outer item loop then carries on from the current
              // itemIndex with later items.
              break;
            }
            catch (ItemException ex)
            {
              ItemEventArgs itemArgs = new ItemEventArgs(ex.Category, ex.ErrorCode);
              for (int l = groupStartIndex; l <= itemIndex && l < items.Count; l++)
              {
                results[items[l].dataIndex].SetEvArgs(itemArgs);
                items[l].MarkBad();
              }
              currentItem.RaiseError(itemArgs, this.IsDisposed);
              keepReading = false;
              responseStartIndex = groupStartIndex;
              break;
            }
            catch (Exception ex)
            {
              ItemEventArgs errorArgs = new ItemEventArgs(ex.Message);
              for (int l = groupStartIndex; l <= itemIndex && l < items.Count; l++)
              {
                results[items[l].dataIndex].SetEvArgs(errorArgs);
                items[l].MarkBad();
              }
              currentItem.RaiseError(errorArgs, this.IsDisposed);
              keepReading = false;
              responseStartIndex = groupStartIndex;
              break;
            }
          }
          finally
          {
            // A fresh request object is made after every transaction, whether it succeeded or
            // failed, so the next packet never reuses the one just sent.
            request = new CipRequest(session, this.requestCounter);
          }
          ItemTable table = new ItemTable(response.Data);
          // A nonzero SecondByte or an unexpected FirstByte means the reply cannot be trusted. The
          // connection is reset and every item from the current group to the end is failed.
          if (table.SecondByte != 0)
          {
            this.ResetConnection();
            ChannelEventArgs framingArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
            this.FireError(framingArgs);
            ItemEventArgs framingItemArgs = new ItemEventArgs(framingArgs.Message);
            for (int l = groupStartIndex; l < items.Count; l++)
            {
              results[items[l].dataIndex].SetEvArgs(framingItemArgs);
              items[l].MarkBad();
            }
            return false;
          }
          if (table.FirstByte != 138)
          {
            this.ResetConnection();
            ChannelEventArgs framingArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
            this.FireError(framingArgs);
            ItemEventArgs framingItemArgs = new ItemEventArgs(framingArgs.Message);
            for (int l = groupStartIndex; l < items.Count; l++)
            {
              results[items[l].dataIndex].SetEvArgs(framingItemArgs);
              items[l].MarkBad();
            }
            return false;
          }
          // A header status other than 0 or 30 fails the rest of the batch. A status of 30 falls
          // through to per-entry decoding.
          if (table.Field2 != 0 && table.Field2 != 30)
          {
            int statusCode = (int)table.Field2;
            // Status codes above 255 get a 16-bit extension from Field4. For example, Field2 300
            // with Field4 5 gives 300 | (5 << 16) = 327980.
            if (statusCode > 255)
            {
              statusCode |= (int)table.Field4 << 16;
            }
            DeviceEventArgs statusArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, statusCode);
            targetDevice.FireError(statusArgs);
            for (int l = groupStartIndex; l < items.Count; l++)
            {
              results[items[l].dataIndex].SetSystemMessage(statusArgs.Message);
              items[l].MarkBad();
            }
            keepReading = false;
            return keepReading;
          }
          int resultItemIndex = responseStartIndex;
          int entry = 0;
          // The reply is treated as malformed before any decoding if it reports more entries than
          // there are items left from responseStartIndex.
          bool malformed = responseStartIndex < 0 || (int)table.ItemCount > items.Count - responseStartIndex;
          while (!malformed && entry < (int)table.ItemCount)
          {
            try
            {
              Item item = items[resultItemIndex];
              object[] values = new object[item.Elements];
              short offset = table.GetItemOffset(entry);
              // An entry status of zero means the entry carries data, which starts 6 bytes past
              // the entry's offset.
              if (table.GetItemShort(entry) == 0)
              {
                switch (item.InternalType)
                {
                  case DataKind.BOOL:
                    for (int i = 0; i < item.Elements; i++)
                    {
                      values[i] = Convert.ToBoolean(table.Bytes[offset + 6 + i]);
                    }
                    break;
                  case DataKind.BOOLARRAY:
                    {
                      int startBit = item.TagInfo.StartIndex;
                      int wordOffset = 0;
                      // The first 32-bit word is loaded up front; later words are loaded only when
                      // the bit position wraps back to bit 0.
                      uint word = BitConverter.ToUInt32(table.Bytes, offset + wordOffset + 6);
                      for (int i = 0; i < item.Elements; i++)
                      {
                        uint mask = 1u << (startBit + i) % 32;
                        // The mask returns to 1 each time the bit position crosses a 32-bit
                        // boundary. For example, StartIndex 30 reads bits 30 and 31, then moves 4
                        // bytes on for i = 2.
                        if (mask == 1u && i != 0)
                        {
                          wordOffset += 4;
                          word = BitConverter.ToUInt32(table.Bytes, offset + wordOffset + 6);
                        }
                        values[i] = (word & mask) == mask;
                      }
                      break;
                    }
                  case DataKind.SINT:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = (sbyte)table.Bytes[offset + 6 + i];
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        // The bit is picked from the byte that covers it. For example, BitOffset 6
                        // and i = 3 gives mask 1 << 1 = 2 and byteIndex (6 + 3) / 8 = 1.
                        uint mask = 1u << (item.TagInfo.BitOffset + i) % 8;
                        int byteIndex = (item.TagInfo.BitOffset % 8 + i) / 8;
                        byte b = table.Bytes[offset + 6 + byteIndex];
                        values[i] = (b & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.BYTE:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = table.Bytes[offset + 6 + i];
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        byte mask = (byte)(1 << (item.TagInfo.BitOffset + i) % 8);
                        int byteIndex = (item.TagInfo.BitOffset % 8 + i) / 8;
                        byte b = table.Bytes[offset + 6 + byteIndex];
                        values[i] = (b & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.INT:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = BitConverter.ToInt16(table.Bytes, offset + 6 + i * 2);
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        uint mask = 1u << (item.TagInfo.BitOffset + i) % 16;
                        // Same bit selection as the byte case, but over 2-byte words, so wordIndex
                        // is scaled by 2 when reading from the buffer.
                        int wordIndex = (item.TagInfo.BitOffset % 16 + i) / 16;
                        short word = BitConverter.ToInt16(table.Bytes, offset + 6 + wordIndex * 2);
                        values[i] = (word & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.UINT:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = BitConverter.ToUInt16(table.Bytes, offset + 6 + i * 2);
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        ushort mask = (ushort)(1 << (item.TagInfo.BitOffset + i) % 16);
                        int wordIndex = (item.TagInfo.BitOffset % 16 + i) / 16;
                        ushort word = BitConverter.ToUInt16(table.Bytes, offset + 6 + wordIndex * 2);
                        values[i] = (word & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.DINT:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = BitConverter.ToInt32(table.Bytes, offset + 6 + i * 4);
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        // With 32-bit words, bits past the first word use wordIndex 1, 2 and so
                        // on, at 4 bytes each.
                        uint mask = 1u << (item.TagInfo.BitOffset + i) % 32;
                        int wordIndex = (item.TagInfo.BitOffset % 32 + i) / 32;
                        int word = BitConverter.ToInt32(table.Bytes, offset + 6 + wordIndex * 4);
                        values[i] = (word & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.UDINT:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = BitConverter.ToUInt32(table.Bytes, offset + 6 + i * 4);
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        uint mask = 1u << (item.TagInfo.BitOffset + i) % 32;
                        int wordIndex = (item.TagInfo.BitOffset % 32 + i) / 32;
                        uint word = BitConverter.ToUInt32(table.Bytes, offset + 6 + wordIndex * 4);
                        values[i] = (word & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.LINT:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = BitConverter.ToInt64(table.Bytes, offset + 6 + i * 8);
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        // Uses 64-bit masks and words, so shift counts up to 63 stay valid.
                        ulong mask = 1UL << (item.TagInfo.BitOffset + i) % 64;
                        int wordIndex = (item.TagInfo.BitOffset % 64 + i) / 64;
                        ulong word = BitConverter.ToUInt64(table.Bytes, offset + 6 + wordIndex * 8);
                        values[i] = (word & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.ULINT:
                    if (!item.TagInfo.IsBitAddress)
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        values[i] = BitConverter.ToUInt64(table.Bytes, offset + 6 + i * 8);
                      }
                    }
                    else
                    {
                      for (int i = 0; i < item.Elements; i++)
                      {
                        ulong mask = 1UL << (item.TagInfo.BitOffset + i) % 64;
                        int wordIndex = (item.TagInfo.BitOffset % 64 + i) / 64;
                        ulong word = BitConverter.ToUInt64(table.Bytes, offset + 6 + wordIndex * 8);
                        values[i] = (word & mask) == mask;
                      }
                    }
                    break;
                  case DataKind.REAL:
                    for (int i = 0; i < item.Elements; i++)
                    {
                      values[i] = BitConverter.ToSingle(table.Bytes, offset + 6 + i * 4);
                    }
                    break;
                  case DataKind.LREAL:
                    for (int i = 0; i < item.Elements; i++)
                    {
                      values[i] = BitConverter.ToDouble(table.Bytes, offset + 6 + i * 8);
                    }
                    break;
                  case DataKind.Char:
                    {
                      // Each string is stored as a 1-byte length followed by that many bytes. The
                      // position moves by length + 1, so the strings follow one another with no
                      // padding.
                      int position = 6;
                      for (int i = 0; i < item.Elements; i++)
                      {
                        byte length = table.Bytes[offset + position];
                        char[] chars = new char[(int)length];
                        // Code page 28591 maps each byte to a single char, so the byte length
                        // equals the char count.
                        Encoding.GetEncoding(28591).GetChars(table.Bytes, offset + position + 1, (int)length, chars, 0);
                        string value = new string(chars);
                        values[i] = value;
                        position += length + 1;
                      }
                      break;
                    }
                  case DataKind.String_AB:
                    {
                      int position = 12;
                      for (int i = 0; i < item.Elements; i++)
                      {
                        // Each string's 4-byte length sits just before its text. Strings are
                        // spaced item.StringLength bytes apart, starting 12 bytes into the entry.
                        int length = BitConverter.ToInt32(table.Bytes, offset + position - 4);
                        string str = Encoding.GetEncoding(28591).GetString(table.Bytes, offset + position, length);
                        values[i] = str;
                        position += item.StringLength;
                      }
                      break;
                    }
                  case DataKind.String_PLC:
                    {
                      int position = 12;
                      // Raw per-element byte arrays are copied while holding the item's SyncRoot.
                      lock (item.SyncRoot)
                      {
                        for (int i = 0; i < item.Elements; i++)
                        {
                          byte[] raw = new byte[item.StringLength];
                          // Each element copies StringLength bytes, starting at the 4-byte length
                          // field rather than at the text.
                          Buffer.BlockCopy(table.Bytes, offset + position - 4 + i * item.StringLength, raw, 0, item.StringLength);
                          values[i] = raw;
                        }
                      }
                      break;
                    }
                  default:
                    {
                      // An unsupported type is reported on this item only. Decoding goes on with
                      // the next entry.
                      ItemEventArgs unsupportedArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE);
                      results[item.dataIndex].SetEvArgs(unsupportedArgs);
                      item.MarkBad();
                      item.RaiseError(unsupportedArgs, this.IsDisposed);
                      keepReading = false;
                      break;
                    }
                }
                // Decoded values are stored once, after the switch, for whichever type branch ran.
                item.SetValues(values);
              }
              else if (table.GetItemShort(entry) == 511)
              {
                // For the extended status, the entry value becomes the high 16 bits. For example,
                // value 3 gives (3 << 16) | 511 = 197119.
                int extendedCode = (int)table.GetItemValue(entry) << 16 | 511;
                DeviceEventArgs extendedArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, extendedCode);
                results[item.dataIndex].SetSystemMessage(extendedArgs.Message);
                item.MarkBad();
                targetDevice.FireError(extendedArgs);
                keepReading = false;
              }
              else
              {
                // Any other nonzero status is reported as it stands for this item only, and
                // decoding goes on with the next entry.
                short itemStatus = table.GetItemShort(entry);
                DeviceEventArgs itemStatusArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, (int)itemStatus);
                results[item.dataIndex].SetSystemMessage(itemStatusArgs.Message);
                item.MarkBad();
                targetDevice.FireError(itemStatusArgs);
                keepReading = false;
              }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException)
            {
              malformed = true;
              break;
            }
            // Entries and items advance together, so reply entry n maps to item responseStartIndex
            // + n.
            entry++;
            resultItemIndex++;
          }
          // Malformed replies are handled like a framing error: the connection is reset and every
          // item from the current group onward is failed.
          if (malformed)
          {
            this.ResetConnection();
            ChannelEventArgs framingArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
            this.FireError(framingArgs);
            ItemEventArgs framingItemArgs = new ItemEventArgs(framingArgs.Message);
            for (int l = groupStartIndex; l < items.Count; l++)
            {
              results[items[l].dataIndex].SetEvArgs(framingItemArgs);
              items[l].MarkBad();
            }
            return false;
          }
          // The net effect is responseStartIndex = groupStartIndex, so the next reply is decoded
          // starting from the item whose chunks are being processed.
          responseStartIndex += groupStartIndex - responseStartIndex;
        }
      }
      // Reached only after every item has been processed; false if any item, device or status
      // error was recorded along the way.
      return keepReading;
    }
  }
}
