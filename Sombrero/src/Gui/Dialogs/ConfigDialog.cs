using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Sombrero;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;

namespace Sombrero.Gui.Dialogs
{
	///<summary>
	/// Stellt einen Dialog zur Verfügung, um Plugin-Konfigurationen darzustellen, zu bearbeiten und einzulesen.
	///</summary>
	public class ConfigDialog : Form, IConfigDialog
	{
		private Button btnCancel;
		private Button btnOK;
		private IContainer components;
		private ConfigAttrib[] attributes;
		private PropertyList properties;
		///<summary>
		/// Speichert die dynamisch erstellten Steuerelemente zwischen, so dass später ihr Wert ausgelesen
		/// werden kann.
		///</summary>
		private Control[] controls;
		///<summary>
		/// Speichert die dynamisch erstellten Dateidialogs zwischen, jeweils einen für jedes FileAttrib.
		///</summary>
		///<remarks>
		/// Der Array enthält genau so viele Elemente wie der Array controls, die Einträge, entsprechend
		/// den im attributes-Array enthaltenen ConfigAttrib-Instanzen sind dabei null für alle Attribute, die
		/// KEINE Instanzen von FileAttrib sind.
		///</remarks>
		private FileDialog[] fileDialogs;
		private Panel pnlControls;
		private ToolTip toolTip;
		private int controlsHeight;

		///<summary>
		/// Räumt alle vom Dialog verwendeten Resourcen auf.
		///</summary>
		///<param name="disposing">
		/// True, wenn der verwaltete Ressourcencontainer verworfen werden soll.
		///</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Designer generierter Code
		///<summary>
		/// Initialisiert die Designer-Unterstützung.
		///</summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.pnlControls = new Panel();
			this.btnCancel = new Button();
			this.btnOK = new Button();
			this.toolTip = new ToolTip(components);
			this.SuspendLayout();

			pnlControls.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			pnlControls.Location = new Point(8, 8);
			pnlControls.Name = "pnlControls";
			pnlControls.Size = new Size(240, 80);
			pnlControls.TabIndex = 0;

			btnCancel.Anchor = AnchorStyles.Bottom|AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.FlatStyle = FlatStyle.System;
			btnCancel.Location = new Point(208, 96);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(40, 20);
			btnCancel.TabIndex = 3;
			btnCancel.Text = "Abbr.";
			btnCancel.Click += new EventHandler(this.btnCancel_Click);

			btnOK.Anchor = AnchorStyles.Bottom|AnchorStyles.Right;
			btnOK.FlatStyle = FlatStyle.System;
			btnOK.Location = new Point(160, 96);
			btnOK.Name = "btnOK";
			btnOK.Size = new Size(40, 20);
			btnOK.TabIndex = 2;
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(this.btnOK_Click);

			toolTip.AutoPopDelay = 10000;
			toolTip.InitialDelay = 500;
			toolTip.ReshowDelay = 100;
			toolTip.ShowAlways = true;
			
			this.AcceptButton = btnOK;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.CancelButton = btnCancel;
			this.ClientSize = new Size(258, 128);
			this.Controls.Add(btnCancel);
			this.Controls.Add(btnOK);
			this.Controls.Add(pnlControls);
			this.DoubleBuffered = true;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigDialog";
			this.ShowInTaskbar = false;
			this.Text = "Configuration";

			this.ResumeLayout(false);
		}
		#endregion

		///<summary>
		/// Erzeugt einen neuen ConfigDialog, der die Eigenschaften des übergebenen ConfigAttrib-Arrays nutzt,
		/// um seine Steuerelemente zu erzeugen.
		///</summary>
		///<param name="title">
		/// Der Titel, den der Dialog erhalten soll.
		///</param>
		///<param name="attributes">
		/// Das Array mit den Eigenschaften der ConfigAttribs, die letztendlich Einfluss auf die Erzeugung der
		/// Steuerelemente im Dialog und deren Eigenschaften haben.
		///</param>
		public ConfigDialog(string title, ConfigAttrib[] attributes)
		{
			InitializeComponent();
			this.Text = title;
			this.attributes = attributes == null ? new ConfigAttrib[0] : attributes;
			this.properties = new PropertyList();
			// With null attributes no controls are built and Configuration stays an empty list.
			if (attributes == null) return;
			CreateDynamicControls();//Dynamische Erzeugung der Steuerelemente anhand der per parameters übergebenen
															//Config-Liste.
		}

		///<summary>
		/// Speichert die vom User eingestellten Parameter als PropertyList ab.
		///</summary>
		public PropertyList Configuration
		{
			get
			{
				return properties;
			}
		}

		///<summary>
		/// Erstellt die Steuerelemente im Dialogfenster anhand der im Array der ConfigAttrib-Objekte enthaltenen
		/// Informationen.
		///</summary>
		///<remarks>
		/// Das Array der Steuerelemente enthält genau so viele Elemente wie das der ConfigAttrib-Objekt, diese
		/// entsprechen sich dabei in ihrer Reihenfolge.
		///</remarks>
		private void CreateDynamicControls()
		{
			// controls and fileDialogs are indexed like attributes: entry i of each belongs to
			// attributes[i]. CheckValidity, CreateProperties and button_Click rely on this, so the
			// arrays must not be reordered or compacted.
			controls = new Control[attributes.Length];
			fileDialogs = new FileDialog[attributes.Length];

			controlsHeight = 0;

			// Each row is 25 pixels high and placed at controlsHeight, so rows stack in attribute
			// order. An attribute of none of the handled types gets no row and leaves controls[i]
			// null.
			for (int i = 0; i < attributes.Length; i++)
			{
				if (attributes[i] is BoolAttrib) //Checkbox erzeugen
				{
					BoolAttrib attrib = (BoolAttrib)attributes[i];
					CheckBox chkBox = new CheckBox();
					chkBox.Text = attrib.Name;
					chkBox.Size = new Size(160, 20);
					chkBox.Location = new Point(80, controlsHeight);
					chkBox.FlatStyle = FlatStyle.System;
					// bool.Parse throws on null or on text other than "True"/"False"
					// (case-insensitive). Any such default leaves the box unchecked instead of
					// failing the dialog.
					try{
						//Evtl. Werte übernehmen:
						chkBox.Checked = bool.Parse(attrib.Default);
					}catch(Exception) //Statement bewirkt, dass kein Haken gesetzt wird.
					{
						//Es kann sein, dass im Attribut kein Defaultwert angegeben wurde, oder dass der angegebene
						//Wert nicht konvertiert werden kann. Dann wird einfach kein Haken gesetzt.
					}
					
					toolTip.SetToolTip(chkBox, attrib.HelpText);
					pnlControls.Controls.Add(chkBox);
					controls[i] = chkBox;
					controlsHeight += 25;

				}
				else if (attributes[i] is DoubleAttrib)//Textbox mit Beschriftung erzeugen
				{
					DoubleAttrib attrib = (DoubleAttrib)attributes[i];
					Label lblText = new Label();
					lblText.Text = attrib.Name;
					lblText.TextAlign = ContentAlignment.MiddleLeft;
					lblText.Size = new Size(80, 20);
					lblText.Location = new Point(0, controlsHeight);

					TextBox txtBox = new TextBox();
					txtBox.Size = new Size(160, 20);
					txtBox.Location = new Point(80, controlsHeight);
					if(attrib.Default != null)
					{
						txtBox.Text = attrib.Default;
					}

					toolTip.SetToolTip(lblText, attrib.HelpText);
					toolTip.SetToolTip(txtBox, attrib.HelpText);
					pnlControls.Controls.AddRange(new Control[]{txtBox, lblText});
					controls[i] = txtBox;
					controlsHeight += 25;
				}
				else if (attributes[i] is EnumAttrib)//Combobox mit Beschriftung erzeugen.
				{
					EnumAttrib attrib = (EnumAttrib)attributes[i];
					Label lblText = new Label();
					lblText.Text = attrib.Name;
					lblText.TextAlign = ContentAlignment.MiddleLeft;
					lblText.Size = new Size(80, 20);
					lblText.Location = new Point(0, controlsHeight);

					ComboBox cboEnum = new ComboBox();
					cboEnum.DropDownStyle = ComboBoxStyle.DropDownList;
					cboEnum.Items.AddRange(attrib.EnumValues);
					cboEnum.Size = new Size(160, 20);
					cboEnum.Location = new Point(80, controlsHeight);
					if(attrib.Default != null)
					{
						// Array.IndexOf returns -1 when the default is not among EnumValues, and
						// SelectedIndex = -1 leaves the list without a selection.
						cboEnum.SelectedIndex = Array.IndexOf(attrib.EnumValues, attrib.Default);
					}

					toolTip.SetToolTip(lblText, attrib.HelpText);
					toolTip.SetToolTip(cboEnum, attrib.HelpText);
					pnlControls.Controls.AddRange(new Control[]{cboEnum, lblText});
					controls[i] = cboEnum;
					controlsHeight += 25;
				}
				else if (attributes[i] is FileAttrib)//Textboc mit Beschriftung erzeugen
				{
					FileAttrib attrib = (FileAttrib)attributes[i];
					Label lblText = new Label();
					lblText.Text = attrib.Name;
					lblText.TextAlign = ContentAlignment.MiddleLeft;
					lblText.Size = new Size(80, 20);
					lblText.Location = new Point(0, controlsHeight);

					TextBox txtBox = new TextBox();
					// This box is 28 pixels narrower than the others to make room for the 24-pixel
					// "..." button at x = 216, which ends at 240 like the other rows.
					txtBox.Size = new Size(132, 20);
					txtBox.Location = new Point(80, controlsHeight);

					Button btnOpenDialog = new Button();
					btnOpenDialog.FlatStyle = FlatStyle.System;
					btnOpenDialog.Text = "...";
					// The Tag holds the attribute index so the shared button_Click handler can
					// find the matching text box and file dialog.
					btnOpenDialog.Tag = i;
					btnOpenDialog.Click +=new EventHandler(button_Click);
					btnOpenDialog.Size = new Size(24, 20);
					btnOpenDialog.Location = new Point(216, controlsHeight);

					FileDialog dlg;
					// IsSaved picks a save dialog instead of an open dialog.
					if (!attrib.IsSaved)
					{
						dlg = new OpenFileDialog();
					}
					else
					{
						dlg = new SaveFileDialog();
					}
					dlg.Filter = attrib.Filter;

					if(attrib.Default != null)
					{
						txtBox.Text = attrib.Default;
					}

					toolTip.SetToolTip(lblText, attrib.HelpText);
					toolTip.SetToolTip(txtBox, attrib.HelpText);
					toolTip.SetToolTip(btnOpenDialog, "Datei auswählen...");
					pnlControls.Controls.AddRange(new Control[]{btnOpenDialog, txtBox, lblText});
					controls[i] = txtBox;
					fileDialogs[i] = dlg;
					components.Add(dlg);
					controlsHeight += 25;
				}
				else if (attributes[i] is IntAttrib) //TExtbox mit Beschriftung erzeugen
				{
					IntAttrib attrib = (IntAttrib)attributes[i];
					Label lblText = new Label();
					lblText.Text = attrib.Name;
					lblText.TextAlign = ContentAlignment.MiddleLeft;
					lblText.Size = new Size(80, 20);
					lblText.Location = new Point(0, controlsHeight);

					TextBox txtBox = new TextBox();
					txtBox.Size = new Size(160, 20);
					txtBox.Location = new Point(80, controlsHeight);
					if (attrib.Default != null)
					{
						txtBox.Text = attrib.Default;
					}

					toolTip.SetToolTip(lblText, attrib.HelpText);
					toolTip.SetToolTip(txtBox, attrib.HelpText);
					pnlControls.Controls.AddRange(new Control[]{txtBox, lblText});
					controls[i] = txtBox;
					controlsHeight += 25;
				}
				else if (attributes[i] is StringAttrib)//Textbox mit Beschriftung erzeugen.
				{
					StringAttrib attrib = (StringAttrib)attributes[i];
					Label lblText = new Label();
					lblText.Text = attrib.Name;
					lblText.TextAlign = ContentAlignment.MiddleLeft;
					lblText.Size = new Size(80, 20);
					lblText.Location = new Point(0, controlsHeight);

					TextBox txtBox = new TextBox();
					txtBox.Size = new Size(160, 20);
					txtBox.Location = new Point(80, controlsHeight);
					if(attrib.Default != null)
					{
						txtBox.Text = attrib.Default;
					}

					toolTip.SetToolTip(lblText, attrib.HelpText);
					toolTip.SetToolTip(txtBox, attrib.HelpText);
					pnlControls.Controls.AddRange(new Control[]{txtBox, lblText});
					controls[i] = txtBox;
					controlsHeight += 25;
				}
			}
			//clientsize energänzen: Controls + 2* innerer Rand + 2* OK-Button-Höhe
			this.ClientSize = new Size(this.ClientSize.Width, controlsHeight + 48);
		}

		///<summary>
		/// Prüft, ob die in den generierten Controls eingegebenen Werte gültig sind.
		///</summary>
		///<remarks>
		/// CheckBoxes werden nicht geprüft. Als ungültige Controls werden solche markiert, in denen sich Texte
		/// befinden, die das jeweilige ConfigAttrib nicht als gültig akzeptiert.
		///</remarks>
		///<returns>
		/// True, wenn alle Eingaben gültig sind.
		///</returns>
		private bool CheckValidity()
		{
			bool invalid = false;
			Color invalidColor = Color.FromArgb(255, 255, 127);//Sozusagen gelb.

			for (int i = 0; i < attributes.Length; i++)
			{
				ConfigAttrib attrib = attributes[i];
				Control ctrl = controls[i];
				// Check boxes always hold a valid value, so they are skipped and keep their color.
				if (ctrl is CheckBox) continue;//Diese Steuerelemente markieren keine ungültigen Eingaben.
				if (!attrib.IsValid(ctrl.Text))
				{
					ctrl.BackColor = invalidColor;//Zeige u.C.: ungültige Eingabe.
					invalid = true;//Es gibt mind. 1 ungültige Eingabe.
				}
				else
				{
					// Valid fields are reset to white so a field marked on an earlier OK click
					// loses its marking once corrected.
					ctrl.BackColor = Color.White;//Zeige: gültige Eingabe.
				}
			}

			return !invalid;
		}

		///<summary>
		/// Erzeugt auf Basis der in den Steuerelementen enthaltenen Zeichenfolgen neue KeyValuePair-Objekte, die
		/// in einer PropertyList gesammelt werden.
		///</summary>
		///<remarks>
		/// Bei den CheckBoxes wird der Wert aus der Eigenschaft Checked des jeweiligen Steuerelements als
		/// "True" bzw. "False" übernommen, bei allen anderen Steuerelementen deren Text.
		///</remarks>
		private PropertyList CreateProperties()
		{
			PropertyList list = new PropertyList();

			for (int i = 0; i < attributes.Length; i++)
			{
				ConfigAttrib attrib = attributes[i];
				Control ctrl = controls[i];

				// The attribute Id, not its display Name, becomes the key of the setting.
				string key = attrib.Id;
				string value;
				if (ctrl is CheckBox)
				{
					CheckBox cb = (CheckBox)ctrl;
					// bool.TrueString and bool.FalseString give "True" and "False", the same form
					// bool.Parse reads for the default.
					value = cb.Checked ? bool.TrueString : bool.FalseString;
					list.Add(key, value);
				}
				else
				{
					value = ctrl.Text;
					list.Add(key, value);
				}
			}

			return list;
		}

		///<summary>
		/// Zeigt den Dateidialog für das im Dialog aktivierte Steuerelement.
		///</summary>
		///<param name="sender">
		/// Der Button des Dateiattributs.
		///</param>
		///<param name="e">
		///</param>
		private void button_Click(object sender, System.EventArgs e)
		{
			Button btn = (Button)sender;
			// The Tag set when the row was built is the index into controls and fileDialogs.
			int i = (int)btn.Tag;//Entspricht dem index des FileAttribs
			TextBox ctrl = (TextBox)controls[i];

			FileDialog dlg = fileDialogs[i];
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				ctrl.Text = dlg.FileName;
			}
		}
		
		///<summary>
		/// Prüft die Eingaben des Users, generiert die PropertyList und schließt damit den Dialog.
		///</summary>
		///<param name="sender">
		/// Der Button.
		///</param>
		///<param name="e">
		///</param>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// On invalid input the dialog stays open and properties keeps its previous value, so
			// Configuration never holds unchecked entries.
			if (CheckValidity())
			{
				properties = CreateProperties();
				// DialogResult is set before Close so ShowDialog returns OK. The OK button has no
				// DialogResult of its own, so an invalid entry does not close the form.
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		///<summary>
		/// Schließt den Dialog ohne Speichern von Eingaben.
		///</summary>
		///<param name="sender">
		/// Der Button.
		///</param>
		///<param name="e">
		///</param>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		///<summary>
		/// Zeigt den ConfigDialog an.
		///</summary>
		///<returns>
		/// OK, wenn der User OK gedrückt hat, sonst Cancel.
		///</returns>
		DialogResult IConfigDialog.ShowDialog()
		{
			return ShowDialog();
		}
	}
}
