/*
 * Builds a forest from the flat filter items of one type, nesting each item under the item whose
 * Id equals its parent_id.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenreDex.Library
{
	public static class FilterTreeBuilder
	{
		public static List<FilterNode> BuildTree(List<FilterItem> flat, string filterType)
		{
			var subset = flat.Where(x => x.Type == filterType).ToList();
			var lookup = new Dictionary<int, FilterNode>();

			// Every node is created before linking, so a child can attach to a parent listed after
			// it.
			foreach (var item in subset)
				lookup[item.Id] = new FilterNode { Item = item };

			var roots = new List<FilterNode>();

			foreach (var item in subset)
			{
				if (item.parent_id.HasValue == false)
				{
					roots.Add(lookup[item.Id]);
					continue;
				}

				var parentId = item.parent_id.Value;
				// A parent that is absent or of another type leaves the item as a root.
				if (lookup.ContainsKey(parentId))
					lookup[parentId].Children.Add(lookup[item.Id]);
				else
					roots.Add(lookup[item.Id]);
			}

			return roots;
		}
	}
}
