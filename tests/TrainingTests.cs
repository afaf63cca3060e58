/*
 * Tests map training and its parts on six rows forming two clusters. Each test gets its own data
 * source and a standardizer initialized from it in the constructor. NewSom and Params build a 4 x
 * 4 map and learning settings from these, and Train runs the Trainer on a pool thread, waiting for
 * TrainingComplete while the StepComplete handler records in ahead how far the step counter ran
 * past the step being reported. The other tests check winner search, cloning, reductions,
 * completion rules, topologies and neighbor functions against values worked out by hand.
 */
using System;
using System.Linq;
using System.Threading;
using Sombrero.BusinessLogic;
using Sombrero.BusinessLogic.Learning;
using Sombrero.BusinessLogic.Som;
using Sombrero.DefaultPlugIn.BusinessLogic.Distance;
using Sombrero.DefaultPlugIn.BusinessLogic.Learning;
using Sombrero.DefaultPlugIn.BusinessLogic.Som.Initialization;
using Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology;
using Sombrero.DefaultPlugIn.DataAccess.DataSource;
using Sombrero.DefaultPlugIn.DataAccess.Standardizer;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Xunit;

namespace Sombrero.Tests
{
	public class TrainingTests
	{
		private static readonly IApplicationContext context = ApplicationContext.Instance;

		/// <summary>Two clearly separated clusters of three rows each (a near 0, b near 1), label first.</summary>
		private const string Clusters = "@relation clusters\n@attribute name string\n@attribute x numeric\n" +
			"@attribute y numeric\n@data\na1,0.0,0.02\na2,0.02,0.0\na3,0.01,0.01\nb1,1.0,0.98\nb2,0.98,1.0\nb3,0.99,0.99\n";

		/// <summary>
		/// xUnit builds a new instance per test, so each test loads its own copy of the clusters.
		/// </summary>
		private ArffDataSource source = ArffTests.LoadArff(Clusters);
		private BasicStandardizer standardizer = new BasicStandardizer(context);
		/// <summary>How many steps the trainer ran ahead of a step while it was being shown.</summary>
		private int ahead;

		public TrainingTests()
		{
			standardizer.Initialize(source);
		}

		/// <summary>
		/// The configuration keys are prefixed with T's name, such as Matrix2DTopology.width, so T
		/// must be the topology's own class; a refused configuration fails the calling test.
		/// </summary>
		internal static T Sized<T>(T topology, int width, int height) where T : TopologyBase
		{
			PropertyList config = new PropertyList();
			config.Add(typeof(T).Name + ".width", width.ToString());
			config.Add(typeof(T).Name + ".height", height.ToString());
			config.Add(typeof(T).Name + ".neighborhood", "Euklidische Nachbarschaft");
			Assert.True(topology.ApplyConfiguration(config));
			return topology;
		}

		/// <summary>Builds a randomly initialized 4 x 4 map on the clusters as "SOM > Neu..." does.</summary>
		private Som NewSom()
		{
			return (Som)BusinessManager.Instance.CreateSom(Sized(new Matrix2DTopology(context), 4, 4),
				new EuclideanDistance(context), source, standardizer, new RandomInitializer(context));
		}

		/// <summary>
		/// Rate 0.5 and radius 2 are each multiplied by 0.99 per reduction; the second ExpReduction
		/// argument is a floor, so the radius stops at 1 while the rate may reach 0.
		/// </summary>
		private static LearnParams Params(ICompletion completion)
		{
			LearnParams learnParams = new LearnParams();
			learnParams.LearnRate = 0.5;
			learnParams.LearnRadius = 2;
			learnParams.RateReduction = new ExpReduction(0.99, 0.0);
			learnParams.RadiusReduction = new ExpReduction(0.99, 1.0);
			learnParams.NeighborFunction = new GaussianFunction(context);
			learnParams.Completion = completion;
			return learnParams;
		}

		/// <summary>Runs a trainer until it ends by itself and returns the last step's snapshot.</summary>
		private ISnapShot Train(Som som, LearnParams learnParams)
		{
			Trainer trainer = new Trainer();
			ISnapShot last = null;
			ManualResetEvent done = new ManualResetEvent(false);
			trainer.TrainingComplete += (sender, e) => { last = e.SnapShot; done.Set(); };
			// learnParams.LearnSteps is the live counter the trainer advances, while the snapshot
			// carries the count of its own step; a positive difference means the trainer went on
			// before the handler ran.
			trainer.StepComplete += (sender, e) =>
				ahead = Math.Max(ahead, learnParams.LearnSteps - e.SnapShot.LearnParams.LearnSteps);
			// Started from the thread pool, where no synchronization context holds back its events.
			ThreadPool.QueueUserWorkItem(state => trainer.Start(som, learnParams, source, standardizer));
			// Stop comes before the assert, so a trainer still running after the 60 second timeout
			// does not outlive the test.
			bool ended = done.WaitOne(60000);
			trainer.Stop();
			Assert.True(ended);
			return last;
		}

		[Fact]
		public void TrainingEndsAtTheStepCountAndSeparatesTheClusters()
		{
			Som som = NewSom();
			Assert.Equal(6, som.Winners.Count);
			double before = som.Winners.AverageQError;

			LearnParams learnParams = Params(new LearnStepCompletion(300));
			ISnapShot last = Train(som, learnParams);

			// The trainer counts steps on the LearnParams object passed in, and the 300-step
			// completion stops it exactly there.
			Assert.Equal(300, learnParams.LearnSteps);
			Assert.Equal(300, last.LearnParams.LearnSteps);
			Assert.Equal(0, ahead);
			Assert.True(som.Winners.AverageQError < before / 2);
			// Each step adds one win to the histogram, so the counts over all 16 neurons add up to
			// the step count.
			Assert.Equal(300, Enumerable.Range(0, som.NumNeurons).Sum(n => som.Histogram[n]));
			// Rows 0 to 2 are cluster a and rows 3 to 5 cluster b; no a row may share its winner
			// with a b row.
			for (int a = 0; a < 3; a++)
				for (int b = 3; b < 6; b++)
					Assert.NotEqual(som.Winners[a].Neuron, som.Winners[b].Neuron);
		}

		[Fact]
		public void AStepThatThrowsEndsTheTrainingWithoutASnapShot()
		{
			Som som = NewSom();
			// A standardizer of one column gives inputs shorter than the map's two-dimensional neurons.
			BasicStandardizer narrow = new BasicStandardizer(context);
			narrow.Initialize(ArffTests.LoadArff("@relation n\n@attribute x numeric\n@data\n0\n1\n0\n1\n0\n1\n"));
			Trainer trainer = new Trainer();
			ManualResetEvent done = new ManualResetEvent(false);
			// A failed run raises TrainingComplete with a null snapshot; only that case releases
			// the wait.
			trainer.TrainingComplete += (sender, e) => { if (e.SnapShot == null) done.Set(); };
			ThreadPool.QueueUserWorkItem(state => trainer.Start(som, Params(new LearnStepCompletion(300)), source, narrow));
			Assert.True(done.WaitOne(60000));
			Assert.Equal(TrainerState.Stopped, trainer.State);
			trainer.Stop();
		}

		[Fact]
		public void WinnerSearchTakesTheNearestNeuronAndTheFirstOnATie()
		{
			Assert.Equal(5.0, new EuclideanDistance(context).GetDistance(new[] { 0.0, 0.0 }, new[] { 3.0, 4.0 }));
			Assert.Equal(7.0, new ManhattanDistance(context).GetDistance(new[] { 0.0, 0.0 }, new[] { 3.0, -4.0 }));

			// Three neurons of two weights in a row; the asserts rely on untouched weights being
			// 0, so neuron 0 stays (0,0).
			Som som = new Som(2, Sized(new Matrix2DTopology(context), 3, 1), new EuclideanDistance(context));
			// The row indexer gives the weight array itself, so this sets neuron 1 to (1,0), the
			// same as neuron 2.
			som[1][0] = 1.0;
			som[2] = new[] { 1.0, 0.0 };
			double qError;
			// (0.9,0) lies 0.9 from neuron 0 and 0.1 from both neurons 1 and 2; the tie goes to
			// the lower index, 1.
			Assert.Equal(1, som.GetWinnerNeuron(new[] { 0.9, 0.0 }, out qError));
			Assert.Equal(0.1, qError, 9);
			Assert.Equal(0, som.GetWinnerNeuron(new[] { 0.2, 0.0 }));
			Assert.Equal(1.0, som.GetDataDistance(0, 2));
		}

		[Fact]
		public void UpdateWinnersFollowsTheRowOrderOfTheStandardizedPool()
		{
			Som som = new Som(2, Sized(new Matrix2DTopology(context), 2, 1), new EuclideanDistance(context));
			som[0] = new[] { 1.0, 1.0 };
			som.UpdateWinners(standardizer);

			Assert.Equal(new[] { 1, 1, 1, 0, 0, 0 }, Enumerable.Range(0, 6).Select(i => som.Winners[i].Neuron));
			Assert.Equal(0.02, som.Winners[0].QError, 9);
			// With neuron 0 at (1,1) and neuron 1 at (0,0), a1 and a2 lie 0.02 from (0,0) and a3
			// lies sqrt(0.0002); the b rows mirror this against (1,1), so the standardizer must
			// leave these values unchanged.
			double[] expected = { 0.02, 0.02, Math.Sqrt(0.0002), 0.02, 0.02, Math.Sqrt(0.0002) };
			Assert.Equal(expected.Average(), som.Winners.AverageQError, 9);
		}

		[Fact]
		public void CloneKeepsItsWeightsWinnersAndHistogram()
		{
			Som som = NewSom();
			((WinnerHistogram)som.Histogram).Increase(3);
			int firstWinner = som.Winners[0].Neuron;
			double weight = som[firstWinner, 0];
			// The clone must copy weights, winners and histogram, because the changes to som below
			// leave it with one hit on neuron 3 and its old first winner.
			Som clone = som.Clone();

			// A first weight of 50 drives row 0 to another neuron on the next UpdateWinners.
			som[firstWinner][0] = 50.0;
			som.UpdateWinners(standardizer);
			((WinnerHistogram)som.Histogram).Increase(3);

			Assert.Equal(weight, clone[firstWinner, 0]);
			Assert.Equal(firstWinner, clone.Winners[0].Neuron);
			Assert.NotEqual(firstWinner, som.Winners[0].Neuron);
			Assert.Equal(1, clone.Histogram[3]);
			Assert.Equal(2, som.Histogram[3]);
			Assert.Equal(0, som.Histogram.Minimum);
			Assert.Equal(2, som.Histogram.Maximum);
		}

		[Fact]
		public void ReductionsShrinkDownToTheirFloor()
		{
			// LinReduction subtracts its step, 0.5 - 0.2 = 0.3, and ExpReduction multiplies, 1.0 *
			// 0.9; a second argument is a floor, so 0.3 becomes 0.35 and 1.5 * 0.5 = 0.75 becomes
			// 1.0.
			Assert.Equal(0.3, new LinReduction(0.2).Reduce(0.5), 9);
			Assert.Equal(0.35, new LinReduction(0.2, 0.35).Reduce(0.5));
			Assert.Equal(0.9, new ExpReduction(0.9).Reduce(1.0), 9);
			Assert.Equal(1.0, new ExpReduction(0.5, 1.0).Reduce(1.5));

			LearnParams learnParams = Params(null);
			// Without a radius reduction the radius stays at 2, while the rate falls to 0.5 *
			// 0.99.
			learnParams.RadiusReduction = null;
			Assert.Equal(0.495, learnParams.ReduceLearnRate(), 9);
			Assert.Equal(2.0, learnParams.ReduceLearnRadius());
		}

		[Fact]
		public void CompletionRulesJudgeStepsAndAverageError()
		{
			Som som = new Som(2, Sized(new Matrix2DTopology(context), 2, 1), new EuclideanDistance(context));
			som[0] = new[] { 1.0, 1.0 };
			som.UpdateWinners(standardizer);
			LearnParams learnParams = Params(null);
			// The snapshot holds this learnParams object, so the LearnSteps values set below reach
			// the completion rules.
			SnapShot snapShot = new SnapShot(som, learnParams, source.DataPool, standardizer.StandardizedPool, 0, 0);

			learnParams.LearnSteps = 5;
			Assert.False(new LearnStepCompletion(6).IsCompleted(snapShot));
			Assert.False(new QErrorCompletion(1.0).IsCompleted(snapShot));
			learnParams.LearnSteps = 6;
			Assert.True(new LearnStepCompletion(6).IsCompleted(snapShot));
			// A threshold equal to the map's own average error counts as reached; 0.01 lies below
			// that average, about 0.018.
			Assert.True(new QErrorCompletion(som.Winners.AverageQError).IsCompleted(snapShot));
			Assert.False(new QErrorCompletion(0.01).IsCompleted(snapShot));
			Assert.False(learnParams.IsCompleted(snapShot));
		}

		private static int[] Sorted(int[] indices)
		{
			Array.Sort(indices);
			return indices;
		}

		[Fact]
		public void TopologiesFindTheirNeighboursAndDistances()
		{
			// Indices run row by row, so on a 3 x 3 grid corner 0 has two neighbors and centre 4
			// has four; 0 to 8 spans (2,2), giving sqrt 8.
			ITopology square = Sized(new Matrix2DTopology(context), 3, 3);
			Assert.Equal(new[] { 1, 3 }, Sorted(square.GetNeighbors(0)));
			Assert.Equal(new[] { 1, 3, 5, 7 }, Sorted(square.GetNeighbors(4)));
			Assert.Equal(Math.Sqrt(8), square.GetDistance(0, 8), 9);
			int[] indices;
			double[] distances;
			// Within radius 1 the centre itself is included at distance 0, and the results come in
			// ascending index order.
			square.GetNeighborsAndDistances(4, 1.0, out indices, out distances);
			Assert.Equal(new[] { 1, 3, 4, 5, 7 }, indices);
			Assert.Equal(new[] { 1.0, 1.0, 0.0, 1.0, 1.0 }, distances);

			ITopology torus = Sized(new TorusTopology(context), 4, 4);
			// On a 4 x 4 torus 0 wraps to 3 in its row and to 12 in its column, and passing true
			// leaves those out; 0 to 15 wraps one step on each axis, hence sqrt 2.
			Assert.Equal(new[] { 1, 3, 4, 12 }, Sorted(torus.GetNeighbors(0)));
			Assert.Equal(new[] { 1, 4 }, Sorted(torus.GetNeighbors(0, true)));
			Assert.Equal(1.0, torus.GetDistance(0, 3));
			Assert.Equal(Math.Sqrt(2), torus.GetDistance(0, 15), 9);

			ITopology hexagon = Sized(new HexagonTopology(context), 3, 3);
			// Hexagonal rows are offset, so centre 4 touches six cells at distance 1 and corner 0
			// touches three.
			Assert.Equal(new[] { 1, 3, 4 }, Sorted(hexagon.GetNeighbors(0)));
			Assert.Equal(new[] { 0, 1, 3, 5, 6, 7 }, Sorted(hexagon.GetNeighbors(4)));
			foreach (int neighbor in hexagon.GetNeighbors(4))
				Assert.Equal(1.0, hexagon.GetDistance(4, neighbor), 6);

			ITopology hexTorus = Sized(new HexTorusTopology(context), 4, 4);
			Assert.Equal(new[] { 1, 3, 4, 5, 12, 13 }, Sorted(hexTorus.GetNeighbors(0)));
			Assert.Equal(new[] { 0, 3, 5, 7, 8, 11 }, Sorted(hexTorus.GetNeighbors(4)));
			foreach (int neighbor in hexTorus.GetNeighbors(4))
				Assert.Equal(1.0, hexTorus.GetDistance(4, neighbor), 6);
		}

		[Fact]
		public void NeighbourFunctionsWeighTheDistancesWithinTheRadius()
		{
			double[] d = { 0.0, 1.0, 2.0 };
			// At radius 2 and distances 0, 1 and 2 the bubble gives 1 throughout the radius and
			// the cone falls linearly, 1 - d/2.
			Assert.Equal(new[] { 1.0, 1.0, 1.0 }, new BubbleFunction(context).GetFactors(2.0, d));
			Assert.Equal(new[] { 1.0, 0.5, 0.0 }, new ConeFunction(context).GetFactors(2.0, d));
			double[][] actual = {
				new CosineFunction(context).GetFactors(2.0, d),
				new GaussianFunction(context).GetFactors(2.0, d),
				new MexicanHatFunction(context).GetFactors(2.0, d) };
			// At radius 2 the expected factors are cos(d·π/4) for the cosine, e^(-d²) for the
			// Gaussian and (1 - d²)·e^(-d²) for the Mexican hat, which turns negative past
			// distance 1.
			double[][] expected = {
				new[] { 1.0, Math.Sqrt(0.5), 0.0 },
				new[] { 1.0, Math.Exp(-1), Math.Exp(-4) },
				new[] { 1.0, 0.0, -3 * Math.Exp(-4) } };
			for (int f = 0; f < 3; f++)
				for (int i = 0; i < 3; i++)
					Assert.Equal(expected[f][i], actual[f][i], 9);
			// A radius of 0 leaves only the winner, which keeps the full factor.
			foreach (INeighborFunction function in new INeighborFunction[] { new ConeFunction(context),
				new CosineFunction(context), new GaussianFunction(context), new MexicanHatFunction(context) })
				Assert.Equal(new[] { 1.0 }, function.GetFactors(0.0, new[] { 0.0 }));
		}
	}
}
