using System;

namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// 
	/// </summary>
	public class StateEventArgs : EventArgs
	{
		/// <summary>
		/// 
		/// </summary>
		private TrainerState newState;
		/// <summary>
		/// 
		/// </summary>
		private TrainerState oldState;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="newState"></param>
		/// <param name="oldState"></param>
		public StateEventArgs (TrainerState newState, TrainerState oldState)
		{
			// The constructor takes the new state first and the old state second.
			this.newState = newState;
			this.oldState = oldState;
		}

		/// <summary>
		/// 
		/// </summary>
		public TrainerState NewState
		{
			get
			{
				return newState;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public TrainerState OldState
		{
			get
			{
				return oldState;
			}
		}
	}
}
