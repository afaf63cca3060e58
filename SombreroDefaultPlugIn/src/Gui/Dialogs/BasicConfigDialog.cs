/*
 * Shows a modal form where the user picks how each column type is standardized, then turns those
 * choices into string settings in a PropertyList. The numeric, nominal and string tabs each pair
 * radio buttons with a range box, and a CheckedChanged handler enables that box only for the
 * option that uses it. The general tab holds two flags and a name column index. OK runs
 * CheckValidity and calls CreateConfig only if every active field passes, then closes with OK;
 * Cancel closes without touching the list. Callers show the form through IConfigDialog and read
 * Configuration afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;

namespace Sombrero.DefaultPlugIn.Gui.Dialogs
{
	/// <summary>
	/// A configuration dialoge for the basic standardizer.
	/// </summary>
	public class BasicConfigDialog : Form, IConfigDialog
	{
		private Button btnCancel;
		private Button btnOk;
		private TabControl tabs;
		private TabPage tabNumeric;
		private TabPage tabNominal;
		private TabPage tabString;
		/// <summary>
		/// Radio buttons in the same tab page share a container, so WinForms lets only one of them
		/// per tab be checked at a time.
		/// </summary>
		private RadioButton rdbNumNotStandardized;
		private RadioButton rdbNumStandardized;
		/// <summary>
		/// The range boxes hold text that is parsed only to validate it; CreateConfig copies the
		/// text itself into the configuration.
		/// </summary>
		private TextBox tbxNumFrom;
		private TextBox tbxNumTo;
		private GroupBox gbxNumRange;
		private Label lblNumTo;
		private GroupBox gbxStrRange;
		private Label lblStrTo;
		private TextBox tbxStrFrom;
		private TextBox tbxStrTo;
		private RadioButton rdbStrCountStand;
		private RadioButton rdbStrCount;
		private GroupBox gbxNomRange;
		private Label lblNomTo;
		private TextBox tbxNomFrom;
		private TextBox tbxNomTo;
		private RadioButton rdbNomCountStand;
		private RadioButton rdbNomCount;
		private RadioButton rdbNomBinarize;
		private Label lblNameColumn;
		private TextBox tbxNameColumn;
		private TabPage tabGeneral;
		/// <summary>
		/// The two flags are stored as the bool's ToString output, "True" or "False".
		/// </summary>
		private CheckBox cbxRestandardize;
		private CheckBox cbxIgnoreNames;

		/// <summary>
		/// Instantiates a new BasicConfigDialog.
		/// </summary>
		public BasicConfigDialog()
		{
			// The default options are checked in InitializeComponent before their CheckedChanged
			// handlers are attached, so no handler runs here and the range boxes simply stay
			// enabled to match those defaults.
			InitializeComponent();
			// Starting with an empty list means Configuration is never null, even if the dialog is
			// cancelled.
			configuration = new PropertyList();
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows-Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new Button();
			this.btnOk = new Button();
			this.tabs = new TabControl();
			this.tabGeneral = new TabPage();
			this.cbxIgnoreNames = new CheckBox();
			this.cbxRestandardize = new CheckBox();
			this.tbxNameColumn = new TextBox();
			this.lblNameColumn = new Label();
			this.tabNumeric = new TabPage();
			this.gbxNumRange = new GroupBox();
			this.lblNumTo = new Label();
			this.tbxNumFrom = new TextBox();
			this.tbxNumTo = new TextBox();
			this.rdbNumStandardized = new RadioButton();
			this.rdbNumNotStandardized = new RadioButton();
			this.tabNominal = new TabPage();
			this.rdbNomBinarize = new RadioButton();
			this.gbxNomRange = new GroupBox();
			this.lblNomTo = new Label();
			this.tbxNomFrom = new TextBox();
			this.tbxNomTo = new TextBox();
			this.rdbNomCountStand = new RadioButton();
			this.rdbNomCount = new RadioButton();
			this.tabString = new TabPage();
			this.gbxStrRange = new GroupBox();
			this.lblStrTo = new Label();
			this.tbxStrFrom = new TextBox();
			this.tbxStrTo = new TextBox();
			this.rdbStrCountStand = new RadioButton();
			this.rdbStrCount = new RadioButton();
			this.tabs.SuspendLayout();
			this.tabGeneral.SuspendLayout();
			this.tabNumeric.SuspendLayout();
			this.gbxNumRange.SuspendLayout();
			this.tabNominal.SuspendLayout();
			this.gbxNomRange.SuspendLayout();
			this.tabString.SuspendLayout();
			this.gbxStrRange.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.FlatStyle = FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(186, 194);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(40, 20);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Abbr.";
			this.btnCancel.Click += new EventHandler(btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			this.btnOk.FlatStyle = FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(138, 194);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(40, 20);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new EventHandler(btnOk_Click);
			// 
			// tabs
			// 
			this.tabs.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.tabs.Controls.Add(this.tabGeneral);
			this.tabs.Controls.Add(this.tabNumeric);
			this.tabs.Controls.Add(this.tabNominal);
			this.tabs.Controls.Add(this.tabString);
			this.tabs.Location = new System.Drawing.Point(8, 8);
			this.tabs.Name = "tabs";
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(216, 176);
			this.tabs.TabIndex = 5;
			// 
			// tabGeneral
			// 
			this.tabGeneral.BackColor = System.Drawing.SystemColors.Window;
			this.tabGeneral.Controls.Add(this.cbxIgnoreNames);
			this.tabGeneral.Controls.Add(this.cbxRestandardize);
			this.tabGeneral.Controls.Add(this.tbxNameColumn);
			this.tabGeneral.Controls.Add(this.lblNameColumn);
			this.tabGeneral.Location = new System.Drawing.Point(4, 22);
			this.tabGeneral.Name = "tabGeneral";
			this.tabGeneral.Size = new System.Drawing.Size(208, 150);
			this.tabGeneral.TabIndex = 3;
			this.tabGeneral.Text = "Allgemein";
			// 
			// cbxIgnoreNames
			// 
			this.cbxIgnoreNames.Checked = true;
			this.cbxIgnoreNames.CheckState = CheckState.Checked;
			this.cbxIgnoreNames.FlatStyle = FlatStyle.System;
			this.cbxIgnoreNames.Location = new System.Drawing.Point(16, 48);
			this.cbxIgnoreNames.Name = "cbxIgnoreNames";
			this.cbxIgnoreNames.Size = new System.Drawing.Size(184, 32);
			this.cbxIgnoreNames.TabIndex = 9;
			this.cbxIgnoreNames.Text = "Namensspalte bei Normung entfernen";
			// 
			// cbxRestandardize
			//
			this.cbxRestandardize.CheckAlign = ContentAlignment.TopLeft;
			this.cbxRestandardize.Checked = true;
			this.cbxRestandardize.CheckState = CheckState.Checked;
			this.cbxRestandardize.FlatStyle = FlatStyle.System;
			this.cbxRestandardize.Location = new System.Drawing.Point(16, 16);
			this.cbxRestandardize.Name = "cbxRestandardize";
			this.cbxRestandardize.Size = new System.Drawing.Size(184, 32);
			this.cbxRestandardize.TabIndex = 8;
			this.cbxRestandardize.Text = "Anpassung des Wertebereichs nach Änderung des Datenpools";
			// 
			// tbxNameColumn
			// 
			this.tbxNameColumn.Location = new System.Drawing.Point(96, 88);
			this.tbxNameColumn.Name = "tbxNameColumn";
			this.tbxNameColumn.Size = new System.Drawing.Size(40, 20);
			this.tbxNameColumn.TabIndex = 7;
			this.tbxNameColumn.Text = "0";
			this.tbxNameColumn.TextAlign = HorizontalAlignment.Right;
			// 
			// lblNameColumn
			// 
			this.lblNameColumn.Location = new System.Drawing.Point(16, 88);
			this.lblNameColumn.Name = "lblNameColumn";
			this.lblNameColumn.Size = new System.Drawing.Size(80, 20);
			this.lblNameColumn.TabIndex = 6;
			this.lblNameColumn.Text = "Namensspalte:";
			this.lblNameColumn.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// tabNumeric
			// 
			this.tabNumeric.BackColor = System.Drawing.SystemColors.Window;
			this.tabNumeric.Controls.Add(this.gbxNumRange);
			this.tabNumeric.Controls.Add(this.rdbNumStandardized);
			this.tabNumeric.Controls.Add(this.rdbNumNotStandardized);
			this.tabNumeric.Location = new System.Drawing.Point(4, 22);
			this.tabNumeric.Name = "tabNumeric";
			this.tabNumeric.Size = new System.Drawing.Size(208, 150);
			this.tabNumeric.TabIndex = 0;
			this.tabNumeric.Text = "Numerisch";
			// 
			// gbxNumRange
			// 
			this.gbxNumRange.Controls.Add(this.lblNumTo);
			this.gbxNumRange.Controls.Add(this.tbxNumFrom);
			this.gbxNumRange.Controls.Add(this.tbxNumTo);
			this.gbxNumRange.FlatStyle = FlatStyle.System;
			this.gbxNumRange.Location = new System.Drawing.Point(16, 88);
			this.gbxNumRange.Name = "gbxNumRange";
			this.gbxNumRange.Size = new System.Drawing.Size(112, 56);
			this.gbxNumRange.TabIndex = 3;
			this.gbxNumRange.TabStop = false;
			this.gbxNumRange.Text = "Normbereich:";
			// 
			// lblNumTo
			// 
			this.lblNumTo.Location = new System.Drawing.Point(48, 24);
			this.lblNumTo.Name = "lblNumTo";
			this.lblNumTo.Size = new System.Drawing.Size(16, 20);
			this.lblNumTo.TabIndex = 2;
			this.lblNumTo.Text = "-";
			this.lblNumTo.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// tbxNumFrom
			// 
			this.tbxNumFrom.Location = new System.Drawing.Point(8, 24);
			this.tbxNumFrom.Name = "tbxNumFrom";
			this.tbxNumFrom.Size = new System.Drawing.Size(40, 20);
			this.tbxNumFrom.TabIndex = 1;
			this.tbxNumFrom.Text = "0.0";
			this.tbxNumFrom.TextAlign = HorizontalAlignment.Right;
			// 
			// tbxNumTo
			// 
			this.tbxNumTo.Location = new System.Drawing.Point(64, 24);
			this.tbxNumTo.Name = "tbxNumTo";
			this.tbxNumTo.Size = new System.Drawing.Size(40, 20);
			this.tbxNumTo.TabIndex = 2;
			this.tbxNumTo.Text = "1.0";
			this.tbxNumTo.TextAlign = HorizontalAlignment.Right;
			// 
			// rdbNumStandardized
			// 
			this.rdbNumStandardized.Checked = true;
			this.rdbNumStandardized.FlatStyle = FlatStyle.System;
			this.rdbNumStandardized.Location = new System.Drawing.Point(16, 40);
			this.rdbNumStandardized.Name = "rdbNumStandardized";
			this.rdbNumStandardized.Size = new System.Drawing.Size(112, 20);
			this.rdbNumStandardized.TabIndex = 1;
			this.rdbNumStandardized.TabStop = true;
			this.rdbNumStandardized.Text = "normieren";
			this.rdbNumStandardized.CheckedChanged += new EventHandler(rdbNumStandardized_CheckedChanged);
			// 
			// rdbNumNotStandardized
			// 
			this.rdbNumNotStandardized.FlatStyle = FlatStyle.System;
			this.rdbNumNotStandardized.Location = new System.Drawing.Point(16, 16);
			this.rdbNumNotStandardized.Name = "rdbNumNotStandardized";
			this.rdbNumNotStandardized.Size = new System.Drawing.Size(112, 20);
			this.rdbNumNotStandardized.TabIndex = 0;
			this.rdbNumNotStandardized.Text = "nicht normieren";
			// 
			// tabNominal
			// 
			this.tabNominal.BackColor = System.Drawing.SystemColors.Window;
			this.tabNominal.Controls.Add(this.rdbNomBinarize);
			this.tabNominal.Controls.Add(this.gbxNomRange);
			this.tabNominal.Controls.Add(this.rdbNomCountStand);
			this.tabNominal.Controls.Add(this.rdbNomCount);
			this.tabNominal.Location = new System.Drawing.Point(4, 22);
			this.tabNominal.Name = "tabNominal";
			this.tabNominal.Size = new System.Drawing.Size(208, 150);
			this.tabNominal.TabIndex = 1;
			this.tabNominal.Text = "Nominal";
			// 
			// rdbNomBinarize
			// 
			this.rdbNomBinarize.FlatStyle = FlatStyle.System;
			this.rdbNomBinarize.Location = new System.Drawing.Point(16, 64);
			this.rdbNomBinarize.Name = "rdbNomBinarize";
			this.rdbNomBinarize.Size = new System.Drawing.Size(160, 20);
			this.rdbNomBinarize.TabIndex = 10;
			this.rdbNomBinarize.Text = "binär aufschlüsseln";
			// 
			// gbxNomRange
			// 
			this.gbxNomRange.Controls.Add(this.lblNomTo);
			this.gbxNomRange.Controls.Add(this.tbxNomFrom);
			this.gbxNomRange.Controls.Add(this.tbxNomTo);
			this.gbxNomRange.FlatStyle = FlatStyle.System;
			this.gbxNomRange.Location = new System.Drawing.Point(16, 88);
			this.gbxNomRange.Name = "gbxNomRange";
			this.gbxNomRange.Size = new System.Drawing.Size(112, 56);
			this.gbxNomRange.TabIndex = 9;
			this.gbxNomRange.TabStop = false;
			this.gbxNomRange.Text = "Normbereich:";
			// 
			// lblNomTo
			// 
			this.lblNomTo.Location = new System.Drawing.Point(48, 24);
			this.lblNomTo.Name = "lblNomTo";
			this.lblNomTo.Size = new System.Drawing.Size(16, 20);
			this.lblNomTo.TabIndex = 2;
			this.lblNomTo.Text = "-";
			this.lblNomTo.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// tbxNomFrom
			// 
			this.tbxNomFrom.Location = new System.Drawing.Point(8, 24);
			this.tbxNomFrom.Name = "tbxNomFrom";
			this.tbxNomFrom.Size = new System.Drawing.Size(40, 20);
			this.tbxNomFrom.TabIndex = 1;
			this.tbxNomFrom.Text = "0.0";
			this.tbxNomFrom.TextAlign = HorizontalAlignment.Right;
			// 
			// tbxNomTo
			// 
			this.tbxNomTo.Location = new System.Drawing.Point(64, 24);
			this.tbxNomTo.Name = "tbxNomTo";
			this.tbxNomTo.Size = new System.Drawing.Size(40, 20);
			this.tbxNomTo.TabIndex = 2;
			this.tbxNomTo.Text = "1.0";
			this.tbxNomTo.TextAlign = HorizontalAlignment.Right;
			// 
			// rdbNomCountStand
			// 
			this.rdbNomCountStand.Checked = true;
			this.rdbNomCountStand.FlatStyle = FlatStyle.System;
			this.rdbNomCountStand.Location = new System.Drawing.Point(16, 40);
			this.rdbNomCountStand.Name = "rdbNomCountStand";
			this.rdbNomCountStand.Size = new System.Drawing.Size(160, 20);
			this.rdbNomCountStand.TabIndex = 8;
			this.rdbNomCountStand.TabStop = true;
			this.rdbNomCountStand.Text = "durchzählen und normieren";
			this.rdbNomCountStand.CheckedChanged += new EventHandler(rdbNomCountStand_CheckedChanged);
			// 
			// rdbNomCount
			// 
			this.rdbNomCount.FlatStyle = FlatStyle.System;
			this.rdbNomCount.Location = new System.Drawing.Point(16, 16);
			this.rdbNomCount.Name = "rdbNomCount";
			this.rdbNomCount.Size = new System.Drawing.Size(160, 20);
			this.rdbNomCount.TabIndex = 7;
			this.rdbNomCount.Text = "durchzählen";
			// 
			// tabString
			// 
			this.tabString.BackColor = System.Drawing.SystemColors.Window;
			this.tabString.Controls.Add(this.gbxStrRange);
			this.tabString.Controls.Add(this.rdbStrCountStand);
			this.tabString.Controls.Add(this.rdbStrCount);
			this.tabString.Location = new System.Drawing.Point(4, 22);
			this.tabString.Name = "tabString";
			this.tabString.Size = new System.Drawing.Size(208, 150);
			this.tabString.TabIndex = 2;
			this.tabString.Text = "String";
			// 
			// gbxStrRange
			// 
			this.gbxStrRange.Controls.Add(this.lblStrTo);
			this.gbxStrRange.Controls.Add(this.tbxStrFrom);
			this.gbxStrRange.Controls.Add(this.tbxStrTo);
			this.gbxStrRange.FlatStyle = FlatStyle.System;
			this.gbxStrRange.Location = new System.Drawing.Point(16, 88);
			this.gbxStrRange.Name = "gbxStrRange";
			this.gbxStrRange.Size = new System.Drawing.Size(112, 56);
			this.gbxStrRange.TabIndex = 6;
			this.gbxStrRange.TabStop = false;
			this.gbxStrRange.Text = "Normbereich:";
			// 
			// lblStrTo
			// 
			this.lblStrTo.Location = new System.Drawing.Point(48, 24);
			this.lblStrTo.Name = "lblStrTo";
			this.lblStrTo.Size = new System.Drawing.Size(16, 20);
			this.lblStrTo.TabIndex = 2;
			this.lblStrTo.Text = "-";
			this.lblStrTo.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// tbxStrFrom
			// 
			this.tbxStrFrom.Location = new System.Drawing.Point(8, 24);
			this.tbxStrFrom.Name = "tbxStrFrom";
			this.tbxStrFrom.Size = new System.Drawing.Size(40, 20);
			this.tbxStrFrom.TabIndex = 1;
			this.tbxStrFrom.Text = "0.0";
			this.tbxStrFrom.TextAlign = HorizontalAlignment.Right;
			// 
			// tbxStrTo
			// 
			this.tbxStrTo.Location = new System.Drawing.Point(64, 24);
			this.tbxStrTo.Name = "tbxStrTo";
			this.tbxStrTo.Size = new System.Drawing.Size(40, 20);
			this.tbxStrTo.TabIndex = 2;
			this.tbxStrTo.Text = "1.0";
			this.tbxStrTo.TextAlign = HorizontalAlignment.Right;
			// 
			// rdbStrCountStand
			// 
			this.rdbStrCountStand.Checked = true;
			this.rdbStrCountStand.FlatStyle = FlatStyle.System;
			this.rdbStrCountStand.Location = new System.Drawing.Point(16, 40);
			this.rdbStrCountStand.Name = "rdbStrCountStand";
			this.rdbStrCountStand.Size = new System.Drawing.Size(160, 20);
			this.rdbStrCountStand.TabIndex = 5;
			this.rdbStrCountStand.TabStop = true;
			this.rdbStrCountStand.Text = "durchzählen und normieren";
			this.rdbStrCountStand.CheckedChanged += new EventHandler(rdbStrCountStand_CheckedChanged);
			// 
			// rdbStrCount
			// 
			this.rdbStrCount.FlatStyle = FlatStyle.System;
			this.rdbStrCount.Location = new System.Drawing.Point(16, 16);
			this.rdbStrCount.Name = "rdbStrCount";
			this.rdbStrCount.Size = new System.Drawing.Size(160, 20);
			this.rdbStrCount.TabIndex = 4;
			this.rdbStrCount.Text = "durchzählen";
			// 
			// BasicConfigDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(234, 224);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.DoubleBuffered = true;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BasicConfigDialog";
			this.ShowInTaskbar = false;
			this.Text = "Basisnormierer";
			this.tabs.ResumeLayout(false);
			this.tabGeneral.ResumeLayout(false);
			this.tabGeneral.PerformLayout();
			this.tabNumeric.ResumeLayout(false);
			this.gbxNumRange.ResumeLayout(false);
			this.gbxNumRange.PerformLayout();
			this.tabNominal.ResumeLayout(false);
			this.gbxNomRange.ResumeLayout(false);
			this.gbxNomRange.PerformLayout();
			this.tabString.ResumeLayout(false);
			this.gbxStrRange.ResumeLayout(false);
			this.gbxStrRange.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns true only if every field in use parses and is in range; as a side effect it
		/// colors each checked field white or yellow.
		/// </summary>
		private bool CheckValidity() {
			bool valid = true;
			// Pale yellow highlight for bad fields; every checked field is reset to white when it
			// passes, so earlier highlights clear on the next OK.
			Color error = Color.FromArgb(255,255,127);

			// check nameColumn setting
			try
			{
				// Parsed with the invariant culture, so the column must be a plain integer;
				// negatives are rejected, zero is accepted, and no upper bound is checked against
				// the data.
				int nameCol = int.Parse(tbxNameColumn.Text, NumberFormatInfo.InvariantInfo);
				// For example "-1" parses and is rejected here, while "abc" fails inside
				// int.Parse; both reach the same catch.
				if (nameCol < 0) {
					throw new Exception("Name column out of bounds!");
				}
				tbxNameColumn.BackColor = Color.White;
			}
			catch (Exception)
			{
				// Validation keeps going after a failure so that all bad fields are highlighted in
				// one pass.
				valid = false;
				tbxNameColumn.BackColor = error;
			}

			// check numeric setting
			if (rdbNumStandardized.Checked) {
				// Range boxes are only checked when their method uses them; a disabled range is
				// never validated or highlighted.
				try
				{
					// Invariant culture without thousands separators means a dot is the decimal
					// separator, so "0,5" fails even on a German system.
					double from = double.Parse(tbxNumFrom.Text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
					double to = double.Parse(tbxNumTo.Text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
					// An empty or reversed range is rejected; for example 1.0 to 1.0 fails, while
					// 0.0 to 1.0 passes.
					if (from >= to) {
						throw new Exception("Invalid range!");
					}
					tbxNumFrom.BackColor = Color.White;
					tbxNumTo.BackColor = Color.White;
				}
				catch (Exception)
				{
					// A parse error and a bad range are treated alike, and both boxes are marked
					// because either can be at fault.
					valid = false;
					tbxNumFrom.BackColor = error;
					tbxNumTo.BackColor = error;
				}
			}

			// check nominal setting
			if (rdbNomCountStand.Checked) {
				try
				{
					// The nominal range follows the same parse and from-below-to rule as the
					// numeric one.
					double from = double.Parse(tbxNomFrom.Text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
					double to = double.Parse(tbxNomTo.Text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
					if (from >= to) {
						throw new Exception("Invalid range!");
					}
					tbxNomFrom.BackColor = Color.White;
					tbxNomTo.BackColor = Color.White;
				}
				catch (Exception)
				{
					valid = false;
					tbxNomFrom.BackColor = error;
					tbxNomTo.BackColor = error;
				}
			}

			// check string setting
			if (rdbStrCountStand.Checked) {
				try
				{
					// The string range is checked the same way.
					double from = double.Parse(tbxStrFrom.Text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
					double to = double.Parse(tbxStrTo.Text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
					if (from >= to) {
						throw new Exception("Invalid range!");
					}
					tbxStrFrom.BackColor = Color.White;
					tbxStrTo.BackColor = Color.White;
				}
				catch (Exception)
				{
					valid = false;
					tbxStrFrom.BackColor = error;
					tbxStrTo.BackColor = error;
				}
			}

			return valid;
		}

		/// <summary>
		/// Must run only after CheckValidity has passed, because it copies the range and name
		/// column text without parsing it again.
		/// </summary>
		private void CreateConfig() {

			// The list is rebuilt from scratch on each OK, so every key is written exactly once.
			configuration.Clear();

			// general config
			configuration.Add("BasicStandardizer.restandardize", cbxRestandardize.Checked.ToString());
			// Every value written is a string, so whoever reads the list must parse the numbers
			// and flags back.
			configuration.Add("BasicStandardizer.ignoreNames", cbxIgnoreNames.Checked.ToString());
			// The raw text is stored, which CheckValidity has already confirmed is a non-negative
			// integer.
			configuration.Add("BasicStandardizer.nameColumn", tbxNameColumn.Text);

			// numeric config			
			if (rdbNumNotStandardized.Checked) {
				configuration.Add("BasicStandardizer.numericMethod","None");
				// Methods without a range still write fixed default bounds, so every method key is
				// always paired with from and to keys.
				configuration.Add("BasicStandardizer.numericFrom","0.0");
				configuration.Add("BasicStandardizer.numericTo","1.0");
			} else {
				configuration.Add("BasicStandardizer.numericMethod","Standardize");
				// The text goes in as typed; NumberStyles.Float accepts surrounding spaces, so "
				// 0.5 " passes validation and is stored with the spaces.
				configuration.Add("BasicStandardizer.numericFrom",tbxNumFrom.Text);
				configuration.Add("BasicStandardizer.numericTo",tbxNumTo.Text);
			}

			// nominal config			
			if (rdbNomCount.Checked) {
				// Nominal has three options, so the final else stands for the binarize option.
				configuration.Add("BasicStandardizer.nominalMethod","Count");
				configuration.Add("BasicStandardizer.nominalFrom","0.0");
				configuration.Add("BasicStandardizer.nominalTo","1.0");
			} else if (rdbNomCountStand.Checked) {
				configuration.Add("BasicStandardizer.nominalMethod","CountStandardize");
				configuration.Add("BasicStandardizer.nominalFrom",tbxNomFrom.Text);
				configuration.Add("BasicStandardizer.nominalTo",tbxNomTo.Text);
			} else {
				configuration.Add("BasicStandardizer.nominalMethod","Binarize");
				configuration.Add("BasicStandardizer.nominalFrom","0.0");
				configuration.Add("BasicStandardizer.nominalTo","1.0");
			}

			// string config			
			if (rdbStrCount.Checked) {
				configuration.Add("BasicStandardizer.stringMethod","Count");
				configuration.Add("BasicStandardizer.stringFrom","0.0");
				configuration.Add("BasicStandardizer.stringTo","1.0");
			} else {
				configuration.Add("BasicStandardizer.stringMethod","CountStandardize");
				configuration.Add("BasicStandardizer.stringFrom",tbxStrFrom.Text);
				configuration.Add("BasicStandardizer.stringTo",tbxStrTo.Text);
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// The dialog stays open until every field passes; the configuration is built only from
			// valid input.
			if (CheckValidity()) {
				// Runs only when validation succeeds, so a rejected OK leaves the previous
				// configuration in place.
				CreateConfig();

				// The result is set before closing so that ShowDialog returns OK to the caller.
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// The configuration is left unchanged, so it still holds the result of the last
			// successful OK, if there was one.
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// One handler per tab; each toggles only its own range group box.
		/// </summary>
		private void rdbNumStandardized_CheckedChanged(object sender, EventArgs e)
		{
			// Only the range of the selected method is editable; this handler also fires when the
			// option is cleared, disabling the range again.
			gbxNumRange.Enabled = rdbNumStandardized.Checked;
		}

		private void rdbNomCountStand_CheckedChanged(object sender, EventArgs e)
		{
			gbxNomRange.Enabled = rdbNomCountStand.Checked;
		}

		private void rdbStrCountStand_CheckedChanged(object sender, EventArgs e)
		{
			gbxStrRange.Enabled = rdbStrCountStand.Checked;
		}

		/// <summary>
		/// The explicit interface member lets callers show the dialog through IConfigDialog without
		/// a reference to the form.
		/// </summary>
		DialogResult IConfigDialog.ShowDialog()
		{
			// Inside an explicit interface member, this.ShowDialog() calls Form.ShowDialog and not
			// this method, so there is no recursion.
			return this.ShowDialog();
		}

		/// <summary>
		/// One list instance is kept for the dialog's lifetime; CreateConfig clears and refills it,
		/// so a reference taken earlier sees the new values.
		/// </summary>
		private PropertyList configuration;
		/// <summary>
		/// Empty until OK succeeds; after Cancel it keeps whatever the last successful OK wrote.
		/// </summary>
		public PropertyList Configuration
		{
			// The live list is returned, not a copy, so a caller that changes it changes the
			// dialog's configuration too.
			get { return configuration; }
		}
	}
}
