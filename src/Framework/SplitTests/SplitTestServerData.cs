/*
 * Flattens the server's list of split tests into one dictionary of resources keyed by name, so
 * once loaded, resources from different tests are no longer told apart.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace Jalbelio.SplitTests
{
	/// <summary>
	/// The split tests the server assigned to this user: {"data":[{"slug", "ver", "refs":[...], "res":[{"n": name, "v": value}]}]}.
	/// </summary>
	public class SplitTestServerData
	{
		protected Dictionary<string, SplitTestResource> resources = new Dictionary<string, SplitTestResource>();

		public SplitTestServerData(JSONNode json)
		{
			foreach (JSONNode test in json["data"].Childs)
			{
				foreach (JSONNode res in test["res"].Childs)
				{
					// A name that repeats in a later test or resource overwrites the earlier
					// entry, so the last one wins.
					resources[res["n"].Value] = new SplitTestResource(res["n"].Value, res["v"].Value);
				}
			}
		}

		public bool HasResource(string name)
		{
			return resources.ContainsKey(name);
		}

		public SplitTestResource GetValueFor(string name)
		{
			return GetValueFor(name, null);
		}

		public SplitTestResource GetValueFor(string name, string defaultValue)
		{
			SplitTestResource resource;
			if (resources.TryGetValue(name, out resource))
			{
				return resource;
			}
			// An unknown name gets a new resource holding the default value (null for the
			// one-argument overload). That resource is not stored, so HasResource stays false for
			// the name.
			return new SplitTestResource(name, defaultValue);
		}

		public List<string> GetAllResourceNames()
		{
			return new List<string>(resources.Keys);
		}
	}
}
