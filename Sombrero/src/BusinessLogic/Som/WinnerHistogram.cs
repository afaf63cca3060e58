using System;

using Sombrero.PlugIn.BusinessLogic.Som;

namespace Sombrero.BusinessLogic.Som
{
	/// <summary>
	/// Counts, per neuron, the training steps that neuron has won.
	/// </summary>
	public class WinnerHistogram : IWinnerHistogram
	{
		/// <summary>
		/// 
		/// </summary>
		private int[] hits;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="numNeurons"></param>
		public WinnerHistogram (int numNeurons)
		{
			this.hits = new int [numNeurons];
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns>A histogram with the same counts that the later steps don't change.</returns>
		public WinnerHistogram Clone ()
		{
			WinnerHistogram histogram = new WinnerHistogram (0);
			histogram.hits = (int[])this.hits.Clone ();
			return histogram;
		}

		/// <summary>
		/// Counts one more win for the given neuron.
		/// </summary>
		/// <param name="neuron"></param>
		public void Increase (int neuron)
		{
			hits [neuron]++;
		}

		/// <summary>
		/// 
		/// </summary>
		public int this [int index]
		{
			get
			{
				return hits [index];
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int Minimum
		{
			get
			{
				int minimum = hits.Length == 0 ? 0 : int.MaxValue;
				foreach (int count in hits)
				{
					minimum = Math.Min (minimum, count);
				}
				return minimum;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int Maximum
		{
			get
			{
				int maximum = 0;
				foreach (int count in hits)
				{
					maximum = Math.Max (maximum, count);
				}
				return maximum;
			}
		}
	}
}
