using Sombrero.PlugIn.BusinessLogic.Distance;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.DataAccess.Standardization;

namespace Sombrero.BusinessLogic.Som
{
	/// <summary>
	/// A self-organizing map: one weight vector per neuron of the topology.
	/// </summary>
	public class Som : IWritableSom
	{
		/// <summary>
		/// 
		/// </summary>
		private double[][] neurons;
		/// <summary>
		/// 
		/// </summary>
		private int numInputNeurons;
		/// <summary>
		/// 
		/// </summary>
		private ITopology topology;
		/// <summary>
		/// 
		/// </summary>
		private IDistanceMetric distance;
		/// <summary>
		/// 
		/// </summary>
		private IWinnerList winners;
		/// <summary>
		/// 
		/// </summary>
		private WinnerHistogram histogram;

		/// <summary>
		/// Builds a map whose weights are all zero.
		/// </summary>
		/// <param name="numInputNeurons">The length of each weight vector.</param>
		/// <param name="topology"></param>
		/// <param name="distance"></param>
		public Som (int numInputNeurons, ITopology topology, IDistanceMetric distance)
		{
			this.numInputNeurons	= numInputNeurons;
			this.topology			= topology;
			this.distance			= distance;
			this.neurons			= new double [topology.NumNeurons][];
			for (int i = 0; i < neurons.Length; i++)
			{
				neurons [i] = new double [numInputNeurons];
			}
			this.winners			= new WinnerList (0);
			this.histogram			= new WinnerHistogram (neurons.Length);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns>A copy of the weights, winners and histogram; topology and distance are shared.</returns>
		public Som Clone ()
		{
			Som som = (Som)MemberwiseClone ();
			som.neurons = new double [neurons.Length][];
			for (int i = 0; i < neurons.Length; i++)
			{
				som.neurons [i] = (double[])neurons [i].Clone ();
			}
			WinnerList copy = new WinnerList (winners.Count);
			for (int i = 0; i < winners.Count; i++)
			{
				copy.Add (winners [i]);
			}
			som.winners		= copy;
			som.histogram	= histogram.Clone ();
			return som;
		}

		/// <summary>
		/// Finds the winner of every row of the standardized pool, in row order.
		/// </summary>
		/// <param name="standardizer"></param>
		public void UpdateWinners (IStandardizer standardizer)
		{
			int count = standardizer.StandardizedPool.Rows.Count;
			WinnerList list = new WinnerList (count);
			double[] vector = new double [standardizer.OutputDim];
			for (int i = 0; i < count; i++)
			{
				standardizer.GetData (i, vector);
				double qError;
				int neuron = GetWinnerNeuron (vector, out qError);
				list.Add (new Winner (neuron, qError));
			}
			// The finished list replaces the old one, so readers never see it half filled.
			this.winners = list;
		}

		/// <summary>
		/// Returns the distance between the weight vectors of two neurons.
		/// </summary>
		public double GetDataDistance (int index1, int index2)
		{
			return distance.GetDistance (neurons [index1], neurons [index2]);
		}

		/// <summary>
		/// 
		/// </summary>
		public int GetWinnerNeuron (double[] vector)
		{
			double qError;
			return GetWinnerNeuron (vector, out qError);
		}

		/// <summary>
		/// Returns the neuron nearest to the vector, the first one on a tie.
		/// </summary>
		public int GetWinnerNeuron (double[] vector, out double qError)
		{
			int winner = 0;
			qError = double.MaxValue;
			for (int i = 0; i < neurons.Length; i++)
			{
				double d = distance.GetDistance (neurons [i], vector);
				if (d < qError)
				{
					qError = d;
					winner = i;
				}
			}
			return winner;
		}

		/// <summary>
		/// 
		/// </summary>
		public ITopology Topology
		{
			get
			{
				return topology;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IDistanceMetric Distance
		{
			get
			{
				return distance;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IWinnerList Winners
		{
			get
			{
				return winners;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IWinnerHistogram Histogram
		{
			get
			{
				return histogram;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int NumNeurons
		{
			get
			{
				return neurons.Length;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int NumInputNeurons
		{
			get
			{
				return numInputNeurons;
			}
		}

		/// <summary>
		/// The neuron's own weight array: changes to it change the map.
		/// </summary>
		public double[] this [int neuron]
		{
			get
			{
				return neurons [neuron];
			}
			set
			{
				neurons [neuron] = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public double this [int neuron, int weight]
		{
			get
			{
				return neurons [neuron][weight];
			}
			set
			{
				neurons [neuron][weight] = value;
			}
		}
	}
}
