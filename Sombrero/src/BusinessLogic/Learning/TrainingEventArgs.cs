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
			// The snapshot is null when training was cancelled, stopped on an error or ended
			// before its first step.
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
