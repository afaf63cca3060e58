using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Sombrero.BusinessLogic;
using Sombrero.BusinessLogic.Learning;
using Sombrero.DataAccess.Logging;
using Sombrero.DefaultPlugIn.BusinessLogic.Distance;
using Sombrero.DefaultPlugIn.BusinessLogic.Learning;
using Sombrero.DefaultPlugIn.BusinessLogic.Som.Initialization;
using Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology;
using Sombrero.DefaultPlugIn.DataAccess.DataSource;
using Sombrero.DefaultPlugIn.DataAccess.Standardizer;
using Sombrero.DefaultPlugIn.Gui;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.Gui;
using Xunit;
using ApplicationContext = Sombrero.BusinessLogic.ApplicationContext;
using Som = Sombrero.BusinessLogic.Som.Som;

namespace Sombrero.Tests
{
	/// <summary>
	/// A 4 x 3 torus built by BusinessManager.CreateSom and trained 100 steps by the Trainer on
	/// five labelled points that the standardizer leaves as they are.
	/// </summary>
	public class TrainedMap : IDisposable
	{
		internal readonly Som Som;
		internal readonly LearnParams LearnParams = new LearnParams();
		internal readonly ArffDataSource Source;
		internal readonly BasicStandardizer Standardizer;

		public TrainedMap()
		{
			ApplicationContext context = ApplicationContext.Instance;
			TorusTopology topology = TrainingTests.Sized(new TorusTopology(context), 4, 3);
			Source = ArffTests.LoadArff("@relation p\n@attribute name string\n" +
				"@attribute x numeric\n@attribute y numeric\n@data\na,0,0\nb,1,0\nc,0,1\nd,1,1\ne,0.9,0.2\n");
			Standardizer = new BasicStandardizer(context);
			Som = (Som)BusinessManager.Instance.CreateSom(topology, new EuclideanDistance(context), Source,
				Standardizer, new RandomInitializer(context));

			LearnParams.NeighborFunction = new BubbleFunction(context);
			LearnParams.RateReduction = new ExpReduction(0.99, 0.0);
			LearnParams.RadiusReduction = new ExpReduction(0.99, 1.0);
			LearnParams.Completion = new LearnStepCompletion(100);
			LearnParams.LearnRate = 0.5;
			LearnParams.LearnRadius = 2.0;
			Trainer trainer = new Trainer();
			// Started from the thread pool, where no synchronization context holds back its events.
			ThreadPool.QueueUserWorkItem(state => trainer.Start(Som, LearnParams, Source, Standardizer));
			for (int i = 0; i < 600 && trainer.State != TrainerState.Stopped; i++)
			{
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// A snapshot of a copy of the trained map, or of a new map on the given topology, in which
		/// neuron 5, at (1,1), has the weights (1,0), neuron 3, at (3,0), the weights (2,2) and all
		/// others (0,0); so rows a and c are won by neuron 0 and b, d and e by neuron 5. The current
		/// row is b, the neighbor function a cone of radius 2.
		/// </summary>
		internal ISnapShot SnapShot(ITopology topology = null)
		{
			Som som = topology == null ? Som.Clone() : new Som(2, topology, Som.Distance);
			for (int i = 0; i < som.NumNeurons; i++)
			{
				som[i, 0] = i == 5 ? 1.0 : i == 3 ? 2.0 : 0.0;
				som[i, 1] = i == 3 ? 2.0 : 0.0;
			}
			som.UpdateWinners(Standardizer);
			LearnParams learnParams = LearnParams.Clone();
			learnParams.LearnRadius = 2.0;
			learnParams.NeighborFunction = new ConeFunction(ApplicationContext.Instance);
			return new SnapShot(som, learnParams, Source.DataPool, Standardizer.StandardizedPool, 1,
				Standardizer.NameColumn);
		}

		public void Dispose()
		{
			// The visualizations' workers are foreground threads.
			ApplicationContext.Instance.AbortAllThreads();
		}
	}

	public class VisualizationTests : IClassFixture<TrainedMap>
	{
		private readonly TrainedMap map;

		public VisualizationTests(TrainedMap map)
		{
			this.map = map;
		}

		/// <summary>
		/// Shows the view, hands it the snapshot, switches on every toggle it has (SW, Labels,
		/// 3D, tiling), picks the last component, centres it, computes and draws its display
		/// and hides it again; nothing may reach the error log. Returns the label anchors.
		/// </summary>
		private static Hashtable Display(VisualizationBase view, ISnapShot snapShot)
		{
			string errors = Logger.ErrorLog.Text;
			view.Show();
			view.Update(snapShot);
			foreach (Control control in view.Controls)
			{
				if (control is CheckBox && control.Enabled)
				{
					((CheckBox)control).Checked = true;
				}
				if (control is ComboBox)
				{
					((ComboBox)control).SelectedIndex = ((ComboBox)control).Items.Count - 1;
				}
				if (control.Text == "Zentr.")
				{
					((Button)control).PerformClick();
				}
			}
			view.CalculateDisplay(snapShot);
			view.DrawDisplay();
			// Waits until the view's worker has drawn the last snapshot (the toggles hand it new
			// ones) and sleeps, so hiding the view does not dispose its device under the worker.
			for (int i = 0; i < 500 && Gui.Field<int>(view, "sleeping") == 0; i++)
			{
				Thread.Sleep(10);
			}
			Hashtable labels = Gui.Field<Hashtable>(view, "labelList");
			view.Hide();
			Assert.Equal(errors, Logger.ErrorLog.Text);
			return labels;
		}

		/// <summary>
		/// In 3D a matrix view raises each neuron by twice its value, min-max normalised over all
		/// neurons, and labels each row at its winner: a at neuron 0, b at neuron 5. The values
		/// are computed here from the snapshot.
		/// </summary>
		private static void AssertMatrix(VisualizationBase view, ISnapShot snapShot, Func<ISom, int, double> value)
		{
			Hashtable labels = Display(view, snapShot);
			double[] values = Enumerable.Range(0, snapShot.Som.NumNeurons).Select(i => value(snapShot.Som, i)).ToArray();
			Func<int, double> height = i => -2 * (values[i] - values.Min()) / (values.Max() - values.Min());
			Vector4 a = (Vector4)labels["a"];
			Vector4 b = (Vector4)labels["b"];
			Assert.Equal(new float[] { 0f, 0f, 1f, 5f, -5f, 1f }, new float[] { a.X, a.Y, a.W, b.X, b.Y, b.W });
			Assert.Equal(height(0), a.Z, 5);
			Assert.Equal(height(5), b.Z, 5);
			// Tiled copies of the 4 x 3 map sit 4 x 3 cells of 5 units apart, so they join.
			Assert.Equal(new System.Drawing.SizeF(20f, 15f), Gui.Field<System.Drawing.SizeF>(view, "meshSize"));
		}

		/// <summary>
		/// On the torus neuron 0 borders neuron 3 across the edge; on the grid the border neurons
		/// have fewer neighbors, so an average would give other heights than the sum.
		/// </summary>
		[Fact]
		public void UMatrixSumsWeightDistancesToTheNeighbors()
		{
			Func<ISom, int, double> sum = (som, i) => som.Topology.GetNeighbors(i).Sum(n => som.GetDataDistance(i, n));
			AssertMatrix(new UMatrix(ApplicationContext.Instance), map.SnapShot(), sum);
			AssertMatrix(new UMatrix(ApplicationContext.Instance),
				map.SnapShot(TrainingTests.Sized(new Matrix2DTopology(ApplicationContext.Instance), 4, 3)), sum);
		}

		[Fact]
		public void LMatrixTakesTheWeightVectorLength()
		{
			AssertMatrix(new LMatrix(ApplicationContext.Instance), map.SnapShot(),
				(som, i) => Math.Sqrt(som[i, 0] * som[i, 0] + som[i, 1] * som[i, 1]));
		}

		/// <summary>
		/// A flat map shown after a tiled torus of another width is laid out on its own width.
		/// </summary>
		[Fact]
		public void ComponentMatrixShowsTheChosenComponent()
		{
			ComponentMatrix view = new ComponentMatrix(ApplicationContext.Instance);
			AssertMatrix(view, map.SnapShot(), (som, i) => som[i, 1]);
			Display(view, map.SnapShot(TrainingTests.Sized(new TorusTopology(ApplicationContext.Instance), 5, 3)));
			AssertMatrix(view, map.SnapShot(TrainingTests.Sized(new Matrix2DTopology(ApplicationContext.Instance), 4, 3)),
				(som, i) => som[i, 1]);
		}

		/// <summary>The current row b is won by neuron 5; neurons beyond the radius stay at 0.</summary>
		[Fact]
		public void WinnerMatrixSpreadsTheCurrentWinnersNeighborhood()
		{
			AssertMatrix(new WinnerMatrix(ApplicationContext.Instance), map.SnapShot(),
				(som, i) => Math.Max(0, 1 - som.Topology.GetDistance(i, 5) / 2));
		}

		[Fact]
		public void HitHistogramCountsTheRowsEachNeuronWins()
		{
			Hashtable labels = Display(new HitHistogram(ApplicationContext.Instance), map.SnapShot());
			Assert.Equal(new[] { "0:2", "5:3" }, Keys(labels));
		}

		[Fact]
		public void QErrorMatrixShowsTheLastRowsErrorPerNeuron()
		{
			Hashtable labels = Display(new QErrorMatrix(ApplicationContext.Instance), map.SnapShot());
			Assert.Equal(new[] { "0:1.000", "5:0.224" }, Keys(labels));
		}

		[Fact]
		public void WinnerHistogramShowsTheTrainingWins()
		{
			Hashtable labels = Display(new Sombrero.DefaultPlugIn.Gui.WinnerHistogram(ApplicationContext.Instance),
				map.SnapShot());
			Sombrero.PlugIn.BusinessLogic.Som.IWinnerHistogram hits = map.Som.Histogram;
			Assert.Equal(100, map.LearnParams.LearnSteps);
			Assert.Equal(new[] { "0:" + hits[0], "5:" + hits[5] }, Keys(labels));
			Assert.Equal(5f * hits[5] / hits.Maximum, ((Vector4)labels["5:" + hits[5]]).Y, 4);
		}

		[Fact]
		public void MapInInputSpacePlacesLabelsAtTheWinnersWeights()
		{
			MapInInputSpace view = new MapInInputSpace(ApplicationContext.Instance);
			// Black and white may be switched on and off before the view has had a snapshot.
			view.Show();
			CheckBox blackWhite = Gui.Field<CheckBox>(view, "btnBlackWhite");
			blackWhite.Checked = true;
			blackWhite.Checked = false;
			view.Hide();
			Hashtable labels = Display(view, map.SnapShot());
			Vector4 a = (Vector4)labels["a"];
			Vector4 b = (Vector4)labels["b"];
			Assert.Equal(new float[] { -5f, 5f, 0f }, new float[] { a.X, a.Y, a.Z });
			Assert.Equal(new float[] { 5f, 5f, 0f }, new float[] { b.X, b.Y, b.Z });
		}

		/// <summary>
		/// "Foto..." saves the display in the format picked among the dialog's file types, and the
		/// mouse wheel zooms in no closer than 3 units to the point the camera looks at.
		/// </summary>
		[Fact]
		public void ScreenShotTakesTheChosenFormatAndZoomStopsShortOfTheTarget()
		{
			UMatrix view = new UMatrix(ApplicationContext.Instance);
			Display(view, map.SnapShot());
			view.Show();
			// The dialog opens in an empty folder: Mono's thread that draws the pictures listed
			// there deadlocks when the dialog stops it.
			SaveFileDialog dialog = Gui.Field<SaveFileDialog>(view, "dlgScreenShot");
			dialog.InitialDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			byte[][] magic = { new byte[] { 0xFF, 0xD8 }, new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { 0x42, 0x4D } };
			for (int type = 0; type < magic.Length; type++)
			{
				Gui.Answer("Bildschirmfoto speichern...", form =>
				{
					Gui.Field<ComboBox>(dialog, "fileNameComboBox").Text = "Foto";
					Gui.Field<ComboBox>(dialog, "fileTypeComboBox").SelectedIndex = type;
					Gui.Field<Button>(dialog, "openSaveButton").PerformClick();
				});
				Gui.Press(view, "Foto...");
				Assert.Equal(magic[type], File.ReadAllBytes(dialog.FileName).Take(magic[type].Length));
				File.Delete(dialog.FileName);
			}
			Directory.Delete(dialog.InitialDirectory);

			// The camera starts 22.5 units away and each notch moves it 1 unit closer.
			Panel display = Gui.Field<Panel>(view, "pnlDisplay");
			for (int i = 0; i < 25; i++)
			{
				typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(display, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120) });
			}
			Assert.Equal(3f, (Gui.Field<Vector3>(view, "camTarget") - Gui.Field<Vector3>(view, "camPos")).Length());
			view.Hide();
		}

		private static string[] Keys(Hashtable labels)
		{
			string[] keys = new string[labels.Count];
			labels.Keys.CopyTo(keys, 0);
			Array.Sort(keys, StringComparer.Ordinal);
			return keys;
		}
	}
}
