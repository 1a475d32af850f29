/*
 * Reads a caller's batch of tag items from one device and records each outcome in the result at
 * the same position in a parallel results list. After the argument, license and database checks,
 * the rest of the read runs under the channel's async lock. The transport is checked, the session
 * is registered and the device's revision is probed if still unknown. System tags are then read
 * one by one, and the remaining tags are typed, sized and split into two groups that are read by
 * different request helpers. A failure in a shared step marks every item bad, raises a channel or
 * device error and rethrows. A failure in one item is stored for that item only, and one
 * DeviceException at the end sums them up.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using JaltaTec.EvtaVel.AB.Logix.Data;

namespace JaltaTec.EvtaVel.AB.Logix.Net
{
    public partial class Channel : EvtaVel.Channel
	{
        #region Operations

        #region Other Methods

        /// <summary>
        /// Items and results are matched by position, so results must have at least as many entries
        /// as items; every failure path indexes results by that position and would throw
        /// ArgumentOutOfRangeException on a shorter list. The method returns without throwing when
        /// all reads succeed. It also returns without throwing whenever every item is a non-null
        /// system tag, and then per-item failures are left only in results and item events.
        /// </summary>
        public override async Task ReadAsync(IList<EvtaVel.Item> items, IList<EvtaVel.Result> results, EvtaVel.Device device)
        {
            #region Local Variables

            // Starts true, is only ever lowered, and at the end decides whether the summary
            // DeviceException is thrown.
            bool                                allOk;
            // Holds allOk just before a read call so the combined value can be assigned once the
            // awaited read completes.
            bool                                previousOk;

            #endregion
            #region Parameter Validation
           
            // A disposed channel is rejected before any item or result is touched.
            if (this.IsDisposed == true)
                throw new ObjectDisposedException(Label);

            if (items == null)
                throw new ArgumentNullException("items");

            if (results == null)
                throw new ArgumentNullException("results");

            if (device == null)
                throw new ArgumentNullException("device");

            // An empty batch is an argument error rather than a no-op read.
            if (items.Count == 0)
                throw new ArgumentException("Should contain at least one element", "items");

            #endregion
            #region Validate License

            // Runs before the lock is taken, so an invalid license never reaches the transport.
            // Each item is marked bad, raises its error event and gets the message in its result
            // slot, then the whole call fails with LicenseException.
            if (_licenseValid == false)
            {
                int                             lwIndex = 0;

                foreach (Item ltItem in items)
                {
                    ltItem.MarkBad();
                    ltItem.RaiseError(new ItemEventArgs("License is not valid"), IsDisposed);
                    // lwIndex advances with each item, so the message lands in the result slot at
                    // the item's own position.
                    results[lwIndex++].SetSystemMessage("License is not valid");
                }

                throw new LicenseException(         this.GetType(),
                                                    this,
                                                    "License is not valid" + Environment.NewLine + Environment.NewLine +
                                                    "The License file was not found"
                                                    + Environment.NewLine + Environment.NewLine + "Please Contact JaltaTec Support."
                                                    );
            }

            #endregion
            #region Validate Database

            // The read is blocked only when the database is invalid and HardwareDatabasePresent is
            // also true; an invalid database with HardwareDatabasePresent false lets the read go
            // on. Items and results are failed the same way as for the license check, and the same
            // exception type is thrown.
            if (session.InvalidDatabase == true && session.HardwareDatabasePresent == true)
            {
                int                             lwIndex = 0;

                foreach (Item ltItem in items)
                {
                    ltItem.MarkBad();
                    ltItem.RaiseError(new ItemEventArgs("Database is not valid"), IsDisposed);
                    results[lwIndex++].SetSystemMessage("Database is not valid");
                }

                throw new LicenseException(         this.GetType(),
                                                    this,
                                                    "Master Drain Valve Hardware Configuration Database is not valid; was not found on your PC"
                                                    + Environment.NewLine + Environment.NewLine + "Please Contact JaltaTec Support."
                                                    );
            }

            #endregion
            #region Initialize

            // Counted before the lock and before any I/O, so every call that passes validation
            // counts as a transaction even if it fails later.
            Transactions++;
            allOk = true;

            #endregion

            // Holding channelState's lock for the whole body serializes reads on this channel, and
            // the using block releases it on every exit, including each rethrow below. The default
            // token cannot be cancelled, so the call waits until the lock is free.
            using (IDisposable lockHandle = await channelState.LockAsync(default(CancellationToken)))
            {
                #region Open the Channel

                // A transport that reports itself disconnected is closed, and the cached endpoint
                // and session flag are cleared so they no longer describe the dropped link. The
                // socket-closed info event is raised only if the channel had been open.
                if (transport.IsConnected() == false)
                {
                    transport.Close();
                    currentEndPoint = null;
                    sessionRegistered = false;

                    if (isOpen)
                        FireError(new ChannelEventArgs(ChannelEventArgs.ErrorCodes.INFO_SOCKET_CLOSED_BY_REMOTE_HOST));
                }

                // Steps through results in the same order as items inside whichever catch below
                // runs; only one catch can run before a rethrow, so it starts at zero each time.
                int resultIndex = 0;

                try
                {
                    // Session registration must succeed before anything is read, and any failure
                    // here fails the whole batch. Each of the three catches marks every item bad,
                    // writes the exception message into each result and rethrows the original
                    // exception.
                    await RegisterSessionAsync((Device)device).ConfigureAwait(false);
                }

                catch (ChannelException ltChannelEx)
                {
                    foreach (Item ltItem in items)
                    {
                        ltItem.MarkBad();
                        ltItem.RaiseError(new ItemEventArgs(ltChannelEx.Message), IsDisposed);
                        results[resultIndex++].SetSystemMessage(ltChannelEx.Message);
                    }

                    // Channel faults count against this channel's Errors and raise its event;
                    // device faults below count against device.Errors and raise the device's event
                    // instead.
                    Errors++;
                    FireError(ltChannelEx.SourceEventArgs);
                    throw;
                }

                catch (DeviceException ltDeviceErr)
                {
                    foreach (Item ltItem in items)
                    {
                        ltItem.MarkBad();
                        ltItem.RaiseError(new ItemEventArgs(ltDeviceErr.Message), IsDisposed);
                        results[resultIndex++].SetSystemMessage(ltDeviceErr.Message);
                    }

                    device.Errors++;
                    device.FireError(ltDeviceErr.SourceArgs);
                    throw;
                }

                catch (Exception ltGenericException)
                {
                    // A generic exception carries no event args, so channel event args are built
                    // from its message.
                    ChannelEventArgs ltArgs = new ChannelEventArgs(ltGenericException.Message);

                    foreach (Item ltItem in items)
                    {
                        ltItem.MarkBad();
                        ltItem.RaiseError(new ItemEventArgs(ltGenericException.Message), IsDisposed);
                        results[resultIndex++].SetSystemMessage(ltGenericException.Message);
                    }

                    Errors++;
                    FireError(ltArgs);
                    throw;
                }

                // A RouteRevision of zero means the device's revision has not been read yet. A
                // throwaway item named from the current time, with the NORMALREAD tag-type name,
                // is read through the sized helper, and its CPU_INFO major firmware version is
                // stored on the device. If the reported version is itself zero, this probe runs
                // again on the next call.
                if (((Device)device).RouteRevision == 0)
                {
                    DateTime ldtNow = DateTime.Now;
                    Item currentItem = new Item(ldtNow.ToString(), TagType.NORMALREAD.ToString());
                    currentItem.StringLength = 200;
                    currentItem.StructureId = 2;
                    currentItem.InternalType = DataKind.STRUCT;

                    try
                    {
                        EvtaVel.Result currentResult = new EvtaVel.Result();
                        // currentItem is internal and not part of the caller's batch, so its result
                        // is not stored in results; only the firmware version is kept.
                        await ReadItemSizedAsync(currentItem, currentResult, (Device)device).ConfigureAwait(false);
                        // The probe item's structured values are unpacked into a CPU_INFO. If
                        // Convert.ToByte cannot turn the version into a byte it throws, and the
                        // generic catch below then fails the whole batch.
                        CPU_INFO info = new CPU_INFO();
                        currentItem.GetStructuredValues(info);
                        ((Device)device).RouteRevision = Convert.ToByte(info.MajorFirmwareVersion);
                    }

                    catch (ChannelException ltChannelEx)
                    {
                        // The probe's failures are handled the same way as registration failures:
                        // all items are marked bad, the matching counter and event are updated,
                        // and the exception is rethrown.
                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltChannelEx.Message), IsDisposed);
                            results[resultIndex++].SetSystemMessage(ltChannelEx.Message);
                        }

                        Errors++;
                        FireError(ltChannelEx.SourceEventArgs);
                        throw;
                    }

                    catch (DeviceException ltDeviceErr)
                    {
                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltDeviceErr.Message), IsDisposed);
                            results[resultIndex++].SetSystemMessage(ltDeviceErr.Message);
                        }

                        device.Errors++;
                        device.FireError(ltDeviceErr.SourceArgs);
                        throw;
                    }

                    catch (Exception ltGenericException)
                    {
                        ChannelEventArgs ltArgs = new ChannelEventArgs(ltGenericException.Message);

                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltGenericException.Message), IsDisposed);
                            results[resultIndex++].SetSystemMessage(ltGenericException.Message);
                        }

                        Errors++;
                        FireError(ltArgs);
                        throw;
                    }
                }

                #endregion
                #region Break out into Lists

                // System tags are read one at a time. The other tags are split by whether they fit
                // a single request under the connection size.
                List<Item> outOfRangeItems = new List<Item>();
                List<Item> inRangeItems = new List<Item>();
                List<Item> systemItems = new List<Item>();

                // Starting at -1 and incrementing first makes resultIndex equal each item's
                // position in items, and null entries still count as a position. Each non-null
                // item stores that position in dataIndex, which every later step uses to find its
                // result slot after the item has moved into a group list.
                resultIndex = -1;
                foreach (Item ltItem in items)
                {
                    resultIndex++;
                    // A null entry gets no dataIndex here. It is reported with NULL_REFERENCE only
                    // if the non-system branch below runs.
                    if (ltItem != null)
                    {
                        ltItem.dataIndex = resultIndex;

                        if (ltItem.TagInfo.IsSystemTag == true)
                            systemItems.Add(ltItem);

                        // Every non-null item is stamped with the device's RouteRevision, which
                        // the probe above may have just set.
                        ltItem.ControllerFamily = ((Device)device).RouteRevision;
                    }
                }

                // System tags are matched by HWTagName, upper-cased and compared with the
                // NORMALWRITE and NORMALREAD tag-type names. Each match gets a fixed string
                // length, structure id and the STRUCT kind before it is read. Any other name fails
                // with HW_TAG_NAME_NOT_RECOGNIZABLE, written both to its result and to its error
                // event.
                if (systemItems.Count > 0)
                {
                    foreach (Item ltItem in systemItems)
                    {
                        try
                        {
                            if (ltItem.HWTagName.ToUpper() == TagType.NORMALWRITE.ToString())
                            {
                                ltItem.StringLength = 5;
                                ltItem.StructureId = 1;
                                ltItem.InternalType = DataKind.STRUCT;
                                // The non-short-circuit & means this read still runs after an
                                // earlier failure, whereas && would skip it once allOk was false.
                                previousOk = allOk;
                                allOk = previousOk & await ReadItemAsync(ltItem, results[ltItem.dataIndex], (Device)device).ConfigureAwait(false);
                            }
                            else if (ltItem.HWTagName.ToUpper() == TagType.NORMALREAD.ToString())
                            {
                                // NORMALREAD tags use the sized helper with the same settings as
                                // the revision probe, while NORMALWRITE tags above use the plain
                                // read with length 5.
                                ltItem.StringLength = 200;
                                ltItem.StructureId = 2;
                                ltItem.InternalType = DataKind.STRUCT;
                                previousOk = allOk;
                                allOk = previousOk & await ReadItemSizedAsync(ltItem, results[ltItem.dataIndex], (Device)device).ConfigureAwait(false);
                            }
                            else
                            {
                                ltItem.MarkBad();
                                results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE));
                                ltItem.RaiseError(new ItemEventArgs(ItemEventArgs.ErrorCodes.HW_TAG_NAME_NOT_RECOGNIZABLE), IsDisposed);
                                allOk = false;
                            }
                        }

                        catch
                        {
                            // An exception from one system tag read is discarded and only lowers
                            // allOk, and the loop goes on to the next system tag.
                            allOk = false;
                        }
                    }

                }
                
                #endregion

                // The rest of the read runs only when at least one entry is not a non-null system
                // tag. For a batch of system tags only, template loading, classification and the
                // final allOk check are all skipped, so failed system reads do not throw.
                if ((systemItems.Count == items.Count) == false)
                {
                    #region Get Template Request

                    // Template attributes are fetched again only when a reroute is flagged and the
                    // device's route path differs from lastRoutePath. Only ChannelException is
                    // caught here, and it writes a fixed description into each result; any other
                    // exception leaves the method without the per-item marking.
                    if (needsReroute == true && lastRoutePath != device.RoutePath)
                    {
                        try
                        {
                            await vGetTemplateAttributesAsync((Device)device).ConfigureAwait(false);
                        }
                        catch (ChannelException ltChannelEx)
                        {
                            foreach (Item ltItem in items)
                            {
                                ltItem.MarkBad();
                                ltItem.RaiseError(new ItemEventArgs(ltChannelEx.Message), IsDisposed);
                                results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs("Error Getting Template Attributes"));
                            }

                            Errors++;
                            FireError(ltChannelEx.SourceEventArgs);
                            throw;
                        }

                    }

                    #endregion
                    #region Check Defined Template

                    // The defined template is requested only for devices that are already
                    // Initialized, while the template-members request below runs on every call
                    // that gets this far. Both use the three-way handling of session registration,
                    // except that each result receives a fixed description instead of the bare
                    // exception message, with the message added only for generic exceptions.
                    try
                    {
                        if (((Device)device).Initialized)
                            await GetDefinedTemplateAsync((Device)device).ConfigureAwait(false);
                    }
                    catch (ChannelException ltChannelEx)
                    {
                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltChannelEx.Message), IsDisposed);
                            results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs("Error Getting Template Attributes"));
                        }

                        Errors++;
                        FireError(ltChannelEx.SourceEventArgs);
                        throw;
                    }

                    catch (DeviceException ltDeviceErr)
                    {
                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltDeviceErr.Message), IsDisposed);
                            results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs("Device Error Getting Template Attributes"));
                        }

                        device.Errors++;
                        device.FireError(ltDeviceErr.SourceArgs);
                        throw;
                    }

                    catch (Exception ltGenericException)
                    {
                        ChannelEventArgs ltArgs = new ChannelEventArgs(ltGenericException.Message);

                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltGenericException.Message), IsDisposed);
                            results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs("Error Getting Defined Template: " + ltGenericException.Message));
                        }

                        Errors++;
                        FireError(ltArgs);
                        throw;
                    }

                    #endregion
                    #region Get Template Members

                    try
                    {
                        await GetTemplateMembersAsync((Device)device).ConfigureAwait(false);
                    }
                    catch (ChannelException ltChannelEx)
                    {
                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltChannelEx.Message), IsDisposed);
                            results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs("Error Getting Template Attributes"));
                        }

                        Errors++;
                        FireError(ltChannelEx.SourceEventArgs);
                        throw;
                    }

                    catch (DeviceException ltDeviceErr)
                    {
                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltDeviceErr.Message), IsDisposed);
                            results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs("Device Error Getting Template Attributes"));
                        }

                        device.Errors++;
                        device.FireError(ltDeviceErr.SourceArgs);
                        throw;
                    }

                    catch (Exception ltGenericException)
                    {
                        ChannelEventArgs ltArgs = new ChannelEventArgs(ltGenericException.Message);

                        foreach (Item ltItem in items)
                        {
                            ltItem.MarkBad();
                            ltItem.RaiseError(new ItemEventArgs(ltGenericException.Message), IsDisposed);
                            results[ltItem.dataIndex].SetEvArgs(new ItemEventArgs("Error Getting Defined Template: " + ltGenericException.Message));
                        }

                        Errors++;
                        FireError(ltArgs);
                        throw;
                    }

                    #endregion
                    #region Classify Items

                    // Follows positions in items so that a null entry is reported in its matching
                    // result slot. A null entry does not lower allOk, and system tags were already
                    // handled and are skipped.
                    int lwItemIndex = -1;

                    foreach (Item currentItem in items)
                    {
                        lwItemIndex++;

                        if (currentItem == null)
                        {
                            ItemEventArgs ltArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.NULL_REFERENCE);
                            results[lwItemIndex].SetEvArgs(ltArgs);
                            continue;
                        }

                        if (currentItem.TagInfo.IsSystemTag == true)
                            continue;

                        #region Switch HWTagType
                        // Maps the hardware tag type to the internal data kind one to one, except
                        // STRING, which becomes STRING on CLX models and LEGACY_STRING on any
                        // other model. A tag type that is not listed keeps its existing
                        // InternalType, which may still be NONE and so leads to the lookup below.
                        switch (currentItem.HWTagType)
                        {
                            case TagType.BOOL:
                                {
                                    currentItem.InternalType = DataKind.BOOL;
                                }
                                break;

                            case TagType.SINT:
                                {
                                    currentItem.InternalType = DataKind.SINT;
                                }
                                break;

                            case TagType.INT:
                                {
                                    currentItem.InternalType = DataKind.INT;
                                }
                                break;

                            case TagType.DINT:
                                {
                                    currentItem.InternalType = DataKind.DINT;
                                }
                                break;

                            case TagType.LINT:
                                {
                                    currentItem.InternalType = DataKind.LINT;
                                }
                                break;

                            case TagType.REAL:
                                {
                                    currentItem.InternalType = DataKind.REAL;
                                }
                                break;

                            case TagType.STRING:
                                {
                                    if (((Device)device).Model == Device.MODEL_TYPE.CLX)
                                    {
                                        currentItem.InternalType = DataKind.STRING;
                                    }
                                    else
                                    {
                                        currentItem.InternalType = DataKind.LEGACY_STRING;
                                    }
                                }
                                break;

                            case TagType.USINT:
                                {
                                    currentItem.InternalType = DataKind.USINT;
                                }
                                break;

                            case TagType.UINT:
                                {
                                    currentItem.InternalType = DataKind.UINT;
                                }
                                break;

                            case TagType.UDINT:
                                {
                                    currentItem.InternalType = DataKind.UDINT;
                                }
                                break;

                            case TagType.ULINT:
                                {
                                    currentItem.InternalType = DataKind.ULINT;
                                }
                                break;

                            case TagType.LREAL:
                                {
                                    currentItem.InternalType = DataKind.LREAL;
                                }
                                break;

                            case TagType.DWORD:
                                {
                                    currentItem.InternalType = DataKind.DWORD;
                                }
                                break;

                        }
                        #endregion

                        // Items whose layout is still unknown go through vSetTagItemCountAsync
                        // before they are grouped. These are a CLX STRING or any STRUCT with
                        // StructureId 0, and any item whose kind is still NONE. For example, a
                        // STRING tag on a non-CLX model becomes LEGACY_STRING and skips this
                        // lookup. An error here fails only this item, and the loop moves on to the
                        // next one.
                        if (((((Device)device).Model == Device.MODEL_TYPE.CLX) && (currentItem.InternalType == DataKind.STRING) && (currentItem.StructureId == 0)) || ((currentItem.InternalType == DataKind.STRUCT) && (currentItem.StructureId == 0)) || (currentItem.InternalType == DataKind.NONE))
                        {
                            try
                            {
                                await vSetTagItemCountAsync(currentItem, (Device)device).ConfigureAwait(false);

                            }
                            catch (DeviceException ltDeviceEx)
                            {
                                // A device fault is raised on the device and its message is stored
                                // as the item's system message, but unlike the two catches that
                                // follow, no item error event is raised.
                                allOk = false;

                                currentItem.MarkBad();
                                device.FireError(ltDeviceEx.SourceArgs);
                                results[currentItem.dataIndex].SetSystemMessage(ltDeviceEx.SourceArgs.Message);
                                continue;
                            }

                            catch (ItemException ltItemErr)
                            {
                                allOk = false;

                                ItemEventArgs ltArgs = new ItemEventArgs(ltItemErr.Category, ltItemErr.ErrorCode);
                                currentItem.MarkBad();
                                currentItem.RaiseError(ltArgs, IsDisposed);
                                results[currentItem.dataIndex].SetEvArgs(ltArgs);
                                continue;
                            }

                            catch (Exception ltGenericException)
                            {
                                allOk = false;

                                ItemEventArgs ltArgs = new ItemEventArgs(ltGenericException.Message);
                                currentItem.MarkBad();
                                currentItem.RaiseError(ltArgs, IsDisposed);
                                results[currentItem.dataIndex].SetSystemMessage(ltArgs.Message);
                                continue;
                            }
                        }

                        // Bit addressing is refused with BIT_NOT_SUPPORTED for BOOL, REAL, LREAL,
                        // string and structure kinds. Any other kind leaves the switch and goes on
                        // to grouping, while the continue here keeps a refused item out of both
                        // read groups.
                        if (currentItem.TagInfo.IsBitAddress)
                        {
                            switch (currentItem.InternalType)
                            {
                                case DataKind.BOOL:
                                case DataKind.REAL:
                                case DataKind.STRING:
                                case DataKind.STRUCT:
                                case DataKind.LREAL:
                                case DataKind.LEGACY_STRING:
                                    {
                                        ItemEventArgs ltArgs = new ItemEventArgs(ItemEventArgs.ErrorCodes.BIT_NOT_SUPPORTED);
                                        currentItem.MarkBad();
                                        currentItem.RaiseError(ltArgs, IsDisposed);
                                        results[currentItem.dataIndex].SetEvArgs(ltArgs);
                                        allOk = false;
                                    }
                                    continue;
                            }
                        }

                        #region Setting In Range/Out Of Range Tags
                        if (((Device)device).Model == Device.MODEL_TYPE.CLX)
                        {
                            try
                            {
                                // ItemRequest computes both the read size and the last bit number,
                                // and an exception from either fails just this item.
                                Int32 lwTagLength = ItemRequest.Physical_Read_Size(currentItem);
                                Int32 lwTagBitNum = ItemRequest.Last_Bit_Number(currentItem);
                                // An item goes to the in-range group only if its whole read size
                                // and its last bit number both fit under limits taken from
                                // currentConnectionSize. Any other item, including every item on a
                                // non-CLX model, goes to the out-of-range group and is read with
                                // multiple service packets.
                                if ((lwTagLength <= PacketWriter.SubtractTwenty(currentConnectionSize))
                                     && (lwTagBitNum < PacketWriter.SubtractEighteen(currentConnectionSize))
                                     )
                                    inRangeItems.Add(currentItem);
                                else
                                    outOfRangeItems.Add(currentItem);

                                // Skips the fallback below, so that line is reached only on
                                // non-CLX models.
                                continue;

                            }
                            catch (Exception ltGenericException)
                            {
                                allOk = false;

                                ItemEventArgs ltArgs = new ItemEventArgs(ltGenericException.Message);
                                currentItem.MarkBad();
                                currentItem.RaiseError(ltArgs, IsDisposed);
                                results[currentItem.dataIndex].SetSystemMessage(ltArgs.Message);
                                continue;
                            }
                        }
                        outOfRangeItems.Add(currentItem);
                        #endregion
                    }

                    #endregion
                    #region Out Of Range Items

                    // Out-of-range items are read first and in-range items second, and both
                    // helpers receive the full results list. A ChannelException in this group
                    // marks every item in the batch bad, including ones already read, and ends the
                    // call with a DeviceException, so the in-range group is never attempted. Any
                    // other exception only lowers allOk.
                    if (outOfRangeItems.Count > 0)
                    {
                        try
                        {
                            previousOk = allOk;
                            allOk = previousOk & await ReadMultipleServicePackets_async(outOfRangeItems, results, (Device)device).ConfigureAwait(false);
                        }
                        catch (ChannelException ltChannelEx)
                        {
                            foreach (Item ltItem in items)
                            {
                                ltItem.MarkBad();
                                ltItem.RaiseError(new ItemEventArgs(ltChannelEx.Message), IsDisposed);
                                results[ltItem.dataIndex].SetSystemMessage(ltChannelEx.Message);
                            }

                            Errors++;
                            FireError(ltChannelEx.SourceEventArgs);
                            throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
                        }
                        catch
                        {
                            // This catch does not see the DeviceException thrown by the handler
                            // above, because C# never passes an exception from one catch block to
                            // a sibling catch.
                            allOk = false;
                        }
                    }

                    #endregion
                    #region In Range Items

                    // In-range items go to ExecuteItemsAsync, and a failure there is handled the
                    // same way as in the out-of-range group.
                    if (inRangeItems.Count > 0)
                    {
                        try
                        {
                            previousOk = allOk;
                            allOk = previousOk & await ExecuteItemsAsync(inRangeItems, results, (Device)device).ConfigureAwait(false);
                        }
                        catch (ChannelException ltChannelEx)
                        {
                            foreach (Item ltItem in items)
                            {
                                ltItem.MarkBad();
                                ltItem.RaiseError(new ItemEventArgs(ltChannelEx.Message), IsDisposed);
                                results[ltItem.dataIndex].SetSystemMessage(ltChannelEx.Message);
                            }

                            Errors++;
                            FireError(ltChannelEx.SourceEventArgs);
                            throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_WRITE_ONE_OR_MORE_ITEMS));
                        }
                        catch
                        {
                            allOk = false;
                        }
                    }

                    #endregion

                    // One DeviceException sums up every per-item failure from system tags, sizing,
                    // bit checks and both group reads. It is raised only after all groups have
                    // been attempted, and the details stay in results and item events.
                    if (allOk == false)
                        throw new DeviceException(new DeviceEventArgs(DeviceEventArgs.ErrorCodes.ERROR_READ_ONE_OR_MORE_ITEMS));
                }
            }
        }

        #endregion

        #endregion
    }
}
