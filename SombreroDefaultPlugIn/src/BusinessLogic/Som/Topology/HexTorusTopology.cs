using System;
using System.Runtime.InteropServices;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology {

	/// <summary>
	/// Implementation of hexagonal <see cref="ITopology"/> with toroidal surface.
	/// </summary>
	[ComVisible(true)]
	[Guid("957476cd-4cd7-4d19-ac02-4a19df14719e")]
	public class HexTorusTopology : TopologyBase {
		#region Constants

		private const int X = 0;
		private const int Y = 1;
		private static readonly string ID = "957476cd-4cd7-4d19-ac02-4a19df14719e";
		private static readonly string NAME = "Hexagon-Torus";

		private const double Y_STEP = 0.8660254;

		#endregion

		/// <summary>
		/// Initializes a new <see cref="HexTorusTopology"/> instance.
		/// </summary>
		/// <param name="context">The Sombrero application context.</param>
		public HexTorusTopology(IApplicationContext context) : base(context) {
			this.isCyclic = new bool[] {true, true};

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
			// 1 x n || n x 1 hexagonal grid is a torus: use the holly function	
			if (width == 1 || height == 1) {
				int[] indices1D = new int[2];
				if (height == 1) {
					indices1D[0] = (index + 1) % width;
					indices1D[1]  =index - 1;
					if (indices1D[1] < 0) {
						indices1D[1] += width;
					}
				}
				if (width == 1) {
					indices1D[0] = (index + 1) % height;
					indices1D[1] = index - 1;
					if (indices1D[1] < 0){
						indices1D[1] += height;
					}
				}
				return indices1D;
			}

			// general hexagonal torus implementation
			int[] indices = new int[6];

			// calculate current x and y positions
			int x = index % width;
			int y = index / width;

			// next horizontal neighbors
			int east = index + 1;
			int west = index - 1;
			// next vertical neighbors
			int north;
			int northeast;
			int south;
			int southwest;
			// retrieve vertical neigbors
			bool isEvenRow = (y % 2 == 0);
			if (isEvenRow) {
				north = index - width;
				south = index + width;
			}
			else {
				north = index - width - 1;
				south = index + width - 1;
			}
			northeast = north + 1;
			southwest = south + 1;

			// check for borders
			if (x == 0 || y == 0 || x == width - 1 || y == height - 1) {
				if (x == 0) {
					// left border
					west += width;
					if (!isEvenRow){
						north += width;
						south += width;
					}
				}
				if (x == width - 1) {
					// right border
					east -= width;
					if (isEvenRow) {
						northeast -= width;
						southwest -= width;
					}
				}
				if (y == 0) {
					// top row
					north += this.numNeurons;
					northeast += this.numNeurons;
				}
				if (y == height - 1) {
					// bottom row
					south -= this.numNeurons;
					southwest -= this.numNeurons;
					if (south < 0) {
						south += width;
					}
					if (southwest < 0){
						southwest += width;
					}
				}
			}

			// setup the array
			indices[0] = east;
			indices[1] = southwest;
			indices[2] = south;
			indices[3] = west;
			indices[4] = north;
			indices[5] = northeast;

			return indices;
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
			if (!ignoreCyclic) {
				return GetNeighbors(index);
			}

			System.Collections.ArrayList arrList = new System.Collections.ArrayList(6);

			//neighbors
			int y = index / this.width;
			int east = index + 1;
			int west = index - 1;
			int north;
			int northeast;
			int south;
			int southwest;
			// retrieve vertical neigbors
			bool isEvenRow = (y % 2 == 0);
			if (isEvenRow) {
				north = index - this.width;
				south = index + this.width;
			}
			else {
				north = index - this.width - 1;
				south = index + this.width - 1;
			}
			northeast = north + 1;
			southwest = south + 1;

			if (east % this.width > 0) {
				arrList.Add(east);
			}
			if (isEvenRow) {
				if (southwest < numNeurons && southwest % width > 0) {
					arrList.Add(southwest);
				}
				if (south < numNeurons) {
					arrList.Add(south);
				}
			}
			else {
				if (southwest < this.numNeurons) {
					arrList.Add(southwest);
				}
				if (south < this.numNeurons && south % width < width - 1) {
					arrList.Add(south);
				}
			}
			if ((west + this.width) % this.width < width - 1) {
				arrList.Add(west);
			}
			if (isEvenRow) {
				if (north >= 0) {
					arrList.Add(north);
				}
				if (northeast >= 0 && northeast % width > 0) {
					arrList.Add(northeast);
				}
			}
			else {
				if (north >= 0 && north % this.width < this.width - 1) {
					arrList.Add(north);
				}
				if (northeast >= 0) {
					arrList.Add(northeast);
				}
			}

			return (int[])arrList.ToArray(typeof(int));
		}
		/// <summary>
		/// Gets the Cartesian location of neuron with given index on a hexagonal grid.
		/// </summary>
		/// <param name="index">The network-wide index of the neuron we are interested in.</param>
		/// <returns>Coordinate of the neuron as array.</returns>
		public override double[] GetLocation(int index) {
			return points[index];
		}
		/// <summary>
		/// Gets the euclidean distance between two neurons given by their grid indices .
		/// </summary>
		/// <param name="index1">The 0-based index of the first neuron.</param>
		/// <param name="index2">The 0-based index of the second neuron.</param>
		/// <returns>The euclidean distance.</returns>
		public override double GetDistance(int index1, int index2) {
			if (index1 == index2) return 0.0;
			double[] point1 = points[index1];
			double[] point2 = points[index2];
			double diffX = Math.Abs(point2[X] - point1[X]);
			double diffY = Math.Abs(point2[Y] - point1[Y]);
			if (diffX > width/2) {
				diffX -= width;
			}
			if (diffY > (height/2) * Y_STEP) {
				diffY -= height * Y_STEP;
			}
			return this.neighborhood.GetDistance(diffX, diffY);
		}
		/// <summary>
		/// Gets an array with all indices of neurons lesser than or equal to a specified distance of a specified neuron.
		/// </summary>
		/// <param name="index">The 0-based index of the neuron as reference point.</param>
		/// <param name="radius">The radius (euclidean distance) to specify the neighborhood.</param>
		/// <param name="indices">List of indices of neighboring neurons.</param>
		/// <param name="distances">List with euclidean distances to neighboring neurons.</param>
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
			props.Add("HexTorusTopology.width", width.ToString());
			props.Add("HexTorusTopology.height", height.ToString());
			props.Add("HexTorusTopology.neighborhood", this.neighborhood.Name);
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
				this.width = int.Parse(configuration["HexTorusTopology.width"]);
				this.height = int.Parse(configuration["HexTorusTopology.height"]);
				this.numNeurons = this.width * this.height;

				Neighborhood.INeighborhood euclidean = new Neighborhood.EuclideanNeighborhood();
				Neighborhood.INeighborhood manhattan = new Neighborhood.ManhattanNeighborhood();
				string neighborhoodName = configuration["HexTorusTopology.neighborhood"];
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
		public override string Id { get { return HexTorusTopology.ID; } }
		/// <summary>
		/// See <see cref="IPlugIn"/> for more details.
		/// </summary>
		public override string Name { get { return HexTorusTopology.NAME; } }

		#endregion

		#region Private methods and members

		private void InitPoints() {
			this.points = new double[this.numNeurons][];
			for (int i=0; i<this.numNeurons; i++) {
				double x = i % this.width;
				double y = i / width;
				double xOffset = ((i / this.width)%2) * (-0.5);
				this.points[i] = new double[] {x+xOffset, y*Y_STEP};
			}
		}
		private void InitConfigDialog() {
			// create configuration for dialog
			IntAttrib widthAttrib
				= new IntAttrib("Breite:", "HexTorusTopology.width");
			widthAttrib.Minimum = 1;
			widthAttrib.Maximum = 1000;
			widthAttrib.Default = width.ToString();
			widthAttrib.HelpText = "Breite der Hexagonmatrix (1 bis 1000 Neuronen)";
			IntAttrib heightAttrib = new IntAttrib("Höhe:", "HexTorusTopology.height");
			heightAttrib.Minimum = 1;
			heightAttrib.Maximum = 1000;
			heightAttrib.Default = height.ToString();
			heightAttrib.HelpText = "Höhe der Hexagonmatrix (1 bis 1000 Neuronen)";
			Neighborhood.INeighborhood euclidean = new Neighborhood.EuclideanNeighborhood();
			Neighborhood.INeighborhood manhattan = new Neighborhood.ManhattanNeighborhood();
			EnumAttrib neighborhood = new EnumAttrib("Nachbarschaft:", "HexTorusTopology.neighborhood", 
				new string[] {euclidean.Name, manhattan.Name});
			neighborhood.Default = this.neighborhood.Name;
			neighborhood.HelpText = "Methode zur Berechnung der Distanz zwischen benachbarten Neuronen";
			// create configuration dialog
			this.configDialog = Context.CreateConfigDialog("Hexagon-Torus Topologie", 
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
