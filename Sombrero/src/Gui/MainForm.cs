/*
 * Hosts the application as an MDI window with a menu, two floating dialogs for learning parameters
 * and training control, and one View menu item for each visualization. Creating a map
 * (itemNew_Click) or opening one (OpenSom) stops the trainer, builds the SOM through
 * BusinessManager and hands it to ShowSom. ShowSom resets the visualizations and enables training
 * and saving. The visualizations table, which maps menu items to controls, is shared by all
 * handlers, and the VisibleChanged handlers keep each item's check mark equal to its window's
 * visibility. SaveSom and OpenSom store a map as XML: plug-in ids and settings, the input
 * dimension and every neuron's weights.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Sombrero.BusinessLogic;
using Sombrero.BusinessLogic.Learning;
using Sombrero.Gui;
using Sombrero.Gui.Dialogs;
using Sombrero.PlugIn;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Distance;
using Sombrero.PlugIn.BusinessLogic.Som.Initialization;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.Gui;

namespace Sombrero.Gui
{
    /// <summary>
    /// Zusammenfassung für MainForm.
    /// </summary>
    public class MainForm : Form
    {
        #region Felder
        /// <summary>
        /// Singleton that holds the current map, data source, standardizer, learning parameters and
        /// snapshots, and that is read and written by the handlers below.
        /// </summary>
        private Sombrero.BusinessLogic.ApplicationContext  context;
        /// <summary>
        /// Keys are the View menu items and values are their VisualizationBase controls. The table
        /// is filled once in InitVisualizations. Items are looked up directly by key, but controls
        /// only by scanning every entry.
        /// </summary>
        private Hashtable           visualizations;
        private System.Windows.Forms.MainMenu   menuMain;
        private System.Windows.Forms.MenuItem   itemExit;
        private System.Windows.Forms.MenuItem   itemView;
        private System.Windows.Forms.MenuItem   itemHelp;
        private System.Windows.Forms.MenuItem   itemAbout;
        private System.Windows.Forms.StatusBar  statusBar;
        private System.Windows.Forms.MenuItem   itemSom;
        private System.Windows.Forms.MenuItem   itemNew;
        private System.Windows.Forms.MenuItem   itemOpen;
        private System.Windows.Forms.MenuItem   itemSave;
        private System.Windows.Forms.MenuItem   itemSeparator1;
        private System.Windows.Forms.MenuItem   itemSeparator2;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuItem   itemDataInspector;
        private System.Windows.Forms.MenuItem   itemLearnParams;
        private System.Windows.Forms.MenuItem   itemSeparator3;
        private System.Windows.Forms.MenuItem   itemLearnControl;
        private System.Windows.Forms.MenuItem   itemSeparator5;
        /// <summary>
        /// dlgInitSom is shown modally on each "Neu..." click, while the other two dialogs are MDI
        /// children that stay open and are toggled through the View menu.
        /// </summary>
        private InitSomDialog       dlgInitSom;
        private LearnParamDialog    dlgLearnParams;
        private TrainingDialog      dlgTraining;
        /// <summary>
        /// Elementnamen der Plug-ins in einer Kartendatei: Topologie, Distanz, Datenquelle,
        /// Normierer.
        /// </summary>
        private static readonly string[] plugInTags = { "Topology", "Distance", "DataSource",
            "Standardizer" };
        #endregion
        #region Konstruktor
        public MainForm()
        {
            // The context and table must exist before InitVisualizations fills the table and
            // before InitDialogs writes the initial learning parameters into the context.
            context         = Sombrero.BusinessLogic.ApplicationContext.Instance;
            visualizations  = new Hashtable();
            //
            // Erforderlich für die Windows Form-Designerunterstützung
            //
            InitializeComponent();
            // InitializeComponent has to run first: it sets IsMdiContainer, which WinForms
            // requires before MdiParent can be assigned, and it creates itemView, which receives
            // the visualization items.
            InitDialogs();
            InitVisualizations();
            // add event handler for trained steps
            Trainer trainer = BusinessManager.Instance.Trainer;
            // Every completed training step pushes its snapshot to the visualizations that are
            // currently checked.
            trainer.StepComplete    += new TrainingEventHandler(trainer_StepComplete);
        }
        #endregion
        #region Methoden
		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit Dispose call, not when called
			// from a finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components          = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new 
                System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuMain            = new System.Windows.Forms.MainMenu(components);
            this.itemSom             = new System.Windows.Forms.MenuItem();
            this.itemNew             = new System.Windows.Forms.MenuItem();
            this.itemSeparator1      = new System.Windows.Forms.MenuItem();
            this.itemOpen            = new System.Windows.Forms.MenuItem();
            this.itemSave            = new System.Windows.Forms.MenuItem();
            this.itemSeparator2      = new System.Windows.Forms.MenuItem();
            this.itemExit            = new System.Windows.Forms.MenuItem();
            this.itemView            = new System.Windows.Forms.MenuItem();
            this.itemDataInspector   = new System.Windows.Forms.MenuItem();
            this.itemSeparator3      = new System.Windows.Forms.MenuItem();
            this.itemLearnControl    = new System.Windows.Forms.MenuItem();
            this.itemLearnParams     = new System.Windows.Forms.MenuItem();
            this.itemSeparator5      = new System.Windows.Forms.MenuItem();
            this.itemHelp            = new System.Windows.Forms.MenuItem();
            this.itemAbout           = new System.Windows.Forms.MenuItem();
            this.statusBar           = new System.Windows.Forms.StatusBar();
            this.SuspendLayout();
            // 
            // menuMain
            // 
            this.menuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                {this.itemSom,
                    this.itemView,
                    this.itemHelp});
            // 
            // itemSom
            // 
            this.itemSom.Index       = 0;
            this.itemSom.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                {this.itemNew,
                    this.itemSeparator1,
                    this.itemOpen,
                    this.itemSave,
                    this.itemSeparator2,
                    this.itemExit});
            this.itemSom.Text        = "SOM";
            // 
            // itemNew
            // 
            this.itemNew.Index       = 0;
            this.itemNew.Text        = "Neu...";
            this.itemNew.Click      +=
                new System.EventHandler(this.itemNew_Click);
            // 
            // itemSeparator1
            // 
            this.itemSeparator1.Index = 1;
            this.itemSeparator1.Text  = "-";
            // 
            // itemOpen
            // 
            this.itemOpen.Index       = 2;
            this.itemOpen.Text        = "Öffnen...";
            this.itemOpen.Click      +=
                new System.EventHandler(this.itemOpen_Click);
            // 
            // itemSave
            // 
            this.itemSave.Enabled     = false;
            this.itemSave.Index       = 3;
            this.itemSave.Text        = "Speichern...";
            this.itemSave.Click      +=
                new System.EventHandler(this.itemSave_Click);
            // 
            // itemSeparator2
            // 
            this.itemSeparator2.Index = 4;
            this.itemSeparator2.Text  = "-";
            // 
            // itemExit
            // 
            this.itemExit.Index       = 5;
            this.itemExit.Text        = "Beenden";
            this.itemExit.Click      +=
                new System.EventHandler(this.itemExit_Click);
            // 
            // itemView
            // 
            this.itemView.Index       = 1;
            this.itemView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                {this.itemDataInspector,
                    this.itemSeparator3,
                    this.itemLearnControl,
                    this.itemLearnParams,
                    this.itemSeparator5});
            this.itemView.Text        = "Ansicht";
            // 
            // itemDataInspector
            // 
            this.itemDataInspector.Index       = 0;
            this.itemDataInspector.Text        = "Data Inspector...";
            this.itemDataInspector.Click      +=
                new System.EventHandler(this.itemDataInspector_Click);
            // 
            // itemSeparator3
            // 
            this.itemSeparator3.Index = 1;
            this.itemSeparator3.Text  = "-";
            // 
            // itemLearnControl
            // 
            this.itemLearnControl.Checked = true;
            this.itemLearnControl.Index       = 2;
            this.itemLearnControl.Text        = "Trainer";
            this.itemLearnControl.Click      +=
                new System.EventHandler(this.itemLearnControl_Click);
            // 
            // itemLearnParams
            // 
            this.itemLearnParams.Checked      = true;
            this.itemLearnParams.Index        = 3;
            this.itemLearnParams.Text         = "Lernparameter";
            this.itemLearnParams.Click       +=
                new System.EventHandler(this.itemLearnParams_Click);
            // 
            // itemSeparator5
            // 
            this.itemSeparator5.Index = 4;
            this.itemSeparator5.Text  = "-";
            // 
            // itemHelp
            // 
            this.itemHelp.Index		  = 2;
            this.itemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] 
                {this.itemAbout});
            this.itemHelp.Text		  = "?";
            // 
            // itemAbout
            // 
            this.itemAbout.Index      = 0;
            this.itemAbout.Text       = "Info...";
            this.itemAbout.Click     +=
                new System.EventHandler(this.itemAbout_Click);
            // 
            // statusBar
            // 
            this.statusBar.ImeMode    = System.Windows.Forms.ImeMode.NoControl;
            this.statusBar.Location   = new System.Drawing.Point(0, 424);
            this.statusBar.Name       = "statusBar";
            this.statusBar.Size       = new System.Drawing.Size(632, 22);
            this.statusBar.TabIndex   = 1;
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize    = new System.Drawing.Size(5, 13);
            this.ClientSize           = new System.Drawing.Size(632, 446);
            this.Controls.Add(this.statusBar);
            this.DoubleBuffered       = true;
            this.Icon                 =
                ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer       = true;
            this.Menu                 = this.menuMain;
            this.Name                 = "MainForm";
            this.Text                 = "Sombrero";
            this.WindowState          = System.Windows.Forms.FormWindowState.Maximized;
            this.Closed              +=
                new System.EventHandler(this.MainForm_Closed);
            this.Closing             +=
                new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load                +=
                new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }
		#endregion
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
		[STAThread]
		static void Main() 
		{
            Application.EnableVisualStyles();
            // Blocks until the main form closes.
            Application.Run(new MainForm());
		}
        /// <summary>
        /// MainForm wurde geladen.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Docks the learning parameter dialog 10 px from the right edge and the training
            // dialog to its left with a 7 px gap (17 − 10). For example, with width 632, a 200 px
            // parameter dialog and a 150 px training dialog, the x values are 422 and 632 − 200 −
            // 150 − 17 = 265.
            dlgLearnParams.Location   = new Point(ClientSize.Width - dlgLearnParams.Width - 10, 5);
            dlgLearnParams.Show();
            dlgTraining.Location      = new Point(ClientSize.Width - dlgLearnParams.Width
                - dlgTraining.Width - 17, 5);
            dlgTraining.Show();
        }
        /// <summary>
        /// MainForm wird geschlossen.
        /// </summary>
        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            // Closes the floating dialogs and every visualization, and Terminate is called on each
            // visualization, before closing is allowed to continue.
            dlgTraining.Close();
            dlgLearnParams.Close();
            foreach (VisualizationBase control in visualizations.Values)
            {
                control.Close();
                control.Terminate();
            }
            e.Cancel = false;
        }
        /// <summary>
        /// MainForm wurde geschlossen.
        /// </summary>
        private void MainForm_Closed(object sender, EventArgs e)
        {
            // Once the window is gone, the threads kept by the context are aborted so the process
            // can exit.
            context.AbortAllThreads();
        }
        #endregion
        #region EventHandler

        /// <summary>
        /// Neue Karte wird erzeugt.
        /// </summary>
        private void itemNew_Click(object sender, EventArgs e)
        {
            // Any result other than OK leaves the current map and training untouched.
            if (dlgInitSom.ShowDialog() != DialogResult.OK)
            {
                // Dialog wurde nicht mit OK abgeschlossen
                return;
            }
            // quelle und standardisierer instanzieren
            BusinessManager businessManager = BusinessManager.Instance;
            // The running training is stopped before the plug-ins and map are replaced.
            businessManager.Trainer.Stop();
            // Each index chosen in the dialog selects the plug-in at that position in
            // BusinessManager's matching list.
            ITopology           topology    = businessManager.Topologies[
                dlgInitSom.TopologyIndex];
            IDistanceMetric     metric      = businessManager.Distances[
                dlgInitSom.DistanceIndex];
            IDataSource         source      = businessManager.DataSources[
                dlgInitSom.DataSourceIndex];
            IStandardizer       standardizer = businessManager.Standardizers[
                dlgInitSom.StandardizerIndex];
            ISom                som;
            // A negative initializer index means none was chosen, so the CreateSom overload
            // without an initializer is used.
            if (dlgInitSom.InitializerIndex < 0)
            {
                som         = businessManager.CreateSom(topology, metric,
                                                            source, standardizer);
            }
            else
            {
                IInitializer        initializer = businessManager.Initializers[
                    dlgInitSom.InitializerIndex];
                som         = businessManager.CreateSom(topology, metric,
                                                            source, standardizer,
                                                            initializer);
            }
            // Connects the new map to the visualizations and enables the training buttons and
            // Save.
            ShowSom(som, source);
        }
        /// <summary>
        /// Karte wird geöffnet.
        /// </summary>
        private void itemOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg  = new OpenFileDialog();
            dlg.Filter          = "SOM-Karte|*.som";
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // OpenSom throws on any read, format or plug-in error before the map is replaced,
                // so the message box is the only effect.
                OpenSom(dlg.FileName);
            }
            catch (Exception ex)
            {
                // Die aktuelle Karte bleibt erhalten.
                MessageBox.Show(this, "Die Karte konnte nicht geöffnet werden:\n" + ex.Message,
                    "Öffnen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Karte wird gespeichert.
        /// </summary>
        private void itemSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg  = new SaveFileDialog();
            dlg.Filter          = "SOM-Karte|*.som";
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            try
            {
                // Any exception from building or writing the XML is reported, and the map itself
                // is left unchanged.
                SaveSom(dlg.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Die Karte konnte nicht gespeichert werden:\n" + ex.Message,
                    "Speichern", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Anwendung wird beendet.
        /// </summary>
        private void itemExit_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Data Inspector starten.
        /// </summary>
        private void itemDataInspector_Click(object sender, EventArgs e)
        {
            IDataSource source          = context.DataSource;
            IStandardizer standardizer  = context.Standardizer;
            // Works on whatever data source and standardizer the context currently holds.
            DataInspector dlg           = new DataInspector(source, standardizer);
            dlg.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is released here.
            dlg.Dispose();
        }
        /// <summary>
        /// Lernparameterdialog (de)aktivieren.
        /// </summary>
        private void itemLearnParams_Click(object sender, EventArgs e)
        {
            // Checked mirrors the dialog's visibility, so a click flips it. The check mark itself
            // is updated by dlgLearnParams_VisibleChanged, not here.
            if (itemLearnParams.Checked)
            {
                dlgLearnParams.Hide();
            }
            else
            {
                // Same position as set in MainForm_Load, so a reopened dialog returns to its
                // docked place.
                dlgLearnParams.Location
                                    = new Point(ClientSize.Width
                    - dlgLearnParams.Width - 10, 5);
                dlgLearnParams.Show();
            }
        }
        /// <summary>
        /// Steuerelement zur Lernkontrolle (de)aktivieren.
        /// </summary>
        private void itemLearnControl_Click(object sender, EventArgs e)
        {
            if (itemLearnControl.Checked)
            {
                dlgTraining.Hide();
            }
            else
            {
                // The x offset uses the parameter dialog's width even when that dialog is hidden,
                // so both dialogs keep fixed slots.
                dlgTraining.Location
                                    = new Point(ClientSize.Width
                    - dlgLearnParams.Width - dlgTraining.Width - 17, 5);
                dlgTraining.Show();
            }
        }
        /// <summary>
        /// Eine Visualisierung (de)aktivieren.
        /// </summary>
        private void itemVisualization_Click(object sender, EventArgs e)
        {
            MenuItem            item        = (MenuItem)sender;
            // The clicked item is the key of its visualization in the table.
            VisualizationBase   content     = (VisualizationBase)visualizations[item];
            if (item.Checked)
            {
                content.Hide();
            }
            else
            {
                content.Show();
                // A newly shown view is drawn at once from the current snapshot. If there is none
                // yet, it waits for the next training step.
                ISnapShot snapShot = context.GetSnapShot();
                if (snapShot != null)
                {
                    content.Refresh();
                    content.Update(snapShot);
                    content.DrawDisplay();
                }
            }
        }
        /// <summary>
        /// Dialog "Info..." anzeigen.
        /// </summary>
        private void itemAbout_Click(object sender, EventArgs e)
        {
            AboutBox info     = new AboutBox();
            info.ShowDialog();
            // Released explicitly because a modally shown form is not disposed on close.
            info.Dispose();
        }
        /// <summary>
        /// Sichtbarkeit des Lernparameter Dialoges hat sich geändert.
        /// </summary>
        private void dlgLearnParams_VisibleChanged(object sender,
            EventArgs e)
        {
            // Keeps the menu check in step with visibility, including when the dialog is closed by
            // its own controls.
            itemLearnParams.Checked     = dlgLearnParams.Visible;
        }
        /// <summary>
        /// Lernparameter wurden für Übernahme aktiviert.
        /// </summary>
        private void dlgLearnParams_LearnParamsApplied(object sender,
            EventArgs e)
        {
            // den (aus dem Dialog überprüften) Wert übernehmen
            if (dlgLearnParams.IsValid)
            {
                // Invalid input leaves the previous learning parameters in the context.
                context.LearnParams     = dlgLearnParams.LearnParams;
            }
        }
        /// <summary>
        /// Sichtbarkeit des Steuerelementes zur Lernkontrolle hat sich geändert.
        /// </summary>
        private void dlgTraining_VisibleChanged(object sender,
            EventArgs e)
        {
            // Keeps the "Trainer" menu check in step with the training dialog's visibility.
            itemLearnControl.Checked    = dlgTraining.Visible;
        }
        /// <summary>
        /// Sichtbarkeit einer Visualisierung hat sich geändert.
        /// </summary>
        private void visualization_VisibleChanged(object sender, EventArgs e)
        {
            // Finds the menu item by scanning all entries for the control. A control that is not
            // in the table is ignored.
            VisualizationBase   control = (VisualizationBase)sender;
            MenuItem            item    = null;
            foreach (DictionaryEntry entry in visualizations)
            {
                if ((VisualizationBase)entry.Value == control)
                {
                    item    = (MenuItem)entry.Key;
                }
            }
            if (item == null)
            {
                return;
            }
            item.Checked                = control.Visible;
        }
        /// <summary>
        /// Ein Trainingsschritt wurde durchgeführt
        /// </summary>
        private void trainer_StepComplete(object sender, TrainingEventArgs e)
        {
            // Only visualizations whose item is checked, and therefore visible, are updated on
            // each step, so hidden views are skipped.
            foreach (DictionaryEntry entry in visualizations)
            {
                MenuItem            item    = entry.Key as MenuItem;
                IVisualization      ctrl    = entry.Value as IVisualization;
                if (item.Checked)
                {
                    ctrl.Update(e.SnapShot);
                }
            }
        }
        #endregion
        #region Hilfsmethoden
        /// <summary>
        /// Setzt die Visualisierungen auf eine neue oder geöffnete Karte zurück und gibt das
        /// Training frei.
        /// </summary>
        private void ShowSom(ISom som, IDataSource source)
        {
            // Captures the map's shape once so that every visualization decides IsSupported
            // against the same values.
            VisualizationInfo   info        = new VisualizationInfo(som, source);
            // loop through all visualization menu items
            foreach (DictionaryEntry entry in visualizations)
            {
                MenuItem             item    = (MenuItem)entry.Key;
                VisualizationBase    ctrl    = (VisualizationBase)entry.Value;
                // Every visualization is reset. Supported ones become selectable and are redrawn
                // if shown. Unsupported ones are disabled and hidden, and their VisibleChanged
                // handler then clears the check mark.
                ctrl.Reset();
                if (ctrl.IsSupported(info))
                {
                    // available and enabled
                    item.Enabled    = true;
                    if (item.Checked)
                    {
                        ISnapShot snapShot = context.GetSnapShot();
                        if (snapShot != null)
                        {
                            ctrl.Refresh();
                            ctrl.Update(snapShot);
                            ctrl.DrawDisplay();
                        }
                    }
                }
                else
                {
                    item.Enabled    = false;
                    if (item.Checked)
                    {
                        ctrl.Hide();
                    }
                }
            }
            // Training and saving stay off until the first map has been created or opened.
            dlgTraining.EnableButtons();
            itemSave.Enabled    = true;
        }
        /// <summary>
        /// Schreibt die aktuelle Karte als XML in eine Datei: die Plug-ins mit Id und
        /// Einstellungen, die Eingabedimension und die Gewichte jedes Neurons.
        /// </summary>
        internal void SaveSom(string fileName)
        {
            ISom        som         = context.Som;
            // The order must match plugInTags: topology, distance, data source, standardizer.
            // OpenSom relies on the same positions.
            IPlugIn[]   plugIns     = { (IPlugIn)som.Topology, (IPlugIn)som.Distance,
                (IPlugIn)context.DataSource, (IPlugIn)context.Standardizer };
            XmlDocument doc         = new XmlDocument();
            XmlElement  root        = doc.CreateElement("Som");
            // The invariant culture keeps the file readable in any locale.
            root.SetAttribute("Dimension",
                som.NumInputNeurons.ToString(CultureInfo.InvariantCulture));
            doc.AppendChild(root);
            for (int i = 0; i < plugIns.Length; i++)
            {
                XmlElement      element         = doc.CreateElement(plugInTags[i]);
                element.SetAttribute("Id", plugIns[i].Id);
                // Plug-ins that are not configurable, or that return no configuration, are written
                // with their Id only.
                IConfigurable   configurable    = plugIns[i] as IConfigurable;
                // Ohne Einstellungen (z.B. die benutzerdefinierte Tabelle) wird nur die Id
                // geschrieben.
                PropertyList    configuration   = configurable == null ? null
                    : configurable.GetConfiguration();
                if (configuration != null)
                {
                    foreach (DictionaryEntry entry in configuration)
                    {
                        XmlElement property = doc.CreateElement("Property");
                        // Keys and values are cast to string, so a non-string entry throws
                        // InvalidCastException and nothing is saved.
                        property.SetAttribute("Key", (string)entry.Key);
                        property.SetAttribute("Value", (string)entry.Value);
                        element.AppendChild(property);
                    }
                }
                root.AppendChild(element);
            }
            // One Neuron element per neuron, in index order, each holding its weights separated by
            // single spaces.
            for (int n = 0; n < som.NumNeurons; n++)
            {
                string[]    weights = new string[som.NumInputNeurons];
                for (int w = 0; w < weights.Length; w++)
                {
                    // The round-trip format "R" lets Double.Parse in OpenSom rebuild the exact
                    // same double.
                    weights[w]      = som[n, w].ToString("R", CultureInfo.InvariantCulture);
                }
                XmlElement  neuron  = doc.CreateElement("Neuron");
                neuron.InnerText    = String.Join(" ", weights);
                root.AppendChild(neuron);
            }
            doc.Save(fileName);
        }
        /// <summary>
        /// Liest eine mit SaveSom geschriebene Karte und macht sie zur aktuellen Karte. Bei einem
        /// Fehler wird eine Ausnahme geworfen und die aktuelle Karte bleibt erhalten.
        /// </summary>
        internal void OpenSom(string fileName)
        {
            // Die Datei wird ganz gelesen, bevor sich etwas ändert.
            XmlDocument     doc             = new XmlDocument();
            // The whole file is parsed and checked before any state changes. Errors up to the
            // trainer stop leave everything as it was.
            doc.Load(fileName);
            XmlElement      root            = doc.DocumentElement;
            BusinessManager businessManager = BusinessManager.Instance;
            // The list order matches plugInTags, so index i pairs each XML element with the list
            // to search.
            IPlugIn[][]     lists           = { businessManager.Topologies,
                businessManager.Distances, businessManager.DataSources,
                businessManager.Standardizers };
            IPlugIn[]       plugIns         = new IPlugIn[lists.Length];
            PropertyList[]  configurations  = new PropertyList[lists.Length];
            for (int i = 0; i < lists.Length; i++)
            {
                // The indexer returns the first child element with that name. Any later duplicates
                // are ignored.
                XmlElement  element = root[plugInTags[i]];
                if (element == null)
                {
                    throw new FormatException("Element " + plugInTags[i] + " fehlt.");
                }
                string      id      = element.GetAttribute("Id");
                // The loop does not stop at a match, so if two plug-ins share an id, the last one
                // wins.
                foreach (IPlugIn plugIn in lists[i])
                {
                    if (plugIn.Id == id)
                    {
                        plugIns[i]  = plugIn;
                    }
                }
                if (plugIns[i] == null)
                {
                    throw new FormatException("Unbekanntes Plug-in: " + id);
                }
                configurations[i]   = new PropertyList();
                // GetElementsByTagName searches all descendants of the plug-in element, not only
                // its direct children.
                foreach (XmlElement property in element.GetElementsByTagName("Property"))
                {
                    configurations[i].Add(property.GetAttribute("Key"),
                        property.GetAttribute("Value"));
                }
            }
            // A missing Dimension attribute yields an empty string, which makes Int32.Parse throw
            // FormatException.
            int             dim             = Int32.Parse(root.GetAttribute("Dimension"),
                CultureInfo.InvariantCulture);
            // Neurons are taken in document order, so their position in the file becomes their
            // index in the map.
            XmlNodeList     neurons         = root.GetElementsByTagName("Neuron");
            double[][]      weights         = new double[neurons.Count][];
            for (int n = 0; n < weights.Length; n++)
            {
                // The split is on single spaces, so dim 3 with "0.5 1 -2" gives three values. A
                // doubled space adds an empty entry and fails the count check.
                string[]    values  = neurons[n].InnerText.Split(' ');
                if (values.Length != dim)
                {
                    throw new FormatException("Neuron " + n + " hat nicht " + dim + " Gewichte.");
                }
                weights[n]          = new double[dim];
                for (int w = 0; w < dim; w++)
                {
                    weights[n][w]   = Double.Parse(values[w], CultureInfo.InvariantCulture);
                }
            }
            // Positions follow plugInTags. A standardizer that is not a StandardizerBase throws
            // InvalidCastException here, before anything has changed.
            ITopology           topology        = (ITopology)plugIns[0];
            IDataSource         source          = (IDataSource)plugIns[2];
            StandardizerBase    standardizer    = (StandardizerBase)plugIns[3];
            // This is the first change to application state. From here on, a failure must restore
            // the plug-in settings.
            businessManager.Trainer.Stop();
            // Die Plug-ins gehören auch zur aktuellen Karte: ihre Einstellungen werden gemerkt
            // und bei einem Fehler wiederhergestellt.
            PropertyList[]  previous        = new PropertyList[lists.Length];
            // Only plug-ins that already report IsConfigured have settings saved, so only those
            // are restored on failure.
            for (int i = 0; i < lists.Length; i++)
            {
                IConfigurable   configurable    = plugIns[i] as IConfigurable;
                if (configurable != null && configurable.IsConfigured)
                {
                    previous[i]     = configurable.GetConfiguration();
                }
            }
            try
            {
                // A plug-in that rejects its stored settings aborts the load through the catch
                // block below.
                for (int i = 0; i < lists.Length; i++)
                {
                    IConfigurable   configurable    = plugIns[i] as IConfigurable;
                    if (configurable != null
                        && !configurable.ApplyConfiguration(configurations[i]))
                    {
                        throw new FormatException(plugIns[i].Name
                            + " lehnt die gespeicherten Einstellungen ab.");
                    }
                }
                // Der Normierer bestimmt die Länge der Gewichtsvektoren.
                standardizer.Initialize(source);
                // For example, a 10×10 topology gives 100 neurons, so a file with 99 Neuron
                // elements, or a standardizer whose output length differs from Dimension, is
                // rejected.
                if (topology.NumNeurons != weights.Length || standardizer.OutputDim != dim)
                {
                    throw new FormatException("Die Gewichte passen nicht zu Topologie und Daten.");
                }
            }
            catch
            {
                // Puts back the saved settings, then re-initializes the current standardizer on
                // the current data source so that the old map stays consistent. The bare throw
                // keeps the original exception and stack.
                for (int i = 0; i < lists.Length; i++)
                {
                    if (previous[i] != null)
                    {
                        ((IConfigurable)plugIns[i]).ApplyConfiguration(previous[i]);
                    }
                }
                if (context.Standardizer != null)
                {
                    ((StandardizerBase)context.Standardizer).Initialize(context.DataSource);
                }
                throw;
            }
            // The writable interface is needed to copy in the loaded weights.
            IWritableSom    som             = (IWritableSom)businessManager.CreateSom(topology,
                (IDistanceMetric)plugIns[1], source, standardizer);
            for (int n = 0; n < weights.Length; n++)
            {
                for (int w = 0; w < dim; w++)
                {
                    som[n, w]       = weights[n][w];
                }
            }
            // Die Gewinner gleich berechnen, damit Beschriftungen und Histogramme die Karte zeigen.
            ((Sombrero.BusinessLogic.Som.Som)som).UpdateWinners(standardizer);
            // Shows the loaded map the same way as a newly created one.
            ShowSom(som, source);
        }

        /// <summary>
        /// Initialisiert die Dialoge.
        /// </summary>
        private void InitDialogs()
        {
            // init interactive float with dialogs
            dlgInitSom          = new InitSomDialog();
            // The parameter dialog floats inside the main window as an MDI child.
            dlgLearnParams      = new LearnParamDialog();
            dlgLearnParams.MdiParent = this;
            dlgLearnParams.VisibleChanged
                                +=
                new EventHandler(dlgLearnParams_VisibleChanged);
            // The handler is attached and then called once directly, so valid defaults reach the
            // context before any training starts.
            dlgLearnParams.LearnParamsApplied
                                +=
                new EventHandler(dlgLearnParams_LearnParamsApplied);
            // initially apply the parameters
            dlgLearnParams_LearnParamsApplied(dlgLearnParams, new EventArgs());
            // Its buttons stay disabled until ShowSom has a map to train.
            dlgTraining         = new TrainingDialog();
            dlgTraining.MdiParent = this;
            dlgTraining.VisibleChanged
                                +=
                new EventHandler(dlgTraining_VisibleChanged);
            // disable at startup, until at least one SOM is created
            dlgTraining.DisableButtons();
        }
        /// <summary>
        /// Initialisiert die Visualisierungen.
        /// </summary>
        private void InitVisualizations()
        {
            // Each plug-in visualization gets an unchecked, disabled item appended after the View
            // menu's separator. While unchecked, it receives no step updates.
            BusinessManager manager = BusinessManager.Instance;
            VisualizationBase[] views = manager.Visualizations;
            foreach (VisualizationBase ctrl in views)
            {
                // add entry to menu
                MenuItem item   = new MenuItem(ctrl.Name);
                // Stays disabled until ShowSom finds the visualization supports a created or opened
                // map.
                item.Enabled    = false;
                item.Click     += new EventHandler(itemVisualization_Click);
                itemView.MenuItems.Add(item);
                ctrl.MdiParent  = this;
                ctrl.VisibleChanged
                                +=
                    new EventHandler(visualization_VisibleChanged);
                // The menu item is the key, which is why click handlers can find their control
                // directly.
                visualizations[item]    = ctrl;
            }
        }
        #endregion
    }
}
