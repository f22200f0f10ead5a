// Stand-in for the Win32 user32 call GetCapture, which these machines do not have:
// it looks for the capture among this program's own controls.
using System;
using System.Windows.Forms;

namespace PET_Viewer
{
	public class Windows
	{
		// The handle of this program's control that holds the mouse capture, IntPtr.Zero where none does.
		public static IntPtr GetCapture()
		{
			foreach (Form form in Application.OpenForms)
			{
				IntPtr handle = GetCapture(form);
				if (handle != IntPtr.Zero)
					return handle;
			}
			return IntPtr.Zero;
		}

		private static IntPtr GetCapture(Control cont)
		{
			if (cont.Capture)
				return cont.Handle;
			foreach (Control child in cont.Controls)
			{
				IntPtr handle = GetCapture(child);
				if (handle != IntPtr.Zero)
					return handle;
			}
			return IntPtr.Zero;
		}
	}
}
