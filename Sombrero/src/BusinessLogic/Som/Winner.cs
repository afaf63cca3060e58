using Sombrero.PlugIn.BusinessLogic.Som;

namespace Sombrero.BusinessLogic.Som
{
	/// <summary>
	/// The winner neuron of one data row and its quantization error.
	/// </summary>
	public class Winner : IWinner
	{
		/// <summary>
		/// 
		/// </summary>
		private int neuron;
		/// <summary>
		/// 
		/// </summary>
		private double qError;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="neuron"></param>
		/// <param name="qError"></param>
		public Winner (int neuron, double qError)
		{
			this.neuron	= neuron;
			this.qError	= qError;
		}

		/// <summary>
		/// 
		/// </summary>
		public int Neuron
		{
			get
			{
				return neuron;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public double QError
		{
			get
			{
				return qError;
			}
		}
	}
}
