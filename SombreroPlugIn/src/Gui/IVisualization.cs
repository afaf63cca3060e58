namespace Sombrero.PlugIn.Gui {
	/// <summary>
	/// The IVisualization interface defines how a visualization
	/// can communicate with the application framework.
	/// </summary>
	public interface IVisualization {
		/// <summary>
		/// Must return true, if the current IVisualizationInfo is supported
		/// by this visualization method.
		/// </summary>
		bool IsSupported(IVisualizationInfo info);

		/// <summary>
		/// Called once per update cycle.
		/// </summary>
		void Update(BusinessLogic.ISnapShot snapShot);

		/// <summary>
		/// Called once per update cycle. 
		/// </summary>
		void DrawDisplay();

		/// <summary>
		/// Called once per update cycle for performing all relevant computations
		/// that may take some time.
		/// </summary>
		void CalculateDisplay(BusinessLogic.ISnapShot snapShot);

		/// <summary>
		/// Called when the Som has changed completely 
		/// (topology, size or attributes). 
		/// Calculation thread should be canceled 
		/// before creating new structures.
		/// </summary>
		void Reset();

		/// <summary>
		/// Called when the application is closing. 
		/// </summary>
		void Terminate();
	}
}
