/*
 * Fills neuron weights with uniform random values from a configurable interval [minimum, maximum).
 * The constructor builds a dialog with two double fields. Configure shows it and, on OK, hands its
 * property list to ApplyConfiguration, which parses both bounds and sets isConfigured.
 * GetConfiguration writes the same keys back in the same number format, so its output can be fed
 * to ApplyConfiguration again. Initialize uses whatever bounds are current.
 */
using System;
using System.Globalization;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Initialization;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Som.Initialization {
	/// <summary>
	/// Implementation of the random initializer
	/// </summary>
	public class RandomInitializer : InitializerBase {
		private static readonly string NAME = "Zufällige Initialisierung";
		private static readonly string ID = "144DDFC0-F1B1-4e37-A6EC-ED0F0FDEB4B4";

		private IConfigDialog configDialog;

		//a random number generator
        private Random random = new Random();

		//whether the initializer is configured
		private bool isConfigured = true;

		//the configuration options
		private double minimum = 0;
		private double maximum = 1;

		/// <summary>
		/// Constructor
		/// </summary>
		public RandomInitializer(IApplicationContext context) : base(context) {
			InitConfigDialog();
		}

		/// <summary>
		/// Initializes a SOM
		/// </summary>
		/// <param name="som">The SOM to initialize</param>
		public override void Initialize(IWritableSom som) {
			// NextDouble lies in [0, 1), so each value is minimum plus a fraction of the range.
			// Example: minimum 2, maximum 5 gives values in [2, 5); if maximum is below minimum
			// the range is negative and values fall in (maximum, minimum].
			double range = maximum - minimum;
			for(int i = 0; i < som.NumNeurons; ++i) {
				double[] weights = som[i];
				for(int j = 0; j < som.NumInputNeurons; ++j) {
					weights[j] = minimum + (random.NextDouble() * range);
				}
			}
		}

		public override bool Configure() {
			if (configDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				PropertyList config = configDialog.Configuration;
				ApplyConfiguration(config);
			}

			// A cancelled dialog changes nothing, so the previous configured state is returned.
			return isConfigured;
		}

		public override PropertyList GetConfiguration() {
			if (!isConfigured) {
				return null;
			}
			PropertyList list = new PropertyList();
			// Invariant formatting keeps these strings parseable by ApplyConfiguration whatever
			// the current culture.
			list.Add("RandomInitializer.minimum", minimum.ToString(NumberFormatInfo.InvariantInfo));
			list.Add("RandomInitializer.maximum", maximum.ToString(NumberFormatInfo.InvariantInfo));
			return list;
		}
		
		public override bool ApplyConfiguration(PropertyList configuration) {
			try {
				// If parsing maximum throws, the new minimum has already been assigned and stays,
				// even though the initializer is marked unconfigured.
				minimum = double.Parse(configuration["RandomInitializer.minimum"],
					NumberFormatInfo.InvariantInfo);
				maximum = double.Parse(configuration["RandomInitializer.maximum"],
					NumberFormatInfo.InvariantInfo);
				isConfigured = true;				
			} catch (Exception) {
				isConfigured = false;
			}
			return isConfigured;
		}

		public override bool IsConfigurable { get { return true; } }

		public override bool IsConfigured { get { return isConfigured; } }

		public override string Name { get { return NAME; } }

		public override string Id { get { return ID; } }

		/// <summary>
		/// Initializes the configuration dialog
		/// </summary>
		private void InitConfigDialog() {
			// The second argument is the property key, which must match the keys read in
			// ApplyConfiguration.
			DoubleAttrib minimumAttr = new DoubleAttrib("Minimum:", "RandomInitializer.minimum");
			minimumAttr.Default = "0.0";
			minimumAttr.HelpText = "Der kleinstmögliche Zufallswert (inklusiv)";

			DoubleAttrib maximumAttr = new DoubleAttrib("Maximum:", "RandomInitializer.maximum");
			maximumAttr.Default = "1.0";
			maximumAttr.HelpText = "Der größtmögliche Zufallswert (exklusiv)";

			configDialog = Context.CreateConfigDialog("Zufällige Initialisierung", minimumAttr, maximumAttr);			
		}
	}
}
