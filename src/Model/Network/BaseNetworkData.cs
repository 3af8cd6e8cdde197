/*
 * Base for network payloads that form a tree: each node turns its own fields into a dictionary and
 * keeps named child nodes and named lists of child nodes. Serialize merges a node's own fields
 * with its children's serialized forms under their names, recursing down the tree. Deserialize
 * walks the incoming dictionary, asks the subclass to create a node for each nested dictionary or
 * list of dictionaries, fills that node, and then lets the subclass read its own fields.
 */
using System.Collections.Generic;

namespace MELROREN.Model.Network
{
	public abstract class BaseNetworkData
	{
		/// <summary>
		/// Single children and child lists are stored separately. Serialize writes both kinds into
		/// the same dictionary, so a name used in both would be overwritten by the list.
		/// </summary>
		private Dictionary<string, BaseNetworkData> _children = new Dictionary<string, BaseNetworkData> ();
		private Dictionary<string, List<BaseNetworkData>> _childLists = new Dictionary<string, List<BaseNetworkData>> ();

		protected BaseNetworkData ()
		{
		}

		public Dictionary<string, object> Serialize ()
		{
			Dictionary<string, object> networkData = serializeSelf ();

			// Children are written after serializeSelf, so a child replaces any own field that has
			// the same key.
			foreach (var child in _children) {
				networkData [child.Key] = child.Value.Serialize ();
			}

			foreach (var child in _childLists) {
				var networkDataList = new List<Dictionary<string, object>> ();
				foreach (var listChild in child.Value) {
					networkDataList.Add (listChild.Serialize ());
				}
				networkData [child.Key] = networkDataList;
			}

			return networkData;
		}

		public void Deserialize (Dictionary<string, object> networkData)
		{
			// Entries of any other value type are skipped here and left for deserializeSelf.
			// Existing children that do not appear in the input are kept.
			foreach (var pair in networkData) {
				if (pair.Value is Dictionary<string, object>) {
					
					BaseNetworkData child = instantiateChild (pair.Key);
					// A null from instantiateChild drops that entry without an error.
					if (child != null) {
						child.Deserialize (pair.Value as Dictionary<string, object>);
						_children [pair.Key] = child;
					}
				} else if (pair.Value is List<Dictionary<string, object>>) {
					var list = new List<BaseNetworkData> ();
					foreach (var dictionary in pair.Value as List<Dictionary<string, object>>) {
						var item = instantiateChildListItem (pair.Key);
						if (item != null) {
							item.Deserialize (dictionary);
							list.Add (item);
						}
					}
					_childLists [pair.Key] = list;
				}
			}

			// Runs after the children are rebuilt, so deserializeSelf can already read them
			// through the getters.
			deserializeSelf (networkData);
		}

		protected abstract Dictionary<string, object> serializeSelf ();

		protected abstract void deserializeSelf (Dictionary<string, object> networkData);

		/// <summary>
		/// To enable reflection, instantiate a child of type T that matches the specified name
		/// </summary>
		/// <returns>The child.</returns>
		/// <param name="key">Key.</param>
		protected abstract BaseNetworkData instantiateChild (string key);

		/// <summary>
		/// Instantiates the child that matches the element of the list of type T specified by the name.
		/// Used for deserialization using reflection.
		/// </summary>
		/// <returns>The child list item.</returns>
		/// <param name="listKey">List key.</param>
		protected abstract BaseNetworkData instantiateChildListItem (string listKey);


		protected void setChildData<T> (string name, T child) where T : BaseNetworkData
		{
			_children [name] = child;
		}

		protected T getChildData<T> (string name) where T : BaseNetworkData
		{
			if (!_children.ContainsKey (name)) {
				return null;
			}

			// Returns null both when the name is absent and when the stored child is not of type
			// T.
			return _children [name] as T;
		}

		protected void setChildDataList (string name, List<BaseNetworkData> children)
		{
			_childLists [name] = children;
		}

		protected List<BaseNetworkData> getChildDataList (string name)
		{
			if (!_childLists.ContainsKey (name)) {
				return null;
			}

			return _childLists [name];
		}

		/// <summary>
		/// Copies into a new list, so later changes to the caller's list do not reach the stored
		/// one. The returned list is the stored one.
		/// </summary>
		protected List<BaseNetworkData> setChildDataList<T> (string name, List<T> children) where T : BaseNetworkData
		{
			var list = new List<BaseNetworkData> ();

			foreach (T child in children) {
				list.Add (child);
			}

			_childLists [name] = list;
			return list;
		}

		protected List<T> getChildDataList<T> (string name) where T : BaseNetworkData
		{
			if (!_childLists.ContainsKey (name)) {
				return null;
			}


			List<T> list = new List<T> ();

			List<BaseNetworkData> children = _childLists [name];
			foreach (BaseNetworkData child in children) {
				// Items of another type become null entries instead of being removed, so the count
				// matches the stored list.
				list.Add (child as T);
			}

			return list;
		}
	}
}
