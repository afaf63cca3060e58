using System.Collections;


namespace Sombrero.PlugIn.BusinessLogic.Configuration
{
	/// <summary>
	/// Implements a collection of configuration properties that
	/// are assigned to strings. The configuration item's ids are
	/// used as keys.
	/// </summary>
	public class PropertyList : Hashtable {

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PropertyList() : base() {
		}

		/// <summary>
		/// Adds a new element to the configuration list.
		/// </summary>
		public void Add(string id, string val) {
			// Hashtable.Add throws if the id is already present, so use the indexer to overwrite a
			// value.
			base.Add(id, val);
		}

		/// <summary>
		/// Removes a configuration item from the configuration list.
		/// </summary>
		public void Remove(string id) {
			base.Remove(id);
		}

		/// <summary>
		/// Accesses configuration items by using their id as an index.
		/// </summary>
		public string this[string id] {
			get {
				// A missing id returns null instead of throwing. Storing a non-string value
				// through the base Hashtable makes this cast throw.
				return (string) base[id];
			}
			set {
				base[id] = value;
			}
		}
	}
}
