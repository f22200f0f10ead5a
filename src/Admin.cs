/*
 * Starts the program: after a fixed cutoff day it only shows a message; otherwise it creates the
 * shared static Ecat7 and FiFloodFill objects and runs the viewer form, passing the first argument
 * when one is given.
 */
using System;
using System.Windows.Forms;

namespace PET_Viewer
{
	public class CAdmin
	{
		#region Members
		public static String
			FileName;

		public static CEcat7 
			Ecat7;

		public static CFiFloodFill
			FiFloodFill;
		#endregion

		#region Methods
		[STAThread]
		static void Main(string[] args)
		{
			var allowUpTo = new System.DateTime(2009, 3, 20);
			var thisDate = System.DateTime.Today;
			// The cutoff day itself still starts the viewer.
			if (allowUpTo.CompareTo(thisDate) < 0)
				MessageBox.Show("Please contact the author at\n" +
					"renewal@viewer-support.example\nfor renewal");
			else
			{
				Ecat7 = new CEcat7();
				FiFloodFill = new CFiFloodFill();
				System.Windows.Forms.Form f;
				if (args.Length == 0)
					f = new CPetViewerForm();
				else
					f = new CPetViewerForm(args[0]);
				System.Windows.Forms.Application.Run(f);
			}
		}
		#endregion
	}
}
