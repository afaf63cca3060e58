using System;
using System.IO;
using System.Text;
using Sombrero.DefaultPlugIn.DataAccess.Arff.Format;

namespace Sombrero.DefaultPlugIn.DataAccess.Arff
{
	/// <summary>
	/// Abstract base for ARFF parsing and reading streams.
	/// </summary>
	public abstract class ArffStreamBase
	{
		/// <summary>
		/// Represents the different read states for the ARFF file.
		/// </summary>
		protected enum ReadState {Uninitialized, Header, Attributes, Data, Finished};
		private StreamReader reader;
		private ReadState state;
		private Encoding encoding;
		private string filename;
		
		/// <summary>
		/// Initializes the streaming base.
		/// </summary>
		/// <param name="filename">The absolute or relative filename to the ARFF source file.</param>
		/// <param name="encoding">The encoding of the file.</param>
		public ArffStreamBase(string filename, Encoding encoding)
		{
			this.filename = filename;
			this.encoding = encoding;
			reader = null;
			state = ReadState.Uninitialized;
		}
		
		/// <summary>
		/// Gets the current read state.
		/// </summary>
		protected ReadState State
		{
			get { return state; }
		}
		
		/// <summary>
		/// Initializes the stream reader.
		/// </summary>
		protected void InitReader()
		{
			if(reader != null)
				reader.Close();
			// Reopening discards any earlier reader and restarts from the header, so a second call
			// rereads the file from its first line.
			reader = new StreamReader(filename, encoding);
			state = ReadState.Header;
		}
		
		/// <summary>
		/// Closes the ARFF stream.
		/// </summary>
		protected void CloseReader()
		{
			if(reader != null)
				reader.Close();
			state = ReadState.Uninitialized;
		}
		
		/// <summary>
		/// Reads the next element from the ARFF file.
		/// </summary>		
		protected object ReadNextArffElement()
		{
			// Returns null before InitReader and after end of file; callers treat null as the end
			// of the element sequence.
			if(state == ReadState.Uninitialized || state == ReadState.Finished)
				return null;
			
			string input = string.Empty;
			string[] parts;
			
			// jump over remarks
			bool checking = true;
			while(checking)
			{
				input = reader.ReadLine();
				if(input == null)
				{
					// finished reading
					state = ReadState.Finished;
					reader.Close();
					return null;
				}
				// remove remarks
				input = input.Split(ArffRelation.REMARK_SEPARATOR.ToCharArray())[0];
				
				// remove whitespaces at the end and front
				input = input.Trim();			
				// Blank and comment-only lines are skipped, so every element below comes from a
				// non-empty trimmed line.
				if(input.Length > 0)
					checking = false;
			}
			
			
			// update read progress
			state = UpdateState(state, input);
			// UpdateState runs before parsing, so the line that moves the state on is parsed under
			// the new state: the first @attribute line is read as an attribute, and the @data line
			// reaches the Data case.
			switch(state)
			{
				case ReadState.Header :
						parts = input.Split(ArffRelation.NAME_SEPARATOR.ToCharArray(), 2);
						// A Header line that is not "@relation name" falls through and yields
						// null, which callers read as end of stream.
						if(parts.Length > 1 && parts[0].ToLower().Equals(ArffRelation.RELATION_INDICATOR))
						{
							string name = parts[1].Trim();
							ArffRelation relation = new ArffRelation(name);
							state = ReadState.Attributes;
							return relation;
						}
						break;
				case ReadState.Attributes :
						parts = input.Split(ArffRelation.NAME_SEPARATOR.ToCharArray(), 2);
						if(parts.Length > 1 && parts[0].ToLower().Equals(ArffRelation.ATTRIBUTE_INDICATOR))
						{
							string desc = parts[1].Trim();
							parts = desc.Split(ArffRelation.NAME_SEPARATOR.ToCharArray(), 2);
							if(parts.Length > 1)
							{
								string name = parts[0].Trim();
								string datatype = parts[1].Trim();
								// The keyword match ignores case, but the nominal braces are
								// matched exactly; any other type such as a date yields null and
								// ends parsing.
								if(datatype.ToLower().Equals(ArffRelation.NUMERIC_INDICATOR) || datatype.ToLower().Equals(ArffRelation.REAL_INDICATOR) || datatype.ToLower().Equals(ArffRelation.INTEGER_INDICATOR))
								{
									return new NumericAttribute(name);
								}
								else if(datatype.ToLower().Equals(ArffRelation.STRING_INDICATOR))
								{
									return new StringAttribute(name);
								}
								else if(datatype.StartsWith(ArffRelation.NOMINAL_START) && datatype.EndsWith(ArffRelation.NOMINAL_END))
								{
									datatype = datatype.TrimStart(ArffRelation.NOMINAL_START.ToCharArray());
									datatype = datatype.TrimEnd(ArffRelation.NOMINAL_END.ToCharArray());
									// Nominal values are split on commas only, so a quoted value
									// holding a comma becomes two values.
									parts = datatype.Split(ArffRelation.DATA_SEPARATOR.ToCharArray());
									for(int i=0;i<parts.Length;i++)
									{
										parts[i] = parts[i].Trim();
									}
									return new NominalAttribute(name, parts);
								}
							}							
						}
						break;
				case ReadState.Data :
						// The @data marker itself produces no element; the recursion moves on to
						// the first data row.
						if(input.ToLower().Equals(ArffRelation.DATA_INDICATOR))
						{
							return ReadNextArffElement();
						}
						// Every data row is split on commas and trimmed; "?" becomes an empty
						// string, which marks a missing value further on.
						parts = input.Split(ArffRelation.DATA_SEPARATOR.ToCharArray());
						for(int i=0;i<parts.Length;i++)
						{
							parts[i] = parts[i].Trim();
							if(parts[i].Equals(ArffRelation.UNKNOWN_INDICATOR))
								parts[i] = string.Empty;
						}
						return parts;
			}
			return null;
		}
		
		/// <summary>
		/// Updates the read state of this streamer.
		/// </summary>
		private ReadState UpdateState(ReadState currentState, string input)
		{
			switch(currentState)
			{
				case ReadState.Header :
						// StartsWith allows lines between the relation and the first attribute,
						// but only a line starting with "@attribute" leaves Header.
						if(input.ToLower().StartsWith(ArffRelation.ATTRIBUTE_INDICATOR))
						{
							return ReadState.Attributes;
						}
						break;
				case ReadState.Attributes :
						if(input.ToLower().Equals(ArffRelation.DATA_INDICATOR))
						{
							return ReadState.Data;
						}
						break;
				case ReadState.Data :
						return currentState;
				default :
						return currentState;
			}
			return currentState;
		}
		
	}
}
