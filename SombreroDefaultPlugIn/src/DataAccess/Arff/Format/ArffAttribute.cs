namespace Sombrero.DefaultPlugIn.DataAccess.Arff.Format
{
	/// <summary>
	/// This class represents an abstract ARFF attribute. 
	/// </summary>
	/// <remarks>
	/// This class holds the attribute's name and is supposed to be derivated for special data types.
	/// </remarks>
	public abstract class ArffAttribute
	{
		private string name;
		
		/// <summary>
		/// Initializes a new ARFF attribute.
		/// </summary>
		public ArffAttribute(string name)	
		{
			this.name = name;
		}
		
		/// <summary>
		/// Gets the attribute's name.
		/// </summary>
		public string Name
		{
			get { return name; }
		}
	}
}
