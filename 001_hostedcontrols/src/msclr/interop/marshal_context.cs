/*
 * Keeps objects in _clean_up_list and, when disposed, calls Dispose on each entry that implements
 * IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		/// <summary>
		/// Walks the list in insertion order and skips entries that are not IDisposable; nothing is
		/// removed, so the list keeps its contents afterwards.
		/// </summary>
		private void clear_cleanup_list()
		{
			foreach (object item in _clean_up_list)
			{
				IDisposable disposable = item as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				clear_cleanup_list();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
