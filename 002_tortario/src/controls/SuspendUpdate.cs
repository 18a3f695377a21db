/*
 * Turns painting off and back on for a Windows Forms control by sending WM_SETREDRAW straight to
 * its default window procedure. Suspend passes 0 to stop redraws. Resume passes 1 and then
 * invalidates the control so that changes made while suspended get painted.
 */
using System;
using System.Windows.Forms;

namespace tortario.controls {
	public static class SuspendUpdate {
		private const int WM_SETREDRAW = 11;

		public static void Suspend(Control control) {
			Message wmSetRedraw = Message.Create(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
			NativeWindow window = NativeWindow.FromHandle(control.Handle);
			window.DefWndProc(ref wmSetRedraw);
		}
		public static void Resume(Control control) {
			IntPtr wparam = new IntPtr(1);
			Message wmSetRedraw = Message.Create(control.Handle, WM_SETREDRAW, wparam, IntPtr.Zero);
			NativeWindow window = NativeWindow.FromHandle(control.Handle);
			window.DefWndProc(ref wmSetRedraw);
			control.Invalidate();
		}
	}
}
