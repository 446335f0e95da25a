using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.BusAddresses;


namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    /// <summary>
    /// Contains the setting that can be used to override the defaults for applications
    ///   For example, during development, we can change the ip addresses to a devices or port
    ///   address without changing the code for various test scenarios
    /// 
    /// For these to work, you have to override the settings in the application's App.Config file
    /// 
    /// See the UploadConfiguration file for an example on how to add setthings
    /// </summary>
    public class AppSettings
    {

        /// <summary>Host address for all services.</summary>
        private string serverAddress;
        /// <summary>Driver port for all services</summary>
        private ushort? serverPort;
        /// <summary>UDP port used to discover network equipment.</summary>
        private UInt16 networkDiscoveryPort;
        /// <summary>Flag that indicates whether the NetworkDiscoveryPort key has yet been read or the port set.</summary>
        private bool networkDiscoveryPortRead;

        /// <summary>
        /// Port for the upload service
        /// </summary>
        /// <remarks>
        /// This allows us to exlude... Property used by DataService
        /// </remarks>
        private ushort? upLoadPort;
        /// <summary>Flag that indicates whether the UpLoadPort has been read or set.</summary>
        private bool upLoadPortRead;

        /// <summary>
        /// Null until RTUReadTimeout first reads the RTUTimeout key; there is no setter, so the
        /// value is fixed after that read.
        /// </summary>
        private int? rtuTimeout;
        /// <summary>Upload path used by DataService.</summary>
        private string upLoadPath;
        /// <summary>Flag that indicates whether the UpLoadPath has been read or set.</summary>
        private bool upLoadPathRead;

        private string folderScan;

        private string equipmentIPAddress;

        private string databaseServer;
        private string database;
        private string webInterface;
        private bool? webIncludeDebug;

        /// <summary>
        /// Filled only by ReadTextFile, and only when both the ThirdPartyInsert and
        /// ThirdPartyExists blocks are closed in Database.txt; otherwise stays null.
        /// </summary>
        private string insertFormat;
        private string selectFormat;

        /// <summary>
        /// AppSettings is a singleton, and a static instance of it is always held
        /// </summary>
        public static AppSettings Instance { get; private set; }
        private static string ServerAddressKey = "ServerAddress";
        private static string ServerPortKey = "ServerPort";
        private static string NetworkDiscoveryPortKey = "NetworkDiscoveryPort";
        private static string UpLoadPortKey = "UploadPort";
        private static string UpLoadPathKey = "UploadPath";
        private static string FolderScanKey = "FolderScan";
        private static string EquipmentIPAddressKey = "EquipmentIPAddress";
        private static string RTUTimeoutKey = "RTUTimeout";

        private static string DatabaseServerKey = "DatabaseServer";

        private static string DatabaseKey = "Database";

        private static string WebInterfaceKey = "WebInterface";
        private static string WebIncludeDebugKey = "WebIncludeDebug";
        /// <summary>Default driver port.</summary>
        public const ushort ServerDefaultPort = 10000;

        /// <summary>
        /// The static constructor builds the single instance before any member is used; nothing
        /// reads config here, since every property loads its key on first access.
        /// </summary>
        static AppSettings()
        {
            Instance = new AppSettings();
        }

        /// <summary>
        /// Host address used by all services
        /// </summary>
        /// <remarks>
        /// May use a different address during development
        /// </remarks>
        public string ServerAddress
        {
            get
            {
                // Null means not yet read, so a value set to null through the setter is read again
                // from config on the next get.
                if (serverAddress == null)
                {
                    serverAddress = ConfigurationManager.AppSettings.Get(ServerAddressKey);
                    // A missing or empty key falls back to loopback, so this getter never returns
                    // null or empty.
                    if (string.IsNullOrEmpty(serverAddress))
                    {
                        // Set to loopback address if not in config.
                        serverAddress = "127.0.0.1";
                    }
                }
                return serverAddress;
            }
            set
            {
                serverAddress = value;
            }
        }
        public string InsertFormat
        {
            get { return insertFormat; }
        }
        public string SelectFormat
        {
            get { return selectFormat; }
        }

        /// <summary>
        /// Port used by all services
        /// </summary>
        /// <remarks>
        /// May use a different port during development
        /// </remarks>
        public ushort ServerPort
        {
            get
            {
                if (!serverPort.HasValue)
                {
                    ushort port;
                    // A missing key, a non-number or a value above 65535 all fail TryParse and
                    // fall back to 10000.
                    if (ushort.TryParse(ConfigurationManager.AppSettings.Get(ServerPortKey), out port))
                    {
                        serverPort = port;
                    }
                    else
                    {
                        serverPort = ServerDefaultPort;
                    }
                }
                return serverPort.Value;
            }
            set
            {
                serverPort = value;
            }
        }

        /// <summary>
        /// UDP port used to discover netowrk equipment.
        /// </summary>
        public ushort NetworkDiscoveryPort
        {
            get
            {
                // Use generic int parse instead of isDigit for lack of read diagnostic.
                if (!networkDiscoveryPortRead)
                {
                    // Set before parsing, so a bad value is tried only once and the fallback 50005
                    // sticks.
                    networkDiscoveryPortRead = true;
                    ushort port;
                    if (ushort.TryParse(ConfigurationManager.AppSettings.Get(NetworkDiscoveryPortKey), out port))
                    {
                        networkDiscoveryPort = port;
                    }
                    else
                    {
                        networkDiscoveryPort = 50005;
                    }
                }
                return networkDiscoveryPort;
            }
            set
            {
                networkDiscoveryPort = value;
                networkDiscoveryPortRead = true;
            }
        }

        /// <summary>
        /// Gets or sets the port for the upload service 
        /// </summary>
        /// <remarks>
        /// This allows us to exlude... Property used by DataService
        /// </remarks>
        public ushort? UpLoadPort
        {
            get
            {
                // Unlike the other ports this one has no default: if the key is missing or invalid
                // the property stays null.
                if (!upLoadPortRead)
                {
                    upLoadPortRead = true;
                    ushort port;
                    if (ushort.TryParse(ConfigurationManager.AppSettings.Get(UpLoadPortKey), out port))
                    {
                        upLoadPort = port;
                    }
                }
                return upLoadPort;
            }
            set
            {
                upLoadPort = value;
                upLoadPortRead = true;
            }
        }



        /// <summary>
        /// Gets or sets the location of a remote upload directory.
        /// </summary>
        /// <remarks>
        /// Property used by DataService.
        /// </remarks>
        public string UpLoadPath
        {
            get
            {
                // A flag is used so that a missing key, which yields null, is not looked up again
                // on every get.
                if (!upLoadPathRead)
                {
                    upLoadPathRead = true;
                    upLoadPath = ConfigurationManager.AppSettings.Get(UpLoadPathKey);
                }

                return upLoadPath;
            }
            set
            {
                upLoadPath = value;
                upLoadPathRead = true;
            }
        }



        /// <summary>
        /// Gets/sets the upload directory scrape wild card the DataService is to use.
        /// </summary>
        /// <remarks>
        /// Property used by DataService.
        /// </remarks>
        public string FolderScan
        {
            get
            {
                // Null means unread, so a missing key is looked up again on every get.
                if (folderScan == null)
                {
                    folderScan = ConfigurationManager.AppSettings.Get(FolderScanKey);
                }
                return folderScan;
            }
            set
            {
                folderScan = value;
            }
        }

        public string EquipmentIPAddress
        {
            get
            {
                if (equipmentIPAddress == null)
                {
                    equipmentIPAddress = ConfigurationManager.AppSettings.Get(EquipmentIPAddressKey);
                }
                return equipmentIPAddress;
            }
            set
            {
                equipmentIPAddress = value;
            }
        }

        public string DatabaseServer
        {
            get
            {
                // Config is read first and then Database.txt, so a complete Server and Database
                // pair in the text file overrides the App.Config value.
                if (databaseServer == null)
                {
                    databaseServer = ConfigurationManager.AppSettings.Get(DatabaseServerKey);
                    // ReadTextFile also fills database, insertFormat and selectFormat, which are
                    // only populated after this getter has run once.
                    ReadTextFile();
                }
                return databaseServer;
            }
            set
            {
                databaseServer = value;
            }
        }



        public int RTUReadTimeout
        {
            get
            {
                // A missing or non-numeric key falls back to 1000; negative numbers parse and are
                // kept as they are.
                if (rtuTimeout == null)
                {
                    int port;
                    if (int.TryParse(ConfigurationManager.AppSettings.Get(RTUTimeoutKey), out port))
                    {
                        rtuTimeout = port;
                    }
                    else
                    {
                        rtuTimeout = 1000;
                    }
                }
                return rtuTimeout.Value;
            }
        }

        public string WebInterface
        {
            get
            {
                if (webInterface == null)
                {
                    webInterface = ConfigurationManager.AppSettings.Get(WebInterfaceKey);
                    // A missing key becomes an empty string, so this getter never returns null and
                    // the key is read only once.
                    if (webInterface == null)
                    {
                        webInterface = string.Empty;
                    }
                }
                return webInterface;
            }
        }

        public bool WebIncludeDebug
        {
            get
            {
                if (webIncludeDebug == null)
                {
                    bool value;
                    // Only "true" or "false", in any case, parse; anything else gives false.
                    if (bool.TryParse(ConfigurationManager.AppSettings.Get(WebIncludeDebugKey), out value))
                    {
                        webIncludeDebug = value;
                    }
                    else
                    {
                        webIncludeDebug = false;
                    }
                }
                return webIncludeDebug.Value;
            }
        }

        public string Database
        {
            get
            {
                if (database == null)
                {
                    database = ConfigurationManager.AppSettings.Get(DatabaseKey);
                }
                return database;
            }
            set
            {
                database = value;
            }
        }

        

        /// <summary>
        /// With the Conditional attribute, calls compile only in DEBUG builds; it appends three
        /// parent-directory steps to the path.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void RemoveDebugPath(ref string path)
        {
            // Strip debug assembly path when using App.Config to another -- usually a remote -- folder.
            path += @"\..\..\..";
        }

        /// <summary>
        /// Makes the file read happen at most once per instance, even when it fails or the file is
        /// missing.
        /// </summary>
        bool readTextFile = true;

        private void ReadTextFile()
        {
            if (readTextFile)
            {
                try
                {
                    // Cleared before the I/O, so an exception swallowed below still stops any
                    // further attempt.
                    readTextFile = false;
                    // Database.txt is looked for next to the executing assembly, not in the
                    // working directory.
                    string dbFilePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Database.txt";
                    if (System.IO.File.Exists(dbFilePath))
                    {
                        string[] dbArray = System.IO.File.ReadAllLines(dbFilePath);

                        string savedServer = null;
                        string savedDatabase = null;
                        StringBuilder stringBuilder = null;
                        string savedInsertFormat = null;
                        string savedSelectFormat = null;

                        string assembling = null;

                        foreach (var current in dbArray)
                        {

                            // Empty lines are skipped in both modes, so they never end up inside
                            // an assembled multi-line format.
                            if (current.Length > 0)
                            {
                                // Line-by-line state machine: assembling holds the tag of the open
                                // multi-line block, or null when reading plain key=value lines.
                                if (null == assembling)
                                {
                                    // Not assembling
                                    if (current.StartsWith("#")) { continue; }
                                    int index = current.IndexOf('=');
                                    // Lines without '=' or starting with '=' (empty tag) are
                                    // ignored; the tag is not trimmed, so "Server =" does not
                                    // match.
                                    if (index <= 0) { continue; }

                                    string tag = current.Substring(0, index);
                                    string value = current.Substring(index + 1);
                                    switch (tag)
                                    {
                                        case "Server":
                                            savedServer = value.Trim();
                                            break;
                                        case "Database":
                                            savedDatabase = value.Trim();
                                            break;
                                        // These two tags open a multi-line block; the text after
                                        // '=' is the first chunk, and later lines are appended
                                        // with no separator.
                                        case "ThirdPartyInsert":
                                        case "ThirdPartyExists":
                                            {
                                                stringBuilder = new StringBuilder();
                                                stringBuilder.Append(value);
                                                assembling = tag;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    // Check for new setting.
                                    int index = current.IndexOf('=');
                                    // Inside a block, only a line whose text before '=' is exactly
                                    // the open tag closes it; the value on that closing line is
                                    // dropped. Example: "ThirdPartyInsert=A", "B",
                                    // "ThirdPartyInsert=" gives "AB".
                                    if (index >= 0)
                                    {
                                        string tag = current.Substring(0, index);
                                        string value = current.Substring(index + 1);
                                        if (tag == assembling)
                                        {
                                            switch (assembling)
                                            {
                                                case "ThirdPartyInsert":
                                                    savedInsertFormat = stringBuilder.ToString();
                                                    assembling = null;
                                                    break;

                                                case "ThirdPartyExists":
                                                    savedSelectFormat = stringBuilder.ToString();
                                                    assembling = null;
                                                    break;

                                            }
                                            assembling = null;
                                        }
                                        else
                                        {
                                            // A line with '=' but a different tag is treated as
                                            // body text, so format strings may contain '='.
                                            stringBuilder.Append(current);
                                        }
                                    }
                                    else
                                    {
                                        stringBuilder.Append(current);
                                    }
                                }
                            }
                        }
                        // Server and Database are applied only as a pair; if either is missing,
                        // both config values are kept.
                        if ((!string.IsNullOrEmpty(savedServer))
                            && (!string.IsNullOrEmpty(savedDatabase)))
                        {
                            databaseServer = savedServer;
                            database = savedDatabase;
                        }

                        // Likewise, both formats must be closed before either is applied. A block
                        // still open at end of file is discarded.
                        if ((null != savedInsertFormat)
                            && (null != savedSelectFormat))
                        {
                            insertFormat = savedInsertFormat;
                            selectFormat = savedSelectFormat;
                        }
                    }
                }
                catch // Ignoring text file errors.
                {
                }  // Ignoring text file errors.
            }
        }
    }
}
