using System.Collections.Generic;
using System.IO;

namespace Lorrator.LPAServiceDiscoveryLibrary
{
    public static class ClientNICsHelper
    {
        /// <summary>
        /// The network interfaces a discovery client broadcasts on: CMPClientNICList.txt beside
        /// this assembly, one name per line, blank lines and lines starting with "*" left out.
        /// Null when there is no such file (the first interface is then used).
        /// </summary>
        public static List<string> ClientNICs()
        {
            List<string> nics = null;
            try
            {
                string nicFile = Path.Combine(Path.GetDirectoryName(typeof(ClientNICsHelper).Assembly.Location), "CMPClientNICList.txt");
                if (File.Exists(nicFile))
                {
                    nics = new List<string>();
                    foreach (string line in File.ReadAllLines(nicFile))
                    {
                        string name = line.Trim();
                        if (name.Length > 0 && !name.StartsWith("*"))
                        {
                            nics.Add(name);
                        }
                    }
                }
            }
            catch
            {
            }
            return nics;
        }
    }
}
