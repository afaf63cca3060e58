/*
 * Holds a table the user builds in CustomConfigDialog and walks it row by row. Configure takes the
 * table and column types from the dialog, and Next cycles rowIndex through the rows, wrapping to
 * the first. Rows may be added, edited and deleted. Settings are not persisted, since
 * GetConfiguration returns null and ApplyConfiguration always fails; CreateDataString writes the
 * table out as text.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.DataAccess.DataSource; 
using Sombrero.DefaultPlugIn.Gui.Dialogs;

namespace Sombrero.DefaultPlugIn.DataAccess.DataSource {
	public sealed class CustomDataSource : DataSourceBase {
	
		// GUID des Plugins
		private static readonly string ID = "EF1834C3-8474-4a15-AC54-B629FD783BDA";
		// Name des Plugin-Typs
		private static readonly string NAME = "Benutzerdefiniert";

		#region Member Declarations
		private CustomConfigDialog dlgConfig;
		private bool isConfigured;
		private int rowIndex;
		private DataTable table;
		private ColumnType[] columnTypes;
		#endregion

		#region Constructor
		public CustomDataSource(IApplicationContext context)
			: base(context) {
			this.isConfigured = false;
			this.table = null;
			this.columnTypes = null;
			this.rowIndex = -1;
			this.dlgConfig = new CustomConfigDialog(context);
		}
		#endregion

		#region Methods
		public override bool Next() {
			if(this.table == null || this.table.Rows.Count == 0) {
				this.rowIndex = -1;
				return false;
			}

			// Wraps by the current row count, so added or removed rows take effect at once; with 3
			// rows, index 2 goes to 0.
			this.rowIndex = (this.rowIndex+1) % this.table.Rows.Count;
			return true;
		}
		
		public override ColumnType[] ColumnTypes {
			get {
				return this.columnTypes;
			}
		}

        public override DataRow CurrentRow {
            get {
				// A row deleted after the last Next can leave rowIndex past the end of the table; then
				// there is no current row until the next Next.
				if(this.rowIndex < 0 || this.table == null || this.rowIndex >= this.table.Rows.Count) {
					return null;
				}
				return this.table.Rows[this.rowIndex];
            }
        }

        public override int CurrentIndex {
            get { 
				return this.rowIndex; 
			}
        }

		public override DataTable DataPool {
			get {
				return this.table;
			}
		}

		public override bool IsAddAllowed {
			get {
				return true;
			}
		}

		public override bool IsDeleteAllowed {
			get {
				return true;
			}
		}
		
		public override bool IsEditAllowed {
			get {
				return true;
			}
		}

		public override bool Configure() {
			// rowIndex is not reset when a new table is taken, and the bounds check in CurrentRow
			// covers a smaller table. A cancelled dialog returns false but keeps any earlier table
			// and configured state.
			if(this.dlgConfig.ShowDialog() == DialogResult.OK) {
				this.columnTypes = this.dlgConfig.ColumnTypes;
				this.table = this.dlgConfig.Table;
				this.isConfigured = true;
				return true;
			}

			return false;
		}

		public override PropertyList GetConfiguration() {
			return null;
		}

		public override bool ApplyConfiguration(PropertyList configuration) {
			return false;
		}

		/// <summary>
		/// Needs a configured table. Builds a pattern such as "{0},{1},{2};" for three columns and
		/// formats each row with the invariant culture, so a row (1, 2.5, a) becomes "1,2.5,a;".
		/// Values containing commas or semicolons are written unchanged, and a table without rows
		/// gives an empty string.
		/// </summary>
		public string CreateDataString() {
			string pattern = string.Empty;
			int idx;
			for(idx=0; idx < this.table.Columns.Count; idx++) {
				pattern += "{" + idx + "}";
				pattern += (idx < this.table.Columns.Count-1) ? ",": ";";
			}

			string data = string.Empty;
			foreach(DataRow row in this.table.Rows)
				data += string.Format(CultureInfo.InvariantCulture, pattern, row.ItemArray);
			
			return data;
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
	}
}
