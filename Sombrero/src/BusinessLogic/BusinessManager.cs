/*
 * Sorts the loaded plug-ins into typed arrays by base class and builds SOMs from chosen plug-ins,
 * through one lazily created instance that also owns the single Trainer. The constructor creates
 * the trainer and then runs InitPlugIns, which reads PlugInManager's plug-ins once. The arrays are
 * built only there, and the getters hand them out as they are. CreateSom initializes the
 * standardizer on the data source, sizes the SOM to the standardizer's output dimension, computes
 * winners and publishes the data source, standardizer and SOM into ApplicationContext. The
 * five-argument overload then runs an initializer and recomputes the winners.
 */
using System;
using System.Collections;

using Sombrero.PlugIn;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;
using Sombrero.PlugIn.Gui;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.BusinessLogic.Som.Initialization;
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Distance;
using Sombrero.DataAccess.PlugIns;
using Sombrero.BusinessLogic.Learning;

namespace Sombrero.BusinessLogic
{
	/// <summary>
	/// 
	/// </summary>
	public class BusinessManager
	{
		/// <summary>
		/// 
		/// </summary>
		private static BusinessManager instance;
		/// <summary>
		/// 
		/// </summary>
		private Trainer trainer;
		/// <summary>
		/// 
		/// </summary>
		private DataSourceBase[] dataSources;
		/// <summary>
		/// 
		/// </summary>
		private DistanceBase[] distances;
		/// <summary>
		/// 
		/// </summary>
		private InitializerBase[] initializers;
		/// <summary>
		/// 
		/// </summary>
		private NeighborFunctionBase[] neighborFunctions;
		/// <summary>
		/// 
		/// </summary>
		private StandardizerBase[] standardizers;
		/// <summary>
		/// 
		/// </summary>
		private TopologyBase[] topologies;
		/// <summary>
		/// 
		/// </summary>
		private VisualizationBase[] visualizations;

		/// <summary>
		/// 
		/// </summary>
		private BusinessManager ()
		{
			// The trainer is created before plug-ins are sorted;
			// ApplicationContext.AbortAllThreads reaches it through Instance.Trainer.
			this.trainer			= new Trainer ();
			InitPlugIns ();
		}

		/// <summary>
		/// 
		/// </summary>
		private void InitPlugIns ()
		{
			// Reading PlugInManager.Instance here ties this manager's first use to plug-in
			// loading.
			IPlugIn[] plugIns = PlugInManager.Instance.PlugIns;
			ArrayList dataSources = new ArrayList ();
			ArrayList distances = new ArrayList ();
			ArrayList initializers = new ArrayList ();
			ArrayList neighborFunctionList = new ArrayList ();
			ArrayList standardizers = new ArrayList ();
			ArrayList topologies = new ArrayList ();
			ArrayList visualizations = new ArrayList ();
			// The type checks are independent rather than else-if, so a plug-in that is an
			// instance of several of these types is added to each matching list. Within each list,
			// order follows the PlugInManager array.
			foreach (IPlugIn plugIn in plugIns)
			{
				if (plugIn is DataSourceBase)
				{
					dataSources.Add (plugIn);
				}
				if (plugIn is DistanceBase)
				{
					distances.Add (plugIn);
				}
				if (plugIn is InitializerBase) 
				{
					initializers.Add (plugIn);
				}
				if (plugIn is NeighborFunctionBase)
				{
					neighborFunctionList.Add (plugIn);
				}
				if (plugIn is StandardizerBase) 
				{
					standardizers.Add (plugIn);
				}
				if (plugIn is TopologyBase) 
				{
					topologies.Add (plugIn);
				}
				if (plugIn is VisualizationBase) 
				{
					visualizations.Add (plugIn);
				}
			}
			// ToArray with an element type yields a correctly typed array, and an empty list
			// yields an empty array, so no property returns null for a category without plug-ins.
			this.dataSources		= (DataSourceBase[])dataSources.ToArray (typeof (DataSourceBase));
			this.distances			= (DistanceBase[])distances.ToArray (typeof (DistanceBase));
			this.initializers		= (InitializerBase[])initializers.ToArray (typeof (InitializerBase));
			this.neighborFunctions	= (NeighborFunctionBase[])neighborFunctionList.ToArray (typeof (NeighborFunctionBase));
			this.standardizers		= (StandardizerBase[])standardizers.ToArray (typeof (StandardizerBase));
			this.topologies			= (TopologyBase[])topologies.ToArray (typeof (TopologyBase));
			this.visualizations		= (VisualizationBase[])visualizations.ToArray (typeof (VisualizationBase));
		}

		/// <summary>
		/// 
		/// </summary>
		public static BusinessManager Instance
		{
			get
			{
				// The first access to Instance runs the constructor, which creates the trainer and
				// sorts the plug-ins.
				if (instance == null) 
				{
					instance = new BusinessManager ();
				}
				return instance;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public Trainer Trainer
		{
			get
			{
				return trainer;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public DataSourceBase[] DataSources
		{
			get
			{
				// The internal array itself is returned, so element changes made by a caller are
				// seen by every later reader; the other array getters behave the same way.
				return dataSources;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public DistanceBase[] Distances
		{
			get
			{
				return distances;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public InitializerBase[] Initializers
		{
			get
			{
				return initializers;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public NeighborFunctionBase[] NeighborFunctions
		{
			get
			{
				return neighborFunctions;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public StandardizerBase[] Standardizers
		{
			get
			{
				return standardizers;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public TopologyBase[] Topologies
		{
			get
			{
				return topologies;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public VisualizationBase[] Visualizations
		{
			get
			{
				return visualizations;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="topology"></param>
		/// <param name="distance"></param>
		/// <param name="dataSource"></param>
		/// <param name="standardizer"></param>
		/// <returns></returns>
		public ISom CreateSom (ITopology topology, IDistanceMetric distance, IDataSource dataSource, IStandardizer standardizer)
		{
			((StandardizerBase)standardizer).Initialize (dataSource);
			// This runs after the standardizer's Initialize, because OutputDim sets the neuron
			// length. The cast on the line above throws InvalidCastException for a standardizer
			// that does not derive from StandardizerBase.
			Som.Som som = new Som.Som (standardizer.OutputDim, topology, distance);
			// Finds one winner per data-pool row, so readers never index an empty winner list.
			som.UpdateWinners (standardizer);

			// Only the data source, standardizer and SOM are published; LearnParams is not set
			// here, so GetSnapShot keeps returning null until something else assigns it.
			ApplicationContext context = ApplicationContext.Instance;
			context.DataSource	= dataSource;
			context.Standardizer	= standardizer;
			context.Som			= som;
			return som;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="topology"></param>
		/// <param name="distance"></param>
		/// <param name="dataSource"></param>
		/// <param name="standardizer"></param>
		/// <param name="initializer"></param>
		/// <returns></returns>
		public ISom CreateSom (ITopology topology, IDistanceMetric distance, IDataSource dataSource, IStandardizer standardizer, IInitializer initializer)
		{
			// The four-argument overload creates a Som.Som, so the as-cast yields that object and
			// the context already refers to it.
			Som.Som som = CreateSom (topology, distance, dataSource, standardizer) as Som.Som;
			// The initializer changes neuron weights after the first overload computed winners
			// from the earlier weights, which is why the winners are computed again on the next
			// line.
			initializer.Initialize (som);
			som.UpdateWinners (standardizer);
			return som;
		}
	}
}
