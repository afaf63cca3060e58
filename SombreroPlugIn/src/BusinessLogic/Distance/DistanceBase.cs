namespace Sombrero.PlugIn.BusinessLogic.Distance
{
	/// <summary>
	/// Serves as an abstract foundation for a distance metric.
	/// </summary>
	public abstract class DistanceBase : IDistanceMetric, IPlugIn {
		
		// contains the ApplicationContext of this instance
		private IApplicationContext context;
		
		/// <summary>
		/// Calculates and returns the distance of the given vectors.
		/// </summary>
		public abstract double GetDistance(double[] a, double[] b);

		/// <summary>
		/// Accesses the name of this <c>IPlugIn</c>.
		/// </summary>
		public abstract string Name {
			// Name and Id come from the IPlugIn contract, and the Name must be valid as a file
			// name.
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
		public DistanceBase(IApplicationContext context) {
			// The context is stored as given. A null context is accepted here, and subclasses must
			// check it before use.
			this.context = context;
		}

		/// <summary>
		/// Accesses the ApplicationContext of this <c>IPlugIn</c>.
		/// </summary>
		protected IApplicationContext Context {
			get {
				return context;
			}
		}
	}
}
