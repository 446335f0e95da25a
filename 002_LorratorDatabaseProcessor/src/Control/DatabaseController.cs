/*
 * Takes each batch of downloaded test results and fans it out. It writes a CSV through
 * UploadResults when a path is configured and stores the batch in SQL, using either the built-in
 * LogRow and CountRow statements or configured third-party statements. It then passes the batch to
 * every configured subscriber and sends a capped StatusCollection to the status listener.
 * Initialise must run before ProcessNewResults or ProcessTimer, because both read configuration
 * without a null check. ProcessTimer drives the database open and retries after a countdown; until
 * an open is reached, SQL storage is skipped. Every call on an optional listener is guarded by a
 * null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Lorrator.Library.Database;
using Lorrator.Library.DataEntities;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.Helpers;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.UploadLibrary;
using ALRITRA.Library.Database;

namespace Lorrator.DatabaseProcessor.Control
{
    /// <summary>
    /// Only one controller is meant to exist, reached through Instance; the constructor is the
    /// default one, so all state starts at field defaults.
    /// </summary>
    internal class DatabaseController
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static DatabaseController instance = null;

        // open database flag
        private bool openDatabase = true;

        /// <summary>
        /// Paired by position with LogInfo.Count: the value at position i becomes the CountIndex of
        /// the total row holding Count[i], so eight count values are expected.
        /// </summary>
        private static int[] totals = { 4, 6, 14, 21, 25, 38, 50, 68 };

        // configuration
        private DatabaseConfiguration configuration = null;

        // database server
        private ServerDatabaseName serverDatabaseName = null;

        // timing
        private int timeOut;
        /// <summary>
        /// Loaded into timeOut after a failed open. With ticks of 100, timeOut falls 1000, 900, … 0
        /// over ten ticks, and the retry happens on the eleventh tick.
        /// </summary>
        const int OpenTimeout = 1000;

        // this is our reference to the database
        private ALRITRA.Library.Database.IDatabaseInterface lpaDatabase;

        internal IDatabaseSubscriberListener DatabaseSubscriberListener { get; set; }
        public IEventListener EventListener { get; set; }
        public ILiveUpdateListener LiveUpdateListener { get; set; }
        public IStatusUpdateListener StatusUpdateListener { get; set; }
        public IMODTCPListener MODTCPListener { get; set; }

        /// <summary>
        /// Lazily builds the single instance on first access; later reads return the same object.
        /// </summary>
        public static DatabaseController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DatabaseController();
                }

                return instance;
            }
        }

        // Test
        public void ProcessTestMessage(TestMessage message)
        {
            // The test message is only echoed as a debug event; nothing is stored.
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage { Text = string.Format("Database processor received test message: {0}", message.Message) });
            }
        }

        // Database
        public void ProcessNewResults(DatabaseNewResults message)
        {
            // The CSV step runs first and has no catch here, so an exception from it would skip
            // SQL, subscribers and status. ProcessForSQL catches its own errors, so a database
            // failure does not stop the later steps.
            ProcessForLPAView(message);
            ProcessForSQL(message);

            // The same message object goes to each subscriber address in list order; an address
            // listed twice receives it twice.
            if ((DatabaseSubscriberListener != null) && (configuration.Subscribers != null) && (configuration.Subscribers.Count > 0))
            {
                foreach (Address address in configuration.Subscribers)
                {
                    DatabaseSubscriberListener.ProcessNewResults(address, message);
                }
            }

            StatusCollection statusCollection = StatusInfo(message);
            ProcessForStatus(statusCollection);
        }

        /// <summary>
        /// Forwards the address change unchanged to the status side; it is dropped when no status
        /// listener is set.
        /// </summary>
        public void ProcessAddressChangeRequest(DatabaseAddressChangeRequest message)
        {
            // pass request on if we have a valid status update listener
            if (StatusUpdateListener != null)
            {
                StatusUpdateListener.ProcessAddressChangeRequest(new StatusAddressChangeRequest { Address = message.Address, HardwareAddress = message.HardwareAddress });
            }
        }

        /// <summary>
        /// Builds the status view from the results in message order, capped at
        /// StatusCollection.MaxResults. Each Count array is copied into a new array, so the status
        /// entries do not share arrays with the message.
        /// </summary>
        private StatusCollection StatusInfo(DatabaseNewResults message)
        {
            StatusCollection returnResults = new StatusCollection
            {
                HardwareAddress = message.HardwareAddress,
                Address = message.Address,
                Identifier = message.SerialNumber.ToString(),
                Results = new List<StatusResult>(),
                TestInterval = message.TestInterval,
            };

            int rowcount = 0;
            foreach (LogInfoUpload result in message.Results)
            {
                StatusResult statusResult = new StatusResult
                {
                    TestNumber = result.LogInfo.TestNumber,
                    GroupByAssociatedInformation = result.Reference,
                    TestDateTime = TimestampHelper.Convert(result.TimeStamp),
                    Type = (int)Library.Database.LogRow.LogType.ISO4406,
                    RH = result.LogInfo.RHValue,
                    Temperature = result.LogInfo.TemperatureValue
                };
                statusResult.Count = new int[result.LogInfo.Count.Length];
                Array.Copy(result.LogInfo.Count, statusResult.Count, statusResult.Count.Length);

                returnResults.Results.Add(statusResult);

                // The count is checked after each add, so with MaxResults 3 and five results
                // exactly the first three are kept.
                if ((++rowcount) == StatusCollection.MaxResults)
                {
                    break;
                }
            }

            return returnResults;
        }

        private void ProcessForStatus(StatusCollection statusCollection)
        {
            if (StatusUpdateListener != null)
            {
                StatusUpdateListener.ProcessNewResults(statusCollection);
            }
        }

        /// <summary>
        /// Runs only when a CSV path is configured; with no path there is no file and no live
        /// update either.
        /// </summary>
        private void ProcessForLPAView(DatabaseNewResults message)
        {
            if (!string.IsNullOrEmpty(configuration.Path))
            {
                // create the upload and insert new results
                UploadResults uploadResults = new UploadResults(configuration.Path)
                {
                    EventListener = EventListener
                };

                // Serial 42 gives the prefix "SRV-00042-"; D5 pads to at least five digits and
                // does not cut longer serials.
                string defaultFilenameEntry = string.Format("SRV-{0:D5}-", message.SerialNumber);

                uploadResults.GenerateCSV(Guid.NewGuid(), message.Results, defaultFilenameEntry, false);

                // also need to announce it on the live update
                if ((LiveUpdateListener != null) && !message.AllResults)
                {
                    // Full downloads are written to the CSV but not announced live; only ordinary
                    // new-result batches are.
                    LiveUpdateListener.ProcessNewResults(message);
                }
            }
        }

        private void ProcessForSQL(DatabaseNewResults message)
        {
            // lpaDatabase is set only once an open succeeded. Before that the machine and test
            // reference lookups would cache ids that were never stored.
            if (lpaDatabase != null)
            {
                // Any exception ends the rest of this message and is reported. Uploads already
                // executed stay stored, later ones are not inserted.
                try
                {
                    // A full download may repeat results already stored, so that case is filtered
                    // against the database; any other batch is inserted as it stands.
                    List<LogInfoUpload> uploadsToProcess;

                    if (message.AllResults)
                    {
                        // we only need to process uploads that might be missing, so filter them
                        uploadsToProcess = new List<LogInfoUpload>();

                        // An empty full download leaves uploadsToProcess empty, and no info event
                        // is raised.
                        if (message.Results.Count > 0)
                        {
                            List<Tuple<LogInfoUpload, DateTime>> filteredResults = new List<Tuple<LogInfoUpload, DateTime>>();

                            // calculate time bounds
                            DateTime timeLow = DateTime.MaxValue;
                            // The bounds start inverted so the first result sets both; a single
                            // result gives timeLow equal to timeHigh, and the query still matches
                            // it because both comparisons are inclusive.
                            DateTime timeHigh = DateTime.MinValue;
                            foreach (LogInfoUpload result in message.Results)
                            {
                                DateTime uploadDateTime = TimestampHelper.Convert(result.TimeStamp);

                                if (uploadDateTime > timeHigh)
                                {
                                    timeHigh = uploadDateTime;
                                }
                                if (uploadDateTime < timeLow)
                                {
                                    timeLow = uploadDateTime;
                                }

                                filteredResults.Add(new Tuple<LogInfoUpload, DateTime>(result, uploadDateTime));
                            }

                            // The configured third-party select is formatted with timeLow,
                            // timeHigh and the serial number, in that order, and must yield rows
                            // that ReadThirdPartyCache can read.
                            List<LogRow> existingLogs;

                            // this needs to match the SRV number, which is the machine id
                            if (string.IsNullOrEmpty(configuration.ThirdPartySelect))
                            {
                                // find out the machine associated with this serial number
                                MachineRow machine = MachineRow.Lookup(message.SerialNumber.ToString(), lpaDatabase);

                                string whereClause = lpaDatabase.Format("{0} >= {1} AND {0} <= {2} AND {3} = {4}",
                                    new VerbatimString(LogRow.FullColumnName(LogRow.ColumnIndex.DateTime)),
                                    timeLow, timeHigh,
                                    new VerbatimString(LogRow.FullColumnName(LogRow.ColumnIndex.MachineID)),
                                    machine.MachineID);

                                existingLogs = LogRow.Read(lpaDatabase, null, whereClause);
                            }
                            else
                            {
                                // the configured select statement is given the time bounds and the serial number
                                string selectStatement = lpaDatabase.Format(configuration.ThirdPartySelect,
                                    timeLow,
                                    timeHigh,
                                    message.SerialNumber.ToString());

                                existingLogs = LogRow.ReadThirdPartyCache(lpaDatabase, selectStatement);
                            }

                            // A stored row matches an incoming one only on an equal timestamp and
                            // an equal test number, and removes just the first such match. Two
                            // identical incoming results against one stored row leave one of them
                            // to be inserted.
                            foreach (LogRow alreadyInserted in existingLogs)
                            {
                                // find the matching incoming row and remove it
                                Tuple<LogInfoUpload, DateTime> alreadyFound = filteredResults.FirstOrDefault(f =>
                                    (f.Item2 == alreadyInserted.TestDateTime) &&
                                    (f.Item1.LogInfo.TestNumber == alreadyInserted.TestNumber));

                                if (alreadyFound != null)
                                {
                                    filteredResults.Remove(alreadyFound);
                                }
                            }

                            foreach (Tuple<LogInfoUpload, DateTime> result in filteredResults)
                            {
                                uploadsToProcess.Add(result.Item1);
                            }

                            // we should notify somebody about it
                            if (EventListener != null)
                            {
                                // insertCount holds how many results were dropped as already
                                // stored: 10 received and 7 kept gives "Removed 3/10".
                                int insertCount = message.Results.Count - uploadsToProcess.Count;
                                EventListener.ProcessInfo(new EventInfoMessage { Text = string.Format("Removed {0}/{1} items in a full download from {2}", insertCount, message.Results.Count, message.SerialNumber) });
                            }
                        }
                    }
                    else
                    {
                        // Not a full download, so the message's own list is used with no duplicate
                        // check.
                        uploadsToProcess = message.Results;
                    }

                    // fire everything into SQL
                    if (string.IsNullOrEmpty(configuration.ThirdPartyInsert))
                    {
                        // and add new results
                        foreach (LogInfoUpload upload in uploadsToProcess)
                        {
                            // Each upload is built into one batch, a log row followed by its eight
                            // total rows, and sent as a single command.
                            StringBuilder sb = new StringBuilder();

                            LogInfo logInfo = upload.LogInfo;

                            // The machine is the message SerialNumber, as in the duplicate filter
                            // above.
                            MachineRow machine = MachineRow.Lookup(message.SerialNumber.ToString(), lpaDatabase);

                            // The test reference is looked up by the upload's Reference text, and
                            // its id is linked to the new log row.
                            TestReferenceRow testReferenceRow = TestReferenceRow.Lookup(upload.Reference, lpaDatabase);

                            // make the log entry
                            LogRow logRow = new LogRow
                            {
                                LogID = Guid.NewGuid(),
                                CustomerID = null,
                                MachineID = machine.MachineID,
                                TestDateTime = TimestampHelper.Convert(upload.TimeStamp),
                                TestPoint = null,
                                TestNumber = logInfo.TestNumber,
                                TestReferenceID = testReferenceRow.TestReferenceID,
                                Type = (int)LogRow.LogType.ISO4406,
                                Volume = null,
                                RH = logInfo.RHValue,
                                Temperature = logInfo.TemperatureValue
                            };

                            sb.Append(logRow.AddRowSQL(lpaDatabase));

                            // make the results
                            bool success = Total(sb, logRow, upload.LogInfo);

                            // do the insert
                            string logSQL = sb.ToString();

                            lpaDatabase.ExecuteCommand(logSQL);
                        }
                    }
                    else
                    {
                        // The third-party path writes one statement per upload and no separate
                        // count rows; the raw counts and their ISO codes travel in the same
                        // statement.
                        foreach (LogInfoUpload upload in uploadsToProcess)
                        {
                            // the configured insert statement is given the values below in this fixed order
                            LogInfo logInfo = upload.LogInfo;

                            Guid logID = Guid.NewGuid();

                            // The configured statement receives 25 values in this order: LogID,
                            // serial, test number, timestamp, type, reference, a null customer,
                            // RH, temperature, the eight raw counts and then their eight ISO
                            // codes. A Count array shorter than eight throws here and ends the
                            // batch through the catch below.
                            string insertStatement = lpaDatabase.Format(configuration.ThirdPartyInsert,
                                logID,           // %s - LogID
                                message.SerialNumber.ToString(), // %s - Machine ID
                                logInfo.TestNumber,    // %d
                                TimestampHelper.Convert(upload.TimeStamp),  // %s 
                                (int)LogRow.LogType.ISO4406, // %d 
                                upload.Reference,      // %s - Test Reference
                                null,                     // %s = CustomerID
                                logInfo.RHValue,       // %f - RHValue
                                logInfo.TemperatureValue, // %f - TemperatureValue
                                upload.LogInfo.Count[0],
                                upload.LogInfo.Count[1],
                                upload.LogInfo.Count[2],
                                upload.LogInfo.Count[3],
                                upload.LogInfo.Count[4],
                                upload.LogInfo.Count[5],
                                upload.LogInfo.Count[6],
                                upload.LogInfo.Count[7],
                                ISOHelper.ISO(upload.LogInfo.Count[0]),
                                ISOHelper.ISO(upload.LogInfo.Count[1]),
                                ISOHelper.ISO(upload.LogInfo.Count[2]),
                                ISOHelper.ISO(upload.LogInfo.Count[3]),
                                ISOHelper.ISO(upload.LogInfo.Count[4]),
                                ISOHelper.ISO(upload.LogInfo.Count[5]),
                                ISOHelper.ISO(upload.LogInfo.Count[6]),
                                ISOHelper.ISO(upload.LogInfo.Count[7]));

                            lpaDatabase.ExecuteCommand(insertStatement);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (EventListener != null)
                    {
                        EventListener.ProcessError(new EventErrorMessage { Text = string.Format("Failed to store results from {0}: {1}", message.SerialNumber, ex.Message) });
                    }
                }
            }
        }

        /// <summary>
        /// Appends one Total count row per entry of totals to the log's batch, linked by LogID. It
        /// reads Count[0] to Count[7], so a shorter array throws, and it returns true in every case
        /// that completes.
        /// </summary>
        private bool Total(StringBuilder sb, LogRow logRow, LogInfo logInfo)
        {
            bool returnValue = true;

            int rowCount = 0;
            foreach (int dataIndex in totals)
            {
                int value = logInfo.Count[rowCount];

                CountRow countRow = new CountRow
                {
                    CountID = Guid.NewGuid(),
                    LogID = logRow.LogID,
                    CountType = CountRow.CountRowType.Total,
                    CountIndex = dataIndex,
                    CountValue = value
                };

                sb.Append(countRow.AddRowSQL(lpaDatabase));

                rowCount++;
            }

            return returnValue;
        }

        /// <summary>
        /// The controller outlives a stop and start of the bus, so every start opens the database
        /// again, or announces that none is configured. This never resets timeOut.
        /// </summary>
        public void Initialise(DatabaseConfiguration configuration)
        {
            // Only the configuration and the open flag change here. The listeners, any open
            // database and the server name built earlier are kept.
            this.configuration = configuration;

            openDatabase = true;
        }

        /// <summary>
        /// Stopping does nothing here; the database reference and listeners stay as they are.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// timeoutPeriod is the time passed since the last tick, in the same unit as OpenTimeout,
        /// and is used only for the open countdown.
        /// </summary>
        internal void ProcessTimer(int timeoutPeriod)
        {
            OpenDatabase(timeoutPeriod);
        }

        private void OpenDatabase(int timeoutPeriod)
        {
            // openDatabase is true from construction and after each Initialise, and false once an
            // open is reached or SQL is not configured, so the timer costs nothing once it is
            // settled.
            if (openDatabase)
            {
                // An attempt is made only when the countdown has run out; the first tick after
                // construction tries at once because timeOut starts at zero.
                if (timeOut <= 0)
                {
                    bool done = false;

                    // test to see if we're SQL enabled
                    if ((string.IsNullOrEmpty(configuration.SQLDatabase)) || (string.IsNullOrEmpty(configuration.SQLServer)))
                    {
                        // With no server or database name, SQL is treated as finished. lpaDatabase
                        // stays null, so nothing is stored in SQL, yet the database-available
                        // announcement below is still sent.
                        done = true;
                    }
                    else
                    {
                        // The server and database name is built only on the first attempt and
                        // reused by every later attempt, including those after a new Initialise.
                        try
                        {
                            // we can only presume it's SQL Server for the moment
                            if (serverDatabaseName == null)
                            {
                                // note - username and password defaults to null (null username, no password) which will work for a local server with windows security
                                serverDatabaseName = new ServerDatabaseName(configuration.SQLServer, configuration.SQLDatabase)
                                {
                                    DatabaseType = ServerDatabaseName.DatabaseSupplier.SqlServer
                                };
                            }

                            // The result is assigned before Open is checked; any exception from
                            // the factory or from Open leaves lpaDatabase null through the catch.
                            lpaDatabase = LPADatabaseFactory.OpenDatabase(serverDatabaseName, 5u, true);
                            // Success needs both a database object and a non-null result from
                            // Open; anything else falls through to the retry path.
                            if ((lpaDatabase != null) && (lpaDatabase.Open() != null))
                            {
                                done = true;
                            }
                        }
                        catch
                        {
                            // attempt failed
                            lpaDatabase = null;
                        }

                        // A failed attempt sets the countdown and reports the error; the flag
                        // stays set, so a later tick tries again.
                        if (!done)
                        {
                            timeOut = OpenTimeout;

                            // tell'em
                            if (EventListener != null)
                            {
                                EventListener.ProcessError(new EventErrorMessage { Text = string.Format("Failed to open {0} on {1}", serverDatabaseName.DatabaseName, serverDatabaseName.ServerName) });
                            }
                        }
                    }

                    // Once set false, no further open attempts are made until Initialise is
                    // called again.
                    if (done)
                    {
                        // yes, we're done!
                        openDatabase = false;

                        // tell'em
                        if (MODTCPListener != null)
                        {
                            // Sent once per Initialise when the open completes or SQL is not
                            // configured, never on a failed attempt.
                            MODTCPListener.ProcessDatabaseAvailable(new MODBusDatabaseAvailable());
                        }
                    }
                }
                else
                {
                    // Counts down by the elapsed period; timeOut can go below zero, and the next
                    // tick treats that as due.
                    timeOut -= timeoutPeriod;
                }
            }
        }
    }
}
