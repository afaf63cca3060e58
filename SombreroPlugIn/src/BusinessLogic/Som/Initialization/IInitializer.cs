namespace Sombrero.PlugIn.BusinessLogic.Som.Initialization
{
	/// <summary>
	/// Specifies the essential mechanisms an initializer implementation has to
	/// provide.
	/// </summary>
	public interface IInitializer {

		/// <summary>
		/// Initializes the weights for the given IWritableSom.
		/// </summary>
		void Initialize(IWritableSom som);
	}
}
