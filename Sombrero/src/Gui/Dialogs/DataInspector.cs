using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;

namespace Sombrero.Gui.Dialogs
{
	///<summary>
	/// Stellt Informationen zu Daten (Datentabelle, normierte Datentabelle etc.) bereit.
	///</summary>
	public class DataInspector : System.Windows.Forms.Form
	{
		private IDataSource dataSource;
		private IStandardizer standardizer;

		private System.Windows.Forms.TabControl tabs;
		private System.Windows.Forms.TabPage tabDataPool;
		private System.Windows.Forms.TabPage tabStandardized;
		private System.Windows.Forms.DataGrid gridDataPool;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.DataGrid gridStandardized;
		private System.Windows.Forms.Button btnApply;
		private System.ComponentModel.Container components = null;

		///<summary>
		/// Erzeugt einen neuen DataInspector.
		///</summary>
		///<param name="dataSource">
		/// Datenquelle.
		///</param>
		///<param name="standardizer">
		/// Der Standardizer, mit dessen Hilfe der normierte Datenpool erzeugt wird.
		///</param>
		public DataInspector(IDataSource dataSource, IStandardizer standardizer)
		{
			InitializeComponent();
			this.dataSource = dataSource;
			this.standardizer = standardizer;
			InitDataGrids();
		}

		/// <summary>
		/// Räumt alle verw. Ressourcen auf.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#region Vom Designer generierter Code

		///<summary>
		/// Initialisiert die Designer-Unterstützung.
		///</summary>
		private void InitializeComponent()
		{
			this.tabs = new TabControl();
			this.tabDataPool = new TabPage();
			this.gridDataPool = new DataGrid();
			this.tabStandardized = new TabPage();
			this.gridStandardized = new DataGrid();
			this.btnCancel = new Button();
			this.btnOk = new Button();
			this.btnApply = new Button();
			this.tabs.SuspendLayout();
			this.tabDataPool.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridDataPool)).BeginInit();
			this.tabStandardized.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridStandardized)).BeginInit();
			this.SuspendLayout();

			this.tabs.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			this.tabs.Controls.Add(this.tabDataPool);
			this.tabs.Controls.Add(this.tabStandardized);
			this.tabs.Location = new System.Drawing.Point(8, 8);
			this.tabs.Name = "tabs";
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(312, 232);
			this.tabs.TabIndex = 0;

			this.tabDataPool.BackColor = System.Drawing.SystemColors.Window;
			this.tabDataPool.Controls.Add(this.gridDataPool);
			this.tabDataPool.Location = new System.Drawing.Point(4, 22);
			this.tabDataPool.Name = "tabDataPool";
			this.tabDataPool.Size = new System.Drawing.Size(304, 206);
			this.tabDataPool.TabIndex = 0;
			this.tabDataPool.Text = "Datenpool";
			this.tabDataPool.ToolTipText = "Zeigt den Inhalt des Datenpools an.";

			this.gridDataPool.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			this.gridDataPool.DataMember = "";
			this.gridDataPool.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.gridDataPool.Location = new System.Drawing.Point(8, 8);
			this.gridDataPool.Name = "gridDataPool";
			this.gridDataPool.Size = new System.Drawing.Size(288, 176);
			this.gridDataPool.TabIndex = 0;

			this.tabStandardized.BackColor = System.Drawing.SystemColors.Window;
			this.tabStandardized.Controls.Add(this.gridStandardized);
			this.tabStandardized.Location = new System.Drawing.Point(4, 22);
			this.tabStandardized.Name = "tabStandardized";
			this.tabStandardized.Size = new System.Drawing.Size(304, 206);
			this.tabStandardized.TabIndex = 1;
			this.tabStandardized.Text = "Genormte Daten";
			this.tabStandardized.ToolTipText = "Zeigt die normierten Daten des Pools an.";

			this.gridStandardized.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			this.gridStandardized.DataMember = "";
			this.gridStandardized.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.gridStandardized.Location = new System.Drawing.Point(8, 8);
			this.gridStandardized.Name = "gridStandardized";
			this.gridStandardized.Size = new System.Drawing.Size(288, 176);
			this.gridStandardized.TabIndex = 1;

			this.btnCancel.Anchor = AnchorStyles.Bottom|AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.FlatStyle = FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(272, 248);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(48, 20);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Abbr.";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

			this.btnOk.Anchor = AnchorStyles.Bottom|AnchorStyles.Right;
			this.btnOk.FlatStyle = FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(160, 248);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(48, 20);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);

			this.btnApply.Anchor = AnchorStyles.Bottom|AnchorStyles.Right;
			this.btnApply.FlatStyle = FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(216, 248);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(48, 20);
			this.btnApply.TabIndex = 5;
			this.btnApply.Text = "Übern.";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);

			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(328, 278);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.tabs);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataInspector";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Data Inspector";
			this.Load += new System.EventHandler(this.DataInspector_Load);
			this.tabs.ResumeLayout(false);
			this.tabDataPool.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridDataPool)).EndInit();
			this.tabStandardized.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridStandardized)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		///<summary>
		/// Initialisiert die DataGrids mit dem Datenpool der Datenquelle und dem normierten Datenpool.
		///</summary>
		///<remarks>
		/// Das DataGrid des normierten Pools erhält eine nicht editierbare DataView auf den normierten Datenpool.
		/// Die DataView des Datenpools übernimmt die Berechtigungen (Löschen, Bearbeiten, Hinzufügen) der
		/// Datenquelle.
		///</remarks>
		private void InitDataGrids()
		{
			if (dataSource != null)
			{
				// The view carries the delete, edit and add rights of the data source, so the grid
				// allows only what the source permits.
				DataView view = new DataView(dataSource.DataPool);
				view.AllowDelete = dataSource.IsDeleteAllowed;
				view.AllowEdit = dataSource.IsEditAllowed;
				view.AllowNew = dataSource.IsAddAllowed;
				// Mono's DataGrid writes cell edits past the view's AllowEdit, so the grid itself is
				// read-only where the source allows no edits.
				gridDataPool.ReadOnly = !dataSource.IsEditAllowed;
				gridDataPool.CaptionText = dataSource.DataPool.TableName;
				gridDataPool.DataSource = view;
			}
			if (standardizer != null)
			{
				// The normalized table is shown read-only: all three rights are turned off.
				DataView view = new DataView(standardizer.StandardizedPool);
				view.AllowDelete = false;
				view.AllowEdit = false;
				view.AllowNew = false;
				gridStandardized.ReadOnly = true;
				gridStandardized.CaptionText = standardizer.StandardizedPool.TableName;
				gridStandardized.DataSource = view;
			}
		}

		///<summary>
		/// Übernimmt alle Änderungen in die dazugehörigen IDataSource. 
		///</summary>
		private void ApplyChanges()
		{
			if (dataSource == null) return;
			// AcceptChanges commits the grid edits in the table, so a later RejectChanges from
			// Cancel no longer undoes them.
			dataSource.DataPool.AcceptChanges();
		}

		///<summary>
		/// Liefert den Index (im Sinn des DataGrid, ab 0) der DataRow im übergebenen DataTable.
		///</summary>
		///<remarks>
		/// Diese Methode vergleicht Objekt-Referenzen.
		///</remarks>
		///<param name="row">
		/// Die DataRow, der der Index genau bestimmt werden soll.
		///</param>
		///<param name="table">
		/// Der DataTable, in dem gesucht wird.
		///</param>
		///<returns>
		/// Index des DataRow im DataTable bzw. -1, wenn die Row keine Referenz im DataTable besitzt.
		///</returns>
		private int GetRowIndex(DataRow row, DataTable table)
		{
			for(int i = 0; i < table.Rows.Count; i++)
			{
				// Rows are compared by reference, not by content, so an equal copy of a row gives
				// -1.
				if (row == table.Rows[i])
				{
					return i;
				}
			}
			return -1;
		}

		private void DataInspector_Load(object sender, EventArgs e)
		{
			if (dataSource != null && dataSource.CurrentRow != null)
			{
				// The selection is made on Load and not in the constructor, since the grids only
				// get their rows once the form is being shown. The same index is used in both
				// grids, which assumes the normalized table lists rows in the same order.
				int i = GetRowIndex(dataSource.CurrentRow, dataSource.DataPool);
				// An index of -1 or one outside the grid makes Select throw. The exception is
				// swallowed so the dialog still opens without a selection.
				try{
					gridDataPool.Select(i);
					gridStandardized.Select(i);
				}
				catch(Exception)
				{
				}
			}
		}

		///<summary>
		/// Verwirft die Entf-Taste, wenn die DataView des sichtbaren Grids kein Löschen erlaubt.
		///</summary>
		///<remarks>
		/// Mono's DataGrid removes the selected rows on Delete without asking the view, whose
		/// refusal then throws. The form sees the key before the grid does.
		///</remarks>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			DataGrid grid = tabs.SelectedTab == tabDataPool ? gridDataPool : gridStandardized;
			DataView view = grid.DataSource as DataView;
			if (keyData == Keys.Delete && view != null && !view.AllowDelete)
			{
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			ApplyChanges();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			ApplyChanges();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			if (dataSource != null)
			{
				// Cancel discards every edit since the last Apply or OK.
				dataSource.DataPool.RejectChanges();
			}
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
