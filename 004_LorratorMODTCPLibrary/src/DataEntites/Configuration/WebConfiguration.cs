using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    public class WebConfiguration
    {
        /// <summary>
        /// Configurable list of HTTP http servers we can support
        /// </summary>
        /// <remarks>
        /// Driver will add their own entry for arbitray uniqe equipment ID, which lets us overide this list
        /// if there is a conlciting entry in Web.Config
        /// 
        /// http://localhost:20001/00000000-0000-0000-0000-000000000003/
        /// </remarks>
        public List<string> Prefixes { get; set; }
        /// <summary>
        /// Disabled and IncludeDebug are both false by default; IncludeDebug can mirror
        /// AppSettings.WebIncludeDebug.
        /// </summary>
        public bool Disabled { get; set; }
        public bool IncludeDebug { get; set; }
    }

}
