/*
 * A training-parameter dialog reads the learning rate, radius, reduction schedules, neighborhood
 * function and stop criterion from its controls and turns them into a LearnParams object.
 * CheckValidity parses each active field with the invariant culture, marks bad boxes pale yellow
 * and sets isValid. CreateLearnParams builds an object only when that flag is true, so it must run
 * after CheckValidity, as in the constructor and in btnApply_Click. After a successful check,
 * Apply raises LearnParamsApplied so listeners can read LearnParams. Neighborhood functions come
 * from BusinessManager.Instance, and the combo box positions match that list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using Sombrero.BusinessLogic;
using Sombrero.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Learning;

namespace Sombrero.Gui.Dialogs
{
	public class LearnParamDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblLearnRate;
		private System.Windows.Forms.TextBox tbxLearnRate;
		private System.Windows.Forms.GroupBox gbxReduction;
		private System.Windows.Forms.GroupBox gbxNeighborhood;
		private System.Windows.Forms.ComboBox cbxNeighborhood;
		private System.Windows.Forms.Button btnNeighborhood;
		private System.Windows.Forms.RadioButton rdbLearnLinear;
		private System.Windows.Forms.TextBox tbxLearnLinear;
		private System.Windows.Forms.TextBox tbxLearnExp;
		private System.Windows.Forms.RadioButton rdbLearnExp;
		private System.Windows.Forms.TextBox tbxRadius;
		private System.Windows.Forms.Label lblRadius;
		private System.Windows.Forms.TextBox tbxNeighborExp;
		private System.Windows.Forms.RadioButton rdbNeighborExp;
		private System.Windows.Forms.TextBox tbxNeighborLinear;
		private System.Windows.Forms.RadioButton rdbNeighborLinear;
		private System.Windows.Forms.Label lblReduction;
		private System.Windows.Forms.GroupBox gbxFinish;
		private System.Windows.Forms.TextBox tbxQError;
		private System.Windows.Forms.RadioButton rdbQError;
		private System.Windows.Forms.TextBox tbxSteps;
		private System.Windows.Forms.RadioButton rdbSteps;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button btnApply;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Result of the most recent CheckValidity run, not of the current text; CreateLearnParams
		/// reads it to decide whether to build anything.
		/// </summary>
		private bool isValid;
		/// <summary>
		/// Null when the last build was skipped or threw; otherwise holds the object from the most
		/// recent successful build.
		/// </summary>
		private LearnParams learnParams;

		/// <summary>
		/// InitComboBoxes must run before CreateLearnParams: with no selected function the build
		/// throws internally and yields null. With the designer defaults (0.5, 25, exp 0.999, exp
		/// 0.9985, 2000 steps) every check passes, so learnParams starts null only if the first
		/// neighborhood function is configurable but not yet configured.
		/// </summary>
		public LearnParamDialog()
		{
			InitializeComponent();

			// configure this window
			InitComboBoxes();

			// init member variables
			isValid = CheckValidity();
			learnParams = CreateLearnParams();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region events
		public event EventHandler LearnParamsApplied;
		#endregion

		#region public properties
		/// <summary>
		/// Reflects the last check, which runs only in the constructor and in Apply, so later edits
		/// are not reflected until Apply is pressed.
		/// </summary>
		public bool IsValid
		{
			get { return isValid; }
		}

		/// <summary>
		/// May be null; callers must test for it before use.
		/// </summary>
		public LearnParams LearnParams
		{
			get { return learnParams; }
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Handlers receive no data and read LearnParams from the sender.
		/// </summary>
		protected void OnLearnParamsApplied()
		{
			if (LearnParamsApplied != null)
				LearnParamsApplied(this, new EventArgs());
		}
		#endregion

		#region private initialization methods
		/// <summary>
		/// Names are added in the same order as manager.NeighborFunctions, so SelectedIndex can
		/// index that list directly. Setting SelectedIndex to 0 fires
		/// cbxNeighborhood_SelectedIndexChanged, which sets the configure button and combo color
		/// for the first function.
		/// </summary>
		private void InitComboBoxes()
		{
			BusinessManager manager = BusinessManager.Instance;
			foreach (NeighborFunctionBase neighbor in manager.NeighborFunctions)
			{
				cbxNeighborhood.Items.Add(neighbor.Name);
			}
			if (cbxNeighborhood.Items.Count > 0)
				cbxNeighborhood.SelectedIndex = 0;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Each check runs even after an earlier one fails, so every bad box is marked at once.
		/// Parse failures and range failures both land in the same catch. Options whose radio
		/// button is unchecked are skipped and keep their previous color. Example: "1.5" in the
		/// rate box parses, exceeds 1.0, throws, and turns the box yellow.
		/// </summary>
		private bool CheckValidity()
		{
			// The same pale yellow marks an unconfigured neighborhood function in the combo
			// handlers.
			Color errorColor = Color.FromArgb(255, 255, 127);
			isValid = true;

			// Check learning rate
			try
			{
				double learnRate = Double.Parse(tbxLearnRate.Text, 
					NumberFormatInfo.InvariantInfo);
				// Both bounds are inclusive, so 0 and 1 are accepted.
				if (learnRate > 1.0 || learnRate < 0.0)
				{
					throw new Exception("Learning rate: value not in bounds!");
				}
				tbxLearnRate.BackColor = Color.White;
			}
			catch (Exception)
			{
				isValid = false;
				tbxLearnRate.BackColor = errorColor;
			}

			// Check learning radius
			try
			{
				double learnRadius = Double.Parse(tbxRadius.Text, 
					NumberFormatInfo.InvariantInfo);
				if (learnRadius < 0.0)
				{
					throw new Exception("Learning radius: value not in bounds!");
				}
				tbxRadius.BackColor = Color.White;
			}
			catch (Exception)
			{
				isValid = false;
				tbxRadius.BackColor = errorColor;
			}

			// Check linear rate reduction
			if (rdbLearnLinear.Checked)
			{
				try
				{
					double linearRed = Double.Parse(tbxLearnLinear.Text, 
						NumberFormatInfo.InvariantInfo);
					if (linearRed < 0.0)
					{
						throw new Exception("Linear learning rate reduction: value not in bounds!");
					}
					tbxLearnLinear.BackColor = Color.White;
				}
				catch (Exception)
				{
					isValid = false;
					tbxLearnLinear.BackColor = errorColor;
				}
			}

			// Check exp rate reduction
			if (rdbLearnExp.Checked)
			{
				try
				{
					double expRed = Double.Parse(tbxLearnExp.Text, 
						NumberFormatInfo.InvariantInfo);
					// An exponential factor must lie in [0, 1]; the tooltip describes it as a
					// per-step multiplier.
					if (expRed < 0.0 || expRed > 1.0)
					{
						throw new Exception("Exp learning rate reduction: value not in bounds!");
					}
					tbxLearnExp.BackColor = Color.White;
				}
				catch (Exception)
				{
					isValid = false;
					tbxLearnExp.BackColor = errorColor;
				}
			}

			// Check linear radius reduction
			if (rdbNeighborLinear.Checked)
			{
				try
				{
					double linearRed = Double.Parse(tbxNeighborLinear.Text, 
						NumberFormatInfo.InvariantInfo);
					if (linearRed < 0.0)
					{
						throw new Exception("Linear learning radius reduction: value not in bounds!");
					}
					tbxNeighborLinear.BackColor = Color.White;
				}
				catch (Exception)
				{
					isValid = false;
					tbxNeighborLinear.BackColor = errorColor;
				}
			}

			// Check exp radius reduction
			if (rdbNeighborExp.Checked)
			{
				try
				{
					double expRed = Double.Parse(tbxNeighborExp.Text, 
						NumberFormatInfo.InvariantInfo);
					if (expRed < 0.0 || expRed > 1.0)
					{
						throw new Exception("Exp learning radius reduction: value not in bounds!");
					}
					tbxNeighborExp.BackColor = Color.White;
				}
				catch (Exception)
				{
					isValid = false;
					tbxNeighborExp.BackColor = errorColor;
				}
			}

			// Check steps
			if (rdbSteps.Checked)
			{
				try
				{
					int steps = Int32.Parse(tbxSteps.Text, 
						NumberFormatInfo.InvariantInfo);
					// Int32.Parse rejects fractional text such as "2000.5" and values beyond the
					// int range, and both land in the catch.
					if (steps < 1)
					{
						throw new Exception("Learning steps completion: value not in bounds!");
					}
					tbxSteps.BackColor = Color.White;
				}
				catch (Exception)
				{
					isValid = false;
					tbxSteps.BackColor = errorColor;
				}
			}

			// Check q-error
			if (rdbQError.Checked)
			{
				try
				{
					double qError = Double.Parse(tbxQError.Text, 
						NumberFormatInfo.InvariantInfo);
					if (qError < 0.0)
					{
						throw new Exception("Q-Error completion: value not in bounds!");
					}
					tbxQError.BackColor = Color.White;
				}
				catch (Exception)
				{
					isValid = false;
					tbxQError.BackColor = errorColor;
				}
			}

			return isValid;
		}

		/// <summary>
		/// Reparses the text boxes instead of reusing values from CheckValidity, so it is only
		/// correct right after a check of the same text. Any exception, including a missing or
		/// unconfigured neighborhood function, discards the object and returns null. No text box is
		/// marked in that case.
		/// </summary>
		private LearnParams CreateLearnParams()
		{
			if (!isValid)
			{
				learnParams = null;
				return null;
			}

			learnParams = new LearnParams();
			
			try
			{
				learnParams.LearnRate = Double.Parse(tbxLearnRate.Text, 
					NumberFormatInfo.InvariantInfo);
				learnParams.LearnRadius = Double.Parse(tbxRadius.Text,
					NumberFormatInfo.InvariantInfo);
				// Because the radio buttons in a group are exclusive, the else branch covers the
				// exp option.
				if (rdbLearnLinear.Checked)
				{
					double linearRed = Double.Parse(tbxLearnLinear.Text,
						NumberFormatInfo.InvariantInfo);
					learnParams.RateReduction = new LinReduction(linearRed, 0.0);
				}
				else
				{
					double expRed = Double.Parse(tbxLearnExp.Text,
						NumberFormatInfo.InvariantInfo);
					learnParams.RateReduction = new ExpReduction(expRed, 0.0);
				}
				// SelectedIndex is -1 when no neighborhood functions were loaded.
				if (cbxNeighborhood.SelectedIndex < 0)
				{
					throw new Exception("No neighborhood function selected in " +
						"learning parameters dialog!");
				}
				BusinessManager manager = BusinessManager.Instance;
				NeighborFunctionBase neighborFct = 
					manager.NeighborFunctions[cbxNeighborhood.SelectedIndex];
				// A configurable function must be configured before use; this only turns the combo
				// yellow and never shows a message.
				if (neighborFct.IsConfigurable && !neighborFct.IsConfigured)
				{
					throw new Exception("Neighborhood function is not " +
						"configured!");
				}
				learnParams.NeighborFunction = neighborFct;
				if (rdbNeighborLinear.Checked)
				{
					double linearRed = Double.Parse(tbxNeighborLinear.Text,
						NumberFormatInfo.InvariantInfo);
					learnParams.RadiusReduction = new LinReduction(linearRed, 1.0);
				}
				else
				{
					double expRed = Double.Parse(tbxNeighborExp.Text,
						NumberFormatInfo.InvariantInfo);
					learnParams.RadiusReduction = new ExpReduction(expRed, 1.0);
				}
				if (rdbSteps.Checked)
				{
					int steps = Int32.Parse(tbxSteps.Text,
						NumberFormatInfo.InvariantInfo);
					learnParams.Completion = new LearnStepCompletion(steps);
				}
				else
				{
					double qError = Double.Parse(tbxQError.Text,
						NumberFormatInfo.InvariantInfo);
					learnParams.Completion = new QErrorCompletion(qError);
				}
			}
			catch (Exception)
			{
				// The partly filled object is dropped so callers never see a half-built
				// LearnParams.
				learnParams = null;
			}

			return learnParams;
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblLearnRate = new System.Windows.Forms.Label();
			this.tbxLearnRate = new System.Windows.Forms.TextBox();
			this.gbxReduction = new System.Windows.Forms.GroupBox();
			this.tbxLearnExp = new System.Windows.Forms.TextBox();
			this.rdbLearnExp = new System.Windows.Forms.RadioButton();
			this.tbxLearnLinear = new System.Windows.Forms.TextBox();
			this.rdbLearnLinear = new System.Windows.Forms.RadioButton();
			this.gbxNeighborhood = new System.Windows.Forms.GroupBox();
			this.lblReduction = new System.Windows.Forms.Label();
			this.tbxNeighborExp = new System.Windows.Forms.TextBox();
			this.rdbNeighborExp = new System.Windows.Forms.RadioButton();
			this.tbxNeighborLinear = new System.Windows.Forms.TextBox();
			this.rdbNeighborLinear = new System.Windows.Forms.RadioButton();
			this.lblRadius = new System.Windows.Forms.Label();
			this.tbxRadius = new System.Windows.Forms.TextBox();
			this.btnNeighborhood = new System.Windows.Forms.Button();
			this.cbxNeighborhood = new System.Windows.Forms.ComboBox();
			this.gbxFinish = new System.Windows.Forms.GroupBox();
			this.tbxQError = new System.Windows.Forms.TextBox();
			this.rdbQError = new System.Windows.Forms.RadioButton();
			this.tbxSteps = new System.Windows.Forms.TextBox();
			this.rdbSteps = new System.Windows.Forms.RadioButton();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnApply = new System.Windows.Forms.Button();
			this.gbxReduction.SuspendLayout();
			this.gbxNeighborhood.SuspendLayout();
			this.gbxFinish.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblLearnRate
			// 
			this.lblLearnRate.Location = new System.Drawing.Point(8, 8);
			this.lblLearnRate.Name = "lblLearnRate";
			this.lblLearnRate.Size = new System.Drawing.Size(56, 20);
			this.lblLearnRate.TabIndex = 0;
			this.lblLearnRate.Text = "Lernrate:";
			this.lblLearnRate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.lblLearnRate, "Die Lernrate im Bereich [0, 1]");
			// 
			// tbxLearnRate
			// 
			this.tbxLearnRate.Location = new System.Drawing.Point(64, 8);
			this.tbxLearnRate.Name = "tbxLearnRate";
			this.tbxLearnRate.Size = new System.Drawing.Size(80, 20);
			this.tbxLearnRate.TabIndex = 1;
			this.tbxLearnRate.Text = "0.5";
			this.tbxLearnRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxLearnRate, "Die Lernrate im Bereich [0, 1]");
			// 
			// gbxReduction
			// 
			this.gbxReduction.Controls.Add(this.tbxLearnExp);
			this.gbxReduction.Controls.Add(this.rdbLearnExp);
			this.gbxReduction.Controls.Add(this.tbxLearnLinear);
			this.gbxReduction.Controls.Add(this.rdbLearnLinear);
			this.gbxReduction.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxReduction.Location = new System.Drawing.Point(8, 32);
			this.gbxReduction.Name = "gbxReduction";
			this.gbxReduction.Size = new System.Drawing.Size(136, 72);
			this.gbxReduction.TabIndex = 2;
			this.gbxReduction.TabStop = false;
			this.gbxReduction.Text = "Reduktion";
			// 
			// tbxLearnExp
			// 
			this.tbxLearnExp.Location = new System.Drawing.Point(64, 40);
			this.tbxLearnExp.Name = "tbxLearnExp";
			this.tbxLearnExp.Size = new System.Drawing.Size(64, 20);
			this.tbxLearnExp.TabIndex = 3;
			this.tbxLearnExp.Text = "0.999";
			this.tbxLearnExp.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxLearnExp, "Nach jedem Lernschritt wird die Lernrate mit diesem Wert multipliziert");
			// 
			// rdbLearnExp
			// 
			this.rdbLearnExp.Checked = true;
			this.rdbLearnExp.Location = new System.Drawing.Point(8, 40);
			this.rdbLearnExp.Name = "rdbLearnExp";
			this.rdbLearnExp.Size = new System.Drawing.Size(56, 20);
			this.rdbLearnExp.TabIndex = 2;
			this.rdbLearnExp.TabStop = true;
			this.rdbLearnExp.Text = "exp.";
			this.toolTip.SetToolTip(this.rdbLearnExp, "Nach jedem Lernschritt wird die Lernrate mit diesem Wert multipliziert");
			this.rdbLearnExp.CheckedChanged += new System.EventHandler(this.rdbLearnExp_CheckedChanged);
			// 
			// tbxLearnLinear
			// 
			this.tbxLearnLinear.Enabled = false;
			this.tbxLearnLinear.Location = new System.Drawing.Point(64, 16);
			this.tbxLearnLinear.Name = "tbxLearnLinear";
			this.tbxLearnLinear.Size = new System.Drawing.Size(64, 20);
			this.tbxLearnLinear.TabIndex = 1;
			this.tbxLearnLinear.Text = "0.001";
			this.tbxLearnLinear.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxLearnLinear, "Nach jedem Lernschritt wird dieser Wert von der Lernrate abgezogen");
			// 
			// rdbLearnLinear
			// 
			this.rdbLearnLinear.Location = new System.Drawing.Point(8, 16);
			this.rdbLearnLinear.Name = "rdbLearnLinear";
			this.rdbLearnLinear.Size = new System.Drawing.Size(56, 20);
			this.rdbLearnLinear.TabIndex = 0;
			this.rdbLearnLinear.Text = "linear";
			this.toolTip.SetToolTip(this.rdbLearnLinear, "Nach jedem Lernschritt wird dieser Wert von der Lernrate abgezogen");
			this.rdbLearnLinear.CheckedChanged += new System.EventHandler(this.rdbLearnLinear_CheckedChanged);
			// 
			// gbxNeighborhood
			// 
			this.gbxNeighborhood.Controls.Add(this.lblReduction);
			this.gbxNeighborhood.Controls.Add(this.tbxNeighborExp);
			this.gbxNeighborhood.Controls.Add(this.rdbNeighborExp);
			this.gbxNeighborhood.Controls.Add(this.tbxNeighborLinear);
			this.gbxNeighborhood.Controls.Add(this.rdbNeighborLinear);
			this.gbxNeighborhood.Controls.Add(this.lblRadius);
			this.gbxNeighborhood.Controls.Add(this.tbxRadius);
			this.gbxNeighborhood.Controls.Add(this.btnNeighborhood);
			this.gbxNeighborhood.Controls.Add(this.cbxNeighborhood);
			this.gbxNeighborhood.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxNeighborhood.Location = new System.Drawing.Point(8, 112);
			this.gbxNeighborhood.Name = "gbxNeighborhood";
			this.gbxNeighborhood.Size = new System.Drawing.Size(136, 152);
			this.gbxNeighborhood.TabIndex = 3;
			this.gbxNeighborhood.TabStop = false;
			this.gbxNeighborhood.Text = "Nachbarschaftsfkt.";
			// 
			// lblReduction
			// 
			this.lblReduction.Location = new System.Drawing.Point(8, 72);
			this.lblReduction.Name = "lblReduction";
			this.lblReduction.Size = new System.Drawing.Size(120, 23);
			this.lblReduction.TabIndex = 8;
			this.lblReduction.Text = "Reduktion";
			this.lblReduction.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbxNeighborExp
			// 
			this.tbxNeighborExp.Location = new System.Drawing.Point(64, 120);
			this.tbxNeighborExp.Name = "tbxNeighborExp";
			this.tbxNeighborExp.Size = new System.Drawing.Size(64, 20);
			this.tbxNeighborExp.TabIndex = 7;
			this.tbxNeighborExp.Text = "0.9985";
			this.tbxNeighborExp.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxNeighborExp, "Nach jedem Lernschritt wird der Lernradius mit diesem Wert multipliziert");
			// 
			// rdbNeighborExp
			// 
			this.rdbNeighborExp.Checked = true;
			this.rdbNeighborExp.Location = new System.Drawing.Point(8, 120);
			this.rdbNeighborExp.Name = "rdbNeighborExp";
			this.rdbNeighborExp.Size = new System.Drawing.Size(56, 20);
			this.rdbNeighborExp.TabIndex = 6;
			this.rdbNeighborExp.TabStop = true;
			this.rdbNeighborExp.Text = "exp.";
			this.toolTip.SetToolTip(this.rdbNeighborExp, "Nach jedem Lernschritt wird der Lernradius mit diesem Wert multipliziert");
			this.rdbNeighborExp.CheckedChanged += new System.EventHandler(this.rdbNeighborExp_CheckedChanged);
			// 
			// tbxNeighborLinear
			// 
			this.tbxNeighborLinear.Enabled = false;
			this.tbxNeighborLinear.Location = new System.Drawing.Point(64, 96);
			this.tbxNeighborLinear.Name = "tbxNeighborLinear";
			this.tbxNeighborLinear.Size = new System.Drawing.Size(64, 20);
			this.tbxNeighborLinear.TabIndex = 5;
			this.tbxNeighborLinear.Text = "0.01";
			this.tbxNeighborLinear.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxNeighborLinear, "Nach jedem Lernschritt wird dieser Wert vom Lernradius abgezogen");
			// 
			// rdbNeighborLinear
			// 
			this.rdbNeighborLinear.Location = new System.Drawing.Point(8, 96);
			this.rdbNeighborLinear.Name = "rdbNeighborLinear";
			this.rdbNeighborLinear.Size = new System.Drawing.Size(56, 20);
			this.rdbNeighborLinear.TabIndex = 4;
			this.rdbNeighborLinear.Text = "linear";
			this.toolTip.SetToolTip(this.rdbNeighborLinear, "Nach jedem Lernschritt wird dieser Wert vom Lernradius abgezogen");
			this.rdbNeighborLinear.CheckedChanged += new System.EventHandler(this.rdbNeighborLinear_CheckedChanged);
			// 
			// lblRadius
			// 
			this.lblRadius.Location = new System.Drawing.Point(8, 48);
			this.lblRadius.Name = "lblRadius";
			this.lblRadius.Size = new System.Drawing.Size(48, 20);
			this.lblRadius.TabIndex = 3;
			this.lblRadius.Text = "Radius:";
			this.lblRadius.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.lblRadius, "Der Lernradius bestimmt die Ausdehnung der Nachbarschaftsfunktion auf der SOM");
			// 
			// tbxRadius
			// 
			this.tbxRadius.Location = new System.Drawing.Point(56, 48);
			this.tbxRadius.Name = "tbxRadius";
			this.tbxRadius.Size = new System.Drawing.Size(72, 20);
			this.tbxRadius.TabIndex = 2;
			this.tbxRadius.Text = "25";
			this.tbxRadius.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxRadius, "Der Lernradius bestimmt die Ausdehnung der Nachbarschaftsfunktion auf der SOM");
			// 
			// btnNeighborhood
			// 
			this.btnNeighborhood.Enabled = false;
			this.btnNeighborhood.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnNeighborhood.Location = new System.Drawing.Point(104, 16);
			this.btnNeighborhood.Name = "btnNeighborhood";
			this.btnNeighborhood.Size = new System.Drawing.Size(24, 20);
			this.btnNeighborhood.TabIndex = 1;
			this.btnNeighborhood.Text = "...";
			this.toolTip.SetToolTip(this.btnNeighborhood, "Nachbarschaftsfunktion konfigurieren");
			this.btnNeighborhood.Click += new System.EventHandler(this.btnNeighborhood_Click);
			// 
			// cbxNeighborhood
			// 
			this.cbxNeighborhood.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxNeighborhood.Location = new System.Drawing.Point(8, 16);
			this.cbxNeighborhood.Name = "cbxNeighborhood";
			this.cbxNeighborhood.Size = new System.Drawing.Size(96, 21);
			this.cbxNeighborhood.TabIndex = 0;
			this.toolTip.SetToolTip(this.cbxNeighborhood, "Ausgewählte Nachbarschaftsfunktion");
			this.cbxNeighborhood.SelectedIndexChanged += new System.EventHandler(this.cbxNeighborhood_SelectedIndexChanged);
			// 
			// gbxFinish
			// 
			this.gbxFinish.Controls.Add(this.tbxQError);
			this.gbxFinish.Controls.Add(this.rdbQError);
			this.gbxFinish.Controls.Add(this.tbxSteps);
			this.gbxFinish.Controls.Add(this.rdbSteps);
			this.gbxFinish.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxFinish.Location = new System.Drawing.Point(8, 272);
			this.gbxFinish.Name = "gbxFinish";
			this.gbxFinish.Size = new System.Drawing.Size(136, 72);
			this.gbxFinish.TabIndex = 4;
			this.gbxFinish.TabStop = false;
			this.gbxFinish.Text = "Ende des Trainings";
			// 
			// tbxQError
			// 
			this.tbxQError.Enabled = false;
			this.tbxQError.Location = new System.Drawing.Point(72, 40);
			this.tbxQError.Name = "tbxQError";
			this.tbxQError.Size = new System.Drawing.Size(56, 20);
			this.tbxQError.TabIndex = 3;
			this.tbxQError.Text = "0.02";
			this.tbxQError.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxQError, "Wenn der Quantisierungsfehler kleiner als der angegebene Wert ist, wird der Lern" +
				"vorgang angehalten");
			// 
			// rdbQError
			// 
			this.rdbQError.Location = new System.Drawing.Point(8, 40);
			this.rdbQError.Name = "rdbQError";
			this.rdbQError.Size = new System.Drawing.Size(64, 20);
			this.rdbQError.TabIndex = 2;
			this.rdbQError.Text = "Q-Error";
			this.toolTip.SetToolTip(this.rdbQError, "Wenn der Quantisierungsfehler kleiner als der angegebene Wert ist, wird der Lern" +
				"vorgang angehalten");
			this.rdbQError.CheckedChanged += new System.EventHandler(this.rdbQError_CheckedChanged);
			// 
			// tbxSteps
			// 
			this.tbxSteps.Location = new System.Drawing.Point(72, 16);
			this.tbxSteps.Name = "tbxSteps";
			this.tbxSteps.Size = new System.Drawing.Size(56, 20);
			this.tbxSteps.TabIndex = 1;
			this.tbxSteps.Text = "2000";
			this.tbxSteps.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxSteps, "Nach der angegebenen Zahl von Lernschritten wird der Lernvorgang angehalten");
			// 
			// rdbSteps
			// 
			this.rdbSteps.Checked = true;
			this.rdbSteps.Location = new System.Drawing.Point(8, 16);
			this.rdbSteps.Name = "rdbSteps";
			this.rdbSteps.Size = new System.Drawing.Size(64, 20);
			this.rdbSteps.TabIndex = 0;
			this.rdbSteps.TabStop = true;
			this.rdbSteps.Text = "Schritte";
			this.toolTip.SetToolTip(this.rdbSteps, "Nach der angegebenen Zahl von Lernschritten wird der Lernvorgang angehalten");
			this.rdbSteps.CheckedChanged += new System.EventHandler(this.rdbSteps_CheckedChanged);
			// 
			// toolTip
			// 
			this.toolTip.AutoPopDelay = 10000;
			this.toolTip.InitialDelay = 500;
			this.toolTip.ReshowDelay = 100;
			// 
			// btnApply
			// 
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(80, 350);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(64, 20);
			this.btnApply.TabIndex = 5;
			this.btnApply.Text = "Anwenden";
			this.toolTip.SetToolTip(this.btnApply, "Die getroffenen Einstellungen übernehmen");
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// LearnParamDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(154, 382);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.gbxFinish);
			this.Controls.Add(this.gbxNeighborhood);
			this.Controls.Add(this.gbxReduction);
			this.Controls.Add(this.tbxLearnRate);
			this.Controls.Add(this.lblLearnRate);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LearnParamDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Lernparameter";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LearnParamDialog_Closing);
			this.gbxReduction.ResumeLayout(false);
			this.gbxReduction.PerformLayout();
			this.gbxNeighborhood.ResumeLayout(false);
			this.gbxNeighborhood.PerformLayout();
			this.gbxFinish.ResumeLayout(false);
			this.gbxFinish.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region private window event methods
		/// <summary>
		/// Closing is cancelled and the form is hidden instead, so the same instance keeps its
		/// entered values and subscribers and can be shown again.
		/// </summary>
		private void LearnParamDialog_Closing(object sender, CancelEventArgs e)
		{
			this.Hide();
			e.Cancel = true;
		}

		/// <summary>
		/// Each radio handler enables only its own text box; CheckValidity skips the unchecked
		/// option, so disabled boxes are never validated.
		/// </summary>
		private void rdbLearnLinear_CheckedChanged(object sender, EventArgs e)
		{
			tbxLearnLinear.Enabled = rdbLearnLinear.Checked;
		}

		private void rdbLearnExp_CheckedChanged(object sender, EventArgs e)
		{
			tbxLearnExp.Enabled = rdbLearnExp.Checked;
		}

		private void rdbNeighborLinear_CheckedChanged(object sender, EventArgs e)
		{
			tbxNeighborLinear.Enabled = rdbNeighborLinear.Checked;
		}

		private void rdbNeighborExp_CheckedChanged(object sender, EventArgs e)
		{
			tbxNeighborExp.Enabled = rdbNeighborExp.Checked;
		}

		private void rdbSteps_CheckedChanged(object sender, EventArgs e)
		{
			tbxSteps.Enabled = rdbSteps.Checked;
		}

		private void rdbQError_CheckedChanged(object sender, EventArgs e)
		{
			tbxQError.Enabled = rdbQError.Checked;
		}

		/// <summary>
		/// The configure button is enabled only for configurable functions, and an unconfigured one
		/// is shown in yellow.
		/// </summary>
		private void cbxNeighborhood_SelectedIndexChanged(object sender, EventArgs e)
		{
			int index = cbxNeighborhood.SelectedIndex;
			BusinessManager manager = BusinessManager.Instance;
			NeighborFunctionBase neighborFct = manager.NeighborFunctions[index];

			btnNeighborhood.Enabled = neighborFct.IsConfigurable;
			cbxNeighborhood.BackColor = (neighborFct.IsConfigurable &&
				!neighborFct.IsConfigured) ? Color.FromArgb(255, 255, 127) : Color.White;
		}

		/// <summary>
		/// After Configure returns, only the combo color is updated; learnParams is not rebuilt
		/// until Apply is pressed.
		/// </summary>
		private void btnNeighborhood_Click(object sender, EventArgs e)
		{
			int index = cbxNeighborhood.SelectedIndex;
			BusinessManager manager = BusinessManager.Instance;
			NeighborFunctionBase neighborFct = manager.NeighborFunctions[index];

			neighborFct.Configure();
			cbxNeighborhood.BackColor = (!neighborFct.IsConfigured) ? 
				Color.FromArgb(255, 255, 127) : Color.White;
		}

		/// <summary>
		/// On a failed check no event is raised and learnParams keeps its previous value, while
		/// IsValid now reports false.
		/// </summary>
		private void btnApply_Click(object sender, EventArgs e)
		{
			if (CheckValidity()) 
			{
				// Create Parameter object
				CreateLearnParams();
				// Raised even when CreateLearnParams returned null, for example for an
				// unconfigured neighborhood function.
				OnLearnParamsApplied();
			}
		}
		#endregion
	}
}
