// Stands in for DShowNET's DirectShowUtil helper (shipped with the DirectShowLib stand-in): the two graph lookups
// GraphAPI calls, walking the graph's filters and releasing the ones not returned.
using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace DShowNET.Helper
{
	public static class DirectShowUtil
	{
		/// <summary>First filter of the graph whose name is filterName, or null.</summary>
		public static IBaseFilter GetFilterByName(IGraphBuilder graph, string filterName)
		{
			return FindFilter(graph, delegate(IBaseFilter filter)
			{
				FilterInfo info;
				if (filter.QueryFilterInfo(out info) != 0)
					return false;
				if (info.pGraph != null)
					Marshal.ReleaseComObject(info.pGraph);
				return info.achName == filterName;
			});
		}

		/// <summary>First filter of the graph with class id classID; false if there is none.</summary>
		public static bool FindFilterByClassID(IGraphBuilder graph, Guid classID, out IBaseFilter filterFound)
		{
			filterFound = FindFilter(graph, delegate(IBaseFilter filter)
			{
				Guid clsid;
				return filter.GetClassID(out clsid) == 0 && clsid == classID;
			});
			return filterFound != null;
		}

		/// <summary>Enumerates the graph's filters up to the first match; the others are released.</summary>
		private static IBaseFilter FindFilter(IGraphBuilder graph, Predicate<IBaseFilter> match)
		{
			IEnumFilters enumFilters;
			graph.EnumFilters(out enumFilters);
			IBaseFilter[] filters = new IBaseFilter[1];
			IBaseFilter found = null;
			while (found == null && enumFilters.Next(1, filters, IntPtr.Zero) == 0)
			{
				if (match(filters[0]))
					found = filters[0];
				else
					Marshal.ReleaseComObject(filters[0]);
			}
			Marshal.ReleaseComObject(enumFilters);
			return found;
		}
	}
}
