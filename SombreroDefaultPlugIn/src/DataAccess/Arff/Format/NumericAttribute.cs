namespace Sombrero.DefaultPlugIn.DataAccess.Arff.Format
{
	/// <summary>
	/// This class represents numeric data in a ARFF document.
	/// </summary>
	public sealed class NumericAttribute : ArffAttribute
	{
		/// <summary>
		/// Initializes a new numeric attribute.
		/// </summary>
		/// <param name="name">The name of the numeric field.</param>
		public NumericAttribute(string name) : base(name) {}
	}
}
