/*
 * Tests the data sources, the BasicStandardizer, the data inspector and the standardizer's config
 * dialog, mostly through the program's own dialogs driven by Gui. ArffStreamDataSource is checked
 * for its sliding window and for resuming from a saved configuration. CustomDataSource is checked
 * for building a table in its dialog, exporting and importing it as ARFF, and handing it over on
 * OK. BasicStandardizer is checked for each method's output, and DataInspector for keeping the
 * data pool and the standardized pool in step when edits are applied or cancelled.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ApplicationContext = Sombrero.BusinessLogic.ApplicationContext;
using Sombrero.DefaultPlugIn.DataAccess.DataSource;
using Sombrero.DefaultPlugIn.DataAccess.Standardizer;
using Sombrero.DefaultPlugIn.Gui.Dialogs;
using Sombrero.Gui.Dialogs;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.DataAccess.DataSource;
using Xunit;

namespace Sombrero.Tests
{
	public class DataSourceTests
	{
		/// <summary>
		/// Shared sample: string name, numeric x with 10, 20 and 15, nominal farbe, and string wort
		/// where "eins" occurs twice.
		/// </summary>
		private const string Sample = "@relation t\n@attribute name string\n@attribute x numeric\n" +
			"@attribute farbe {rot,gruen,blau}\n@attribute wort string\n@data\na,10,rot,eins\nb,20,blau,zwei\nc,15,gruen,eins\n";

		[Fact]
		public void StreamWindowSlidesCyclicallyThroughTheFileAndThePoolFollows()
		{
			ArffStreamDataSource stream = new ArffStreamDataSource(ApplicationContext.Instance);
			PropertyList config = new PropertyList();
			// Keys and values alternate here and get the prefix in the loop below; bufferSize 3
			// gives a window of three rows over a four-row file.
			string[] settings = { "filename", ArffTests.WriteArff("@relation s\n@attribute name string\n@attribute x numeric\n@data\na,0\nb,1\nc,2\nd,3\n"),
				"encoding", "ASCII", "step", "2", "stepLength", "1", "bufferSize", "3", "numSteps", "0", "rowIndex", "-1" };
			for (int i = 0; i < settings.Length; i += 2)
				config.Add("ArffStreamDataSource." + settings[i], settings[i + 1]);
			Assert.True(stream.ApplyConfiguration(config));
			BasicStandardizer standardizer = new BasicStandardizer(ApplicationContext.Instance);
			standardizer.Initialize(stream);

			// every second row read shifts the window by one row; the file is reread from its start
			string[] windows = { "abc", "abc", "bcd", "bcd", "cda" };
			int[] indices = { 0, 1, 1, 2, 2 };
			for (int step = 0; step < windows.Length; step++)
			{
				Assert.True(stream.Next());
				Assert.Equal(windows[step], string.Concat(stream.DataPool.Rows.Cast<DataRow>().Select(r => r[0])));
				Assert.Equal(indices[step], stream.CurrentIndex);
			}
			// cancelling the dialog keeps the window where it is
			DataTable pool = stream.DataPool;
			Gui.Answer("ARFF Datenstrom", dialog => Gui.Press(dialog, "Abbr."));
			Assert.True(stream.Configure());
			// The pool is the same DataTable object, not a rebuilt one.
			Assert.Same(pool, stream.DataPool);
			Assert.Equal(2, stream.CurrentIndex);
			// the extrema only widen: 0..3 once d came in
			Assert.Equal(new[] { 2 / 3.0, 1, 0 }, standardizer.StandardizedPool.Rows.Cast<DataRow>().Select(r => (double)r[0]), new Tolerance());

			// a saved configuration resumes window, index and shifts, as a reopened map needs
			Assert.True(stream.ApplyConfiguration(stream.GetConfiguration()));
			// Reapplying the saved configuration rebuilds the window cda at index 2 rather than
			// starting over at abc.
			Assert.Equal("cda", string.Concat(stream.DataPool.Rows.Cast<DataRow>().Select(r => r[0])));
			Assert.Equal(2, stream.CurrentIndex);
			Assert.True(stream.Next() && stream.Next());
			// The resumed count of reads makes the second of these two Next calls the one that
			// shifts, so cda becomes dab.
			Assert.Equal("dab", string.Concat(stream.DataPool.Rows.Cast<DataRow>().Select(r => r[0])));
			// a failed load leaves a configuration that can still be saved
			config["ArffStreamDataSource.filename"] = "fehlt.arff";
			// Only the file name differs from the configuration that loaded successfully at the
			// start.
			Assert.False(stream.ApplyConfiguration(config));
			Assert.Equal("", stream.GetConfiguration()["ArffStreamDataSource.encoding"]);
		}

		[Fact]
		public void CustomTableRoundTripsThroughArffAndBecomesTheSource()
		{
			CustomDataSource source = new CustomDataSource(ApplicationContext.Instance);
			// NewTable builds the table "tiere" with three columns in the source's own dialog.
			CustomConfigDialog dialog = NewTable(source, "name:String", "groesse:Numerisch", "typ:Nominal");
			// a name the table already holds is refused and leaves no type entry behind
			Gui.Answer("Neue Tabellenspalte...", table => Gui.Configure(table, "typ", "String"));
			// The handler is called through reflection, so its exception arrives wrapped in a
			// TargetInvocationException.
			Assert.Throws<TargetInvocationException>(() => Gui.Click(dialog, "itemAddColumn_Click"));
			// ColumnTypes still matches the column count, so the refused column left no type
			// behind.
			Assert.Equal(dialog.Table.Columns.Count, dialog.ColumnTypes.Length);
			dialog.Table.Rows.Add("hund", 0.6, "saeuger");
			dialog.Table.Rows.Add("spatz", 0.15, "vogel");
			dialog.Table.Rows.Add("katze", 0.45, "saeuger");

			// The empty file only provides a path for the export to write to.
			string path = ArffTests.WriteArff("");
			// exported on a German system, where 0.15 would read "0,15"
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Gui.Answer("Datenquelle exportieren", export => Gui.Configure(export, path));
				Gui.Click(dialog, "itemExport_Click");
			}
			finally
			{
				// Restoring in finally keeps de-DE from leaking into later tests even if the
				// export throws.
				Thread.CurrentThread.CurrentCulture = culture;
			}
			// Switching to a new empty table "leer" first means the imported table cannot be
			// confused with the one that was exported.
			Gui.Answer("Neue Tabelle...", table => Gui.Configure(table, "leer"));
			Gui.Click(dialog, "itemNew_Click");
			Gui.Answer("Datenquelle importieren", import => Gui.Configure(import, path));
			Gui.Click(dialog, "itemImport_Click");

			// The relation name read back becomes the table name.
			Assert.Equal("tiere", dialog.Table.TableName);
			Assert.Equal(new[] { typeof(StringType), typeof(NumericType), typeof(NominalType) }, dialog.ColumnTypes.Select(t => t.GetType()));
			// The nominal column's values are the two distinct entries, in the order in which they
			// first appear in the rows.
			Assert.Equal(new[] { "saeuger", "vogel" }, ((NominalType)dialog.ColumnTypes[2]).Values);
			// 0.15 comes back as the double 0.15 even though it was exported under de-DE.
			Assert.Equal(new object[] { "spatz", 0.15, "vogel" }, dialog.Table.Rows[1].ItemArray);
			Assert.Equal(3, dialog.Table.Rows.Count);

			// OK hands the table and its column types to the data source
			Gui.Answer("Benutzerdefinierte Datenquelle", custom => Gui.Press(custom, "OK"));
			Assert.True(source.Configure());
			// The source takes the dialog's table itself, not a copy.
			Assert.Same(dialog.Table, source.DataPool);
			Assert.Equal(3, source.ColumnTypes.Length);

			// the row read last is deleted: no current row until the next is read
			for (int i = 0; i < 3; i++)
				Assert.True(source.Next());
			// After three Next calls row 2 is the current row; AcceptChanges removes the deleted
			// row from the table.
			source.DataPool.Rows[2].Delete();
			source.DataPool.AcceptChanges();
			Assert.Null(source.CurrentRow);
		}

		[Fact]
		public void StandardizerTakesACustomTableWithoutRowsAndColumnNamesWithBlanksOrBrackets()
		{
			CustomDataSource source = new CustomDataSource(ApplicationContext.Instance);
			// Column names with a blank and with brackets.
			NewTable(source, "name:String", "groesse in m:Numerisch", "gewicht [kg]:Numerisch");
			Gui.Answer("Benutzerdefinierte Datenquelle", custom => Gui.Press(custom, "OK"));
			Assert.True(source.Configure());

			// with no rows yet the first rows added set the range
			BasicStandardizer standardizer = new BasicStandardizer(ApplicationContext.Instance);
			// The source has no rows yet when the standardizer is initialized.
			standardizer.Initialize(source);
			source.DataPool.Rows.Add("hund", 0.6, 25.0);
			source.DataPool.Rows.Add("spatz", 0.15, 0.03);
			// Each numeric column's range comes from the two rows added: hund holds both maxima
			// (0.6, 25) and maps to 1, spatz holds both minima and maps to 0; the name column
			// gives no value.
			Assert.Equal(new[] { 1.0, 1.0 }, standardizer.GetData(0), new Tolerance());
			Assert.Equal(new[] { 0.0, 0.0 }, standardizer.GetData(1), new Tolerance());
		}

		[Fact]
		public void InspectorKeepsAppliedEditsAndDropsCancelledOnesInBothPools()
		{
			ArffDataSource source = ArffTests.LoadArff(Sample);
			BasicStandardizer standardizer = new BasicStandardizer(ApplicationContext.Instance);
			standardizer.Initialize(source);
			DataTable pool = source.DataPool, standardized = standardizer.StandardizedPool;
			DataInspector inspector = new DataInspector(source, standardizer);

			// a row beyond the old maximum rescales every row
			pool.Rows.Add("d", 30.0, "blau", "drei");
			Gui.Click(inspector, "btnApply_Click");
			Assert.Equal(new[] { 0, 0.5, 0.25, 1 }, standardized.Rows.Cast<DataRow>().Select(r => (double)r[0]), new Tolerance());
			Assert.Equal(1.0, (double)standardized.Rows[3][2], 9);

			// a row beyond the range, added while another is deleted, rescales around the deleted one
			pool.Rows[3].Delete();
			pool.Rows.Add("e", 50.0, "rot", "vier");
			Gui.Click(inspector, "btnApply_Click");
			Assert.Equal(new[] { 0, 0.25, 0.125, 1 }, standardized.Rows.Cast<DataRow>().Select(r => (double)r[0]), new Tolerance());

			// The edit reaches the standardized pool before Apply: 15 in 10..50 gives 0.125, and
			// Cancel restores 10, which gives 0.
			pool.Rows[0]["x"] = 15.0;
			Assert.Equal(0.125, (double)standardized.Rows[0][0], 9);
			Gui.Click(inspector, "btnCancel_Click");
			Assert.Equal(10.0, (double)pool.Rows[0]["x"]);
			Assert.Equal(0.0, (double)standardized.Rows[0][0], 9);

			// a cancelled row beyond the range leaves as many standardized rows as data rows
			pool.Rows.Add("f", 90.0, "rot", "vier");
			Gui.Click(inspector, "btnCancel_Click");
			Assert.Equal(4, pool.Rows.Count);
			Assert.Equal(4, standardized.Rows.Count);

			// a change and rows beyond the range, each widening it, are all undone by a cancel
			pool.Rows[0]["x"] = 100.0;
			pool.Rows.Add("g", 200.0, "rot", "vier");
			pool.Rows.Add("h", 300.0, "rot", "vier");
			Gui.Click(inspector, "btnCancel_Click");
			Assert.Equal(4, standardized.Rows.Count);
			Assert.Equal(0.0, (double)standardized.Rows[0][0], 9);
		}

		/// <summary>Makes the table "tiere" of the columns ("name:Typ") in the source's own dialog.</summary>
		private static CustomConfigDialog NewTable(CustomDataSource source, params string[] columns)
		{
			// The private dialog is the one that Configure shows later, so the table built here is
			// the one that OK hands over.
			CustomConfigDialog dialog = Gui.Field<CustomConfigDialog>(source, "dlgConfig");
			Gui.Answer("Neue Tabelle...", table => Gui.Configure(table, "tiere"));
			Gui.Click(dialog, "itemNew_Click");
			foreach (string column in columns)
			{
				// "name:Typ" splits into the column dialog's name and type fields.
				Gui.Answer("Neue Tabellenspalte...", table => Gui.Configure(table, column.Split(':')));
				Gui.Click(dialog, "itemAddColumn_Click");
			}
			return dialog;
		}

		/// <summary>
		/// Types into the first row's x and deletes the second row, through the data pool's grid and
		/// then the standardized one; only the data pool's grid of a source that allows it takes them.
		/// </summary>
		private static void AssertGridsAllow(IDataSource source, bool allowed)
		{
			BasicStandardizer standardizer = new BasicStandardizer(ApplicationContext.Instance);
			standardizer.Initialize(source);
			DataInspector inspector = new DataInspector(source, standardizer);
			inspector.Show();
			DataTable[] pools = { source.DataPool, standardizer.StandardizedPool };
			string[] grids = { "gridDataPool", "gridStandardized" };
			for (int i = 0; i < 2; i++)
			{
				Gui.Field<TabControl>(inspector, "tabs").SelectedIndex = i;
				DataGrid grid = Gui.Field<DataGrid>(inspector, grids[i]);
				// Column 1 is x in the data pool and column 0 is x in the standardized pool,
				// because the name column has no standardized column.
				object before = pools[i].Rows[0][1 - i];
				// Select() leaves out deleted rows, so this counts the rows that remain after a
				// delete.
				int rows = pools[i].Select().Length;
				Gui.Type(grid, 0, 1 - i, "99");
				grid.Select(1);
				Gui.Key(grid, Keys.Delete);
				// Only the data pool's grid takes the edit and the delete, and only for a source
				// that allows them.
				bool takes = allowed && i == 0;
				Assert.Equal(takes ? 99.0 : before, pools[i].Rows[0][1 - i]);
				Assert.Equal(takes ? rows - 1 : rows, pools[i].Select().Length);
			}
			inspector.Close();
		}

		[Fact]
		public void InspectorGridsTakeEditsAndDeletesOnlyWhereTheSourceAllowsThem()
		{
			// The same Sample data is checked through an ArffDataSource, whose grids refuse the
			// edits, and through an imported CustomDataSource, whose grid takes them.
			AssertGridsAllow(ArffTests.LoadArff(Sample), false);

			CustomDataSource custom = new CustomDataSource(ApplicationContext.Instance);
			Gui.Answer("Benutzerdefinierte Datenquelle", dialog =>
			{
				// The import dialog's fields are the file path and the encoding.
				Gui.Answer("Datenquelle importieren", import => Gui.Configure(import, ArffTests.WriteArff(Sample), "ASCII"));
				Gui.Click(dialog, "itemImport_Click");
				Gui.Press(dialog, "OK");
			});
			Assert.True(custom.Configure());
			AssertGridsAllow(custom, true);
		}

		[Theory]
		[InlineData("Standardize", "0.0", "1.0", "CountStandardize", "2.0", "4.0", "CountStandardize", "0.0", "1.0", true, new[] { 0.5, 3, 0 })]
		[InlineData("Standardize", "-1.0", "1.0", "Count", "0.0", "1.0", "Count", "0.0", "1.0", false, new double[] { 2, 0, 1, 0 })]
		[InlineData("None", "0.0", "1.0", "Binarize", "0.0", "1.0", "CountStandardize", "10.0", "20.0", true, new double[] { 15, 0, 1, 0, 10 })]
		public void EachMethodStandardizesItsColumnsIntoItsRange(string numeric, string numericFrom, string numericTo,
			string nominal, string nominalFrom, string nominalTo, string text, string textFrom, string textTo, bool ignoreNames, double[] expected)
		{
			BasicStandardizer standardizer = new BasicStandardizer(ApplicationContext.Instance);
			PropertyList config = new PropertyList();
			string[] settings = { "restandardize", "True", "ignoreNames", ignoreNames.ToString(), "nameColumn", "0",
				"numericMethod", numeric, "numericFrom", numericFrom, "numericTo", numericTo,
				"nominalMethod", nominal, "nominalFrom", nominalFrom, "nominalTo", nominalTo,
				"stringMethod", text, "stringFrom", textFrom, "stringTo", textTo };
			for (int i = 0; i < settings.Length; i += 2)
				config.Add("BasicStandardizer." + settings[i], settings[i + 1]);
			Assert.True(standardizer.ApplyConfiguration(config));

			standardizer.Initialize(ArffTests.LoadArff(Sample));
			Assert.Equal(expected.Length, standardizer.OutputDim);
			Assert.Equal(expected, standardizer.GetData(2), new Tolerance());
			// The standardized table takes the relation name with "_genormt" appended.
			Assert.Equal("t_genormt", standardizer.StandardizedPool.TableName);
			if (nominal == "Binarize")
				Assert.Equal("farbe_gruen", standardizer.StandardizedPool.Columns[2].ColumnName);
		}

		[Fact]
		public void ConfigDialogRefusesWrongEntriesAndItsResultConfiguresTheStandardizer()
		{
			BasicConfigDialog dialog = new BasicConfigDialog();
			Gui.Field<TextBox>(dialog, "tbxNumFrom").Text = "1.0";
			Gui.Field<TextBox>(dialog, "tbxNameColumn").Text = "-1";
			// tbxNumTo is marked as well although it is not edited, so the from/to pair is refused
			// as a whole.
			Gui.Field<TextBox>(dialog, "tbxStrTo").Text = "1,5"; // a German decimal comma
			Gui.Click(dialog, "btnOk_Click");
			Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
			// A refused dialog leaves the configuration empty.
			Assert.Empty(dialog.Configuration);
			foreach (string box in new[] { "tbxNumFrom", "tbxNumTo", "tbxNameColumn", "tbxStrTo" })
				Assert.Equal(Color.FromArgb(255, 255, 127), Gui.Field<TextBox>(dialog, box).BackColor);

			Gui.Field<TextBox>(dialog, "tbxNumFrom").Text = "-1.0";
			Gui.Field<TextBox>(dialog, "tbxNameColumn").Text = "1";
			Gui.Field<TextBox>(dialog, "tbxStrTo").Text = "1.5";
			Gui.Field<RadioButton>(dialog, "rdbNomBinarize").Checked = true;
			Gui.Click(dialog, "btnOk_Click");
			Assert.Equal(DialogResult.OK, dialog.DialogResult);
			BasicStandardizer standardizer = new BasicStandardizer(ApplicationContext.Instance);
			Assert.True(standardizer.ApplyConfiguration(dialog.Configuration));
			standardizer.Initialize(ArffTests.LoadArff(Sample));
			// Name column 1 is x in Sample.
			Assert.Equal(1, standardizer.NameColumn);
			Assert.Equal(new[] { 1.5, 0, 1, 0, 0 }, standardizer.GetData(2), new Tolerance());
		}

		private sealed class Tolerance : System.Collections.Generic.IEqualityComparer<double>
		{
			/// <summary>
			/// Doubles count as equal when they differ by less than 1e-9.
			/// </summary>
			public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-9; }
			/// <summary>
			/// A constant hash code keeps values that are equal within the tolerance consistent
			/// with Equals.
			/// </summary>
			public int GetHashCode(double value) { return 0; }
		}
	}
}
