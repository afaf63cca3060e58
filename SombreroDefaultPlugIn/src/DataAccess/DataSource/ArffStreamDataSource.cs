/*
 * Serves an ARFF file as a sliding window of rows. InitializeData opens an ArffStreamer, builds
 * the table and column types from the header and fills bufferSize rows. Next then moves rowIndex
 * through that window. Every step-th call to Next drops stepLength rows from the front and appends
 * as many newly read ones, wrapping to the top of the file at its end through ReadCyclic. Settings
 * come from the dialog in Configure or from a saved PropertyList in ApplyConfiguration; only a
 * successful InitializeData leaves a table behind, and a failed one calls Reset.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.DefaultPlugIn.DataAccess.Arff;
using Sombrero.DefaultPlugIn.DataAccess.Arff.Format;

namespace Sombrero.DefaultPlugIn.DataAccess.DataSource {
	public sealed class ArffStreamDataSource : DataSourceBase {

		// GUID des Plugins
		private static readonly string ID = "2A4D386E-C3E5-4bc2-BD68-5B7E672DB882";
		// Name des Plugin-Typs
		private static readonly string NAME = "ARFF Datenstrom";

		#region Member Declarations
		/// <summary>
		/// Display names offered by the dialog and stored in the configuration; GetEncoding and
		/// GetEncodingName map between them and Encoding objects.
		/// </summary>
		private const string ENCODING_UTF7 = "UTF-7";
		private const string ENCODING_UTF8 = "UTF-8";
		private const string ENCODING_ASCII = "ASCII";
		private const string ENCODING_UNICODE = "Unicode";
		private const string ENCODING_UNICODE_BE = "Unicode Big Endian";

		private IConfigDialog configDialog;
		private bool isConfigured;
		/// <summary>
		/// -1 means there is no current row; otherwise this is an index into data, which holds
		/// bufferSize rows.
		/// </summary>
		private int rowIndex;        // aktueller Index im DS-Fenster
		private int step;            // nach step ausgelesenen Datensätzen wird das Fenster verschoben
		private int stepLength;      // um stepLength Datensätze wird das Fenster verschoben
		/// <summary>
		/// Counts Next calls since the last load; Next shifts the window when it is a positive
		/// multiple of step, and ApplyConfiguration replays this count.
		/// </summary>
		private int numSteps;        // Anzahl der Schritte
		private int bufferSize;		 //Anzahl der Datensätze im Fenster

		private String filename;  // Dateiname
		private Encoding encoding; // die Kodierung der Datei
		private DataTable data;   // Datenauffangpuffer (Fenster)
		private ColumnType[] columnTypes;
		/// <summary>
		/// Stays open between calls so each shift reads on from the previous row; InitializeData
		/// and Reset close it.
		/// </summary>
		private ArffStreamer streamer; //liest die ARFF-Datei
		#endregion

		#region Constructors
		public ArffStreamDataSource(IApplicationContext context)
			: base(context) {
			this.isConfigured = false;
			this.filename = string.Empty;
			this.encoding = null;
			this.data = null;
			this.columnTypes = null;
			this.rowIndex = -1;
			this.step = 0;
			this.stepLength = 0;
			this.numSteps = 0;
			this.bufferSize = 0;
			this.InitializeComponents();
		}
		#endregion

		#region Methods
		public override DataTable DataPool {
			get {
				return this.data;
			}
		}

		/// <summary>
		/// Example with bufferSize 10, step 3, stepLength 2: the first three calls give rowIndex 0,
		/// 1, 2. At the fourth, numSteps is 3, so two rows are dropped and two appended, and
		/// rowIndex becomes 2-2+1 = 1. That is the row that stood at index 3 before the shift, so
		/// the walk goes on with the next unseen row.
		/// </summary>
		public override bool Next() {
			if(this.data == null || this.data.Rows.Count == 0) {
				this.rowIndex = -1;
				return false;
			}

			if(this.numSteps>0 && this.numSteps % this.step == 0) {
				//verschiebe Fenster

				for(int i=0; i < this.stepLength; i++) {
					DataRow row = this.data.Rows[0];
					// Delete alone only marks an Unchanged row as Deleted and keeps it in Rows;
					// the AcceptChanges after it removes it, so the remaining rows move up by one.
					row.Delete();
					row.AcceptChanges();
	
					//nächste Datenzeile aus Datei auslesen
					DataRow newRow = this.AddRow(this.ReadCyclic());
	
					// Keeps every window row Unchanged, so the same Delete plus AcceptChanges
					// removes it in a later shift.
					newRow.AcceptChanges();
				}
				this.rowIndex = this.rowIndex - this.stepLength + 1;
				// When stepLength is larger than rowIndex+1, the current row itself was dropped,
				// so the position is clamped to the first row left.
				if (this.rowIndex < 0)
					this.rowIndex = 0;
			}
			else {
				// Without a shift the index wraps at bufferSize, so the window is walked again
				// from its first row.
				this.rowIndex = (this.rowIndex+1) % this.bufferSize;
			}

			this.numSteps++;

			return true;
		}
		
		public override ColumnType[] ColumnTypes {
			get {
				return this.columnTypes;
			}
		}

        public override DataRow CurrentRow {
            get {
				if(this.rowIndex < 0 || this.data == null) {
					return null;
				}
				return this.data.Rows[this.rowIndex];
            }
        }

        public override int CurrentIndex {
            get { 
				return this.rowIndex; 
			}
        }

		public override bool IsAddAllowed {
			get {
				return false;
			}
		}

		public override bool IsDeleteAllowed {
			get {
				return false;
			}
		}
		
		public override bool IsEditAllowed {
			get {
				return false;
			}
		}

		public override bool Configure() {
			if(this.configDialog.ShowDialog() == DialogResult.OK) {
				PropertyList settings = this.configDialog.Configuration;
				filename = settings["ArffStreamDataSource.filename"];
				encoding = GetEncoding(settings["ArffStreamDataSource.encoding"]);
				// Values are parsed with the invariant culture; a value int.Parse rejects throws
				// out of Configure, since nothing here catches it.
				step = int.Parse(settings["ArffStreamDataSource.step"], NumberFormatInfo.InvariantInfo);
				stepLength = int.Parse(settings["ArffStreamDataSource.stepLength"], NumberFormatInfo.InvariantInfo);
				bufferSize = int.Parse(settings["ArffStreamDataSource.bufferSize"], NumberFormatInfo.InvariantInfo);
				// Only a dialog confirmed with OK restarts the step count and rebuilds the data; a
				// cancel leaves window and position as they are.
				numSteps = 0;
				this.isConfigured = this.InitializeData();
			}

			return this.isConfigured;
		}

		public override PropertyList GetConfiguration() {
			PropertyList settings = new PropertyList();
			settings.Add("ArffStreamDataSource.filename", filename);
			// Without an encoding (new or after Reset) the name is empty.
			settings.Add("ArffStreamDataSource.encoding", GetEncodingName(encoding));
			settings.Add("ArffStreamDataSource.step", step.ToString());
			settings.Add("ArffStreamDataSource.stepLength", stepLength.ToString());
			// numSteps and rowIndex are saved here but the dialog does not set them.
			// ApplyConfiguration replays numSteps to resume the stream position.
			settings.Add("ArffStreamDataSource.numSteps", numSteps.ToString());
			settings.Add("ArffStreamDataSource.bufferSize", bufferSize.ToString());
			settings.Add("ArffStreamDataSource.rowIndex", rowIndex.ToString());
			return settings;
		}

		public override bool ApplyConfiguration(PropertyList configuration) {
			try {
				//Parse stored configuration.
				this.filename = configuration["ArffStreamDataSource.filename"];
				// An unknown encoding name yields null, which makes InitializeData fail.
				this.encoding = GetEncoding(configuration["ArffStreamDataSource.encoding"]);
				this.step = int.Parse(configuration["ArffStreamDataSource.step"], NumberFormatInfo.InvariantInfo);
				this.stepLength = int.Parse(configuration["ArffStreamDataSource.stepLength"], NumberFormatInfo.InvariantInfo);
				this.numSteps = int.Parse(configuration["ArffStreamDataSource.numSteps"], NumberFormatInfo.InvariantInfo);
				this.bufferSize = int.Parse(configuration["ArffStreamDataSource.bufferSize"], NumberFormatInfo.InvariantInfo);
				// This value does not last: InitializeData, or Reset on failure, overwrites
				// rowIndex, and the replay below recomputes it.
				this.rowIndex = int.Parse(configuration["ArffStreamDataSource.rowIndex"], NumberFormatInfo.InvariantInfo);
	
				//Get new Data.
				this.isConfigured = this.InitializeData();
				// The file is read from its start, so Next is called as often as before saving;
				// window, rowIndex and numSteps then resume where they were.
				int steps = this.numSteps;
				this.numSteps = 0;
				// The loop stops early when Next returns false, which happens at once if loading
				// failed and data is null.
				while(this.numSteps < steps && this.Next()) {}
			}
			catch(Exception) {
				// An unparsable number or an exception from loading or replaying ends here,
				// leaving the source unconfigured.
				this.isConfigured = false;
			}

			return this.isConfigured;
		}
		#endregion

		#region Properties
		public override bool IsConfigurable {
			get {
				return true;
			}
		}

		public override bool IsConfigured {
			get {
				return this.isConfigured;
			}
		}

		public override String Name {
			get {
				return NAME;
			}
		}

		public override String Id {
			get {
				return ID;
			}
		}
		#endregion

		#region Object Construction
		//Initalisiert und erzeugt Komponenten.
		private void InitializeComponents() {
			//Initialisiere Konfigurationsfenster.
			ConfigAttrib fileAttrib = new FileAttrib("Dateiname:", "ArffStreamDataSource.filename", "ARFF-Datei|*.arff", false);
			fileAttrib.HelpText = "Das ARFF-Dokument, das als Datenquelle fungiert";

			EnumAttrib encodingAttrib = new EnumAttrib("Encoding:", "ArffStreamDataSource.encoding", new string[] {ENCODING_UTF7, ENCODING_UTF8, ENCODING_ASCII, ENCODING_UNICODE, ENCODING_UNICODE_BE});
			encodingAttrib.Default = ENCODING_UTF7;
			encodingAttrib.HelpText="Die Kodierung der Quelldatei";

			IntAttrib stepAttrib = new IntAttrib("Schrittrate:", "ArffStreamDataSource.step");
			// The minimum of 1 matches Next, which takes numSteps modulo step.
			stepAttrib.Minimum = 1;
			stepAttrib.Default = "1";
			stepAttrib.HelpText = "Nach sovielen ausgelesenen Datensätzen wird das Fenster verschoben";

			IntAttrib stepLengthAttrib = new IntAttrib("Schrittlänge:", "ArffStreamDataSource.stepLength");
			stepLengthAttrib.Minimum = 1;
			stepLengthAttrib.Default = "1";
			stepLengthAttrib.HelpText = "Um soviele Datensätze wird das Fenster bei einem Schritt verschoben";

			IntAttrib bufferSizeAttrib = new IntAttrib("Puffergröße:", "ArffStreamDataSource.bufferSize");
			bufferSizeAttrib.Minimum = 1;
			bufferSizeAttrib.Default = "10";
			bufferSizeAttrib.HelpText = "Die Anzahl der Datensätze, die im Fenster gehalten werden";

			// The attribute keys are the ones Configure reads back from the dialog's PropertyList;
			// the dialog is created once and reused by every Configure call.
			this.configDialog = this.Context.CreateConfigDialog("ARFF Datenstrom", fileAttrib, encodingAttrib, stepAttrib, stepLengthAttrib, bufferSizeAttrib);
		}
		#endregion

		//Liest Arff-Datei ein und erzeugt DataTable gemäß der Konfiguration.
		private bool InitializeData() {
			//Überprüft, ob Eigenschaften Configuration-Objekt gesetzt.
			if (filename == null || filename.Equals(string.Empty) || !File.Exists(filename) || encoding == null) {
				// An empty file name, a file that does not exist or an unknown encoding clears all
				// state and reports failure.
				this.Reset();
				return false;
			}

			//Holt Daten aus angegebener Quelle.
			try {
				// A reload closes the previous stream before a new one is opened on the configured
				// file.
				if(streamer != null)
					streamer.CloseStream();
				streamer = new ArffStreamer(filename, encoding);
				ArffRelation relation = streamer.ReadHeader();
				data = relation.CreateTable();

				//bestimme Spaltentypen
				columnTypes = new ColumnType[relation.Attributes.Length];
				// An attribute of any other kind leaves its entry null, and AddRow then leaves
				// that column unset.
				for(int i=0; i < relation.Attributes.Length; i++) {
					if(relation.Attributes[i] is NumericAttribute) {
						columnTypes[i] = new NumericType(relation.Attributes[i].Name);
					}
					if(relation.Attributes[i] is NominalAttribute) {
						NominalAttribute attr = (NominalAttribute)relation.Attributes[i];
						columnTypes[i] = new NominalType(attr.Name, attr.Values);
					}
					if(relation.Attributes[i] is StringAttribute) {
						columnTypes[i] = new StringType(relation.Attributes[i].Name);
					}
				}

				//Datenfenster mit Datensätzen füllen
				for(int i = 0; i < this.bufferSize; i++) {
					// Each row comes through ReadCyclic, so a file with fewer data rows than
					// bufferSize wraps and repeats rows to fill the window.
					AddRow(ReadCyclic());
				}

				// Marks the initial rows Unchanged, the state the shift in Next relies on.
				this.data.AcceptChanges();
				// With a one-row window the row is current at once; otherwise the first Next moves
				// rowIndex from -1 to 0.
				rowIndex = (bufferSize == 1) ? 0 : -1;
			}
			catch(Exception) {
				// Any read or format error from the streamer also resets, so no half-built table
				// is left in data.
				this.Reset();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Converts one raw value array into a new row appended to data. Values are matched to
		/// columns by position, so row needs at least data.Columns.Count entries.
		/// </summary>
		private DataRow AddRow(string[] row) {
			DataRow nRow = data.NewRow();

			for (int j=0; j < data.Columns.Count; j++) {
				ColumnType colType = columnTypes[j];
				if(colType is NumericType) {
					// Empty text and text that double.Parse rejects both become NaN; parsing uses
					// the invariant culture, so "2.5" reads as 2.5 whatever the system locale.
					if(row[j].Length==0) {
						nRow[j]=double.NaN;
					}
					else
						try {
							nRow[j]=double.Parse(row[j], NumberFormatInfo.InvariantInfo);
						}
						catch(Exception) {
							nRow[j]=double.NaN;
						}
				}
				else if(colType is NominalType) {
					// Nominal and string values are stored as read; a nominal value is not checked
					// against the declared values.
					nRow[j]=row[j];
				}
				else if(colType is StringType) {
					nRow[j] = row[j];
				}
			}

			data.Rows.Add(nRow);
			return nRow;
		}

		/// <summary>
		/// Reads the next data row; at the end of the file reading starts again from the top.
		/// </summary>
		private string[] ReadCyclic() {
			// ReadData returns null at the end of the data; ReadHeader is then called again and
			// the next row read after it is returned.
			string[] values = this.streamer.ReadData();
			if(values == null) {
				this.streamer.ReadHeader();
				values = this.streamer.ReadData();
			}
			return values;
		}

		/// <summary>
		/// Returns the source to its unloaded state. stepLength and isConfigured are left
		/// untouched; callers set isConfigured from the false that follows.
		/// </summary>
		private void Reset() {
			if(this.streamer != null)
				this.streamer.CloseStream();
			this.filename = string.Empty;
			this.encoding = null;
			this.data = null;
			this.columnTypes = null;
			this.rowIndex = -1;
			this.step = 0;
			this.bufferSize = 0;
			this.numSteps = 0;
		}

		private Encoding GetEncoding(string encodingName) {
			// Names are matched case-insensitively, so "utf-8" and "UTF-8" both give UTF-8; any
			// other name gives null.
			string encName = encodingName.ToLower();
			if(encName.Equals(ENCODING_UTF7.ToLower()))
				return Encoding.UTF7;
			if(encName.Equals(ENCODING_UTF8.ToLower()))
				return Encoding.UTF8;
			if(encName.Equals(ENCODING_ASCII.ToLower()))
				return Encoding.ASCII;
			if(encName.Equals(ENCODING_UNICODE.ToLower()))
				return Encoding.Unicode;
			if(encName.Equals(ENCODING_UNICODE_BE.ToLower()))
				return Encoding.BigEndianUnicode;

			return null;
		}

		/// <summary>
		/// Inverse of GetEncoding for the five offered encodings; null or any other encoding gives
		/// an empty string, which GetEncoding maps back to null.
		/// </summary>
		private string GetEncodingName(Encoding enc) {
			if(enc == null)
				return string.Empty;
			if(enc.Equals(Encoding.UTF7))
				return ENCODING_UTF7;
			if(enc.Equals(Encoding.UTF8))
				return ENCODING_UTF8;
			if(enc.Equals(Encoding.ASCII))
				return ENCODING_ASCII;
			if(enc.Equals(Encoding.Unicode))
				return ENCODING_UNICODE;
			if(enc.Equals(Encoding.BigEndianUnicode))
				return ENCODING_UNICODE_BE;

			return string.Empty;
		}
	}
}
