using System;
using System.Collections;
using System.Data;
using System.Globalization;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;
using Sombrero.DefaultPlugIn.Gui.Dialogs;

namespace Sombrero.DefaultPlugIn.DataAccess.Standardizer
{
	/// <summary>
	/// Basic standardization method. Numerical values are normalized columnwise. Nominal columns
	/// are mapped to ranges as well. String columns may be mapped to ranges only when the data pool
	/// is also known by the standardizer.
	/// </summary>
	public sealed class BasicStandardizer : StandardizerBase
	{
		/// <summary>
		/// Display name returned by Name.
		/// </summary>
		private static readonly string NAME = "Basisnormierer";
		/// <summary>
		/// Id must stay the same across versions so that saved configurations still match this
		/// plug-in.
		/// </summary>
		private static readonly string ID = "42F22DF6-8499-4fbe-8F89-ACD7BE3F285A";

		private enum StandardizeMethod
		{
			/// <summary>
			/// Do not change this column.
			/// </summary>
			None = 0,
			/// <summary>
			/// Normalize this column to the given output range.
			/// </summary>
			Standardize = 1,
			/// <summary>
			/// Map a nominal column to its integer counterpart.
			/// </summary>
			Count = 2,
			/// <summary>
			/// Map a nominal/string column to integer and normalize it to the output range.
			/// </summary>
			CountStandardize = 3,
			/// <summary>
			/// Binarize the column, e.g. create a column for each valid expression.
			/// </summary>
			Binarize = 4
		}

		/// <summary>
		/// Event handlers for data pool changes.
		/// </summary>
		private DataRowChangeEventHandler rowChanging;
		private DataRowChangeEventHandler rowDeleting;

		private IConfigDialog configDialog;
		private PropertyList configuration;
		private bool isConfigured;

		private DataTable standardPool;
		private StandardizeMethod numericMethod;
		private StandardizeMethod nominalMethod;
		private StandardizeMethod stringMethod;
		private double[] numericRange;
		private double[] nominalRange;
		private double[] stringRange;
		private bool restandardize;
		private bool ignoreNames;
		private int nameColumn;
		private int outputDim;

		/// <summary>
		/// Member for caching the values of nominal/string columns.
		/// </summary>
		private string[][] values;
		/// <summary>
		/// Member for caching the maximum/minimum entry in each numeric column.
		/// </summary>
		private double[] maxima;
		private double[] minima;

		/// <summary>
		/// Defaults give every column type the range [0, 1]. isConfigured starts true, so the
		/// plug-in is usable before the dialog is ever shown.
		/// </summary>
		public BasicStandardizer(IApplicationContext context) : base(context)
		{
			this.configDialog = new BasicConfigDialog();
			this.configuration = new PropertyList();
			standardPool = null;
			isConfigured = true;

			restandardize = true;
			ignoreNames = true;
			nameColumn = 0;
			numericMethod = StandardizeMethod.Standardize;
			numericRange = new double[]{0, 1};
			nominalMethod = StandardizeMethod.CountStandardize;
			nominalRange = new double[]{0, 1};
			stringMethod = StandardizeMethod.CountStandardize;
			stringRange = new double[]{0, 1};
			// -1 until Initialize calls CalcOutputDim; Standardize cannot size its result before
			// then.
			outputDim = -1;

			rowChanging = new DataRowChangeEventHandler(dataPool_RowChanging);
			rowDeleting = new DataRowChangeEventHandler(dataPool_RowDeleting);
			// Builds the configuration from the defaults above, so it must run after every field
			// is set.
			CreateConfiguration();
		}

		/// <summary>
		///  Initialize the data for the data source.
		/// </summary>
		/// <param name="dataSource">
		/// the IDataSource to initialize this standardizer
		/// </param>
		public override void Initialize(IDataSource dataSource)
		{
			// remove event handlers from old data source
			if (DataSource != null)
			{
				// Handlers must come off the old pool before base.Initialize replaces DataSource,
				// since RemoveEventHandlers reads DataSource.DataPool.
				RemoveEventHandlers();
			}

			base.Initialize(dataSource);
			if (standardPool != null)
			{
				standardPool.Clear();
				// Setting the pool to null makes CreateStandardizedPool rebuild the columns for
				// the new source instead of reusing the old layout.
				standardPool = null;
			}
			// Order matters: outputDim sizes each vector, and the extrema and value lists feed
			// Standardize, so both must be ready before the pool is built.
			CalcOutputDim();
			CalcExtrema();
			CreateStandardizedPool();

			// init event handlers
			AddEventHandlers();
		}

		/// <summary>
		/// Maps one source row to a vector of length outputDim. i walks source columns and k walks
		/// output slots; they differ because the name column is skipped and binarized columns take
		/// several slots. The layout must match CalcOutputDim and the pool columns.
		/// </summary>
		public override double[] Standardize(DataRow dataRow)
		{
			double[] result = new double[outputDim];
			int k = 0;
			ColumnType[] ct = DataSource.ColumnTypes;

			for(int i=0; i<dataRow.ItemArray.Length; i++)
			{
				// The name column produces no output slot.
				if (ignoreNames && (i==nameColumn))
				{
					continue;
				}
				if (ct[i] is NumericType)
				{
					// normalize the number in the range of numericRange
					double val;
					try
					{
						// A DBNull or non-double entry lands here and becomes NaN.
						val = (double)dataRow[i];
					}
					catch (Exception)
					{
						// this column has not a valid entry
						val = double.NaN;
					}
					switch (numericMethod)
					{
						case StandardizeMethod.None:
							// just copy the value
							result[k] = val;
							break;

						case StandardizeMethod.Standardize:
							// scale the value
							double xmin = minima[i];
							double xmax = maxima[i];
							// A column with one distinct value maps to 0, so the division never
							// hits zero. For example, min 10, max 20 and value 15 give 0.5, which
							// becomes 0.5 with range [0, 1] or 0 with range [-1, 1].
							double normalized = xmax > xmin ?
								(val - xmin) / (xmax - xmin) : 0;
							result[k] = numericRange[0] +
								normalized * (numericRange[1] - numericRange[0]);
							break;
					}
					k++;
				}
				else if (ct[i] is NominalType)
				{
					// map the nominal value to its index position
					String valString = dataRow[i].ToString();
					// A value not in the list gives index -1.
					double index = Array.IndexOf(values[i], valString);
					// map the index to numericRange
					switch(nominalMethod)
					{
						case StandardizeMethod.Count:
							// just copy the index to the result vector
							result[k] = index;
							k++;
							break;

						case StandardizeMethod.CountStandardize:
							double imin = minima[i];
							double imax = maxima[i];
							// For a nominal column the bounds are 0 and count-1. With 3 values,
							// index 1 gives 0.5 before scaling to the range.
							double ires = imax > imin ?
								(index - imin) / (imax - imin) : 0;
							result[k] = nominalRange[0] +
								ires * (nominalRange[1] - nominalRange[0]);
							k++;
							break;

						case StandardizeMethod.Binarize:
							// One-hot: one slot per declared value in declaration order, with 1
							// for the match and 0 elsewhere.
							for (int j=0; j<values[i].Length; j++)
							{
								result[k] = valString.Equals(values[i][j]) ? 1 : 0;
								k++;
							}
							break;
					}
				}
				else
				{
					// the index of the string is mapped into the range
					String valString = dataRow[i].ToString();
					// String indexes follow first-seen order from CalcExtrema; values added later
					// are appended, so existing indexes stay the same.
					double index = Array.IndexOf(values[i], valString);
					switch(stringMethod)
					{
						case StandardizeMethod.Count:
							// just copy the index to the result vector
							result[k] = index;
							break;

						case StandardizeMethod.CountStandardize:
							double imin = minima[i];
							double imax = maxima[i];
							// imax grows as new strings arrive, so stored vectors built earlier
							// fall out of step unless the pool is rebuilt.
							double ires = imax > imin ?
								(index - imin) / (imax - imin) : 0;
							result[k] = stringRange[0] +
								ires * (stringRange[1] - stringRange[0]);
							break;
					}
					k++;
				}
			}
			return result;
		}

		public override int NameColumn
		{
			get
			{
				return nameColumn;
			}
		}

		/// <summary>
		/// The output dimensionality.
		/// </summary>
		public override int OutputDim
		{
			get
			{
				return outputDim;
			}
		}

		/// <summary>
		/// Standardized data Pool as DataTable
		/// </summary>
		public override System.Data.DataTable StandardizedPool
		{
			get
			{
				return standardPool;
			}
		}

		/// <summary>
		/// Configure the standardizer.
		/// The configuration dialog is shown to the user; if it is accepted, the new
		/// configuration is applied to the standardizer.
		/// </summary>
		/// <returns>whether the standardizer is configured</returns>
		public override bool Configure()
		{
			// If the dialog is cancelled, nothing changes and the previous state is returned.
			if (configDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// configure the standardizer with the new configuration
				PropertyList pl = configDialog.Configuration;
				ApplyConfiguration(pl);
			}

			return isConfigured;
		}

		/// <summary>
		/// Conrtain information about how to initialize the standardizer (e.g. what dimension 
		/// the standardizer should use)
		/// </summary>
		/// <value> PropertyList</value>
		public override PropertyList GetConfiguration()
		{
			return this.configuration;
		}

		/// <summary>
		/// Configure the standardizer using the specified configuration, this configuration 
		/// must be compatible with the one returned by GetConfiguration()
		/// </summary>
		/// <param name="configuration">the configuration to be used</param>
		public override bool ApplyConfiguration(PropertyList configuration)
		{
			// prepare configuration
			try
			{
				// Numbers are parsed with the invariant culture, matching how the defaults were
				// written.
				nameColumn = Int32.Parse(configuration["BasicStandardizer.nameColumn"],
					NumberFormatInfo.InvariantInfo);
				restandardize = bool.Parse(configuration["BasicStandardizer.restandardize"]);
				ignoreNames = bool.Parse(configuration["BasicStandardizer.ignoreNames"]);

				numericRange = new double[2];
				numericRange[0] = Double.Parse(configuration["BasicStandardizer.numericFrom"],
					NumberFormatInfo.InvariantInfo);
				numericRange[1] = Double.Parse(configuration["BasicStandardizer.numericTo"],
					NumberFormatInfo.InvariantInfo);
				// Method names are compared in lower case, so "Standardize" and "standardize" are
				// both accepted.
				String numericString = configuration["BasicStandardizer.numericMethod"].ToLower();
				if (numericString.Equals("none"))
				{
					numericMethod = StandardizeMethod.None;
				}
				else if (numericString.Equals("standardize"))
				{
					numericMethod = StandardizeMethod.Standardize;
				}
				else
				{
					throw new Exception("Illegal numeric standardization method!");
				}

				nominalRange = new double[2];
				nominalRange[0] = Double.Parse(configuration["BasicStandardizer.nominalFrom"],
					NumberFormatInfo.InvariantInfo);
				nominalRange[1] = Double.Parse(configuration["BasicStandardizer.nominalTo"],
					NumberFormatInfo.InvariantInfo);
				String nominalString = configuration["BasicStandardizer.nominalMethod"].ToLower();
				if (nominalString.Equals("count"))
				{
					nominalMethod = StandardizeMethod.Count;
				} 
				else if (nominalString.Equals("countstandardize"))
				{
					nominalMethod = StandardizeMethod.CountStandardize;
				}
				else if (nominalString.Equals("binarize"))
				{
					nominalMethod = StandardizeMethod.Binarize;
				}
				else
				{
					throw new Exception("Illegal nominal standardization method!");
				}

				stringRange = new double[2];
				stringRange[0] = Double.Parse(configuration["BasicStandardizer.stringFrom"],
					NumberFormatInfo.InvariantInfo);
				stringRange[1] = Double.Parse(configuration["BasicStandardizer.stringTo"],
					NumberFormatInfo.InvariantInfo);
				String strString = configuration["BasicStandardizer.stringMethod"].ToLower();
				if (strString.Equals("count"))
				{
					stringMethod = StandardizeMethod.Count;
				} 
				else if (strString.Equals("countstandardize"))
				{
					stringMethod = StandardizeMethod.CountStandardize;
				}
				else
				{
					throw new Exception("Illegal string standardization method!");
				}

				// The configuration is stored only when every key parsed. On failure, fields
				// parsed before the error keep their new values and isConfigured becomes false.
				this.configuration = configuration;
				isConfigured = true;
			}
			catch (Exception)
			{
				isConfigured = false;
			}
			return isConfigured;
		}

		/// <summary>
		/// True when the plugin can be configured to met the users needs.
		/// If set to true IConfigDialog will be called to get a dialog object
		/// </summary>
		/// <value> bool</value>
		public override bool IsConfigurable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// True if the plugin is already configured for initialization.
		/// If this property is not fulfilled the clusterer will call the configuration dialog.
		/// If the configuration comes back successfully, ApplyConfiguration will be called.
		/// </summary>
		/// <value> bool</value>
		public override bool IsConfigured
		{
			get
			{
				return isConfigured;
			}
		}

		/// <summary>
		/// The plugins name (not version specific, e.g. "Backpropagation")
		/// This value is meant for informational purposes only and may be used
		/// to display the plugins name in e.g. the title bar or the file dialog
		/// </summary>
		/// <value> string</value>
		public override String Name
		{
			get
			{
				return NAME;
			}
		}

		/// <summary>
		/// The plugins version specific, unique id. This property must always
		/// return the same ID to ensure compatibility with older versions.
		/// (e.g. {D6EFC522-C403-4b77-9228-10A2A8263FAA})
		/// </summary>
		/// <value> string</value>
		public override String Id
		{
			get
			{
				return ID;
			}
		}

		/// <summary>
		/// Data pool modification event handler.
		/// </summary>
		/// <param name="sender">
		/// the DataTable that changes
		/// </param>
		/// <param name="e">
		/// DataRowChangeEventArgs
		/// </param>
		private void dataPool_RowChanging(Object sender, DataRowChangeEventArgs e)
		{
			// Add: if the row widens any extreme, every scaled value shifts, so the whole pool is
			// rebuilt. The row is not in the data pool yet, so it is standardized and appended in
			// either case, and a rollback removes it again.
			if (e.Action == DataRowAction.Add)
			{
				// ExtremaUpdated changes minima, maxima and value lists as it runs, even when
				// restandardize is false.
				if (restandardize && ExtremaUpdated(e.Row))
				{
					CreateStandardizedPool();
				}
				DataRow newRow = standardPool.NewRow();
				double[] res = Standardize(e.Row);
				for (int i=0; i<res.Length; i++)
				{
					newRow[i] = res[i];
				}
				standardPool.Rows.Add(newRow);
			}
			if (e.Action == DataRowAction.Change)
			{
				if (restandardize && ExtremaUpdated(e.Row))
				{
					CreateStandardizedPool();
				}
				else
				{
					// GetRowIndex returns -1 when the row is not in the table.
					int row = GetRowIndex(e.Row, (DataTable)sender);
					// A row the scaled copy does not hold yet is appended instead of overwritten.
					if (row >= standardPool.Rows.Count)
					{
						DataRow newRow = standardPool.NewRow();
						double[] res = Standardize(e.Row);
						for (int i=0; i<res.Length; i++)
						{
							newRow[i] = res[i];
						}
						standardPool.Rows.Add(newRow);
					}
					else
					{
						double[] res = Standardize(e.Row);
						for (int i=0; i<res.Length; i++)
						{
							standardPool.Rows[row][i] = res[i];
						}
					}
				}
			}
			if (e.Action == DataRowAction.Commit)
			{
				// Commit keeps the scaled row's state in step with the source row.
				int row = GetRowIndex(e.Row, (DataTable)sender);
				if (row >= standardPool.Rows.Count)
				{
					DataRow newRow = standardPool.NewRow();
					double[] res = Standardize(e.Row);
					for (int i=0; i<res.Length; i++)
					{
						newRow[i] = res[i];
					}
					standardPool.Rows.Add(newRow);
				}
				standardPool.Rows[row].AcceptChanges();
			}
			if (e.Action == DataRowAction.Rollback)
			{
				int row = GetRowIndex(e.Row, (DataTable)sender);
				// A rebuild since the edit has accepted the scaled rows, so the copy of an added row
				// is removed and a changed row is scaled again from its original values.
				if (e.Row.RowState == DataRowState.Added)
				{
					standardPool.Rows.RemoveAt(row);
					return;
				}
				standardPool.Rows[row].RejectChanges();
				if (e.Row.RowState == DataRowState.Modified)
				{
					double[] res = Standardize(OriginalValues(e.Row));
					for (int i=0; i<res.Length; i++)
					{
						standardPool.Rows[row][i] = res[i];
					}
					standardPool.Rows[row].AcceptChanges();
				}
			}
		}

		/// <summary>
		/// Data pool removal event handler.
		/// </summary>
		/// <param name="sender">
		/// the DataTable that changes
		/// </param>
		/// <param name="e">
		/// DataRowChangeEventArgs
		/// </param>
		private void dataPool_RowDeleting(Object sender, DataRowChangeEventArgs e)
		{
			// Scaled rows are matched to source rows by position, so both tables must keep the
			// same row order.
			if (e.Action == DataRowAction.Delete)
			{
				int row = GetRowIndex(e.Row, (DataTable)sender);
				standardPool.Rows[row].Delete();
			}
			if (e.Action == DataRowAction.Commit)
			{
				int row = GetRowIndex(e.Row, (DataTable)sender);
				standardPool.Rows[row].AcceptChanges();
			}
			if (e.Action == DataRowAction.Rollback)
			{
				int row = GetRowIndex(e.Row, (DataTable)sender);
				standardPool.Rows[row].RejectChanges();
			}
		}

		/// <summary>
		/// Add the above defined event handlers to the data source.
		/// </summary>
		private void AddEventHandlers()
		{
			DataTable dataPool = DataSource.DataPool;
			dataPool.RowChanging += rowChanging;
			dataPool.RowDeleting += rowDeleting;
		}

		/// <summary>
		/// Remove the event handlers for the current data source.
		/// </summary>
		private void RemoveEventHandlers()
		{
			DataTable dataPool = DataSource.DataPool;
			dataPool.RowChanging -= rowChanging;
			dataPool.RowDeleting -= rowDeleting;
		}

		/// <summary>
		/// Helper method to determine the index of the given row in the data table.
		/// </summary>
		/// <param name="row">
		/// the DataRow to determine the index for
		/// </param>
		/// <param name="table">
		/// the DataTable the DataRow belongs to
		/// </param>
		/// <returns>
		/// the index of the row in the table
		/// </returns>
		private int GetRowIndex(DataRow row, DataTable table)
		{
			// Linear search by reference. Returns -1 if the row is absent.
			for (int i=0; i<table.Rows.Count; i++)
			{
				if (row == table.Rows[i])
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Determine whether this row contains values within bounds of the
		/// given minima and maxima.
		/// </summary>
		/// <param name="row">the row to be checked</param>
		private bool IsRowInBounds(DataRow row)
		{
			ColumnType[] ct = DataSource.ColumnTypes;
			for(int i=0; i<ct.Length; i++)
			{
				if (ignoreNames && (i==nameColumn))
				{
					continue;
				}
				if (ct[i] is NumericType)
				{
					// The cast assumes a double; DBNull would throw here.
					double val = (double)row[i];
					if (val > maxima[i] || val < minima[i])
					{
						return false;
					}
				}
				if (ct[i] is StringType)
				{
					string val = (string)row[i];
					int index = Array.IndexOf(values[i], val);
					if (index < 0)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Calculate the output dimension from the data pool.
		/// </summary>
		private void CalcOutputDim()
		{
			// Must count slots exactly as Standardize fills them: one per numeric, string or
			// non-binarized nominal column, and one per declared value for a binarized nominal
			// column.
			outputDim = 0;
			for(int i=0; i<DataSource.ColumnTypes.Length; i++)
			{
				if (ignoreNames && (i==nameColumn))
				{
					continue;
				}
				ColumnType column = DataSource.ColumnTypes[i];
				if (column is NumericType)
				{
					outputDim++;
				}
				if (column is NominalType)
				{
					if (nominalMethod == StandardizeMethod.Binarize)
					{
						// binarize nominal column
						NominalType nc = (NominalType)column;
						outputDim += nc.Values.Length;
					}
					else
					{
						outputDim++;
					}
				}
				if (column is StringType)
				{
					outputDim++;
				}
			}
		}

		/// <summary>
		/// Calculate the extreme values for the data source of this standardizer.
		/// </summary>
		private void CalcExtrema()
		{
			DataTable dataPool = DataSource.DataPool;
			ColumnType[] ct = DataSource.ColumnTypes;
			// Arrays are indexed by source column, so the name column still has an entry here.
			int m = dataPool.Columns.Count;
			minima = new double[m];
			maxima = new double[m];
			values = new String[m][];
			for (int i=0; i<m; i++)
			{
				// In brackets, with ']' and '\' escaped by '\', any column name reads as one name in
				// the expression, also one holding blanks or operators.
				String col = dataPool.Columns[i].ColumnName.Replace("\\", "\\\\").Replace("]", "\\]");
				if (ct[i] is NumericType)
				{
					// get global min and max
					String mins = string.Format("Min([{0}])", col);
					String maxs = string.Format("Max([{0}])", col);
					// Min/Max go through DataTable.Compute over all rows. Without a value they give
					// DBNull; then the bounds start inverted, so the first value added sets both.
					object min = dataPool.Compute(mins, "");
					object max = dataPool.Compute(maxs, "");
					minima[i] = min is DBNull ? double.PositiveInfinity : (double)min;
					maxima[i] = max is DBNull ? double.NegativeInfinity : (double)max;
				}
				else if (ct[i] is NominalType)
				{
					NominalType nt = (NominalType)ct[i];
					values[i] = nt.Values;
					minima[i] = 0;
					// Nominal bounds come from the declared values, not the data. With 4 values
					// they are 0..3.
					maxima[i] = values[i].Length-1;
				}
				else
				{
					// Distinct strings in first-seen row order; a string's position is its index.
					ArrayList ss = new ArrayList();
					foreach (DataRow row in dataPool.Rows)
					{
						String valS = row[i].ToString();
						if (!ss.Contains(valS))
						{
							ss.Add(valS);
						}
					}
					values[i] = (String[])ss.ToArray(typeof(String));
					minima[i] = 0;
					maxima[i] = values[i].Length-1;
				}
			}
		}

		/// <summary>
		/// Determines whether the extremes were updated by inserting the new row.
		/// </summary>
		/// <param name="row">the new data row</param>
		/// <returns>whether extremes were updated or not</returns>
		private bool ExtremaUpdated(DataRow row)
		{
			ColumnType[] ct = DataSource.ColumnTypes;
			bool updated = false;
			for (int i=0; i<ct.Length; i++)
			{
				if (ignoreNames && (i==nameColumn))
				{
					continue;
				}
				if (ct[i] is NumericType)
				{
					// New extremes are written straight into the cached bounds.
					double val = (double)row[i];
					if (val > maxima[i])
					{
						maxima[i] = val;
						updated = true;
					}
					if (val <  minima[i])
					{
						minima[i] = val;
						updated = true;
					}
				}
				if (ct[i] is StringType || ct[i] is NominalType)
				{
					string val = (string)row[i];
					int index = Array.IndexOf(values[i], val);
					if (index < 0)
					{
						// the first case should not occur
						if (ct[i] is NominalType)
						{
							// A nominal value outside its declared set is rejected with a
							// DataException.
							throw new DataException("Ungültiger Wert für nominale Spalte!");
						}
						ArrayList ss = new ArrayList();
						ss.AddRange(values[i]);
						ss.Add(val);
						values[i] = (String[])ss.ToArray(typeof(String));
						// The new string takes the last index, and the upper bound moves with it.
						maxima[i] = values[i].Length - 1;
						updated = true;
					}
				}
			}
			return updated;
		}

		/// <summary>
		/// A new, detached row of the row's table that holds the row's original values.
		/// </summary>
		private static DataRow OriginalValues(DataRow row)
		{
			DataRow values = row.Table.NewRow();
			for (int i=0; i<row.Table.Columns.Count; i++)
			{
				values[i] = row[i, DataRowVersion.Original];
			}
			return values;
		}

		/// <summary>
		/// Create the standardized pool of this standardizer.
		/// </summary>
		private void CreateStandardizedPool()
		{
			DataTable dataPool = DataSource.DataPool;
			ColumnType[] ct = DataSource.ColumnTypes;
			// An existing pool keeps its columns and only loses its rows, so the column layout
			// must not have changed since it was built.
			if (standardPool != null)
			{
				standardPool.Rows.Clear();
			}
			else
			{
				// create table
				standardPool = new DataTable(dataPool.TableName + "_genormt");
				for(int i=0; i<ct.Length; i++)
				{
					if (ignoreNames && (i==nameColumn))
					{
						continue;
					}
					ColumnType col = ct[i];
					if (col is NominalType && nominalMethod == StandardizeMethod.Binarize)
					{
						NominalType nt = (NominalType)col;
						foreach (string val in nt.Values)
						{
							// create new columns with value name
							DataColumn column = new DataColumn(col.Name+"_"+val, typeof(double));
							standardPool.Columns.Add(column);
						}
					}
					else
					{
						DataColumn column = new DataColumn(col.Name, typeof(double));
						standardPool.Columns.Add(column);
					}
				}
			}
			ArrayList deleted = new ArrayList();
			foreach (DataRow row in dataPool.Rows)
			{
				DataRow values = row;
				if (row.RowState == DataRowState.Deleted)
				{
					// A deleted row can only be read in its original version. Its copy is built
					// from that and deleted below, so both tables keep the same row order.
					values = OriginalValues(row);
					deleted.Add(standardPool.Rows.Count);
				}
				double[] newRow = Standardize(values);
				DataRow newPoolRow = standardPool.NewRow();
				for (int i=0; i<newRow.Length; i++)
				{
					newPoolRow[i] = newRow[i];
				}
				standardPool.Rows.Add(newPoolRow);
			}
			// Rows are marked unchanged so later Commit/Rollback forwarding starts from a clean
			// state.
			standardPool.AcceptChanges();
			foreach (int row in deleted)
			{
				standardPool.Rows[row].Delete();
			}
		}

		/// <summary>
		/// Create the configuration for a default configuration.
		/// </summary>
		private void CreateConfiguration()
		{
			configuration.Clear();
			configuration.Add("BasicStandardizer.restandardize", restandardize.ToString());
			configuration.Add("BasicStandardizer.ignoreNames", ignoreNames.ToString());
			configuration.Add("BasicStandardizer.nameColumn", nameColumn.ToString());
			string ns;
			if (numericMethod == StandardizeMethod.Standardize)
			{
				ns = "Standardize";
			}
			else
			{
				ns = "None";
			}
			configuration.Add("BasicStandardizer.numericMethod", ns);
			configuration.Add("BasicStandardizer.numericFrom", numericRange[0].ToString(NumberFormatInfo.InvariantInfo));
			configuration.Add("BasicStandardizer.numericTo", numericRange[1].ToString(NumberFormatInfo.InvariantInfo));
			String nnm;
			switch(nominalMethod)
			{
				case StandardizeMethod.CountStandardize:
					// These spellings must match the lower-case names checked in
					// ApplyConfiguration.
					nnm = "CountStandardize";
					break;
				case StandardizeMethod.Binarize:
					nnm = "Binarize";
					break;
				default:
					nnm = "Count";
					break;
			}
			configuration.Add("BasicStandardizer.nominalMethod", nnm);
			configuration.Add("BasicStandardizer.nominalFrom", nominalRange[0].ToString(NumberFormatInfo.InvariantInfo));
			configuration.Add("BasicStandardizer.nominalTo", nominalRange[1].ToString(NumberFormatInfo.InvariantInfo));
			String ssm;
			if (stringMethod == StandardizeMethod.CountStandardize)
			{
				ssm = "CountStandardize";
			}
			else
			{
				ssm = "Count";
			}
			configuration.Add("BasicStandardizer.stringMethod", ssm);
			configuration.Add("BasicStandardizer.stringFrom", stringRange[0].ToString(NumberFormatInfo.InvariantInfo));
			configuration.Add("BasicStandardizer.stringTo", stringRange[1].ToString(NumberFormatInfo.InvariantInfo));
		}
	}
}
