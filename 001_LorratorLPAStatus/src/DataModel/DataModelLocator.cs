/*
 * Builds the program's shared data models once, choosing a mode by whether an MQTT client
 * configuration file beside the running assembly can be read. When it can, connection details not
 * yet marked encrypted are encrypted and saved, then decrypted in memory, and an MQTT model is
 * made. Otherwise a service discovery model and a status model that starts its own comms thread
 * are made. The models sit in static properties read by other classes, so CreateInstance must run
 * before any of them is used.
 */
using System.IO;
using System.Reflection;

namespace Lorrator.LPAStatus.DataModel
{
    public static class DataModelLocator
    {
        public static ServiceDiscoveryDataModel ServiceDiscoveryDataModel { get; set; }

        public static ServiceStatusDataModel ServiceStatusDataModel { get; set; }

        public static MessageServiceStatusDataModel MessageServiceStatusDataModel { get; set; }

        public static MessageClientStatusDataModel MessageClientStatusDataModel { get; set; }

        public static MQTTStatusDataModel MQTTStatusDataModel { get; set; }

        public static void CreateInstance()
		{
            MQTTCommsProcessor.MQTTStatusClientConfiguration configuration = null;

            try
            {
                string assemblyLocation = Assembly.GetExecutingAssembly().Location;
                string path = string.Format(@"{0}\{1}", Path.GetDirectoryName(assemblyLocation), "MQTTStatusClientConfiguration.xml");

                if (File.Exists(path))
				{
                    configuration = (MQTTCommsProcessor.MQTTStatusClientConfiguration)ALRITRA.Library.Helpers.XmlHelper.Read(path, typeof(MQTTCommsProcessor.MQTTStatusClientConfiguration));

					// check encryption
					if (!configuration.ConnectionInformation.Encrypted)
					{
						// Encrypt non encrypted values
						Library.Helpers.ConfigurationSafeHelper.Encrypt(configuration.ConnectionInformation, flipText);
						// The file is rewritten only when Encrypted reads true after the call;
						// EncryptFilename is taken first and cleared, so the rewritten
						// configuration holds it as null.
						if (configuration.ConnectionInformation.Encrypted)
						{
							// an encryption has happened so save it

							string encryptFilename = configuration.ConnectionInformation.EncryptFilename;
							configuration.ConnectionInformation.EncryptFilename = null;
							ALRITRA.Library.Helpers.XmlHelper.Write(encryptFilename, configuration);
						}
					}
					// Decrypt encrypted values
					Library.Helpers.ConfigurationUnsafeHelper.Decrypt(configuration.ConnectionInformation, flipText);
				}
			}
			catch
            {
                // Any read, encryption or decryption failure falls back to service discovery mode.
                configuration = null;
            }
			if (configuration == null)
			{
				ServiceDiscoveryDataModel = new ServiceDiscoveryDataModel();
				ServiceStatusDataModel = new ServiceStatusDataModel(true);
            }
			else
			{
                MQTTStatusDataModel = new MQTTStatusDataModel(configuration);
                ServiceStatusDataModel = new ServiceStatusDataModel(false);
            }

            MessageServiceStatusDataModel = new MessageServiceStatusDataModel();
            MessageClientStatusDataModel = new MessageClientStatusDataModel();
        }

        private static string flipText = "FLIP_TEXT_PLACEHOLDER";
	}
}
