/*
 * Builds StartupParameters from application settings. Most values are copied straight from
 * AppSettings.Instance. The status port and the upload path's trailing backslash are derived, and
 * the device NIC list is read from a text file beside the executing assembly. FromConfig does not
 * set ConfigFile, Start, EquipmentID, HardwareInterfacePort, DataPort, HelpDisplayed or
 * DisplayResponse. Those keep their type defaults: null, false, Guid.Empty or no value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lorrator.MODTCPInterfaceServiceLibrary
{
    public class Startup
    {
        public static StartupParameters FromConfig()
        {
            StartupParameters sp = new StartupParameters();
            sp.ServerAddress = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.ServerAddress;
            sp.ServerPort = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.ServerPort;
            sp.NetworkDiscoveryPort = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.NetworkDiscoveryPort;
            // The status port sits two above the discovery port, e.g. 5000 gives 5002. A discovery
            // port of 0 leaves the status port at 0. The sum is cast back to ushort, so in an
            // unchecked context 65534 wraps to 0.
            if (sp.NetworkDiscoveryPort != 0)
            {
                sp.StatusPort = (ushort)(sp.NetworkDiscoveryPort + 2);
            }
            else
            {
                sp.StatusPort = 0;
            }
            sp.UploadPort = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.UpLoadPort;
            sp.UploadPath = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.UpLoadPath;
            // Adds a backslash when missing, e.g. "D:\Uploads" becomes "D:\Uploads\". A null or
            // empty path is left unchanged.
            if (!string.IsNullOrEmpty(sp.UploadPath) && !sp.UploadPath.EndsWith("\\"))
            {
                sp.UploadPath += "\\";
            }

            sp.FolderScan = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.FolderScan;
            sp.IPAddress = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.EquipmentIPAddress;
            sp.DatabaseServer = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.DatabaseServer;
            sp.Database = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.Database;
            sp.ThirdPartyInsert = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.InsertFormat;
            sp.ThirdPartySelect = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.SelectFormat;

            // May be null; see ServerNICs.
            sp.DeviceNICs = ServerNICs();

            sp.RTUReadTimeout = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.RTUReadTimeout;

            sp.WebInterface = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.WebInterface;
            sp.WebIncludeDebug = Lorrator.MODTCPLibrary.DataEntites.Configuration.AppSettings.Instance.WebIncludeDebug;

            return sp;
        }

        private static List<string> ServerNICs()
        {
            // Stays null when the file is missing or reading it throws. Becomes an empty list when
            // the file holds only blank or starred lines.
            List<string> ret = null;
            try
            {
                string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The file is looked up in the directory of the executing assembly, not the
                // working directory.
                string nicFile = string.Format("{0}\\CMPServerNICList.txt", Path.GetDirectoryName(location));
                if (File.Exists(nicFile))
                {
                    string[] raw = System.IO.File.ReadAllLines(nicFile);
                    ret = new List<string>();
                    foreach (string line in raw)
                    {
                        string filtered = line.Trim();
                        // Lines are trimmed first, so indented lines starting with "*" are also
                        // skipped.
                        if (!string.IsNullOrEmpty(filtered) && !filtered.StartsWith("*"))
                        {
                            ret.Add(filtered);
                        }
                    }
                }
            }
            catch { }

            return ret;
        }
    }

    public class StartupParameters
    {
        public const int DefaultPort = 502;

        public string ConfigFile { get; private set; }
        public string IPAddress { get; set; }
        public string ServerAddress { get; set; }
        public ushort ServerPort { get; set; }
        public string FolderScan { get; set; }
        public bool Start { get; set; }
        public Guid EquipmentID { get; set; }

        public ushort? HardwareInterfacePort { get; set; }
        public ushort? DataPort { get; set; }

        public ushort NetworkDiscoveryPort { get; set; }
        public ushort StatusPort { get; set; }
        public ushort? UploadPort { get; set; }
        public string UploadPath { get; set; }
        public bool HelpDisplayed { get; set; }
        public bool DisplayResponse { get; set; }
        public string DatabaseServer { get; set; }
        public string Database { get; set; }
        public string ThirdPartyInsert { get; set; }
        public string ThirdPartySelect { get; set; }
        public List<string> DeviceNICs { get; set; }
        public int RTUReadTimeout { get; set; }

        public string WebInterface { get; set; }
        public bool WebIncludeDebug { get; set; }
    }
}
