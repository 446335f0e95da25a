/*
 * Maps rows of [TestReference_Table] and caches them by reference text, so each reference maps to
 * one TestReferenceID for the life of the process. Lookup trims its input and loads the table on
 * first use. It then returns the cached row, or creates, inserts and caches a new one.
 * TestReferences and TestReferenceToID read the cache alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ALRITRA.Library.Database;

namespace Lorrator.Library.Database
{
    public class TestReferenceRow : BaseRow
    {
        public TestReferenceRow()
            : base()
        {
        }

        public Guid TestReferenceID { get; set; }

        private NString testReference = new NString();
        public string TestReference
        {
            get { return this.testReference.TextString; }
            set { this.testReference.TextString = value; }
        }

        //********************************************
        // All the TestReference Identifiers
        //
        private static Dictionary<string, TestReferenceRow> testReferenceToRow = new Dictionary<string, TestReferenceRow>();
        public static int Count
        {
            get { return TestReferenceRow.testReferenceToRow.Count; }
        }
        /// <summary>
        /// Marks that a full load has happened, so an empty table is not read again.
        /// </summary>
        private static bool readAllRows = false;

        //********************************************
        // Lookup
        //  Return the registered TestReferenceRow corresponding the supplied test reference.
        //  A TestReferenceRow will be created if required.
        //
        public static TestReferenceRow Lookup(string testReferencePadded, IDatabaseInterface db)
        {
            // Loading happens only while the cache is empty, so a row cached earlier by a Lookup
            // with a null db stops any later load.
            if (testReferenceToRow.Count == 0 && db != null && !readAllRows)
                ReadAllIdentifiers(db);

            // Trimming makes "  T12 " and "T12" the same key; a null argument throws here before
            // any lookup.
            string testReference = testReferencePadded.Trim();

            TestReferenceRow retValue;
            if (!testReferenceToRow.TryGetValue(testReference, out retValue))
            {
                retValue = new TestReferenceRow();
                retValue.TestReferenceID = Guid.NewGuid();
                retValue.TestReference = testReference;
                // Without a db the row stays in memory only.
                if (db != null)
                {
                    string commandText = retValue.AddRowSQL(db);
                    db.ExecuteCommand(commandText);
                }
                testReferenceToRow.Add(testReference, retValue);
            }
            return retValue;
        }

        //********************************************
        // ReadAllIdentifiers
        //  Read all TestReferenceRows - used to maintaining
        //  TestReferenceID - TestReference mapping.
        //
        public static void ReadAllIdentifiers(IDatabaseInterface db)
        {
            string commandText = db.Format("SELECT [TestReferenceID], [TestReference] FROM [TestReference_Table]");
            IDataReader reader = db.ExecuteReader(commandText);
            // The whole cache is replaced, and a duplicate value in the table makes Add throw;
            // values are stored untrimmed, so one with outer spaces is never matched by Lookup,
            // which would add a row for its trimmed form.
            testReferenceToRow = new Dictionary<string, TestReferenceRow>();
            if (reader != null)
            {
                while (reader.Read())
                {
                    TestReferenceRow row = new TestReferenceRow();
                    row.TestReferenceID = reader.GetGuid(0);
                    row.TestReference = reader.GetString(1);
                    testReferenceToRow.Add(row.TestReference, row);
                }
                reader.Close();
                reader.Dispose();
            }
            readAllRows = true;
        }

        public override string AddRowSQL(IDatabaseInterface db)
        {
            return db.Format("INSERT INTO [TestReference_Table] ([TestReferenceID] ,[TestReference]) VALUES ({0}, {1});",
                this.TestReferenceID, this.TestReference);
        }

        public static List<string> TestReferences()
        {
            return testReferenceToRow.Keys.ToList<string>();
        }

        /// <summary>
        /// Unlike Lookup this does not trim, so the caller must pass the trimmed text.
        /// </summary>
        public static Guid? TestReferenceToID(string testReference)
        {
            Guid? retValue = null;
            TestReferenceRow row;
            if (testReferenceToRow.TryGetValue(testReference, out row))
                retValue = row.TestReferenceID;
            return retValue;
        }
    }
}
