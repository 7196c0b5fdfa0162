using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MediaAPI
{
	/// <summary>
	/// Collects what a method or an instance holds and releases it all on Dispose:
	/// COM objects through ReleaseComObject, IDisposables through Dispose, and the items of collections.
	/// </summary>
	public class DisposalCleanup : IDisposable
	{
		/// <summary>
		/// Collected objects, in order of addition
		/// </summary>
		private List<object> items = new List<object>();

		/// <summary>
		/// Keeps an object until Dispose.
		/// </summary>
		/// <param name="item">COM object, IDisposable or collection of them</param>
		public void Add(object item)
		{
			if (item != null)
				items.Add(item);
		}

		/// <summary>
		/// Releases everything collected, last added first.
		/// </summary>
		public void Dispose()
		{
			for (int i = items.Count - 1; i >= 0; i--)
				Release(items[i]);
			items.Clear();
		}

		/// <summary>
		/// Releases one object; for a dictionary its values, for other collections their items.
		/// </summary>
		/// <param name="item"></param>
		private static void Release(object item)
		{
			if (item == null || item is string)
				return;
			if (Marshal.IsComObject(item))
				Marshal.ReleaseComObject(item);
			else if (item is IDisposable)
				((IDisposable)item).Dispose();
			else if (item is IDictionary)
				Release(((IDictionary)item).Values);
			else if (item is IEnumerable)
				foreach (object o in (IEnumerable)item)
					Release(o);
		}
	}
}
