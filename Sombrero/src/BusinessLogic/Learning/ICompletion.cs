using Sombrero.PlugIn.BusinessLogic;

namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// Beschreibt das Verhalten einer Komplettierungsfunktion.
	/// </summary>
	public interface ICompletion
	{
		/// <summary>
		/// Überprüft, ob eine Karte als vollständig trainiert betrachtet wird.
		/// </summary>
		/// <param name="snapShot">Eine Karte.</param>
		/// <returns>Wahr, falls die Karte als vollständig trainiert gilt.</returns>
		bool IsCompleted(ISnapShot snapShot);
	}
}
