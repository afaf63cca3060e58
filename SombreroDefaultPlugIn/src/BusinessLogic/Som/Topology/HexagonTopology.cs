using System;
using System.Windows.Forms;
using System.Collections;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;

using Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology.Neighborhood;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology {
	/// <summary>
	/// Implementation of the hexagon topology
	/// </summary>
	public class HexagonTopology : TopologyBase {
		private double[][] points;

		private static readonly string ID = "4e458609-798b-474c-970f-7a902cca59b2";
		private static readonly string NAME = "Hexagon-Gitter";

		//the topologies cyclic property array (x-direction, y-direction)
		private bool[] isCyclic = {false, false};

		//the width of the topology
		private int width = 40;

		//the height of the topology
		private int height = 30;

		//the number of neurons in the topology
		private int numNeurons;

		//whether the properties of the topology are configured
		private bool isConfigured = true;

		//the neighborhood object
		private INeighborhood neighborhood = new EuclideanNeighborhood();

		//the configuration dialog
		private IConfigDialog configDialog;

		/// <summary>
		/// The constructor
		/// </summary>
		public HexagonTopology(IApplicationContext context) : base(context) {
			// The default 40 x 30 grid is built immediately, so the topology can be used without
			// configuration.
			numNeurons = width * height;
			InitPoints();
			InitConfigDialog();
		}

		/// <summary>
		/// Gets the neighbors indices of a neuron
		/// </summary>
		/// <param name="index">The index of the neuron</param>
		/// <returns>An array of neighbor indices</returns>
		public override int[] GetNeighbors(int index) {
			ArrayList neighborList = new ArrayList(6);			
			// Indices are row-major: index = row * width + column.
			int indexY = index / width;
			
			int east = index+1;
			int west = index-1;
			int northEast, northWest, southEast, southWest;
			
			// The flag is true for even rows (0, 2, ...). Those rows are not shifted by
			// InitPoints, so their diagonal neighbours sit at the same column one row up or down.
			// Odd rows are shifted by -0.5 and use column - 1.
			bool isEvenRow = (indexY % 2 == 0);

			if (isEvenRow) {
				northEast = index-width;
				southEast = index+width;
			} else {
				northEast = index-width-1;
				southEast = index+width-1;
			}

			// Every diagonal pair is two adjacent columns in the row above or below, so the second
			// member of the pair is always the first one plus 1.
			northWest = northEast+1;
			southWest = southEast+1;
			
			//check the east-west-borders
			if (east % width > 0) {
				neighborList.Add(east);
			}

			if (isEvenRow) {
				// For even rows, the pair column + 1 can wrap past the right edge to column 0,
				// which the modulo check rejects.
				if (southWest < numNeurons && southWest%width > 0) {
					neighborList.Add(southWest);
				}
				if (southEast < numNeurons) {
					neighborList.Add(southEast);
				}
			} else {
				if (southWest < numNeurons) {
					neighborList.Add(southWest);
				}
				// For odd rows, column - 1 at column 0 wraps to width - 1 of the previous row,
				// which the modulo check rejects.
				if (southEast < numNeurons && southEast % width < width-1) {
					neighborList.Add(southEast);
				}
			}

			//check the east-west-borders
			if ((west+width) % width < width-1) {
				neighborList.Add(west);
			}

			if (isEvenRow) {
				if (northEast >= 0) {
					neighborList.Add(northEast);
				}
				if (northWest >= 0 && northWest % width > 0) {
					neighborList.Add(northWest);
				}
			} else {
				if (northEast >= 0 && northEast % width < width-1) {
					neighborList.Add(northEast);
				}
				if (northWest >= 0) {
					neighborList.Add(northWest);
				}
			}

			// An inner neuron gets six neighbours and an edge or corner neuron fewer. The cyclic
			// flags are never consulted.
			return (int[])neighborList.ToArray(typeof(int));
		}

		/// <summary>
		/// Gets the neighbors indices of a neuron
		/// </summary>
		/// <param name="index">The index of the neuron</param>
		/// <param name="ignoreCyclic"></param>
		/// <returns>An array of neighbor indices</returns>
		public override int[] GetNeighbors(int index, bool ignoreCyclic) {
			// The grid is never cyclic, so ignoreCyclic does not change the result.
			return GetNeighbors(index);
		}

		/// <summary>
		/// Gets the location of the neuron within the topology
		/// </summary>
		/// <param name="index">The index of the neuron</param>
		/// <returns>The n-dimensional location</returns>
		public override double[] GetLocation(int index) {
			return points[index];
		}
		
		/// <summary>
		/// Gets the distance between neurons
		/// </summary>
		/// <param name="index1">The index of the first neuron</param>
		/// <param name="index2">The index of the second neuron</param>
		/// <returns>The distance between the two neurons</returns>
		public override double GetDistance(int index1, int index2) {
			// This shortcut skips the neighbourhood lookup, and so still works when the
			// neighbourhood is null after a failed configuration.
			if (index1 == index2) {
				return 0.0;
			}
						
			double[] point1 = points[index1];
			double[] point2 = points[index2];
			
			return neighborhood.GetDistance(point1, point2);
		}

		/// <summary>
		/// Gets the indices and distances of all points within a neighborhood
		/// </summary>
		/// <param name="index">The index of the origin neuron</param>
		/// <param name="radius">The radius of the neighborhood (>= 0.0)</param>
		/// <param name="indices">Out: An array with the indices of the neighbors (in index order)</param>
		/// <param name="distances">Out: An array with the distances (in index order)</param>
		public override void GetNeighborsAndDistances(int index, double radius, out int[] indices, out double[] distances) {
			ArrayList alIndices = new ArrayList();
			ArrayList alDistances = new ArrayList();

			// This is a linear scan over every neuron, so the results come out in index order; the
			// origin is always included with distance 0.
			for (int i = 0; i < numNeurons; i++) {
				if (i == index) {
					alIndices.Add(i);
					alDistances.Add(0.0);
				} else {
					double distance = GetDistance(i, index);

					if (distance <= radius) {
						alIndices.Add(i);
						alDistances.Add(distance);
					}
				}
			}

			indices = (int[])alIndices.ToArray(typeof(int));
			distances = (double[])alDistances.ToArray(typeof(double));
		}

		/// <summary>
		/// An array of n booleans indictating whether the topology is cyclic in its n dimensions
		/// </summary>
		public override bool[] IsCyclic { get { return isCyclic; } }
		
		/// <summary>
		/// The number of neurons
		/// </summary>
		public override int NumNeurons { get { return numNeurons; } }

		/// <summary>
		/// The number of dimensions
		/// </summary>
		public override int NumDimensions { get { return 2; } }

		/// <summary>
		/// An int array with the dimensions (size in each dimension) of the topology
		/// </summary>
		public override int[] Dimensions { get { return new int[2] {width, height}; } }

		/// <summary>
		/// Configures the topology
		/// </summary>
		/// <returns>Whether the configuration was successful</returns>
		public override bool Configure() {
			// If the dialog is cancelled, the previous state and the previous return value are
			// kept.
			if (configDialog.ShowDialog() == DialogResult.OK) {
				PropertyList config = configDialog.Configuration;
				ApplyConfiguration(config);
			}
			return isConfigured;
		}

		/// <summary>
		/// Gets the current configuration of the topology
		/// </summary>
		/// <returns>The current configuration (null if the topology is not configured)</returns>
		public override PropertyList GetConfiguration() {
			if (!isConfigured) {
				return null;
			}
			PropertyList list = new PropertyList();
			list.Add("HexagonTopology.width", width.ToString());
			list.Add("HexagonTopology.height", height.ToString());
			list.Add("HexagonTopology.neighborhood", neighborhood.Name);
			return list;
		}
		
		/// <summary>
		/// Applies a configuration to the topology
		/// </summary>
		/// <param name="configuration">The configuration to apply</param>
		/// <returns>True if the configuration is valid and could be applied, false otherwise</returns>
		public override bool ApplyConfiguration(PropertyList configuration) {
			try {
				// Changing the size on its own does nothing: points are rebuilt only in InitPoints
				// below, after all fields are set. The dialog is not rebuilt, so its defaults stay
				// those from construction.
				width = int.Parse(configuration["HexagonTopology.width"]);
				height = int.Parse(configuration["HexagonTopology.height"]);
				numNeurons = width * height;
				INeighborhood euc = new EuclideanNeighborhood();
				INeighborhood man = new ManhattanNeighborhood();
				string neighborName = configuration["HexagonTopology.neighborhood"];
				// Neighbourhoods are matched by display name, which must equal what
				// GetConfiguration writes.
				if (euc.Name.Equals(neighborName)) {
					neighborhood = euc;
				} else if (man.Name.Equals(neighborName)) {
					neighborhood = man;
				} else {
					throw new Exception("Illegal neighborhood in configuration!");
				}
				InitPoints();
				isConfigured = true;
			} catch (Exception) {
				//the topology is left in its unconfigured state
				ResetProperties();
				isConfigured = false;
			}
			return isConfigured;
		}

		/// <summary>
		/// Gets whether the topology supports configuration
		/// </summary>
		/// <returns>True if the topology supports configuration, false otherwise</returns>
		public override bool IsConfigurable { get { return true; } }

		/// <summary>
		/// Whether the topology is in a configured state, i.e. whether it can be used immediately
		/// </summary>
		/// <returns>True if the topology is configured, false otherwise</returns>
		/// <remarks>
		/// If the topology is not configurable then its initial state is configured, i.e.
		/// this property returns true
		/// </remarks>
		public override bool IsConfigured { get { return isConfigured; } }

		/// <summary>
		/// The unique id of this topology plugin
		/// </summary>
		public override string Id { get { return ID; } }

		/// <summary>
		/// The name of this topology plugin
		/// </summary>
		public override string Name { get { return NAME; } }

		/// <summary>
		/// Initializes the points
		/// </summary>
		private void InitPoints() {
			points = new double[numNeurons][];
			
			// This is sqrt(3)/2, the vertical spacing of rows, which keeps all six neighbours at
			// distance 1 apart. Example: index width + 1 (row 1, column 1) maps to (0.5, 0.866).
			double yStep = 0.8660254;

			for (int i = 0; i < numNeurons; i++) {
				double indexX = i % width;
				double indexY = i / width;
				// Odd rows shift half a cell to the left, which is what the neighbour arithmetic
				// in GetNeighbors assumes.
				double offset = ((i / width) % 2) * -0.5;
				points[i] = new double[] {indexX + offset, indexY * yStep};
			}
		}
		
		/// <summary>
		/// Initializes the configuration dialog
		/// </summary>
		private void InitConfigDialog() {
			//the attributes for the configuration dialog
			IntAttrib widthAttr = new IntAttrib("Breite:", "HexagonTopology.width");
			// The 1 to 1000 limits are enforced by the dialog only; ApplyConfiguration accepts any
			// int, including 0 or negative values.
			widthAttr.Minimum = 1;
			widthAttr.Maximum = 1000;
			widthAttr.Default = width.ToString();
			widthAttr.HelpText = "Breite des Hexagongitters (1 bis 1000 Neuronen)";

			IntAttrib heightAttr = new IntAttrib("Höhe:", "HexagonTopology.height");
			heightAttr.Minimum = 1;
			heightAttr.Maximum = 1000;
			heightAttr.Default = height.ToString();
			heightAttr.HelpText = "Höhe des Hexagongitters (1 bis 1000 Neuronen)";

            INeighborhood euc = new EuclideanNeighborhood();
            INeighborhood man = new ManhattanNeighborhood();
            EnumAttrib neighborAttr =
				new EnumAttrib("Nachbarschaft:", "HexagonTopology.neighborhood", new string[] {euc.Name, man.Name});
			neighborAttr.Default = neighborhood.Name;
			neighborAttr.HelpText = "Methode zur Berechnung der Distanz zwischen benachbarten Neuronen";

			configDialog = Context.CreateConfigDialog("Hexagon-Gitter Topologie",
				widthAttr, heightAttr, neighborAttr);
		}
			
	    /// <summary>
	    /// Resets the properties
	    /// </summary>
	    private void ResetProperties() {
			width = 0;
			height = 0;
			numNeurons = 0;
			neighborhood = null;
	    }
	}
}
