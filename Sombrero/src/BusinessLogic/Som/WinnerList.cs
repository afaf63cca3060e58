using System.Collections;

using Sombrero.PlugIn.BusinessLogic.Som;

namespace Sombrero.BusinessLogic.Som
{
	/// <summary>
	/// The winners of the data rows, entry i belonging to data row i.
	/// </summary>
	public class WinnerList : IWinnerList
	{
		/// <summary>
		/// 
		/// </summary>
		private ArrayList winners;
		/// <summary>
		/// 
		/// </summary>
		private double qErrorSum;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="capacity">The number of winners expected, one per data row.</param>
		public WinnerList (int capacity)
		{
			this.winners	= new ArrayList (capacity);
			this.qErrorSum	= 0.0;
		}

		/// <summary>
		/// Appends the winner of the next data row.
		/// </summary>
		/// <param name="winner"></param>
		public void Add (IWinner winner)
		{
			winners.Add (winner);
			qErrorSum += winner.QError;
		}

		/// <summary>
		/// 
		/// </summary>
		public double AverageQError
		{
			get
			{
				return winners.Count == 0 ? 0.0 : qErrorSum / winners.Count;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int Count
		{
			get
			{
				return winners.Count;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IWinner this [int index]
		{
			get
			{
				return (IWinner)winners [index];
			}
		}
	}
}
