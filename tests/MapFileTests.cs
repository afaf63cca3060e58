using System;
using System.IO;
using Sombrero.BusinessLogic;
using Sombrero.Gui;
using Sombrero.PlugIn;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;
using Xunit;

namespace Sombrero.Tests
{
	public class MapFileTests
	{
		static readonly BusinessManager manager = BusinessManager.Instance;
		static readonly TopologyBase torus = Array.Find(manager.Topologies, t => t.Name == "Torus");
		static readonly DataSourceBase arff = Array.Find(manager.DataSources, d => d.Name == "ARFF Datei");
		static readonly StandardizerBase standardizer = manager.Standardizers[0];

		static PropertyList Config(params string[] pairs)
		{
			PropertyList list = new PropertyList();
			for (int i = 0; i < pairs.Length; i += 2)
				list.Add(pairs[i], pairs[i + 1]);
			return list;
		}

		/// <summary>
		/// Builds a torus map of the given size and neighbourhood on a small ARFF file, three rows
		/// and any more given, as "Neu..." does, and gives every weight its own value.
		/// </summary>
		static IWritableSom CreateMap(string width, string neighborhood = "Manhattan-Nachbarschaft", string moreRows = "")
		{
			Assert.True(torus.ApplyConfiguration(Config("TorusTopology.width", width, "TorusTopology.height", "2",
				"TorusTopology.neighborhood", neighborhood)));
			Assert.True(arff.ApplyConfiguration(Config("ArffDataSource.filename", ArffTests.WriteArff(
				"@relation a\n@attribute name string\n@attribute size numeric\n@attribute legs numeric\n@data\n" +
				"dog,0.6,4\nsparrow,0.15,2\ntrout,0.5,0\n" + moreRows), "ArffDataSource.encoding", "ASCII", "ArffDataSource.rowIndex", "-1")));
			IWritableSom som = (IWritableSom)manager.CreateSom(torus, manager.Distances[1], arff, standardizer);
			for (int n = 0; n < som.NumNeurons; n++)
				for (int w = 0; w < som.NumInputNeurons; w++)
					som[n, w] = n / 7.0 + w * 0.1;
			return som;
		}

		[Fact]
		public void SavedMapOpensWithSameWeightsAndSettings()
		{
			// The standardizer keeps its default configuration, which must be readable on opening.
			IWritableSom saved = CreateMap("3");
			PropertyList standardization = standardizer.GetConfiguration();
			MainForm form = new MainForm();
			string path = Path.GetTempFileName();
			form.SaveSom(path);
			// The map open on reopening differs in every setting the file holds.
			CreateMap("5", "Euklidische Nachbarschaft");
			PropertyList other = new PropertyList();
			foreach (string key in standardization.Keys)
				other.Add(key, key == "BasicStandardizer.numericTo" ? "2" : standardization[key]);
			Assert.True(standardizer.ApplyConfiguration(other));

			form.OpenSom(path);
			ISom som = ApplicationContext.Instance.Som;
			Assert.Equal("3", torus.GetConfiguration()["TorusTopology.width"]);
			Assert.Equal("Manhattan-Nachbarschaft", torus.GetConfiguration()["TorusTopology.neighborhood"]);
			Assert.Same(torus, som.Topology);
			Assert.Same(manager.Distances[1], som.Distance);
			Assert.Same(arff, ApplicationContext.Instance.DataSource);
			foreach (string key in standardization.Keys)
				Assert.Equal(standardization[key], standardizer.GetConfiguration()[key]);
			Assert.Equal(saved.NumNeurons, som.NumNeurons);
			for (int n = 0; n < som.NumNeurons; n++)
				Assert.Equal(saved[n], som[n]);
			Assert.Equal(3, som.Winners.Count);
		}

		[Fact]
		public void RefusedFileLeavesTheCurrentMap()
		{
			CreateMap("3");
			MainForm form = new MainForm();
			string path = Path.GetTempFileName();
			form.SaveSom(path);
			string text = File.ReadAllText(path);
			CreateMap("4", moreRows: "cat,0.3,4\n");
			ISom current = ApplicationContext.Instance.Som;

			// An unknown plug-in Id, a data source that refuses its settings after the topology took
			// them, and weights too few for the topology once the data has been standardized.
			File.WriteAllText(path, text.Replace(torus.Id, "unbekannt"));
			Assert.Throws<FormatException>(() => form.OpenSom(path));
			string custom = Array.Find(manager.DataSources, d => d.Name == "Benutzerdefiniert").Id;
			File.WriteAllText(path, text.Replace(arff.Id, custom));
			Assert.Throws<FormatException>(() => form.OpenSom(path));
			File.WriteAllText(path, text.Replace("Value=\"3\"", "Value=\"5\""));
			Assert.Throws<FormatException>(() => form.OpenSom(path));

			Assert.Same(current, ApplicationContext.Instance.Som);
			Assert.Same(arff, ApplicationContext.Instance.DataSource);
			Assert.Equal("4", torus.GetConfiguration()["TorusTopology.width"]);
			Assert.Equal(4, standardizer.StandardizedPool.Rows.Count);
		}
	}
}
