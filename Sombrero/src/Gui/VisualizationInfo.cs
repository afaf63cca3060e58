/*
 * Captures, at construction, the shape of a map and its data that visualizations need in order to
 * decide support: neuron and input counts, the topology's id, its dimension sizes and cyclic
 * flags, and the data source's column count. After construction, the values are only read through
 * the IVisualizationInfo properties.
 */
using Sombrero.PlugIn.Gui;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.DataAccess.DataSource;

namespace Sombrero.Gui
{
    /// <summary>
    /// Beschreibt die benötigten Informationen der GUI.
    /// </summary>
    internal class VisualizationInfo : IVisualizationInfo
    {
        private int         numNeurons;
        private int         numInputNeurons;
        private int         numDimensions;
        private int         dataDimension;
        private int[]       dimensions;
        private bool[]      isCyclic;
        private string      topologyId;

        public VisualizationInfo(ISom som, IDataSource dataSource)
        {
            numNeurons                  = som.NumNeurons;
            numInputNeurons             = som.NumInputNeurons;
            // The grid details come from TopologyBase members, which the plain ITopology returned
            // by som.Topology does not provide.
            TopologyBase topology       = som.Topology as TopologyBase;
            numDimensions               = topology.NumDimensions;
            // The arrays are cloned, so later changes to the topology's arrays do not reach this
            // info. The getters, however, return the stored arrays themselves.
            dimensions                  = (int[])topology.Dimensions.Clone();
            isCyclic                    = (bool[])topology.IsCyclic.Clone();
            topologyId                  = topology.Id;
            // The raw column count can differ from NumInputNeurons, because the standardizer
            // determines the length of the weight vectors.
            dataDimension               = dataSource.DataPool.Columns.Count;
        }

        #region IVisualizationInfo implementation
        public string TopologyId
        {
            get
            {
                return topologyId;
            }
        }

        public int NumDimensions
        {
            get
            {
                return numDimensions;
            }
        }

        public int[] Dimensions
        {
            get
            {
                return dimensions;
            }
        }

        public bool[] IsCyclic
        {
            get
            {
                return isCyclic;
            }
        }

        public int NumNeurons
        {
            get
            {
                return numNeurons;
            }
        }

        public int NumInputNeurons
        {
            get
            {
                return numInputNeurons;
            }
        }

        public int DataDimension
        {
            get
            {
                return dataDimension;
            }
        }
        #endregion
    }
}
