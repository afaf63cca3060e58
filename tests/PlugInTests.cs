/*
 * Checks how many plug-ins of each kind the BusinessManager singleton holds, from topologies
 * through visualizations.
 */
using Sombrero.BusinessLogic;
using Xunit;

namespace Sombrero.Tests
{
	public class PlugInTests
	{
		[Fact]
		public void BusinessManagerSortsTheLoadedPlugIns()
		{
			BusinessManager manager = BusinessManager.Instance;
			// Each count is exact, so adding or removing a plug-in of that kind fails this test.
			Assert.Equal(4, manager.Topologies.Length);
			Assert.Equal(2, manager.Distances.Length);
			Assert.Equal(5, manager.NeighborFunctions.Length);
			Assert.Single(manager.Initializers);
			Assert.Equal(3, manager.DataSources.Length);
			Assert.Single(manager.Standardizers);
			Assert.Equal(8, manager.Visualizations.Length);
		}
	}
}
