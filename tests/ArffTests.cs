/*
 * Tests how ARFF text is read into tables and rows, and how an ArffDataSource behaves around its
 * dialog and a failed load. WriteArff puts text into a new temporary file and LoadArff wraps that
 * file in a configured source; DataSourceTests and MainFormTests reuse both helpers. The first
 * test parses a small relation into a DataTable and then reads the same file again row by row with
 * ArffStreamer.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Sombrero.BusinessLogic;
using Sombrero.DefaultPlugIn.DataAccess.Arff;
using Sombrero.DefaultPlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.DefaultPlugIn.DataAccess.Arff.Format;
using Xunit;

namespace Sombrero.Tests
{
	public class ArffTests
	{
		/// <summary>Writes an ARFF text to a new temporary .arff file and returns its path.</summary>
		internal static string WriteArff(string text)
		{
			// A GUID file name in the temp folder gives each call its own file, so tests never
			// overwrite each other's input; the files are left in place.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".arff");
			File.WriteAllText(path, text, Encoding.ASCII);
			return path;
		}

		/// <summary>An "ARFF Datei" source configured, as its dialog does, to a new file with the text.</summary>
		internal static ArffDataSource LoadArff(string text)
		{
			ArffDataSource source = new ArffDataSource(ApplicationContext.Instance);
			PropertyList config = new PropertyList();
			config.Add("ArffDataSource.filename", WriteArff(text));
			config.Add("ArffDataSource.encoding", "ASCII");
			// A row index of -1 means no row is read yet: two Next calls then bring CurrentIndex
			// to 1 (-1 → 0 → 1).
			config.Add("ArffDataSource.rowIndex", "-1");
			// ApplyConfiguration reports a failed load by returning false, so asserting here stops
			// a test at the load itself.
			Assert.True(source.ApplyConfiguration(config));
			return source;
		}

		[Fact]
		public void ParserReadsTableAndColumnTypesWithMissingValues()
		{
			// The text mixes a comment line, a trailing comment after a type, a "?" for a missing
			// number, and blanks around the fields of a row whose nominal value "fish" is not in
			// the declared set.
			string path = WriteArff("% animals\n@relation animals\n\n@attribute name string\n" +
				"@attribute size numeric % metres\n@attribute type {mammal,bird}\n\n@data\n" +
				"dog,0.6,mammal\nsparrow,?,bird\ncat , 0.45 , fish\n");
			ArffRelation relation = new ArffParser(path, Encoding.ASCII).Parse();
			Assert.Equal("animals", relation.Name);
			Assert.IsType<StringAttribute>(relation.Attributes[0]);
			Assert.IsType<NumericAttribute>(relation.Attributes[1]);
			Assert.Equal(new[] { "mammal", "bird" }, ((NominalAttribute)relation.Attributes[2]).Values);

			DataTable table = relation.CreateTable();
			Assert.Equal(typeof(double), table.Columns["size"].DataType);
			Assert.Equal(typeof(string), table.Columns["type"].DataType);
			Assert.Equal(3, table.Rows.Count);
			Assert.Equal(0.6, (double)table.Rows[0]["size"]);
			// The missing value "?" becomes NaN in the double column.
			Assert.True(double.IsNaN((double)table.Rows[1]["size"]));
			Assert.Equal("cat", table.Rows[2]["name"]);
			// Blanks around fields are trimmed, and a nominal value outside {mammal,bird} ends up
			// as an empty string.
			Assert.Equal("", table.Rows[2]["type"]);

			// the streamer hands out the same rows one by one and then ends
			ArffStreamer streamer = new ArffStreamer(path, Encoding.ASCII);
			streamer.ReadHeader();
			Assert.Equal(new[] { "dog", "0.6", "mammal" }, streamer.ReadData());
			// The streamer returns raw strings, so "?" comes back as an empty string and not as
			// NaN.
			Assert.Equal(new[] { "sparrow", "", "bird" }, streamer.ReadData());
			Assert.Equal("cat", streamer.ReadData()[0]);
			// Null marks the end of the data.
			Assert.Null(streamer.ReadData());
			streamer.CloseStream();
		}

		[Fact]
		public void SourceKeepsItsRowOnCancelAndSavesAfterAFailedLoad()
		{
			ArffDataSource source = LoadArff("@relation t\n@attribute x numeric\n@data\n1\n2\n3\n");
			Assert.True(source.Next() && source.Next());
			// cancelling the dialog keeps the current row
			Gui.Answer("ARFF Datenquelle", dialog => Gui.Press(dialog, "Abbr."));
			Assert.True(source.Configure());
			Assert.Equal(1, source.CurrentIndex);
			// a failed load leaves a configuration that can still be saved
			PropertyList config = source.GetConfiguration();
			// No file of this relative name is written, so this load fails.
			config["ArffDataSource.filename"] = "fehlt.arff";
			Assert.False(source.ApplyConfiguration(config));
			// After the failed load the encoding entry is still present, as an empty string, so
			// the configuration can still be saved.
			Assert.Equal("", source.GetConfiguration()["ArffDataSource.encoding"]);
		}
	}
}
