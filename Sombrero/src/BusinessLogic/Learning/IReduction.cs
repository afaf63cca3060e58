namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// Beschreibt das Verhalten einer Reduktionsfunktion.
	/// </summary>
	public interface IReduction
	{
		/// <summary>
		/// Implementations decide how Reduce uses this value; the setter allows changing it at any
		/// time.
		/// </summary>
		double Minimum { get; set; }

		/// <summary>
		/// Eine Komponente der Reduktionsfunktion.
		/// </summary>
		/// <param name="val">Ein Wert.</param>
		/// <returns>Der reduzierte Wert.</returns>
		double Reduce(double val);
	}
}
