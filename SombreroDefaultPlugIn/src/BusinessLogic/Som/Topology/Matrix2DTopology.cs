using System;
using System.Runtime.InteropServices;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology {

	/// <summary>
	/// Us this <see cref="ITopology"/> implementation if you want to deactivate all cyclic properties
	/// and use a simple rectangular grid in 2D like in <see cref="TorusTopology"/>.
	/// </summary>
	[ComVisible(true)]
	[Guid("75BBD5AE-0BAC-4728-8026-7A30CDE35C5D")]
	public class Matrix2DTopology : TopologyBase {
		#region Constants

		private static readonly string ID = "75BBD5AE-0BAC-4728-8026-7A30CDE35C5D";
		private static readonly string NAME = "Quadratisches Gitter";

		#endregion

		/// <summary>
		/// Initializes a new <see cref="Matrix2DTopology"/> instance.
		/// </summary>
		/// <param name="context">The Sombrero application context.</param>
		public Matrix2DTopology(IApplicationContext context) : base(context) {
			this.isCyclic = new bool[] {false, false};

			this.isConfigured = true;
			width = 40; height = 30;
			numNeurons = width * height;
			neighborhood = new Neighborhood.EuclideanNeighborhood();

			InitPoints();
			InitConfigDialog();
		}

		#region ITopology Members

		/// <summary>
		/// Gets the indices of the given neuron's neighbors if this topology is not cyclic.
		/// The length of the returned array may vary dependend on the given index.
		/// </summary>
		/// <param name="index">The index of the neuron we are interested in.</param>
		/// <returns>Array of neighbor indices.</returns>
		public override int[] GetNeighbors(int index) {
			System.Collections.ArrayList arrList = new System.Collections.ArrayList(4);
			//neighbors
			int east = index + 1;
			int south = index + this.width;
			int west = index - 1;
			int north = index - this.width;
			if ((east) % this.width > 0) {
				arrList.Add(east);
			}
			if (south < this.numNeurons) {
				arrList.Add(south);
			}
			if ((west + this.width) % this.width < this.width - 1) {
				arrList.Add(west);
			}
			if (north >= 0) {
				arrList.Add(north);
			}
			return (int[])arrList.ToArray(typeof(int));
		}

		/// <summary>
		/// Gets the indices of the given neuron's neighbors and ignores cyclic values if specified.
		/// The length of the returned array may vary dependend on the given index.
		/// </summary>
		/// <param name="index">The index of the neuron we are interested in.</param>
		/// <param name="ignoreCyclic">If <c>true</c> the cyclic property will be ignored
		/// and even the border neurons will return neighbors.</param>
		/// <returns>Array of neighbor indices.</returns>
		public override int[] GetNeighbors(int index, bool ignoreCyclic) {
			return GetNeighbors(index);
		}

		/// <summary>
		/// Gets the 2D coordinates of neuron with given index.
		/// </summary>
		/// <param name="index">The 1D-index of neuron.</param>
		/// <returns>x and y as array.</returns>
		public override double[] GetLocation(int index) {
			return points[index];
		}
		/// <summary>
		/// Gets the euclidean distance between two neurons.
		/// </summary>
		/// <param name="index1">Index of the first neuron.</param>
		/// <param name="index2">Index of the second neuron.</param>
		/// <returns>Distance in Euclidean space.</returns>
		public override double GetDistance(int index1, int index2) {
			if (index1 == index2) return 0.0;
			double[] point1 = points[index1];
			double[] point2 = points[index2];
			return this.neighborhood.GetDistance(point1, point2);
		}
		/// <summary>
		/// Gets all neighbors in given Euclidean distance.
		/// </summary>
		/// <param name="index">Index of the reference point.</param>
		/// <param name="radius">Radius for the neighborhood.</param>
		/// <param name="indices">Output: neighbor neuron indices.</param>
		/// <param name="distances">Output: distances the neighbors.</param>
		public override void GetNeighborsAndDistances
			(int index, double radius, out int[] indices, out double[] distances) {
			// create array lists
			System.Collections.ArrayList indxList = new System.Collections.ArrayList();
			System.Collections.ArrayList distList = new System.Collections.ArrayList();
			// search neighbors
			for (int i=0; i<this.numNeurons; i++) {
				// set reference point always as neighbor b/c its distance is 0
				if (i == index) {
					indxList.Add(i);
					distList.Add(0.0);
				}
				else {
					double distance = this.GetDistance(i, index);
					if (distance <= radius) {
						indxList.Add(i);
						distList.Add(distance);
					}
				}
			}
			indices = (int[])indxList.ToArray(typeof(int));
			distances = (double[])distList.ToArray(typeof(double));
		}
		/// <summary>
		/// Gets the cyclic property for each dimension.
		/// </summary>
		public override bool[] IsCyclic {
			get { return this.isCyclic; }
		}
		/// <summary>
		/// Gets total number of neurons in the 2D grid: width * height.
		/// </summary>
		public override int NumNeurons {
			get { return this.numNeurons; }
		}
		/// <summary>
		/// This topology works only in 2 dimensions.
		/// </summary>
		public override int NumDimensions {
			get { return 2; }
		}
		/// <summary>
		/// Gets dimensional array: <c>new int[] {width, height}</c>
		/// </summary>
		public override int[] Dimensions {
			get { return new int[] {width, height}; }
		}
		/// <summary>
		/// Performs configuration and returns if it was successful.
		/// </summary>
		/// <returns><c>True</c> if the topology could be configured successfully.</returns>
		public override bool Configure() {
			if (configDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				PropertyList props = configDialog.Configuration;
				ApplyConfiguration(props);
			}
			return isConfigured;
		}
		/// <summary>
		/// Returns the configuration list used for serialization or null if not configured.
		/// </summary>
		/// <returns>The configuration to be saved.</returns>
		public override PropertyList GetConfiguration() {
			if (!isConfigured) return null;

			PropertyList props = new PropertyList();
			props.Add("Matrix2DTopology.width", width.ToString());
			props.Add("Matrix2DTopology.height", height.ToString());
			props.Add("Matrix2DTopology.neighborhood", this.neighborhood.Name);
			return props;
		}

		/// <summary>
		/// Applies a configuration from serialization or user input.
		/// </summary>
		/// <param name="configuration">Configuration property list.</param>
		/// <returns><c>True</c> if the configuration was successfully applied.</returns>
		public override bool ApplyConfiguration(PropertyList configuration) {
			try {
				// parse properties and apply configuration
				this.width = int.Parse(configuration["Matrix2DTopology.width"]);
				this.height = int.Parse(configuration["Matrix2DTopology.height"]);
				this.numNeurons = this.width * this.height;

				Neighborhood.INeighborhood euclidean = new Neighborhood.EuclideanNeighborhood();
				Neighborhood.INeighborhood manhattan = new Neighborhood.ManhattanNeighborhood();
				string neighborhoodName = configuration["Matrix2DTopology.neighborhood"];
				if (euclidean.Name.Equals(neighborhoodName)) this.neighborhood = euclidean;
				else if (manhattan.Name.Equals(neighborhoodName)) this.neighborhood = manhattan;
				else throw new Exception("Illegal neighborhood in configuration!");

				this.InitPoints();
				this.isConfigured = true;
			}
			catch (Exception) {
				ResetProperties();
				this.isConfigured = false;
			}
			return this.isConfigured;
		}
		/// <summary>
		/// See <see cref="IPlugIn"/> for more details.
		/// </summary>
		public override bool IsConfigurable { get { return true; } }
		/// <summary>
		/// See <see cref="IPlugIn"/> for more details.
		/// </summary>
		public override bool IsConfigured { get { return this.isConfigured; } }
		/// <summary>
		/// See <see cref="IPlugIn"/> for more details.
		/// </summary>
		public override string Id { get { return Matrix2DTopology.ID; } }
		/// <summary>
		/// See <see cref="IPlugIn"/> for more details.
		/// </summary>
		public override string Name { get { return Matrix2DTopology.NAME; } }

		#endregion

		#region Private methods and members

		private void InitPoints() {
			this.points = new double[this.numNeurons][];
			for (int i=0; i<this.numNeurons; i++) {
				double x = i % this.width;
				double y = i / width;
				this.points[i] = new double[] {x, y};
			}
		}
		private void InitConfigDialog() {
			// create configuration for dialog
			IntAttrib widthAttrib = new IntAttrib("Breite:", "Matrix2DTopology.width");
			widthAttrib.Minimum = 1;
			widthAttrib.Maximum = 1000;
			widthAttrib.Default = width.ToString();
			widthAttrib.HelpText = "Breite der Netzmatrix (1 bis 1000 Neuronen)";
			IntAttrib heightAttrib = new IntAttrib("Höhe:", "Matrix2DTopology.height");
			heightAttrib.Minimum = 1;
			heightAttrib.Maximum = 1000;
			heightAttrib.Default = height.ToString();
			heightAttrib.HelpText = "Höhe der Netzmatrix (1 bis 1000 Neuronen)";
			Neighborhood.INeighborhood euclidean = new Neighborhood.EuclideanNeighborhood();
			Neighborhood.INeighborhood manhattan = new Neighborhood.ManhattanNeighborhood();
			EnumAttrib neighborhood = new EnumAttrib("Nachbarschaft:", "Matrix2DTopology.neighborhood", 
				new string[] {euclidean.Name, manhattan.Name});
			neighborhood.Default = this.neighborhood.Name;
			neighborhood.HelpText = "Methode zur Berechnung der Distanz zwischen benachbarten Neuronen";
			// create configuration dialog
			this.configDialog = Context.CreateConfigDialog("2D-Matrix Topologie", 
				widthAttrib, heightAttrib, neighborhood);
		}
		private void ResetProperties() {
			width = 0; 
			height = 0; 
			numNeurons = 0; 
			neighborhood = null;
		}

		private double[][] points;
		private bool[] isCyclic;
		private bool isConfigured;
		private int height, width;
		private int numNeurons;
		private Neighborhood.INeighborhood neighborhood;
		private IConfigDialog configDialog;

		#endregion
	}
}
