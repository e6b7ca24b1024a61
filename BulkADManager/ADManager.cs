using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Reflection;
using System.DirectoryServices;
using SystemUtilities;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;

namespace BulkADManager
{
	public class ADManager
    {
        /// <summary>
        /// Default field separator for SaveADObjects; values that contain it are quoted by
        /// ProcessADValue.
        /// </summary>
        private const string DEFAULT_AD_FIELDS_SEPARATOR = ";";

        /// <summary>
        /// hard coded constant for page size of AD search operation
        /// </summary>
        private const int SEARCH_PAGE_SIZE = 1000;

        /// <summary>
        /// Root entry of the bound domain; it stays null when InitADManager fails, and IsValid,
        /// GetADObjects and GetADObjectProperties all test for that.
        /// </summary>
        private DirectoryEntry m_directoryEntry;
        private DirectoryEntry DirectoryObject
        {
            get { return m_directoryEntry; }
            set { m_directoryEntry = value; }
        }
        /// <summary>
        /// Converts m_selectedDomain from dotted DNS form into the distinguished-name suffix of an
        /// LDAP path, with a leading slash so it can follow the server address. Example: "a.b.c"
        /// splits into three labels and yields "/DC=a,DC=b,DC=c". An empty domain yields just "/",
        /// and a null domain throws from Split, which the catch in InitADManager absorbs.
        /// </summary>
        private string GetSplitedDomainName()
        {
            string path = "/";
            char[] delimiterChars = {'.'};

            m_logger.WriteToLog(LogLevel.LOW,"Try to split domain "+m_selectedDomain);
            string[] words = m_selectedDomain.Split(delimiterChars);
            if (words.Length > 0 && m_selectedDomain.Length > 0)
            {
                // Counts labels so a comma goes between DC parts but not after the last one.
                int nInputItemIndex = 0;
                foreach (string s in words)
                {
                    path = path + "DC=" + s;
                    // add coma in all cases except the last one
                    if(nInputItemIndex++ < words.Length - 1)
                    {
                        path += ",";	
                    }
                }
            }
            return path;
        }
        // Private members
		private string m_selectedDomain = "";
        private string m_ADServerAddress = "";
        private string m_userName = "";
        /// <summary>
        /// Used together with m_userName only for the root bind and for ValidateUserInAD.
        /// </summary>
        private string m_userPassword = "";
        private SystemInfo m_systemInfo = new SystemInfo();
        /// <summary>
        /// Static so the static account and forest helpers can log too; one logger is shared by all
        /// instances.
        /// </summary>
        private static Logger m_logger = new Logger("GeneralAD");
        /// <summary>
        /// Supplies the Elapsed readings used only to log search and save durations.
        /// </summary>
        private HighPerformanceTimer m_timer = new HighPerformanceTimer();

        /// <summary>
        /// Array of array lists of properties names. The array has constant size means array[0] contains users properties, array[1] - the properties of
        /// contacts etc.
        /// </summary>
        private ArrayList[] m_propertiesNames = new ArrayList[4];


        /// <summary>
        /// Takes the domain-controller address, current domain and run-as user name from SystemInfo
        /// and passes an empty password, so InitADManager skips credential validation and binds as
        /// the current process identity.
        /// </summary>
        public ADManager()
        {
            m_logger.WriteToLog(LogLevel.LOW,"Create the default Active Directory manager.");

            if (m_systemInfo == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not initialize manager. The system info is invalid!!!");
                return;
            }
            {
                // Without domain-controller info the server address stays empty and the LDAP path
                // carries no server part.
                if (m_systemInfo.domainControllerInfo != null)
                {
                    m_ADServerAddress = m_systemInfo.domainControllerInfo.domainControllerAddress;
                }
                // init the AD manager with this settings
                InitADManager(m_ADServerAddress, m_systemInfo.currentDomain,
                                  m_systemInfo.runAsUserName, "");
            }
        }

        public ADManager(string domainName)
        {
            m_logger.WriteToLog(LogLevel.LOW, "Create the Active Directory manager with domain " + domainName);
            InitADManager(m_ADServerAddress, domainName, "", "");
        }

        /// <summary>
        /// Uses the current domain from SystemInfo with explicit credentials, which
        /// ValidateUserInAD checks before the bind.
        /// </summary>
        public ADManager(string ADServerAddress, string userName, string password)
        {
            m_logger.WriteToLog(LogLevel.LOW, string.Format("Create the Active Directory manager with AD Server Address '{0}' and user '{1}'.", ADServerAddress, userName));
            if (m_systemInfo == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not initialize manager. The system info is invalid!!!");
                return;
            }
            InitADManager(ADServerAddress, m_systemInfo.currentDomain, userName, password);
        }


        public ADManager(string ADServerAddress, string domainName, string userName, string password)
        {
            m_logger.WriteToLog(LogLevel.LOW,string.Format("Create the Active Directory manager with AD Server Address '{0}', domain '{1}' and user '{2}'.",
                ADServerAddress, domainName, userName));
            InitADManager(ADServerAddress, domainName, userName, password);
        }

        /// <summary>
        /// Shared by all constructors. It stores the settings, refills m_propertiesNames, then
        /// binds. When both user name and password are non-empty, ValidateUserInAD tests the
        /// credentials first and the bind uses secure authentication; otherwise the path must exist
        /// for the current identity. Only a null SystemInfo throws out of here. Every later failure
        /// is logged and leaves m_directoryEntry null, so callers must check IsValid.
        /// </summary>
        private void InitADManager(string ADServerAddress, string domainName, string userName, string password)
        {
            m_logger.WriteToLog(LogLevel.LOW, "Init Active Directory manager.");  
            if (m_systemInfo == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not initialize manager. System info is invalid!!!");
                throw new Exception("Could not initialize manager. System info is invalid!!!");
            }
            // A machine outside any domain is only logged; the bind is still attempted.
            if (!m_systemInfo.isMachineInDomain)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not initialize manager. The machine is NOT included in any domain!!!");
            }
            {
                // initialize the properties names
                InitPropertyNamesArray();
                // These fields must be set before GetSplitedDomainName runs, since it reads
                // m_selectedDomain.
                m_selectedDomain = domainName;
                m_userName = userName;
                m_userPassword = password;
                m_ADServerAddress = ADServerAddress;
                try
                {
                    // prepare the LDAP domain name
                    string LDAPDomainName = "LDAP://" + m_ADServerAddress + GetSplitedDomainName();
                    m_logger.WriteToLog(LogLevel.LOW, "LDAP path is " + LDAPDomainName);
                    // An empty password takes the else branch even when a name is given. A null
                    // userName throws here; the catch below logs it and the entry stays null.
                    if (userName.Length > 0 && m_userPassword.Length > 0)
                    {
                        // validate the user
                        if (!ValidateUserInAD(LDAPDomainName, m_userName, m_userPassword))
                        {
                            m_logger.WriteToLog(LogLevel.HIGH,string.Format("Could not validate the use '{0}' in the current domain", m_userName));
                            // Returning without an entry leaves the manager invalid instead of
                            // throwing.
                            return;
                        }

                        m_directoryEntry = new
                            DirectoryEntry(LDAPDomainName, m_userName,
                                           m_userPassword, AuthenticationTypes.Secure);
                    }
                    else
                    {
                        // The exception thrown here is caught by the catch below, so the
                        // constructor still completes, with a null entry.
                        if (!DirectoryEntry.Exists(LDAPDomainName))
                        {
                            throw new Exception("Could not create the Active Directory Object!!!");
                        }
                        m_directoryEntry = new
                            DirectoryEntry(LDAPDomainName);
                    }
                    // Caches property values on the root entry so repeated reads avoid a server
                    // round trip per access.
                    if (m_directoryEntry != null)
                    {
                        // optimize the access
                        m_directoryEntry.UsePropertyCache = true;
                    }
                }
                catch (Exception e)
                {
                    m_logger.WriteToLog(LogLevel.HIGH, "An error has occurred. ", e);
                }
            }
        }

        /// <summary>
        /// init the array of properties names for any specific AD object
        /// </summary>
        private void InitPropertyNamesArray()
        {
            // Creates one list per slot. Slots are indexed by casting ADObjectsType, so the four
            // types used below must map to 0 through 3. The order of names in each list becomes
            // the leading column order in files written by SaveADObjects.
            for(int propertyArrayIndex = 0; propertyArrayIndex < m_propertiesNames.Length; propertyArrayIndex++)
            {
                m_propertiesNames[propertyArrayIndex] = new ArrayList();     
            }
            // AD_COMPUTERS
            //  (&(objectclass=user)(objectcategory=computer))
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("cn");
            // Computer columns, including OS details and service principal names.
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("name");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("dnshostname");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("distinguishedname");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("samaccountname");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("operatingsystem");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("operatingsystemversion");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("operatingsystemservicepack");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("iscriticalsystemobject");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("serviceprincipalname");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("primarygroupid");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("accountexpires");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("objectclass");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("objectcategory");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("whencreated");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("codepage");
            m_propertiesNames[(int)ADObjectsType.AD_COMPUTERS].Add("objectguid");

            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("cn");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("name");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("givenname");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("sn");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("displayname");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("whenchanged");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("whencreated");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("dscorepropagationdata");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("objectcategory");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("distinguishedname");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("objectclass");
            m_propertiesNames[(int)ADObjectsType.AD_CONTACTS].Add("objectguid");

            // Group columns include member, but SaveADObjects writes only the first value of each
            // attribute, so at most one member appears per row.
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("cn");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("name");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("description");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("grouptype");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("distinguishedname");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("whencreated");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("objectclass");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("objectcategory");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("member");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("objectguid");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("samaccountname");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("iscriticalsystemobject");
            m_propertiesNames[(int)ADObjectsType.AD_GROUPS].Add("whenchanged");

            // User columns combine naming attributes with account-state ones such as
            // userAccountControl and lockoutTime.
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("name");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("sn");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("givenname");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("cn");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("description");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("distinguishedname");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("samaccountname");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("memberof");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("accountexpires");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("objectcategory");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("iscriticalsystemobject");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("codepage");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("whencreated");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("objectclass");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("badpwdcount");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("primarygroupid");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("objectguid");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("userAccountControl");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("msds-user-account-control-computed");
            m_propertiesNames[(int)ADObjectsType.AD_USERS].Add("lockoutTime");
        }

        /// <summary>
        /// Return filter for specific object type to filter from other objects; any string - general and strict for any object
        /// </summary>
        private string GetADObjectFilter(ADObjectsType objectType)
        {
            // The four filters exclude each other by objectClass. Computer objects also carry
            // objectClass user, which is why the user filter must exclude computer and the
            // computer filter requires both classes.
            switch (objectType)
            {
                case ADObjectsType.AD_USERS:
                    {
                        return "(&(objectClass=user)(!(objectClass=computer))(!(objectClass=contact))(!(objectClass=group)))";
                    }
                case ADObjectsType.AD_CONTACTS:
                    {
                        return "(&(!(objectClass=user))(!(objectClass=computer))(objectClass=contact)(!(objectClass=group)))";
                    }
                case ADObjectsType.AD_GROUPS:
                    {
                        return "(&(!(objectClass=user))(!(objectClass=computer))(!(objectClass=contact))(objectClass=group))";
                    }
                case ADObjectsType.AD_COMPUTERS:
                    {
                        return "(&(objectClass=user)(objectClass=computer)(!(objectClass=contact))(!(objectClass=group)))";
                    }
                // An unknown type is logged and yields an empty filter string.
                default:
                    {
                        m_logger.WriteToLog(LogLevel.HIGH, string.Format("Could not take the filter for strange object type '{0}'", objectType));
                        break;
                    }
            }
            return "";
        }

        /// <summary>
        /// Copies the configured names for objectType into the searcher's PropertiesToLoad, so a
        /// search returns only those attributes. A null searcher or a null slot leaves the searcher
        /// unchanged.
        /// </summary>
        private void GetPropertiesToLoad(DirectorySearcher deSearch, ADObjectsType objectType)
        {
            if (deSearch == null || m_propertiesNames[(int)objectType] == null)
            {
                return;
            }
            int numberOfProperties = m_propertiesNames[(int)objectType].Count;
            for (int propertyIndex = 0; propertyIndex < numberOfProperties; propertyIndex++)
            {
                deSearch.PropertiesToLoad.Add(m_propertiesNames[(int)objectType][propertyIndex].ToString());
            }
        }

        /// <summary>
        /// Overload with no size limit, passed on as -1.
        /// </summary>
        public ADObjectCollection GetADObjects(ADObjectsType objectType, string additionalFilters, string condition)
        {
            return GetADObjects(objectType, additionalFilters, condition, -1);
        }

        /// <summary>
        /// Builds a subtree search below the root entry, runs FindAll, and wraps the result
        /// collection in a new ADObjectCollection for SaveADObjects. No PropertiesToLoad are set,
        /// so each result carries every attribute the server returns. Returns null when the manager
        /// is not bound; search errors are logged and rethrown.
        /// </summary>
        public ADObjectCollection GetADObjects(ADObjectsType objectType, string additionalFilters, string condition, int sizeLimit)
        {
            m_logger.WriteToLog(LogLevel.LOW, string.Format("Getting AD objects. Try to take the objects from AD. Objects type: '{0}', additionalFilter: '{1}', condition: '{2}'", 
                objectType, additionalFilters, condition));
            if (DirectoryObject == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "The Directory entity is invalid!!!");
                return null;
            }
            double time1 = m_timer.Elapsed;
            // create the ADObjects collection
            ADObjectCollection objectsCollection = new ADObjectCollection(objectType); 

            // init the directory searcher  
            DirectorySearcher directorySearcher = new DirectorySearcher(DirectoryObject);
            
            // init searcher parameters
            directorySearcher.PageSize = SEARCH_PAGE_SIZE;
            // PageSize turns on paged retrieval, so large result sets arrive in pages of 1000
            // instead of stopping at the server's per-query limit.
            directorySearcher.SizeLimit = 0; // zero means no size limit
            // -1 means unlimited; any other value, including 0, is passed straight to SizeLimit.
            if (sizeLimit != -1)
            {
                directorySearcher.SizeLimit = sizeLimit;
            }
            m_logger.WriteToLog(LogLevel.LOW,string.Format("The page size is {0}",SEARCH_PAGE_SIZE));
            // add the additional filter(s) - is any
            if (additionalFilters.Length != 0)
            {
                // additionalFilters must be non-null, since its Length is read before this. An
                // empty condition defaults to AND.
                if (condition.Length == 0)
                {
                    condition = "&";
                }
                // Example: users with additionalFilters "sn=A*" and no condition give "(&" + user
                // filter + "(sn=A*))". Condition "|" instead matches objects of the type or any
                // object matching the extra filter. The extra filter is wrapped in one pair of
                // parentheses, so it must be a bare expression.
                directorySearcher.Filter = "(" + condition + GetADObjectFilter(objectType) + "(" + additionalFilters + "))";
            }
            else
            {
                // init the filter for search
                directorySearcher.Filter = GetADObjectFilter(objectType);
            }

            // set the search scope
            directorySearcher.SearchScope = SearchScope.Subtree;

            // do the search for objects in AD
            try
            {
                // get the all AD objects
                objectsCollection.searchResult = directorySearcher.FindAll();
            }
            catch(Exception e)
            {
                // The error is logged here and rethrown to the caller instead of being returned as
                // null.
                m_logger.WriteToLog(LogLevel.HIGH, "Could not load the Active Directory objects. Something is wrong. ", e);
                throw e;
            }
            double time2 = m_timer.Elapsed;

            m_logger.WriteToLog(LogLevel.LOW, "Getting AD objects: time elapsed: " + string.Format("{0} sec", time2 - time1));

            return objectsCollection;
        }

        /// <summary>
        /// Returns the attribute names set on the first object matching the type's filter, read by
        /// binding that object's own DirectoryEntry rather than from the search result. Null means
        /// not bound, search failure or no matching object; callers cannot tell these apart.
        /// </summary>
        public ArrayList GetADObjectProperties(ADObjectsType objectType)
        {
            if (DirectoryObject == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "The Directory entity is invalid!!!");
                return null;
            }
            // init the searcher  
            DirectorySearcher directorySearcher = new DirectorySearcher(DirectoryObject);
            // just get the properties names
            directorySearcher.PropertyNamesOnly = true;
            // init the filter for search
            directorySearcher.Filter = GetADObjectFilter(objectType);
            // do the search for objects in AD - just one
            SearchResult result = null;
            try
            {
                // FindOne stops at the first match, so the names describe a single sample object,
                // not every object of the type.
                result = directorySearcher.FindOne();
            }
            catch (Exception e)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not load the properties of Active Directory object. Something is wrong. ", e);
                return null;
            }
            // check for valid result
            if (result != null)
            {
                // get the origin
                DirectoryEntry entry = result.GetDirectoryEntry();
                ArrayList propertiesNames = new ArrayList();
                foreach (string mbrName in entry.Properties.PropertyNames)
                {
                    propertiesNames.Add(mbrName);
                }
                return propertiesNames;
            }
            return null;
        }

        /// <summary>
        /// Quotes a value for delimited output by doubling inner quotes and wrapping the whole
        /// value. Example: a"b;c becomes "a""b;c". A null value throws.
        /// </summary>
        public string ProcessADValue(string value)
        {
            value = value.Replace("\"", "\"\"");
            value = "\"" + value + "\"";
            return value;
        }

        /// <summary>
        /// Uses the default ";" separator.
        /// </summary>
        public bool SaveADObjects(ADObjectCollection ADCollection, string filePath, IEventsHandler callbackHandler)
        {
            return SaveADObjects(ADCollection, filePath, DEFAULT_AD_FIELDS_SEPARATOR, callbackHandler);
        }


        /// <summary>
        /// Uses the windows-1251 code page.
        /// </summary>
        public bool SaveADObjects(ADObjectCollection objectsCollection, string filePath, string separator, IEventsHandler callbackHandler)
        {
            Encoding win1251Encoding = Encoding.GetEncoding("windows-1251");
            return SaveADObjects(objectsCollection, filePath, separator, win1251Encoding, callbackHandler);
        }

        /// <summary>
        /// Writes one header line, then one line per search result. Columns are the configured
        /// names for the collection's type, followed by any further attribute names found on the
        /// first result; attributes present only on later results are not written. Returns false on
        /// invalid input, an empty result or any I/O or conversion error, so only a true return
        /// means the file is complete.
        /// </summary>
        public bool SaveADObjects(ADObjectCollection objectsCollection, string filePath, string separator, Encoding encoding, IEventsHandler callbackHandler)
        {
            StreamWriter output = null;
            try
            {
                // trace the operation
                m_logger.WriteToLog(LogLevel.LOW,string.Format("Save the AD objects into file '{0}', separator is '{1}', encoding is '{2}'", filePath, separator, encoding));

                // check for valid input values
                if (objectsCollection == null || objectsCollection.searchResult == null)
                {
                    m_logger.WriteToLog(LogLevel.HIGH, "Could not save the AD objects - one object is invalid");
                    return false;
                }

                // take the search result collection
                SearchResultCollection resColl = objectsCollection.searchResult;

                // get current time to measure the save time
                double time1 = m_timer.Elapsed;

                // A null encoding falls back to the same windows-1251 code page as the shorter
                // overload.
                if(encoding == null)
                {
                    encoding = Encoding.GetEncoding("windows-1251");
                }

                // Create the output file
                output = new StreamWriter(filePath, false, encoding);
                if (output == null)
                {
                    m_logger.WriteToLog(LogLevel.HIGH, 
                        "Could not save the Active Directory objects. " +
                        "Could not create the file for save. " + string.Format("Path is \"{0}\"", filePath));            
                    return false;
                }

                // Copied so extra names can be appended without changing m_propertiesNames.
                ArrayList propertyNames = new ArrayList();
                foreach (string name in m_propertiesNames[(int)objectsCollection.objectsType])
                {
                    propertyNames.Add(name);
                }
                SearchResult currentResult = null;
                // Reads only the first result, to pick up extra column names.
                foreach (SearchResult mbr in resColl)
                {
                    currentResult = mbr;
                    break;
                }

                // First record is the header
                if (currentResult == null)
                {
                    // This exception is caught by the method's own catch, so an empty search
                    // leaves an empty file and returns false.
                    output.Close();
                    throw (new Exception("Sorry, but there is nothing to save."));
                }
                foreach (string name in currentResult.Properties.PropertyNames)
                {
                    // Adds only names not already in the configured list, so configured columns
                    // keep their position and order.
                    if (m_propertiesNames[(int)objectsCollection.objectsType].IndexOf(name) == -1)
                    {
                        propertyNames.Add(name);
                    }
                }
        
                int propertyIndex = 0;
                // write the headers - titles
                for (propertyIndex = 0;
                    propertyIndex < propertyNames.Count;
                    propertyIndex++)
                {
                    m_logger.WriteToLog(LogLevel.LOW, string.Format("Object property name: '{0}'", propertyNames[propertyIndex]));
                    output.Write(propertyNames[propertyIndex]);
                    // The separator goes between header names but not after the last one.
                    if (propertyIndex < propertyNames.Count - 1)
                    {
                        output.Write(separator);
                    }
                }
                output.WriteLine("");

                // Zero-based row counter, shared by the trial check, the progress callback and the
                // final count in the log.
                int searrchIndex = 0;
                // iterate through the entire collection
                foreach (SearchResult mbr in resColl)  // For Each AD object
                {
                    // For each attribute
                    propertyIndex = 0;
                    foreach (string line in propertyNames)
                    {
                        // A missing attribute writes nothing, but the separator below is still
                        // written so later values stay in their columns.
                        if (mbr.Properties[line].Count != 0)		//check if property value is present in directory
                        {
                            
                            // take attribute's value
                            string valueToSet = mbr.Properties[line][0].ToString();
                            
                            // check the GUID value
                            if (line == "objectguid")
                            {
                                // get the objects guid
                                Guid guid = new Guid((byte[])mbr.Properties[line][0]);
                                // objectguid arrives as a byte array; it is turned into the
                                // standard hyphenated GUID text in place of the array's ToString
                                // output.
                                valueToSet = guid.ToString();
                            }
                            else
                            {
                                // replace the CN attribute for trial restrictions

                                if (objectsCollection.licenseLimit != -1 &&
                                    (line == "cn" || line == "name") &&
                                    searrchIndex >= objectsCollection.licenseLimit)
                                {
                                    // With licenseLimit 10, rows 0 to 9 keep their cn and name,
                                    // and every row from index 10 on shows "Trial" in those two
                                    // columns. A limit of -1 disables this.
                                    valueToSet = "Trial";
                                }
                                else
                                {
                                    // check if value needs modifiacation
                                    if (valueToSet.Contains(separator) ||
                                        valueToSet.Contains("\""))
                                    {
                                        // Only values holding the separator or a quote are quoted;
                                        // all others are written as they are. Only the first value
                                        // of a multi-valued attribute ever reaches this point.
                                        valueToSet = ProcessADValue(valueToSet);
                                    }
                                }
                            }
                            output.Write(valueToSet);
                        }
                        // Same rule as the header: no separator after the last column.
                        if (propertyIndex++ < propertyNames.Count - 1)
                        {
                            output.Write(separator);	//output all parameter values divided by separator
                        }
                    }
                    output.WriteLine("");
                    // call event to update the progress bar
                    if (callbackHandler != null)
                    {
                        // The handler receives the zero-based index of the row just written.
                        callbackHandler.onADItemSaved(searrchIndex);
                    }
                    searrchIndex++;
                }
                // Closing here flushes the file before the timing is logged.
                output.Close();

                // for a while - for measuring the save time
                double time2 = m_timer.Elapsed;
                m_logger.WriteToLog(LogLevel.LOW, 
                    string.Format("Result saving: Number of objects: {0}, time elapsed: {1} sec", searrchIndex, time2 - time1));
            }
            catch (Exception e)
            {
                // Any failure after the file opens returns false. The partly written file is
                // closed and left on disk.
                m_logger.WriteToLog(LogLevel.MAX,"An error occurred during the saving AD objects.", e);
                if (output != null)
                {
                    output.Close();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the names of all domain controllers in the domain of the current security
        /// context. There is no try here, so a failure in Domain.GetCurrentDomain reaches the
        /// caller.
        /// </summary>
        public static ArrayList GetDomainControllers()
        {
            m_logger.WriteToLog(LogLevel.LOW, string.Format("Try to get the domain controllers.")); 
            
            ArrayList domainControllersList = new ArrayList();

            // take the forest - placed in domain, domains in forest
            Domain domain = Domain.GetCurrentDomain();
            foreach (DomainController dc in domain.DomainControllers)
            {
                domainControllersList.Add(dc.Name);
            }
            return domainControllersList;

        }

        /// <summary>
        /// Prints each controller found in the context to the console, with its roles and hosted
        /// partitions; a null context means the current domain.
        /// </summary>
        private static void EnumDomainControllers(DirectoryContext context)
        {
            if (context == null)
                context = new DirectoryContext(DirectoryContextType.Domain);

            foreach (DomainController dc in DomainController.FindAll(context))
            {
                System.Console.WriteLine(dc.Name);
                System.Console.WriteLine();

                System.Console.WriteLine("Roles held by {0}:", dc.Name);
                foreach (ActiveDirectoryRole role in dc.Roles)
                {
                    System.Console.WriteLine("\t" + role);
                }
                System.Console.WriteLine();

                System.Console.WriteLine("Partitions hosted by {0}:", dc.Name);
                foreach (string partition in dc.Partitions)
                {
                    System.Console.WriteLine("\t" + partition);
                }
            }
        }

        /// <summary>
        /// Lists the DNS names of the domains in the current forest. Errors are logged, and the
        /// names collected before the failure are returned.
        /// </summary>
        public static ArrayList GetAllDomains()
        {
            ArrayList domains = new ArrayList();

            try
            {
                // get the forest
                Forest forest = Forest.GetCurrentForest();
                if (forest == null)
                {
                    return domains;
                }

                // get the forest's domains
                DomainCollection domainCollection = forest.Domains;
                foreach (Domain adomain in domainCollection)
                {
                    domains.Add(adomain.Name);
                }
            }
            catch (Exception e)
            {
                m_logger.WriteToLog(LogLevel.MAX, 
                    "Could not take all domains in the forest. ", e);
            }
            return domains;
        }

        /// <summary>
        /// Returns the current forest's name, or "no forest" when it cannot be read; the forest is
        /// looked up twice.
        /// </summary>
        public static string GetForestName()
        {
            try
            {
                // get the forest
                if (Forest.GetCurrentForest() != null)
                {
                    return Forest.GetCurrentForest().Name;
                }
            }
            catch (Exception e)
            {
                m_logger.WriteToLog(LogLevel.MAX, "Could not get the forest name! ", e);
            }
            return "no forest";
        }

        /// <summary>
        /// Decides lockout from the user's lockoutTime and the domain's lockoutDuration. It walks
        /// up the parents until it reaches the domainDNS object that holds that policy. A missing
        /// or zero lockoutTime means not locked.
        /// </summary>
        public static bool IsAccountLocked(DirectoryEntry user)
        {
            if (user == null)
            {
                return false;
            }
            	if (user.Properties.Contains("lockoutTime"))
				{
					long ticks = LongFromLargeInteger(user.Properties["lockoutTime"].Value);
					if (ticks != 0)
					{
						DateTime lockoutDate = DateTime.FromFileTime(ticks);
						DirectoryEntry root = user.Parent;
						while (root.SchemaClassName != "domainDNS")
							root = root.Parent;
						long duration = LongFromLargeInteger(root.Properties["lockoutDuration"].Value);
						// lockoutDuration is stored as a negative interval, so subtracting it adds
						// the duration. Example: locked at 10:00 with a 30-minute duration, the
						// account counts as locked until 10:30. Both sides are local time, since
						// FromFileTime returns local time.
						return DateTime.Now.CompareTo(lockoutDate.AddTicks(-duration))<0;
					}
				}
				return false;
        }

        /// <summary>
        /// Converts an ADSI large-integer COM object into a 64-bit value by reading its HighPart
        /// and LowPart through late binding; null gives 0.
        /// </summary>
        public static long LongFromLargeInteger(object largeInteger)
        {
            if(largeInteger == null)
            {
                return 0;
            }
            Type type = largeInteger.GetType();
            int highPart = (int)type.InvokeMember("HighPart", BindingFlags.GetProperty, null, largeInteger, null);
            int lowPart = (int)type.InvokeMember("LowPart", BindingFlags.GetProperty, null, largeInteger, null);
            // LowPart is cast to uint so a negative low word is not sign-extended over the high
            // bits. Example: HighPart 1 and LowPart -1 give 0x1FFFFFFFF, that is 8589934591.
            return ((long)highPart << 32) | ((uint)lowPart);
        }

        /// <summary>
        /// Sets AccountDisabled to false on the entry's native ADSI object, commits, then closes
        /// and disposes the entry passed in, so the caller must not use it afterwards. The same
        /// ownership rule holds for the other account methods below.
        /// </summary>
        public static void EnableUserAccount(DirectoryEntry oDE)
        {
            // check the bject for valid
            if (oDE == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not enable the user account - invalid object!!");
                return;
            }

            object NativeObject = oDE.NativeObject;
            Type type = NativeObject.GetType();
            type.InvokeMember("AccountDisabled", BindingFlags.SetProperty, null, NativeObject, new Object[] { false });
            oDE.CommitChanges();
            oDE.Close();
            oDE.Dispose();
        }

        /// <summary>
        /// Mirrors EnableUserAccount with AccountDisabled set to true; the caller's entry is closed
        /// and disposed.
        /// </summary>
        public static void DisableUserAccount(DirectoryEntry oDE)
        {
            // check the object for valid
            if (oDE == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH,"Could not disable the user account - invalid object!!");
                return;
            }
            m_logger.WriteToLog(LogLevel.LOW, 
                string.Format("Try to disable the account with guid '{0}'.", oDE.Guid.ToString()));
            object NativeObject = oDE.NativeObject;
            Type type = NativeObject.GetType();
            type.InvokeMember("AccountDisabled", BindingFlags.SetProperty, null, NativeObject, new Object[] { true });
            oDE.CommitChanges();
            oDE.Close();
            oDE.Dispose();
        }

        /// <summary>
        /// Clears the lockout by writing 0 to lockoutTime, which makes IsAccountLocked report
        /// false.
        /// </summary>
        public static void UnlockUserAccount(DirectoryEntry oDE)
        {
            if (oDE == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not unlock the user account - invalid object!!");
                return;
            }
            m_logger.WriteToLog(LogLevel.LOW,
                                string.Format("Try to unlock the account with guid '{0}'.",
                                              oDE.Guid.ToString()));
            oDE.Properties["LockOutTime"].Value = 0;
            oDE.CommitChanges();
            oDE.Close();
            oDE.Dispose();
 
        }

        /// <summary>
        /// A value of 0 in accountExpires means the account does not expire.
        /// </summary>
        public static void UnexpireUserAccount(DirectoryEntry oDE)
        {
            if (oDE == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not remove the expiration of user account - invalid object!!");
                return;
            }
            m_logger.WriteToLog(LogLevel.LOW,
                                string.Format("Try to unexpire the account with guid '{0}'.",
                                              oDE.Guid.ToString()));
           oDE.Properties["AccountExpires"].Value = 0;
           oDE.CommitChanges();
           oDE.Close();
           oDE.Dispose();
        }

        /// <summary>
        /// Calls the ADSI SetPassword method on the native object with the given password, then
        /// commits and disposes the entry.
        /// </summary>
        public static void ResetUserPassword(DirectoryEntry oDE, string pwd)
        {
            if (oDE == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not set the password for user account - invalid object!!");
                return;
            }
            m_logger.WriteToLog(LogLevel.LOW,
                                string.Format("Try to reset the password for account with guid '{0}'.",
                                              oDE.Guid.ToString()));
            oDE.Invoke("SetPassword", new object[] { pwd });
            oDE.CommitChanges();
            oDE.Close();
            oDE.Dispose();
        }

        /// <summary>
        /// Setting pwdLastSet to 0 forces a password change at the next logon. The code then clears
        /// bit 0x10000 of userAccountControl; for example, 0x10200 becomes 0x200. An unset
        /// userAccountControl makes the int cast throw.
        /// </summary>
        public static void SetUserMustChange(DirectoryEntry oDE)
        {
            if (oDE == null)
            {
                m_logger.WriteToLog(LogLevel.HIGH,
                                              "Could not set the 'must change password' attribute for user account - invalid object!!");
                return;
            }
            m_logger.WriteToLog(LogLevel.LOW,
                                        string.Format("Try to MustChange the account with guid '{0}'.",
                                                      oDE.Guid.ToString()));
            oDE.Properties["pwdLastSet"].Value = 0;
            int val = (int)oDE.Properties["userAccountControl"].Value;
            oDE.Properties["userAccountControl"].Value = val & ~0x10000;
            oDE.CommitChanges();
            oDE.Close();
            oDE.Dispose();
        }

        /// <summary>
        /// Tests credentials by binding to adsPath with them and searching for any user object
        /// beneath it. A bind failure surfaces as an exception from FindOne and returns false. A
        /// bind that succeeds but finds no user also returns false. The entry is disposed by the
        /// using block.
        /// </summary>
        public static bool ValidateUserInAD(string adsPath, string userName, string userPassword)
        {
            m_logger.WriteToLog(LogLevel.LOW,
                            string.Format("Try to validate the user '{0}' in AD.",
                                          userName));
          
            using (DirectoryEntry de = new DirectoryEntry(adsPath, userName, userPassword, AuthenticationTypes.Secure))
            {
                DirectorySearcher ds = new DirectorySearcher(de);
                ds.Filter = "(objectclass=user)";
                try
                {
                    // try to take the first dummy user
                    if (ds.FindOne() == null)
                    {
                        m_logger.WriteToLog(LogLevel.LOW,string.Format("The user '{0}' is NOT valid in {1}.", userName, adsPath));        
                        return false;
                    }
                }
                catch (Exception e)
                {
                    m_logger.WriteToLog(LogLevel.HIGH, 
                        "Could not validate the user \"" + userName + "\" in domain. The user name or password is incorrect. ", 
                        e);
                    return false;
                }
            }
            m_logger.WriteToLog(LogLevel.LOW, string.Format("The user '{0}' is valid in {1}.", userName, adsPath)); 
            return true;
        }

        /// <summary>
        /// True only when the root bind in InitADManager succeeded.
        /// </summary>
        public bool IsValid()
        {
            return (DirectoryObject != null);
        }

        /// <summary>
        /// Creates a user directly under the bound root entry. It requires IsValid, since a null
        /// entry throws. The first commit creates the object, which must exist before SetPassword
        /// can run; the second commit saves the state afterwards. Always returns true, because
        /// failures surface as exceptions.
        /// </summary>
        public bool AddUser(string userName, string password)
        {
            DirectoryEntry newADUser = DirectoryObject.Children.Add("CN=" + userName, "user");
            newADUser.Properties["name"].Value = userName;
            newADUser.Properties["sAMAccountName"].Value = userName;
            newADUser.Properties["userPrincipalName"].Value = userName;
            newADUser.Properties["samAccountName"].Value = userName;
            newADUser.Properties["HomeDirectory"].Value = @"Users";

            // Commit Changes
            newADUser.CommitChanges ();
            newADUser.Invoke("SetPassword", new object[] { password });
            newADUser.CommitChanges();
            newADUser.Close();

            return true;
        }

        public string[] GetDomainControllerInfoFromForest(string forestName, string userDomainName, string userName, string userPassword)
        {
            string[] InfoArray = null;
            // get the forest's domains
            DirectoryContext forestContext = new DirectoryContext(DirectoryContextType.Forest,
                                                                  forestName, userDomainName + "\\" + userName, userPassword);

            if (forestContext != null)
            {
                Forest forest = Forest.GetForest(forestContext);
                DomainCollection forestDomainCollection = forest.Domains;
                InfoArray = new string[forestDomainCollection.Count];
                int counter = 0;
                // take info about each domain - can take the controller data too
                foreach (Domain adomain in forestDomainCollection)
                {
                    InfoArray[counter] = adomain.Name + " --> " + GetDomainControllerName(adomain.Name, userDomainName, userName, userPassword);
                    counter++;
                }
            }
            return InfoArray;
        }

        /// <summary>
        /// Locates one controller of domainName with the given credentials and returns its name;
        /// FindOne throws when none can be found.
        /// </summary>
        public string GetDomainControllerName(string domainName, string userDomainName, string userName, string userPassword)
        {
            DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain,
                                                            domainName, userDomainName + "\\" + userName, userPassword);
            DomainController domainController = DomainController.FindOne(context);
            return domainController.Name;
        }

        /// <summary>
        /// objectName is a distinguished name appended to the server path. The new name is always
        /// applied as a CN= relative name.
        /// </summary>
        public void RenameADObject(string server, string objectName, string password, string newName)
        {
            // The object is bound by its name on the server, as the manager's user.
            DirectoryEntry de = new DirectoryEntry("LDAP://" + server + "/" + objectName,
                                                   m_userName, password);
            de.Rename("CN=" + newName);
        }

        /// <summary>
        /// Resolves a friendly domain name to the domain's DNS name through Domain.GetDomain. A
        /// DirectoryServicesCOMException is logged and gives null; other exception types propagate.
        /// </summary>
        public string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            ArrayList domainControllersList = new ArrayList();

            // take the forest - palced in domain, domains in forest
            Domain myDomain = Domain.GetCurrentDomain();

            // get all DCs in the current domain
            foreach (DomainController dc in myDomain.DomainControllers)
            {
                domainControllersList.Add(dc.Name);
            }


            DirectoryEntry entry = new DirectoryEntry("LDAP://CN=users,DC=fabricam,DC=com");

            DirectorySearcher searcher = new DirectorySearcher(entry);                        
            SearchResultCollection allUsers = searcher.FindAll();
            
            string domainName = null;
            try
            {
                DirectoryContext forestAndDomainContext = new DirectoryContext(DirectoryContextType.Domain,
                                                                               friendlyDomainName);
                Domain currentDomain = Domain.GetDomain(forestAndDomainContext);
                domainName = currentDomain.Name;
            }
            catch (DirectoryServicesCOMException e)
            {
                m_logger.WriteToLog(LogLevel.HIGH, "Could not find the domain " + friendlyDomainName + ". ", e);
            }
            return domainName;
        }

        /// <summary>
        /// Reads the default naming context from rootDSE, searches it for computer objects and
        /// disposes each entry and the result collection; the list returned is a new, empty one.
        /// </summary>
        public ArrayList Groups()
        {
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            WindowsPrincipal curr_principal = new WindowsPrincipal(wi);

            Forest forest = Forest.GetCurrentForest();
            DomainCollection domainList = forest.Domains;

            string adsPath = "rootDSE";
            System.DirectoryServices.DirectoryEntry myDomainDirEntry =
            new System.DirectoryServices.DirectoryEntry("LDAP://" + adsPath);
            string strDefaultNamingContext = (string)myDomainDirEntry.Properties["defaultNamingContext"].Value;
            System.DirectoryServices.DirectoryEntry de = new System.DirectoryServices.DirectoryEntry("LDAP://" + strDefaultNamingContext);
            DirectorySearcher deSearch = new DirectorySearcher(de);

            deSearch.Filter = "(objectClass=computer)";
            SearchResultCollection results = deSearch.FindAll();
            foreach (SearchResult sr in results)
            {
                DirectoryEntry comp = sr.GetDirectoryEntry();
                string name = comp.Name;
                comp.Dispose();
            }
            results.Dispose();

            return new ArrayList();
        }

        /// <summary>
        /// The WinNT provider bound to Environment.MachineName adds the account to this computer's
        /// local accounts, not to the domain this manager is bound to. Always returns true; errors
        /// propagate as exceptions.
        /// </summary>
        public bool CreateNewADUser(string userName, string userPassword)
        {
            // create directory entry and object
            DirectoryEntry AD = new DirectoryEntry("WinNT://" + Environment.MachineName);

            // create the particular user with specified name and type
            DirectoryEntry NewUser = AD.Children.Add(userName, "user");

            // create the password and commit into the AD
            // Create User and commit.  User cannot be created without
            //  password.  A commit will not be successful without a password.
            NewUser.Invoke("SetPassword", new object[] { userPassword });
            NewUser.CommitChanges();
            System.Console.WriteLine(NewUser.Guid.ToString());

            // close directory entities
            AD.Close();
            NewUser.Close();

            return true;
        }

    }
}
