/*
 * Maps one row of the SQL Server table dbo.[Log] onto a plain object for LINQ to SQL. The Table
 * attribute names the table. Each Column attribute names the private field (Storage) that holds
 * that column's value, and the column's SQL type. When rows are read, LINQ to SQL writes those
 * private fields directly through the Storage names and bypasses the property setters, so the
 * setters run only for application code. Every setter follows one pattern: it assigns only when
 * the new value differs from the stored one and raises no change events, so the object holds no
 * state beyond its fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Lorrator.Library.Database
{
	/// <summary>
	/// The square brackets are SQL Server identifier quoting around the table name, with the dbo
	/// schema prefix kept outside them.
	/// </summary>
	[Table(Name = "dbo.[Log]")]
    public class Log
    {
		/// <summary>
		/// Until a row is loaded or a value is set, every nullable field and each string field here
		/// is null, ID is 0 and the seven bool flags are false.
		/// </summary>
		private int _ID;
		private string _Machine;
		/// <summary>
		/// Columns declared without NOT NULL are backed by Nullable&lt;int&gt; or
		/// Nullable&lt;double&gt;, so a database NULL arrives as null rather than being turned into
		/// 0.
		/// </summary>
		private System.Nullable<int> _TestNumber;
		private System.Nullable<int> _Type;
		private System.Nullable<System.DateTime> _DateTime;
		private string _TestRef;
		private string _ISO_Code;
		private System.Nullable<int> _ISO4;
		private System.Nullable<int> _ISO6;
		private System.Nullable<int> _ISO14;
		private string _NAS_Class;
		private System.Nullable<int> _Volume;
		private System.Nullable<double> _RH;
		private System.Nullable<double> _Temperature;
		/// <summary>
		/// TotalCount, Stage1Count, Stage2Count and Stage3Count each use the same eight suffixes
		/// (4, 6, 14, 21, 25, 38, 50, 68), giving 32 int? fields and 32 matching properties below;
		/// code that walks them by name must keep that suffix list in step across all four groups.
		/// </summary>
		private System.Nullable<int> _TotalCount4;
		private System.Nullable<int> _TotalCount6;
		private System.Nullable<int> _TotalCount14;
		private System.Nullable<int> _TotalCount21;
		private System.Nullable<int> _TotalCount25;
		private System.Nullable<int> _TotalCount38;
		private System.Nullable<int> _TotalCount50;
		private System.Nullable<int> _TotalCount68;
		private System.Nullable<int> _Stage1Count4;
		private System.Nullable<int> _Stage1Count6;
		private System.Nullable<int> _Stage1Count14;
		private System.Nullable<int> _Stage1Count21;
		private System.Nullable<int> _Stage1Count25;
		private System.Nullable<int> _Stage1Count38;
		private System.Nullable<int> _Stage1Count50;
		private System.Nullable<int> _Stage1Count68;
		private System.Nullable<int> _Stage2Count4;
		private System.Nullable<int> _Stage2Count6;
		private System.Nullable<int> _Stage2Count14;
		private System.Nullable<int> _Stage2Count21;
		private System.Nullable<int> _Stage2Count25;
		private System.Nullable<int> _Stage2Count38;
		private System.Nullable<int> _Stage2Count50;
		private System.Nullable<int> _Stage2Count68;
		private System.Nullable<int> _Stage3Count4;
		private System.Nullable<int> _Stage3Count6;
		private System.Nullable<int> _Stage3Count14;
		private System.Nullable<int> _Stage3Count21;
		private System.Nullable<int> _Stage3Count25;
		private System.Nullable<int> _Stage3Count38;
		private System.Nullable<int> _Stage3Count50;
		private System.Nullable<int> _Stage3Count68;
		/// <summary>
		/// String fields map to NVarChar columns of differing lengths: 80 for Customer, 50 for
		/// Fluid and Contamination, 255 for Machine and TestRef, 120 for CountingNotes. Nothing in
		/// this class checks a string against its column length.
		/// </summary>
		private string _Customer;
		private string _Fluid;
		private System.Nullable<double> _TankVolume;
		private System.Nullable<double> _WorkingHours;
		private System.Nullable<double> _Viscosity;
		/// <summary>
		/// _Contamination is a single text column, separate from the seven Contamination* double
		/// fields further down; setting one never changes the others.
		/// </summary>
		private string _Contamination;
		private System.Nullable<int> _SampleMethodID;
		private System.Nullable<System.DateTime> _SampleDate;
		/// <summary>
		/// These seven bool fields back Bit NOT NULL columns, so unlike the nullable fields they
		/// cannot hold null; a freshly constructed Log has all seven false.
		/// </summary>
		private bool _AnalysisRequestedCounting;
		private bool _AnalysisRequestedWater;
		private bool _AnalysisRequestedFilterability;
		private bool _AnalysisRequestedMembrane;
		private bool _AnalysisRequestedPhotography;
		private bool _AnalysisRequestedViscosity;
		private bool _AnalysisRequestedTAN;
		/// <summary>
		/// Result* values are stored independently of the AnalysisRequested* flags; for example
		/// ResultWater can hold 12.5 while AnalysisRequestedWater stays false, because no setter
		/// here links them.
		/// </summary>
		private System.Nullable<double> _ResultWater;
		private System.Nullable<double> _ResultFilterability;
		private System.Nullable<double> _ResultViscosity;
		private System.Nullable<double> _ResultViscosityTemp;
		private System.Nullable<double> _ResultTAN;
		private System.Nullable<double> _MembraneSize;
		private System.Nullable<double> _MembraneVolume;
		private System.Nullable<double> _MembranePoreSize;
		private System.Nullable<double> _ContaminationLightMetal;
		private System.Nullable<double> _ContaminationDarkMetal;
		private System.Nullable<double> _ContaminationYellowMetal;
		private System.Nullable<double> _ContaminationSilica;
		private System.Nullable<double> _ContaminationRubberPlastic;
		private System.Nullable<double> _ContaminationFibre;
		private System.Nullable<double> _ContaminationOther;
		private System.Nullable<double> _FilterabilityVolume;
		private System.Nullable<double> _FilterabilityTime;
		private System.Nullable<double> _FilterabilityArea;
		private System.Nullable<double> _FilterabilityIndex;
		private string _CountingNotes;
		/// <summary>
		/// CountingFailureID, ReferenceID and SampleMethodID are plain int? values; with no
		/// association attributes on the class, LINQ to SQL loads no related rows through them.
		/// </summary>
		private System.Nullable<int> _CountingFailureID;
		private System.Nullable<int> _ReferenceID;
		
		/// <summary>
		/// LINQ to SQL needs a parameterless constructor to create instances when it materialises
		/// query results; it then fills the fields through their Storage names, so leaving this
		/// body empty keeps every field at its default.
		/// </summary>
		public Log()
		{
		}
		
		/// <summary>
		/// ID maps to an Int NOT NULL column, so it is a non-nullable int that reads 0 until set or
		/// loaded. Like every other property here, its Column attribute carries only Storage and
		/// DbType.
		/// </summary>
		[Column(Storage="_ID", DbType="Int NOT NULL")]
		public int ID
		{
			get
			{
				return this._ID;
			}
			// The comparison guard means that setting ID to 7 while it already holds 7 skips the
			// assignment. Either way the field ends up the same, so the guard is the one place to
			// hook logic that must run only on a real change.
			set
			{
				if ((this._ID != value))
				{
					this._ID = value;
				}
			}
		}

        /// <summary>
        /// Machine is an NVarChar(255) column. For strings, != compares content, not reference:
        /// assigning an equal string built elsewhere keeps the old instance, and assigning null
        /// over null does nothing.
        /// </summary>
        [Column(Storage = "_Machine", DbType = "NVarChar(255)")]
        public string Machine
		{
			get
			{
				return this._Machine;
			}
			set
			{
				if ((this._Machine != value))
				{
					this._Machine = value;
				}
			}
		}
		
		/// <summary>
		/// For Nullable&lt;int&gt;, != is the lifted operator. Null against null counts as equal,
		/// so nothing is assigned; null against 3 differs, so 3 is stored; 3 against 3 is equal and
		/// skipped.
		/// </summary>
		[Column(Storage="_TestNumber", DbType="Int")]
		public System.Nullable<int> TestNumber
		{
			get
			{
				return this._TestNumber;
			}
			set
			{
				if ((this._TestNumber != value))
				{
					this._TestNumber = value;
				}
			}
		}
		
		/// <summary>
		/// Type and TestNumber are stored as raw integers; the setter applies no enum mapping or
		/// range check, so any int, including negatives, is accepted.
		/// </summary>
		[Column(Storage="_Type", DbType="Int")]
		public System.Nullable<int> Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				if ((this._Type != value))
				{
					this._Type = value;
				}
			}
		}
		
		/// <summary>
		/// DateTime compares with the lifted != on Nullable&lt;DateTime&gt;. The SQL datetime
		/// column covers a narrower range than System.DateTime, and the setter does not check
		/// values against that range.
		/// </summary>
		[Column(Storage="_DateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateTime
		{
			get
			{
				return this._DateTime;
			}
			set
			{
				if ((this._DateTime != value))
				{
					this._DateTime = value;
				}
			}
		}
		
		/// <summary>
		/// TestRef shares Machine's NVarChar(255) type and the same assign-on-change setter; an
		/// empty string and null are different values and are stored as different values.
		/// </summary>
		[Column(Storage="_TestRef", DbType="NVarChar(255)")]
		public string TestRef
		{
			get
			{
				return this._TestRef;
			}
			set
			{
				if ((this._TestRef != value))
				{
					this._TestRef = value;
				}
			}
		}
		
		/// <summary>
		/// ISO_Code is text held alongside the integers ISO4, ISO6 and ISO14. No setter keeps them
		/// consistent: changing ISO4 leaves ISO_Code untouched, and the reverse holds too.
		/// </summary>
		[Column(Storage="_ISO_Code", DbType="NVarChar(255)")]
		public string ISO_Code
		{
			get
			{
				return this._ISO_Code;
			}
			set
			{
				if ((this._ISO_Code != value))
				{
					this._ISO_Code = value;
				}
			}
		}
		
		[Column(Storage="_ISO4", DbType="Int")]
		public System.Nullable<int> ISO4
		{
			get
			{
				return this._ISO4;
			}
			set
			{
				if ((this._ISO4 != value))
				{
					this._ISO4 = value;
				}
			}
		}
		
		[Column(Storage="_ISO6", DbType="Int")]
		public System.Nullable<int> ISO6
		{
			get
			{
				return this._ISO6;
			}
			set
			{
				if ((this._ISO6 != value))
				{
					this._ISO6 = value;
				}
			}
		}
		
		[Column(Storage="_ISO14", DbType="Int")]
		public System.Nullable<int> ISO14
		{
			get
			{
				return this._ISO14;
			}
			set
			{
				if ((this._ISO14 != value))
				{
					this._ISO14 = value;
				}
			}
		}
		
		/// <summary>
		/// NAS_Class is stored as free text in an NVarChar(50) column; no parsing or validation
		/// happens here.
		/// </summary>
		[Column(Storage="_NAS_Class", DbType="NVarChar(50)")]
		public string NAS_Class
		{
			get
			{
				return this._NAS_Class;
			}
			set
			{
				if ((this._NAS_Class != value))
				{
					this._NAS_Class = value;
				}
			}
		}
		
		/// <summary>
		/// Volume is an int? column, unlike TankVolume, MembraneVolume and FilterabilityVolume,
		/// which are double?. Code moving values between them must round or convert explicitly.
		/// </summary>
		[Column(Storage="_Volume", DbType="Int")]
		public System.Nullable<int> Volume
		{
			get
			{
				return this._Volume;
			}
			set
			{
				if ((this._Volume != value))
				{
					this._Volume = value;
				}
			}
		}
		
		/// <summary>
		/// A Float column without a size is SQL Server's 8-byte float, which matches double here.
		/// </summary>
		[Column(Storage="_RH", DbType="Float")]
        /// <summary>
        /// Relative humidity
        /// </summary>
		public System.Nullable<double> RH
		{
			get
			{
				return this._RH;
			}
			// For double?, NaN != NaN is true, so assigning NaN always writes the field, even when
			// NaN is already stored.
			set
			{
				if ((this._RH != value))
				{
					this._RH = value;
				}
			}
		}
		
		/// <summary>
		/// Temperature is stored as given; the setter performs no unit conversion and no range
		/// check.
		/// </summary>
		[Column(Storage="_Temperature", DbType="Float")]
		public System.Nullable<double> Temperature
		{
			get
			{
				return this._Temperature;
			}
			set
			{
				if ((this._Temperature != value))
				{
					this._Temperature = value;
				}
			}
		}
		
		/// <summary>
		/// TotalCount4 starts the block of 32 count properties. Each maps one Int column one-to-one
		/// and none is computed from the others, so TotalCount4 is not derived from the
		/// Stage*Count4 values in this class.
		/// </summary>
		[Column(Storage="_TotalCount4", DbType="Int")]
		public System.Nullable<int> TotalCount4
		{
			get
			{
				return this._TotalCount4;
			}
			set
			{
				if ((this._TotalCount4 != value))
				{
					this._TotalCount4 = value;
				}
			}
		}
		
		[Column(Storage="_TotalCount6", DbType="Int")]
		public System.Nullable<int> TotalCount6
		{
			// Each count getter returns the stored field as is, with no defaulting: a missing
			// count reads as null, not 0.
			get
			{
				return this._TotalCount6;
			}
			set
			{
				if ((this._TotalCount6 != value))
				{
					this._TotalCount6 = value;
				}
			}
		}
		
		[Column(Storage="_TotalCount14", DbType="Int")]
		public System.Nullable<int> TotalCount14
		{
			get
			{
				return this._TotalCount14;
			}
			set
			{
				if ((this._TotalCount14 != value))
				{
					this._TotalCount14 = value;
				}
			}
		}
		
		[Column(Storage="_TotalCount21", DbType="Int")]
		public System.Nullable<int> TotalCount21
		{
			get
			{
				return this._TotalCount21;
			}
			set
			{
				if ((this._TotalCount21 != value))
				{
					this._TotalCount21 = value;
				}
			}
		}
		
		[Column(Storage="_TotalCount25", DbType="Int")]
		public System.Nullable<int> TotalCount25
		{
			get
			{
				return this._TotalCount25;
			}
			set
			{
				if ((this._TotalCount25 != value))
				{
					this._TotalCount25 = value;
				}
			}
		}
		
		[Column(Storage="_TotalCount38", DbType="Int")]
		public System.Nullable<int> TotalCount38
		{
			get
			{
				return this._TotalCount38;
			}
			set
			{
				if ((this._TotalCount38 != value))
				{
					this._TotalCount38 = value;
				}
			}
		}
		
		[Column(Storage="_TotalCount50", DbType="Int")]
		public System.Nullable<int> TotalCount50
		{
			get
			{
				return this._TotalCount50;
			}
			set
			{
				if ((this._TotalCount50 != value))
				{
					this._TotalCount50 = value;
				}
			}
		}
		
		[Column(Storage="_TotalCount68", DbType="Int")]
		public System.Nullable<int> TotalCount68
		{
			get
			{
				return this._TotalCount68;
			}
			set
			{
				if ((this._TotalCount68 != value))
				{
					this._TotalCount68 = value;
				}
			}
		}
		
		/// <summary>
		/// Stage1Count4 through Stage1Count68 repeat the TotalCount suffixes for the first stage
		/// group, with the same int? type and setter pattern.
		/// </summary>
		[Column(Storage="_Stage1Count4", DbType="Int")]
		public System.Nullable<int> Stage1Count4
		{
			get
			{
				return this._Stage1Count4;
			}
			set
			{
				if ((this._Stage1Count4 != value))
				{
					this._Stage1Count4 = value;
				}
			}
		}
		
		[Column(Storage="_Stage1Count6", DbType="Int")]
		public System.Nullable<int> Stage1Count6
		{
			get
			{
				return this._Stage1Count6;
			}
			set
			{
				if ((this._Stage1Count6 != value))
				{
					this._Stage1Count6 = value;
				}
			}
		}
		
		[Column(Storage="_Stage1Count14", DbType="Int")]
		public System.Nullable<int> Stage1Count14
		{
			get
			{
				return this._Stage1Count14;
			}
			set
			{
				if ((this._Stage1Count14 != value))
				{
					this._Stage1Count14 = value;
				}
			}
		}
		
		[Column(Storage="_Stage1Count21", DbType="Int")]
		public System.Nullable<int> Stage1Count21
		{
			get
			{
				return this._Stage1Count21;
			}
			set
			{
				if ((this._Stage1Count21 != value))
				{
					this._Stage1Count21 = value;
				}
			}
		}
		
		[Column(Storage="_Stage1Count25", DbType="Int")]
		public System.Nullable<int> Stage1Count25
		{
			get
			{
				return this._Stage1Count25;
			}
			set
			{
				if ((this._Stage1Count25 != value))
				{
					this._Stage1Count25 = value;
				}
			}
		}
		
		[Column(Storage="_Stage1Count38", DbType="Int")]
		public System.Nullable<int> Stage1Count38
		{
			get
			{
				return this._Stage1Count38;
			}
			set
			{
				if ((this._Stage1Count38 != value))
				{
					this._Stage1Count38 = value;
				}
			}
		}
		
		[Column(Storage="_Stage1Count50", DbType="Int")]
		public System.Nullable<int> Stage1Count50
		{
			get
			{
				return this._Stage1Count50;
			}
			set
			{
				if ((this._Stage1Count50 != value))
				{
					this._Stage1Count50 = value;
				}
			}
		}
		
		[Column(Storage="_Stage1Count68", DbType="Int")]
		public System.Nullable<int> Stage1Count68
		{
			get
			{
				return this._Stage1Count68;
			}
			set
			{
				if ((this._Stage1Count68 != value))
				{
					this._Stage1Count68 = value;
				}
			}
		}
		
		/// <summary>
		/// The Stage2 group mirrors Stage1 suffix for suffix; adding or removing a suffix means
		/// changing all four groups together.
		/// </summary>
		[Column(Storage="_Stage2Count4", DbType="Int")]
		public System.Nullable<int> Stage2Count4
		{
			get
			{
				return this._Stage2Count4;
			}
			set
			{
				if ((this._Stage2Count4 != value))
				{
					this._Stage2Count4 = value;
				}
			}
		}
		
		[Column(Storage="_Stage2Count6", DbType="Int")]
		public System.Nullable<int> Stage2Count6
		{
			get
			{
				return this._Stage2Count6;
			}
			set
			{
				if ((this._Stage2Count6 != value))
				{
					this._Stage2Count6 = value;
				}
			}
		}
		
		[Column(Storage="_Stage2Count14", DbType="Int")]
		public System.Nullable<int> Stage2Count14
		{
			get
			{
				return this._Stage2Count14;
			}
			set
			{
				if ((this._Stage2Count14 != value))
				{
					this._Stage2Count14 = value;
				}
			}
		}
		
		[Column(Storage="_Stage2Count21", DbType="Int")]
		public System.Nullable<int> Stage2Count21
		{
			get
			{
				return this._Stage2Count21;
			}
			set
			{
				if ((this._Stage2Count21 != value))
				{
					this._Stage2Count21 = value;
				}
			}
		}
		
		[Column(Storage="_Stage2Count25", DbType="Int")]
		public System.Nullable<int> Stage2Count25
		{
			get
			{
				return this._Stage2Count25;
			}
			set
			{
				if ((this._Stage2Count25 != value))
				{
					this._Stage2Count25 = value;
				}
			}
		}
		
		[Column(Storage="_Stage2Count38", DbType="Int")]
		public System.Nullable<int> Stage2Count38
		{
			get
			{
				return this._Stage2Count38;
			}
			set
			{
				if ((this._Stage2Count38 != value))
				{
					this._Stage2Count38 = value;
				}
			}
		}
		
		[Column(Storage="_Stage2Count50", DbType="Int")]
		public System.Nullable<int> Stage2Count50
		{
			get
			{
				return this._Stage2Count50;
			}
			set
			{
				if ((this._Stage2Count50 != value))
				{
					this._Stage2Count50 = value;
				}
			}
		}
		
		[Column(Storage="_Stage2Count68", DbType="Int")]
		public System.Nullable<int> Stage2Count68
		{
			get
			{
				return this._Stage2Count68;
			}
			set
			{
				if ((this._Stage2Count68 != value))
				{
					this._Stage2Count68 = value;
				}
			}
		}
		
		/// <summary>
		/// The Stage3 group is the last of the four parallel count groups.
		/// </summary>
		[Column(Storage="_Stage3Count4", DbType="Int")]
		public System.Nullable<int> Stage3Count4
		{
			get
			{
				return this._Stage3Count4;
			}
			set
			{
				if ((this._Stage3Count4 != value))
				{
					this._Stage3Count4 = value;
				}
			}
		}
		
		[Column(Storage="_Stage3Count6", DbType="Int")]
		public System.Nullable<int> Stage3Count6
		{
			get
			{
				return this._Stage3Count6;
			}
			set
			{
				if ((this._Stage3Count6 != value))
				{
					this._Stage3Count6 = value;
				}
			}
		}
		
		[Column(Storage="_Stage3Count14", DbType="Int")]
		public System.Nullable<int> Stage3Count14
		{
			get
			{
				return this._Stage3Count14;
			}
			set
			{
				if ((this._Stage3Count14 != value))
				{
					this._Stage3Count14 = value;
				}
			}
		}
		
		[Column(Storage="_Stage3Count21", DbType="Int")]
		public System.Nullable<int> Stage3Count21
		{
			get
			{
				return this._Stage3Count21;
			}
			set
			{
				if ((this._Stage3Count21 != value))
				{
					this._Stage3Count21 = value;
				}
			}
		}
		
		[Column(Storage="_Stage3Count25", DbType="Int")]
		public System.Nullable<int> Stage3Count25
		{
			get
			{
				return this._Stage3Count25;
			}
			set
			{
				if ((this._Stage3Count25 != value))
				{
					this._Stage3Count25 = value;
				}
			}
		}
		
		[Column(Storage="_Stage3Count38", DbType="Int")]
		public System.Nullable<int> Stage3Count38
		{
			get
			{
				return this._Stage3Count38;
			}
			set
			{
				if ((this._Stage3Count38 != value))
				{
					this._Stage3Count38 = value;
				}
			}
		}
		
		[Column(Storage="_Stage3Count50", DbType="Int")]
		public System.Nullable<int> Stage3Count50
		{
			get
			{
				return this._Stage3Count50;
			}
			set
			{
				if ((this._Stage3Count50 != value))
				{
					this._Stage3Count50 = value;
				}
			}
		}
		
		/// <summary>
		/// Stage3Count68 closes the 32-property count grid; the next properties hold descriptive
		/// and sample data.
		/// </summary>
		[Column(Storage="_Stage3Count68", DbType="Int")]
		public System.Nullable<int> Stage3Count68
		{
			get
			{
				return this._Stage3Count68;
			}
			set
			{
				if ((this._Stage3Count68 != value))
				{
					this._Stage3Count68 = value;
				}
			}
		}
		
		/// <summary>
		/// Customer is an NVarChar(80) column; the setter stores longer text without trimming.
		/// </summary>
		[Column(Storage="_Customer", DbType="NVarChar(80)")]
		public string Customer
		{
			get
			{
				return this._Customer;
			}
			set
			{
				if ((this._Customer != value))
				{
					this._Customer = value;
				}
			}
		}
		
		[Column(Storage="_Fluid", DbType="NVarChar(50)")]
		public string Fluid
		{
			get
			{
				return this._Fluid;
			}
			set
			{
				if ((this._Fluid != value))
				{
					this._Fluid = value;
				}
			}
		}
		
		/// <summary>
		/// TankVolume and WorkingHours are double? and compare through the lifted != like every
		/// nullable double here.
		/// </summary>
		[Column(Storage="_TankVolume", DbType="Float")]
		public System.Nullable<double> TankVolume
		{
			get
			{
				return this._TankVolume;
			}
			set
			{
				if ((this._TankVolume != value))
				{
					this._TankVolume = value;
				}
			}
		}
		
		/// <summary>
		/// WorkingHours accepts any double, including negatives and null.
		/// </summary>
		[Column(Storage="_WorkingHours", DbType="Float")]
		public System.Nullable<double> WorkingHours
		{
			get
			{
				return this._WorkingHours;
			}
			set
			{
				if ((this._WorkingHours != value))
				{
					this._WorkingHours = value;
				}
			}
		}
		
		/// <summary>
		/// Viscosity and ResultViscosity are separate columns; setting one never changes the other.
		/// </summary>
		[Column(Storage="_Viscosity", DbType="Float")]
		public System.Nullable<double> Viscosity
		{
			get
			{
				return this._Viscosity;
			}
			set
			{
				if ((this._Viscosity != value))
				{
					this._Viscosity = value;
				}
			}
		}
		
		[Column(Storage="_Contamination", DbType="NVarChar(50)")]
		public string Contamination
		{
			get
			{
				return this._Contamination;
			}
			set
			{
				if ((this._Contamination != value))
				{
					this._Contamination = value;
				}
			}
		}
		
		/// <summary>
		/// SampleMethodID is a bare int?; nothing here checks that the id exists anywhere.
		/// </summary>
		[Column(Storage="_SampleMethodID", DbType="Int")]
		public System.Nullable<int> SampleMethodID
		{
			get
			{
				return this._SampleMethodID;
			}
			set
			{
				if ((this._SampleMethodID != value))
				{
					this._SampleMethodID = value;
				}
			}
		}
		
		/// <summary>
		/// SampleDate is independent of the DateTime property; each maps its own DateTime column.
		/// </summary>
		[Column(Storage="_SampleDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> SampleDate
		{
			get
			{
				return this._SampleDate;
			}
			set
			{
				if ((this._SampleDate != value))
				{
					this._SampleDate = value;
				}
			}
		}
		
		/// <summary>
		/// AnalysisRequestedCounting starts the seven Bit NOT NULL flags. For bool, != is a plain
		/// value compare, so setting false over false is skipped.
		/// </summary>
		[Column(Storage="_AnalysisRequestedCounting", DbType="Bit NOT NULL")]
		public bool AnalysisRequestedCounting
		{
			get
			{
				return this._AnalysisRequestedCounting;
			}
			set
			{
				if ((this._AnalysisRequestedCounting != value))
				{
					this._AnalysisRequestedCounting = value;
				}
			}
		}
		
		[Column(Storage="_AnalysisRequestedWater", DbType="Bit NOT NULL")]
		public bool AnalysisRequestedWater
		{
			get
			{
				return this._AnalysisRequestedWater;
			}
			set
			{
				if ((this._AnalysisRequestedWater != value))
				{
					this._AnalysisRequestedWater = value;
				}
			}
		}
		
		[Column(Storage="_AnalysisRequestedFilterability", DbType="Bit NOT NULL")]
		public bool AnalysisRequestedFilterability
		{
			get
			{
				return this._AnalysisRequestedFilterability;
			}
			set
			{
				if ((this._AnalysisRequestedFilterability != value))
				{
					this._AnalysisRequestedFilterability = value;
				}
			}
		}
		
		[Column(Storage="_AnalysisRequestedMembrane", DbType="Bit NOT NULL")]
		public bool AnalysisRequestedMembrane
		{
			get
			{
				return this._AnalysisRequestedMembrane;
			}
			set
			{
				if ((this._AnalysisRequestedMembrane != value))
				{
					this._AnalysisRequestedMembrane = value;
				}
			}
		}
		
		[Column(Storage="_AnalysisRequestedPhotography", DbType="Bit NOT NULL")]
		public bool AnalysisRequestedPhotography
		{
			get
			{
				return this._AnalysisRequestedPhotography;
			}
			set
			{
				if ((this._AnalysisRequestedPhotography != value))
				{
					this._AnalysisRequestedPhotography = value;
				}
			}
		}
		
		[Column(Storage="_AnalysisRequestedViscosity", DbType="Bit NOT NULL")]
		public bool AnalysisRequestedViscosity
		{
			get
			{
				return this._AnalysisRequestedViscosity;
			}
			set
			{
				if ((this._AnalysisRequestedViscosity != value))
				{
					this._AnalysisRequestedViscosity = value;
				}
			}
		}
		
		/// <summary>
		/// AnalysisRequestedTAN is the last flag; ResultTAN further down holds its value column,
		/// which is not tied to this flag.
		/// </summary>
		[Column(Storage="_AnalysisRequestedTAN", DbType="Bit NOT NULL")]
		public bool AnalysisRequestedTAN
		{
			get
			{
				return this._AnalysisRequestedTAN;
			}
			set
			{
				if ((this._AnalysisRequestedTAN != value))
				{
					this._AnalysisRequestedTAN = value;
				}
			}
		}
		
		/// <summary>
		/// ResultWater starts the double? result columns, each stored as given with no link to the
		/// request flags.
		/// </summary>
		[Column(Storage="_ResultWater", DbType="Float")]
		public System.Nullable<double> ResultWater
		{
			get
			{
				return this._ResultWater;
			}
			set
			{
				if ((this._ResultWater != value))
				{
					this._ResultWater = value;
				}
			}
		}
		
		[Column(Storage="_ResultFilterability", DbType="Float")]
		public System.Nullable<double> ResultFilterability
		{
			get
			{
				return this._ResultFilterability;
			}
			set
			{
				if ((this._ResultFilterability != value))
				{
					this._ResultFilterability = value;
				}
			}
		}
		
		[Column(Storage="_ResultViscosity", DbType="Float")]
		public System.Nullable<double> ResultViscosity
		{
			get
			{
				return this._ResultViscosity;
			}
			set
			{
				if ((this._ResultViscosity != value))
				{
					this._ResultViscosity = value;
				}
			}
		}
		
		/// <summary>
		/// ResultViscosityTemp is a column of its own, separate from the Temperature property;
		/// neither setter updates the other.
		/// </summary>
		[Column(Storage="_ResultViscosityTemp", DbType="Float")]
		public System.Nullable<double> ResultViscosityTemp
		{
			get
			{
				return this._ResultViscosityTemp;
			}
			set
			{
				if ((this._ResultViscosityTemp != value))
				{
					this._ResultViscosityTemp = value;
				}
			}
		}
		
		[Column(Storage="_ResultTAN", DbType="Float")]
		public System.Nullable<double> ResultTAN
		{
			get
			{
				return this._ResultTAN;
			}
			set
			{
				if ((this._ResultTAN != value))
				{
					this._ResultTAN = value;
				}
			}
		}
		
		/// <summary>
		/// MembraneSize, MembraneVolume and MembranePoreSize are independent double? columns; no
		/// value is derived from another.
		/// </summary>
		[Column(Storage="_MembraneSize", DbType="Float")]
		public System.Nullable<double> MembraneSize
		{
			get
			{
				return this._MembraneSize;
			}
			set
			{
				if ((this._MembraneSize != value))
				{
					this._MembraneSize = value;
				}
			}
		}
		
		[Column(Storage="_MembraneVolume", DbType="Float")]
		public System.Nullable<double> MembraneVolume
		{
			get
			{
				return this._MembraneVolume;
			}
			set
			{
				if ((this._MembraneVolume != value))
				{
					this._MembraneVolume = value;
				}
			}
		}
		
		[Column(Storage="_MembranePoreSize", DbType="Float")]
		public System.Nullable<double> MembranePoreSize
		{
			get
			{
				return this._MembranePoreSize;
			}
			set
			{
				if ((this._MembranePoreSize != value))
				{
					this._MembranePoreSize = value;
				}
			}
		}
		
		/// <summary>
		/// ContaminationLightMetal opens the seven double? contamination columns, which are
		/// separate from the Contamination text column.
		/// </summary>
		[Column(Storage="_ContaminationLightMetal", DbType="Float")]
		public System.Nullable<double> ContaminationLightMetal
		{
			get
			{
				return this._ContaminationLightMetal;
			}
			set
			{
				if ((this._ContaminationLightMetal != value))
				{
					this._ContaminationLightMetal = value;
				}
			}
		}
		
		[Column(Storage="_ContaminationDarkMetal", DbType="Float")]
		public System.Nullable<double> ContaminationDarkMetal
		{
			get
			{
				return this._ContaminationDarkMetal;
			}
			set
			{
				if ((this._ContaminationDarkMetal != value))
				{
					this._ContaminationDarkMetal = value;
				}
			}
		}
		
		[Column(Storage="_ContaminationYellowMetal", DbType="Float")]
		public System.Nullable<double> ContaminationYellowMetal
		{
			get
			{
				return this._ContaminationYellowMetal;
			}
			set
			{
				if ((this._ContaminationYellowMetal != value))
				{
					this._ContaminationYellowMetal = value;
				}
			}
		}
		
		[Column(Storage="_ContaminationSilica", DbType="Float")]
		public System.Nullable<double> ContaminationSilica
		{
			get
			{
				return this._ContaminationSilica;
			}
			set
			{
				if ((this._ContaminationSilica != value))
				{
					this._ContaminationSilica = value;
				}
			}
		}
		
		[Column(Storage="_ContaminationRubberPlastic", DbType="Float")]
		public System.Nullable<double> ContaminationRubberPlastic
		{
			get
			{
				return this._ContaminationRubberPlastic;
			}
			set
			{
				if ((this._ContaminationRubberPlastic != value))
				{
					this._ContaminationRubberPlastic = value;
				}
			}
		}
		
		[Column(Storage="_ContaminationFibre", DbType="Float")]
		public System.Nullable<double> ContaminationFibre
		{
			get
			{
				return this._ContaminationFibre;
			}
			set
			{
				if ((this._ContaminationFibre != value))
				{
					this._ContaminationFibre = value;
				}
			}
		}
		
		/// <summary>
		/// ContaminationOther is stored directly; the class does not compute it from the other six
		/// contamination values.
		/// </summary>
		[Column(Storage="_ContaminationOther", DbType="Float")]
		public System.Nullable<double> ContaminationOther
		{
			get
			{
				return this._ContaminationOther;
			}
			set
			{
				if ((this._ContaminationOther != value))
				{
					this._ContaminationOther = value;
				}
			}
		}
		
		/// <summary>
		/// FilterabilityVolume, FilterabilityTime, FilterabilityArea and FilterabilityIndex are
		/// stored columns. This class computes no index from volume, time or area, and keeps
		/// FilterabilityIndex separate from ResultFilterability.
		/// </summary>
		[Column(Storage="_FilterabilityVolume", DbType="Float")]
		public System.Nullable<double> FilterabilityVolume
		{
			get
			{
				return this._FilterabilityVolume;
			}
			set
			{
				if ((this._FilterabilityVolume != value))
				{
					this._FilterabilityVolume = value;
				}
			}
		}
		
		[Column(Storage="_FilterabilityTime", DbType="Float")]
		public System.Nullable<double> FilterabilityTime
		{
			get
			{
				return this._FilterabilityTime;
			}
			set
			{
				if ((this._FilterabilityTime != value))
				{
					this._FilterabilityTime = value;
				}
			}
		}
		
		[Column(Storage="_FilterabilityArea", DbType="Float")]
		public System.Nullable<double> FilterabilityArea
		{
			get
			{
				return this._FilterabilityArea;
			}
			set
			{
				if ((this._FilterabilityArea != value))
				{
					this._FilterabilityArea = value;
				}
			}
		}
		
		[Column(Storage="_FilterabilityIndex", DbType="Float")]
		public System.Nullable<double> FilterabilityIndex
		{
			get
			{
				return this._FilterabilityIndex;
			}
			set
			{
				if ((this._FilterabilityIndex != value))
				{
					this._FilterabilityIndex = value;
				}
			}
		}
		
		/// <summary>
		/// CountingNotes is an NVarChar(120) column; null and empty text are stored as distinct
		/// values.
		/// </summary>
		[Column(Storage="_CountingNotes", DbType="NVarChar(120)")]
		public string CountingNotes
		{
			get
			{
				return this._CountingNotes;
			}
			set
			{
				if ((this._CountingNotes != value))
				{
					this._CountingNotes = value;
				}
			}
		}
		
		/// <summary>
		/// CountingFailureID is a nullable int, so null is the only way to record the absence of a
		/// failure id here.
		/// </summary>
		[Column(Storage="_CountingFailureID", DbType="Int")]
		public System.Nullable<int> CountingFailureID
		{
			get
			{
				return this._CountingFailureID;
			}
			set
			{
				if ((this._CountingFailureID != value))
				{
					this._CountingFailureID = value;
				}
			}
		}
		
		/// <summary>
		/// ReferenceID is the last mapped column, a nullable int with the same assign-on-change
		/// setter as the rest.
		/// </summary>
		[Column(Storage="_ReferenceID", DbType="Int")]
		public System.Nullable<int> ReferenceID
		{
			get
			{
				return this._ReferenceID;
			}
			set
			{
				if ((this._ReferenceID != value))
				{
					this._ReferenceID = value;
				}
			}
		}
	}
}
