using System.Text;
using Sombrero.DefaultPlugIn.DataAccess.Arff.Format;

namespace Sombrero.DefaultPlugIn.DataAccess.Arff
{
	/// <summary>
	/// This is a parser for ARFF files.
	/// </summary>
	/// <remarks>Example usage:
	/// <code>
	/// ArffParser parser = new ArffParser("sachen.arff", Encoding.UTF7);
	/// ArffRelation relation = parser.Parse();
	/// </code>
	/// </remarks>
	public class ArffParser : ArffStreamBase
	{		
		/// <summary>
		/// Initializes a new parser.
		/// </summary>
		/// <param name="filename">The absolute or relative filename to the ARFF source file.</param>
		/// <param name="encoding">The encoding of the file.</param>
		public ArffParser(string filename, Encoding encoding) : base(filename, encoding) {}
		
		/// <summary>
		/// Parses the ARFF file.
		/// </summary>
		public ArffRelation Parse()
		{
			// A relation line must come before any attribute or data; otherwise relation is still
			// null and adding to it throws NullReferenceException.
			InitReader();
			ArffRelation relation = null;
			object parseObject;
			// Parsing stops at the first null element, so an unknown attribute type or an
			// unrecognised header line ends the parse early.
			while((parseObject = ReadNextArffElement()) != null)
			{
				if(parseObject is ArffRelation)
				{
					relation = (ArffRelation)parseObject;
				}
				else if(parseObject is ArffAttribute)
				{
					relation.AddAttribute((ArffAttribute)parseObject);
				}
				else if(parseObject is string[])
				{
					relation.AddDataRow((string[])parseObject);
				}
			}
			// An early stop leaves the file open, so it is closed here.
			CloseReader();
			return relation;
		}
	}
}
