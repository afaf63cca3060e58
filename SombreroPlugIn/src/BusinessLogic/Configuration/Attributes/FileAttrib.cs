using System;
using System.IO;


namespace Sombrero.PlugIn.BusinessLogic.Configuration.Attributes {
	/// <summary>
	/// Implements a configuration attribute for file path values.
	/// </summary>
	public class FileAttrib : ConfigAttrib {
	
		// contains the allowed file extensions. The
		// filter contains pairs of readable file types and extensions
		private string filter;
		// specifies whether the file that will be selected for this item
		// is meant to be a file to save to (true) or a file to open (false)
		private bool isSaved;


		/// <summary>
		/// Constructs a configuration item with the given name and
		/// with a unique identifier. Only paths matching 'filter'
		/// are valid for this item.  
		/// </summary>
		public FileAttrib(string name, string id, string filter, bool isSaved) : base(name, id) {
			// The filter uses the file dialog layout
			// "Description|pattern;pattern|Description|pattern", and only the odd-indexed entries
			// are read as patterns.
			this.filter = filter;
			this.isSaved = isSaved;
		}

		/// <summary>
		/// Gets a value indicating whether the given 'val' is valid
		/// for this item.
		/// </summary>
		public override bool IsValid(string val) {
		
			// must not be empty
			if (val == null || val.Equals(string.Empty)) {
				return false;
			}

			// check the pattern 
			if (!MatchesFilter(val)) {
				return false;
			}

			// check for existence 
			if (isSaved) {
				// A save target only has to match the filter, while an open target must also exist
				// on disk at the time of the check.
				return true;			// saved-files do not have to exist
			} else {
				return File.Exists(val);
			}
		}

		/// <summary>
		/// Accesses the file extension filter for this item.
		/// </summary>
		public string Filter {
			get {
				return filter;
			}
		}

		/// <summary>
		/// Accesses the isSaved flag specifying that the file to be selected
		/// by this item will be a file to save to.
		/// </summary>
		public bool IsSaved {
			get {
				return isSaved;
			}
		}

		/// <summary>
		/// Checks wether the given file-path matches the file extension
		/// specified by this item's file filter.
		/// </summary>
		private bool MatchesFilter(string path) {
			// first check for illegal characters 
			if (path == null || path.Equals(string.Empty) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
				// Path.GetFileName and GetExtension below would reject these characters, so the
				// check has to come first.
				return false;
			}

			// parse the filter string and try to match the patterns
			string[] filterEntries = filter.Split("|".ToCharArray());
			string fileName = Path.GetFileName(path).ToLower();
			string extension = Path.GetExtension(path).ToLower();
			// Starting at 1 and stepping by 2 skips the readable descriptions. For
			// "Text|*.txt;*.csv|All|*.*" it reads "*.txt;*.csv" and "*.*".
			for (int i = 1; i < filterEntries.Length; i+=2) {
				string[] patterns = filterEntries[i].Split(";".ToCharArray());
				foreach (string s in patterns) {
					string pattern = s.Trim().ToLower();
					if (pattern.Equals(string.Empty)) {
						continue;
					}

					// check to see if matches a *.* pattern
					if (pattern.Equals("*.*")) {
						return true;
					}

					if (pattern.StartsWith("*.")) {
						// The pattern's ".ext" part must equal the path's extension.
						if (pattern.Substring(1).Equals(extension)) {
							return true;
						}
					} else if (pattern.Equals(fileName)) {
						return true;
					}
				}
			}

			return false;
		}
	}
}
