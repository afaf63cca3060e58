using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.DefaultPlugIn.DataAccess.Arff;
using Sombrero.DefaultPlugIn.DataAccess.Arff.Format;

namespace Sombrero.DefaultPlugIn.DataAccess.DataSource
{
	/// <summary>
	/// This is the part of the process chain, that loads ARFF files.
	/// </summary>
	public sealed class ArffDataSource: DataSourceBase
	{
		#region String Constants
		private static readonly string ID = "AB4F2022-07AB-44e8-B7DD-C2927E9DBE2C";
		private static readonly string NAME = "ARFF Datei";
		
		private const string ENCODING_UTF7 = "UTF-7";
		private const string ENCODING_UTF8 = "UTF-8";
		private const string ENCODING_ASCII = "ASCII";
		private const string ENCODING_UNICODE = "Unicode";
		private const string ENCODING_UNICODE_BE = "Unicode Big Endian";
		
		private const string PROP_FILENAME = "ArffDataSource.filename";
		private const string PROP_ENCODING = "ArffDataSource.encoding";
		private const string PROP_INDEX = "ArffDataSource.rowIndex";
		#endregion

		private IConfigDialog configDialog;
		private bool isConfigured;
		private int rowIndex;
		
		private string filename;
		private Encoding encoding;
		private DataTable data;
		private ColumnType[] columnTypes;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		/// <param name="context">The applicationcontext</param>
		public ArffDataSource(IApplicationContext context) : base(context)
		{
			this.isConfigured = false;
			
			this.filename = string.Empty;
			// The default must be one of the five names GetEncodingName knows, since
			// InitializeComponents turns it into the dropdown default.
			this.encoding = Encoding.UTF7;
			this.data = null;
			this.columnTypes = null;
			this.rowIndex = -1;
			
			this.InitializeComponents();
		}
		
		/// <summary>
		/// Gets the <b>DataTable</b> associated
		/// to this instance.
		/// </summary>
		public override DataTable DataPool
		{
			get { return data; }
		}
		
		/// <summary>
		/// Loads the next row of the datatable.
		/// </summary>
		public override bool Next()
		{
			if(data == null || data.Rows.Count == 0)
			{
				rowIndex = -1;
				return false;
			}
			
			// Wraps to the first row after the last, so Next never returns false on a table with
			// rows. Example: with 3 rows the index runs -1, 0, 1, 2, 0.
			rowIndex = ++rowIndex % data.Rows.Count;
			return true;
		}
		
		/// <summary>
		/// Gets an array of the types of the columns.
		/// </summary>
		public override ColumnType[] ColumnTypes
		{
			get { return columnTypes; }
		}		
		
		/// <summary>
		/// Gets the current row.
		/// </summary>
		public override DataRow CurrentRow
		{			
			get
			{
				// only return it, when it's currently set
				if(rowIndex < 0 || data == null)
					return null;
				return this.data.Rows[rowIndex];
			}
		}
		
		/// <summary>
		/// Gets the index of the current row.
		/// </summary>
		public override int CurrentIndex
		{
			get { return rowIndex; }
		}
		
		/// <summary>
		/// Gets a bool value indicating whether you can add rows.
		/// </summary>
		public override bool IsAddAllowed
		{
			get { return false; }
		}
		
		/// <summary>
		/// Gets a bool value indicating whether you can delete rows.
		/// </summary>
		public override bool IsDeleteAllowed
		{
			get { return false; }
		}
		
		/// <summary>
		/// Gets a bool value indicating whether you can edit rows.
		/// </summary>
		public override bool IsEditAllowed
		{
			get { return false; }
		}
		
		/// <summary>
		/// Configures the datasource.
		/// </summary>
		public override bool Configure()
		{
			if(configDialog.ShowDialog() == DialogResult.OK)
			{
				PropertyList props = configDialog.Configuration;
				this.filename = props[ArffDataSource.PROP_FILENAME];
				this.encoding = GetEncoding(props[PROP_ENCODING]);
				// Only OK reloads; a cancel leaves the data and the current row as they are.
				this.isConfigured = InitializeData();
			}			
			return this.isConfigured;
		}
		
		/// <summary>
		/// Gets the current configuration.
		/// </summary>
		public override PropertyList GetConfiguration()
		{			
			PropertyList config = new PropertyList();
			config.Add(ArffDataSource.PROP_FILENAME, filename);
			// After Reset the encoding is null and saved as an empty name.
			config.Add(ArffDataSource.PROP_ENCODING, GetEncodingName(encoding));
			config.Add(ArffDataSource.PROP_INDEX, rowIndex.ToString());
			return config;
		}
		
		/// <summary>
		/// Applies the given configuration.
		/// </summary>
		public override bool ApplyConfiguration(PropertyList configuration)
		{
			try
			{
				this.filename = configuration[ArffDataSource.PROP_FILENAME];
				this.encoding = GetEncoding(configuration[PROP_ENCODING]);
				// InitializeData starts at index -1, so Next is called until the saved index is
				// reached again; it wraps, should the file now have fewer rows.
				int index = int.Parse(configuration[PROP_INDEX]);
				
				// A missing key, an unreadable index or a failed load all leave the source
				// unconfigured rather than throwing.
				this.isConfigured = InitializeData();
				for(int i = -1; i < index && Next(); i++) {}
			}
			catch(Exception)
			{
				this.isConfigured = false;
			}
			
			return this.isConfigured;
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is configurable.
		/// </summary>
		public override bool IsConfigurable
		{
			get { return true; }
		}
		
		/// <summary>
		/// Gets a bool value indicating whether the 
		/// instance is correct configured or not.
		/// </summary>
		public override bool IsConfigured
		{
			get { return this.isConfigured; }
		}
		
		/// <summary>
		/// Gets the id of the data source.
		/// </summary>
		public override string Id
		{
			get	{ return ArffDataSource.ID; }
		}
		
		/// <summary>
		/// Gets the name of the data source.
		/// </summary>
		public override string Name
		{
			get { return ArffDataSource.NAME; }
		}
		
		/// <summary>
		/// Initializes the component for the ArffDataSource.
		/// </summary>
		private void InitializeComponents()
		{
			// The description for a file of ARFF type is passed through with the "*.arff" filter.
			FileAttrib file = new FileAttrib("Dateiname:", PROP_FILENAME, "ARFF-Datei|*.arff", false);
			file.HelpText = "Ein ARFF-Dokument, das als Datenquelle fungiert";
			
			EnumAttrib enc = new EnumAttrib(
					"Encoding:", PROP_ENCODING,
					new string[]{ ENCODING_UTF7, ENCODING_UTF8, ENCODING_ASCII, ENCODING_UNICODE, ENCODING_UNICODE_BE }
				);
			// Runs in the constructor while encoding is still the UTF-7 default, so
			// GetEncodingName never sees null here.
			enc.Default = GetEncodingName(this.encoding);
			enc.HelpText = "Die Kodierung der Quelldatei";
			
			// create the configuration
			this.configDialog = Context.CreateConfigDialog(
					"ARFF Datenquelle",
					new ConfigAttrib[]{ file, enc }
				);
		}
		
		/// <summary>
		/// Initializes the underlaying datasource,
		/// that provides the data to this instance.
		/// </summary>
		private bool InitializeData()
		{
			// firstly check for data initialization stuff
			if(filename == null || filename.Equals(string.Empty) || !File.Exists(filename) || encoding == null)
			{
				// Reset clears the filename and encoding too, so an invalid path or encoding is
				// not kept for the next Configure or GetConfiguration.
				this.Reset();
				return false;
			}
			
			try
			{
				ArffParser parser = new ArffParser(filename, encoding);
				ArffRelation relation = parser.Parse();
				// Throws when the file has no relation line, since Parse then returns null; the
				// catch below turns this into a failed load.
				this.data = relation.CreateTable();
				
				// load columntypes
				columnTypes = new ColumnType[relation.Attributes.Length];
				for(int i=0;i<relation.Attributes.Length;i++)
				{
					// Separate ifs rather than else-if; each attribute matches exactly one type,
					// so each slot is set once.
					if(relation.Attributes[i] is NumericAttribute)
						columnTypes[i] = new NumericType(relation.Attributes[i].Name);
					if(relation.Attributes[i] is NominalAttribute)
					{
						NominalAttribute attr = (NominalAttribute)relation.Attributes[i];
						columnTypes[i] = new NominalType(attr.Name, attr.Values);
					}
					if(relation.Attributes[i] is StringAttribute)
						columnTypes[i] = new StringType(relation.Attributes[i].Name);
				}
				
				rowIndex = -1;
			}
			catch(Exception)
			{
				this.Reset();
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Resets the this instance.
		/// </summary>
		private void Reset()
		{
			filename = string.Empty;
			encoding = null;
			data = null;
			columnTypes = null;
			rowIndex = -1;
		}
		
		/// <summary>
		/// Gets the representation of an encoding, indicated
		/// by it's name.
		/// </summary>
		/// <param name="encodingName">The name of the encoding.</param>
		/// <returns><b>null</b> if the encoding name is unsupported.</returns>
		private Encoding GetEncoding(string encodingName)
		{
			// Throws NullReferenceException on a null name; ApplyConfiguration catches it, but
			// Configure does not.
			string lowerName = encodingName.ToLower();
			
			// first check, whether it's utf-7
			if(lowerName.Equals(ENCODING_UTF7.ToLower()))
				return Encoding.UTF7;
			// second check, whether it's utf-8
			if(lowerName.Equals(ENCODING_UTF8.ToLower()))
				return Encoding.UTF8;
			// check for ASCII
			if(lowerName.Equals(ENCODING_ASCII.ToLower()))
				return Encoding.ASCII;
			// check for Unicode
			if(lowerName.Equals(ENCODING_UNICODE.ToLower()))
				return Encoding.Unicode;
			// check for unicode big endian
			if(lowerName.Equals(ENCODING_UNICODE_BE.ToLower()))
				return Encoding.BigEndianUnicode;
			
			// return null otherwise
			return null;
		}
		
		/// <summary>
		/// Gets the name of an encoding-representation.
		/// </summary>
		/// <param name="enc">The encoding to get the name, that is returned by <b>Encoding.EncodingName</b> for.</param>
		/// <returns>The associated name of this encoding. Returns an empty string if the encoding is unknown.</returns>
		private string GetEncodingName(Encoding enc)
		{
			// no encoding, e.g. after a failed load
			if(enc == null)
				return string.Empty;
			// first check, whether it's utf-7
			if(enc.Equals(Encoding.UTF7))
				return ENCODING_UTF7;
			// check for utf-8
			if(enc.Equals(Encoding.UTF8))
				return ENCODING_UTF8;
			// check for ASCII
			if(enc.Equals(Encoding.ASCII))
				return ENCODING_ASCII;
			// check for Unicode
			if(enc.Equals(Encoding.Unicode))
				return ENCODING_UNICODE;
			// check for unicode big endian
			if(enc.Equals(Encoding.BigEndianUnicode))
				return ENCODING_UNICODE_BE;
			
			// return an empty string otherwise
			return string.Empty;
		}
	}
}
