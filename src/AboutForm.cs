/*
 * Shows a fixed-size dialog whose label gives the program name and the assembly version, closed by
 * its OK button.
 */
using System;
using System.Windows.Forms;

namespace PET_Viewer
{
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAbout;
		private System.Windows.Forms.Button btnOk;

		public AboutForm()
		{
			InitializeComponent();
			lblAbout.Text = "PET Viewer" + System.Environment.NewLine + "Version " + GetType().Assembly.GetName().Version;
		}

		private void InitializeComponent()
		{
			this.lblAbout = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAbout
			// 
			this.lblAbout.Location = new System.Drawing.Point(8, 8);
			this.lblAbout.Name = "lblAbout";
			this.lblAbout.Size = new System.Drawing.Size(216, 40);
			this.lblAbout.TabIndex = 0;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(80, 56);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			// 
			// AboutForm
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(232, 88);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.lblAbout);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.Text = "About PET Viewer";
			this.ResumeLayout(false);
		}
	}
}
