using System.Data;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Som;

namespace Sombrero.BusinessLogic
{
	/// <summary>
	/// 
	/// </summary>
	public class SnapShot : ISnapShot
	{
		/// <summary>
		/// 
		/// </summary>
		private ISom som;
		/// <summary>
		/// 
		/// </summary>
		private ILearnParams learnParams;
		/// <summary>
		/// 
		/// </summary>
		private DataTable dataPool;
		/// <summary>
		/// 
		/// </summary>
		private DataTable standardPool;
		/// <summary>
		/// 
		/// </summary>
		private int currentIndex;
		/// <summary>
		/// 
		/// </summary>
		private int nameColumn;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="som"></param>
		/// <param name="learnParams"></param>
		/// <param name="dataPool"></param>
		/// <param name="standardPool"></param>
		/// <param name="currentIndex"></param>
		/// <param name="nameColumn"></param>
		public SnapShot (ISom som, ILearnParams learnParams, DataTable dataPool, DataTable standardPool, int currentIndex, int nameColumn)
		{
			// References are stored as given. The trainer passes clones and copies, while
			// ApplicationContext.GetSnapShot passes the live objects.
			this.som			= som;
			this.learnParams	= learnParams;
			this.dataPool		= dataPool;
			this.standardPool	= standardPool;
			// Row index into both pools, and the column index that holds the row name.
			this.currentIndex	= currentIndex;
			this.nameColumn		= nameColumn;
		}

		#region ISnapShot Members

		/// <summary>
		/// 
		/// </summary>
		public ISom Som
		{
			get
			{
				return som;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public ILearnParams LearnParams
		{
			get
			{
				return learnParams;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public DataTable DataPool
		{
			get
			{
				return dataPool;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public DataTable StandardPool
		{
			get
			{
				return standardPool;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public int CurrentIndex
		{
			get
			{
				return currentIndex;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public int NameColumn
		{
			get
			{
				return nameColumn;
			}
		}

		#endregion
	}
}
