using System;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;

namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// 
	/// </summary>
	public class TrainingEventArgs : EventArgs
	{
		/// <summary>
		/// 
		/// </summary>
		private ISnapShot snapShot;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="snapShot"></param>
		public TrainingEventArgs (ISnapShot snapShot)
		{
			// The snapshot is null when training was cancelled.
			this.snapShot = snapShot;
		}

		/// <summary>
		/// 
		/// </summary>
		public ISnapShot SnapShot
		{
			get
			{
				return snapShot;
			}
		}
	}
}
