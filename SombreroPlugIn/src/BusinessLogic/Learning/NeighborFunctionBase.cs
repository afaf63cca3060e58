using Sombrero.PlugIn.BusinessLogic.Configuration;


namespace Sombrero.PlugIn.BusinessLogic.Learning
{
	/// <summary>
	/// Serves as an abstract foundation for a neighbor function.
	/// </summary>
	public abstract class NeighborFunctionBase : INeighborFunction, IConfigurable, IPlugIn {
		
		// contains the ApplicationContext of this instance
		private IApplicationContext context;

		/// <summary>
		/// Calculates and returns the influence factors for all neurons
		/// that are within the given neighboring radius.
		/// </summary>
		public abstract double[] GetFactors(double radius, double[] distances);

		/// <summary>
		/// Starts the configuration process for this <c>IConfigurable</c>
		/// and returns a value indicating whether the user canceled the process or not.
		/// </summary>
		public abstract bool Configure();

		/// <summary>
		/// Gets the configuration properties of this <c>NeighborFunctionBase</c>.
		/// </summary>
		public abstract PropertyList GetConfiguration();

		/// <summary>
		/// Applies the configuration given by the <c>PropertyList</c>.
		/// </summary>
		public abstract bool ApplyConfiguration(PropertyList configuration);

		/// <summary>
		/// Gets a value indicating wether this <c>NeighborFunctionBase</c> is configurable
		/// or not.
		/// </summary>
		public abstract bool IsConfigurable {
			// IsConfigurable tells whether the plug-in has options to set in a dialog.
			// IsConfigured tells whether it has been completely configured.
			get;
		}

		/// <summary>
		/// Gets a value indicating wether this <c>NeighborFunctionBase</c> has been configured
		/// or not.
		/// </summary>
		public abstract bool IsConfigured {
			get;
		}

		/// <summary>
		/// Accesses the name of this <c>IPlugIn</c>.
		/// </summary>
		public abstract string Name {
			get;
		}

		/// <summary>
		/// Accesses the unique identifier of this <c>IPlugIn</c>.
		/// </summary>
		public abstract string Id {
			get;
		}

		/// <summary>
		/// Constructs a <c>IPlugIn</c> and passes the given ApplicationContext to
		/// the <c>ApplicationContext</c> property.
		/// </summary>
		public NeighborFunctionBase(IApplicationContext context) {
			// The context is stored as given. A null context is accepted here, and subclasses must
			// check it before use.
			this.context = context;
		}

		/// <summary>
		/// Accesses the ApplicationContext of this <c>IPlugIn</c>.
		/// </summary>
		protected IApplicationContext Context {
			// Subclasses reach the dialog, thread and logging factories only through this context.
			get {
				return context;
			}
		}

	}
}
