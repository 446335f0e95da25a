/*
 * Plain, serializable holder for database settings: a path, SQL server and database names, two
 * third-party query texts and the subscriber addresses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;

using Lorrator.Library.DataEntities.Messages;
using Lorrator.Library.DataEntities.Messages.BusAddresses;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class DatabaseConfiguration
    {
        public string Path { get; set; }
        public string SQLServer { get; set; }
        public string SQLDatabase { get; set; }
        public string ThirdPartyInsert { get; set; }
        public string ThirdPartySelect { get; set; }

        /// <summary>
        /// Null unless set or deserialized, so check it before iterating.
        /// </summary>
        public List<Address> Subscribers { get; set; }
    }

}
