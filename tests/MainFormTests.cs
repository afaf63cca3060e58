/*
 * Tests the main window's menus, its tool windows and the training controls by calling the form's
 * own handlers. xUnit makes a new instance, and so a new shown MainForm, for each test, while the
 * BusinessManager and the ApplicationContext are shared singletons, so a map made by NewMap or
 * parameters set by ApplySteps stay in place for later tests. A modal dialog is answered by a
 * Gui.Answer that is queued before the click that opens it. Training tests wait for a condition by
 * pumping window messages through Gui.Pump instead of blocking the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Sombrero.BusinessLogic;
using Sombrero.BusinessLogic.Learning;
using Sombrero.BusinessLogic.Som;
using Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology;
using Sombrero.Gui;
using Sombrero.Gui.Dialogs;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Distance;
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.Gui;
using Xunit;
using ApplicationContext = Sombrero.BusinessLogic.ApplicationContext;

namespace Sombrero.Tests
{
	/// <summary>The main window's menus and tool windows, driven through its own handlers.</summary>
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// These singletons outlive every test, so each test sets up the map or parameters it needs
		/// instead of relying on what an earlier test left.
		/// </summary>
		private static readonly BusinessManager manager = BusinessManager.Instance;
		private static readonly ApplicationContext context = ApplicationContext.Instance;
		/// <summary>
		/// The colour that the dialogs give a refused field.
		/// </summary>
		private static readonly Color invalid = Color.FromArgb(255, 255, 127);

		private readonly MainForm form = new MainForm();

		public MainFormTests()
		{
			form.Show();
		}

		public void Dispose()
		{
			// The form is only hidden; the closing test explains why a real Close would disturb
			// later tests.
			form.Hide();
		}

		/// <summary>Selects the item with the text in one of a dialog's combo boxes.</summary>
		private static void Choose(Form dialog, string comboBox, string item)
		{
			ComboBox list = Gui.Field<ComboBox>(dialog, comboBox);
			list.SelectedIndex = list.Items.IndexOf(item);
		}

		/// <summary>A 3 x 3 map on three labelled points, registered in the context as "Neu..." does.</summary>
		private static void NewMap()
		{
			// Uses the first registered distance and standardizer; the data source has one numeric
			// column with 0, 1 and 2.
			manager.CreateSom(TrainingTests.Sized(new Matrix2DTopology(context), 3, 3), manager.Distances[0],
				ArffTests.LoadArff("@relation p\n@attribute name string\n@attribute x numeric\n@data\na,0\nb,1\nc,2\n"),
				manager.Standardizers[0]);
		}

		[Fact]
		public void NewMapIsRefusedUntilItsSourceIsConfiguredAndThenBuiltAsChosen()
		{
			bool refused = false;
			// Everything in here runs while the modal new-map dialog is open; each nested Answer
			// is queued before the button that opens its dialog.
			Gui.Answer("Neue SOM anlegen...", dialog =>
			{
				Choose(dialog, "cbxTopology", "Torus");
				// A 5 by 2 torus gives the 10 neurons asserted below.
				Gui.Answer("Torus-Topologie", topology => Gui.Configure(topology, "5", "2", "Manhattan-Nachbarschaft"));
				Gui.Field<Button>(dialog, "btnConfigTopology").PerformClick();
				Choose(dialog, "cbxDistance", "Manhattan-Distanz");
				// Initial weights are drawn from 2.0..3.0, which the InRange check confirms for
				// every neuron.
				Gui.Answer("Zufällige Initialisierung", initializer => Gui.Configure(initializer, "2.0", "3.0"));
				Gui.Field<Button>(dialog, "btnConfigInitializer").PerformClick();

				Gui.Field<TabControl>(dialog, "tabs").SelectedIndex = 1;
				Choose(dialog, "cbxDataSource", "ARFF Datenstrom");
				Gui.Press(dialog, "OK");
				// The first OK comes while the stream source is still unconfigured; the dialog
				// stays open and marks the data-source box as refused.
				refused = dialog.Visible && Gui.Field<ComboBox>(dialog, "cbxDataSource").BackColor == invalid;
				Gui.Answer("ARFF Datenstrom", source => Gui.Configure(source,
					ArffTests.WriteArff("@relation s\n@attribute name string\n@attribute x numeric\n@attribute y numeric\n@data\na,0,1\nb,1,0\n"),
					"ASCII", "1", "1", "2"));
				Gui.Field<Button>(dialog, "btnConfigDataSource").PerformClick();
				Gui.Press(dialog, "OK");
			});
			Gui.Click(form, "itemNew_Click");

			Assert.True(refused);
			ISom som = context.Som;
			Assert.Equal("Torus", ((TorusTopology)som.Topology).Name);
			Assert.Equal(10, som.NumNeurons);
			Assert.Equal("Manhattan-Distanz", ((DistanceBase)som.Distance).Name);
			// Two input neurons match x and y; the name column is not an input.
			Assert.Equal(2, som.NumInputNeurons);
			for (int n = 0; n < som.NumNeurons; n++)
				Assert.All(som[n], weight => Assert.InRange(weight, 2.0, 3.0));
			Assert.Equal(2, context.DataSource.DataPool.Rows.Count);
			// Once a map exists, the play button is enabled.
			Assert.True(Gui.Field<Button>(Gui.Field<TrainingDialog>(form, "dlgTraining"), "btnPlayPause").Enabled);
		}

		[Fact]
		public void DataPreviewShowsBothPoolsOfTheChosenSource()
		{
			ISom current = context.Som;
			DataTable raw = null, standardized = null;
			Gui.Answer("Neue SOM anlegen...", dialog =>
			{
				Gui.Field<TabControl>(dialog, "tabs").SelectedIndex = 1;
				Choose(dialog, "cbxDataSource", "ARFF Datei");
				Gui.Answer("ARFF Datenquelle", source => Gui.Configure(source,
					ArffTests.WriteArff("@relation v\n@attribute name string\n@attribute x numeric\n@data\na,4\nb,6\nc,5\n"), "ASCII"));
				Gui.Field<Button>(dialog, "btnConfigDataSource").PerformClick();
				// Both tables are taken from the grids before OK closes the inspector.
				Gui.Answer("Data Inspector", inspector =>
				{
					raw = ((DataView)Gui.Field<DataGrid>(inspector, "gridDataPool").DataSource).Table;
					standardized = ((DataView)Gui.Field<DataGrid>(inspector, "gridStandardized").DataSource).Table;
					Gui.Press(inspector, "OK");
				});
				Gui.Press(dialog, "Daten ansehen...");
				// Cancelling the new-map dialog leaves the current map in the context, as the last
				// assertion checks.
				Gui.Press(dialog, "Abbr.");
			});
			Gui.Click(form, "itemNew_Click");

			Assert.Equal(6.0, raw.Rows[1]["x"]);
			// x holds 4, 6 and 5 with a range of 4..6, which gives 0, 1 and 0.5.
			Assert.Equal(new object[] { 0.0, 1.0, 0.5 }, Array.ConvertAll(standardized.Select(), r => r[0]));
			Assert.Same(current, context.Som);
		}

		[Fact]
		public void LearnParametersAreTakenOnlyWhenValid()
		{
			LearnParamDialog dialog = Gui.Field<LearnParamDialog>(form, "dlgLearnParams");
			TextBox rate = Gui.Field<TextBox>(dialog, "tbxLearnRate");
			object before = context.LearnParams;
			rate.Text = "1.5";
			Gui.Press(dialog, "Anwenden");
			// A refused learning rate of 1.5 leaves the context's parameters object unchanged.
			Assert.Same(before, context.LearnParams);
			Assert.Equal(invalid, rate.BackColor);

			rate.Text = "0.25";
			Gui.Field<RadioButton>(dialog, "rdbLearnLinear").Checked = true;
			Gui.Field<TextBox>(dialog, "tbxRadius").Text = "7";
			Gui.Field<TextBox>(dialog, "tbxSteps").Text = "300";
			Choose(dialog, "cbxNeighborhood", "Kegel");
			Gui.Press(dialog, "Anwenden");
			LearnParams learnParams = (LearnParams)context.LearnParams;
			// One reduction step takes the rate from 0.25 to 0.249 and the radius from 7 to 7 ×
			// 0.9985.
			Assert.Equal(0.249, learnParams.ReduceLearnRate(), 9);
			Assert.Equal(7 * 0.9985, learnParams.ReduceLearnRadius(), 9);
			Assert.Equal("Kegel", ((NeighborFunctionBase)learnParams.NeighborFunction).Name);
			SnapShot snapShot = new SnapShot(null, learnParams, null, null, 0, 0);
			learnParams.LearnSteps = 299;
			// The run counts as completed once LearnSteps reaches the 300 entered, and not at 299.
			Assert.False(learnParams.IsCompleted(snapShot));
			learnParams.LearnSteps = 300;
			Assert.True(learnParams.IsCompleted(snapShot));
		}

		[Fact]
		public void TrainerButtonsStartPauseContinueAndStopTheTraining()
		{
			NewMap();
			// A million steps keep the run from ending on its own during the test.
			LearnParams learnParams = ApplySteps("1000000");
			TrainingDialog dialog = Gui.Field<TrainingDialog>(form, "dlgTraining");
			Trainer trainer = manager.Trainer;
			List<TrainerState> states = new List<TrainerState>();
			StateEventHandler changed = (sender, e) => states.Add(e.NewState);
			trainer.StateChanged += changed;

			Gui.Click(dialog, "btnPlayPause_Click");
			// Waiting for three steps shows that the training really runs before it is paused.
			Assert.True(Gui.Pump(() => learnParams.LearnSteps >= 3));
			Gui.Click(dialog, "btnPlayPause_Click");
			Assert.True(Gui.Pump(() => trainer.State == TrainerState.Paused));
			int steps = learnParams.LearnSteps;
			// Once the box shows the paused count, 200 ms without a new step show that the pause
			// holds.
			Assert.True(Gui.Pump(() => Gui.Field<TextBox>(dialog, "tbxSteps").Text == steps.ToString()));
			Thread.Sleep(200);
			Assert.Equal(steps, learnParams.LearnSteps);

			Gui.Click(dialog, "btnPlayPause_Click");
			Assert.True(Gui.Pump(() => learnParams.LearnSteps > steps));
			Gui.Click(dialog, "btnStop_Click");
			// Stopped is asserted directly after the click, while the button is disabled only
			// after messages are pumped.
			Assert.Equal(TrainerState.Stopped, trainer.State);
			Assert.True(Gui.Pump(() => !Gui.Field<Button>(dialog, "btnStop").Enabled));
			trainer.StateChanged -= changed;
			// Each click changes the state exactly once, in this order.
			Assert.Equal(new[] { TrainerState.Running, TrainerState.Paused, TrainerState.Running, TrainerState.Stopped }, states.ToArray());
		}

		[Fact]
		public void StartingTheTrainerAgainWhileItRunsBeginsAFreshRun()
		{
			NewMap();
			LearnParams endless = ApplySteps("1000000");
			LearnParams fresh = ApplySteps("5");
			Trainer trainer = manager.Trainer;
			Som som = (Som)context.Som;

			trainer.Start(som, endless, context.DataSource, context.Standardizer);
			Assert.True(Gui.Pump(() => endless.LearnSteps >= 3));
			// Starting fresh while endless runs must leave the trainer stopped with fresh at
			// exactly its five steps.
			trainer.Start(som, fresh, context.DataSource, context.Standardizer);
			Assert.True(Gui.Pump(() => fresh.LearnSteps == 5 && trainer.State == TrainerState.Stopped));
		}

		[Fact]
		public void AConfigDialogWithoutAttributesClosesOnOkWithAnEmptyConfiguration()
		{
			// A null attribute list gives a dialog with no fields.
			IConfigDialog dialog = context.CreateConfigDialog("Leer", null);
			Gui.Answer("Leer", empty => Gui.Press(empty, "OK"));
			Assert.Equal(DialogResult.OK, dialog.ShowDialog());
			Assert.Empty(dialog.Configuration);
		}

		/// <summary>Applies the step count in the Lernparameter window and returns the parameters it puts into the context.</summary>
		private LearnParams ApplySteps(string steps)
		{
			LearnParamDialog dialog = Gui.Field<LearnParamDialog>(form, "dlgLearnParams");
			Gui.Field<TextBox>(dialog, "tbxSteps").Text = steps;
			Gui.Press(dialog, "Anwenden");
			return (LearnParams)context.LearnParams;
		}

		/// <summary>Returns the Ansicht menu item that shows the visualization with the name.</summary>
		private MenuItem ViewItem(string name)
		{
			// The table maps each Ansicht menu item to its visualization.
			foreach (DictionaryEntry entry in Gui.Field<Hashtable>(form, "visualizations"))
			{
				if (((VisualizationBase)entry.Value).Name == name)
					return (MenuItem)entry.Key;
			}
			return null;
		}

		[Fact]
		public void ViewMenuHidesAndShowsTheToolWindowsAndVisualizations()
		{
			// Each entry holds a menu item field, its handler and the window field it toggles.
			string[][] toggles = {
				new[] { "itemLearnControl", "itemLearnControl_Click", "dlgTraining" },
				new[] { "itemLearnParams", "itemLearnParams_Click", "dlgLearnParams" } };
			foreach (string[] toggle in toggles)
			{
				MenuItem item = Gui.Field<MenuItem>(form, toggle[0]);
				Form window = Gui.Field<Form>(form, toggle[2]);
				Assert.True(item.Checked && window.Visible);
				Gui.Click(form, toggle[1]);
				Assert.False(item.Checked || window.Visible);
				Gui.Click(form, toggle[1]);
				Assert.True(item.Checked && window.Visible);
			}

			NewMap();
			MenuItem uMatrix = ViewItem("U-Matrix");
			VisualizationBase view = (VisualizationBase)Gui.Field<Hashtable>(form, "visualizations")[uMatrix];
			// The menu item is passed as the sender, as the menu does.
			Gui.Click(form, "itemVisualization_Click", uMatrix);
			Assert.True(uMatrix.Checked && view.Visible);
			Gui.Click(form, "itemVisualization_Click", uMatrix);
			Assert.False(uMatrix.Checked || view.Visible);
		}

		[Fact]
		public void ClosingTheMainWindowStopsTheTrainingAndTheVisualizations()
		{
			NewMap();
			MenuItem uMatrix = ViewItem("U-Matrix");
			VisualizationBase view = (VisualizationBase)Gui.Field<Hashtable>(form, "visualizations")[uMatrix];
			Gui.Click(form, "itemVisualization_Click", uMatrix);
			Gui.Click(Gui.Field<TrainingDialog>(form, "dlgTraining"), "btnPlayPause_Click");
			// Waiting for a first step makes sure training is running before the window closes.
			Assert.True(Gui.Pump(() => context.LearnParams.LearnSteps > 0));

			// What closing runs; a real Close would also dispose the shared visualizations, which
			// other tests show again.
			Gui.Click(form, "MainForm_Closing", form, new CancelEventArgs());
			Gui.Click(form, "MainForm_Closed", form);
			Assert.Equal(TrainerState.Stopped, manager.Trainer.State);
			Assert.False(view.Visible);
			// The visualization's worker thread ends after the close, which can take a moment.
			Assert.True(Gui.Pump(() => !Gui.Field<Thread>(view, "workerThread").IsAlive));
		}

		[Fact]
		public void InfoShowsTheAboutBox()
		{
			bool shown = false;
			Gui.Answer("Info", about =>
			{
				// Set only if the Info dialog actually appeared.
				shown = true;
				Gui.Press(about, "OK");
			});
			Gui.Click(form, "itemAbout_Click");
			Assert.True(shown);
		}
	}
}
