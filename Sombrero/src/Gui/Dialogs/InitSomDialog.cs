/*
 * Lets the user choose a topology, a distance metric, an optional initializer, a data source and a
 * standardizer from the collections held by the BusinessManager singleton, configure the choices,
 * and hand them back as indices. The combo boxes are filled in collection order, so a combo's
 * SelectedIndex is also the index into the matching BusinessManager collection, and every handler
 * relies on that. Pressing OK runs CheckValidity, which marks each invalid box in yellow. Only
 * when all boxes pass are the selections copied into the fields behind the read-only properties
 * and the dialog closed with DialogResult.OK.
 */
namespace Sombrero.Gui.Dialogs
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Sombrero.BusinessLogic;
	using Sombrero.PlugIn.BusinessLogic.Som.Topology;
	using Sombrero.PlugIn.BusinessLogic.Distance;
	using Sombrero.PlugIn.BusinessLogic.Som.Initialization;
	using Sombrero.PlugIn.DataAccess.DataSource;
	using Sombrero.PlugIn.DataAccess.Standardization;

	/// <summary>
	/// Dialog zur Initialisierung einer SOM.
	/// </summary>
	public class InitSomDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set only by a successful OK, so after Cancel or an unconfirmed close every index stays
		/// -1; initializerIndex is also -1 when initialization was unticked.
		/// </summary>
		private int topologyIndex = -1;
		private int distanceIndex = -1;
		private int initializerIndex = -1;
		private int dataSourceIndex = -1;
		private int standardizerIndex = -1;

		private System.Windows.Forms.Button btnOk;

		private System.Windows.Forms.TabControl tabs;
		private System.Windows.Forms.TabPage tabSom;
		private System.Windows.Forms.TabPage tabDataSource;

		private System.Windows.Forms.ComboBox cbxInitializer;
		private System.Windows.Forms.CheckBox chkInitialize;
		private System.Windows.Forms.ComboBox cbxDistance;
		private System.Windows.Forms.Label lblDistance;
		private System.Windows.Forms.ComboBox cbxTopology;
		private System.Windows.Forms.Label lblTopology;
		private System.Windows.Forms.ComboBox cbxDataSource;
		private System.Windows.Forms.Label lblDataSource;
		private System.Windows.Forms.Label lblNormalizer;
		private System.Windows.Forms.Button btnConfigDataSource;
		private System.Windows.Forms.Button btnConfigInitializer;
		private System.Windows.Forms.Button btnConfigTopology;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnDataInspector;

		private System.Windows.Forms.ComboBox cbxStandardizer;
		private System.Windows.Forms.Button btnConfigStandardizer;

		private System.Windows.Forms.ToolTip toolTip;

		/// <summary>
		/// Constructor.
		/// </summary>
		public InitSomDialog()
		{
			// InitializeComponent must run first because it creates the combo boxes and wires
			// their SelectedIndexChanged handlers; the preselection in InitComboBoxes then fires
			// those handlers, which enable the config buttons that the designer left disabled.
			InitializeComponent();
			InitComboBoxes();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnOk = new System.Windows.Forms.Button();
			this.tabs = new System.Windows.Forms.TabControl();
			this.tabSom = new System.Windows.Forms.TabPage();
			this.btnConfigTopology = new System.Windows.Forms.Button();
			this.btnConfigInitializer = new System.Windows.Forms.Button();
			this.cbxInitializer = new System.Windows.Forms.ComboBox();
			this.chkInitialize = new System.Windows.Forms.CheckBox();
			this.cbxDistance = new System.Windows.Forms.ComboBox();
			this.lblDistance = new System.Windows.Forms.Label();
			this.cbxTopology = new System.Windows.Forms.ComboBox();
			this.lblTopology = new System.Windows.Forms.Label();
			this.tabDataSource = new System.Windows.Forms.TabPage();
			this.btnDataInspector = new System.Windows.Forms.Button();
			this.btnConfigStandardizer = new System.Windows.Forms.Button();
			this.btnConfigDataSource = new System.Windows.Forms.Button();
			this.cbxStandardizer = new System.Windows.Forms.ComboBox();
			this.lblNormalizer = new System.Windows.Forms.Label();
			this.cbxDataSource = new System.Windows.Forms.ComboBox();
			this.lblDataSource = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tabs.SuspendLayout();
			this.tabSom.SuspendLayout();
			this.tabDataSource.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(120, 216);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(48, 20);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// tabs
			// 
			this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.tabs.Controls.Add(this.tabSom);
			this.tabs.Controls.Add(this.tabDataSource);
			this.tabs.Location = new System.Drawing.Point(8, 8);
			this.tabs.Name = "tabs";
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(216, 200);
			this.tabs.TabIndex = 1;
			// 
			// tabSom
			// 
			this.tabSom.BackColor = System.Drawing.SystemColors.Window;
			this.tabSom.Controls.Add(this.btnConfigTopology);
			this.tabSom.Controls.Add(this.btnConfigInitializer);
			this.tabSom.Controls.Add(this.cbxInitializer);
			this.tabSom.Controls.Add(this.chkInitialize);
			this.tabSom.Controls.Add(this.cbxDistance);
			this.tabSom.Controls.Add(this.lblDistance);
			this.tabSom.Controls.Add(this.cbxTopology);
			this.tabSom.Controls.Add(this.lblTopology);
			this.tabSom.Location = new System.Drawing.Point(4, 22);
			this.tabSom.Name = "tabSom";
			this.tabSom.Size = new System.Drawing.Size(208, 174);
			this.tabSom.TabIndex = 0;
			this.tabSom.Text = "SOM";
			// 
			// btnConfigTopology
			// 
			this.btnConfigTopology.Enabled = false;
			this.btnConfigTopology.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnConfigTopology.Location = new System.Drawing.Point(176, 32);
			this.btnConfigTopology.Name = "btnConfigTopology";
			this.btnConfigTopology.Size = new System.Drawing.Size(24, 20);
			this.btnConfigTopology.TabIndex = 29;
			this.btnConfigTopology.Text = "...";
			this.toolTip.SetToolTip(this.btnConfigTopology, "Topologie konfigurieren");
			this.btnConfigTopology.Click += new System.EventHandler(this.btnConfigTopology_Click);
			// 
			// btnConfigInitializer
			// 
			this.btnConfigInitializer.Enabled = false;
			this.btnConfigInitializer.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnConfigInitializer.Location = new System.Drawing.Point(176, 128);
			this.btnConfigInitializer.Name = "btnConfigInitializer";
			this.btnConfigInitializer.Size = new System.Drawing.Size(24, 20);
			this.btnConfigInitializer.TabIndex = 28;
			this.btnConfigInitializer.Text = "...";
			this.toolTip.SetToolTip(this.btnConfigInitializer, "Initialisierer konfigurieren");
			this.btnConfigInitializer.Click += new System.EventHandler(this.btnConfigInitializer_Click);
			// 
			// cbxInitializer
			// 
			this.cbxInitializer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxInitializer.Location = new System.Drawing.Point(8, 128);
			this.cbxInitializer.Name = "cbxInitializer";
			this.cbxInitializer.Size = new System.Drawing.Size(160, 21);
			this.cbxInitializer.TabIndex = 23;
			this.cbxInitializer.SelectedIndexChanged += new System.EventHandler(this.cbxInitializer_SelectedIndexChanged);
			// 
			// chkInitialize
			// 
			this.chkInitialize.Checked = true;
			this.chkInitialize.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInitialize.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkInitialize.Location = new System.Drawing.Point(8, 104);
			this.chkInitialize.Name = "chkInitialize";
			this.chkInitialize.Size = new System.Drawing.Size(96, 20);
			this.chkInitialize.TabIndex = 22;
			this.chkInitialize.Text = "Initialisierung:";
			this.chkInitialize.CheckedChanged += new System.EventHandler(this.chkInitialize_CheckedChanged);
			// 
			// cbxDistance
			// 
			this.cbxDistance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDistance.Location = new System.Drawing.Point(8, 80);
			this.cbxDistance.Name = "cbxDistance";
			this.cbxDistance.Size = new System.Drawing.Size(160, 21);
			this.cbxDistance.TabIndex = 21;
			// 
			// lblDistance
			// 
			this.lblDistance.Location = new System.Drawing.Point(8, 56);
			this.lblDistance.Name = "lblDistance";
			this.lblDistance.Size = new System.Drawing.Size(80, 20);
			this.lblDistance.TabIndex = 20;
			this.lblDistance.Text = "Distanzmetrik:";
			this.lblDistance.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxTopology
			// 
			this.cbxTopology.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxTopology.Location = new System.Drawing.Point(8, 32);
			this.cbxTopology.Name = "cbxTopology";
			this.cbxTopology.Size = new System.Drawing.Size(160, 21);
			this.cbxTopology.TabIndex = 16;
			this.cbxTopology.SelectedIndexChanged += new System.EventHandler(this.cbxTopology_SelectedIndexChanged);
			// 
			// lblTopology
			// 
			this.lblTopology.Location = new System.Drawing.Point(8, 8);
			this.lblTopology.Name = "lblTopology";
			this.lblTopology.Size = new System.Drawing.Size(80, 20);
			this.lblTopology.TabIndex = 15;
			this.lblTopology.Text = "Topologie:";
			this.lblTopology.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tabDataSource
			// 
			this.tabDataSource.BackColor = System.Drawing.SystemColors.Window;
			this.tabDataSource.Controls.Add(this.btnDataInspector);
			this.tabDataSource.Controls.Add(this.btnConfigStandardizer);
			this.tabDataSource.Controls.Add(this.btnConfigDataSource);
			this.tabDataSource.Controls.Add(this.cbxStandardizer);
			this.tabDataSource.Controls.Add(this.lblNormalizer);
			this.tabDataSource.Controls.Add(this.cbxDataSource);
			this.tabDataSource.Controls.Add(this.lblDataSource);
			this.tabDataSource.Location = new System.Drawing.Point(4, 22);
			this.tabDataSource.Name = "tabDataSource";
			this.tabDataSource.Size = new System.Drawing.Size(208, 174);
			this.tabDataSource.TabIndex = 1;
			this.tabDataSource.Text = "Datenquelle";
			// 
			// btnDataInspector
			// 
			this.btnDataInspector.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDataInspector.Location = new System.Drawing.Point(48, 128);
			this.btnDataInspector.Name = "btnDataInspector";
			this.btnDataInspector.Size = new System.Drawing.Size(112, 20);
			this.btnDataInspector.TabIndex = 28;
			this.btnDataInspector.Text = "Daten ansehen...";
			this.btnDataInspector.Click += new System.EventHandler(this.btnDataInspector_Click);
			// 
			// btnConfigStandardizer
			// 
			this.btnConfigStandardizer.Enabled = false;
			this.btnConfigStandardizer.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnConfigStandardizer.Location = new System.Drawing.Point(176, 80);
			this.btnConfigStandardizer.Name = "btnConfigStandardizer";
			this.btnConfigStandardizer.Size = new System.Drawing.Size(24, 20);
			this.btnConfigStandardizer.TabIndex = 27;
			this.btnConfigStandardizer.Text = "...";
			this.toolTip.SetToolTip(this.btnConfigStandardizer, "Normierer konfigurieren");
			this.btnConfigStandardizer.Click += new System.EventHandler(this.btnConfigStandardizer_Click);
			// 
			// btnConfigDataSource
			// 
			this.btnConfigDataSource.Enabled = false;
			this.btnConfigDataSource.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnConfigDataSource.Location = new System.Drawing.Point(176, 32);
			this.btnConfigDataSource.Name = "btnConfigDataSource";
			this.btnConfigDataSource.Size = new System.Drawing.Size(24, 20);
			this.btnConfigDataSource.TabIndex = 26;
			this.btnConfigDataSource.Text = "...";
			this.toolTip.SetToolTip(this.btnConfigDataSource, "Datenquelle konfigurieren");
			this.btnConfigDataSource.Click += new System.EventHandler(this.btnConfigDataSource_Click);
			// 
			// cbxStandardizer
			// 
			this.cbxStandardizer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxStandardizer.Location = new System.Drawing.Point(8, 80);
			this.cbxStandardizer.Name = "cbxStandardizer";
			this.cbxStandardizer.Size = new System.Drawing.Size(160, 21);
			this.cbxStandardizer.TabIndex = 25;
			this.cbxStandardizer.SelectedIndexChanged += new System.EventHandler(this.cbxStandardizer_SelectedIndexChanged);
			// 
			// lblNormalizer
			// 
			this.lblNormalizer.Location = new System.Drawing.Point(8, 56);
			this.lblNormalizer.Name = "lblNormalizer";
			this.lblNormalizer.Size = new System.Drawing.Size(96, 20);
			this.lblNormalizer.TabIndex = 24;
			this.lblNormalizer.Text = "Normung:";
			this.lblNormalizer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxDataSource
			// 
			this.cbxDataSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDataSource.Location = new System.Drawing.Point(8, 32);
			this.cbxDataSource.Name = "cbxDataSource";
			this.cbxDataSource.Size = new System.Drawing.Size(160, 21);
			this.cbxDataSource.TabIndex = 23;
			this.cbxDataSource.SelectedIndexChanged += new System.EventHandler(this.cbxDataSource_SelectedIndexChanged);
			// 
			// lblDataSource
			// 
			this.lblDataSource.Location = new System.Drawing.Point(8, 8);
			this.lblDataSource.Name = "lblDataSource";
			this.lblDataSource.Size = new System.Drawing.Size(96, 20);
			this.lblDataSource.TabIndex = 22;
			this.lblDataSource.Text = "Datenquelle:";
			this.lblDataSource.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(176, 216);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(48, 20);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Abbr.";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// InitSomDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(234, 248);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InitSomDialog";
			this.ShowInTaskbar = false;
			this.Text = "Neue SOM anlegen...";
			this.tabs.ResumeLayout(false);
			this.tabSom.ResumeLayout(false);
			this.tabDataSource.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Legt fest, welche Topologie gewaehlt wurde (-1 = keine).
		/// </summary>
		public int TopologyIndex
		{
			// Meaningful only after ShowDialog returned DialogResult.OK; otherwise still -1.
			get { return topologyIndex; }
		}

		/// <summary>
		/// Legt fest, was fuer eine Distanz gewaehlt wurde (-1 = keine).
		/// </summary>
		public int DistanceIndex
		{
			get { return distanceIndex; }
		}

		/// <summary>
		/// Legt fest, welcher Initialisierer gewaehlt wurde (-1 = keiner).
		/// </summary>
		public int InitializerIndex
		{
			get { return initializerIndex; }
		}

		/// <summary>
		/// Legt fest, welche Datenquelle gewaehlt wurde (-1 = keine).
		/// </summary>
		public int DataSourceIndex
		{
			get { return dataSourceIndex; }
		}

		/// <summary>
		/// Legt fest, welcher Normierer gewaehlt wurde (-1 = keiner).
		/// </summary>
		public int StandardizerIndex
		{
			get { return standardizerIndex; }
		}


		// ueberprueft eingegebene Daten
		private bool CheckValidity()
		{
            // Every section runs without an early return, so one press of OK colors all invalid
            // boxes at once instead of only the first.
            bool check = true;

			BusinessManager bizman = BusinessManager.Instance;
			// Light yellow marks a box as invalid; a passing box is reset to white so a marking
			// from an earlier OK press disappears once it is corrected.
			Color invalidColor = Color.FromArgb(255, 255, 127);

			// Topologie
			if (cbxTopology.SelectedIndex < 0)
			{
				cbxTopology.BackColor = invalidColor;
				check = false;
			}
			else
			{
				// Valid because InitComboBoxes added the names in the order of bizman.Topologies.
				TopologyBase topology = bizman.Topologies[cbxTopology.SelectedIndex];
				// A configurable component fails until it has been configured through its "..."
				// button; a non-configurable one passes as soon as it is selected.
				if (topology.IsConfigurable && !topology.IsConfigured)
				{
					cbxTopology.BackColor = invalidColor;
					check = false;
				}
				else
				{
					cbxTopology.BackColor = Color.White;
				}
			}

			// Distanz
			if (cbxDistance.SelectedIndex < 0)
			{
				// Distances have no configuration state, so any selection passes.
				cbxDistance.BackColor = invalidColor;
				check = false;
			}
			else
			{
				cbxDistance.BackColor = Color.White;
			}

			// Initialisierer
			if (chkInitialize.Checked)
			{
				// With the checkbox cleared the initializer is not checked at all and its box
				// keeps whatever color it had.
				if (cbxInitializer.SelectedIndex < 0)
				{
					cbxInitializer.BackColor = invalidColor;
					check = false;
				}
				else
				{
					InitializerBase initializer = bizman.Initializers[cbxInitializer.SelectedIndex];
					if (initializer.IsConfigurable && !initializer.IsConfigured)
					{
						cbxInitializer.BackColor = invalidColor;
						check = false;
					}
					else
					{
						cbxInitializer.BackColor = Color.White;
					}
				}
			}

			// Datenquelle
			if (cbxDataSource.SelectedIndex < 0)
			{
				cbxDataSource.BackColor = invalidColor;
				check = false;
			}
			else
			{
				DataSourceBase dataSource = bizman.DataSources[cbxDataSource.SelectedIndex];
				if (dataSource.IsConfigurable && !dataSource.IsConfigured)
				{
					cbxDataSource.BackColor = invalidColor;
					check = false;
				}
				else
				{
					cbxDataSource.BackColor = Color.White;
				}
			}

			// Normalisierer
			if (cbxStandardizer.SelectedIndex < 0)
			{
				cbxStandardizer.BackColor = invalidColor;
				check = false;
			}
			else
			{
				StandardizerBase standardizer = bizman.Standardizers[cbxStandardizer.SelectedIndex];
				if (standardizer.IsConfigurable && !standardizer.IsConfigured)
				{
					cbxStandardizer.BackColor = invalidColor;
					check = false;
				}
				else
				{
					cbxStandardizer.BackColor = Color.White;
				}
			}

			return check;
		}


		// fuellen die Combo-Boxen
		private void InitComboBoxes()
		{
			// Each list is filled in collection order, which gives the index mapping that
			// CheckValidity, btnOk_Click and all handlers depend on.
			BusinessManager bizman = BusinessManager.Instance;

			foreach (TopologyBase topology in bizman.Topologies)
			{
				cbxTopology.Items.Add(topology.Name);
			}
			foreach (Sombrero.PlugIn.BusinessLogic.Distance.DistanceBase distance in bizman.Distances)
			{
				cbxDistance.Items.Add(distance.Name);
			}
			foreach (InitializerBase initializer in bizman.Initializers)
			{
				cbxInitializer.Items.Add(initializer.Name);
			}
			foreach (DataSourceBase dataSource in bizman.DataSources)
			{
				cbxDataSource.Items.Add(dataSource.Name);
			}
			foreach (StandardizerBase standardizer in bizman.Standardizers)
			{
				cbxStandardizer.Items.Add(standardizer.Name);
			}

			// An empty collection leaves SelectedIndex at -1, which CheckValidity later rejects; a
			// non-empty one preselects entry 0 and fires the matching handler.
			if (cbxTopology.Items.Count > 0) cbxTopology.SelectedIndex = 0;
			if (cbxDistance.Items.Count > 0) cbxDistance.SelectedIndex = 0;
			if (cbxInitializer.Items.Count > 0) cbxInitializer.SelectedIndex = 0;
			if (cbxDataSource.Items.Count > 0) cbxDataSource.SelectedIndex = 0;
			if (cbxStandardizer.Items.Count > 0) cbxStandardizer.SelectedIndex = 0;
		}


		// Action: OK wird geklickt
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// ueberprueft den eingegebenen Daten. Nur wenn alles OK ist, darf man fortfahren.
			if (CheckValidity())
			{
				// The combo indices are copied only after validation has passed, so the properties
				// never expose an unvalidated choice.
				this.topologyIndex = cbxTopology.SelectedIndex;
				this.distanceIndex = cbxDistance.SelectedIndex;
				this.dataSourceIndex = cbxDataSource.SelectedIndex;
				this.standardizerIndex = cbxStandardizer.SelectedIndex;

				// An unticked checkbox yields -1 whatever the initializer combo shows, which tells
				// the caller to skip initialization.
				if (chkInitialize.Checked) this.initializerIndex = cbxInitializer.SelectedIndex;
				else this.initializerIndex = -1;

				// Setting DialogResult before Close is what makes the caller's ShowDialog return
				// OK.
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}


		// Action: Cancel wird geklickt
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// btnCancel also has DialogResult.Cancel from the designer and is the form's
			// CancelButton, so Esc ends the dialog the same way.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	
		
		// Action: Initialisierungs-Checkbox wird verändert
		private void chkInitialize_CheckedChanged(object sender, System.EventArgs e)
		{
			// Ticking restores the config button state for the current initializer; unticking
			// disables both the combo and its button.
			if (chkInitialize.Checked)
			{
				cbxInitializer.Enabled = true;

				// Configure-Button aktualisieren
				if (cbxInitializer.Items.Count > 0)
				{
					// The Count guard is needed because an empty list leaves SelectedIndex at -1;
					// with items, entry 0 was preselected and a DropDownList cannot be cleared by
					// the user.
					BusinessManager bizman = BusinessManager.Instance;
					InitializerBase initializer = bizman.Initializers[cbxInitializer.SelectedIndex];
					btnConfigInitializer.Enabled = initializer.IsConfigurable;
				}
			}
			else
			{
				cbxInitializer.Enabled = false;
				btnConfigInitializer.Enabled = false;
			}
		}

		
		// Actions: Auswahl geaendert, Configure-Buttons aktualisieren
		private void cbxTopology_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Enables the "..." button only when the newly selected topology reports
			// IsConfigurable; the other handlers below do the same for their own combo and
			// collection.
			BusinessManager bizman = BusinessManager.Instance;
			TopologyBase topology = bizman.Topologies[cbxTopology.SelectedIndex];
			btnConfigTopology.Enabled = topology.IsConfigurable;
		}

		private void cbxInitializer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BusinessManager bizman = BusinessManager.Instance;
			InitializerBase initializer = bizman.Initializers[cbxInitializer.SelectedIndex];
			btnConfigInitializer.Enabled = initializer.IsConfigurable;
		}

		private void cbxDataSource_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BusinessManager bizman = BusinessManager.Instance;
			DataSourceBase dataSource = bizman.DataSources[cbxDataSource.SelectedIndex];
			btnConfigDataSource.Enabled = dataSource.IsConfigurable;
		}

		private void cbxStandardizer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BusinessManager bizman = BusinessManager.Instance;
			StandardizerBase standardizer = bizman.Standardizers[cbxStandardizer.SelectedIndex];
			btnConfigStandardizer.Enabled = standardizer.IsConfigurable;
		}


		// Actions: Configure-Buttons werden gedrueckt
		private void btnConfigTopology_Click(object sender, System.EventArgs e)
		{
			// Runs the selected component's own Configure; CheckValidity later reads that
			// component's IsConfigured flag, so OK is refused until this has succeeded for
			// configurable components.
			BusinessManager bizman = BusinessManager.Instance;
			TopologyBase topology = bizman.Topologies[cbxTopology.SelectedIndex];
			topology.Configure();
		}

		private void btnConfigInitializer_Click(object sender, System.EventArgs e)
		{
			BusinessManager bizman = BusinessManager.Instance;
			InitializerBase initializer = bizman.Initializers[cbxInitializer.SelectedIndex];
			initializer.Configure();
		}

		private void btnConfigDataSource_Click(object sender, System.EventArgs e)
		{
			BusinessManager bizman = BusinessManager.Instance;
			DataSourceBase dataSource = bizman.DataSources[cbxDataSource.SelectedIndex];
			dataSource.Configure();
		}

		private void btnConfigStandardizer_Click(object sender, System.EventArgs e)
		{
			BusinessManager bizman = BusinessManager.Instance;
			StandardizerBase standardizer = bizman.Standardizers[cbxStandardizer.SelectedIndex];
			standardizer.Configure();
		}
		
		
		private void btnDataInspector_Click(object sender, System.EventArgs e)
		{
			// The data source is handed over only if one is selected and configured; otherwise the
			// inspector gets null.
			BusinessManager bizman = BusinessManager.Instance;
			DataSourceBase dataSource = null;
            if (cbxDataSource.SelectedIndex >= 0 && bizman.DataSources[cbxDataSource.SelectedIndex].IsConfigured)
			{
				dataSource = bizman.DataSources[cbxDataSource.SelectedIndex];
			}

			StandardizerBase standardizer = null;
			// A standardizer is used only together with a data source, and it is initialized with
			// that source before the inspector is built.
			if (dataSource != null && cbxStandardizer.SelectedIndex >= 0 
                && bizman.Standardizers[cbxStandardizer.SelectedIndex].IsConfigured)
			{
				standardizer = bizman.Standardizers[cbxStandardizer.SelectedIndex];
				standardizer.Initialize(dataSource);
			}

			// Either argument may be null; ShowDialog blocks until the inspector closes, and a
			// form shown with ShowDialog is not disposed on close, so Dispose is called
			// explicitly.
			DataInspector inspector = new DataInspector(dataSource, standardizer);
			inspector.ShowDialog();
			inspector.Dispose();
		}
	}
}
