/*
 * Builds the MODTCPServiceConfiguration for the service from the startup parameters, the device
 * list read from Devices.xml, and optional XML files beside the executing assembly. Create first
 * fills most sections straight from the startup parameters. It then adds the MQTT, MQTT import and
 * serial-port files, the device list, and the discovery, status and upload settings. Failures in
 * the optional files are caught, so a bad file leaves that section unset or at its default instead
 * of stopping startup. MQTT files whose connection information is not yet encrypted are encrypted
 * and written back, then decrypted in memory before use.
 */
using Lorrator.Library.Helpers;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using PLibConfiguration = Lorrator.Library.DataEntities.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using IOHelper = ALRITRA.Library.Helpers;


namespace Lorrator.MODTCPInterfaceServiceLibrary
{
    internal class Configuration
    {
        /// <summary>
        /// Passed unchanged to every Encrypt and Decrypt call in this class, for both the MQTT and
        /// the MQTT import connection information.
        /// </summary>
        static string flipText = "FLIP_TEXT_PLACEHOLDER";

        /// <summary>
        /// Returns a new configuration on each call. networkConfig may be null, and the device list
        /// then starts empty. Sections not covered by startupParameters get fixed values here, such
        /// as live update on port 50004 and hardware discovery with both ports 0.
        /// </summary>
        internal static MODTCPServiceConfiguration Create(StartupParameters startupParameters, PLibConfiguration.NetworkConfiguration networkConfig)
        {
            MODTCPServiceConfiguration config = new MODTCPServiceConfiguration()
                {
                    MODTCPConfiguration = new MODTCPConfiguration()
                        {
                            RTUReadTimeout = startupParameters.RTUReadTimeout
                        },
                    DataServiceConfiguration = new DataServiceConfiguration()
                        {
                            IPAddress = startupParameters.ServerAddress,
                            Port = unchecked((int)startupParameters.ServerPort),
                            EquipmentID = startupParameters.EquipmentID,
                            DisplayResponse = startupParameters.DisplayResponse,
                            FolderScan = startupParameters.FolderScan,
                            DriverVersion = 1
                        },
                    LPServiceConfiguration = new LPServiceConfiguration()
                        {
                            Port = unchecked((int)startupParameters.ServerPort)
                        },
                    DatabaseConfiguration = new DatabaseConfiguration()
                        {
                            Path = startupParameters.UploadPath,
                            SQLServer = startupParameters.DatabaseServer,
                            SQLDatabase = startupParameters.Database,
                            ThirdPartyInsert = startupParameters.ThirdPartyInsert,
                            ThirdPartySelect = startupParameters.ThirdPartySelect,
                            Subscribers = new List<Lorrator.Library.DataEntities.Messages.BusAddresses.Address>()
                        },
                    HardwareDiscoveryConfiguration = new HardwareDiscoveryConfiguration()
                        {
                            ReceivePort = 0,
                            TransmitPort = 0,
                            NICs = startupParameters.DeviceNICs
                        },
                    LiveUpdateConfiguration = new MODTCPLibrary.DataEntites.Configuration.LiveUpdateConfiguration()
                        {
                            Port = (ushort)50004
                        },
                    MQTTConfiguration = new MODTCPLibrary.DataEntites.Configuration.MQTTConfiguration(),
                    WebConfiguration = new MODTCPLibrary.DataEntites.Configuration.WebConfiguration()
                };

            // A null, empty or "-" web interface disables the web component, and StartProcessors
            // then leaves it off the bus; any other value becomes the single listen prefix.
            if (String.IsNullOrEmpty(startupParameters.WebInterface) ||
                startupParameters.WebInterface == "-")
            {
                config.WebConfiguration.Disabled = true;
            }
            else
            {
                if (!String.IsNullOrEmpty(startupParameters.WebInterface))
                {
                    config.WebConfiguration.Prefixes = new List<string>();
                    config.WebConfiguration.Prefixes.Add(startupParameters.WebInterface);
                }
                config.WebConfiguration.IncludeDebug = startupParameters.WebIncludeDebug;
            }

            // Optional configuration files are looked up in the folder of the executing assembly,
            // joined with Windows backslash separators.
            string startingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string mqttConfig = string.Format("{0}\\MQTTConfiguration.xml", startingDirectory);
            if (File.Exists(mqttConfig))
            {
                try
                {
                    // A missing file keeps the empty MQTTConfiguration created above; a file with
                    // no connection information or broker makes ProcessEncryption return null,
                    // which replaces it.
                    MQTTConfiguration mqttConfiguration = (MQTTConfiguration)IOHelper.XmlHelper.Read(mqttConfig, typeof(MQTTConfiguration));
                    config.MQTTConfiguration = ProcessEncryption(mqttConfiguration);
                }
                catch (Exception e)
                {
                    // Read and encryption failures are only traced, and the earlier MQTT section
                    // stays in place.
                    Trace.WriteLine("MQTT configuration error: " + e.Message);
                }
            }

            mqttConfig = string.Format("{0}\\MQTTImportConfiguration.xml", startingDirectory);
            if (File.Exists(mqttConfig))
            {
                try
                {
                    MQTTImportConfiguration mqttImportConfiguration = (MQTTImportConfiguration)IOHelper.XmlHelper.Read(mqttConfig, typeof(MQTTImportConfiguration));
                    // MQTTImportConfiguration stays null unless this file exists and names a
                    // broker.
                    config.MQTTImportConfiguration = ProcessImportEncryption(mqttImportConfiguration);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("MQTT import configuration error: " + e.Message);
                }
            }

            string serialPortConfig = string.Format("{0}\\SerialPortDevicesConfiguration.xml", startingDirectory);
            if (File.Exists(serialPortConfig))
            {
                // A malformed serial-port file is ignored without any trace, leaving
                // SerialPortDevicesConfiguration unset.
                try
                {
                    SerialPortDevicesConfiguration serialConfig = (SerialPortDevicesConfiguration)IOHelper.XmlHelper.Read(serialPortConfig, typeof(SerialPortDevicesConfiguration));
                    config.MODTCPConfiguration.SerialPortDevicesConfiguration = serialConfig;
                }
                catch { }
            }

            // A new list is filled with the Devices.xml entries, so later additions do not change
            // networkConfig's own list.
            config.MODTCPConfiguration.DeviceList = new List<PLibConfiguration.NetworkDeviceInfo>();
            if (networkConfig != null && networkConfig.DeviceList != null)
            {
                config.MODTCPConfiguration.DeviceList.AddRange(networkConfig.DeviceList);
            }
            if (!String.IsNullOrEmpty(startupParameters.IPAddress))
            {
                // The literal "Discover" discards even the Devices.xml entries; StartProcessors
                // then sees a null list and registers the hardware discovery component.
                if (startupParameters.IPAddress == "Discover")
                {
                    config.MODTCPConfiguration.DeviceList = null;
                }
                else
                {
                    int port = startupParameters.HardwareInterfacePort ?? 502;
                    var protocol = Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol.PortToProtocol(port);

                    PLibConfiguration.NetworkDeviceInfo networkDeviceInfo = new PLibConfiguration.NetworkDeviceInfo();
                    networkDeviceInfo.Connection = new Library.Hardware.ConnectionInfo()
                        {
                            Address = startupParameters.IPAddress,
                            Protocol = protocol
                        };
                    config.MODTCPConfiguration.DeviceList.Add(networkDeviceInfo);
                }
            }

            config.NetworkDiscoveryConfiguration = new NetworkDiscoveryConfiguration()
                {
                    Port = startupParameters.NetworkDiscoveryPort,
                    StatusPort = startupParameters.StatusPort,
                    Database = startupParameters.Database,
                    DatabaseServer = startupParameters.DatabaseServer
                };

            config.StatusConfiguration = new StatusConfiguration()
                {
                    Port = startupParameters.StatusPort
                };

            // Upload settings exist only when an upload port is given; without one both upload
            // sections stay null and neither upload component starts.
            if (startupParameters.UploadPort != null)
            {
                config.UploadDiscoveryConfiguration =
                    new UploadDiscoveryConfiguration()
                    {
                        Port = startupParameters.UploadPort.Value
                    };

                if (!String.IsNullOrEmpty(startupParameters.UploadPath))
                {
                    // Any folder error is swallowed and UploadConfiguration stays null. The MODTCP
                    // component then gets no upload path, and the upload component is not started.
                    try
                    {
                        string path = startupParameters.UploadPath;
                        // Creates the upload folder if it is missing and then checks again, so
                        // UploadConfiguration is set only for a folder that exists.
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        if (Directory.Exists(path))
                        {
                            // Ensures the stored path always ends in a separator.
                            if (!path.EndsWith("\\"))
                            {
                                path += "\\";
                            }
                            config.UploadConfiguration =
                                new UploadConfiguration()
                                {
                                    Path = path,
                                    Port = (ushort)(config.UploadDiscoveryConfiguration.Port + 3)
                                };
                        }
                    }
                    catch { }
                }
            }

            // Uses the same broker test as StartProcessors, so the database subscribes to MQTT
            // exactly when the MQTT component is registered.
            if (config.MQTTConfiguration != null &&
                config.MQTTConfiguration.ConnectionInformation != null &&
                !String.IsNullOrEmpty(config.MQTTConfiguration.ConnectionInformation.Broker))
            {
                config.DatabaseConfiguration.Subscribers.Add(new MQTTAddress());
            }

            return config;
        }

        /// <summary>
        /// Returns null when there is no connection information or broker. Unencrypted connection
        /// information is encrypted; if that succeeds, the whole configuration is rewritten to the
        /// file named by EncryptFilename, with that field cleared first so the written file does
        /// not carry it. Decrypt then works on the same object, so the returned configuration holds
        /// decrypted values while the rewritten file keeps the encrypted ones.
        /// </summary>
        private static MQTTConfiguration ProcessEncryption(MQTTConfiguration mqttConfiguration)
        {
            MQTTConfiguration mqttConfig = null;
            if (mqttConfiguration.ConnectionInformation != null &&
                mqttConfiguration.ConnectionInformation.Broker != null)
            {
                if (!mqttConfiguration.ConnectionInformation.Encrypted)
                {
                    ConfigurationSafeHelper.Encrypt(mqttConfiguration.ConnectionInformation, flipText);
                    // Encrypted is checked again after Encrypt, and the file is rewritten only
                    // when the flag has actually become set.
                    if (mqttConfiguration.ConnectionInformation.Encrypted)
                    {
                        string p = mqttConfiguration.ConnectionInformation.EncryptFilename;
                        mqttConfiguration.ConnectionInformation.EncryptFilename = null;
                        IOHelper.XmlHelper.Write(p, mqttConfiguration);
                    }
                }
                ConfigurationUnsafeHelper.Decrypt(mqttConfiguration.ConnectionInformation, flipText);
                mqttConfig = mqttConfiguration;
            }
            return mqttConfig;
        }

        /// <summary>
        /// Same steps as ProcessEncryption, applied to the import configuration and writing that
        /// object back to its own EncryptFilename.
        /// </summary>
        private static MQTTImportConfiguration ProcessImportEncryption(MQTTImportConfiguration mqttImportConfiguration)
        {
            MQTTImportConfiguration mqttConfig = null;
            if (mqttImportConfiguration.ConnectionInformation != null &&
                mqttImportConfiguration.ConnectionInformation.Broker != null)
            {
                if (!mqttImportConfiguration.ConnectionInformation.Encrypted)
                {
                    ConfigurationSafeHelper.Encrypt(mqttImportConfiguration.ConnectionInformation, flipText);
                    if (mqttImportConfiguration.ConnectionInformation.Encrypted)
                    {
                        string p = mqttImportConfiguration.ConnectionInformation.EncryptFilename;
                        mqttImportConfiguration.ConnectionInformation.EncryptFilename = null;
                        IOHelper.XmlHelper.Write(p, mqttImportConfiguration);
                    }
                }
                ConfigurationUnsafeHelper.Decrypt(mqttImportConfiguration.ConnectionInformation, flipText);
                mqttConfig = mqttImportConfiguration;
            }
            return mqttConfig;
        }
    }
}
