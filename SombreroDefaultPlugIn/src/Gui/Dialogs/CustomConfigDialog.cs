using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Sombrero.DefaultPlugIn.DataAccess.Arff;
using Sombrero.DefaultPlugIn.DataAccess.Arff.Format;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;
using Sombrero.PlugIn.DataAccess.DataSource;

namespace Sombrero.DefaultPlugIn.Gui.Dialogs
{
    /// <summary>
    /// Summary description for CustomConfigDialog.
    /// </summary>
    public class CustomConfigDialog : Form
    {
        private const string NUMERIC_NAME  = "Numerisch";
        private const string NOMINAL_NAME  = "Nominal";
        private const string STRING_NAME   = "String";

        private const string ENCODING_UTF7        = "UTF-7";
        private const string ENCODING_UTF8        = "UTF-8";
        private const string ENCODING_ASCII       = "ASCII";
        private const string ENCODING_UNICODE     = "Unicode";
        private const string ENCODING_UNICODE_BE  = "Unicode Big Endian";
        
        // Anwendungskontext
        private IApplicationContext context;

        // Liste der Spaltenobjekt für die Nominal- und Numeric-Tabellen-Spalten
        private ArrayList columnTypes;

        // Hält die erzeugbare Tabelle
        private DataTable table;

        // Konfigurationsdialoge für die verschiedenen Zwecke
        private IConfigDialog dlgNewTable = null;
        private IConfigDialog dlgNewColumn = null;
        private IConfigDialog dlgImport = null;
        private IConfigDialog dlgExport = null;
        
        // Grafische Komponenten
        private MainMenu menuMain;
        private MenuItem itemFile;
        private MenuItem itemImport;
        private MenuItem itemExport;
        private MenuItem itemTable;
        private MenuItem itemNew;
        private MenuItem itemAddColumn;
        private DataGrid dataGrid;
        private Button btnOk;
        private Button btnCancel;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Gibt die verwendeten Ressourcen frei.
        /// </summary> 
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        
        #region Vom Designer erzeugter Code
        
        /// <summary>
        /// Für die Hinzukunft die gute Nachricht: Nimm bitte das gesamte komische Gewürge, das dann 
        /// drin steht, nicht von Hand her, du schießt dich tot dabei ^_^.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            menuMain = new System.Windows.Forms.MainMenu(components);
            itemFile = new System.Windows.Forms.MenuItem();
            itemImport = new System.Windows.Forms.MenuItem();
            itemExport = new System.Windows.Forms.MenuItem();
            itemTable = new System.Windows.Forms.MenuItem();
            itemNew = new System.Windows.Forms.MenuItem();
            itemAddColumn = new System.Windows.Forms.MenuItem();
            dataGrid = new System.Windows.Forms.DataGrid();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(dataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // menuMain
            // 
            this.menuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.itemFile,
                                                                                     this.itemTable});
            // 
            // itemFile
            // 
            this.itemFile.Index = 0;
            this.itemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.itemImport,
                                                                                     this.itemExport});
            this.itemFile.Text = "Datei";
            // 
            // itemImport
            // 
            this.itemImport.Index = 0;
            this.itemImport.Text = "Import...";
            this.itemImport.Click += new System.EventHandler(this.itemImport_Click);
            // 
            // itemExport
            // 
            this.itemExport.Enabled = false;
            this.itemExport.Index = 1;
            this.itemExport.Text = "Export...";
            this.itemExport.Click += new System.EventHandler(this.itemExport_Click);
            // 
            // itemTable
            // 
            this.itemTable.Index = 1;
            this.itemTable.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.itemNew,
                                                                                      this.itemAddColumn});
            this.itemTable.Text = "Tabelle";
            // 
            // itemNew
            // 
            this.itemNew.Index = 0;
            this.itemNew.Text = "Neu...";
            this.itemNew.Click += new System.EventHandler(this.itemNew_Click);
            // 
            // itemAddColumn
            // 
            this.itemAddColumn.Enabled = false;
            this.itemAddColumn.Index = 1;
            this.itemAddColumn.Text = "Spalte hinzufügen...";
            this.itemAddColumn.Click += new System.EventHandler(this.itemAddColumn_Click);
            // 
            // dataGrid
            // 
            this.dataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.dataGrid.DataMember = "";
            this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid.Location = new System.Drawing.Point(8, 8);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.Size = new System.Drawing.Size(274, 150);
            this.dataGrid.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOk.Location = new System.Drawing.Point(194, 174);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(40, 20);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(242, 174);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(40, 20);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Abbr.";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // CustomConfigDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(292, 207);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.dataGrid);
            this.DoubleBuffered = true;
            this.MaximizeBox = false;
            this.Menu = this.menuMain;
            this.MinimizeBox = false;
            this.Name = "CustomConfigDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Benutzerdefinierte Datenquelle";
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        
        #region Konstruktion und Initialisierung
        /// <summary>
        /// Der Konstruktor legt einen neuen Dialog mit einer leeren (unsichtbaren)
        /// Tabelle an. Klickt man Ok an, dann wird diese Tabelle zur Strukturtabelle.
        /// </summary>
        public CustomConfigDialog(IApplicationContext context)
        {
            InitializeComponent();
            this.context = context;
            
            this.columnTypes = new ArrayList();
            // Until a table is imported or created, this unnamed table has no columns; OK still
            // hands it back with an empty type list.
            this.table = new DataTable();

            // Anlegen der internen Dialoge für die Eingabe der Spalten etc.
            InitializeDialogs();
        }

        
        /// <summary>
        /// Liefert die eingestellten Spaltentypen.
        /// </summary>
        public ColumnType[] ColumnTypes
        {
         get
         {
          // A new array is returned on each access; the ColumnType objects in it are the same
          // instances held by the dialog.
          return (ColumnType[])this.columnTypes.ToArray(typeof(ColumnType));
         }
        }


        /// <summary>
        /// Liefert die in diesem Dialog dargestellte Tabelle, um sie an die Aufrufklasse
        /// zurückgeben zu können.
        /// </summary>
        public DataTable Table
        {
         get
         {
          return this.table;
         }
        }
        #endregion

        
        #region Interne Hilfsmethoden
        /// <summary>
        /// Diese Methode setzt die Inhalte des Datagrids auf die aktuell vorliegende 
        /// Tabelle. Hat die Tabelle keine Spalten, wird die Anzeige geleert.
        /// </summary>
        private void UpdateDataGrid()
        {
         // A table with no columns is unbound from the grid, so a freshly created table shows only
         // its caption until the first column is added.
         if( table.Columns.Count > 0)
         {
          DataView dv = new DataView(this.table);
          dv.AllowDelete = true;
          dv.AllowEdit = true;
          dv.AllowNew = true;

          // The grid is bound to the table itself, not to the view built above, so the Allow flags
          // on that view have no effect on what the grid permits.
          dataGrid.DataSource = table;
         }
         else
         {
          dataGrid.DataSource = null;         
         }
         dataGrid.CaptionText = this.table.TableName;
        }


        /// <summary>
        /// In dieser Methode werden mit den aktuell importierten/zugetätigten Daten die
        /// spaltenbezogenen Restriktionen der Nominaltypen angepasst. 
        /// </summary>
        private void CreateRestrictions()
        {
         // Nominal value sets are rebuilt from the current rows on every call, for export and for
         // OK, so a nominal column never carries a value no row holds. This relies on
         // columnTypes[i] and table column i being the same column, which holds as long as columns
         // are only added through import or itemAddColumn_Click.
         for(int i = 0; i < this.columnTypes.Count; i++)
         {
          if (this.columnTypes[i] is NominalType)
          {
           NominalType ct = (NominalType) columnTypes[i];
           ArrayList valueContainer = new ArrayList();

           foreach( DataRow row in table.Rows )
           {
            // Values are compared as the text from ToString(), so a DBNull cell becomes the empty
            // string and counts as one nominal value like any other.
            string entry = row[i].ToString();
            // Values are kept in the order rows first show them, without duplicates; rows "b",
            // "a", "b" give { "b", "a" }. With no rows the nominal type ends up with an empty
            // array, not null.
            if(!valueContainer.Contains(entry))
             valueContainer.Add( entry );
           }

           // This replaces any value list taken from an imported ARFF header, so declared values
           // that no row uses are dropped.
           ct.Values = (string[]) valueContainer.ToArray( typeof(string) );
          }
         }
        }

        /// <summary>
        /// Diese Methode bereitet alle TypeDialogs an, die in diesem Dialog verwendet
        /// werden, um die Eingabe von Datenwerten zu erlauben.
        /// </summary>
        private void InitializeDialogs()
        {
         // Dialog für die Eingabe eines Tabellennamens
         dlgNewTable = this.context.CreateConfigDialog("Neue Tabelle...",
                                                       new StringAttrib // Name property
                                                       (
                                                        "Name:",
                                                        "CustomConfigDialog.tableName",
                                                        false
                                                        )
                                                       {
                                                        Default  = "Neu",
                                                        HelpText = "Der Name der neuen Tabelle"
                                                        }                                  
                                                       );

         // Dialog für die Eingabe eines Spaltennamen sowie des Datentyps
         dlgNewColumn = this.context.CreateConfigDialog("Neue Tabellenspalte...",
                                                        new StringAttrib // Name property
                                                        (
                                                         "Name:",
                                                         "CustomConfigDialog.columnName",
                                                         false
                                                         )
                                                        {
                                                         Default  = "Neu",
                                                         HelpText = "Der Name der neuen Spalte"
                                                        },
                                                        new EnumAttrib // Type property
                                                        (
                                                         "Typ:",
                                                         "CustomConfigDialog.columnType",
                                                         new string[]
                                                         {
                                                          NUMERIC_NAME,
                                                          NOMINAL_NAME,
                                                          STRING_NAME         
                                                         }                                         
                                                         )
                                                        {
                                                         Default = NUMERIC_NAME,
                                                         HelpText = "Der in der neuen Spalte gehaltene Datentyp"
                                                        }
                                                        );

         // Dialog für den Import einer ARFF-Datei
         dlgImport = this.context.CreateConfigDialog("Datenquelle importieren",
                                                     new FileAttrib // File property
                                                      (
                                                       "Dateiname:",
                                                       "CustomConfigDialog.importFile", 
                                                       "ARFF-Datei|*.arff",
                                                       false
                                                       )
                                                     {
                                                      HelpText = "Das ARFF-Dokument, das importiert werden soll"
                                                     },
                                                     new EnumAttrib // Encoding property
                                                     (
                                                      "Encoding:",
                                                      "CustomConfigDialog.importEncoding",
                                                      new string[]
                                                      {
                                                       ENCODING_UTF7,
                                                       ENCODING_UTF8,
                                                       ENCODING_ASCII,
                                                       ENCODING_UNICODE,
                                                       ENCODING_UNICODE_BE
                                                      }                                         
                                                     )
                                                      {
                                                       // The encoding selections default to UTF-7, so an
                                                       // ARFF file is read and written as UTF-7 unless the
                                                       // user picks something else.
                                                       Default  = ENCODING_UTF7,
                                                       HelpText = "Die Kodierung der gewählten ARFF-Datei"
                                                      }
                                                     );

         // Dialog für den Export einer ARFF-Datei
         dlgExport = this.context.CreateConfigDialog("Datenquelle exportieren",
                                                     new FileAttrib // File property
                                                     (
                                                      "Dateiname:",
                                                      "CustomConfigDialog.exportFile", 
                                                      "ARFF-Datei|*.arff",
                                                      true
                                                     )
                                                     {
                                                      HelpText = "Das zu exportierende ARFF-Dokument"
                                                     },
                                                     new EnumAttrib // Encoding property
                                                     (
                                                      "Encoding:",
                                                      "CustomConfigDialog.exportEncoding",
                                                      new string[]
                                                      {
                                                       ENCODING_UTF7,
                                                       ENCODING_UTF8,
                                                       ENCODING_ASCII,
                                                       ENCODING_UNICODE,
                                                       ENCODING_UNICODE_BE
                                                      }                                         
                                                     )
                                                     {
                                                      Default  = ENCODING_UTF7,
                                                      HelpText = "Die Kodierung, in der die Datei geschrieben wird"
                                                     }
                                                     );
        }

        private Encoding GetEncoding(string encodingName)
        {
         switch (encodingName)
         {
          // Any name not among the five constants falls back to the system's default ANSI code
          // page and never throws.
          default:                   return Encoding.Default;
          case ENCODING_UTF7:        return Encoding.UTF7;
          case ENCODING_UTF8:        return Encoding.UTF8;
          case ENCODING_ASCII:       return Encoding.ASCII;
          case ENCODING_UNICODE:     return Encoding.Unicode;
          case ENCODING_UNICODE_BE:  return Encoding.BigEndianUnicode;
         }
        }
        #endregion

        
        #region Form-Events (Bindings to EventHandlers
        /// <summary>
        /// In dieser Methode wird eine ARFF-Datei importiert und daraus die Tabelle
        /// sowie die Spaltentypen erstellt.
        /// </summary>
        private void itemImport_Click(object sender, EventArgs e)
        {
         if( dlgImport.ShowDialog() == DialogResult.OK )
         {
          PropertyList config = dlgImport.Configuration;
          string importFile   = config["CustomConfigDialog.importFile"];
          Encoding encoding   = GetEncoding(config["CustomConfigDialog.importEncoding"]);
          
          ArffParser importer = new ArffParser(importFile, encoding);
          ArffRelation arffRelation = importer.Parse();
          
          // initiales Erstellen der Tabelle
          table = arffRelation.CreateTable();

          // vorhandene Spaltentypen löschen und neu setzen
          columnTypes.Clear();
          // Column types are added in attribute order, which has to match the column order of the
          // table made by CreateTable so that index i means the same column in CreateRestrictions
          // and in export. An attribute of any other class adds no entry and would shift every
          // later index.
          for(int i = 0; i < arffRelation.Attributes.Length; i++)
          {
           if( arffRelation.Attributes[i] is NumericAttribute )
            columnTypes.Add( new NumericType(arffRelation.Attributes[i].Name) );

           if( arffRelation.Attributes[i] is NominalAttribute )
           {
            NominalAttribute na = (NominalAttribute) arffRelation.Attributes[i];

            columnTypes.Add( new NominalType(na.Name, na.Values) );
           }
           
           if( arffRelation.Attributes[i] is StringAttribute )
            columnTypes.Add( new StringType(arffRelation.Attributes[i].Name) );
          }

          // Adding columns and exporting are switched on only once a table exists, either imported
          // or new; before that the hidden table has no name and no columns.
          itemAddColumn.Enabled = true;
          itemExport.Enabled    = true;
          UpdateDataGrid();
         } // if( dlgImport.ShowDialog() == DialogResult.OK )
        }


        /// <summary>
        /// In dieser Methode werden alle Tabellendaten einschließlich der Informationen
        /// über die numerischen und nominalen Eigenschaften der Datenobjekte in ein ARFF-
        /// Dokument abgelegt.
        /// </summary>
        private void itemExport_Click(object sender, EventArgs e)
        {
         if( this.dlgExport.ShowDialog() == DialogResult.OK )
         {
          PropertyList config = dlgExport.Configuration;
          string exportFile = config["CustomConfigDialog.exportFile"];
          Encoding encoding = GetEncoding(config["CustomConfigDialog.exportEncoding"]);

          // Nominal value lists must be up to date before the attributes are built, because
          // NominalAttribute takes ct.Values as they are at that point.
          this.CreateRestrictions();
          
          // Anlegen eines ARFF-Relations Objektes und Füllen mit den Attributen der Tabelle
          ArffRelation relation = new ArffRelation( table.TableName );
          // Attributes are added in columnTypes order, which is the table's column order, so the
          // header lines up with the values in each data row.
          foreach( ColumnType columnType in columnTypes )
          {
           if( columnType is NumericType )
            relation.AddAttribute( new NumericAttribute(columnType.Name) );
           
           else if( columnType is NominalType )
           {
            NominalType ct = (NominalType) columnType;
            relation.AddAttribute( new NominalAttribute(ct.Name, ct.Values) );
           }
           
           else if( columnType is StringType )
            relation.AddAttribute( new StringAttribute(columnType.Name) );
          }

          string[] dataRow;
          foreach( DataRow row in table.Rows )
          {
           // Each row is written as strings from exactly columnTypes.Count columns; a DBNull cell
           // is written as an empty string and a double with the invariant culture, as the
           // reader parses it.
           dataRow = new string[ columnTypes.Count ];

           for(int i = 0; i < columnTypes.Count; i++)
            dataRow[i] = Convert.ToString( row[i], CultureInfo.InvariantCulture );

           // Hinzufügen der Tabellenwerte in die Relation
           relation.AddDataRow( dataRow );
          } // foreach( DataRow row in table.Rows )

          // Ausschreiben des ARFF-Dokumentes
          StreamWriter writer = new StreamWriter(exportFile, false, encoding);
          // The whole document is built in memory and written in a single call; the stream is
          // closed only when that call succeeds.
          writer.WriteLine( relation.ToArffString() );
          writer.Close();
         } // if( dlgExport.ShowDialog() == DialogResult.OK )
        }


        /// <summary>
        /// Erstellt eine neue (leere) Tabelle.
        /// </summary>
        private void itemNew_Click(object sender, EventArgs e)
        {
         if( this.dlgNewTable.ShowDialog() == DialogResult.OK)
         {
          PropertyList config = dlgNewTable.Configuration;
          string name = config["CustomConfigDialog.tableName"];

          // A new table discards both the previous table and its column types, so the two lists
          // can't drift apart.
          table = new DataTable(name);
          columnTypes.Clear();

          itemAddColumn.Enabled = true;
          itemExport.Enabled    = true;

          UpdateDataGrid();
         }
        }


        /// <summary>
        /// Erstellt eine neue Spalte in der Tabelle.
        /// </summary>
        private void itemAddColumn_Click(object sender, EventArgs e)
        {
         if( dlgNewColumn.ShowDialog() == DialogResult.OK)
         {
          // Parameter auslesen
          PropertyList config = dlgNewColumn.Configuration;
          string name = config["CustomConfigDialog.columnName"];
          string type = config["CustomConfigDialog.columnType"];
          Type t = null;
          ColumnType columnType = null;
         
          // Spaltentypeninformation anlegen
          switch(type)
          {
           // Numeric columns are stored as double; nominal and string columns are both stored as
           // strings and differ only in their ColumnType entry.
           case NUMERIC_NAME:
                t = Type.GetType("System.Double");
                columnType = new NumericType(name);
               break;

           case NOMINAL_NAME:
                t = Type.GetType("System.String");
                // The value list starts out null and is filled from the row data by
                // CreateRestrictions on export or OK.
                columnType = new NominalType(name, null );
               break;

           case STRING_NAME:
               t = Type.GetType("System.String");
               columnType = new StringType(name);
               break;
          }

          // und die Spalte der Tabelle hinzufügen
          DataColumn column = new DataColumn(name, t);
          table.Columns.Add( column );
          // The type entry follows only once the table took the column; a name it already holds
          // makes Add throw before, so columnTypes and the table columns stay alike.
          this.columnTypes.Add( columnType );

          // Tabelle aktualisieren
          UpdateDataGrid();
         }
        }


        /// <summary>
        /// Bestätigt die gesammelten Eingabewerte und schließt den Dialog.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
         // finales Sammeln der Nominalrestriktionen aus den importierten/erstellten Daten
         this.CreateRestrictions();
         
         // Tabelle akzeptieren
         table.AcceptChanges();
         // Setting DialogResult on a modal form closes it as well; Close is then called
         // explicitly.
         DialogResult = DialogResult.OK;
         this.Close();
        }


        /// <summary>
        /// Bricht die Eingabe ab und schließt den Dialog.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
         DialogResult = DialogResult.Cancel;
         this.Close();
        }
        #endregion
    }
}
