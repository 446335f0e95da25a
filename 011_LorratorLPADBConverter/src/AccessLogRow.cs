/*
 * Maps rows of the [Log] table to AccessLogRow objects and builds the SQL text that reads or
 * clears that table. Reading takes one of two paths. The instance ReadRow fetches one record by
 * its ID with a query that leaves out the ID column. The static Read and DataReader take readers
 * whose Log columns start with ID. Both paths hand the open reader to the private static ReadRow,
 * which fills the fields by column position shifted by startIndex. The ColumnIndex enum, the two
 * column-list strings, the single-row SELECT and the offsets in ReadRow all share one column
 * order, so a column added or moved must be changed in each of them.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using System;
using ALRITRA.Library.Database;

namespace Lorrator.LPADBConverter
{
    /// <summary>
    /// One in-memory record of the [Log] table. Nullable fields hold columns that may be DB NULL,
    /// and text columns are kept in NString objects behind string properties. CustomerInfoAvailable
    /// records whether any of the sample or analysis columns came back non-null.
    /// </summary>
    class AccessLogRow : Lorrator.Library.Database.BaseRow
    {
        /// <summary>
        /// Bracketed table name spliced into every SQL string here and into FullColumnName. The
        /// brackets are part of the value, so callers must not add their own.
        /// </summary>
        private static string tableName = "[Log]";
        /// <summary>
        /// Table-qualified list of all 83 columns in ColumnIndex order, exposed through AllColumns
        /// for queries that name the [Log] table explicitly. It must stay in step with
        /// allColumnsWithoutTableName and the enum.
        /// </summary>
        private static string allColumns = "[Log].[ID], [Log].[Machine], [Log].[TestNumber], [Log].[Type], [Log].[DateTime], [Log].[TestRef], [Log].[ISO_Code], [Log].[ISO4], [Log].[ISO6], [Log].[ISO14], [Log].[NAS_Class], [Log].[Volume], [Log].[RH], [Log].[Temperature], [Log].[TotalCount4], [Log].[TotalCount6], [Log].[TotalCount14], [Log].[TotalCount21], [Log].[TotalCount25], [Log].[TotalCount38], [Log].[TotalCount50], [Log].[TotalCount68], [Log].[Stage1Count4], [Log].[Stage1Count6], [Log].[Stage1Count14], [Log].[Stage1Count21], [Log].[Stage1Count25], [Log].[Stage1Count38], [Log].[Stage1Count50], [Log].[Stage1Count68], [Log].[Stage2Count4], [Log].[Stage2Count6], [Log].[Stage2Count14], [Log].[Stage2Count21], [Log].[Stage2Count25], [Log].[Stage2Count38], [Log].[Stage2Count50], [Log].[Stage2Count68], [Log].[Stage3Count4], [Log].[Stage3Count6], [Log].[Stage3Count14], [Log].[Stage3Count21], [Log].[Stage3Count25], [Log].[Stage3Count38], [Log].[Stage3Count50], [Log].[Stage3Count68], [Log].[Customer], [Log].[Fluid], [Log].[TankVolume], [Log].[WorkingHours], [Log].[Viscosity], [Log].[Contamination], [Log].[SampleMethodID], [Log].[SampleDate], [Log].[AnalysisRequestedCounting], [Log].[AnalysisRequestedWater], [Log].[AnalysisRequestedFilterability], [Log].[AnalysisRequestedMembrane], [Log].[AnalysisRequestedPhotography], [Log].[AnalysisRequestedViscosity], [Log].[AnalysisRequestedTAN], [Log].[ResultWater], [Log].[ResultFilterability], [Log].[ResultViscosity], [Log].[ResultViscosityTemp], [Log].[ResultTAN], [Log].[MembraneSize], [Log].[MembraneVolume], [Log].[MembranePoreSize], [Log].[ContaminationLightMetal], [Log].[ContaminationDarkMetal], [Log].[ContaminationYellowMetal], [Log].[ContaminationSilica], [Log].[ContaminationRubberPlastic], [Log].[ContaminationFibre], [Log].[ContaminationOther], [Log].[FilterabilityVolume], [Log].[FilterabilityTime], [Log].[FilterabilityArea], [Log].[FilterabilityIndex], [Log].[CountingNotes], [Log].[CountingFailureID], [Log].[ReferenceID]";

        /// <summary>
        /// Same columns in the same order without the table prefix. Read selects with this list, so
        /// with startIndex 0 the ReadRow offsets find ID at 0, Machine at 1 and ReferenceID at 82.
        /// </summary>
        private static string allColumnsWithoutTableName = "[ID], [Machine], [TestNumber], [Type], [DateTime], [TestRef], [ISO_Code], [ISO4], [ISO6], [ISO14], [NAS_Class], [Volume], [RH], [Temperature], [TotalCount4], [TotalCount6], [TotalCount14], [TotalCount21], [TotalCount25], [TotalCount38], [TotalCount50], [TotalCount68], [Stage1Count4], [Stage1Count6], [Stage1Count14], [Stage1Count21], [Stage1Count25], [Stage1Count38], [Stage1Count50], [Stage1Count68], [Stage2Count4], [Stage2Count6], [Stage2Count14], [Stage2Count21], [Stage2Count25], [Stage2Count38], [Stage2Count50], [Stage2Count68], [Stage3Count4], [Stage3Count6], [Stage3Count14], [Stage3Count21], [Stage3Count25], [Stage3Count38], [Stage3Count50], [Stage3Count68], [Customer], [Fluid], [TankVolume], [WorkingHours], [Viscosity], [Contamination], [SampleMethodID], [SampleDate], [AnalysisRequestedCounting], [AnalysisRequestedWater], [AnalysisRequestedFilterability], [AnalysisRequestedMembrane], [AnalysisRequestedPhotography], [AnalysisRequestedViscosity], [AnalysisRequestedTAN], [ResultWater], [ResultFilterability], [ResultViscosity], [ResultViscosityTemp], [ResultTAN], [MembraneSize], [MembraneVolume], [MembranePoreSize], [ContaminationLightMetal], [ContaminationDarkMetal], [ContaminationYellowMetal], [ContaminationSilica], [ContaminationRubberPlastic], [ContaminationFibre], [ContaminationOther], [FilterabilityVolume], [FilterabilityTime], [FilterabilityArea], [FilterabilityIndex], [CountingNotes], [CountingFailureID], [ReferenceID]";

        /// <summary>
        /// Positions of the columns in the full column lists, so ID is 0 and ReferenceID is 82.
        /// FullColumnName turns a member's name straight into a column name, so each member must be
        /// spelled exactly like its database column.
        /// </summary>
        public enum ColumnIndex
        { 
            ID, 
            Machine,
            TestNumber,
            Type,
            DateTime,
            TestRef,
            ISO_Code,
            ISO4,
            ISO6,
            ISO14,
            NAS_Class,
            Volume,
            RH,
            Temperature,
            /// <summary>
            /// Positions 14 to 45 hold four groups of eight counts: Total, then Stage1, Stage2 and
            /// Stage3. Each group is ordered 4, 6, 14, 21, 25, 38, 50, 68, and the Has… properties
            /// test these same groups.
            /// </summary>
            TotalCount4,
            TotalCount6,
            TotalCount14,
            TotalCount21,
            TotalCount25,
            TotalCount38,
            TotalCount50,
            TotalCount68,
            Stage1Count4,
            Stage1Count6,
            Stage1Count14,
            Stage1Count21,
            Stage1Count25,
            Stage1Count38,
            Stage1Count50,
            Stage1Count68,
            Stage2Count4,
            Stage2Count6,
            Stage2Count14,
            Stage2Count21,
            Stage2Count25,
            Stage2Count38,
            Stage2Count50,
            Stage2Count68,
            Stage3Count4,
            Stage3Count6,
            Stage3Count14,
            Stage3Count21,
            Stage3Count25,
            Stage3Count38,
            Stage3Count50,
            Stage3Count68,
            /// <summary>
            /// Customer sits at position 46, the first column whose non-null value sets
            /// CustomerInfoAvailable in ReadRow.
            /// </summary>
            Customer,
            Fluid,
            TankVolume,
            WorkingHours,
            Viscosity,
            Contamination,
            SampleMethodID,
            SampleDate,
            /// <summary>
            /// AnalysisRequestedCounting through AnalysisRequestedTAN, positions 54 to 60, are the
            /// only columns ReadRow reads without a null check.
            /// </summary>
            AnalysisRequestedCounting,
            AnalysisRequestedWater,
            AnalysisRequestedFilterability,
            AnalysisRequestedMembrane,
            AnalysisRequestedPhotography,
            AnalysisRequestedViscosity,
            AnalysisRequestedTAN,
            ResultWater,
            ResultFilterability,
            ResultViscosity,
            ResultViscosityTemp,
            ResultTAN,
            MembraneSize,
            MembraneVolume,
            MembranePoreSize,
            ContaminationLightMetal,
            ContaminationDarkMetal,
            ContaminationYellowMetal,
            ContaminationSilica,
            ContaminationRubberPlastic,
            ContaminationFibre,
            ContaminationOther,
            FilterabilityVolume,
            FilterabilityTime,
            FilterabilityArea,
            FilterabilityIndex,
            CountingNotes,
            CountingFailureID,
            ReferenceID
        };
		
		/// <summary>
		/// Equals the number of ColumnIndex members, ID (0) through ReferenceID (82).
		/// </summary>
		public const int ColumnCount = 83;

		//
        // Each member variable a corresponding column
		// in the database table
        //
		private int iD = int.MinValue;
		/// <summary>
		/// Text columns are held in NString objects created up front, so the string properties can
		/// read and write TextString even on a row that has never been loaded.
		/// </summary>
		private NString machine = new NString();
		private int? testNumber;
		private int? type;
		/// <summary>
		/// Backs the [DateTime] column at position 4; the field and its property are named
		/// TestDateTime.
		/// </summary>
		private DateTime? testDateTime;
		private NString testRef = new NString();
		private NString iSO_Code = new NString();
		private int? iSO4;
		private int? iSO6;
		private int? iSO14;
		private NString nAS_Class = new NString();
		private int? volume;
		private double? rH;
		private double? temperature;
		private int? totalCount4;
		private int? totalCount6;
		private int? totalCount14;
		private int? totalCount21;
		private int? totalCount25;
		private int? totalCount38;
		private int? totalCount50;
		private int? totalCount68;
		private int? stage1Count4;
		private int? stage1Count6;
		private int? stage1Count14;
		private int? stage1Count21;
		private int? stage1Count25;
		private int? stage1Count38;
		private int? stage1Count50;
		private int? stage1Count68;
		private int? stage2Count4;
		private int? stage2Count6;
		private int? stage2Count14;
		private int? stage2Count21;
		private int? stage2Count25;
		private int? stage2Count38;
		private int? stage2Count50;
		private int? stage2Count68;
		private int? stage3Count4;
		private int? stage3Count6;
		private int? stage3Count14;
		private int? stage3Count21;
		private int? stage3Count25;
		private int? stage3Count38;
		private int? stage3Count50;
		private int? stage3Count68;
		private NString customer = new NString();
		private NString fluid = new NString();
		private double? tankVolume;
		private double? workingHours;
		private double? viscosity;
		private NString contamination = new NString();
		private int? sampleMethodID;
		private DateTime? sampleDate;
		/// <summary>
		/// Plain booleans rather than nullable, matching the way ReadRow reads these seven columns
		/// without a null check. A new row starts with all of them false.
		/// </summary>
		private bool analysisRequestedCounting;
		private bool analysisRequestedWater;
		private bool analysisRequestedFilterability;
		private bool analysisRequestedMembrane;
		private bool analysisRequestedPhotography;
        private bool analysisRequestedViscosity;
        private bool analysisRequestedTAN;
		private double? resultWater;
		private double? resultFilterability;
		private double? resultViscosity;
        private double? resultViscosityTemp;
        private double? resultTAN;
		private double? membraneSize;
		private double? membraneVolume;
		private double? membranePoreSize;
		private double? contaminationLightMetal;
		private double? contaminationDarkMetal;
		private double? contaminationYellowMetal;
		private double? contaminationSilica;
		private double? contaminationRubberPlastic;
		private double? contaminationFibre;
		private double? contaminationOther;
		private double? filterabilityVolume;
		private double? filterabilityTime;
		private double? filterabilityArea;
		private double? filterabilityIndex;
		private NString countingNotes = new NString();
		private int? countingFailureID;
		private int? referenceID;

        /// <summary>
        /// Leaves ID at int.MinValue, the value the instance ReadRow treats as unset, so that
        /// method throws until ID is assigned. Read and DataReader use the other constructor
        /// instead.
        /// </summary>
        public AccessLogRow() { }
		
		/// <summary>
		/// Sets only the key; every other field keeps its default until a ReadRow call fills it.
		/// </summary>
		public AccessLogRow( int iD )
		{
			this.iD = iD;
		}
		
		public int ID
		{
			get { return iD; }
			set { iD = value; }
		}
		
		/// <summary>
		/// Exposes the NString as a plain string. ReadRow writes null through this setter when the
		/// column is DB NULL.
		/// </summary>
		public string Machine
		{
			get { return machine.TextString; }
			set { machine.TextString = value; }
		}
		
		/// <summary>
		/// Nullable numeric properties like this one pass the field through unchanged; null means
		/// the column was DB NULL when last read.
		/// </summary>
		public int? TestNumber
		{
			get { return testNumber; }
			set { testNumber = value; }
		}
		
		public int? Type
		{
			get { return type; }
			set { type = value; }
		}
		
		public DateTime? TestDateTime
		{
			get { return testDateTime; }
			set { testDateTime = value; }
		}
		
		public string TestRef
		{
			get { return testRef.TextString; }
			set { testRef.TextString = value; }
		}
		
		public string ISO_Code
		{
			get { return iSO_Code.TextString; }
			set { iSO_Code.TextString = value; }
		}
		
		public int? ISO4
		{
			get { return iSO4; }
			set { iSO4 = value; }
		}
		
		public int? ISO6
		{
			get { return iSO6; }
			set { iSO6 = value; }
		}
		
		public int? ISO14
		{
			get { return iSO14; }
			set { iSO14 = value; }
		}
		
		public string NAS_Class
		{
			get { return nAS_Class.TextString; }
			set { nAS_Class.TextString = value; }
		}
		
		public int? Volume
		{
			get { return volume; }
			set { volume = value; }
		}
		
		public double? RH
		{
			get { return rH; }
			set { rH = value; }
		}
		
		public double? Temperature
		{
			get { return temperature; }
			set { temperature = value; }
		}
		
		public int? TotalCount4
		{
			get { return totalCount4; }
			set { totalCount4 = value; }
		}
		
		public int? TotalCount6
		{
			get { return totalCount6; }
			set { totalCount6 = value; }
		}
		
		public int? TotalCount14
		{
			get { return totalCount14; }
			set { totalCount14 = value; }
		}
		
		public int? TotalCount21
		{
			get { return totalCount21; }
			set { totalCount21 = value; }
		}
		
		public int? TotalCount25
		{
			get { return totalCount25; }
			set { totalCount25 = value; }
		}
		
		public int? TotalCount38
		{
			get { return totalCount38; }
			set { totalCount38 = value; }
		}
		
		public int? TotalCount50
		{
			get { return totalCount50; }
			set { totalCount50 = value; }
		}
		
		public int? TotalCount68
		{
			get { return totalCount68; }
			set { totalCount68 = value; }
		}
		
		public int? Stage1Count4
		{
			get { return stage1Count4; }
			set { stage1Count4 = value; }
		}
		
		public int? Stage1Count6
		{
			get { return stage1Count6; }
			set { stage1Count6 = value; }
		}
		
		public int? Stage1Count14
		{
			get { return stage1Count14; }
			set { stage1Count14 = value; }
		}
		
		public int? Stage1Count21
		{
			get { return stage1Count21; }
			set { stage1Count21 = value; }
		}
		
		public int? Stage1Count25
		{
			get { return stage1Count25; }
			set { stage1Count25 = value; }
		}
		
		public int? Stage1Count38
		{
			get { return stage1Count38; }
			set { stage1Count38 = value; }
		}
		
		public int? Stage1Count50
		{
			get { return stage1Count50; }
			set { stage1Count50 = value; }
		}
		
		public int? Stage1Count68
		{
			get { return stage1Count68; }
			set { stage1Count68 = value; }
		}
		
		public int? Stage2Count4
		{
			get { return stage2Count4; }
			set { stage2Count4 = value; }
		}
		
		public int? Stage2Count6
		{
			get { return stage2Count6; }
			set { stage2Count6 = value; }
		}
		
		public int? Stage2Count14
		{
			get { return stage2Count14; }
			set { stage2Count14 = value; }
		}
		
		public int? Stage2Count21
		{
			get { return stage2Count21; }
			set { stage2Count21 = value; }
		}
		
		public int? Stage2Count25
		{
			get { return stage2Count25; }
			set { stage2Count25 = value; }
		}
		
		public int? Stage2Count38
		{
			get { return stage2Count38; }
			set { stage2Count38 = value; }
		}
		
		public int? Stage2Count50
		{
			get { return stage2Count50; }
			set { stage2Count50 = value; }
		}
		
		public int? Stage2Count68
		{
			get { return stage2Count68; }
			set { stage2Count68 = value; }
		}
		
		public int? Stage3Count4
		{
			get { return stage3Count4; }
			set { stage3Count4 = value; }
		}
		
		public int? Stage3Count6
		{
			get { return stage3Count6; }
			set { stage3Count6 = value; }
		}
		
		public int? Stage3Count14
		{
			get { return stage3Count14; }
			set { stage3Count14 = value; }
		}
		
		public int? Stage3Count21
		{
			get { return stage3Count21; }
			set { stage3Count21 = value; }
		}
		
		public int? Stage3Count25
		{
			get { return stage3Count25; }
			set { stage3Count25 = value; }
		}
		
		public int? Stage3Count38
		{
			get { return stage3Count38; }
			set { stage3Count38 = value; }
		}
		
		public int? Stage3Count50
		{
			get { return stage3Count50; }
			set { stage3Count50 = value; }
		}
		
		public int? Stage3Count68
		{
			get { return stage3Count68; }
			set { stage3Count68 = value; }
		}
		
		public string Customer
		{
			get { return customer.TextString; }
			set { customer.TextString = value; }
		}
		
		public string Fluid
		{
			get { return fluid.TextString; }
			set { fluid.TextString = value; }
		}
		
		public double? TankVolume
		{
			get { return tankVolume; }
			set { tankVolume = value; }
		}
		
		public double? WorkingHours
		{
			get { return workingHours; }
			set { workingHours = value; }
		}
		
		public double? Viscosity
		{
			get { return viscosity; }
			set { viscosity = value; }
		}
		
		public string Contamination
		{
			get { return contamination.TextString; }
			set { contamination.TextString = value; }
		}
		
		public int? SampleMethodID
		{
			get { return sampleMethodID; }
			set { sampleMethodID = value; }
		}
		
		public DateTime? SampleDate
		{
			get { return sampleDate; }
			set { sampleDate = value; }
		}
		
		public bool AnalysisRequestedCounting
		{
			get { return analysisRequestedCounting; }
			set { analysisRequestedCounting = value; }
		}
		
		public bool AnalysisRequestedWater
		{
			get { return analysisRequestedWater; }
			set { analysisRequestedWater = value; }
		}
		
		public bool AnalysisRequestedFilterability
		{
			get { return analysisRequestedFilterability; }
			set { analysisRequestedFilterability = value; }
		}
		
		public bool AnalysisRequestedMembrane
		{
			get { return analysisRequestedMembrane; }
			set { analysisRequestedMembrane = value; }
		}
		
		public bool AnalysisRequestedPhotography
		{
			get { return analysisRequestedPhotography; }
			set { analysisRequestedPhotography = value; }
		}
		
		public bool AnalysisRequestedViscosity
		{
			get { return analysisRequestedViscosity; }
			set { analysisRequestedViscosity = value; }
		}

        public bool AnalysisRequestedTAN
        {
            get { return analysisRequestedTAN; }
            set { analysisRequestedTAN = value; }
        }

		public double? ResultWater
		{
			get { return resultWater; }
			set { resultWater = value; }
		}
		
		public double? ResultFilterability
		{
			get { return resultFilterability; }
			set { resultFilterability = value; }
		}
		
		public double? ResultViscosity
		{
			get { return resultViscosity; }
			set { resultViscosity = value; }
		}

        public double? ResultViscosityTemp
        {
            get { return resultViscosityTemp; }
            set { resultViscosityTemp = value; }
        }

        public double? ResultTAN
        {
            get { return resultTAN; }
            set { resultTAN = value; }
        }

		public double? MembraneSize
		{
			get { return membraneSize; }
			set { membraneSize = value; }
		}
		
		public double? MembraneVolume
		{
			get { return membraneVolume; }
			set { membraneVolume = value; }
		}
		
		public double? MembranePoreSize
		{
			get { return membranePoreSize; }
			set { membranePoreSize = value; }
		}
		
		public double? ContaminationLightMetal
		{
			get { return contaminationLightMetal; }
			set { contaminationLightMetal = value; }
		}
		
		public double? ContaminationDarkMetal
		{
			get { return contaminationDarkMetal; }
			set { contaminationDarkMetal = value; }
		}
		
		public double? ContaminationYellowMetal
		{
			get { return contaminationYellowMetal; }
			set { contaminationYellowMetal = value; }
		}
		
		public double? ContaminationSilica
		{
			get { return contaminationSilica; }
			set { contaminationSilica = value; }
		}
		
		public double? ContaminationRubberPlastic
		{
			get { return contaminationRubberPlastic; }
			set { contaminationRubberPlastic = value; }
		}
		
		public double? ContaminationFibre
		{
			get { return contaminationFibre; }
			set { contaminationFibre = value; }
		}
		
		public double? ContaminationOther
		{
			get { return contaminationOther; }
			set { contaminationOther = value; }
		}
		
		public double? FilterabilityVolume
		{
			get { return filterabilityVolume; }
			set { filterabilityVolume = value; }
		}
		
		public double? FilterabilityTime
		{
			get { return filterabilityTime; }
			set { filterabilityTime = value; }
		}
		
		public double? FilterabilityArea
		{
			get { return filterabilityArea; }
			set { filterabilityArea = value; }
		}
		
		public double? FilterabilityIndex
		{
			get { return filterabilityIndex; }
			set { filterabilityIndex = value; }
		}
		
		public string CountingNotes
		{
			get { return countingNotes.TextString; }
			set { countingNotes.TextString = value; }
		}
		
		public int? CountingFailureID
		{
			get { return countingFailureID; }
			set { countingFailureID = value; }
		}
		
		public int? ReferenceID
		{
			get { return referenceID; }
			set { referenceID = value; }
		}

        /// <summary>
        /// False on a new row. ReadRow turns it true when any of positions 46 to 53 or 61 to 82 is
        /// non-null and never sets it back, so a row read twice keeps a true value from the first
        /// read.
        /// </summary>
        public bool CustomerInfoAvailable { get; private set; }

		/// <summary>
		/// Gives the table-qualified column list to queries built elsewhere; Read itself uses the
		/// unqualified list.
		/// </summary>
		public static string AllColumns 
		{
			get { return allColumns; }
		}
        public static string TableName 
		{
			get { return tableName; }
        }
        /// <summary>
        /// Bracketed key column name, the same [ID] used in the WHERE clause of the instance
        /// ReadRow.
        /// </summary>
        public static string PrimaryKey
        {
            get { return "[ID]"; }
        }

		/// <summary>
		/// Loads this row's fields from the record whose ID equals this.ID and returns true if one
		/// was found. It returns false when the reader is null or no row matches, leaving the
		/// fields as they were. If several rows match, only the first is read.
		/// </summary>
		public bool ReadRow( IDatabaseInterface db )
		{
            // A row built with the parameterless constructor still holds int.MinValue here, and a
            // query with it would look up that value. Throwing turns the missing key into an error
            // instead of a silent miss.
            if (iD == int.MinValue)
            {
                throw new Exception("ReadRow in LogRow has uninitialised primary key."); 
            }
			
			bool foundRow = false;
			
			// Selects 82 columns, all but ID, so Machine is at position 0 rather than 1. db.Format
			// fills {0} with the table name and {1} with the key.
			string sql = db.Format( "SELECT [Machine],[TestNumber],[Type],[DateTime],[TestRef],[ISO_Code],[ISO4],[ISO6],[ISO14],[NAS_Class],[Volume],[RH],[Temperature],[TotalCount4],[TotalCount6],[TotalCount14],[TotalCount21],[TotalCount25],[TotalCount38],[TotalCount50],[TotalCount68],[Stage1Count4],[Stage1Count6],[Stage1Count14],[Stage1Count21],[Stage1Count25],[Stage1Count38],[Stage1Count50],[Stage1Count68],[Stage2Count4],[Stage2Count6],[Stage2Count14],[Stage2Count21],[Stage2Count25],[Stage2Count38],[Stage2Count50],[Stage2Count68],[Stage3Count4],[Stage3Count6],[Stage3Count14],[Stage3Count21],[Stage3Count25],[Stage3Count38],[Stage3Count50],[Stage3Count68],[Customer],[Fluid],[TankVolume],[WorkingHours],[Viscosity],[Contamination],[SampleMethodID],[SampleDate],[AnalysisRequestedCounting],[AnalysisRequestedWater],[AnalysisRequestedFilterability],[AnalysisRequestedMembrane],[AnalysisRequestedPhotography],[AnalysisRequestedViscosity],[AnalysisRequestedTAN],[ResultWater],[ResultFilterability],[ResultViscosity],[ResultViscosityTemp],[ResultTAN],[MembraneSize],[MembraneVolume],[MembranePoreSize],[ContaminationLightMetal],[ContaminationDarkMetal],[ContaminationYellowMetal],[ContaminationSilica],[ContaminationRubberPlastic],[ContaminationFibre],[ContaminationOther],[FilterabilityVolume],[FilterabilityTime],[FilterabilityArea],[FilterabilityIndex],[CountingNotes],[CountingFailureID],[ReferenceID] FROM {0} WHERE [ID]={1}", tableName, iD );
			// A null reader skips the block below, so the method then returns false.
			IDataReader reader = db.ExecuteReader( sql );
			
			if (reader != null)
			{
    			if (reader.Read())
    			{
    				// startIndex -1 shifts every offset in ReadRow down by one to match the
    				// missing ID column: Machine is read at 1 + -1 = 0 and ReferenceID at 82 + -1
    				// = 81.
    				ReadRow(this, reader, -1);
    				foundRow = true;
    			}

                // Disposed only after the row has been copied, because ReadRow reads straight from
                // the open reader.
                reader.Dispose();
            }
			
			return foundRow;
		}
		
		/// <summary>
		/// Copies the reader's current row into logRow by fixed position: the field with
		/// ColumnIndex n comes from column n + startIndex, so startIndex is where ID sits or would
		/// sit. With 0 the reader must begin with ID, as in Read; with -1 it must begin with
		/// Machine, as in the instance ReadRow. ID itself is never read here; callers set it.
		/// </summary>
		private static void ReadRow(AccessLogRow logRow, IDataReader reader, int startIndex)
		{
			// Every column follows one pattern: DB NULL becomes null, otherwise the typed getter
			// reads the value. That getter has to match the column's stored type.
			if (reader.IsDBNull(1 + startIndex))
			{
				// Text columns are assigned through the properties, which store into the NString.
				// Numeric and date columns below are written to the fields directly.
				logRow.Machine = null;
			}
			else
			{
				logRow.Machine = reader.GetString(1 + startIndex);
			}
			if (reader.IsDBNull(2 + startIndex))
			{
				logRow.testNumber = null;
			}
			else
			{
				logRow.testNumber = reader.GetInt32(2 + startIndex);
			}
			if (reader.IsDBNull(3 + startIndex))
			{
				logRow.type = null;
			}
			else
			{
				logRow.type = reader.GetInt32(3 + startIndex);
			}
			if (reader.IsDBNull(4 + startIndex))
			{
				logRow.testDateTime = null;
			}
			else
			{
				logRow.testDateTime = reader.GetDateTime(4 + startIndex);
			}
			if (reader.IsDBNull(5 + startIndex))
			{
				logRow.TestRef = null;
			}
			else
			{
				logRow.TestRef = reader.GetString(5 + startIndex);
			}
			if (reader.IsDBNull(6 + startIndex))
			{
				logRow.ISO_Code = null;
			}
			else
			{
				logRow.ISO_Code = reader.GetString(6 + startIndex);
			}
			if (reader.IsDBNull(7 + startIndex))
			{
				logRow.iSO4 = null;
			}
			else
			{
				logRow.iSO4 = reader.GetInt32(7 + startIndex);
			}
			if (reader.IsDBNull(8 + startIndex))
			{
				logRow.iSO6 = null;
			}
			else
			{
				logRow.iSO6 = reader.GetInt32(8 + startIndex);
			}
			if (reader.IsDBNull(9 + startIndex))
			{
				logRow.iSO14 = null;
			}
			else
			{
				logRow.iSO14 = reader.GetInt32(9 + startIndex);
			}
			if (reader.IsDBNull(10 + startIndex))
			{
				logRow.NAS_Class = null;
			}
			else
			{
				logRow.NAS_Class = reader.GetString(10 + startIndex);
			}
			if (reader.IsDBNull(11 + startIndex))
			{
				logRow.volume = null;
			}
			else
			{
				logRow.volume = reader.GetInt32(11 + startIndex);
			}
			// RH and Temperature are read as doubles; the counts and ISO values around them are
			// read as 32-bit integers.
			if (reader.IsDBNull(12 + startIndex))
			{
				logRow.rH = null;
			}
			else
			{
				logRow.rH = reader.GetDouble(12 + startIndex);
			}
			if (reader.IsDBNull(13 + startIndex))
			{
				logRow.temperature = null;
			}
			else
			{
				logRow.temperature = reader.GetDouble(13 + startIndex);
			}
			// Start of the four count groups at positions 14 to 45, read in the same order as
			// ColumnIndex.
			if (reader.IsDBNull(14 + startIndex))
			{
				logRow.totalCount4 = null;
			}
			else
			{
				logRow.totalCount4 = reader.GetInt32(14 + startIndex);
			}
			if (reader.IsDBNull(15 + startIndex))
			{
				logRow.totalCount6 = null;
			}
			else
			{
				logRow.totalCount6 = reader.GetInt32(15 + startIndex);
			}
			if (reader.IsDBNull(16 + startIndex))
			{
				logRow.totalCount14 = null;
			}
			else
			{
				logRow.totalCount14 = reader.GetInt32(16 + startIndex);
			}
			if (reader.IsDBNull(17 + startIndex))
			{
				logRow.totalCount21 = null;
			}
			else
			{
				logRow.totalCount21 = reader.GetInt32(17 + startIndex);
			}
			if (reader.IsDBNull(18 + startIndex))
			{
				logRow.totalCount25 = null;
			}
			else
			{
				logRow.totalCount25 = reader.GetInt32(18 + startIndex);
			}
			if (reader.IsDBNull(19 + startIndex))
			{
				logRow.totalCount38 = null;
			}
			else
			{
				logRow.totalCount38 = reader.GetInt32(19 + startIndex);
			}
			if (reader.IsDBNull(20 + startIndex))
			{
				logRow.totalCount50 = null;
			}
			else
			{
				logRow.totalCount50 = reader.GetInt32(20 + startIndex);
			}
			if (reader.IsDBNull(21 + startIndex))
			{
				logRow.totalCount68 = null;
			}
			else
			{
				logRow.totalCount68 = reader.GetInt32(21 + startIndex);
			}
			if (reader.IsDBNull(22 + startIndex))
			{
				logRow.stage1Count4 = null;
			}
			else
			{
				logRow.stage1Count4 = reader.GetInt32(22 + startIndex);
			}
			if (reader.IsDBNull(23 + startIndex))
			{
				logRow.stage1Count6 = null;
			}
			else
			{
				logRow.stage1Count6 = reader.GetInt32(23 + startIndex);
			}
			if (reader.IsDBNull(24 + startIndex))
			{
				logRow.stage1Count14 = null;
			}
			else
			{
				logRow.stage1Count14 = reader.GetInt32(24 + startIndex);
			}
			if (reader.IsDBNull(25 + startIndex))
			{
				logRow.stage1Count21 = null;
			}
			else
			{
				logRow.stage1Count21 = reader.GetInt32(25 + startIndex);
			}
			if (reader.IsDBNull(26 + startIndex))
			{
				logRow.stage1Count25 = null;
			}
			else
			{
				logRow.stage1Count25 = reader.GetInt32(26 + startIndex);
			}
			if (reader.IsDBNull(27 + startIndex))
			{
				logRow.stage1Count38 = null;
			}
			else
			{
				logRow.stage1Count38 = reader.GetInt32(27 + startIndex);
			}
			if (reader.IsDBNull(28 + startIndex))
			{
				logRow.stage1Count50 = null;
			}
			else
			{
				logRow.stage1Count50 = reader.GetInt32(28 + startIndex);
			}
			if (reader.IsDBNull(29 + startIndex))
			{
				logRow.stage1Count68 = null;
			}
			else
			{
				logRow.stage1Count68 = reader.GetInt32(29 + startIndex);
			}
			if (reader.IsDBNull(30 + startIndex))
			{
				logRow.stage2Count4 = null;
			}
			else
			{
				logRow.stage2Count4 = reader.GetInt32(30 + startIndex);
			}
			if (reader.IsDBNull(31 + startIndex))
			{
				logRow.stage2Count6 = null;
			}
			else
			{
				logRow.stage2Count6 = reader.GetInt32(31 + startIndex);
			}
			if (reader.IsDBNull(32 + startIndex))
			{
				logRow.stage2Count14 = null;
			}
			else
			{
				logRow.stage2Count14 = reader.GetInt32(32 + startIndex);
			}
			if (reader.IsDBNull(33 + startIndex))
			{
				logRow.stage2Count21 = null;
			}
			else
			{
				logRow.stage2Count21 = reader.GetInt32(33 + startIndex);
			}
			if (reader.IsDBNull(34 + startIndex))
			{
				logRow.stage2Count25 = null;
			}
			else
			{
				logRow.stage2Count25 = reader.GetInt32(34 + startIndex);
			}
			if (reader.IsDBNull(35 + startIndex))
			{
				logRow.stage2Count38 = null;
			}
			else
			{
				logRow.stage2Count38 = reader.GetInt32(35 + startIndex);
			}
			if (reader.IsDBNull(36 + startIndex))
			{
				logRow.stage2Count50 = null;
			}
			else
			{
				logRow.stage2Count50 = reader.GetInt32(36 + startIndex);
			}
			if (reader.IsDBNull(37 + startIndex))
			{
				logRow.stage2Count68 = null;
			}
			else
			{
				logRow.stage2Count68 = reader.GetInt32(37 + startIndex);
			}
			if (reader.IsDBNull(38 + startIndex))
			{
				logRow.stage3Count4 = null;
			}
			else
			{
				logRow.stage3Count4 = reader.GetInt32(38 + startIndex);
			}
			if (reader.IsDBNull(39 + startIndex))
			{
				logRow.stage3Count6 = null;
			}
			else
			{
				logRow.stage3Count6 = reader.GetInt32(39 + startIndex);
			}
			if (reader.IsDBNull(40 + startIndex))
			{
				logRow.stage3Count14 = null;
			}
			else
			{
				logRow.stage3Count14 = reader.GetInt32(40 + startIndex);
			}
			if (reader.IsDBNull(41 + startIndex))
			{
				logRow.stage3Count21 = null;
			}
			else
			{
				logRow.stage3Count21 = reader.GetInt32(41 + startIndex);
			}
			if (reader.IsDBNull(42 + startIndex))
			{
				logRow.stage3Count25 = null;
			}
			else
			{
				logRow.stage3Count25 = reader.GetInt32(42 + startIndex);
			}
			if (reader.IsDBNull(43 + startIndex))
			{
				logRow.stage3Count38 = null;
			}
			else
			{
				logRow.stage3Count38 = reader.GetInt32(43 + startIndex);
			}
			if (reader.IsDBNull(44 + startIndex))
			{
				logRow.stage3Count50 = null;
			}
			else
			{
				logRow.stage3Count50 = reader.GetInt32(44 + startIndex);
			}
			if (reader.IsDBNull(45 + startIndex))
			{
				logRow.stage3Count68 = null;
			}
			else
			{
				logRow.stage3Count68 = reader.GetInt32(45 + startIndex);
			}
			// From here on, a non-null value also sets CustomerInfoAvailable, while a null leaves
			// the flag as it is. One non-null column among positions 46 to 53 or 61 to 82 is
			// therefore enough. Example: only Fluid filled gives true; all of them null on a fresh
			// row leaves it false.
			if (reader.IsDBNull(46 + startIndex))
			{
				logRow.Customer = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.Customer = reader.GetString(46 + startIndex);
			}
			if (reader.IsDBNull(47 + startIndex))
			{
				logRow.Fluid = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.Fluid = reader.GetString(47 + startIndex);
			}
			if (reader.IsDBNull(48 + startIndex))
			{
				logRow.tankVolume = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.tankVolume = reader.GetDouble(48 + startIndex);
			}
			if (reader.IsDBNull(49 + startIndex))
			{
				logRow.workingHours = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.workingHours = reader.GetDouble(49 + startIndex);
			}
			if (reader.IsDBNull(50 + startIndex))
			{
				logRow.viscosity = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.viscosity = reader.GetDouble(50 + startIndex);
			}
			if (reader.IsDBNull(51 + startIndex))
			{
				logRow.Contamination = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.Contamination = reader.GetString(51 + startIndex);
			}
			if (reader.IsDBNull(52 + startIndex))
			{
				logRow.sampleMethodID = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.sampleMethodID = reader.GetInt32(52 + startIndex);
			}
			if (reader.IsDBNull(53 + startIndex))
			{
				logRow.sampleDate = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.sampleDate = reader.GetDateTime(53 + startIndex);
			}
			// Positions 54 to 60 are read with GetBoolean and no null check, so these columns must
			// hold a value in every row read. They also do not affect CustomerInfoAvailable.
			logRow.analysisRequestedCounting = reader.GetBoolean(54 + startIndex);
			logRow.analysisRequestedWater = reader.GetBoolean(55 + startIndex);
			logRow.analysisRequestedFilterability = reader.GetBoolean(56 + startIndex);
			logRow.analysisRequestedMembrane = reader.GetBoolean(57 + startIndex);
			logRow.analysisRequestedPhotography = reader.GetBoolean(58 + startIndex);
            logRow.analysisRequestedViscosity = reader.GetBoolean(59 + startIndex);
            logRow.analysisRequestedTAN = reader.GetBoolean(60 + startIndex);
			// The flag rule resumes for the result, membrane, contamination, filterability and
			// counting columns.
			if (reader.IsDBNull(61 + startIndex))
			{
				logRow.resultWater = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.resultWater = reader.GetDouble(61 + startIndex);
			}
			if (reader.IsDBNull(62 + startIndex))
			{
				logRow.resultFilterability = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.resultFilterability = reader.GetDouble(62 + startIndex);
			}
			if (reader.IsDBNull(63 + startIndex))
			{
				logRow.resultViscosity = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.resultViscosity = reader.GetDouble(63 + startIndex);
			}
            if (reader.IsDBNull(64 + startIndex))
            {
                logRow.resultViscosityTemp = null;
            }
            else
            {
                logRow.CustomerInfoAvailable = true;
                logRow.resultViscosityTemp = reader.GetDouble(64 + startIndex);
            }
            if (reader.IsDBNull(65 + startIndex))
            {
                logRow.resultTAN = null;
            }
            else
            {
                logRow.CustomerInfoAvailable = true;
                logRow.resultTAN = reader.GetDouble(65 + startIndex);
            }
			if (reader.IsDBNull(66 + startIndex))
			{
				logRow.membraneSize = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.membraneSize = reader.GetDouble(66 + startIndex);
			}
			if (reader.IsDBNull(67 + startIndex))
			{
				logRow.membraneVolume = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.membraneVolume = reader.GetDouble(67 + startIndex);
			}
			if (reader.IsDBNull(68 + startIndex))
			{
				logRow.membranePoreSize = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.membranePoreSize = reader.GetDouble(68 + startIndex);
			}
			if (reader.IsDBNull(69 + startIndex))
			{
				logRow.contaminationLightMetal = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.contaminationLightMetal = reader.GetDouble(69 + startIndex);
			}
			if (reader.IsDBNull(70 + startIndex))
			{
				logRow.contaminationDarkMetal = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.contaminationDarkMetal = reader.GetDouble(70 + startIndex);
			}
			if (reader.IsDBNull(71 + startIndex))
			{
				logRow.contaminationYellowMetal = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.contaminationYellowMetal = reader.GetDouble(71 + startIndex);
			}
			if (reader.IsDBNull(72 + startIndex))
			{
				logRow.contaminationSilica = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.contaminationSilica = reader.GetDouble(72 + startIndex);
			}
			if (reader.IsDBNull(73 + startIndex))
			{
				logRow.contaminationRubberPlastic = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.contaminationRubberPlastic = reader.GetDouble(73 + startIndex);
			}
			if (reader.IsDBNull(74 + startIndex))
			{
				logRow.contaminationFibre = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.contaminationFibre = reader.GetDouble(74 + startIndex);
			}
			if (reader.IsDBNull(75 + startIndex))
			{
				logRow.contaminationOther = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.contaminationOther = reader.GetDouble(75 + startIndex);
			}
			if (reader.IsDBNull(76 + startIndex))
			{
				logRow.filterabilityVolume = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.filterabilityVolume = reader.GetDouble(76 + startIndex);
			}
			if (reader.IsDBNull(77 + startIndex))
			{
				logRow.filterabilityTime = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.filterabilityTime = reader.GetDouble(77 + startIndex);
			}
			if (reader.IsDBNull(78 + startIndex))
			{
				logRow.filterabilityArea = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.filterabilityArea = reader.GetDouble(78 + startIndex);
			}
			if (reader.IsDBNull(79 + startIndex))
			{
				logRow.filterabilityIndex = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.filterabilityIndex = reader.GetDouble(79 + startIndex);
			}
			if (reader.IsDBNull(80 + startIndex))
			{
				logRow.CountingNotes = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.CountingNotes = reader.GetString(80 + startIndex);
			}
			if (reader.IsDBNull(81 + startIndex))
			{
				logRow.countingFailureID = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.countingFailureID = reader.GetInt32(81 + startIndex);
			}
			// Position 82 is the last column. With startIndex -1 it is column 81 of the single-row
			// query, the final one selected there.
			if (reader.IsDBNull(82 + startIndex))
			{
				logRow.referenceID = null;
			}
			else
			{
                logRow.CustomerInfoAvailable = true;
				logRow.referenceID = reader.GetInt32(82 + startIndex);
			}
		}
		
		/// <summary>
		/// Builds a row from a reader whose Log columns begin at startIndex: the ID comes from
		/// column startIndex and the rest from startIndex + 1 onward. Example: with two other
		/// columns ahead of the Log columns, startIndex is 2, so ID is read from 2 and Machine from
		/// 3. The reader must already be positioned on a row.
		/// </summary>
		public static AccessLogRow DataReader(IDataReader reader, int startIndex)
		{
			AccessLogRow logRow = new AccessLogRow(reader.GetInt32(startIndex));
			ReadRow(logRow, reader, startIndex);
			return logRow;
		}
		
		/// <summary>
		/// Runs one SELECT over [Log] and returns a row object for each result row, or null if the
		/// reader is null. An empty list means the query ran but matched nothing. The where and
		/// orderBy texts are inserted as written, without their keywords, and an empty string
		/// counts as absent.
		/// </summary>
		public static List<AccessLogRow> Read( IDatabaseInterface db, int? top = null, string orderBy = null, string where = null )
        {
            List<AccessLogRow> list = null;		
			
			StringBuilder sqlBuilder = new StringBuilder();

			sqlBuilder.Append("SELECT ");

			// Example: top 10 with orderBy "[DateTime] DESC" produces SELECT TOP 10 [ID], ... FROM
			// [Log] ORDER BY [DateTime] DESC.
			if (top != null)
			{
				sqlBuilder.AppendFormat("TOP {0} ", (int)top);
			}

			// The unqualified column list puts ID at position 0, which is why the loop reads the
			// key with GetInt32(0) and passes startIndex 0 to ReadRow.
			sqlBuilder.AppendFormat("{0} FROM {1}", allColumnsWithoutTableName, tableName);
            // WHERE has to come before ORDER BY in the SQL, so these appends must stay in this
            // order.
            if (string.IsNullOrEmpty(where) == false)
			{
				sqlBuilder.AppendFormat(" WHERE {0}", where);
			}
			if (string.IsNullOrEmpty(orderBy) == false)
			{
				sqlBuilder.AppendFormat(" ORDER BY {0}", orderBy);
			}

            string sql = sqlBuilder.ToString();
			// Unlike the instance ReadRow, the text goes to the database as built rather than
			// through db.Format.
			IDataReader reader = db.ExecuteReader( sql);
            // A null reader yields a null result rather than an empty list, so callers must handle
            // both.
            if (reader != null)
            {
                list = new List<AccessLogRow>();

                // Every result row is turned into an object before returning, so a call without
                // top or where loads the whole table into memory.
                while (reader.Read())
                {
                    AccessLogRow row = new AccessLogRow(reader.GetInt32(0));

                    ReadRow(row, reader, 0);

                    list.Add(row);
                }

                reader.Dispose();
            }

            return list;
		}

        /// <summary>
        /// Returns the statement text alone, so a caller can run it with other SQL. It has no
        /// WHERE, so it removes every row in [Log].
        /// </summary>
        public static string DeleteAllSQL()
        {
            return string.Format("DELETE FROM {0};", tableName);
        }

        /// <summary>
        /// Runs DeleteAllSQL against db, removing every row in [Log].
        /// </summary>
        public static void DeleteAll(IDatabaseInterface db)
        {
            db.ExecuteCommand(DeleteAllSQL());
        }

        /// <summary>
        /// Joins the table name with the enum member's name, so ColumnIndex.TotalCount4 gives
        /// [Log].[TotalCount4]. This relies on the member names matching the column names.
        /// </summary>
        public static string FullColumnName(ColumnIndex column)
        {
            return string.Format("{0}.[{1}]", tableName, column.ToString());
        }

        /// <summary>
        /// True only when all eight total counts are non-null; unlike the stage properties, a set
        /// of zeros still counts. Example: all eight at 0 gives true, but a single null gives
        /// false.
        /// </summary>
        public bool HasTotal
        {
            get
            {
                bool hasTotal = false;
                if (totalCount4 != null && totalCount6 != null && totalCount14 != null && totalCount21 != null
                && totalCount25 != null && totalCount38 != null && totalCount50 != null && totalCount68 != null)
                {
                    hasTotal = true;
                }

                return hasTotal;
            }
        }
        /// <summary>
        /// True when all eight Stage1 counts are non-null and at least one is not zero. Example:
        /// seven zeros with Stage1Count68 = 5 gives true; eight zeros, or any null, gives false.
        /// </summary>
        public bool HasStage1
        {
            get
            {
                bool hasStage1 = false;
                if (stage1Count4 != null && stage1Count6 != null && stage1Count14 != null && stage1Count21 != null
                && stage1Count25 != null && stage1Count38 != null && stage1Count50 != null && stage1Count68 != null)
                {
                    // The int casts run only once every count has passed the null check above.
                    if ((int)stage1Count4 == 0 && (int)stage1Count6 == 0 && (int)stage1Count14 == 0 && (int)stage1Count21 == 0
                    && (int)stage1Count25 == 0 && (int)stage1Count38 == 0 && (int)stage1Count50 == 0 && (int)stage1Count68 == 0)
                        hasStage1 = false;
                    else
                        hasStage1 = true;
                }
                return hasStage1;
            }
        }
        /// <summary>
        /// Same rule as HasStage1, applied to the Stage2 counts at positions 30 to 37.
        /// </summary>
        public bool HasStage2
        {
            get
            {
                bool hasStage2 = false;
                if (stage2Count4 != null && stage2Count6 != null && stage2Count14 != null && stage2Count21 != null
                && stage2Count25 != null && stage2Count38 != null && stage2Count50 != null && stage2Count68 != null)
                {
                    if ((int)stage2Count4 == 0 && (int)stage2Count6 == 0 && (int)stage2Count14 == 0 && (int)stage2Count21 == 0
                    && (int)stage2Count25 == 0 && (int)stage2Count38 == 0 && (int)stage2Count50 == 0 && (int)stage2Count68 == 0)
                        hasStage2 = false;
                    else
                        hasStage2 = true;
                }
                return hasStage2;
            }
        }
        /// <summary>
        /// Same rule again for the Stage3 counts at positions 38 to 45.
        /// </summary>
        public bool HasStage3
        {
            get
            {
                bool hasStage3 = false;
                if (stage3Count4 != null && stage3Count6 != null && stage3Count14 != null && stage3Count21 != null
                && stage3Count25 != null && stage3Count38 != null && stage3Count50 != null && stage3Count68 != null)
                {
                    if ((int)stage3Count4 == 0 && (int)stage3Count6 == 0 && (int)stage3Count14 == 0 && (int)stage3Count21 == 0
                    && (int)stage3Count25 == 0 && (int)stage3Count38 == 0 && (int)stage3Count50 == 0 && (int)stage3Count68 == 0)
                        hasStage3 = false;
                    else
                        hasStage3 = true;
                }
                return hasStage3;
            }
        }
	}
}
