namespace Sombrero.PlugIn.BusinessLogic.Som {
	/// <summary>
	/// SOMs with all neurons accessible, e.g. for initialization.
	/// </summary>
	public interface IWritableSom : ISom {

		/// <summary>
		/// Provides direct read and write access to the weight vector of each neuron.
		/// </summary>
		new double[] this[int neuron] {
			// The new modifier hides the read-only ISom indexers and adds setters for
			// initializers.
			get;
			set;
		}

		/// <summary>
		/// Provides direct read and write access to a single weight of a neuron.
		/// </summary>
		new double this[int neuron, int weight] {
			get;
			set;
		}
	}
}
