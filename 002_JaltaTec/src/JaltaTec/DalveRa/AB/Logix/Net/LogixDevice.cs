/*
 * Connects to a Logix controller over a CIP message transport and reads its name, identity
 * attributes, programs, tag records and the structure templates those tags use, then keeps all of
 * it in the instance. Construction first validates a component license under a named mutex and
 * fills classDefintions with fixed class records. DownloadDatabase, or its async twin, opens a
 * DeviceConnection and wraps it in a CommandTransport. It then calls ReadDatabase to fill
 * programList page by page, fetches each missing template recursively, and finally hands the
 * completed dictionary to every program. The session and messageHelper fields are only set inside
 * a download, so the internal read methods depend on that call order; Programs, GetProgramsList
 * and GetProgramsTreeNode only expose cached results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace JaltaTec.DalveRa.AB.Logix.Net
{
    /// <summary>
    /// Represents an AB Logix controller with functions to read tags and browse programs.
    /// </summary>
    [LicenseProvider(typeof(ProductLicenseProvider))]
    public class LogixDevice
    {
        // Constructors...
        
        #region Constructors...

        /// <summary>
        /// Creates a new instance of the <see cref="JaltaTec.DalveRa.AB.Logix.Net.LogixDevice"/> class.
        /// </summary>
        public LogixDevice()
        {
            // The license check runs before anything else, so a missing or expired license makes
            // the constructor throw and no instance is produced.
            GrantLicense();

            // Setup the known class types...
            classDefintions.Add(0xc1, new BlockRecord("(s) Message Router", 0xc1, false));
            // These entries seed the dictionary that DownloadDatabase and
            // DownloadTemplateDefinition consult with ContainsKey, so a tag or field whose
            // TypeCode is one of these keys is never fetched as a template from the controller.
            // Dictionary.Add throws on a repeated key, so any new entry here needs a key not
            // already used.
            classDefintions.Add(0xc2, new BlockRecord("(s) DeviceNet Link Object", 0xc2, false));
            classDefintions.Add(0xc3, new BlockRecord("(s) Control Supervisor Obj", 0xc3, false));
            classDefintions.Add(0xc4, new BlockRecord("(s) AC/DC Drive Object", 0xc4, false));
            classDefintions.Add(0xc5, new BlockRecord("(s) Motor Data Object", 0xc5, false));
            classDefintions.Add(0xc6, new BlockRecord("(s) Controlnet Object", 0xc6, false));
            classDefintions.Add(0xc7, new BlockRecord("(s) Controlnet Keeper Obj", 0xc7, false));
            classDefintions.Add(0xc8, new BlockRecord("(s) Controlnet Scheduling", 0xc8, false));
            classDefintions.Add(0xc9, new BlockRecord("(s) Connection Config Obj", 0xc9, false));
            classDefintions.Add(0xca, new BlockRecord("(s) Port Object", 0xca, false));
            classDefintions.Add(0xcb, new BlockRecord("(s) TCP/IP Interface Object", 0xcb, false));
            classDefintions.Add(0xcc, new BlockRecord("(s) Ethernet Link Object", 0xcc, false));
            classDefintions.Add(0xcd, new BlockRecord("(s) Logix Ring Obj/Module Conf", 0xcd, false));
            classDefintions.Add(0xce, new BlockRecord("(s) DLR Object", 0xce, true));
            classDefintions.Add(0xcf, new BlockRecord("(s) DHCP/BootP Server Object", 0xcf, false));
            // Same display text as 0xce but a different key, so both codes are treated as known
            // types.
            classDefintions.Add(0xd0, new BlockRecord("(s) DLR Object", 0xd0, true));
            classDefintions.Add(0xd1, new BlockRecord("(s) Motion Axis Object", 0xd1, false));
            classDefintions.Add(0xd2, new BlockRecord("(s) Schedule Object", 0xd2, false));
            classDefintions.Add(0xd3, new BlockRecord("(s) Message Router", 0xd3, false));
            classDefintions.Add(0xd4, new BlockRecord("(s) Safety AGA Object", 0xd4, false));
            classDefintions.Add(0xda, new BlockRecord("(s) Safety Supervisor", 0xda, true));
        }

        /// <summary>
        /// Creates a new instance of the <see cref="JaltaTec.DalveRa.AB.Logix.Net.LogixDevice"/> class.
        /// </summary>
        /// <param name="routePath">The path and conversion string for the path from the controller to the device. (e.g. "A/192.168.0.5" defines the controller in slot A of a CompactLogix.
        /// 
        /// Some other examples:
        /// 1756-ENBT in rack 2, slot 1: 2/192.168.0.2/1/0
        /// EtherNet/IP-enabled device with address 192.168.0.3: 1,192.168.0.3/1/0
        /// 1756-CNB module with address 10 on ControlNet port 2 in slot 1: 1,2/10
        /// Controller in slot 0, on ControlNet port 3, node 6: 3/6
        /// DH+ node 22, off a 1756-DHRIO in slot 1, channel A, or through a SLC processor: 1,1,2,22
        /// PLC-5 DH485 node 10, off the DH485 port of a KTXD or CIP serial device: 1,1/10/1
        /// (DHRIO channel A/target node = 1, KTXD channel D/virtual target = 3)
        /// 1756-CNB Daughter card on a 1756-EN2TR: 1,192.168.0.1/b/id</param>
        public LogixDevice(string routePath)
            : this()
        {
            // Only the route is replaced; the default timeouts of 2500 and 250 ms stay in effect.
            RoutePath = routePath;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="JaltaTec.DalveRa.AB.Logix.Net.LogixDevice"/> class.
        /// </summary>
        /// <param name="routePath">The path and conversion string for the path from the controller to the device. (e.g. "A/192.168.0.5" defines the controller in slot A of a CompactLogix.
        /// 
        /// Some other examples:
        /// 1756-ENBT in rack 2, slot 1: 2/192.168.0.2/1/0
        /// EtherNet/IP-enabled device with address 192.168.0.3: 1,192.168.0.3/1/0
        /// 1756-CNB module with address 10 on ControlNet port 2 in slot 1: 1,2/10
        /// Controller in slot 0, on ControlNet port 3, node 6: 3/6
        /// DH+ node 22, off a 1756-DHRIO in slot 1, channel A, or through a SLC processor: 1,1,2,22
        /// PLC-5 DH485 node 10, off the DH485 port of a KTXD or CIP serial device: 1,1/10/1
        /// (DHRIO channel A/target node = 1, KTXD channel D/virtual target = 3)
        /// 1756-CNB Daughter card on a 1756-EN2TR: 1,192.168.0.1/b/id</param>
        /// <param name="timeoutConnect">Gets or sets the timeout in milliseconds for establishing the CIP connection each requested operation.</param>
        /// <param name="timeoutTransaction">Gets or sets the timeout in milliseconds for a response to each CIP request.</param>
        public LogixDevice(string routePath, int timeoutConnect, int timeoutTransaction)
            : this()
        {
            RoutePath = routePath;
            // Both timeouts are stored as given with no range check, and they are read by whatever
            // opens the session during a download.
            this.timeoutConnect = timeoutConnect;
            this.timeoutTransaction = timeoutTransaction;
        }

        #endregion
        
        #region FinalizeEtc...

        /// <summary>
        /// The finalizer only disposes the license object obtained by InternalGrantLicense; no
        /// session is left open here because each download disposes its own.
        /// </summary>
        ~LogixDevice()
        {
            // licensedComponent stays null if validation failed before the cast was assigned.
            if (licensedComponent != null)
                licensedComponent.Dispose();
        }

        private void GrantLicense()
        {
            try
            {
                // A named mutex is shared by every instance and, on platforms that support named
                // mutexes, by other processes on the machine, so license validation is serialized
                // between them.
                using (Mutex m = new Mutex(false, "JaltaTec.DalveRa.Shared.LogixDevice.License"))
                {
                    bool mutexAquired = false;
                    try
                    {
                        // WaitOne without a timeout blocks until the mutex is free.
                        mutexAquired = m.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    {
                    }
                    finally
                    {
                        if (mutexAquired)
                            m.ReleaseMutex();
                        // Called from finally, so validation runs whether WaitOne succeeded,
                        // returned false, or threw AbandonedMutexException; any LicenseException
                        // it raises leaves the using block and reaches the constructor.
                        InternalGrantLicense();
                    }
                }
            }
            catch (NotSupportedException)
            {
                // *** On Mono we encounter the "WaitOne (and probably also others in the Mutex class) simply aren't supported" bug. 
                using (var m = new Mutex())
                {
                    // Fallback for runtimes where the named-mutex calls throw
                    // NotSupportedException: an unnamed mutex created for this call is used, with
                    // the same acquire, release and validate sequence, so InternalGrantLicense
                    // still runs exactly once.
                    bool mutexAquired = false;
                    try
                    {
                        mutexAquired = m.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    {
                    }
                    finally
                    {
                        if (mutexAquired)
                            m.ReleaseMutex();
                        InternalGrantLicense();
                    }
                }
            }
        }

        #endregion

        // Operations...

        #region Attributes...

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string cpname;

        /// <summary>
        /// The identity fields below are filled only by ReadDatabase or ReadDatabaseAsync from the
        /// identity reply; until a download finishes they keep their default zero or null values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort vendorId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort productType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort productCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte majorFirmwareRevision;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte minorFirmwareRevision;

        /// <summary>
        /// keySwtPos and keySwtStat are the raw bytes at offsets 12 and 13 of the identity reply;
        /// KeySwitchPosition combines them with productName.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte keySwtPos;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte keySwtStat;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint serialNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string productName;

        /// <summary>
        /// Created fresh at the start of each download and disposed at its end or on failure; never
        /// reused across downloads.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceConnection session;

        /// <summary>
        /// Wraps the current session; DownloadTemplateDefinition refuses to run while it is still
        /// null, which is the case before the first download.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CommandTransport messageHelper;

        /// <summary>
        /// Gets the name of the controller processor.
        /// </summary>
        public string Name
        {
            get { return cpname; }
        }

        /// <summary>
        /// Gets a value that describes the product vendor.
        /// </summary>
        public ushort VendorID
        {
            get { return vendorId; }
        }

        /// <summary>
        /// Gets the product type.
        /// </summary>
        public ushort ProductType
        {
            get { return productType; }
        }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        public ushort ProductCode
        {
            get { return productCode; }
        }

        /// <summary>
        /// Gets the major firmware revision.
        /// </summary>
        public byte MajorFirmwareRevision
        {
            get { return majorFirmwareRevision; }
        }

        /// <summary>
        /// Gets the minor firmware revision.
        /// </summary>
        public byte MinorFirmwareRevision
        {
            get { return minorFirmwareRevision; }
        }

        /// <summary>
        /// Key switch position byte values compared against keySwtPos.
        /// </summary>
        private const byte RUN = 0x60, PROGRAM = 0x70;

        /// <summary>
        /// Gets a value representing the controller key switch position.
        /// </summary>
        public KeySwitchPos KeySwitchPosition
        {
            get
            {
                // The productName text selects between two status encodings: names containing any
                // of these markers use the 0x11/0x31/0x21 status values, while all others use
                // 0x10/0x30/0x20. Example: keySwtPos 0x60 with keySwtStat 0x31 gives RemoteRun on
                // a matching name, but the same pair gives Unknown on a non-matching name, because
                // that branch expects 0x30.
                if ((productName.Contains("8.0")) || (productName.Contains("8.2")) || (productName.Contains("9.0")) || (productName.Contains("9.3")) || (productName.Contains("10")) || (productName.Contains(Strings.GetString(25258))))
                {
                    if (keySwtPos == RUN && keySwtStat == 0x11)
                        return KeySwitchPos.Run;
                    else if (keySwtPos == RUN && keySwtStat == 0x31)
                        return KeySwitchPos.RemoteRun;
                    else if (keySwtPos == PROGRAM && keySwtStat == 0x21)
                        return KeySwitchPos.Prog;
                    else if (keySwtPos == PROGRAM && keySwtStat == 0x31)
                        return KeySwitchPos.RemoteProg;
                }
                else
                {
                    if (keySwtPos == RUN && keySwtStat == 0x10)
                        return KeySwitchPos.Run;
                    else if (keySwtPos == RUN && keySwtStat == 0x30)
                        return KeySwitchPos.RemoteRun;
                    else if (keySwtPos == PROGRAM && keySwtStat == 0x20)
                        return KeySwitchPos.Prog;
                    else if (keySwtPos == PROGRAM && keySwtStat == 0x30)
                        return KeySwitchPos.RemoteProg;
                }

                // Any combination not listed in the active branch, including a position that is
                // neither RUN nor PROGRAM, falls through to Unknown.
                return KeySwitchPos.Unknown;
            }
        }

        /// <summary>
        /// Gets a value representing the 32-bit serial number of a product.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // The serial is rendered from the machine's byte order, not numerically: on a
                // little-endian host the value 0x12345678 becomes bytes 78-56-34-12 and then the
                // string "78563412".
                return BitConverter.ToString(BitConverter.GetBytes(serialNumber)).Replace("-", "");
            }
        }

        /// <summary>
        /// Gets or sets the controller connection path.
        /// </summary>
        /// <remarks>"A/192.168.0.55" = Controller IP Address 192.168.0.55 in slot A of a CompactLogix, 
        /// "2/192.168.0.2/1/0"  = 1756-ENBT in rack 2, slot 1
        /// </remarks>
        public string RoutePath
        {
            // Stored unparsed; SpecParser.ParseEntries converts it into a byte path and size at
            // the start of every read, so a bad route surfaces only when a download runs.
            get { return connection_path; }
            set { connection_path = value; }
        }

        /// <summary>
        /// Set by InternalGrantLicense and checked at the start of both download methods.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ComponentLicense licensedComponent = null;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool licenseGranted = false;

        /// <summary>
        /// True whenever programList has changed since the tree was last built; GetProgramsTreeNode
        /// clears it and the download methods set it again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool needToBuildDisplayList = true;

        /// <summary>
        /// Validates the license through LicenseManager with ProductLicenseProvider and records the
        /// outcome in licensedComponent and licenseGranted; every failure leaves by throwing a
        /// LicenseException.
        /// </summary>
        private void InternalGrantLicense()
        {
            try
            {
                licensedComponent = (ComponentLicense)LicenseManager.Validate(typeof(LogixDevice), this);
                // Set before the trial checks; any throw below is caught and resets it to false.
                licenseGranted = true; // If control reaches here we were able to get a valid license.

                // A non-trial license is accepted immediately; expiry and start date are only
                // examined for trial licenses.
                if (licensedComponent.IsTrialLicense == false)
                    return;

                if (licensedComponent.IsExpired == true)
                    throw new LicenseException(this.GetType(), this, "Your evaluation license has expired. Please restart your application, and think about buying it :-)");

                // A trial license that is neither expired nor past its start date falls through to
                // the final throw.
                if (licensedComponent.IsStartDateReached == true)
                    return;

                throw new LicenseException(this.GetType(), this, "Unable to get a license, therefore unlicensed usage is not allowed.");
            }
            catch (LicenseException ex)
            {
                // *** The license is invalid ... log the message ... alert the user/developer, etc.
                licenseGranted = false;

                // Only messages containing these two texts are rewritten. The messages thrown
                // inside the try contain neither, so they are rethrown unchanged by the bare
                // throw.
                if (ex.Message.Contains(@"License requested for"))
                    throw new LicenseException(this.GetType(), this, "Your evaluation license has expired. Please restart your application, and think about buying it :-)");
                else if (ex.Message.Contains(@"purchased instance"))
                    throw new LicenseException(this.GetType(), this, "Unable to get a license, therefore unlicensed usage is not allowed.");
                else
                    throw;
            }
            catch (Exception)
            {
                // *** Something went wrong / couldn't find the license ... alert the user/developer ... 
                licenseGranted = false;
                // Any other failure, including a failed cast of the validated license, is replaced
                // by a generic LicenseException, so callers only ever see LicenseException from
                // this method.
                throw new LicenseException(this.GetType(), this, "Please restart your application - an internal error occured during the license creation process.");
            }
        }

        /// <summary>
        /// Index 0 always holds the controller-scope entry created by ReadDatabase; later entries
        /// are programs discovered while listing tags.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<LogixProgram> programList = new List<LogixProgram>();

        /// <summary>
        /// Created lazily by GetProgramsList and kept for the life of the instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ReadOnlyCollection<LogixProgram> roProgramList = null;

        /// <summary>
        /// Gets a read-only collection of controller programs as <see cref="LogixProgram"/> objects.
        /// </summary>
        [Browsable(false)]
        public ReadOnlyCollection<LogixProgram> Programs
        {
            // Returns the same cached read-only view on every call.
            get { return GetProgramsList(); }
        }

        /// <summary>
        /// Keyed by type code or masked template handle; it starts with the constructor's fixed
        /// entries and grows as templates are downloaded, and it is never cleared, so templates
        /// fetched by an earlier download are not requested again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<ushort, BlockRecord> classDefintions = new Dictionary<ushort, BlockRecord>();
        /// <summary>
        /// Placeholder root; GetProgramsTreeNode replaces it on the first build.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TreeNode<LogixProgram> treeNodeProgramList = new TreeNode<LogixProgram>("Tags", null);
        /// <summary>
        /// Default route used when the parameterless constructor is called.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string connection_path = @"1,0";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int timeoutConnect = 2500;

        /// <summary>
        /// Gets or sets the timeout in milliseconds for establishing the CIP connection each requested operation.
        /// </summary>
        [Browsable(false)]
        public int TimeoutConnect
        {
            get { return timeoutConnect; }
            set { timeoutConnect = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int timeoutTransaction = 250;

        /// <summary>
        /// Gets or sets the timeout in milliseconds for a response to each CIP request.
        /// </summary>
        [Browsable(false)]
        public int TimeoutTransaction
        {
            get { return timeoutTransaction; }
            set { timeoutTransaction = value; }
        }
        #endregion

        #region Index...

        #region DownloadDatabase...

        /// <summary>
        /// Download the database from the controller and store in the current instance.
        /// <para>This function is not thread safe.</para>
        /// </summary>
        public void DownloadDatabase()
        {
            // The three license checks run before any network activity, in the order null license,
            // not granted, trial expired.
            if (licensedComponent == null)
                throw new LicenseException(typeof(LogixDevice), this, "Requires license");

            if (licenseGranted == false)
                throw new LicenseException(GetType(), this, "License not granted");

            if ((licensedComponent.IsTrialLicense == true) && (licensedComponent.IsExpired == true))
                throw new LicenseException(GetType(), this, "Trial license expired");

            #region Open session...
            // A new session and transport are created for each call, replacing any previous ones;
            // messageHelper keeps pointing at this session after it is disposed.
            session = new DeviceConnection(this);
            messageHelper = new CommandTransport(session);
            try
            {
                session.Open();
                ReadDatabase();
            }
            catch (Exception ex)
            {
                // Open or read failures dispose the session and rethrow as ApplicationException
                // carrying only the original message, so the caller loses the original exception
                // type.
                session.Dispose();
                throw new ApplicationException(@"Error: " + ex.Message);
            }
            #endregion

            // Programs is a view over programList, so this loop sees every program ReadDatabase
            // just added, including controller scope at index 0.
            foreach (LogixProgram prog in Programs)
            {
                for (int i = 0; i < prog.SortedTags.Count; ++i)
                {
                    FileRecord tag = prog.SortedTags[i];
                    // Only flagged tags whose type code is not yet known trigger a download; tags
                    // of an already-known or just-downloaded type are skipped, so each template is
                    // fetched once per instance.
                    if ((tag.IsFlagged == true) && (!classDefintions.ContainsKey(tag.TypeCode)))
                    {
                        try
                        {
                            // The tag's Flags, not its TypeCode, are passed;
                            // DownloadTemplateDefinition masks them to the lower 12 bits to form
                            // the template handle.
                            DownloadTemplateDefinition(tag.Flags);
                        }
                        catch (Exception ex)
                        {
                            session.Dispose();
                            throw new ApplicationException(ex.Message);
                        }
                    }
                }
                // Runs only after every template the program's tags need has been added, so
                // SetDataTypes receives a complete dictionary.
                prog.ResetCache();
                prog.SetDataTypes(classDefintions);
            }

            // Marks the tree stale so the next GetProgramsTreeNode call rebuilds it from the new
            // program list.
            needToBuildDisplayList = true;
            session.Dispose();
        }

        /// <summary>
        /// Download the database from the controller and store in the current instance.
        /// <para>This function is not thread safe.</para>
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
        public async Task DownloadDatabaseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same sequence as DownloadDatabase, but each controller exchange is awaited with the
            // caller's cancellation token.
            if (licensedComponent == null)
                throw new LicenseException(typeof(LogixDevice), this, Strings.GetString(2829));

            if (licenseGranted == false)
                throw new LicenseException(GetType(), this, Strings.GetString(2934));

            if ((licensedComponent.IsTrialLicense == true) && (licensedComponent.IsExpired == true))
                throw new LicenseException(GetType(), this, Strings.GetString(2121));

            #region Open session...
            session = new DeviceConnection(this);
            messageHelper = new CommandTransport(session);
            try
            {
                await session.OpenAsync(cancellationToken).ConfigureAwait(false);
                await ReadDatabaseAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                session.Dispose();
                throw;
            }
            catch (Exception ex)
            {
                session.Dispose();
                throw new ApplicationException(Strings.GetString(3588) + ex.Message);
            }
            #endregion

            foreach (LogixProgram prog in Programs)
            {
                // Unlike the synchronous version, exceptions from template downloads here,
                // including cancellation, are wrapped in ApplicationException after the session is
                // disposed.
                foreach (FileRecord tag in prog.SortedTags)
                {
                    if ((tag.IsFlagged == true) && (!classDefintions.ContainsKey(tag.TypeCode)))
                    {
                        try
                        {
                            await DownloadTemplateDefinitionAsync(tag.Flags, cancellationToken).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            session.Dispose();
                            throw new ApplicationException(ex.Message);
                        }
                    }
                }
                prog.ResetCache();
                prog.SetDataTypes(classDefintions);
            }

            needToBuildDisplayList = true;
            session.Dispose();
        }

        /// <summary>
        /// Fills programList and the identity fields using the transport set up by
        /// DownloadDatabase; calling it without an open messageHelper fails. The method makes one
        /// name request, one identity request, and then one paged tag listing per program.
        /// </summary>
        internal void ReadDatabase()
        {
            // Clearing the list in place keeps the read-only view from GetProgramsList valid,
            // because that view wraps this same list.
            programList.Clear();
            // Index 0 represents controller scope; its listing requests carry no program name.
            programList.Add(new LogixProgram(Strings.GetString(6521)));

            #region Interrogate controller...
            byte[] path;
            byte size;
            try
            {
                // The route is parsed again for each read; a parse failure is rewrapped so its
                // message is prefixed.
                SpecParser.ParseEntries(connection_path, out path, out size);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(Strings.GetString(7935) + ex.Message);
            }

            RawResponse response;

            #region Interrogate controller - Name...
            TargetedActionPacket get_name = new TargetedActionPacket(ActionKind.GET_ATTRIBUTE_SINGLE, 0x0064, 0x0001, 0x0000);
            // The two reads below are identical in form and differ only in the class argument
            // passed to TargetedActionPacket; a reply that is neither positive nor accepted raises
            // the extended status when the answer was negative, otherwise the general status.
            response = messageHelper.SendReceive(7, 233, get_name.Length, get_name.ToArray(), size, path);

            StatusPacketReader reply = new StatusPacketReader(response);
            if (!reply.IsSendAnsweredPositive)
                if (reply.IsSendAnsweredNegative)
                    throw new ApplicationException(Strings.GetString(7718) + reply.ExtendedStatusCode.ToString());
                else
                    throw new ApplicationException(Strings.GetString(7718) + reply.GeneralStatusCode.ToString());

            // Reply layout: a 16-bit length at offset 4 followed by that many UTF-8 bytes from
            // offset 6. Example: a length of 8 reads bytes 6 through 13.
            ushort cpnamelen = BitConverter.ToUInt16(reply.ReturnData, 4);
            cpname = System.Text.Encoding.UTF8.GetString(reply.ReturnData, 6, cpnamelen);
            #endregion

            #region Interrogate controller - Identity...
            TargetedActionPacket get_attrs = new TargetedActionPacket(ActionKind.GET_ATTRIBUTE_SINGLE, 0x0001, 0x0001, 0x0000);
            response = messageHelper.SendReceive(7, 233, get_attrs.Length, get_attrs.ToArray(), size, path);

            reply = new StatusPacketReader(response);
            if (!reply.IsSendAnsweredPositive)
                if (reply.IsSendAnsweredNegative)
                    throw new ApplicationException(Strings.GetString(7718) + reply.ExtendedStatusCode.ToString());
                else
                    throw new ApplicationException(Strings.GetString(7718) + reply.GeneralStatusCode.ToString());

            // Fixed offsets in the identity reply: vendor 4, type 6, code 8, firmware 10 and 11,
            // key switch 12 and 13, serial 14 to 17, then a one-byte name length at 18. Example: a
            // length of 5 takes the name from bytes 19 through 23.
            vendorId = BitConverter.ToUInt16(reply.ReturnData, 4);
            productType = BitConverter.ToUInt16(reply.ReturnData, 6);
            productCode = BitConverter.ToUInt16(reply.ReturnData, 8);
            majorFirmwareRevision = reply.ReturnData[10];
            minorFirmwareRevision = reply.ReturnData[11];
            keySwtPos = reply.ReturnData[12];
            keySwtStat = reply.ReturnData[13];
            serialNumber = BitConverter.ToUInt32(reply.ReturnData, 14);

            byte productNameLen = reply.ReturnData[18];
            productName = System.Text.Encoding.UTF8.GetString(reply.ReturnData, 19, productNameLen);
            #endregion

            // Get controller programs and local tags...
            for (int programCounter = 0, i = 0; i < programList.Count; ++i)
            {
                // programCounter and i advance together, so this is simply the current entry. The
                // loop condition re-reads programList.Count, so programs appended by case 104
                // while listing are visited in later iterations.
                LogixProgram program = programList[programCounter];

                ushort instance = 0;
                EntryListReader listTagsReply;

                // Pages through one scope's entries: each request starts at instance, and the loop
                // repeats while the reply's general status is 0x06.
                do
                {
                    ObjectInfoPacket list_tags;
                    if (programCounter == 0)
                        list_tags = new ObjectInfoPacket(instance);
                    else
                        list_tags = new ObjectInfoPacket(instance, program.Name);

                    response = messageHelper.SendReceive(7, 233, list_tags.Length, list_tags.ToArray(), size, path);

                    listTagsReply = new EntryListReader(response, classDefintions);

                    // A reply is rejected only when it is neither positive nor flagged as having
                    // more data, so a partial page is still processed.
                    if ((!listTagsReply.IsSendAnsweredPositive) && (!listTagsReply.IsMoreData))
                    {
                        if (listTagsReply.IsSendAnsweredNegative)
                            throw new ApplicationException(Strings.GetString(7718) + listTagsReply.ExtendedStatusCode.ToString());
                        else
                            throw new ApplicationException(Strings.GetString(7718) + listTagsReply.GeneralStatusCode.ToString());
                    }

                    // Fill the list of tags building a list of programs...
                    foreach (FileRecord tag in listTagsReply.Entries)
                    {
                        // Entries with the extended flag are routed by TypeCode. Code 104 adds a
                        // new program to scan later, and 105, 109 and 112 add the entry's text to
                        // the current program's name lists; any other code is ignored. Entries
                        // without the flag are stored as tag records.
                        if (tag.HasExtendedFlag)
                        {
                            switch (tag.TypeCode)
                            {
                                case 104:
                                    programList.Add(new LogixProgram(tag.text));
                                    break;
                                case 105:
                                    program.excludedNames.Add(tag.text);
                                    break;
                                case 109:
                                    program.reservedNames.Add(tag.text);
                                    break;
                                case 112:
                                    program.tagNames.Add(tag.text);
                                    break;
                            }
                        }
                        else
                        {
                            program.tagRecords.Add(tag);
                        }

                        // Keep track of the last instance queried...
                        instance = (ushort)(tag.index + 1);
                    }
                }
                while (listTagsReply.GeneralStatusCode == 0x06);

                ++programCounter;

                // Each program's listing starts again at instance 0.
                instance = 0;
            }
            #endregion
        }

        /// <summary>
        /// Asynchronous copy of ReadDatabase with the same request order, paging and routing; each
        /// exchange is awaited with the cancellation token, so cancellation can stop the scan
        /// between requests.
        /// </summary>
        internal async Task ReadDatabaseAsync(CancellationToken cancellationToken)
        {
            programList.Clear();
            // The controller-scope entry here is named with a literal string.
            programList.Add(new LogixProgram("Controller"));

            #region Interrogate controller...
            byte[] path;
            byte size;
            try
            {
                SpecParser.ParseEntries(connection_path, out path, out size);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(Strings.GetString(4601) + ex.Message);
            }

            RawResponse response;

            #region Interrogate controller - Name...
            TargetedActionPacket get_name = new TargetedActionPacket(ActionKind.GET_ATTRIBUTE_SINGLE, 0x0064, 0x0001, 0x0000);
            response = await messageHelper.SendReceiveAsync(7, 233, get_name.Length, get_name.ToArray(), size, path, cancellationToken).ConfigureAwait(false);

            StatusPacketReader reply = new StatusPacketReader(response);
            if (!reply.IsSendAnsweredPositive)
                if (reply.IsSendAnsweredNegative)
                    throw new ApplicationException(Strings.GetString(4384) + reply.ExtendedStatusCode.ToString());
                else
                    throw new ApplicationException(Strings.GetString(4384) + reply.GeneralStatusCode.ToString());

            ushort cpnamelen = BitConverter.ToUInt16(reply.ReturnData, 4);
            cpname = System.Text.Encoding.UTF8.GetString(reply.ReturnData, 6, cpnamelen);
            #endregion

            #region Interrogate controller - Identity...
            TargetedActionPacket get_attrs = new TargetedActionPacket(ActionKind.GET_ATTRIBUTE_SINGLE, 0x0001, 0x0001, 0x0000);
            response = await messageHelper.SendReceiveAsync(7, 233, get_attrs.Length, get_attrs.ToArray(), size, path, cancellationToken).ConfigureAwait(false);

            reply = new StatusPacketReader(response);
            if (!reply.IsSendAnsweredPositive)
                if (reply.IsSendAnsweredNegative)
                    throw new ApplicationException(Strings.GetString(4384) + reply.ExtendedStatusCode.ToString());
                else
                    throw new ApplicationException(Strings.GetString(4384) + reply.GeneralStatusCode.ToString());

            vendorId = BitConverter.ToUInt16(reply.ReturnData, 4);
            productType = BitConverter.ToUInt16(reply.ReturnData, 6);
            productCode = BitConverter.ToUInt16(reply.ReturnData, 8);
            majorFirmwareRevision = reply.ReturnData[10];
            minorFirmwareRevision = reply.ReturnData[11];
            keySwtPos = reply.ReturnData[12];
            keySwtStat = reply.ReturnData[13];
            serialNumber = BitConverter.ToUInt32(reply.ReturnData, 14);

            byte productNameLen = reply.ReturnData[18];
            productName = System.Text.Encoding.UTF8.GetString(reply.ReturnData, 19, productNameLen);
            #endregion

            // Get controller programs and local tags...
            for (int programCounter = 0, i = 0; i < programList.Count; ++i)
            {
                LogixProgram program = programList[programCounter];

                ushort instance = 0;
                EntryListReader listTagsReply;

                do
                {
                    ObjectInfoPacket list_tags;
                    if (programCounter == 0)
                        list_tags = new ObjectInfoPacket(instance);
                    else
                        list_tags = new ObjectInfoPacket(instance, program.Name);

                    response = await messageHelper.SendReceiveAsync(7, 233, list_tags.Length, list_tags.ToArray(), size, path, cancellationToken).ConfigureAwait(false);

                    listTagsReply = new EntryListReader(response, classDefintions);

                    if ((!listTagsReply.IsSendAnsweredPositive) && (!listTagsReply.IsMoreData))
                    {
                        if (listTagsReply.IsSendAnsweredNegative)
                            throw new ApplicationException(Strings.GetString(4384) + listTagsReply.ExtendedStatusCode.ToString());
                        else
                            throw new ApplicationException(Strings.GetString(4384) + listTagsReply.GeneralStatusCode.ToString());
                    }

                    // Fill the list of tags building a list of programs...
                    foreach (FileRecord tag in listTagsReply.Entries)
                    {
                        if (tag.HasExtendedFlag)
                        {
                            switch (tag.TypeCode)
                            {
                                case 104:
                                    programList.Add(new LogixProgram(tag.text));
                                    break;
                                case 105:
                                    program.excludedNames.Add(tag.text);
                                    break;
                                case 109:
                                    program.reservedNames.Add(tag.text);
                                    break;
                                case 112:
                                    program.tagNames.Add(tag.text);
                                    break;
                            }
                        }
                        else
                        {
                            program.tagRecords.Add(tag);
                        }

                        // Keep track of the last instance queried...
                        instance = (ushort)(tag.Index + 1);
                    }
                }
                while (listTagsReply.GeneralStatusCode == 0x06);

                ++programCounter;

                instance = 0;
            }
            #endregion
        }

        #endregion

        #region GetProgramsList...

        /// <summary>
        /// Gets the read only collection of programs within this controller a <see cref="ReadOnlyCollection{LogixProgram}"/> implementation.
        /// </summary>
        /// <returns>The read-only collection of programs of type <see cref="ReadOnlyCollection{LogixProgram}"/></returns>
        public ReadOnlyCollection<LogixProgram> GetProgramsList()
        {
            // The wrapper is created once. Because ReadOnlyCollection wraps rather than copies the
            // list, later changes to programList show through the same object.
            if (roProgramList == null)
            {
                roProgramList = new ReadOnlyCollection<LogixProgram>(programList);
            }

            return roProgramList;
        }

        #endregion

        #region GetProgramsTreeNode...

        /// <summary>
        /// Gets the controller program collection as a ProTreeView program collection.
        /// </summary>
        /// <returns>The programs collection as a ProTreeView program collection.</returns>
        public TreeNode<LogixProgram> GetProgramsTreeNode()
        {
            // The tree is rebuilt only when a download has marked it stale; otherwise the cached
            // tree is returned unchanged.
            if (needToBuildDisplayList == true)
            {
                treeNodeProgramList = new TreeNode<LogixProgram>(@"Programs", null);

                if (programList.Count >= 1)
                {
                    // The controller-scope entry at index 0 is shown under its own node.
                    treeNodeProgramList.AddNode(@"Aliases", programList[0]);
                }

                if (programList.Count >= 2)
                {
                    TreeNode<LogixProgram> programs = treeNodeProgramList.AddNode(@"Programs", null);

                    for (int i = 1; i < programList.Count; ++i)
                    {
                        LogixProgram prog = programList[i];

                        // Display names drop everything up to the first colon. Example:
                        // "Program:MainProgram" becomes "MainProgram"; a name without a colon
                        // gives IndexOf -1, so Substring(0) keeps it whole.
                        int pos = prog.Name.IndexOf(':');

                        string name = prog.Name.Substring(pos + 1);

                        programs.AddNode(name, prog);
                    }

                    // The children are copied into an array, the node is cleared, and each child
                    // is added back by name and value in the same order, so the node ends up with
                    // fresh child nodes carrying the same names and programs.
                    TreeNode<LogixProgram> nodes = programs;
                    TreeNode<LogixProgram>[] whatChildrenHas = new TreeNode<LogixProgram>[nodes.Nodes.Count];
                    nodes.Nodes.CopyTo(whatChildrenHas, 0);
                    nodes.ClearNodes();
                    foreach (TreeNode<LogixProgram> node in whatChildrenHas)
                        nodes.AddNode(node.Name, node.Value);
                }

                needToBuildDisplayList = false;
            }

            return treeNodeProgramList;
        }

        #endregion

        #region DownloadTemplateDefinition...

        /// <summary>
        /// Downloads one structure template and any nested templates it refers to, adding each to
        /// classDefintions. It needs the transport created by a download, so it fails while
        /// messageHelper is null.
        /// </summary>
        private void DownloadTemplateDefinition(ushort handle)
        {
            if (messageHelper == null)
                throw new ApplicationException("Invalid use of internal structures.");

            // Only the lower 12 bits form the template handle. Example: a handle of 0x8FCE becomes
            // 0x0FCE, and that masked value is the dictionary key.
            ushort tplHandle = (ushort)((handle & 0x0fff));

            SkillCastPacket read_template = new SkillCastPacket(tplHandle);

            byte[] path;
            byte size;
            RawResponse response;

            #region Interrogate controller for template...
            try
            {
                SpecParser.ParseEntries(connection_path, out path, out size);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(Strings.GetString(7656) + ex.Message);
            }

            // The first request reads the template header; its reply supplies the version, the
            // byte length of the field definitions and the packed flag.
            response = messageHelper.SendReceive(7, 233, read_template.Length, read_template.ToArray(), size, path);

            StatusPacketReader reply = new StatusPacketReader(response);
            if (!reply.IsSendAnsweredPositive && !reply.IsMoreData)
                if (reply.IsSendAnsweredNegative)
                    throw new ApplicationException(Strings.GetString(7443) + reply.ExtendedStatusCode.ToString());
                else
                    throw new ApplicationException(Strings.GetString(7443) + reply.GeneralStatusCode.ToString());
            #endregion

            ImageHeader header = new ImageHeader(reply.ReturnData);

            // A header with MinorVersion 0 is treated as a missing template.
            if (header.MinorVersion < 1)
                throw new ApplicationException(@"Not Found Error");

            // Sizes the buffer that the following reads fill; the chunk checks keep every copy
            // inside it.
            ushort structlength = header.DataOffset;
            byte[] fieldDef = new Byte[structlength];

            ushort index = 0;
            ushort rem = structlength;
            AuthPacketReader template_reply;
            do
            {
                // Each request asks for the bytes still missing, starting at the current offset.
                rem = (ushort)(structlength - index);

                ChannelRequestPacket read_fields = new ChannelRequestPacket(tplHandle, rem, index);

                response = messageHelper.SendReceive(7, 233, read_fields.Length, read_fields.ToArray(), size, path);

                template_reply = new AuthPacketReader(response);
                if (!template_reply.IsSendAnsweredPositive && !template_reply.IsMoreData)
                    if (template_reply.IsSendAnsweredNegative)
                        throw new ApplicationException(Strings.GetString(4667) + template_reply.ExtendedStatusCode.ToString());
                    else
                        throw new ApplicationException(Strings.GetString(7443) + template_reply.GeneralStatusCode.ToString());

                // Example with structlength 300: a 244-byte reply gives a 240-byte chunk at offset
                // 0, the next request asks for 60 bytes from 240, and a 64-byte reply with no
                // more-data flag completes the buffer.
                int chunkLength = GetTemplateChunkLength(template_reply, structlength, index);
                // Field data starts 4 bytes into each reply's ReturnData.
                Buffer.BlockCopy(template_reply.ReturnData, 4, fieldDef, index, chunkLength);
                index += (ushort)chunkLength;
            }
            while (template_reply.IsMoreData); // Loop if there were too many fields to download in one reply...

            // The original handle, with its upper bits, is passed to BlockRecord, while the masked
            // value is used as the key.
            BlockRecord classDef = new BlockRecord(fieldDef, header.MinorVersion, handle, header.IsPacked);

            // The entry is added before the fields are walked, so a field whose TypeCode equals
            // this handle is found as already present and not fetched again. Dictionary.Add throws
            // if the key already exists.
            classDefintions.Add(tplHandle, classDef);

            foreach (TableEntry field in classDef.Blocks)
            {
                // Each unknown field type is fetched depth-first through its Flags, so on return
                // every field type of this template has been resolved.
                if (!classDefintions.ContainsKey(field.TypeCode))
                {
                    DownloadTemplateDefinition(field.Flags);
                }
            }
        }

        #endregion
        
        #region DownloadTemplateDefinitionAsync...

        /// <summary>
        /// Returns the number of field bytes in one reply, which is the reply length minus its
        /// 4-byte prefix, and rejects replies that cannot be copied safely.
        /// </summary>
        private static int GetTemplateChunkLength(AuthPacketReader templateReply, ushort structLength, ushort index)
        {
            byte[] data = templateReply.ReturnData;
            int chunkLength = (data == null) ? -1 : data.Length - 4;

            // Throws on a missing or shorter-than-4 reply, on a chunk larger than the space left
            // in the buffer, and on an empty chunk that still claims more data. Without that last
            // check the download loop could repeat forever without advancing.
            if (chunkLength < 0 || chunkLength > structLength - index || (chunkLength == 0 && templateReply.IsMoreData))
                throw new ApplicationException(@"Invalid template data received.");

            return chunkLength;
        }

        /// <summary>
        /// Asynchronous copy of DownloadTemplateDefinition: same masking, header check, chunked
        /// reads, validation through GetTemplateChunkLength and depth-first recursion, with each
        /// exchange awaited using the cancellation token.
        /// </summary>
        private async Task DownloadTemplateDefinitionAsync(ushort handle, CancellationToken cancellationToken)
        {
            if (messageHelper == null)
                throw new ApplicationException(Strings.GetString(589));

            ushort tplHandle = (ushort)((handle & 0x0fff));

            SkillCastPacket read_template = new SkillCastPacket(tplHandle);

            byte[] path;
            byte size;
            RawResponse response;

            #region Interrogate controller for template...
            try
            {
                SpecParser.ParseEntries(connection_path, out path, out size);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(Strings.GetString(639) + ex.Message);
            }

            response = await messageHelper.SendReceiveAsync(7, 233, read_template.Length, read_template.ToArray(), size, path, cancellationToken).ConfigureAwait(false);

            StatusPacketReader reply = new StatusPacketReader(response);
            if (!reply.IsSendAnsweredPositive && !reply.IsMoreData)
                if (reply.IsSendAnsweredNegative)
                    throw new ApplicationException(Strings.GetString(934) + reply.ExtendedStatusCode.ToString());
                else
                    throw new ApplicationException(Strings.GetString(934) + reply.GeneralStatusCode.ToString());
            #endregion

            ImageHeader header = new ImageHeader(reply.ReturnData);

            if (header.MinorVersion < 1)
                throw new ApplicationException(Strings.GetString(984));

            ushort structlength = header.DataOffset;
            byte[] fieldDef = new Byte[structlength];

            ushort index = 0;
            ushort rem = structlength;
            AuthPacketReader template_reply;
            do
            {
                rem = (ushort)(structlength - index);

                ChannelRequestPacket read_fields = new ChannelRequestPacket(tplHandle, rem, index);

                response = await messageHelper.SendReceiveAsync(7, 233, read_fields.Length, read_fields.ToArray(), size, path, cancellationToken).ConfigureAwait(false);

                template_reply = new AuthPacketReader(response);
                if (!template_reply.IsSendAnsweredPositive && !template_reply.IsMoreData)
                    if (template_reply.IsSendAnsweredNegative)
                        throw new ApplicationException(Strings.GetString(817) + template_reply.ExtendedStatusCode.ToString());
                    else
                        throw new ApplicationException(Strings.GetString(934) + template_reply.GeneralStatusCode.ToString());

                int chunkLength = GetTemplateChunkLength(template_reply, structlength, index);
                Buffer.BlockCopy(template_reply.ReturnData, 4, fieldDef, index, chunkLength);
                index += (ushort)chunkLength;
            }
            while (template_reply.IsMoreData); // Loop if there were too many fields to download in one reply...

            // As in the synchronous version, the unmasked handle goes to BlockRecord and the
            // masked one becomes the key.
            BlockRecord classDef = new BlockRecord(fieldDef, header.MinorVersion, handle, header.IsPacked);

            classDefintions.Add(tplHandle, classDef);

            foreach (TableEntry field in classDef.Blocks)
            {
                if (!classDefintions.ContainsKey(field.TypeCode))
                {
                    // Nested templates are awaited one at a time, so the dictionary is never
                    // modified concurrently by this recursion.
                    await DownloadTemplateDefinitionAsync(field.Flags, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        #endregion

        #endregion
    }
}
