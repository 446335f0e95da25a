/*
 * Maps rows of [Machine_Table] and keeps a process-wide cache from machine name to row, so each
 * name resolves to one MachineID. Lookup loads the whole table into the cache on first use, then
 * returns the cached row or creates one with a fresh Guid, inserting it when a database is given.
 * Machines and MachineToID answer from the cache alone and never query the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ALRITRA.Library.Database;

namespace Lorrator.Library.Database
{
    public class MachineRow : BaseRow
    {
        public MachineRow()
            : base()
        {
        }

        // Column Properties
        public Guid MachineID { get; set; }

        private NString machine = new NString();
        public string Machine
        {
            get { return this.machine.TextString; }
            set { this.machine.TextString = value; }
        }

        /// <summary>
        /// Unlike Machine, this holder is created only on the first set, so reading a description
        /// that was never set returns null.
        /// </summary>
        private NString machineDescription;
        public string MachineDescription
        {
            get { return machineDescription != null ? this.machineDescription.TextString : null; }
            set
            {
                if (this.machineDescription == null)
                    this.machineDescription = new NString(value);
                else
                    this.machineDescription.TextString = value;
            }
        }

        //********************************************
        // All the Machine Names
        //
        private static Dictionary<string, MachineRow> machineToRow = new Dictionary<string, MachineRow>();
        public static int Count
        {
            get { return MachineRow.machineToRow.Count; }
        }
        /// <summary>
        /// Set after a full load, even one that found no rows, so an empty table is not read again
        /// on every Lookup.
        /// </summary>
        private static bool readAllRows = false;

        //********************************************
        // Lookup
        //  Return the registered MachineRow corresponding the supplied machine.
        //  A MachineRow will be created if required.
        //
        public static MachineRow Lookup(string machine, IDatabaseInterface db)
        {
            // The table is loaded only while the cache is empty; once any row is cached, for
            // example by a Lookup with a null db, later calls no longer load it.
            if (machineToRow.Count == 0 && !readAllRows && db != null)
                ReadAllIdentifiers(db);

            MachineRow retValue;
            // Keys compare with the default case-sensitive comparer, so "M1" and "m1" get separate
            // rows.
            if (!machineToRow.TryGetValue(machine, out retValue))
            {
                retValue = new MachineRow();
                retValue.MachineID = Guid.NewGuid();
                retValue.Machine = machine;
                // With a null db the new row exists only in the cache and is never written.
                if (db != null)
                {
                    string commandText = retValue.AddRowSQL(db);
                    db.ExecuteCommand(commandText);
                }
                machineToRow.Add(machine, retValue);
            }
            return retValue;
        }

        //********************************************
        // ReadAllIdentifiers
        //  Read all MachineRows - used to maintaining
        //  MachineID - Machine mapping.
        //
        public static void ReadAllIdentifiers(IDatabaseInterface db)
        {
            string commandText = db.Format("SELECT [MachineID], [Machine], [MachineDescription] FROM [Machine_Table]");
            IDataReader reader = db.ExecuteReader(commandText);
            // The cache is replaced, not merged, so rows created earlier only in memory are
            // dropped; a name that appears twice in the table makes Add throw.
            machineToRow = new Dictionary<string,MachineRow>();
            if (reader != null)
            {
                try
                {
                    while (reader.Read())
                    {
                        MachineRow machineRow = new MachineRow();
                        machineRow.MachineID = reader.GetGuid(0);
                        machineRow.Machine = reader.GetString(1);
                        if (!reader.IsDBNull(2))
                            machineRow.MachineDescription = reader.GetString(2);
                        machineToRow.Add(machineRow.Machine, machineRow);
                    }
                }
                finally
                {
                    // Closing in finally keeps the reader from staying open when a row fails to
                    // read.
                    reader.Close();
                    reader.Dispose();
                }
            }
            readAllRows = true;
        }

        public override string AddRowSQL(IDatabaseInterface db)
        {
            return db.Format("INSERT INTO [Machine_Table] ([MachineID] ,[Machine] ,[MachineDescription]) VALUES ({0}, {1}, {2});",
                this.MachineID, this.Machine, this.MachineDescription);
        }

        public static List<string> Machines()
        {
            // Returns a new list, so later Lookups do not change it.
            return machineToRow.Keys.ToList<string>();
        }

        public static Guid? MachineToID(string machine)
        {
            Guid? retValue = null;
            MachineRow row;
            if (machineToRow.TryGetValue(machine, out row))
                retValue = row.MachineID;
            return retValue;
        }
    }
}
