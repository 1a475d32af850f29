/*
 * Reads a list of items from a device by packing read requests into multi-entry frames and
 * decoding each reply entry back onto its item. A frame is sent when the next request would
 * overflow the connection size, or when the last item has been queued. ExecuteItems and
 * ExecuteItemsAsync run the same steps; the only difference is whether _SendReceived is called or
 * _SendReceivedAsync is awaited. Both use the class fields connectionId, requestCounter,
 * currentConnectionSize and lastActivity, and each frame increments connectionId. Reply entries
 * are matched in order to items starting at batchStart, and ReplyHolds checks that a successful
 * entry has enough bytes for its item's type before any value is read.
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
        /// Walks aItems in order and writes each item's read request into the current frame. The
        /// frame is sent when the next request would not fit or the last item has been queued, and
        /// each reply is decoded straight into the items it covers. Results go to aResults at each
        /// item's dataIndex, not at its list position. Returns true only if no item hit an error.
        /// Most errors clear returnVal and the walk goes on, while channel exceptions, framing
        /// faults and frame-level device errors return false at once.
        /// </summary>
        private bool ExecuteItems(IList<Item> aItems, IList<Result> aResults, Device aDevice)
        {
            // Starts true and is only ever cleared, so one failed item makes the whole call return
            // false even when every other item was read.
            var returnVal = true;
            // One service object, built with connectionId2, serves every frame of this call; the
            // request wrapper below is rebuilt from it after each send.
            var packet = new CipService(ServiceCode.ReadTagFragmented, connectionId2);
            // Each frame's transaction is added to this request, and the send takes it as a whole;
            // it is replaced by a new CipRequest after every send attempt.
            var command_specific_data = new CipRequest(packet, requestCounter);
            // Collects the entries of the frame being built; it is sized by currentConnectionSize
            // and emptied by Reset once a frame has been handed to a transaction.
            var packetWriter = new PacketWriter(currentConnectionSize);

            // tagCount is the index of the next item to queue and only advances once an item's
            // last fragment is in a frame. batchStart is the item index that the first entry of
            // the next reply table is matched to. offset counts the payload bytes of the items
            // fully queued in the current frame.
            var tagCount = 0;
            var batchStart = 0;
            var offset = 0;
            Item tag = null;
            // Each pass starts, or starts over, the item at tagCount. A pass can end without
            // advancing tagCount when the frame filled first; the same item is then begun again
            // with itemOffset back at zero.
            while (tagCount < aItems.Count)
            {
                tag = aItems[tagCount];
                // Called on every pass, including repeated passes over the same item after a frame
                // was sent.
                tag.LoadValues();
                // Remembers the item this pass began on; the send error handlers and the framing
                // checks mark items from this index on.
                var currentOffset = tagCount;
                var itemOffset = 0;

                // For plain tags the size is the element count. Bit tags replace it with the
                // number of words the bits span, counted from word zero of the host integer.
                var byteSize = tag.Elements;

                // For bits inside an integer, this counts the words from bit zero up to the last
                // requested bit. Example for INT with atomicBitNumber 10 and 10 elements: the last
                // bit is 19, so (10 + 10 - 1) / 16 + 1 = 2 words.
                if (tag.TagInfo.atomicBit)
                {
                    switch (tag.InternalType)
                    {
                        case DataKind.SINT:
                        case DataKind.USINT:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 8 + 1;
                            break;
                        case DataKind.INT:
                        case DataKind.UINT:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 16 + 1;
                            break;
                        case DataKind.DINT:
                        case DataKind.UDINT:
                        case DataKind.BITS32:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 32 + 1;
                            break;
                        case DataKind.LINT:
                        case DataKind.ULINT:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 64 + 1;
                            break;
                    }
                }
                else if (tag.IsBoolArray)
                {
                    // Bool arrays are packed in 32-bit words, and only the bit position within the
                    // first word counts. Example: structBitBitNumber 37 and 40 elements gives 37 %
                    // 32 = 5, then (5 + 39) / 32 + 1 = 2 words.
                    byteSize = (tag.TagInfo.structBitBitNumber % 32 + tag.Elements - 1) / 32 + 1;
                }

                // Without a positive size the item cannot be requested. It gets
                // ELEMENTS_INVALID_VALUE and is skipped without touching packetWriter, offset or
                // batchStart.
                if (byteSize < 1)
                {
                    var errorEventArgs4 = new ItemEventArgs(ItemEventArgs.ErrorCodes.ELEMENTS_INVALID_VALUE);
                    tag.MarkBad();
                    tag.RaiseError(errorEventArgs4, IsDisposed);
                    aResults[tag.dataIndex].SetEvArgs(errorEventArgs4);
                    returnVal = false;
                    // Advancing here moves straight on to the next item, since nothing was added
                    // to the frame for this one.
                    tagCount++;
                }
                else
                {
                    // Builds one fragment per pass. setPacketData moves itemOffset forward, and if
                    // it stays below byteSize the loop builds a further fragment of the same item.
                    while (itemOffset < byteSize)
                    {
                        // The request's size limit comes from currentConnectionSize through
                        // PacketWriter.SubtractTwenty, so each fragment is bounded by the
                        // connection size rather than by the room left in the frame.
                        var packetData = new ItemRequest(PacketWriter.SubtractTwenty(currentConnectionSize), tag);
                        try
                        {
                            // Moves itemOffset past the part of the item this request covers; the
                            // fragment loop only ends through that progress or through a break.
                            packetData.setPacketData(ref itemOffset);
                        }
                        catch (Exception e)
                        {
                            // A failure while building the request ends this item only. The item
                            // is marked bad, its result gets the exception message, and tagCount
                            // moves on so the outer loop takes the next item.
                            var itemEventArgs = new ItemEventArgs(e.Message);
                            tag.MarkBad();
                            tag.RaiseError(itemEventArgs, IsDisposed);
                            aResults[tag.dataIndex].SetEvArgs(itemEventArgs);

                            returnVal = false;
                            tagCount++;
                            break;
                        }

                        // thisBytes is computed from the item alone, not from the fragment. It
                        // feeds the frame budget check and, once the item's last fragment is in,
                        // the running offset.
                        var thisBytes = ItemRequest.calculateBytes(tag);
                        // Zero means the entry is still to be tried; -1 means the frame is full,
                        // whether the budget check found it or TryAddEntry returned it.
                        var addedBytes = 0;
                        // This is a frame budget check. It counts the payload already queued
                        // (offset), this request, 6 header bytes, and one 2-byte offset slot per
                        // entry including the new one. All of this must fit within currentConnectionSize
                        // minus 6. If it does not fit, the frame is sent first and this fragment
                        // is built again on the next pass.
                        if (thisBytes + offset + 6 + (packetWriter.EntryCount + 1)*2 > currentConnectionSize - 6)
                        {
                            addedBytes = -1;
                        }
                        if (addedBytes >= 0)
                        {
                            // TryAddEntry's result is read with the same convention: zero or more
                            // means the entry is in the frame, and -1 means it was refused and the
                            // frame must be sent.
                            addedBytes = packetWriter.TryAddEntry(packetData);
                        }
                        // The item counts as queued only when the entry was added and it was the
                        // item's last fragment. Its bytes then join offset, and tagCount moves to
                        // the next item.
                        if (addedBytes >= 0 && itemOffset >= byteSize)
                        {
                            offset += thisBytes;
                            tagCount++;
                        }

                        // Two cases send the frame: the entry was refused (-1), or it was added
                        // and the whole list is now queued. Example with three items: after the
                        // third item's last fragment is added, tagCount is 3 == aItems.Count, and
                        // the frame goes out even if it has room left.
                        if ((addedBytes == -1) || ((addedBytes >= 0) && (tagCount == aItems.Count)))
                        {
                            // The budget restarts at zero for the next frame; a refused fragment
                            // was never added to packetWriter or to offset.
                            offset = 0;
                            // Writes the entry table into the frame; this must happen before
                            // addTransaction takes the writer's contents.
                            packetWriter.WriteTable();
                            try
                            {
                                // The pre-increment gives each frame a new connectionId. Because
                                // connectionId is a field, the value carries over to later frames
                                // and later calls.
                                command_specific_data.addTransaction(packetWriter, ++connectionId);
                            }
                            finally
                            {
                                // Runs even if addTransaction throws, so the next frame never
                                // starts with entries left over from this one.
                                packetWriter.Reset();
                            }
                            CipResponse eip_packets;
                            try
                            {
                                // lastActivity is updated only after a reply has arrived; a failed
                                // send leaves it unchanged.
                                eip_packets = _SendReceived(command_specific_data, aDevice);
                                lastActivity = DateTime.Now;
                            }
                            catch (ChannelException ex)
                            {
                                // A channel fault gives every item in aItems the error, including
                                // those already decoded from earlier frames of this call. It then
                                // fires the channel error and ends the call.
                                var errorEventArgs = new ItemEventArgs(ex.Message);
                                foreach (var anItem in aItems)
                                {
                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                    anItem.MarkBad();
                                }
                                FireError(ex.SourceEventArgs);
                                return false;
                            }
                            catch (DeviceException ex)
                            {
                                // A device fault marks the items from currentOffset through
                                // tagCount, capped at the list end. Example: with currentOffset 4,
                                // tagCount 5 and five items, only item 4 is marked. The break
                                // leaves the fragment loop without moving tagCount back, so the
                                // outer loop goes on from tagCount and later frames are still
                                // tried.
                                var errorEventArgs = new ItemEventArgs(ex.Message);
                                for (var index = currentOffset; index <= tagCount && index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(errorEventArgs);
                                    aItems[index].MarkBad();
                                }
                                aDevice.FireError(ex.SourceArgs);
                                returnVal = false;
                                // The next reply table is matched from currentOffset onward, the
                                // same as after a successful frame.
                                batchStart = currentOffset;
                                break;
                            }
                            catch (ItemException ex)
                            {
                                // An item exception keeps its category and error code in the
                                // result, and the error is raised on the tag whose pass triggered
                                // the send.
                                var errorEventArgs = new ItemEventArgs(ex.Category, ex.ErrorCode);
                                for (var index = currentOffset; index <= tagCount && index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(errorEventArgs);
                                    aItems[index].MarkBad();
                                }
                                tag.RaiseError(errorEventArgs, IsDisposed);
                                returnVal = false;
                                batchStart = currentOffset;
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Any other send failure is handled like an item exception, but it
                                // carries only the exception's message.
                                var errorEventArgs = new ItemEventArgs(ex.Message);
                                for (var index = currentOffset; index <= tagCount && index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(errorEventArgs);
                                    aItems[index].MarkBad();
                                }
                                tag.RaiseError(errorEventArgs, IsDisposed);
                                returnVal = false;
                                batchStart = currentOffset;
                                break;
                            }
                            finally
                            {
                                // Runs after a successful send, after each handled exception, and
                                // before the ChannelException return. The next frame therefore
                                // always starts with a new request object.
                                command_specific_data = new CipRequest(packet, requestCounter);
                            }
                            // Parses the reply data as an entry table. The four checks below run
                            // in order, and all of them must pass before any entry is decoded.
                            var cip_packet = new ItemTable(eip_packets.packet_data);
                            // A nonzero second byte is treated as a framing fault. The connection
                            // is reset, the channel error fires, and every item from currentOffset
                            // to the end of the list, sent or not, gets the error before the call
                            // returns.
                            if (cip_packet.SecondByte != 0)
                            {
                                ResetConnection();
                                var channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
                                FireError(channelEventArgs);
                                var itemEventArgs = new ItemEventArgs(channelEventArgs.Message);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(itemEventArgs);
                                    aItems[index].MarkBad();
                                }
                                return false;
                            }

                            // The reply's first byte must be 138; any other value is handled
                            // exactly like the framing fault above.
                            if (cip_packet.FirstByte != 138)
                            {
                                ResetConnection();
                                var channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
                                FireError(channelEventArgs);
                                var itemEventArgs = new ItemEventArgs(channelEventArgs.Message);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(itemEventArgs);
                                    aItems[index].MarkBad();
                                }
                                return false;
                            }
                            // A Field2 of 0 or 30 lets the table through to per-entry decoding.
                            // Any other value is a frame-level device error: it fails the items
                            // from currentOffset onward through SetSystemMessage and ends the
                            // call.
                            if (cip_packet.Field2 != 0 && cip_packet.Field2 != 30)
                            {
                                var errorCode = (int)cip_packet.Field2;
                                // Codes above 255 carry Field4 in bits 16 and up. Example: Field2
                                // 0x100 with Field4 2 gives 0x20100.
                                if (errorCode > 255)
                                    errorCode = errorCode | (int)(cip_packet.Field4 << 16);
                                var errorEventArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, errorCode);
                                aDevice.FireError(errorEventArgs);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetSystemMessage(errorEventArgs.Message);
                                    aItems[index].MarkBad();
                                }
                                returnVal = false;
                                return returnVal;
                            }
                            // Entries are matched to items from batchStart on, so more entries
                            // than remaining items would index past the list; this is treated as a
                            // framing fault. Example: with 10 items and batchStart 7, a table of 4
                            // entries fails because only 3 items remain.
                            if (cip_packet.ItemCount > aItems.Count - batchStart)
                            {
                                ResetConnection();
                                var channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
                                FireError(channelEventArgs);
                                var itemEventArgs = new ItemEventArgs(channelEventArgs.Message);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(itemEventArgs);
                                    aItems[index].MarkBad();
                                }
                                return false;
                            }
                            // index2 walks aItems in step with the reply entries, starting at
                            // batchStart. index1 is reused as the element counter in every decode
                            // loop.
                            var index1 = 0;
                            var index2 = batchStart;
                            for (var index = 0; index < cip_packet.ItemCount; ++index)
                            {
                                var anItem = aItems[index2];
                                // One slot per element; any slot a decode path leaves unfilled
                                // stays null.
                                var returnedValues = new Object[anItem.Elements];
                                // This is the offset of the entry inside cip_packet.Bytes; every
                                // decode path starts the item's data 6 bytes past it.
                                short serviceOffset = cip_packet.GetItemOffset(index);
                                // A zero status with too few bytes for the item's type is reported
                                // as DATA_SIZE_MISMATCH. SetValues is not called for such an
                                // entry.
                                if (cip_packet.GetItemShort(index) == 0 && !ReplyHolds(cip_packet.Bytes, serviceOffset, anItem))
                                {
                                    var errorEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH);
                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                    anItem.MarkBad();
                                    anItem.RaiseError(errorEventArgs, IsDisposed);
                                    returnVal = false;
                                }
                                else if (cip_packet.GetItemShort(index) == 0)
                                {
                                    // A zero status decodes the data by the item's InternalType.
                                    // Multi-byte values are read by BitConverter in the host's
                                    // byte order.
                                    switch (anItem.InternalType)
                                    {
                                        case DataKind.BOOL:
                                            // One byte per element, and any nonzero byte becomes
                                            // true.
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                returnedValues[index1] = Convert.ToBoolean(
                                                    cip_packet.Bytes[serviceOffset + 6 + index1]);
                                            }
                                            break;
                                        case DataKind.BITS32:
                                        {
                                            // Bits are taken from consecutive 32-bit words,
                                            // starting at bit structBitBitNumber of the first word
                                            // at +6.
                                            int bitShift = anItem.TagInfo.structBitBitNumber;
                                            int dataOffset = 0;
                                            UInt32 result = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + dataOffset + 6);
                                            UInt32 mask;
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                mask = (UInt32)1 << ((bitShift + index1) % 32);
                                                // When the mask wraps back to bit 0, the next word
                                                // is loaded. The index1 guard stops a start bit of 0
                                                // from skipping the first word. Example: start 30
                                                // with 4 elements reads bits 30 and 31 of the first
                                                // word, then bits 0 and 1 of the word 4 bytes later.
                                                if (mask == 1 && index1 != 0)
                                                {
                                                    dataOffset = dataOffset + 4;
                                                    result = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + dataOffset + 6);
                                                }

                                                returnedValues[index1] = (result & mask) == mask;
                                            }
                                            break;
                                        }
                                        // Plain SINT reads one signed byte per element; bit tags
                                        // read single bits from whole bytes instead.
                                        case DataKind.SINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    sbyte val = (sbyte)cip_packet.Bytes[serviceOffset + 6 + index1];
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                byte result;
                                                int dataOffset = 0;
                                                byte mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // The mask picks the bit within a byte, and
                                                    // dataOffset picks the byte, counting from the byte
                                                    // that holds bit atomicBitNumber % 8. Example:
                                                    // atomicBitNumber 6 and element 3 give mask bit (6 +
                                                    // 3) % 8 = 1 and dataOffset (6 + 3) / 8 = 1, so bit
                                                    // 1 of the second byte.
                                                    mask = (byte)((byte)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 8));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 8) + index1) / 8;
                                                    result = cip_packet.Bytes[serviceOffset + 6 + dataOffset];
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Same layout as SINT, but plain values stay unsigned
                                        // bytes from 0 to 255.
                                        case DataKind.USINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    byte val = cip_packet.Bytes[serviceOffset + 6 + index1];
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                byte mask;
                                                byte result;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    mask = (byte)(((byte)1) << ((anItem.TagInfo.atomicBitNumber + index1) % 8));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 8) + index1) / 8;
                                                    result = cip_packet.Bytes[serviceOffset + 6 + dataOffset];
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Plain INT reads 2 bytes per element at +6 + 2k. The bit
                                        // branch works like SINT's but with 16-bit words.
                                        case DataKind.INT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    returnedValues[index1] = BitConverter.ToInt16(cip_packet.Bytes, serviceOffset + 6 + index1*2);
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt16 result;
                                                UInt16 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 20 and element 0 give
                                                    // mask bit 20 % 16 = 4 and dataOffset (4 + 0) / 16 =
                                                    // 0, so bit 4 of the first word.
                                                    mask = (UInt16)((UInt16)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 16));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 16) + index1) / 16;
                                                    result = BitConverter.ToUInt16(cip_packet.Bytes, serviceOffset + 6 + dataOffset*2);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Same as INT, but plain values come back as UInt16.
                                        case DataKind.UINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    UInt16 val = BitConverter.ToUInt16(cip_packet.Bytes, serviceOffset + 6 + index1*2);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt16 result;
                                                UInt16 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    mask = (UInt16)((UInt16)1 << ((anItem.TagInfo.atomicBitNumber + index1)%16));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber%16) + index1)/16;
                                                    result = BitConverter.ToUInt16(cip_packet.Bytes, serviceOffset + 6 + dataOffset*2);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Plain DINT reads 4 bytes per element at +6 + 4k; bit
                                        // tags use 32-bit words.
                                        case DataKind.DINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    Int32 val = BitConverter.ToInt32(cip_packet.Bytes, serviceOffset + 6 + index1*4);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                Int32 result;
                                                UInt32 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 31 and element 1 give
                                                    // mask bit 32 % 32 = 0 and dataOffset (31 + 1) / 32
                                                    // = 1, so bit 0 of the word at +10.
                                                    mask = (UInt32)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 32);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 32) + index1) / 32;
                                                    // result is signed while mask is unsigned, so both
                                                    // widen to long in the AND below; for bit 31, a
                                                    // negative result still ANDs to exactly the mask.
                                                    result = BitConverter.ToInt32(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 4);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Same as DINT, but plain values and bit words are read as
                                        // UInt32.
                                        case DataKind.UDINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    UInt32 val = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + 6 + index1*4);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt32 result;
                                                UInt32 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    mask = (UInt32)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 32);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 32) + index1) / 32;
                                                    result = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 4);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Plain LINT reads 8 bytes per element at +6 + 8k; bit
                                        // tags use 64-bit words.
                                        case DataKind.LINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    returnedValues[index1] = BitConverter.ToInt64(cip_packet.Bytes, serviceOffset + 6 + index1*8);
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt64 result;
                                                UInt64 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 62 and element 3 give
                                                    // mask bit 65 % 64 = 1 and dataOffset (62 + 3) / 64
                                                    // = 1, so bit 1 of the 8-byte word at +14.
                                                    mask = (UInt64)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 64);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 64) + index1) / 64;
                                                    result = BitConverter.ToUInt64(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 8);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Same as LINT, but plain values come back as UInt64.
                                        case DataKind.ULINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    returnedValues[index1] = BitConverter.ToUInt64(cip_packet.Bytes, serviceOffset + 6 + index1 * 8);
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt64 result;
                                                UInt64 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    mask = (UInt64)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 64);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 64) + index1) / 64;
                                                    result = BitConverter.ToUInt64(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 8);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        // Four-byte floats at +6 + 4k.
                                        case DataKind.REAL:
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                returnedValues[index1] = BitConverter.ToSingle(cip_packet.Bytes, serviceOffset + 6 + index1*4);
                                            }
                                            break;
                                        // Eight-byte doubles at +6 + 8k.
                                        case DataKind.LREAL:
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                returnedValues[index1] = BitConverter.ToDouble(cip_packet.Bytes, serviceOffset + 6 + index1*8);
                                            }
                                            break;
                                        // Each element is a one-byte length followed by that many
                                        // bytes, packed back to back from +6.
                                        case DataKind.STRINGASCII:
                                            int dataOffset1 = 6;
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                // Stops if the length byte lies past the buffer or
                                                // claims more bytes than remain after it. Example:
                                                // with 20 bytes, serviceOffset 4 and dataOffset1 6,
                                                // the length byte is at 10 and 9 bytes follow, so a
                                                // length of 9 passes and 10 fails.
                                                if (serviceOffset + dataOffset1 >= cip_packet.Bytes.Length ||
                                                    cip_packet.Bytes[serviceOffset + dataOffset1] > cip_packet.Bytes.Length - (serviceOffset + dataOffset1 + 1))
                                                {
                                                    // On failure every element, including any already
                                                    // decoded, becomes an empty string. The break leaves
                                                    // only the element loop, so SetValues below still
                                                    // stores those empty strings.
                                                    for (var index3 = 0; index3 < anItem.Elements; index3++)
                                                        returnedValues[index3] = string.Empty;
                                                    var errorEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH);
                                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                                    anItem.MarkBad();
                                                    anItem.RaiseError(errorEventArgs, IsDisposed);
                                                    returnVal = false;
                                                    break;
                                                }
                                                byte val = cip_packet.Bytes[serviceOffset + dataOffset1];
                                                var chars = new char[val];
                                                // Code page 28591 is Latin-1, which maps each byte
                                                // to one char, so the string is exactly val
                                                // characters long.
                                                Encoding.GetEncoding(28591).GetChars(cip_packet.Bytes, serviceOffset + dataOffset1 + 1, val, chars, 0);
                                                var v = new string(chars);
                                                returnedValues[index1] = v;
                                                // Steps past this string's length byte and
                                                // characters to the next element's length byte.
                                                dataOffset1 += val + 1;
                                            }
                                            break;
                                        // Each element sits in a fixed slot of StringLength bytes,
                                        // with a 4-byte length just before its characters. Example
                                        // with StringLength 88: element 0 has its length at +8 and
                                        // characters from +12, and element 1 has its length at +96
                                        // and characters from +100.
                                        case DataKind.STRING_2_BYTE_LEN:
                                            int dataOffset2 = 12;
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                // The length is read only when the buffer reaches
                                                // serviceOffset + dataOffset2, which covers all four
                                                // length bytes; otherwise -1 forces the failure
                                                // branch.
                                                var i = cip_packet.Bytes.Length < (serviceOffset + dataOffset2)
                                                    ? -1
                                                    : BitConverter.ToInt32(cip_packet.Bytes, serviceOffset + dataOffset2 - 4);
                                                // A negative length, or one longer than the bytes
                                                // left from the characters' start, fails the whole
                                                // item the same way as the ASCII case.
                                                if (i < 0 || i > cip_packet.Bytes.Length - (serviceOffset + dataOffset2))
                                                {
                                                    for (var index3 = 0; index3 < anItem.Elements; index3++)
                                                        returnedValues[index3] = string.Empty;
                                                    var errorEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH);
                                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                                    anItem.MarkBad();
                                                    anItem.RaiseError(errorEventArgs, IsDisposed);
                                                    returnVal = false;
                                                    break;
                                                }
                                                // Only the first i bytes of the slot are decoded;
                                                // the rest of the StringLength slot is skipped by
                                                // the fixed stride.
                                                var v = Encoding.GetEncoding(28591).GetString(cip_packet.Bytes, serviceOffset + dataOffset2, i);
                                                returnedValues[index1] = v;
                                                dataOffset2 += anItem.StringLength;
                                            }
                                            break;
                                        // Copies StringLength raw bytes per element, back to back
                                        // from +8. ReplyHolds has already checked that 2 +
                                        // Elements * StringLength bytes follow +6, which is
                                        // exactly this range. Example: 3 elements of 10 bytes read
                                        // +8 through +37.
                                        case DataKind.BINARY:
                                            int dataOffset4 = 12;
                                            // The item's SyncRoot is held while the element arrays
                                            // are built and filled.
                                            lock (anItem.SyncRoot)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    byte[] val = new byte[anItem.StringLength];
                                                    Buffer.BlockCopy(cip_packet.Bytes, serviceOffset + dataOffset4 - 4 + index1*anItem.StringLength,
                                                        val, 0, anItem.StringLength);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            break;
                                        // A type with no case fails the item with
                                        // UNSUPPORTED_DATATYPE. returnedValues stays all null and
                                        // is still passed to SetValues below.
                                        default:
                                            var unsupportedEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE);
                                            aResults[anItem.dataIndex].SetEvArgs(unsupportedEventArgs);
                                            anItem.MarkBad();
                                            anItem.RaiseError(unsupportedEventArgs, IsDisposed);
                                            returnVal = false;
                                            break;
                                    }
                                    // Runs for every zero-status entry that passed ReplyHolds,
                                    // including string failures and unsupported types.
                                    anItem.SetValues(returnedValues);
                                }
                                else if (cip_packet.GetItemShort(index) == 0x1ff)
                                {
                                    // Status 0x1ff carries an extended code: GetItemValue goes
                                    // into bits 16 and up, with 0x1ff kept below. Example: a value
                                    // of 3 gives 0x301FF.
                                    var errorCode = cip_packet.GetItemValue(index) << 16 | 0x1ff;
                                    var errorEventArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, errorCode);
                                    aResults[anItem.dataIndex].SetSystemMessage(errorEventArgs.Message);
                                    anItem.MarkBad();
                                    aDevice.FireError(errorEventArgs);
                                    returnVal = false;
                                }
                                else
                                {
                                    // Any other nonzero status is reported with the status itself
                                    // as the device error code.
                                    var errorCode = cip_packet.GetItemShort(index);

                                    var errorEventArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, errorCode);
                                    aResults[anItem.dataIndex].SetSystemMessage(errorEventArgs.Message);
                                    anItem.MarkBad();
                                    aDevice.FireError(errorEventArgs);
                                    returnVal = false;
                                }
                                // Moves to the next item in step with the next reply entry.
                                ++index2;
                            }
                            // After a successful frame, the next reply table is matched from
                            // currentOffset, the item this pass started on.
                            batchStart = currentOffset;
                        }
                    }
                }

            }


            // False if any item, frame or send failed along the way.
            return (returnVal);
        }

        /// <summary>
        /// Runs the same packing, sending and decoding steps as ExecuteItems, but awaits
        /// _SendReceivedAsync for each frame. The await releases the calling thread while a reply
        /// is pending. Results and item states are set the same way, and the task's value is false
        /// when any error was met.
        /// </summary>
        private async Task<bool> ExecuteItemsAsync(IList<Item> aItems, IList<Result> aResults, Device aDevice)
        {
            // Cleared by any item, frame or send error and never set back to true.
            var shouldReturn = true;
            var packet = new CipService(ServiceCode.ReadTagFragmented, connectionId2);
            var command_specific_data = new CipRequest(packet, requestCounter);
            var packetWriter = new PacketWriter(currentConnectionSize);

            // tagCount, batchStart and offset play the same roles as in ExecuteItems. All three
            // are local, so separate calls never share them, while connectionId and lastActivity
            // are fields used by both methods.
            var tagCount = 0;
            var batchStart = 0;
            var offset = 0;
            Item tag = null;
            while (tagCount < aItems.Count)
            {
                tag = aItems[tagCount];
                tag.LoadValues();
                var currentOffset = tagCount;
                var itemOffset = 0;

                // Example for a DINT bit tag with atomicBitNumber 35 and 3 elements: (35 + 3 - 1)
                // / 32 + 1 = 2 words, because bits 35 to 37 fall in word 1, counted from word 0.
                var byteSize = tag.Elements;

                if (tag.TagInfo.atomicBit)
                {
                    switch (tag.InternalType)
                    {
                        case DataKind.SINT:
                        case DataKind.USINT:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 8 + 1;
                            break;
                        case DataKind.INT:
                        case DataKind.UINT:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 16 + 1;
                            break;
                        case DataKind.DINT:
                        case DataKind.UDINT:
                        case DataKind.BITS32:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 32 + 1;
                            break;
                        case DataKind.LINT:
                        case DataKind.ULINT:
                            byteSize = (tag.TagInfo.atomicBitNumber + tag.Elements - 1) / 64 + 1;
                            break;
                    }
                }
                else if (tag.IsBoolArray)
                {
                    // Example: structBitBitNumber 0 with 32 elements gives (0 + 31) / 32 + 1 = 1
                    // word, while 33 elements need 2.
                    byteSize = (tag.TagInfo.structBitBitNumber % 32 + tag.Elements - 1) / 32 + 1;
                }

                // An item with no positive size is reported and skipped; it adds nothing to the
                // frame and leaves batchStart unchanged.
                if (byteSize < 1)
                {
                    var errorEventArgs4 = new ItemEventArgs(ItemEventArgs.ErrorCodes.ELEMENTS_INVALID_VALUE);
                    tag.MarkBad();
                    tag.RaiseError(errorEventArgs4, IsDisposed);
                    aResults[tag.dataIndex].SetEvArgs(errorEventArgs4);
                    shouldReturn = false;
                    tagCount++;
                }
                else
                {
                    // This is the fragment loop. A break from the handlers below leaves it, and
                    // the outer loop then picks the next item from tagCount.
                    while (itemOffset < byteSize)
                    {
                        var packetData = new ItemRequest(PacketWriter.SubtractTwenty(currentConnectionSize), tag);
                        try
                        {
                            // A failure here abandons the item: tagCount advances and the break
                            // ends its fragments.
                            packetData.setPacketData(ref itemOffset);
                        }
                        catch (Exception e)
                        {
                            var itemEventArgs = new ItemEventArgs(e.Message);
                            tag.MarkBad();
                            tag.RaiseError(itemEventArgs, IsDisposed);
                            aResults[tag.dataIndex].SetEvArgs(itemEventArgs);

                            shouldReturn = false;
                            tagCount++;
                            break;
                        }

                        // Computed on each fragment pass for the budget, but added to offset only
                        // when the item's last fragment goes in.
                        var thisBytes = ItemRequest.calculateBytes(tag);
                        var addedBytes = 0;
                        // Example with currentConnectionSize 504: an offset of 400, 10 entries
                        // queued and a 60-byte request give 60 + 400 + 6 + 22 = 488, which is
                        // within 498, so the entry is tried. An 80-byte request gives 508, so the
                        // frame is sent first.
                        if (thisBytes + offset + 6 + (packetWriter.EntryCount + 1) * 2 > currentConnectionSize - 6)
                        {
                            addedBytes = -1;
                        }
                        if (addedBytes >= 0)
                        {
                            // Only reached when the budget check passed; TryAddEntry can still
                            // refuse the entry with -1.
                            addedBytes = packetWriter.TryAddEntry(packetData);
                        }
                        // Partial fragments leave tagCount and offset alone, so a frame may hold
                        // fragments of an item that is not yet counted as queued.
                        if (addedBytes >= 0 && itemOffset >= byteSize)
                        {
                            offset += thisBytes;
                            tagCount++;
                        }
                        // Example with five small items that all fit: nothing is sent until
                        // tagCount reaches 5, so one frame carries all five requests.
                        if ((addedBytes == -1) || ((addedBytes >= 0) && (tagCount == aItems.Count)))
                        {
                            // Cleared before sending, so the next frame's budget starts from
                            // empty.
                            offset = 0;
                            packetWriter.WriteTable();
                            try
                            {
                                // connectionId is incremented once per frame, before the
                                // transaction is built.
                                command_specific_data.addTransaction(packetWriter, ++connectionId);
                            }
                            finally
                            {
                                // The writer is emptied here whatever addTransaction does.
                                packetWriter.Reset();
                            }
                            CipResponse eip_packets;
                            try
                            {
                                // Awaited; lastActivity records the time only when a reply has
                                // come back.
                                eip_packets = await _SendReceivedAsync(command_specific_data, aDevice);
                                lastActivity = DateTime.Now;
                            }
                            catch (ChannelException ex)
                            {
                                // Every item in the list gets the channel error, and the method
                                // stops; no further frames are sent.
                                var errorEventArgs = new ItemEventArgs(ex.Message);
                                foreach (var anItem in aItems)
                                {
                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                    anItem.MarkBad();
                                }
                                FireError(ex.SourceEventArgs);
                                return false;
                            }
                            catch (DeviceException ex)
                            {
                                // Example: currentOffset 2, tagCount 3 and eight items mark items
                                // 2 and 3 bad; the outer loop then carries on from item 3.
                                var errorEventArgs = new ItemEventArgs(ex.Message);
                                for (var index = currentOffset; index <= tagCount && index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(errorEventArgs);
                                    aItems[index].MarkBad();
                                }
                                aDevice.FireError(ex.SourceArgs);
                                shouldReturn = false;
                                // The next reply table is matched from currentOffset onward.
                                batchStart = currentOffset;
                                break;
                            }
                            catch (ItemException ex)
                            {
                                // Keeps the exception's category and code in each marked result.
                                var errorEventArgs = new ItemEventArgs(ex.Category, ex.ErrorCode);
                                for (var index = currentOffset; index <= tagCount && index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(errorEventArgs);
                                    aItems[index].MarkBad();
                                }
                                // Raised on tag, the item whose pass triggered the send.
                                tag.RaiseError(errorEventArgs, IsDisposed);
                                shouldReturn = false;
                                batchStart = currentOffset;
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Catch-all for any other send failure, reported by message only.
                                var errorEventArgs = new ItemEventArgs(ex.Message);
                                for (var index = currentOffset; index <= tagCount && index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(errorEventArgs);
                                    aItems[index].MarkBad();
                                }
                                tag.RaiseError(errorEventArgs, IsDisposed);
                                shouldReturn = false;
                                batchStart = currentOffset;
                                break;
                            }
                            finally
                            {
                                // A fresh request for the next frame, built whether the send
                                // worked or not.
                                command_specific_data = new CipRequest(packet, requestCounter);
                            }
                            // The checks below run in order (second byte, first byte, Field2,
                            // entry count), and the first one that fails decides the outcome.
                            var cip_packet = new ItemTable(eip_packets.packet_data);
                            // Framing fault: items from currentOffset on get the error, including
                            // unsent ones, and the connection is reset before the method returns.
                            if (cip_packet.SecondByte != 0)
                            {
                                ResetConnection();
                                var channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
                                FireError(channelEventArgs);
                                var itemEventArgs = new ItemEventArgs(channelEventArgs.Message);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(itemEventArgs);
                                    aItems[index].MarkBad();
                                }
                                return false;
                            }

                            // A first byte other than 138 gets the same handling as the framing
                            // fault above.
                            if (cip_packet.FirstByte != 138)
                            {
                                ResetConnection();
                                var channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
                                FireError(channelEventArgs);
                                var itemEventArgs = new ItemEventArgs(channelEventArgs.Message);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(itemEventArgs);
                                    aItems[index].MarkBad();
                                }
                                return false;
                            }
                            // Frame-level status: the affected items get the device message
                            // through SetSystemMessage rather than SetEvArgs.
                            if (cip_packet.Field2 != 0 && cip_packet.Field2 != 30)
                            {
                                var errorCode = (int)cip_packet.Field2;
                                // Example: Field2 300 with Field4 1 gives 300 | 65536 = 65836.
                                if (errorCode > 255)
                                    errorCode = errorCode | (int)(cip_packet.Field4 << 16);
                                var errorEventArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, errorCode);
                                aDevice.FireError(errorEventArgs);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetSystemMessage(errorEventArgs.Message);
                                    aItems[index].MarkBad();
                                }
                                shouldReturn = false;
                                return shouldReturn;
                            }
                            // Example: with 6 items and batchStart 0, a table of 7 entries fails,
                            // while 6 entries pass.
                            if (cip_packet.ItemCount > aItems.Count - batchStart)
                            {
                                ResetConnection();
                                var channelEventArgs = new ChannelEventArgs(ChannelEventArgs.ErrorCodes.ERROR_PACKET_FRAMING);
                                FireError(channelEventArgs);
                                var itemEventArgs = new ItemEventArgs(channelEventArgs.Message);
                                for (var index = currentOffset; index < aItems.Count; ++index)
                                {
                                    aResults[aItems[index].dataIndex].SetEvArgs(itemEventArgs);
                                    aItems[index].MarkBad();
                                }
                                return false;
                            }
                            // Entry k of this table is matched to aItems[batchStart + k].
                            var index1 = 0;
                            var index2 = batchStart;
                            for (var index = 0; index < cip_packet.ItemCount; ++index)
                            {
                                var anItem = aItems[index2];
                                // Sized from Elements, so an item with zero elements gets an empty
                                // array.
                                var returnedValues = new Object[anItem.Elements];
                                short serviceOffset = cip_packet.GetItemOffset(index);
                                // ReplyHolds is only consulted for a zero status; error entries
                                // are handled from their status alone.
                                if (cip_packet.GetItemShort(index) == 0 && !ReplyHolds(cip_packet.Bytes, serviceOffset, anItem))
                                {
                                    var errorEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH);
                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                    anItem.MarkBad();
                                    anItem.RaiseError(errorEventArgs, IsDisposed);
                                    shouldReturn = false;
                                }
                                else if (cip_packet.GetItemShort(index) == 0)
                                {
                                    // Each case reads from serviceOffset + 6 onward, in the layout
                                    // the item's type and bit settings call for.
                                    switch (anItem.InternalType)
                                    {
                                        case DataKind.BOOL:
                                            // Example: bytes 0, 1 and 255 give false, true and
                                            // true.
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                returnedValues[index1] = Convert.ToBoolean(
                                                    cip_packet.Bytes[serviceOffset + 6 + index1]);
                                            }
                                            break;
                                        case DataKind.BITS32:
                                        {
                                            // Example: start 0 with 33 elements reads bits 0 to 31
                                            // of the word at +6, then bit 0 of the word at +10.
                                            int bitShift = anItem.TagInfo.structBitBitNumber;
                                            int dataOffset = 0;
                                            UInt32 result = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + dataOffset + 6);
                                            UInt32 mask;
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                mask = (UInt32)1 << ((bitShift + index1) % 32);
                                                if (mask == 1 && index1 != 0)
                                                {
                                                    dataOffset = dataOffset + 4;
                                                    result = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + dataOffset + 6);
                                                }

                                                returnedValues[index1] = (result & mask) == mask;
                                            }
                                            break;
                                        }
                                        case DataKind.SINT:
                                            // Bytes are reinterpreted as signed, so 0xFF becomes
                                            // -1.
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    sbyte val = (sbyte)cip_packet.Bytes[serviceOffset + 6 + index1];
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                byte result;
                                                int dataOffset = 0;
                                                byte mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 3 with 2 elements gives
                                                    // masks 0x08 and 0x10, both in the byte at +6.
                                                    mask = (byte)((byte)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 8));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 8) + index1) / 8;
                                                    result = cip_packet.Bytes[serviceOffset + 6 + dataOffset];
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.USINT:
                                            // Plain bytes from 0 to 255.
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    byte val = cip_packet.Bytes[serviceOffset + 6 + index1];
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                byte mask;
                                                byte result;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 15 gives 15 % 8 = 7, so
                                                    // element 0 is bit 7 of the first byte returned and
                                                    // element 1 is bit 0 of the next byte.
                                                    mask = (byte)(((byte)1) << ((anItem.TagInfo.atomicBitNumber + index1) % 8));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 8) + index1) / 8;
                                                    result = cip_packet.Bytes[serviceOffset + 6 + dataOffset];
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.INT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                // Two bytes per element; on a little-endian host,
                                                // bytes FF FF read as -1.
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    returnedValues[index1] = BitConverter.ToInt16(cip_packet.Bytes, serviceOffset + 6 + index1 * 2);
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt16 result;
                                                UInt16 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 15 with 2 elements reads
                                                    // bit 15 of the word at +6 for element 0, then bit 0
                                                    // of the word at +8 for element 1.
                                                    mask = (UInt16)((UInt16)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 16));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 16) + index1) / 16;
                                                    result = BitConverter.ToUInt16(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 2);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.UINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                // Two bytes per element, read as UInt16.
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    UInt16 val = BitConverter.ToUInt16(cip_packet.Bytes, serviceOffset + 6 + index1 * 2);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt16 result;
                                                UInt16 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    mask = (UInt16)((UInt16)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 16));
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 16) + index1) / 16;
                                                    result = BitConverter.ToUInt16(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 2);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.DINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                // Element k is read from +6 + 4k.
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    Int32 val = BitConverter.ToInt32(cip_packet.Bytes, serviceOffset + 6 + index1 * 4);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                Int32 result;
                                                UInt32 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 0 with 32 elements keeps
                                                    // dataOffset at 0 and reads every bit of the first
                                                    // word.
                                                    mask = (UInt32)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 32);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 32) + index1) / 32;
                                                    result = BitConverter.ToInt32(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 4);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.UDINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                // Four bytes per element, read as UInt32.
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    UInt32 val = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + 6 + index1 * 4);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt32 result;
                                                UInt32 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    mask = (UInt32)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 32);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 32) + index1) / 32;
                                                    result = BitConverter.ToUInt32(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 4);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.LINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                // Element k is read from +6 + 8k.
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    returnedValues[index1] = BitConverter.ToInt64(cip_packet.Bytes, serviceOffset + 6 + index1 * 8);
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt64 result;
                                                UInt64 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    // Example: atomicBitNumber 64 gives 64 % 64 = 0, so
                                                    // element 0 is bit 0 of the first 8-byte word.
                                                    mask = (UInt64)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 64);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 64) + index1) / 64;
                                                    result = BitConverter.ToUInt64(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 8);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.ULINT:
                                            if (!anItem.TagInfo.atomicBit)
                                            {
                                                // Eight bytes per element, read as UInt64.
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    returnedValues[index1] = BitConverter.ToUInt64(cip_packet.Bytes, serviceOffset + 6 + index1 * 8);
                                                }
                                            }
                                            else
                                            {
                                                int dataOffset = 0;
                                                UInt64 result;
                                                UInt64 mask;
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    mask = (UInt64)1 << ((anItem.TagInfo.atomicBitNumber + index1) % 64);
                                                    dataOffset = ((anItem.TagInfo.atomicBitNumber % 64) + index1) / 64;
                                                    result = BitConverter.ToUInt64(cip_packet.Bytes, serviceOffset + 6 + dataOffset * 8);
                                                    returnedValues[index1] = (result & mask) == mask;
                                                }
                                            }
                                            break;
                                        case DataKind.REAL:
                                            // Four-byte floats, element k at +6 + 4k.
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                returnedValues[index1] = BitConverter.ToSingle(cip_packet.Bytes, serviceOffset + 6 + index1 * 4);
                                            }
                                            break;
                                        case DataKind.LREAL:
                                            // Eight-byte doubles, element k at +6 + 8k.
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                returnedValues[index1] = BitConverter.ToDouble(cip_packet.Bytes, serviceOffset + 6 + index1 * 8);
                                            }
                                            break;
                                        case DataKind.STRINGASCII:
                                            // Example with lengths 3 and 2: the first length byte
                                            // is at +6 with characters at +7 to +9, and the second
                                            // length byte is at +10 with characters at +11 and
                                            // +12.
                                            int dataOffset1 = 6;
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                // The first test also keeps the read of the length
                                                // byte itself inside the buffer.
                                                if (serviceOffset + dataOffset1 >= cip_packet.Bytes.Length ||
                                                    cip_packet.Bytes[serviceOffset + dataOffset1] > cip_packet.Bytes.Length - (serviceOffset + dataOffset1 + 1))
                                                {
                                                    // Every element becomes an empty string, the item is
                                                    // failed, and the break leaves the element loop
                                                    // only.
                                                    for (var index3 = 0; index3 < anItem.Elements; index3++)
                                                        returnedValues[index3] = string.Empty;
                                                    var errorEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH);
                                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                                    anItem.MarkBad();
                                                    anItem.RaiseError(errorEventArgs, IsDisposed);
                                                    shouldReturn = false;
                                                    break;
                                                }
                                                byte val = cip_packet.Bytes[serviceOffset + dataOffset1];
                                                var chars = new char[val];
                                                // One char per byte, so the string is val characters
                                                // long.
                                                Encoding.GetEncoding(28591).GetChars(cip_packet.Bytes, serviceOffset + dataOffset1 + 1, val, chars, 0);
                                                var v = new string(chars);
                                                returnedValues[index1] = v;
                                                dataOffset1 += val + 1;
                                            }
                                            break;
                                        case DataKind.STRING_2_BYTE_LEN:
                                            // Example with StringLength 20: element 2's length is
                                            // at +48 and its characters start at +52.
                                            int dataOffset2 = 12;
                                            for (index1 = 0; index1 < anItem.Elements; index1++)
                                            {
                                                var i = cip_packet.Bytes.Length < (serviceOffset + dataOffset2)
                                                    ? -1
                                                    : BitConverter.ToInt32(cip_packet.Bytes, serviceOffset + dataOffset2 - 4);
                                                // Fails on a negative length or one that runs past
                                                // the buffer's end.
                                                if (i < 0 || i > cip_packet.Bytes.Length - (serviceOffset + dataOffset2))
                                                {
                                                    for (var index3 = 0; index3 < anItem.Elements; index3++)
                                                        returnedValues[index3] = string.Empty;
                                                    var errorEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.DATA_SIZE_MISMATCH);
                                                    aResults[anItem.dataIndex].SetEvArgs(errorEventArgs);
                                                    anItem.MarkBad();
                                                    anItem.RaiseError(errorEventArgs, IsDisposed);
                                                    shouldReturn = false;
                                                    break;
                                                }
                                                // Decodes only the i bytes given by the length, not
                                                // the whole slot.
                                                var v = Encoding.GetEncoding(28591).GetString(cip_packet.Bytes, serviceOffset + dataOffset2, i);
                                                returnedValues[index1] = v;
                                                dataOffset2 += anItem.StringLength;
                                            }
                                            break;
                                        case DataKind.BINARY:
                                            // Example: StringLength 4 with 2 elements copies +8 to
                                            // +11 for element 0 and +12 to +15 for element 1.
                                            int dataOffset4 = 12;
                                            lock (anItem.SyncRoot)
                                            {
                                                for (index1 = 0; index1 < anItem.Elements; index1++)
                                                {
                                                    byte[] val = new byte[anItem.StringLength];
                                                    Buffer.BlockCopy(cip_packet.Bytes, serviceOffset + dataOffset4 - 4 + index1 * anItem.StringLength,
                                                        val, 0, anItem.StringLength);
                                                    returnedValues[index1] = val;
                                                }
                                            }
                                            break;
                                        // An unhandled type leaves returnedValues all null and
                                        // fails the item.
                                        default:
                                            var unsupportedEventArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.UNSUPPORTED_DATATYPE);
                                            aResults[anItem.dataIndex].SetEvArgs(unsupportedEventArgs);
                                            anItem.MarkBad();
                                            anItem.RaiseError(unsupportedEventArgs, IsDisposed);
                                            shouldReturn = false;
                                            break;
                                    }
                                    // Stores the decoded array, or the empty strings or nulls left
                                    // by a failure.
                                    anItem.SetValues(returnedValues);
                                }
                                else if (cip_packet.GetItemShort(index) == 0x1ff)
                                {
                                    // Example: a value of 0x10 gives 0x1001FF.
                                    var errorCode = cip_packet.GetItemValue(index) << 16 | 0x1ff;
                                    var errorEventArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, errorCode);
                                    aResults[anItem.dataIndex].SetSystemMessage(errorEventArgs.Message);
                                    anItem.MarkBad();
                                    aDevice.FireError(errorEventArgs);
                                    shouldReturn = false;
                                }
                                else
                                {
                                    // The status itself is the error code.
                                    var errorCode = cip_packet.GetItemShort(index);

                                    var errorEventArgs = new DeviceEventArgs(DeviceEventArgs.Categories.AB_CIP, errorCode);
                                    aResults[anItem.dataIndex].SetSystemMessage(errorEventArgs.Message);
                                    anItem.MarkBad();
                                    aDevice.FireError(errorEventArgs);
                                    shouldReturn = false;
                                }
                                ++index2;
                            }
                            // Sets where the next reply table is matched from.
                            batchStart = currentOffset;
                        }
                    }
                }

            }


            // False if any item, frame or send failed along the way.
            return (shouldReturn);
        }

        /// <summary>
        /// Works out how many data bytes past an entry's 6-byte header the decode will read for
        /// this item, and checks that the buffer holds them. Types it does not size (the string
        /// kinds and anything not listed), and fixed-width types with no elements, get length 0 and
        /// pass; the string decoders do their own bounds checks.
        /// </summary>
        private static bool ReplyHolds(byte[] bytes, int serviceOffset, Item anItem)
        {
            // A negative offset cannot point into the buffer.
            if (serviceOffset < 0)
                return false;
            // Held as long, so count * width and the BINARY product are computed in 64 bits.
            long count = anItem.Elements;
            long length = 0;
            var width = 0;
            // Marks the integer types whose bit tags are read as whole words instead of one value
            // per element.
            var bitCapable = false;
            switch (anItem.InternalType)
            {
                // One byte per element, with no bit form.
                case DataKind.BOOL:
                    width = 1;
                    break;
                case DataKind.SINT:
                case DataKind.USINT:
                    width = 1;
                    bitCapable = true;
                    break;
                case DataKind.INT:
                case DataKind.UINT:
                    width = 2;
                    bitCapable = true;
                    break;
                case DataKind.DINT:
                case DataKind.UDINT:
                    width = 4;
                    bitCapable = true;
                    break;
                case DataKind.REAL:
                    width = 4;
                    break;
                case DataKind.LINT:
                case DataKind.ULINT:
                    width = 8;
                    bitCapable = true;
                    break;
                case DataKind.LREAL:
                    width = 8;
                    break;
                case DataKind.BITS32:
                    // Word count as in the bool-array size, times 4 bytes. Example:
                    // structBitBitNumber 30 with 4 elements gives (30 + 3) / 32 + 1 = 2 words, or
                    // 8 bytes.
                    length = ((anItem.TagInfo.structBitBitNumber % 32 + count - 1) / 32 + 1) * 4;
                    break;
                case DataKind.BINARY:
                    // Two bytes plus StringLength per element. With the 6-byte header this ends
                    // exactly where the decode's last copy ends, at +8 + count * StringLength.
                    length = count > 0 ? 2 + count * anItem.StringLength : 0;
                    break;
            }
            // Only fixed-width types with at least one element get a length here; BITS32 and
            // BINARY keep theirs because their width stays 0.
            if (width > 0 && count > 0)
            {
                if (bitCapable && anItem.TagInfo.atomicBit)
                {
                    var bitsPerWord = width * 8;
                    // Example: an INT bit tag with atomicBitNumber 20 and 3 elements gives 20 % 16
                    // = 4, then (4 + 2) / 16 + 1 = 1 word, or 2 bytes.
                    length = ((anItem.TagInfo.atomicBitNumber % bitsPerWord + count - 1) / bitsPerWord + 1) * width;
                }
                else
                {
                    // Example: 10 REAL elements need 40 bytes.
                    length = count * width;
                }
            }
            // Length 0 means there is nothing to check. Otherwise the bytes after serviceOffset +
            // 6 must cover it, with the subtraction done in long. Example: a 50-byte buffer with
            // serviceOffset 20 leaves 24 bytes, so up to 6 REAL elements pass.
            return length == 0 || bytes.Length - 6 - (long)serviceOffset >= length;
        }

    }
}
