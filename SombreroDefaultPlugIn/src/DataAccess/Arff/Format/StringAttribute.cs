namespace Sombrero.DefaultPlugIn.DataAccess.Arff.Format
{
	/// <summary>
	/// Represents string information in ARFF format.
	/// </summary>
	public class StringAttribute : ArffAttribute
	{
		/// <summary>
		/// Initialize a new attribute.
		/// </summary>
		/// <param name="name">The name of the string attribute.</param>
		public StringAttribute(string name) : base(name) {}
	}
}
