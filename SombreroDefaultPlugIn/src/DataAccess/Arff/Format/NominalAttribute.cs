namespace Sombrero.DefaultPlugIn.DataAccess.Arff.Format
{
	/// <summary>
	/// This class represents nominal data in a ARFF document.
	/// </summary>
	public sealed class NominalAttribute: ArffAttribute
	{		
		private string[] values;
		
		/// <summary>
		/// Initialize a new attribute.
		/// </summary>
		public NominalAttribute(string name, string[] values) : base(name)
		{
			// Cloned so later changes to the caller's array do not alter the allowed values.
			this.values = (string[])values.Clone();
		}
		
		/// <summary>
		/// Gets an array of values, this attribute is allowed to have.
		/// </summary>
		public string[] Values
		{
			get { return values; }
		}
	}
}
