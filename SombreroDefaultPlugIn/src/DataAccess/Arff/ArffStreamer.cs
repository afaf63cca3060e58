using System.Text;
using Sombrero.DefaultPlugIn.DataAccess.Arff.Format;

namespace Sombrero.DefaultPlugIn.DataAccess.Arff
{
	/// <summary>
	/// This is a reader for ARFF files, which need to actually stream the data.
	/// </summary>
	/// <remarks>Example usage:
	/// <code>
	/// ArffStreamer reader = new ArffStreamer("sachen.arff", Encoding.UTF7);
	/// ArffRelation relation = reader.ReadHeader();
	/// string[] row = reader.ReadData();
	/// reader.CloseStream();
	/// </code>
	/// </remarks>
	public class ArffStreamer : ArffStreamBase
	{
		/// <summary>
		/// Holds the data row that ReadHeader had to read to find the end of the header, so
		/// ReadData can return it first.
		/// </summary>
		private string[] firstRow;
		
		/// <summary>
		/// Initializes a new reader.
		/// </summary>
		/// <param name="filename">The absolute or relative filename to the ARFF source file.</param>
		/// <param name="encoding">The encoding of the file.</param>
		public ArffStreamer(string filename, Encoding encoding) : base(filename, encoding)
		{
			firstRow = null;
		}
		
		/// <summary>
		/// Reads the header of the ARFF file.
		/// </summary>
		public ArffRelation ReadHeader()
		{
			InitReader();
			ArffRelation relation = null;
			object parseObject;
			// Stops at the first data row, which the loop has already taken from the stream and
			// must keep.
			while((parseObject = ReadNextArffElement()) != null && !(parseObject is string[]))
			{
				if(parseObject is ArffRelation)
				{
					relation = (ArffRelation)parseObject;
				}
				else if(parseObject is ArffAttribute)
				{
					relation.AddAttribute((ArffAttribute)parseObject);
				}
			}
			if(parseObject is string[])
				firstRow = (string[])parseObject;
			return relation;
		}
		
		/// <summary>
		/// Reads a data row from the file. 
		/// </summary>
		/// <remarks>
		/// Notice that the the returned row is in <b>string</b>-representation and must
		/// be converted before use.
		/// </remarks>
		public string[] ReadData()
		{
			if(firstRow != null)
			{
				string[] tmp = firstRow;
				firstRow = null;
				return tmp;
			}
			
			object parseObject = ReadNextArffElement();
			if(parseObject is string[])
				return (string[])parseObject;
			// At the end of the file there is no further row; a caller that reads cyclically calls
			// ReadHeader to start again from the top.
			if(State == ReadState.Finished)
				return null;
				
			// Before ReadHeader or after CloseStream nothing is open yet, so the header is read
			// first and its first row returned.
			ReadHeader();
				
			string[] output = firstRow;
			firstRow = null;
			return output;
		}
		
		/// <summary>
		/// Closes the ARFF stream.
		/// </summary>
		public void CloseStream()
		{
			CloseReader();
		}
	}
}
