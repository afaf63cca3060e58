using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Sombrero.DefaultPlugIn.DataAccess.Arff.Format
{
	/// <summary>
	/// This class acts as the header part of the ARFF document.
	/// </summary>
	/// <remarks>
	/// This class is a representation of the header part and contains all
	/// the attributes.
	/// </remarks>
	public class ArffRelation
	{
		public static readonly string REMARK_SEPARATOR = "%";
		public static readonly string DATA_SEPARATOR = ",";
		public static readonly string NAME_SEPARATOR = " \t";
		public static readonly string RELATION_INDICATOR = "@relation";
		public static readonly string ATTRIBUTE_INDICATOR = "@attribute";
		public static readonly string DATA_INDICATOR = "@data";
		public static readonly string NUMERIC_INDICATOR = "numeric";
		public static readonly string REAL_INDICATOR = "real";
		public static readonly string INTEGER_INDICATOR = "integer";
		public static readonly string STRING_INDICATOR = "string";
		public static readonly string NOMINAL_START = "{";
		public static readonly string NOMINAL_END = "}";
		
		public static readonly string UNKNOWN_INDICATOR = "?";
		
		private string name;
		private ArrayList attributes;
		private ArrayList dataRows;
		
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public ArffRelation() : this(string.Empty) {}
		
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public ArffRelation(string name)
		{
			this.name = name;
			attributes = new ArrayList();
			dataRows = new ArrayList();
		}
		
		/// <summary>
		/// Gets or sets the relation name.
		/// </summary>
		public string Name
		{			
			get { return name; }
			set { name = value; }
		}
		
		/// <summary>
		/// Gets an array of attributes.
		/// </summary>
		public ArffAttribute[] Attributes
		{
			// Returns a new array on each call, so callers looping over it, as InitializeData
			// does, build one copy per access.
			get { return (ArffAttribute[])attributes.ToArray(typeof(ArffAttribute)); }
		}
		
		/// <summary>
		/// Gets all the data as an array of arrays
		/// </summary>
		public string[][] Data
		{
			get { return (string[][])dataRows.ToArray(typeof(string[])); }
		}
		
		/// <summary>
		/// Gets the data as an ArrayList.
		/// </summary>
		public ArrayList DataRows
		{
			// Returns the live list, so changes made through it alter the rows this relation
			// holds.
			get { return dataRows; }
		}
				
		/// <summary>
		/// Adds a new attribute.
		/// </summary>
		public void AddAttribute(ArffAttribute attribute)
		{
			attributes.Add(attribute);
		}
		
		/// <summary>
		/// Adds a new data row.
		/// </summary>
		public void AddDataRow(string[] dataRow)
		{
			dataRows.Add(dataRow);
		}
		
		/// <summary>
		/// Creates a datatable from this relation.
		/// </summary>
		/// <returns>The datatable represented by this relation.</returns>
		public DataTable CreateTable()
		{
			return CreateTable(false);
		}
		
		/// <summary>
		/// Creates a datatable from this relation.
		/// </summary>
		/// <returns>The datatable represented by this relation.</returns>
		public DataTable CreateTable(bool ignoreCase)
		{
			DataTable table = new DataTable(name);
			// first create columns
			Type coltype;
			foreach(ArffAttribute attr in attributes)
			{
				// Only numeric attributes give double columns; nominal and string attributes both
				// map to string columns.
				coltype = (attr is NumericAttribute) ? Type.GetType("System.Double") : Type.GetType("System.String");
				table.Columns.Add(attr.Name, coltype);
			}	
			
			// second: the data rows
			int i;
			DataRow row;
			ArffAttribute attribute;
			NominalAttribute nominalAttr;
			string value;
			bool valueFound;
			foreach(string[] list in dataRows)
			{
				row = table.NewRow();
				
				// Each row must have at least as many values as there are attributes, or list[i]
				// throws IndexOutOfRangeException; extra values are ignored.
				for(i=0;i<table.Columns.Count;i++)
				{
					attribute = (ArffAttribute)attributes[i];
					
					if(attribute is NumericAttribute)
					{
						if(list[i].Length == 0)
						{
							// An empty value, produced from "?", becomes NaN, as does any text
							// double.Parse rejects under the invariant culture.
							row[i] = double.NaN;
						}
						else
						{
							try
							{
								row[i] = double.Parse(list[i], NumberFormatInfo.InvariantInfo);
							}
							catch(Exception)
							{
								row[i] = Double.NaN;
							}
						}
					}
					else if(attribute is NominalAttribute)
					{
						if(list[i].Length == 0)
						{
							row[i] = string.Empty;
						}
						else
						{
							nominalAttr = (NominalAttribute)attribute;
							value = list[i];
							valueFound = false;
							foreach(string val in nominalAttr.Values)
							{
								if(value.Equals(val))
								{
									valueFound = true;
									break;
								}
								else if(ignoreCase && value.ToLower().Equals(val.ToLower()))
								{
									valueFound = true;
									break;
								}
							}
							// A value outside the declared nominal set is stored as empty, the
							// same as a missing value; with ignoreCase the value keeps its
							// original casing.
							row[i] = valueFound ? value : string.Empty;
						}
					}
					else if(attribute is StringAttribute)
					{
						row[i] = list[i];
					}
				}
				
				table.Rows.Add(row);
			}
			// Marks all rows unchanged so the freshly loaded table has no pending additions.
			table.AcceptChanges();
			
			return table;
		}
		
		/// <summary>
		/// Gets the ARFF-format representation of the data in this instance.
		/// </summary>
		/// <remarks>
		/// Notice that all empty information will be replaced by the unknown indicator.
		/// </remarks>
		public string ToArffString()
		{
			string result = string.Empty;
			
			// NAME_SEPARATOR is a space followed by a tab, so both are written between each
			// keyword and its operand.
			result += RELATION_INDICATOR + NAME_SEPARATOR;
			result += name + Environment.NewLine + Environment.NewLine;
			
			NominalAttribute nom;
			foreach(ArffAttribute attr in this.attributes)
			{
				result += ATTRIBUTE_INDICATOR + NAME_SEPARATOR;
				result += attr.Name + NAME_SEPARATOR;
				
				if(attr is NumericAttribute)
				{
					result += NUMERIC_INDICATOR;
				}
				if(attr is StringAttribute)
				{
					result += STRING_INDICATOR;
				}
				if(attr is NominalAttribute)
				{
					nom = (NominalAttribute)attr;
					result += NOMINAL_START;
					for(int i=0;i<nom.Values.Length;i++)
					{
						result += nom.Values[i];
						if(i<nom.Values.Length-1)
							result += DATA_SEPARATOR;
					}
					result += NOMINAL_END;
				}
				
				result += Environment.NewLine;
			}
			result += Environment.NewLine;
			result += DATA_INDICATOR + Environment.NewLine;
			
			for(int i=0;i<dataRows.Count;i++)
			{
				string[] rowData = (string[])dataRows[i];
				for(int j=0;j<rowData.Length;j++)
				{
					// Empty values are written as "?", the reverse of what the reader does when
					// loading.
					result += (rowData[j].Length > 0) ? rowData[j] : UNKNOWN_INDICATOR;
					if(j<rowData.Length-1)
						result += DATA_SEPARATOR;
				}
				result += Environment.NewLine;
			}
			
			return result;
		}
	}
}
