/*
 * Two disposable holders of unmanaged memory: UnmanagedBuffer releases a raw block through
 * Module1.ReleaseBlock when it holds one, and UnicodeStringHandle copies a string into HGlobal
 * memory, hands its address to the caller and frees it on dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	internal unsafe class UnmanagedBuffer : context_node_base, IDisposable
	{
		private sbyte* _ptr;

		private void ReleaseBuffer()
		{
			if (_ptr != null)
			{
				Module1.ReleaseBlock((void*)_ptr);
				// Clearing the pointer turns a second release into a no-op.
				_ptr = null;
			}
			GC.KeepAlive(this);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			ReleaseBuffer();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class UnicodeStringHandle : context_node_base, IDisposable
	{
		private IntPtr _ip;

		/// <summary>
		/// The pointer written to *_to_object is valid only until this handle is disposed.
		/// </summary>
		public unsafe UnicodeStringHandle(char** _to_object, string _from_object)
		{
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		private void FreeString()
		{
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
				// Resetting _ip keeps a repeated Dispose from freeing the same block twice.
				_ip = IntPtr.Zero;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			FreeString();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
