/*
 * Collects facts about the local Windows machine and writes diagnostic dumps of it to a Logger.
 * The constructor runs CollectLocalComputerInfo once. That method reads the domain, the logged-on
 * user and domain membership from the WMI class Win32_ComputerSystem, then the identity of the
 * running process. Only when the machine is in a domain does it call GetDomainInfo, which asks
 * Netapi32 DsGetDcName for the domain controller and copies the native result into
 * DOMAIN_CONTROLLER_INFO. The static helpers need no instance: DumpSystemInfo logs every non-null
 * Win32_ComputerSystem property, the OS string built by GetOSInfo and the samples from
 * DumpDateTimeFormats. GetOSInfo prefers WMI Win32_OperatingSystem data and falls back to
 * Environment-based legacy methods for the caption, service pack and bitness.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Management;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;

namespace SystemUtilities
{
    /// <summary>
    /// Instance properties hold values gathered once in the constructor and are never refreshed,
    /// while the static methods query the system again on every call.
    /// </summary>
    public class SystemInfo
    {
        #region Netapi32.dll
        //
        // Help from PInvoke.net
        //

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DOMAIN_CONTROLLER_INFO
        {
             /// <summary>
             /// Field order and types must match the native structure returned by DsGetDcName,
             /// because GetDomainInfo copies it with Marshal.PtrToStructure under sequential
             /// layout; reordering, adding or removing a field shifts every later value out of
             /// place.
             /// </summary>
             [MarshalAs(UnmanagedType.LPTStr)]
             public string	domainControllerName = "";
             [MarshalAs(UnmanagedType.LPTStr)]
             public string	domainControllerAddress = "";
             	    /// <summary>
             	    /// Unsigned 32-bit code that says how domainControllerAddress is written; kept
             	    /// as uint so its width matches the native field.
             	    /// </summary>
             	    public uint		domainControllerAddressType = 0;
             	    /// <summary>
             	    /// Embedded by value as 16 bytes, so it takes up space inline between the
             	    /// address type and the domain name pointer.
             	    /// </summary>
             	    public System.Guid	domainGuid;
             [MarshalAs(UnmanagedType.LPTStr)]
             public string	domainName = "";
             [MarshalAs(UnmanagedType.LPTStr)]
             public string	dnsForestName = "";
             /// <summary>
             /// Bit flags describing the controller that was found; they are copied as a raw uint
             /// and not decoded anywhere here.
             /// </summary>
             public uint		flags = 0;
             [MarshalAs(UnmanagedType.LPTStr)]
             public string	dcSiteName = "";
             [MarshalAs(UnmanagedType.LPTStr)]
             public string	clientSiteName = "";
        };

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/netmgmt/netmgmt/getdcname.asp
        public enum	DSGETDCNAME_FLAGS : uint
        {
            /// <summary>
            /// Values are single bits meant to be combined with |; GetDomainInfo ORs three of them
            /// and converts the result to uint for the native Flags argument.
            /// </summary>
            DS_FORCE_REDISCOVERY		    = 0x00000001u,
            DS_DIRECTORY_SERVICE_REQUIRED       = 0x00000010u,
            DS_DIRECTORY_SERVICE_PREFERRED      = 0x00000020u,
            DS_GC_SERVER_REQUIRED               = 0x00000040u,
            DS_PDC_REQUIRED			    = 0x00000080u,
            DS_BACKGROUND_ONLY			    = 0x00000100u,
            DS_IP_REQUIRED                      = 0x00000200u,
            DS_KDC_REQUIRED                     = 0x00000400u,
            DS_TIMESERV_REQUIRED                = 0x00000800u,
            DS_WRITABLE_REQUIRED                = 0x00001000u,
            DS_GOOD_TIMESERV_PREFERRED          = 0x00002000u,
            DS_AVOID_SELF			    = 0x00004000u,
            DS_ONLY_LDAP_NEEDED		    = 0x00008000u,
            DS_IS_FLAT_NAME			    = 0x00010000u,
            DS_IS_DNS_NAME			    = 0x00020000u,
            /// <summary>
            /// The two top flags occupy bits 30 and 31, which is why the enum is based on uint and
            /// uses the u suffix: 0x80000000 does not fit in a signed int.
            /// </summary>
            DS_RETURN_DNS_NAME                  = 0x40000000u, // From PInvoke.net
            DS_RETURN_FLAT_NAME                 = 0x80000000u  // From PInvoke.net
        }

        /// <summary>
        /// Returns 0 on success and writes a pointer to a buffer that the system allocates; that
        /// buffer must be released with NetApiBufferFree, which GetDomainInfo does in its finally
        /// block.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern  int    DsGetDcName([MarshalAs(UnmanagedType.LPTStr)] string ComputerName,
                                          [MarshalAs(UnmanagedType.LPTStr)] string DomainName,
                                          [In] int DomainGuid,
                                          [MarshalAs(UnmanagedType.LPTStr)] string SiteName,
                                          uint Flags,
                                          out IntPtr pDOMAIN_CONTROLLER_INFO);

        /// <summary>
        /// Releases buffers allocated by Netapi32 calls such as DsGetDcName; the pointer must not
        /// be read after this call.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern  int		NetApiBufferFree(IntPtr Buffer);

        #endregion

        /// <summary>
        /// Set from the WMI PartOfDomain value in CollectLocalComputerInfo, and decides whether
        /// domain controller lookup runs at all.
        /// </summary>
        private bool                       m_isMachineInDomain = false;
        // Domain info.
        // Will be retrieved if m_isMachineInDomain is 'true'
        DOMAIN_CONTROLLER_INFO             m_DCInfo = null;
        /// <summary>
        /// Additional information about domain controller.
        /// May be null or empty
        /// </summary>
        public DOMAIN_CONTROLLER_INFO domainControllerInfo { get { return m_DCInfo; }}

        /// <summary>
        /// Filled from the WMI Domain property and passed as the DomainName argument to
        /// DsGetDcName, so it must be set before GetDomainInfo runs.
        /// </summary>
        private string                     m_currentDomain = "";
        /// <summary>
        /// Name of the domain the machine currently in.
        /// May be empty or return the local machine name if the machine is not in the domain
        /// </summary>
        public string currentDomain { get { return m_currentDomain; } }

        /// <summary>
        /// Logged-on user from WMI; Convert.ToString turns a missing value into an empty string, so
        /// this field is never null after construction.
        /// </summary>
        private string                     m_userName = "";

        /// <summary>
        /// If the machine is in an Active Directory domain
        /// </summary>
        public bool isMachineInDomain { get { return m_isMachineInDomain; } }

        /// <summary>
        /// Full identity name of the process, typically in Domain\User form, taken from
        /// WindowsIdentity rather than from WMI.
        /// </summary>
        private string                     m_runAsUserName = "";
        /// <summary>
        /// Part of m_runAsUserName after the last backslash, or the whole name when there is no
        /// backslash.
        /// </summary>
        private string                     m_runAsUserNameOnly = "";
        /// <summary>
        /// Get user name of the running process Domain\User
        /// </summary>
        public string runAsUserName { get { return m_runAsUserName; } }
        /// <summary>
        /// Get only user name of the running process. Domain info will by cut off
        /// </summary>
        public string runAsUserNameOnly { get { return m_runAsUserNameOnly; } }

        /// <summary>
        /// Construction does blocking WMI queries and, for domain members, a network lookup for a
        /// domain controller; exceptions from these calls propagate out of the constructor.
        /// </summary>
        public SystemInfo()
        {
            // All instance fields are filled here, so every property reads a value captured at
            // construction time.
            CollectLocalComputerInfo();
        }

        /// <summary>
        /// The domain fields must be filled before GetDomainInfo runs, because it reads
        /// m_currentDomain and is called only when m_isMachineInDomain is true.
        /// </summary>
        private void CollectLocalComputerInfo()
        {
            // Standard WMI namespace that holds the Win32_ComputerSystem class.
            string strScope = @"root\cimv2";
            string strQuery = "select * from Win32_ComputerSystem";

            ManagementScope scope = new ManagementScope(strScope);
            SelectQuery query = new SelectQuery(strQuery);
            // The searcher runs the query only when Get is called on the next line.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            // Each returned ManagementObject is one Win32_ComputerSystem instance.
            ManagementObjectCollection result = searcher.Get();

            // Each instance overwrites the three fields, so if several instances were returned,
            // the last one would win.
            foreach (ManagementObject mo in result)
            {
                // Domain is read with ToString and PartOfDomain with a direct bool cast, so both
                // values must be present; only UserName goes through Convert.ToString, which maps
                // null to an empty string.
                m_currentDomain = mo.GetPropertyValue("Domain").ToString();
                m_userName      = Convert.ToString(mo["UserName"]);

                m_isMachineInDomain = (bool)mo.GetPropertyValue("PartOfDomain");
            }
            // Disposes the WMI collection and searcher once the values have been copied out into
            // fields.
            result.Dispose();
            searcher.Dispose();

            {
                // This is the account the process runs under, which can differ from the
                // interactive user stored in m_userName.
                m_runAsUserName = WindowsIdentity.GetCurrent().Name;

                // Remove Domain name, if exists
                m_runAsUserNameOnly = m_runAsUserName;
                // Worked example: "CORP\alice" splits into "CORP" and "alice", and the last part
                // "alice" is kept; "alice" with no backslash splits into one part and is kept
                // unchanged.
                char[] separators = new char[] {'\\'};
                string[] userNameParts = m_runAsUserName.Split( separators );
                if ( userNameParts.Length > 0 ) {
                    m_runAsUserNameOnly = userNameParts[userNameParts.Length - 1];
                }
            }

            // Domain controller lookup is skipped for workgroup machines, so domainControllerInfo
            // stays null there; the check must come after the WMI loop that sets both the flag and
            // m_currentDomain.
            if ( m_isMachineInDomain ) 
            {
                // Try get additional information about domain controller
                m_DCInfo = GetDomainInfo();
            }
        }

        //
        // Dumps System information to log specified
        //
        public static void DumpSystemInfo(Logger logger)
        {
            // A null logger makes the method return at once without querying anything.
            if ( logger == null ) return;

            // Any exception is logged at fatal level rather than rethrown, and the finally block
            // always writes the end banner, so a failed dump still closes its section in the log.
            try
            {
                // Same namespace and query as CollectLocalComputerInfo, but run fresh, so the dump
                // shows current values rather than those captured by an instance.
                string strScope = @"root\cimv2";
                string strQuery = "select * from Win32_ComputerSystem";

                ManagementScope scope = new ManagementScope(strScope);
                SelectQuery query = new SelectQuery(strQuery);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection result = searcher.Get();

                // The blank line and banner come before the OS and date sections, so the log reads
                // as banner, OS version, date formats, then one line per computer-system property.
                logger.WriteToLog(LogLevel.LL_INFO, "");
                logger.WriteToLog(LogLevel.LL_INFO, "================= Begin of the system information dump =================");
                // GetOSInfo catches its own WMI errors and falls back to legacy values, so this
                // line rarely triggers the outer catch.
                logger.WriteToLog(LogLevel.LL_INFO, "OS Version: " + GetOSInfo());

                logger.WriteToLog(LogLevel.LL_INFO, "Current Date and Time Formats: ");
                // DumpDateTimeFormats has its own try/catch, so a formatting failure there does
                // not stop the property dump below.
                DumpDateTimeFormats(logger);
                logger.WriteToLog(LogLevel.LL_INFO, "");

                // Each property is logged only when its value is not null, so properties the
                // system does not report are left out instead of printed as empty; each line is
                // the property name, two tabs and the value.
                foreach (ManagementObject mo in result)
                {
                    if (mo.GetPropertyValue("AdminPasswordStatus") != null)
                    {
                        // GetPropertyValue is called twice per property, once for the null check
                        // and once for formatting.
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("AdminPasswordStatus:\t\t{0}", mo.GetPropertyValue("AdminPasswordStatus")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("AutomaticResetBootOption") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("AutomaticResetBootOption:\t\t{0}", mo.GetPropertyValue("AutomaticResetBootOption")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("AutomaticResetCapability") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("AutomaticResetCapability:\t\t{0}", mo.GetPropertyValue("AutomaticResetCapability")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("BootOptionOnLimit") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("BootOptionOnLimit:\t\t{0}", mo.GetPropertyValue("BootOptionOnLimit")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("BootOptionOnWatchDog") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("BootOptionOnWatchDog:\t\t{0}", mo.GetPropertyValue("BootOptionOnWatchDog")));
                    }

                    // BOOL
                    if (mo.GetPropertyValue("BootROMSupported") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("BootROMSupported:\t\t{0}", mo.GetPropertyValue("BootROMSupported")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("BootupState") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("BootupState:\t\t{0}", mo.GetPropertyValue("BootupState")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Caption") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Caption:\t\t{0}", mo.GetPropertyValue("Caption")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("ChassisBootupState") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("ChassisBootupState:\t\t{0}", mo.GetPropertyValue("ChassisBootupState")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("CreationClassName") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("CreationClassName:\t\t{0}", mo.GetPropertyValue("CreationClassName")));
                    }

                    // INT16 value       
                    if (mo.GetPropertyValue("CurrentTimeZone") != null)
                    {
                        // Integer offset from UTC as WMI reports it, logged as the raw number.
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("CurrentTimeZone:\t\t{0}", mo.GetPropertyValue("CurrentTimeZone")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("DaylightInEffect") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("DaylightInEffect:\t\t{0}", mo.GetPropertyValue("DaylightInEffect")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Description") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Description:\t\t{0}", mo.GetPropertyValue("Description")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Domain") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Domain:\t\t{0}", mo.GetPropertyValue("Domain")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("DomainRole") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("DomainRole:\t\t{0}", mo.GetPropertyValue("DomainRole")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("EnableDaylightSavingsTime") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("EnableDaylightSavingsTime:\t\t{0}", mo.GetPropertyValue("EnableDaylightSavingsTime")));
                    }


                    // UINT16
                    if (mo.GetPropertyValue("FrontPanelResetStatus") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("FrontPanelResetStatus:\t\t{0}", mo.GetPropertyValue("FrontPanelResetStatus")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("InfraredSupported") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("InfraredSupported:\t\t{0}", mo.GetPropertyValue("InfraredSupported")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("InitialLoadInfo") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("InitialLoadInfo:\t\t{0}", mo.GetPropertyValue("InitialLoadInfo")));
                    }

                    // DATETIME value, never seen 
                    if (mo.GetPropertyValue("InstallDate") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("InstallDate:\t\t{0}", mo.GetPropertyValue("InstallDate")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("KeyboardPasswordStatus") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("KeyboardPasswordStatus:\t\t{0}", mo.GetPropertyValue("KeyboardPasswordStatus")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("LastLoadInfo") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("LastLoadInfo:\t\t{0}", mo.GetPropertyValue("LastLoadInfo")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Manufacturer") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Manufacturer:\t\t{0}", mo.GetPropertyValue("Manufacturer")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Model") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Model:\t\t{0}", mo.GetPropertyValue("Model")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Name") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Name:\t\t{0}", mo.GetPropertyValue("Name")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("NameFormat") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("NameFormat:\t\t{0}", mo.GetPropertyValue("NameFormat")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("NetworkServerModeEnabled") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("NetworkServerModeEnabled:\t\t{0}", mo.GetPropertyValue("NetworkServerModeEnabled")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("PartOfDomain") != null)
                    {
                        // Same PartOfDomain value that the constructor casts to bool to set
                        // m_isMachineInDomain.
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PartOfDomain:\t\t{0}", mo.GetPropertyValue("PartOfDomain")));
                    }

                    // UINT32
                    if (mo.GetPropertyValue("PauseAfterReset") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PauseAfterReset:\t\t{0}", mo.GetPropertyValue("PauseAfterReset")));
                    }

                    // UINT16 - array
                    if (mo.GetPropertyValue("PowerManagementCapabilities") != null)
                    {
                        // Array-valued property: string.Format calls ToString on the array, so the
                        // log shows the array type name rather than its elements.
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PowerManagementCapabilities:\t\t{0}", mo.GetPropertyValue("PowerManagementCapabilities")));
                    }

                    // BOOL value
                    if (mo.GetPropertyValue("PowerManagementSupported") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PowerManagementSupported:\t\t{0}", mo.GetPropertyValue("PowerManagementSupported")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("PowerOnPasswordStatus") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PowerOnPasswordStatus:\t\t{0}", mo.GetPropertyValue("PowerOnPasswordStatus")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("PowerState") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PowerState:\t\t{0}", mo.GetPropertyValue("PowerState")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("PowerSupplyState") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PowerSupplyState:\t\t{0}", mo.GetPropertyValue("PowerSupplyState")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("PrimaryOwnerContact") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PrimaryOwnerContact:\t\t{0}", mo.GetPropertyValue("PrimaryOwnerContact")));
                    }

                    // STRING value               
                    if (mo.GetPropertyValue("PrimaryOwnerName") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("PrimaryOwnerName:\t\t{0}", mo.GetPropertyValue("PrimaryOwnerName")));
                    }

                    if (mo.GetPropertyValue("ResetCapability") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("ResetCapability:\t\t{0}", mo.GetPropertyValue("ResetCapability")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("ResetCount") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("ResetCount:\t\t{0}", mo.GetPropertyValue("ResetCount")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("ResetLimit") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("ResetLimit:\t\t{0}", mo.GetPropertyValue("ResetLimit")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Status") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Status:\t\t{0}", mo.GetPropertyValue("Status")));
                    }

                    if (mo.GetPropertyValue("SystemStartupDelay") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("SystemStartupDelay:\t\t{0}", mo.GetPropertyValue("SystemStartupDelay")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("SystemType") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("SystemType:\t\t{0}", mo.GetPropertyValue("SystemType")));
                    }

                    if (mo.GetPropertyValue("ThermalState") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("ThermalState:\t\t{0}", mo.GetPropertyValue("ThermalState")));
                    }

                    // UINT64
                    if (mo.GetPropertyValue("TotalPhysicalMemory") != null)
                    {
                        // Unsigned 64-bit byte count, logged as the raw number without unit
                        // conversion.
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("TotalPhysicalMemory:\t\t{0}", mo.GetPropertyValue("TotalPhysicalMemory")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("UserName") != null)
                    {
                        // Same UserName property that CollectLocalComputerInfo stores in
                        // m_userName.
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("UserName:\t\t{0}", mo.GetPropertyValue("UserName")));
                    }

                    // UINT16
                    if (mo.GetPropertyValue("WakeUpType") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("WakeUpType:\t\t{0}", mo.GetPropertyValue("WakeUpType")));
                    }

                    // STRING value
                    if (mo.GetPropertyValue("Workgroup") != null)
                    {
                        logger.WriteToLog(LogLevel.LL_INFO, string.Format("Workgroup:\t\t{0}", mo.GetPropertyValue("Workgroup")));
                    }
                }
                // Disposal here runs only on the success path, after every instance has been
                // logged.
                result.Dispose();
                searcher.Dispose();
            }
            catch(Exception ex)
            {
                // The exception object is passed to the logger along with the message; the caller
                // continues as if the dump had finished.
                logger.WriteToLog(LogLevel.LL_FATAL, "Error. ", ex);                    
            }
            finally
            {
                // Runs on both success and failure, marking the end of the block that began with
                // the begin banner.
                logger.WriteToLog(LogLevel.LL_INFO, "================= End of the system information dump =================");                    
            }
        }

        /// <summary>
        /// Returns a new DOMAIN_CONTROLLER_INFO on success and null when DsGetDcName reports an
        /// error; it reads m_currentDomain but does not update m_DCInfo itself.
        /// </summary>
        public DOMAIN_CONTROLLER_INFO GetDomainInfo()
        {
            DOMAIN_CONTROLLER_INFO dci = null;
            // Starts as IntPtr.Zero so the finally block has a defined value to pass even if the
            // native call fails before writing the pointer.
            IntPtr ptrDCI = IntPtr.Zero;

            try
            {
                // Empty computer and site names leave those choices to the system, the domain
                // comes from WMI, and the flags ask for DNS-style names from a controller
                // reachable by IP that runs directory services.
                int iRet = DsGetDcName( "", m_currentDomain, 0, "",
                    Convert.ToUInt32(DSGETDCNAME_FLAGS.DS_RETURN_DNS_NAME | DSGETDCNAME_FLAGS.DS_IP_REQUIRED | DSGETDCNAME_FLAGS.DS_DIRECTORY_SERVICE_REQUIRED), 
                    out ptrDCI);

                // Any nonzero return is a Win32 error code; it is not logged or thrown, and dci
                // stays null.
                if ( iRet == 0 )
                {
                    // PtrToStructure builds a managed object and copies the native strings into
                    // managed strings, so dci stays valid after the native buffer is freed below.
                    dci = (DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure( ptrDCI, typeof(DOMAIN_CONTROLLER_INFO));

                    // Remove leading "\\" chars from server name
                    dci.domainControllerAddress = dci.domainControllerAddress.Replace("\\", "");

                    // Builds a short text summary of forest, controller name and client site from
                    // the copied fields.
                    string dcInfo = "Forest : " + dci.dnsForestName + "\r\n";
                    dcInfo += "DC-Site: " + dci.domainControllerName + "\r\n";
                    dcInfo += " Client: " + dci.clientSiteName + "\r\n";
                }
            }
            finally
            {
                // Frees the Netapi32 buffer on every path, including when an exception is thrown
                // after the native call.
                NetApiBufferFree(ptrDCI);
            }

            // Null when the lookup failed; CollectLocalComputerInfo stores this value as is in
            // m_DCInfo.
            return dci;
        }

        // Get useful information about operating system
        // Windows 2000
        // Windows XP
        // Windows Vista
        // Windows 7
        // etc.
        //
        public static string GetOSInfo()
        {
            // The query is built outside the try, so only errors raised during Get and while
            // reading properties are caught below.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM  Win32_OperatingSystem");
            
            // Stays empty if WMI yields no usable caption, which later selects GetOSLegacy.
            string osCaption = ""; 

            // Zero means the architecture is not known yet; only 32 or 64 are ever assigned.
            int osArchitecture = 0; // 32 or 64 bit
        
            try
            {
                // Failures while running the query are swallowed by the outer catch, which leaves
                // the two locals at their initial values for the legacy fallbacks.
                ManagementObjectCollection result = searcher.Get();
                foreach(ManagementObject mo in result)
                {
                    // Caption
                    object oCaption = mo.GetPropertyValue("Caption");

                    // A null caption skips both the service pack and the architecture reads for
                    // that instance.
                    if (oCaption != null)
                    {
                        // remove non alphabetical characters
                        string sCaption = Regex.Replace(oCaption.ToString(), "[^A-Za-z0-9 ]", "");

                        // remove left Microsoft
                        if (sCaption.StartsWith("Microsoft"))
                            sCaption = sCaption.Substring(9);

                        // remove left Windows
                        if (sCaption.Trim().StartsWith("Windows"))
                            sCaption = sCaption.Trim().Substring(7);

                        // Worked example: "Microsoft® Windows Server® 2008" loses its
                        // non-alphanumerics to become "Microsoft Windows Server 2008", then loses
                        // "Microsoft" to give " Windows Server 2008", then after trimming loses
                        // "Windows" to give " Server 2008", and the final trim yields "Server
                        // 2008".
                        osCaption = sCaption.Trim();

                        // The service pack is appended only to a non-empty caption, so an
                        // all-symbol caption leaves osCaption empty for the legacy path.
                        if (!string.IsNullOrEmpty(osCaption))
                        {
                            object spName = null;

                            // SP Name

                            try
                            {
                                // A value such as 1 gives " Service Pack 1"; null or "0" falls
                                // back to the Environment service pack string, which may itself be
                                // empty.
                                spName = mo.GetPropertyValue("ServicePackMajorVersion");

                                if (spName != null && spName.ToString() != "0")
                                    osCaption = osCaption + " Service Pack " + spName.ToString();
                                else
                                    osCaption += GetOSServicePackLegacy();
                            }
                            catch (Exception)
                            {
                                // When the property cannot be read, the Environment-based service
                                // pack text is used instead.
                                osCaption += GetOSServicePackLegacy();
                            }
                       
                        }

                        object oArch = null;

                        try
                        {
                            // If the property cannot be read, the exception is swallowed and
                            // osArchitecture stays 0, which triggers GetOSArchitectureLegacy
                            // below.
                            oArch = mo.GetPropertyValue("OSArchitecture");

                            if (oArch != null)
                            {
                                string sArch = oArch.ToString();

                                // Any value containing "64", such as "64-bit", gives 64; every
                                // other non-null value gives 32.
                                osArchitecture = sArch.Contains("64") ? 64 : 32;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Reached only when the loop finishes without an exception.
                result.Dispose();
            }
            catch (Exception)
            {

            }
            // Runs whether or not the query succeeded, since any exception was already caught
            // above.
            searcher.Dispose();
            
            // GetOSLegacy appends its own service pack, so the legacy caption is as complete as
            // the WMI one.
            if (osCaption == "")
                osCaption = GetOSLegacy();

            if (osArchitecture == 0)
                osArchitecture = GetOSArchitectureLegacy();

            // Worked example: the caption "Microsoft Windows 7 Professional" with service pack 1
            // and architecture "64-bit" returns "7 Professional Service Pack 1 64-bit".
            return osCaption + " " + osArchitecture.ToString() + "-bit";
        }

        // Get operating system version value (legacy method).
        private static string GetOSLegacy()
        {
            // Version data comes from Environment.OSVersion instead of WMI, so this path works
            // when WMI queries fail.
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;

            // Variable to hold our return value
            string OSName = "";
            // Platforms other than Win32Windows and Win32NT leave OSName empty.
            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    // On the Win32Windows platform only minor versions 0, 10 and 90 are named; any
                    // other minor version gives an empty result.
                    switch (vs.Minor)
                    {
                        case 0:
                            OSName = "95";
                            break;
                        case 10:
                            // Minor version 10 gives "98" unless the revision text equals "2222A",
                            // which gives "98SE".
                            switch (vs.Revision.ToString())
                            {
                                case "2222A":
                                    OSName = "98SE";
                                    break;
                                default:
                                    OSName = "98";
                                    break;
                            }
                            break;
                        case 90:
                            OSName = "Me";
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    // NT major versions outside 3 to 6 match no case and leave OSName empty.
                    switch (vs.Major)
                    {
                        case 3:
                            OSName = "NT 3.51";
                            break;
                        case 4:
                            OSName = "NT 4.0";
                            break;
                        case 5:
                            // Major 5 gives "2000" for minor 0 and "XP" for every other minor
                            // version.
                            if (vs.Minor == 0)
                                OSName = "2000";
                            else
                                OSName = "XP";
                            break;
                        // 6.1 is 7, 6.2 is 8 and 6.3 is 8.1.
                        case 6:
                            // Major 6 with a minor version above 3 matches no branch and leaves
                            // OSName empty.
                            if (vs.Minor == 0)
                                OSName = "Vista";
                            else if (vs.Minor == 1)
                                OSName = "7";
                            else if (vs.Minor == 2)
                                OSName = "8";
                            else if (vs.Minor == 3)
                                OSName = "8.1";
                            break;
                    }
                    break;
            }

            // Worked example: major 10 on Win32NT matches no case, so "" is returned without a
            // service pack, and GetOSInfo would then return " 64-bit" or " 32-bit".
            if (OSName != "")
                OSName += GetOSServicePackLegacy();

            return OSName;
        }

        // Get service pack value (legacy method).
        private static string GetOSServicePackLegacy()
        {
            OperatingSystem os = Environment.OSVersion;
            // Text of the installed service pack as reported by the runtime, such as "Service Pack
            // 1", or empty when there is none.
            string sp = os.ServicePack;

            // Null, empty and single-space values all count as no service pack; otherwise a
            // leading space is added so the text can be appended straight after a caption.
            if (sp != null && sp != "" && sp != " ")
                return " " + sp;

            return "";
        }

        // Get OS architecture (legacy method).
        // NOTE: it determines only if the OS architecture is 32-bit or 64-bit
        private static int GetOSArchitectureLegacy()
        {
            // Value comes from the process environment; when the variable is unset, the method
            // falls through and returns 32.
            string envVar = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

            // Compares at most the first three characters with case ignored: "x86" or "X86" gives
            // 32, while "AMD64" or "IA64" gives 64.
            if (!string.IsNullOrEmpty(envVar) && string.Compare(envVar, 0, "x86", 0, 3, true) != 0) // 64 bit
                return 64;

            return 32;
        }

        // Dump out values for culture-specific current date and time formats
        public static void DumpDateTimeFormats(Logger logger)
        {
            // Sanity check.
            if ( logger == null ) return;

            // Any exception raised while formatting is logged at fatal level and swallowed, so
            // DumpSystemInfo carries on.
            try
            {
            
                // Format info of the thread's current culture, so the samples show what this
                // thread would produce for the same format strings.
                DateTimeFormatInfo myDTFI = CultureInfo.CurrentCulture.DateTimeFormat;
                logger.WriteToLog(LogLevel.LL_INFO, "Current Culture is " + CultureInfo.CurrentCulture.Name);
                logger.WriteToLog(LogLevel.LL_INFO, "Current UI Culture is " + CultureInfo.CurrentUICulture.Name);
                // The time is captured once, so every sample below shows the same instant in
                // different formats.
                DateTime myDT = DateTime.Now;
                
                logger.WriteToLog(LogLevel.LL_INFO, "FORMAT  current culture EXAMPLE");
                logger.WriteToLog(LogLevel.LL_INFO, "CHAR    VALUE OF ASSOCIATED PROPERTY, IF ANY\n");
               
                // Each standard format letter is logged as a sample; letters that map to a single
                // pattern property also get a second line showing that pattern and its name.
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  d     {0}", myDT.ToString("d", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.ShortDatePattern, "(ShortDatePattern)"));
                   
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  D     {0}", myDT.ToString("D", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.LongDatePattern, "(LongDatePattern)"));

                // "f", "g", "G", "o" and "U" are combined or fixed formats with no single pattern
                // property here, so only the sample is logged.
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  f     {0}\n", myDT.ToString("f", myDTFI)));
                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  F     {0}", myDT.ToString("F", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.FullDateTimePattern, "(FullDateTimePattern)"));

                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  g     {0}\n", myDT.ToString("g", myDTFI)));
                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  G     {0}\n", myDT.ToString("G", myDTFI)));

                // "m" and "M" both map to MonthDayPattern, so the same pattern line is logged
                // twice; "r"/"R" and "y"/"Y" follow the same scheme.
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  m     {0}", myDT.ToString("m", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.MonthDayPattern, "(MonthDayPattern)"));
                                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  M     {0}", myDT.ToString("M", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.MonthDayPattern, "(MonthDayPattern)"));
                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  o     {0}\n", myDT.ToString("o", myDTFI)));
                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  r     {0}", myDT.ToString("r", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.RFC1123Pattern, "(RFC1123Pattern)"));
                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  R     {0}", myDT.ToString("R", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.RFC1123Pattern, "(RFC1123Pattern)"));

                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  s     {0}", myDT.ToString("s", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.SortableDateTimePattern, "(SortableDateTimePattern)"));
                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  t     {0}", myDT.ToString("t", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.ShortTimePattern, "(ShortTimePattern)"));
                                  
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  T     {0}", myDT.ToString("T", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.LongTimePattern, "(LongTimePattern)"));

                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  u     {0}", myDT.ToString("u", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.UniversalSortableDateTimePattern, "(UniversalSortableDateTimePattern)"));

                // "U" prints the universal-time form of the captured local time, so its clock
                // value can differ from the other samples.
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  U     {0}\n", myDT.ToString("U", myDTFI)));

                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  y     {0}", myDT.ToString("y", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.YearMonthPattern, "(YearMonthPattern)"));
                    
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("  Y     {0}", myDT.ToString("Y", myDTFI)));
                logger.WriteToLog(LogLevel.LL_INFO, string.Format("        {0} {1}\n", myDTFI.YearMonthPattern, "(YearMonthPattern)"));                    
            }
            catch(Exception ex)
            {
                // Same fatal-level logging of the exception object as in DumpSystemInfo; nothing
                // is rethrown.
                logger.WriteToLog(LogLevel.LL_FATAL, "Exception. ", ex);
            }
        }
    }
}
