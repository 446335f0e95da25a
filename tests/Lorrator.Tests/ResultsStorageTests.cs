/*
 * Runs the database processor on a bus against a SQL Server database created once for the class
 * and checks what it writes. Store places the processor between recorders at the event, MODTCP and
 * status addresses. It sends batches only after the database-available message reaches the MODTCP
 * recorder, and it returns once one StatusCollection per batch has reached the status recorder.
 * The tests then read the tables back through the row classes, whose identifier caches must be
 * loaded with ReadAllIdentifiers before a name-to-ID lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ALRITRA.Library.Database;
using Lorrator.DatabaseProcessor.MessageBusIF;
using Lorrator.Library.Database;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.MessageBus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Lorrator.StatusLibrary.DataEntities;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// The database processor (002) on a bus against the SQL Server stand-in. Its controller and
    /// the row caches live once per process, so every test here shares one new database.
    /// </summary>
    public class ResultsStorageTests
    {
        /// <summary>
        /// The static initializer runs once, so every test and bus in this class writes to the same
        /// new database. The tests stay apart by using different serial numbers.
        /// </summary>
        private static readonly ServerDatabaseName Name = CreateDatabase();

        private static ServerDatabaseName CreateDatabase()
        {
            ServerDatabaseName name = SqlStandIn.NewName("LPAResults");
            bool? created;
            LPADatabaseFactory.OpenOrCreateDatabase(name, 5, true, out created);
            return name;
        }

        private static DatabaseConfiguration Configuration(string path = null)
        {
            // Subscribers is an empty list. Path stays null unless a folder is passed, which only
            // BatchIsStoredAndReadBack does.
            return new DatabaseConfiguration { Path = path, SQLServer = Name.ServerName, SQLDatabase = Name.DatabaseName, Subscribers = new List<Address>() };
        }

        private static DatabaseNewResults Batch(uint serial, bool allResults, params int[] testNumbers)
        {
            // Test number n is stamped n minutes after the start time and referenced as REF plus
            // n. For example, test 2 gets REF2 and the start plus 120 seconds, so rows sort and
            // look up predictably.
            uint start = TimestampHelper.Convert(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc));
            return new DatabaseNewResults
            {
                SerialNumber = serial,
                AllResults = allResults,
                Address = "127.0.0.1",
                Results = testNumbers.Select(n => new LogInfoUpload
                {
                    Identifier = serial,
                    Reference = "REF" + n,
                    TimeStamp = start + (uint)(60 * n),
                    LogInfo = new LogInfo { TestNumber = n, Count = new[] { 800, 400, 200, 100, 50, 25, 12, 6 }, RHValue = 45.5, TemperatureValue = 21.25 }
                }).ToList()
            };
        }

        /// <summary>
        /// Starts 002 as 015 joins it, waits until it reports the database available, sends the
        /// batches and waits until each has gone on to the status processor.
        /// </summary>
        private static EventCollector Store(DatabaseConfiguration configuration, params DatabaseNewResults[] batches)
        {
            var bus = new MessageContextSwitch(new MessageBusRouter());
            var events = new EventCollector();
            var modtcp = new RecordingPackage();
            var status = new RecordingPackage();
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(MODTCPAddress.Identifier, modtcp);
            bus.Add(StatusAddress.Identifier, status);
            bus.Add(DatabaseAddress.Identifier, new DatabaseMessageBusSolder(configuration));
            bus.Start();
            try
            {
                // The processor must first report the database as available at the MODTCP address.
                // The 20-second limit leaves time for it to open the database before any batch is
                // sent.
                Assert.True(modtcp.WaitFor<MODBusDatabaseAvailable>(a => a.Length == 1, 20000), "database available");
                foreach (DatabaseNewResults batch in batches)
                {
                    bus.RouteMessage(new GenericMessage { Destination = new DatabaseAddress(), Payload = batch });
                }
                // Each handled batch is expected to pass one StatusCollection on to the status
                // address. Counting them shows that every batch was processed before Stop.
                Assert.True(status.WaitFor<StatusCollection>(c => c.Length == batches.Length, 20000), "batches handled");
            }
            finally
            {
                bus.Stop();
            }
            return events;
        }

        private static List<LogRow> Logs(IDatabaseInterface db, uint serial)
        {
            // Loads the machine identifier cache that MachineToID looks up, so the machine the
            // processor stored can be found.
            MachineRow.ReadAllIdentifiers(db);
            Guid? machine = MachineRow.MachineToID(serial.ToString());
            Assert.NotNull(machine);
            return LogRow.Read(db, "[TestNumber]", db.Format("[MachineID] = {0}", machine.Value));
        }

        [Fact]
        public void BatchIsStoredAndReadBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "ResultsStorage" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            DatabaseNewResults batch = Batch(9101, false, 1, 2);
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // The default culture for new threads is switched to one with a comma decimal
            // separator while the processor runs, and it is restored before the assertions. This
            // way the stored numbers and the CSV are produced under a non-English culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                Store(Configuration(path), batch);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }

            // One CSV is expected in the folder for the batch, with the serial padded to five
            // digits in its name.
            Assert.Single(Directory.GetFiles(path, "SRV-09101-*.csv"));
            IDatabaseInterface db = LPADatabaseFactory.OpenDatabase(Name, 5, true);
            List<LogRow> logs = Logs(db, 9101);
            Assert.Equal(new int?[] { 1, 2 }, logs.Select(l => l.TestNumber));
            // The stored TestDateTime is compared with the batch's uint timestamp converted back
            // to a DateTime.
            Assert.Equal(TimestampHelper.Convert(batch.Results[1].TimeStamp), logs[1].TestDateTime);
            Assert.Equal(45.5, logs[1].RH);
            TestReferenceRow.ReadAllIdentifiers(db);
            Assert.Equal(TestReferenceRow.TestReferenceToID("REF2"), logs[1].TestReferenceID);
            List<CountRow> counts = CountRow.Read(db, "[CountIndex]").Where(c => c.LogID == logs[1].LogID).ToList();
            // Each count is stored as its own row. The rows are keyed by CountIndex 4, 6, 14, 21,
            // 25, 38, 50 and 68 and hold the batch's eight counts in order.
            Assert.Equal(new[] { 4, 6, 14, 21, 25, 38, 50, 68 }, counts.Select(c => c.CountIndex));
            Assert.Equal(batch.Results[1].LogInfo.Count, counts.Select(c => c.CountValue));
        }

        [Fact]
        public void RepeatedAllResultsBatchIsStoredOnce()
        {
            // The same full-download batch is sent twice. The test expects only three logs for the
            // machine, and an event saying all three repeated items of the second batch were
            // removed.
            EventCollector events = Store(Configuration(), Batch(9102, true, 1, 2, 3), Batch(9102, true, 1, 2, 3));

            Assert.Equal(3, Logs(LPADatabaseFactory.OpenDatabase(Name, 5, true), 9102).Count);
            Assert.Contains("Removed 3/3 items in a full download from 9102", events.Texts);
        }

        /// <summary>
        /// A count row's update, read and delete statements name the Count_Table columns its insert
        /// uses.
        /// </summary>
        [Fact]
        public void CountRowIsUpdatedReadAndDeleted()
        {
            IDatabaseInterface db = LPADatabaseFactory.OpenDatabase(Name, 5, true);
            var row = new CountRow { LogID = Guid.NewGuid(), CountIndex = 4, CountValue = 800 };
            // The CountID the row holds after the insert is used below to read back and delete the
            // same record.
            db.ExecuteCommand(row.AddRowSQL(db));
            row.CountValue = 900;
            db.ExecuteCommand(row.UpdateRowSQL(db));

            var read = new CountRow(row.CountID);
            Assert.True(read.ReadRow(db));
            Assert.Equal(row.LogID, read.LogID);
            Assert.Equal(900, read.CountValue);
            db.ExecuteCommand(row.DeleteRowSQL(db));
            Assert.False(new CountRow(row.CountID).ReadRow(db));
        }

        [Fact]
        public void ThirdPartyStatementsAreUsedWhenConfigured()
        {
            IDatabaseInterface db = LPADatabaseFactory.OpenDatabase(Name, 5, true);
            // The table is created in the shared database, with columns matching the placeholders
            // of the insert below.
            db.ExecuteCommand("CREATE TABLE [ThirdParty_Table] ([LogID] uniqueidentifier NOT NULL, [Machine] nvarchar(20) NOT NULL, [TestNumber] int NOT NULL, [DateTime] datetime2 NOT NULL, [RH] float NULL, [ISO4] int NOT NULL)");
            DatabaseConfiguration configuration = Configuration();
            // The placeholders pick the processor's values by position. The test expects {17} to
            // carry the ISO class of the first count, 800.
            configuration.ThirdPartyInsert = "INSERT INTO [ThirdParty_Table] ([LogID], [Machine], [TestNumber], [DateTime], [RH], [ISO4]) VALUES ({0}, {1}, {2}, {3}, {7}, {17})";
            configuration.ThirdPartySelect = "SELECT [DateTime], [TestNumber] FROM [ThirdParty_Table] WHERE [DateTime] >= {0} AND [DateTime] <= {1} AND [Machine] = {2}";

            // Both batches carry the same two results. The two rows expected below show that the
            // select finds the first batch's rows, so the second batch adds none.
            Store(configuration, Batch(9103, true, 1, 2), Batch(9103, true, 1, 2));

            var iso = new List<int>();
            using (IDataReader reader = db.ExecuteReader("SELECT [ISO4] FROM [ThirdParty_Table] WHERE [Machine] = '9103'"))
            {
                while (reader.Read())
                {
                    iso.Add(reader.GetInt32(0));
                }
            }
            Assert.Equal(new[] { ISOHelper.ISO(800), ISOHelper.ISO(800) }, iso);
            MachineRow.ReadAllIdentifiers(db);
            // No machine row is expected for 9103, because the results are expected only in the
            // third-party table.
            Assert.Null(MachineRow.MachineToID("9103"));
        }
    }
}
