/*
 * A small tool window that controls a shared trainer. The play/pause button starts, pauses or
 * continues training, depending on the trainer's current state, and the stop button stops it. The
 * trainer's step events fill the read-only status fields, and its completion event resets the
 * buttons. The constructor subscribes to the trainer before the controls are built. Closing only
 * hides the window, so the same instance and its subscriptions stay alive.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

using Sombrero.BusinessLogic;
using Sombrero.BusinessLogic.Learning;
using Sombrero.BusinessLogic.Som;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;

namespace Sombrero.Gui.Dialogs
{
	public class TrainingDialog : Form
	{
		private Trainer trainer;

		private System.Windows.Forms.Button btnPlayPause;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ImageList iconList;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Label lblSteps;
		private System.Windows.Forms.TextBox tbxSteps;
		private System.Windows.Forms.GroupBox gbxStatus;
		private System.Windows.Forms.Label lblRate;
		private System.Windows.Forms.TextBox tbxRate;
		private System.Windows.Forms.Label lblRadius;
		private System.Windows.Forms.TextBox tbxRadius;
		private System.Windows.Forms.TextBox tbxQError;
		private System.Windows.Forms.Label lblQError;
		private System.ComponentModel.IContainer components;

		public TrainingDialog()
		{
			// The trainer comes from the BusinessManager singleton, so every caller of that
			// singleton drives the same training run this dialog shows.
			trainer = BusinessManager.Instance.Trainer;
			trainer.StepComplete += new TrainingEventHandler(trainer_StepComplete);
			trainer.TrainingComplete += new TrainingEventHandler(trainer_TrainingComplete);
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrainingDialog));
			this.btnPlayPause = new System.Windows.Forms.Button();
			this.iconList = new System.Windows.Forms.ImageList(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnStop = new System.Windows.Forms.Button();
			this.lblSteps = new System.Windows.Forms.Label();
			this.tbxSteps = new System.Windows.Forms.TextBox();
			this.lblRate = new System.Windows.Forms.Label();
			this.tbxRate = new System.Windows.Forms.TextBox();
			this.lblRadius = new System.Windows.Forms.Label();
			this.tbxRadius = new System.Windows.Forms.TextBox();
			this.tbxQError = new System.Windows.Forms.TextBox();
			this.lblQError = new System.Windows.Forms.Label();
			this.gbxStatus = new System.Windows.Forms.GroupBox();
			this.gbxStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnPlayPause
			// 
			this.btnPlayPause.ImageIndex = 0;
			this.btnPlayPause.ImageList = this.iconList;
			this.btnPlayPause.Location = new System.Drawing.Point(68, 8);
			this.btnPlayPause.Name = "btnPlayPause";
			this.btnPlayPause.Size = new System.Drawing.Size(50, 25);
			this.btnPlayPause.TabIndex = 1;
			this.toolTip.SetToolTip(this.btnPlayPause, "Training beginnen");
			this.btnPlayPause.Click += new System.EventHandler(this.btnPlayPause_Click);
			// 
			// iconList
			// 
			this.iconList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconList.ImageStream")));
			this.iconList.TransparentColor = System.Drawing.Color.White;
			this.iconList.Images.SetKeyName(0, "btn_play.png");
			this.iconList.Images.SetKeyName(1, "btn_pause.png");
			this.iconList.Images.SetKeyName(2, "btn_stop.png");
			// 
			// btnStop
			// 
			this.btnStop.Enabled = false;
			this.btnStop.ImageIndex = 2;
			this.btnStop.ImageList = this.iconList;
			this.btnStop.Location = new System.Drawing.Point(124, 8);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(50, 25);
			this.btnStop.TabIndex = 2;
			this.toolTip.SetToolTip(this.btnStop, "Training beenden");
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// lblSteps
			// 
			this.lblSteps.Location = new System.Drawing.Point(8, 16);
			this.lblSteps.Name = "lblSteps";
			this.lblSteps.Size = new System.Drawing.Size(48, 20);
			this.lblSteps.TabIndex = 3;
			this.lblSteps.Text = "Schritte:";
			this.lblSteps.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.lblSteps, "Anzahl durchgeführter Lernschritte");
			// 
			// tbxSteps
			// 
			this.tbxSteps.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tbxSteps.Location = new System.Drawing.Point(56, 16);
			this.tbxSteps.Name = "tbxSteps";
			this.tbxSteps.ReadOnly = true;
			this.tbxSteps.Size = new System.Drawing.Size(48, 20);
			this.tbxSteps.TabIndex = 0;
			this.tbxSteps.Text = "0";
			this.tbxSteps.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxSteps, "Anzahl durchgeführter Lernschritte");
			// 
			// lblRate
			// 
			this.lblRate.Location = new System.Drawing.Point(120, 16);
			this.lblRate.Name = "lblRate";
			this.lblRate.Size = new System.Drawing.Size(56, 20);
			this.lblRate.TabIndex = 5;
			this.lblRate.Text = "Lernrate:";
			this.lblRate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.lblRate, "aktuelle Lernrate");
			// 
			// tbxRate
			// 
			this.tbxRate.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tbxRate.Location = new System.Drawing.Point(168, 16);
			this.tbxRate.Name = "tbxRate";
			this.tbxRate.ReadOnly = true;
			this.tbxRate.Size = new System.Drawing.Size(48, 20);
			this.tbxRate.TabIndex = 6;
			this.tbxRate.Text = "0.000";
			this.tbxRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxRate, "aktuelle Lernrate");
			// 
			// lblRadius
			// 
			this.lblRadius.Location = new System.Drawing.Point(120, 40);
			this.lblRadius.Name = "lblRadius";
			this.lblRadius.Size = new System.Drawing.Size(56, 20);
			this.lblRadius.TabIndex = 7;
			this.lblRadius.Text = "Radius:";
			this.lblRadius.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.lblRadius, "aktueller Lernradius");
			// 
			// tbxRadius
			// 
			this.tbxRadius.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tbxRadius.Location = new System.Drawing.Point(168, 40);
			this.tbxRadius.Name = "tbxRadius";
			this.tbxRadius.ReadOnly = true;
			this.tbxRadius.Size = new System.Drawing.Size(48, 20);
			this.tbxRadius.TabIndex = 8;
			this.tbxRadius.Text = "0.00";
			this.tbxRadius.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxRadius, "aktueller Lernradius");
			// 
			// tbxQError
			// 
			this.tbxQError.BackColor = System.Drawing.SystemColors.ControlLight;
			this.tbxQError.Location = new System.Drawing.Point(56, 40);
			this.tbxQError.Name = "tbxQError";
			this.tbxQError.ReadOnly = true;
			this.tbxQError.Size = new System.Drawing.Size(48, 20);
			this.tbxQError.TabIndex = 10;
			this.tbxQError.Text = "0.000";
			this.tbxQError.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip.SetToolTip(this.tbxQError, "durchschnittl. Quantisierungsfehler");
			// 
			// lblQError
			// 
			this.lblQError.Location = new System.Drawing.Point(8, 40);
			this.lblQError.Name = "lblQError";
			this.lblQError.Size = new System.Drawing.Size(48, 20);
			this.lblQError.TabIndex = 9;
			this.lblQError.Text = "Q-Error:";
			this.lblQError.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.lblQError, "durchschnittl. Quantisierungsfehler");
			// 
			// gbxStatus
			// 
			this.gbxStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gbxStatus.Controls.Add(this.tbxQError);
			this.gbxStatus.Controls.Add(this.lblQError);
			this.gbxStatus.Controls.Add(this.tbxRadius);
			this.gbxStatus.Controls.Add(this.tbxRate);
			this.gbxStatus.Controls.Add(this.tbxSteps);
			this.gbxStatus.Controls.Add(this.lblSteps);
			this.gbxStatus.Controls.Add(this.lblRate);
			this.gbxStatus.Controls.Add(this.lblRadius);
			this.gbxStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxStatus.Location = new System.Drawing.Point(8, 36);
			this.gbxStatus.Name = "gbxStatus";
			this.gbxStatus.Size = new System.Drawing.Size(224, 72);
			this.gbxStatus.TabIndex = 5;
			this.gbxStatus.TabStop = false;
			this.gbxStatus.Text = "Status";
			// 
			// TrainingDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(242, 116);
			this.Controls.Add(this.gbxStatus);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.btnPlayPause);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrainingDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Trainer";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LearnControlDialog_Closing);
			this.gbxStatus.ResumeLayout(false);
			this.gbxStatus.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion


		private void LearnControlDialog_Closing(object sender, CancelEventArgs e)
		{
			this.Hide();
			// Cancelling the close keeps the form undisposed, so it can be shown again later
			// without recreating it.
			e.Cancel = true;
		}


		private void btnPlayPause_Click(object sender, EventArgs e)
		{
			//test parameters
			Sombrero.BusinessLogic.ApplicationContext context = Sombrero.BusinessLogic.ApplicationContext.Instance;
			Som som = context.Som as Som;
			LearnParams learnParams = context.LearnParams as LearnParams;
			IDataSource dataSource = context.DataSource;
			IStandardizer standardizer = context.Standardizer;
			// Because of the 'as' casts, a Som or LearnParams of another type counts as missing
			// too; the click then does nothing.
			if (som == null || learnParams == null || dataSource== null || standardizer == null) return;
		
			// do what our current state requires us to do...
			TrainerState state = trainer.State;
			// Image index 0 is play and 1 is pause, matching the iconList keys. The tooltip always
			// names what the next click will do.
			switch(state)
			{
				case TrainerState.NotStarted:
				case TrainerState.Stopped:
					trainer.Start(som, learnParams, dataSource, standardizer);
					btnPlayPause.ImageIndex = 1;
					btnStop.Enabled = true;
					toolTip.SetToolTip(this.btnPlayPause, "Training unterbrechen");
					break;
				case TrainerState.Running:
					trainer.Pause();
					btnPlayPause.ImageIndex = 0;
					toolTip.SetToolTip(this.btnPlayPause, "Training fortsetzen");
					break;
				case TrainerState.Paused:
					// Resuming passes the LearnParams read from the context on this click, not the
					// ones handed to Start.
					trainer.Continue(learnParams);
					btnPlayPause.ImageIndex = 1;
					toolTip.SetToolTip(this.btnPlayPause, "Training unterbrechen");
					break;
			}
		}


		private void btnStop_Click(object sender, EventArgs e)
		{
			// The buttons are not reset here; that happens only in trainer_TrainingComplete.
			trainer.Stop();
		}


		private void trainer_StepComplete(object sender, TrainingEventArgs e)
		{
			PlugIn.BusinessLogic.ISnapShot snapShot = e.SnapShot;
			// A step without a snapshot leaves the displayed values unchanged.
			if (snapShot == null)
				return;
			
			// set learning values
			PlugIn.BusinessLogic.Learning.ILearnParams learnParams = snapShot.LearnParams;
			PlugIn.BusinessLogic.Som.ISom som = snapShot.Som;
			this.tbxSteps.Text = learnParams.LearnSteps.ToString();
			// Fixed decimals in invariant format make the display culture-independent: 0.12345
			// shows as "0.123", and a radius of 2.5 shows as "2.50".
			this.tbxQError.Text = som.Winners.AverageQError.ToString("f3", NumberFormatInfo.InvariantInfo);
			this.tbxRate.Text = learnParams.LearnRate.ToString("f3", NumberFormatInfo.InvariantInfo);
			this.tbxRadius.Text = learnParams.LearnRadius.ToString("f2", NumberFormatInfo.InvariantInfo);			
		}


		private void trainer_TrainingComplete(object sender, TrainingEventArgs e)
		{
			// reset the buttons...
			btnStop.Enabled = false;
			btnPlayPause.ImageIndex = 0;
			toolTip.SetToolTip(this.btnPlayPause, "Training beginnen");
		}

		/// <summary>
		/// Enables the dialog's buttons.
		/// </summary>
		public void EnableButtons()
		{
			// Only btnPlayPause is enabled here; btnStop keeps whatever state training has given
			// it.
			this.btnPlayPause.Enabled = true;
		}

		/// <summary>
		/// Disables the dialog's buttons.
		/// </summary>
		public void DisableButtons()
		{
			// Focus moves to the group box first, so it does not stay on the button that is about
			// to be disabled.
			this.gbxStatus.Focus();
			this.btnPlayPause.Enabled = false;
		}
	}
}
