/*
 * Shows three orthogonal slices (coronal, axial, sagittal) of the volume held in CAdmin.Ecat7 and
 * lets the user move through them, zoom and recentre them, adjust the gray window and gamma, and
 * read activity or SUV under the mouse. The shared state is POI, a point of interest normalised to
 * 0..1 per axis, and bmpScale, the zoom factor. Together with CAdmin.Ecat7.Origin they map between
 * picture-box pixels and volume coordinates. Handlers write POI and bmpScale, push them to
 * CAdmin.Ecat7, which rebuilds the zoomed bitmaps. The form then reassigns those bitmaps to the
 * picture boxes, resyncs the scroll bars and repositions the crosshair controls. A file must be
 * read with FiRead before Display runs, because Display sizes everything from the loaded headers.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;

namespace PET_Viewer
{
	public class CPetViewerForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu FiMainMenu;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuFileOpen;
		private System.Windows.Forms.MenuItem menuFileExit;
		private System.Windows.Forms.OpenFileDialog FiOpenFileDialog;
		private System.Windows.Forms.Label lblSagittal;
		private System.Windows.Forms.Label lblCoronal;
		private System.Windows.Forms.Label lblAxial;
		private System.Windows.Forms.PictureBox pbSagittal;
		private System.Windows.Forms.PictureBox pbCoronal;
		private System.Windows.Forms.PictureBox pbAxial;
		private System.Windows.Forms.HScrollBar sbSagittal;
		private System.Windows.Forms.HScrollBar sbCoronal;
		private System.Windows.Forms.HScrollBar sbAxial;
		private System.Windows.Forms.PictureBox pbSagittalCrosshairHorizontal;
		private System.Windows.Forms.PictureBox pbSagittalCrosshairVertical;
		private System.Windows.Forms.PictureBox pbCoronalCrosshairHorizontal;
		private System.Windows.Forms.PictureBox pbCoronalCrosshairVertical;
		private System.Windows.Forms.PictureBox pbAxialCrosshairHorizontal;
		private System.Windows.Forms.PictureBox pbAxialCrosshairVertical;
		private System.Windows.Forms.CheckBox cbCrosshair;
		private System.Windows.Forms.CheckBox cbInverse;
		private System.Windows.Forms.Label lblGrayMin;
		private System.Windows.Forms.Label lblGrayMax;
		private System.Windows.Forms.Label lblGamma;
		private System.Windows.Forms.TrackBar tbGrayMax;
		private System.Windows.Forms.TrackBar tbGrayMin;
		private System.Windows.Forms.TrackBar tbGamma;
		private double GrayMax;
		private double GrayMin;
		private double Gamma;
		private double Activity;

		private System.Windows.Forms.PictureBox pbGrayScale;
		private System.Drawing.Bitmap bmpGrayScale;
		private System.Windows.Forms.PictureBox pbCurve;
		public System.Drawing.Bitmap bmpCurve;

		private System.Windows.Forms.TextBox tbPtInfo;

		/// <summary>
		/// Point of interest as fractions of the volume: index 0 is x (sagittal plane), 1 is y
		/// (coronal plane), 2 is z (axial plane).
		/// </summary>
		private double [] POI;
		/// <summary>
		/// Fraction of the full volume shown across each view; 1 shows everything, and a drag that
		/// spans 0.4 of a box changes it to 0.4 of its old value.
		/// </summary>
		private double bmpScale;

		private double curULx, curULy, curLRx, curLRy;
		private double newULx, newULy, newLRx, newLRy;

		private double [] SideSize;

		/// <summary>
		/// Mouse position under the cursor as volume fractions, then as voxel indices in
		/// iPOI_MouseMove, recomputed on every mouse move.
		/// </summary>
		private double [] fPOI_MouseMove;
		private short [] iPOI_MouseMove;
		private System.Windows.Forms.Label lblActivity;

		private System.Windows.Forms.MenuItem menuHelp;

		private System.Windows.Forms.MenuItem menuHelpAbout;
		private System.Windows.Forms.MenuItem menuFilter;
		private System.Windows.Forms.MenuItem menuFilterFft;

		private System.Windows.Forms.SaveFileDialog FiSaveFileDialog;
		private System.Windows.Forms.PictureBox pbProjection;
		private System.Windows.Forms.MenuItem menuSaveAxialBmp;

		[System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError=true)]
		public static extern int DeviceIoControl(IntPtr hDevice, uint IoControlCode, IntPtr lpInBuffer,uint InBufferSize, IntPtr lpOutBuffer,uint nOutBufferSize, ref uint lpBytesReturned,IntPtr lpOverlapped);

		/// <summary>
		/// Writes every axial slice to its own BMP by stepping the axial scroll bar from 0 to
		/// Maximum-1 and saving the refreshed zoomed bitmap for each step. The slider's position is
		/// restored at the end.
		/// </summary>
		private void menuSaveAxialBmp_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog FiSaveFileDialog=new SaveFileDialog();

			FiSaveFileDialog.Filter="Bitmap files|*.bmp";

			if(FiSaveFileDialog.ShowDialog()==DialogResult.OK){
				// Lets the dialog close and the form repaint before the long loop blocks the UI
				// thread.
				Application.DoEvents();

				Cursor.Current = Cursors.WaitCursor;

				int i;
				// Remembered so the view can return to the slice the user was on.
				int sbAxialValue_temp=sbAxial.Value;

				for(i=0; i<sbAxial.Maximum; i++){
					sbAxial.Value=i;
					CAdmin.Ecat7.RefreshAxial((double)sbAxial.Value / (double)CAdmin.Ecat7.ImageHeader.z_dimension);
					pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;

					// Keeps POI in step with each slice so the crosshair lines follow the export.
					POI[2] = (double)sbAxial.Value / (double)sbAxial.Maximum;
					if (cbCrosshair.Checked) DrawCrosshairAll();

					// Strips the last four characters (the ".bmp" of the chosen name) and appends
					// a four-digit index, so "scan.bmp" yields "scan0000.bmp", "scan0001.bmp" and
					// so on.
					CAdmin.Ecat7.bmpAxialZoom.Save(FiSaveFileDialog.FileName.Substring(0, FiSaveFileDialog.FileName.Length-4)+i.ToString("0000")+".bmp", System.Drawing.Imaging.ImageFormat.Bmp);
				}

				sbAxial.Value=sbAxialValue_temp;
				CAdmin.Ecat7.RefreshAxial((double)sbAxial.Value / (double)CAdmin.Ecat7.ImageHeader.z_dimension);
				pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;

				POI[2] = (double)sbAxial.Value / (double)sbAxial.Maximum;
				if (cbCrosshair.Checked) DrawCrosshairAll();

				Cursor.Current = Cursors.Default;
			}
		}

		private AxialProjectionForm axialProjection=null;
		private bool readyFlag=false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must come first because FiInitialize reads the sizes of pbCurve and
		/// pbGrayScale and the trackbar values.
		/// </summary>
		public CPetViewerForm()
		{
			InitializeComponent();
			FiInitialize();
		}
		/// <summary>
		/// Loads the file and fills the views before the form is shown, using the same order as
		/// OpenFile.
		/// </summary>
		public CPetViewerForm(string fileName)
		{
			InitializeComponent();
			FiInitialize();
			CAdmin.Ecat7.FiRead(fileName);
			Display();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CPetViewerForm));
			this.FiMainMenu = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuFileOpen = new System.Windows.Forms.MenuItem();
			this.menuSaveAxialBmp = new System.Windows.Forms.MenuItem();
			this.menuFileExit = new System.Windows.Forms.MenuItem();
			this.menuFilter = new System.Windows.Forms.MenuItem();
			this.menuFilterFft = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			this.FiOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.lblSagittal = new System.Windows.Forms.Label();
			this.lblCoronal = new System.Windows.Forms.Label();
			this.lblAxial = new System.Windows.Forms.Label();
			this.pbSagittal = new System.Windows.Forms.PictureBox();
			this.pbCoronal = new System.Windows.Forms.PictureBox();
			this.pbAxial = new System.Windows.Forms.PictureBox();
			this.sbSagittal = new System.Windows.Forms.HScrollBar();
			this.sbCoronal = new System.Windows.Forms.HScrollBar();
			this.sbAxial = new System.Windows.Forms.HScrollBar();
			this.pbSagittalCrosshairHorizontal = new System.Windows.Forms.PictureBox();
			this.pbSagittalCrosshairVertical = new System.Windows.Forms.PictureBox();
			this.pbCoronalCrosshairHorizontal = new System.Windows.Forms.PictureBox();
			this.pbCoronalCrosshairVertical = new System.Windows.Forms.PictureBox();
			this.pbAxialCrosshairHorizontal = new System.Windows.Forms.PictureBox();
			this.pbAxialCrosshairVertical = new System.Windows.Forms.PictureBox();
			this.lblGrayMin = new System.Windows.Forms.Label();
			this.lblGrayMax = new System.Windows.Forms.Label();
			this.lblGamma = new System.Windows.Forms.Label();
			this.tbGrayMax = new System.Windows.Forms.TrackBar();
			this.tbGrayMin = new System.Windows.Forms.TrackBar();
			this.tbGamma = new System.Windows.Forms.TrackBar();
			this.tbPtInfo = new System.Windows.Forms.TextBox();
			this.cbInverse = new System.Windows.Forms.CheckBox();
			this.cbCrosshair = new System.Windows.Forms.CheckBox();
			this.pbGrayScale = new System.Windows.Forms.PictureBox();
			this.pbCurve = new System.Windows.Forms.PictureBox();
			this.lblActivity = new System.Windows.Forms.Label();
			this.FiSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.pbProjection = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.tbGrayMax)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbGrayMin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbGamma)).BeginInit();
			this.SuspendLayout();
			// 
			// FiMainMenu
			// 
			this.FiMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuFile,
																					   this.menuFilter,
																					   this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFileOpen,
																					 this.menuSaveAxialBmp,
																					 this.menuFileExit});
			this.menuFile.Text = "&File";
			// 
			// menuFileOpen
			// 
			this.menuFileOpen.Index = 0;
			this.menuFileOpen.Text = "&Open";
			this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
			// 
			// menuSaveAxialBmp
			// 
			this.menuSaveAxialBmp.Index = 1;
			this.menuSaveAxialBmp.Text = "Save Axial as BMP";
			this.menuSaveAxialBmp.Click += new System.EventHandler(this.menuSaveAxialBmp_Click);
			// 
			// menuFileExit
			// 
			this.menuFileExit.Index = 2;
			this.menuFileExit.Text = "E&xit";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuFilter
			// 
			this.menuFilter.Index = 1;
			this.menuFilter.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuFilterFft});
			this.menuFilter.Text = "Filter";
			this.menuFilter.Visible = false;
			// 
			// menuFilterFft
			// 
			this.menuFilterFft.Index = 0;
			this.menuFilterFft.Text = "FFT";
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 2;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuHelpAbout});
			this.menuHelp.Text = "Help";
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Index = 0;
			this.menuHelpAbout.Text = "&About";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			// 
			// FiOpenFileDialog
			// 
			this.FiOpenFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.FiOpenFileDialog_FileOk);
			// 
			// lblSagittal
			// 
			this.lblSagittal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSagittal.Location = new System.Drawing.Point(512, 152);
			this.lblSagittal.Name = "lblSagittal";
			this.lblSagittal.Size = new System.Drawing.Size(256, 23);
			this.lblSagittal.TabIndex = 39;
			this.lblSagittal.Text = "Sagittal";
			// 
			// lblCoronal
			// 
			this.lblCoronal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCoronal.Location = new System.Drawing.Point(0, 152);
			this.lblCoronal.Name = "lblCoronal";
			this.lblCoronal.Size = new System.Drawing.Size(256, 23);
			this.lblCoronal.TabIndex = 37;
			this.lblCoronal.Text = "Coronal";
			// 
			// lblAxial
			// 
			this.lblAxial.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAxial.Location = new System.Drawing.Point(256, 152);
			this.lblAxial.Name = "lblAxial";
			this.lblAxial.Size = new System.Drawing.Size(256, 23);
			this.lblAxial.TabIndex = 38;
			this.lblAxial.Text = "Axial";
			// 
			// pbSagittal
			// 
			this.pbSagittal.BackColor = System.Drawing.SystemColors.Window;
			this.pbSagittal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbSagittal.Location = new System.Drawing.Point(512, 176);
			this.pbSagittal.Name = "pbSagittal";
			this.pbSagittal.Size = new System.Drawing.Size(256, 256);
			this.pbSagittal.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbSagittal.TabIndex = 30;
			this.pbSagittal.TabStop = false;
			this.pbSagittal.Click += new System.EventHandler(this.pbSagittal_Click);
			this.pbSagittal.MouseLeave += new System.EventHandler(this.pbSagittal_MouseLeave);
			this.pbSagittal.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbSagittal_MouseDown);
			this.pbSagittal.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbSagittal_MouseUp);
			this.pbSagittal.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbSagittal_MouseMove);
			// 
			// pbCoronal
			// 
			this.pbCoronal.BackColor = System.Drawing.SystemColors.Window;
			this.pbCoronal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbCoronal.Location = new System.Drawing.Point(0, 176);
			this.pbCoronal.Name = "pbCoronal";
			this.pbCoronal.Size = new System.Drawing.Size(256, 256);
			this.pbCoronal.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbCoronal.TabIndex = 28;
			this.pbCoronal.TabStop = false;
			this.pbCoronal.Click += new System.EventHandler(this.pbCoronal_Click);
			this.pbCoronal.MouseLeave += new System.EventHandler(this.pbCoronal_MouseLeave);
			this.pbCoronal.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbCoronal_MouseDown);
			this.pbCoronal.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbCoronal_MouseUp);
			this.pbCoronal.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbCoronal_MouseMove);
			// 
			// pbAxial
			// 
			this.pbAxial.BackColor = System.Drawing.SystemColors.Window;
			this.pbAxial.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbAxial.Location = new System.Drawing.Point(256, 176);
			this.pbAxial.Name = "pbAxial";
			this.pbAxial.Size = new System.Drawing.Size(256, 256);
			this.pbAxial.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbAxial.TabIndex = 29;
			this.pbAxial.TabStop = false;
			this.pbAxial.Click += new System.EventHandler(this.pbAxial_Click);
			this.pbAxial.MouseLeave += new System.EventHandler(this.pbAxial_MouseLeave);
			this.pbAxial.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbAxial_MouseDown);
			this.pbAxial.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbAxial_MouseUp);
			this.pbAxial.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbAxial_MouseMove);
			// 
			// sbSagittal
			// 
			this.sbSagittal.LargeChange = 2;
			this.sbSagittal.Location = new System.Drawing.Point(512, 440);
			this.sbSagittal.Name = "sbSagittal";
			this.sbSagittal.Size = new System.Drawing.Size(254, 16);
			this.sbSagittal.TabIndex = 34;
			this.sbSagittal.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbSagittal_Scroll);
			// 
			// sbCoronal
			// 
			this.sbCoronal.LargeChange = 2;
			this.sbCoronal.Location = new System.Drawing.Point(0, 440);
			this.sbCoronal.Name = "sbCoronal";
			this.sbCoronal.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.sbCoronal.Size = new System.Drawing.Size(254, 16);
			this.sbCoronal.TabIndex = 32;
			this.sbCoronal.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbCoronal_Scroll);
			// 
			// sbAxial
			// 
			this.sbAxial.LargeChange = 2;
			this.sbAxial.Location = new System.Drawing.Point(256, 440);
			this.sbAxial.Maximum = 128;
			this.sbAxial.Name = "sbAxial";
			this.sbAxial.Size = new System.Drawing.Size(254, 16);
			this.sbAxial.TabIndex = 33;
			this.sbAxial.Scroll += new System.Windows.Forms.ScrollEventHandler(this.sbAxial_Scroll);
			// 
			// pbSagittalCrosshairHorizontal
			// 
			this.pbSagittalCrosshairHorizontal.BackColor = System.Drawing.SystemColors.Highlight;
			this.pbSagittalCrosshairHorizontal.Location = new System.Drawing.Point(576, 296);
			this.pbSagittalCrosshairHorizontal.Name = "pbSagittalCrosshairHorizontal";
			this.pbSagittalCrosshairHorizontal.Size = new System.Drawing.Size(128, 8);
			this.pbSagittalCrosshairHorizontal.TabIndex = 51;
			this.pbSagittalCrosshairHorizontal.TabStop = false;
			this.pbSagittalCrosshairHorizontal.Visible = false;
			// 
			// pbSagittalCrosshairVertical
			// 
			this.pbSagittalCrosshairVertical.BackColor = System.Drawing.SystemColors.Highlight;
			this.pbSagittalCrosshairVertical.Location = new System.Drawing.Point(632, 240);
			this.pbSagittalCrosshairVertical.Name = "pbSagittalCrosshairVertical";
			this.pbSagittalCrosshairVertical.Size = new System.Drawing.Size(8, 128);
			this.pbSagittalCrosshairVertical.TabIndex = 52;
			this.pbSagittalCrosshairVertical.TabStop = false;
			this.pbSagittalCrosshairVertical.Visible = false;
			// 
			// pbCoronalCrosshairHorizontal
			// 
			this.pbCoronalCrosshairHorizontal.BackColor = System.Drawing.SystemColors.Highlight;
			this.pbCoronalCrosshairHorizontal.Location = new System.Drawing.Point(64, 296);
			this.pbCoronalCrosshairHorizontal.Name = "pbCoronalCrosshairHorizontal";
			this.pbCoronalCrosshairHorizontal.Size = new System.Drawing.Size(128, 8);
			this.pbCoronalCrosshairHorizontal.TabIndex = 47;
			this.pbCoronalCrosshairHorizontal.TabStop = false;
			this.pbCoronalCrosshairHorizontal.Visible = false;
			// 
			// pbCoronalCrosshairVertical
			// 
			this.pbCoronalCrosshairVertical.BackColor = System.Drawing.SystemColors.Highlight;
			this.pbCoronalCrosshairVertical.Location = new System.Drawing.Point(120, 240);
			this.pbCoronalCrosshairVertical.Name = "pbCoronalCrosshairVertical";
			this.pbCoronalCrosshairVertical.Size = new System.Drawing.Size(8, 128);
			this.pbCoronalCrosshairVertical.TabIndex = 48;
			this.pbCoronalCrosshairVertical.TabStop = false;
			this.pbCoronalCrosshairVertical.Visible = false;
			// 
			// pbAxialCrosshairHorizontal
			// 
			this.pbAxialCrosshairHorizontal.BackColor = System.Drawing.SystemColors.Highlight;
			this.pbAxialCrosshairHorizontal.Location = new System.Drawing.Point(320, 296);
			this.pbAxialCrosshairHorizontal.Name = "pbAxialCrosshairHorizontal";
			this.pbAxialCrosshairHorizontal.Size = new System.Drawing.Size(128, 8);
			this.pbAxialCrosshairHorizontal.TabIndex = 49;
			this.pbAxialCrosshairHorizontal.TabStop = false;
			this.pbAxialCrosshairHorizontal.Visible = false;
			// 
			// pbAxialCrosshairVertical
			// 
			this.pbAxialCrosshairVertical.BackColor = System.Drawing.SystemColors.Highlight;
			this.pbAxialCrosshairVertical.Location = new System.Drawing.Point(376, 240);
			this.pbAxialCrosshairVertical.Name = "pbAxialCrosshairVertical";
			this.pbAxialCrosshairVertical.Size = new System.Drawing.Size(8, 128);
			this.pbAxialCrosshairVertical.TabIndex = 50;
			this.pbAxialCrosshairVertical.TabStop = false;
			this.pbAxialCrosshairVertical.Visible = false;
			// 
			// lblGrayMin
			// 
			this.lblGrayMin.Location = new System.Drawing.Point(256, 8);
			this.lblGrayMin.Name = "lblGrayMin";
			this.lblGrayMin.Size = new System.Drawing.Size(80, 20);
			this.lblGrayMin.TabIndex = 53;
			this.lblGrayMin.Text = "Black = 0.0";
			// 
			// lblGrayMax
			// 
			this.lblGrayMax.Location = new System.Drawing.Point(256, 40);
			this.lblGrayMax.Name = "lblGrayMax";
			this.lblGrayMax.Size = new System.Drawing.Size(80, 20);
			this.lblGrayMax.TabIndex = 54;
			this.lblGrayMax.Text = "White = 1.0";
			// 
			// lblGamma
			// 
			this.lblGamma.Font = new System.Drawing.Font("Symbol", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(2)));
			this.lblGamma.Location = new System.Drawing.Point(256, 80);
			this.lblGamma.Name = "lblGamma";
			this.lblGamma.Size = new System.Drawing.Size(80, 20);
			this.lblGamma.TabIndex = 55;
			this.lblGamma.Text = "g = 1.0";
			// 
			// tbGrayMax
			// 
			this.tbGrayMax.Location = new System.Drawing.Point(336, 32);
			this.tbGrayMax.Maximum = 255;
			this.tbGrayMax.Name = "tbGrayMax";
			this.tbGrayMax.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbGrayMax.Size = new System.Drawing.Size(276, 45);
			this.tbGrayMax.TabIndex = 42;
			this.tbGrayMax.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			this.tbGrayMax.Value = 255;
			this.tbGrayMax.Scroll += new System.EventHandler(this.tbGrayMax_Scroll);
			this.tbGrayMax.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tbGrayMax_MouseUp);
			// 
			// tbGrayMin
			// 
			this.tbGrayMin.Location = new System.Drawing.Point(336, 0);
			this.tbGrayMin.Maximum = 255;
			this.tbGrayMin.Name = "tbGrayMin";
			this.tbGrayMin.Size = new System.Drawing.Size(276, 45);
			this.tbGrayMin.TabIndex = 41;
			this.tbGrayMin.Scroll += new System.EventHandler(this.tbGrayMin_Scroll);
			this.tbGrayMin.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tbGrayMin_MouseUp);
			// 
			// tbGamma
			// 
			this.tbGamma.AccessibleDescription = "";
			this.tbGamma.AccessibleName = "";
			this.tbGamma.Location = new System.Drawing.Point(336, 80);
			this.tbGamma.Maximum = 100;
			this.tbGamma.Minimum = -100;
			this.tbGamma.Name = "tbGamma";
			this.tbGamma.Size = new System.Drawing.Size(276, 45);
			this.tbGamma.TabIndex = 43;
			this.tbGamma.Tag = "";
			this.tbGamma.TickFrequency = 50;
			this.tbGamma.Scroll += new System.EventHandler(this.tbGamma_Scroll);
			this.tbGamma.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tbGamma_MouseUp);
			// 
			// tbPtInfo
			// 
			this.tbPtInfo.BackColor = System.Drawing.SystemColors.Window;
			this.tbPtInfo.Location = new System.Drawing.Point(8, 8);
			this.tbPtInfo.Multiline = true;
			this.tbPtInfo.Name = "tbPtInfo";
			this.tbPtInfo.ReadOnly = true;
			this.tbPtInfo.Size = new System.Drawing.Size(240, 88);
			this.tbPtInfo.TabIndex = 40;
			this.tbPtInfo.Text = "";
			// 
			// cbInverse
			// 
			this.cbInverse.Checked = true;
			this.cbInverse.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbInverse.Location = new System.Drawing.Point(632, 7);
			this.cbInverse.Name = "cbInverse";
			this.cbInverse.Size = new System.Drawing.Size(75, 24);
			this.cbInverse.TabIndex = 45;
			this.cbInverse.Text = "Inverse";
			this.cbInverse.Visible = false;
			this.cbInverse.CheckedChanged += new System.EventHandler(this.cbInverse_CheckedChanged);
			// 
			// cbCrosshair
			// 
			this.cbCrosshair.Location = new System.Drawing.Point(256, 120);
			this.cbCrosshair.Name = "cbCrosshair";
			this.cbCrosshair.Size = new System.Drawing.Size(75, 24);
			this.cbCrosshair.TabIndex = 46;
			this.cbCrosshair.Text = "Crosshair";
			this.cbCrosshair.CheckedChanged += new System.EventHandler(this.cbCrosshair_CheckedChanged);
			// 
			// pbGrayScale
			// 
			this.pbGrayScale.BackColor = System.Drawing.SystemColors.Window;
			this.pbGrayScale.Location = new System.Drawing.Point(344, 25);
			this.pbGrayScale.Name = "pbGrayScale";
			this.pbGrayScale.Size = new System.Drawing.Size(256, 16);
			this.pbGrayScale.TabIndex = 44;
			this.pbGrayScale.TabStop = false;
			// 
			// pbCurve
			// 
			this.pbCurve.Location = new System.Drawing.Point(632, 40);
			this.pbCurve.Name = "pbCurve";
			this.pbCurve.Size = new System.Drawing.Size(75, 75);
			this.pbCurve.TabIndex = 56;
			this.pbCurve.TabStop = false;
			// 
			// lblActivity
			// 
			this.lblActivity.Location = new System.Drawing.Point(80, 128);
			this.lblActivity.Name = "lblActivity";
			this.lblActivity.Size = new System.Drawing.Size(168, 16);
			this.lblActivity.TabIndex = 57;
			this.lblActivity.Text = "Activity: ";
			// 
			// pbProjection
			// 
			this.pbProjection.BackColor = System.Drawing.SystemColors.Window;
			this.pbProjection.Image = ((System.Drawing.Image)(resources.GetObject("pbProjection.Image")));
			this.pbProjection.Location = new System.Drawing.Point(8, 104);
			this.pbProjection.Name = "pbProjection";
			this.pbProjection.Size = new System.Drawing.Size(45, 43);
			this.pbProjection.TabIndex = 63;
			this.pbProjection.TabStop = false;
			this.pbProjection.Click += new System.EventHandler(this.pbProjection_Click);
			this.pbProjection.MouseLeave += new System.EventHandler(this.pbProjection_MouseLeave);
			this.pbProjection.MouseHover += new System.EventHandler(this.pbProjection_MouseHover);
			this.pbProjection.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbProjection_MouseMove);
			// 
			// CPetViewerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(768, 465);
			this.Controls.Add(this.pbProjection);
			this.Controls.Add(this.lblActivity);
			this.Controls.Add(this.pbCurve);
			this.Controls.Add(this.lblGamma);
			this.Controls.Add(this.lblGrayMax);
			this.Controls.Add(this.lblGrayMin);
			this.Controls.Add(this.pbSagittalCrosshairVertical);
			this.Controls.Add(this.pbSagittalCrosshairHorizontal);
			this.Controls.Add(this.pbAxialCrosshairVertical);
			this.Controls.Add(this.pbAxialCrosshairHorizontal);
			this.Controls.Add(this.pbCoronalCrosshairVertical);
			this.Controls.Add(this.pbCoronalCrosshairHorizontal);
			this.Controls.Add(this.cbCrosshair);
			this.Controls.Add(this.cbInverse);
			this.Controls.Add(this.tbPtInfo);
			this.Controls.Add(this.pbGrayScale);
			this.Controls.Add(this.tbGamma);
			this.Controls.Add(this.tbGrayMax);
			this.Controls.Add(this.tbGrayMin);
			this.Controls.Add(this.lblSagittal);
			this.Controls.Add(this.lblAxial);
			this.Controls.Add(this.lblCoronal);
			this.Controls.Add(this.sbSagittal);
			this.Controls.Add(this.sbAxial);
			this.Controls.Add(this.sbCoronal);
			this.Controls.Add(this.pbSagittal);
			this.Controls.Add(this.pbAxial);
			this.Controls.Add(this.pbCoronal);
			this.Menu = this.FiMainMenu;
			this.Name = "CPetViewerForm";
			this.Text = "PET Viewer";
			this.Resize += new System.EventHandler(this.PetViewer_Resize);
			this.Load += new System.EventHandler(this.PetViewer_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.CPetViewerForm_Paint);
			((System.ComponentModel.ISupportInitialize)(this.tbGrayMax)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbGrayMin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbGamma)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Resets the view state to the whole volume at scale 1 with the point of interest at the
		/// centre. It also allocates the curve and gray-scale bitmaps at their picture boxes' sizes
		/// and derives the gray window and gamma from the trackbars. With the designer values this
		/// gives GrayMax 255/255 = 1, GrayMin 0 and Gamma 10^0 = 1.
		/// </summary>
		public void FiInitialize()
		{

			readyFlag = false;
			POI = new double[3];
			POI[0] = 0.5;
			POI[1] = 0.5;
			POI[2] = 0.5;

			bmpScale=1;

			curULx=0;
			curULy=0;
			curLRx=1;
			curLRy=1;

			newULx=0;
			newULy=0;
			newLRx=1;
			newLRy=1;

			SideSize=new double [3];
			SideSize[0]=1;
			SideSize[1]=1;
			SideSize[2]=1;

			fPOI_MouseMove=new double [3];
			fPOI_MouseMove[0]=0.5;
			fPOI_MouseMove[1]=0.5;
			fPOI_MouseMove[2]=0.5;
			iPOI_MouseMove=new short [3];

			bmpCurve = new Bitmap(pbCurve.Width, pbCurve.Height);
			bmpGrayScale = new Bitmap(pbGrayScale.Width, pbGrayScale.Height);

			GrayMax=(double)tbGrayMax.Value / (double)tbGrayMax.Maximum;
			GrayMin=(double)tbGrayMin.Value / (double)tbGrayMin.Maximum;
			Gamma=Math.Pow(10,(double)tbGamma.Value / (double)tbGamma.Maximum);
		}
		/// <summary>
		/// Draws the gray-scale strip and transfer curve once the form exists, before any file is
		/// loaded.
		/// </summary>
		private void PetViewer_Load(object sender, System.EventArgs e)
		{
			RefreshGrayScale();
			RefreshCurve();
		}

		private void menuFileOpen_Click(object sender, System.EventArgs e)
		{
			OpenFile();
		}
		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		private void FiOpenFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void pbSagittal_Click(object sender, System.EventArgs e)
		{
		}
		private void pbCoronal_Click(object sender, System.EventArgs e)
		{
		}
		private void pbAxial_Click(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// The plane passed to Ecat7 is value divided by the axis dimension, while POI uses value
		/// divided by Maximum. After Display sets Maximum to that dimension, the two fractions are
		/// equal.
		/// </summary>
		private void sbSagittal_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			CAdmin.Ecat7.RefreshSagittal((double)sbSagittal.Value / (double)CAdmin.Ecat7.ImageHeader.x_dimension);
			pbSagittal.Image = CAdmin.Ecat7.bmpSagittalZoom;
			POI[0] = (double)sbSagittal.Value / (double)sbSagittal.Maximum;
			if (cbCrosshair.Checked) DrawCrosshairAll();
		}
		private void sbCoronal_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			CAdmin.Ecat7.RefreshCoronal((double)sbCoronal.Value / (double)CAdmin.Ecat7.ImageHeader.y_dimension);
			pbCoronal.Image = CAdmin.Ecat7.bmpCoronalZoom;
			POI[1] = (double)sbCoronal.Value / (double)sbCoronal.Maximum;
			if (cbCrosshair.Checked) DrawCrosshairAll();
		}
		private void sbAxial_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			CAdmin.Ecat7.RefreshAxial((double)sbAxial.Value / (double)CAdmin.Ecat7.ImageHeader.z_dimension);
			pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;
			POI[2] = (double)sbAxial.Value / (double)sbAxial.Maximum;
			if (cbCrosshair.Checked) DrawCrosshairAll();
		}

		/// <summary>
		/// Repositions all six one-pixel crosshair controls from POI; they are separate controls
		/// laid over the images, not drawn into the bitmaps.
		/// </summary>
		public void DrawCrosshairAll()
		{
			DrawCrosshairSagittal();
			DrawCrosshairCoronal();
			DrawCrosshairAxial();
		}
		/// <summary>
		/// Converts POI to a pixel offset inside the zoomed view: (POI - Origin) / bmpScale gives
		/// the fraction of the box, times its size. For example, POI 0.5, Origin 0.25 and bmpScale
		/// 0.5 put the line at half of a 256-pixel box, 128 pixels from its top. Here z drives the
		/// horizontal line and y the vertical one.
		/// </summary>
		public void DrawCrosshairSagittal()
		{
			pbSagittalCrosshairHorizontal.Height=1;
			pbSagittalCrosshairHorizontal.Width=pbSagittal.Width;
			pbSagittalCrosshairHorizontal.Top=pbSagittal.Top+(int)(((POI[2] - CAdmin.Ecat7.Origin[2]) / bmpScale) * pbSagittal.Height);
			pbSagittalCrosshairHorizontal.Left=pbSagittal.Left;
			pbSagittalCrosshairVertical.Height=pbSagittal.Height;
			pbSagittalCrosshairVertical.Width=1;
			pbSagittalCrosshairVertical.Top=pbSagittal.Top;
			pbSagittalCrosshairVertical.Left=pbSagittal.Left+(int)(((POI[1] - CAdmin.Ecat7.Origin[1]) / bmpScale) * pbSagittal.Width);
		}
		/// <summary>
		/// Same mapping as the sagittal view, with z driving the horizontal line and x the vertical
		/// one.
		/// </summary>
		public void DrawCrosshairCoronal()
		{
			pbCoronalCrosshairHorizontal.Height=1;
			pbCoronalCrosshairHorizontal.Width=pbCoronal.Width;
			pbCoronalCrosshairHorizontal.Top=pbCoronal.Top+(int)(((POI[2] - CAdmin.Ecat7.Origin[2]) / bmpScale) * pbCoronal.Height);
			pbCoronalCrosshairHorizontal.Left=pbCoronal.Left;
			pbCoronalCrosshairVertical.Height=pbCoronal.Height;
			pbCoronalCrosshairVertical.Width=1;
			pbCoronalCrosshairVertical.Top=pbCoronal.Top;
			pbCoronalCrosshairVertical.Left=pbCoronal.Left+(int)(((POI[0] - CAdmin.Ecat7.Origin[0]) / bmpScale) * pbCoronal.Width);
		}
		/// <summary>
		/// Same mapping, with y driving the horizontal line and x the vertical one.
		/// </summary>
		public void DrawCrosshairAxial()
		{
			pbAxialCrosshairHorizontal.Height=1;
			pbAxialCrosshairHorizontal.Width=pbAxial.Width;
			pbAxialCrosshairHorizontal.Top=pbAxial.Top+(int)(((POI[1] - CAdmin.Ecat7.Origin[1]) / bmpScale) * pbAxial.Height);
			pbAxialCrosshairHorizontal.Left=pbAxial.Left;
			pbAxialCrosshairVertical.Height=pbAxial.Height;
			pbAxialCrosshairVertical.Width=1;
			pbAxialCrosshairVertical.Top=pbAxial.Top;
			pbAxialCrosshairVertical.Left=pbAxial.Left+(int)(((POI[0] - CAdmin.Ecat7.Origin[0]) / bmpScale) * pbAxial.Width);
		}

		/// <summary>
		/// Each plane is refreshed separately, then the new bitmaps are reassigned so the picture
		/// boxes show them.
		/// </summary>
		private void cbInverse_CheckedChanged(object sender, System.EventArgs e)
		{
			CAdmin.Ecat7.Inverse = cbInverse.Checked;
			CAdmin.Ecat7.RefreshAxial((double)sbAxial.Value / (double)CAdmin.Ecat7.ImageHeader.z_dimension);
			CAdmin.Ecat7.RefreshCoronal((double)sbCoronal.Value / (double)CAdmin.Ecat7.ImageHeader.y_dimension);
			CAdmin.Ecat7.RefreshSagittal((double)sbSagittal.Value / (double)CAdmin.Ecat7.ImageHeader.x_dimension);
			pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;
			pbCoronal.Image = CAdmin.Ecat7.bmpCoronalZoom;
			pbSagittal.Image = CAdmin.Ecat7.bmpSagittalZoom;
		}
		/// <summary>
		/// Sets the Ecat7 crosshair flag and rebuilds all slices in both branches. The overlay
		/// controls are made visible before DrawCrosshairAll positions them.
		/// </summary>
		private void cbCrosshair_CheckedChanged(object sender, System.EventArgs e)
		{
			if (cbCrosshair.Checked)
			{
				CAdmin.Ecat7.Crosshair = true;
				CAdmin.Ecat7.RefreshAll(POI[0], POI[1], POI[2]);
				pbSagittalCrosshairHorizontal.Visible = true;
				pbSagittalCrosshairVertical.Visible = true;
				pbCoronalCrosshairHorizontal.Visible = true;
				pbCoronalCrosshairVertical.Visible = true;
				pbAxialCrosshairHorizontal.Visible = true;
				pbAxialCrosshairVertical.Visible = true;
				DrawCrosshairAll();
			}else{
				pbSagittalCrosshairHorizontal.Visible = false;
				pbSagittalCrosshairVertical.Visible = false;
				pbCoronalCrosshairHorizontal.Visible = false;
				pbCoronalCrosshairVertical.Visible = false;
				pbAxialCrosshairHorizontal.Visible = false;
				pbAxialCrosshairVertical.Visible = false;
				CAdmin.Ecat7.Crosshair = false;
				CAdmin.Ecat7.RefreshAll(POI[0], POI[1], POI[2]);
			}
		}

		/// <summary>
		/// Keeps the white point at or above the black point, converts the 0..255 trackbar to 0..1,
		/// and redraws all views and the transfer curve. The label switches to "White &gt; x" only
		/// while the slider is below its maximum.
		/// </summary>
		private void tbGrayMax_Scroll(object sender, System.EventArgs e)
		{
			if (tbGrayMax.Value < tbGrayMin.Value) tbGrayMax.Value = tbGrayMin.Value;
			GrayMax=(double)tbGrayMax.Value / (double)tbGrayMax.Maximum;
			CAdmin.Ecat7.GrayMax=GrayMax;
			if (tbGrayMax.Value < tbGrayMax.Maximum) lblGrayMax.Text = "White > " + Math.Round(CAdmin.Ecat7.GrayMax, 2).ToString();
			else lblGrayMax.Text = "White = 1.0";
			CAdmin.Ecat7.RefreshAll(POI[0], POI[1], POI[2]);
			pbSagittal.Image = CAdmin.Ecat7.bmpSagittalZoom;
			pbCoronal.Image = CAdmin.Ecat7.bmpCoronalZoom;
			pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;
			RefreshCurve();
		}
		/// <summary>
		/// Mirror of tbGrayMax_Scroll: the black point cannot pass the white point, and the label
		/// reads "Black &lt; x" whenever the slider is above zero.
		/// </summary>
		private void tbGrayMin_Scroll(object sender, System.EventArgs e)
		{
			if(tbGrayMin.Value > tbGrayMax.Value) tbGrayMin.Value = tbGrayMax.Value;
			GrayMin=(double)tbGrayMin.Value / (double)tbGrayMin.Maximum;
			CAdmin.Ecat7.GrayMin=GrayMin;
			if (tbGrayMin.Value > tbGrayMin.Minimum) lblGrayMin.Text = "Black < " + Math.Round(CAdmin.Ecat7.GrayMin, 2).ToString();
			else lblGrayMin.Text = "Black = 0.0";
			CAdmin.Ecat7.RefreshAll(POI[0], POI[1], POI[2]);
			pbSagittal.Image = CAdmin.Ecat7.bmpSagittalZoom;
			pbCoronal.Image = CAdmin.Ecat7.bmpCoronalZoom;
			pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;
			RefreshCurve();
		}
		/// <summary>
		/// Maps the -100..100 slider exponentially to 20^(value/100): -100 gives 0.05, 0 gives 1,
		/// 50 gives about 4.47 and 100 gives 20. Unlike the window sliders, this one also redraws
		/// the gray-scale strip, which depends only on gamma.
		/// </summary>
		private void tbGamma_Scroll(object sender, System.EventArgs e)
		{
			Gamma = Math.Pow(20,(double)tbGamma.Value / (double)tbGamma.Maximum);
			CAdmin.Ecat7.Gamma = Gamma;
			lblGamma.Text = "g = " + Math.Round(CAdmin.Ecat7.Gamma, 2).ToString();
			CAdmin.Ecat7.RefreshAll(POI[0], POI[1], POI[2]);
			pbSagittal.Image = CAdmin.Ecat7.bmpSagittalZoom;
			pbCoronal.Image = CAdmin.Ecat7.bmpCoronalZoom;
			pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;
			RefreshGrayScale();
			RefreshCurve();
		}

		/// <summary>
		/// Fills each column with gray (x/256)^Gamma scaled to 0..255, so every row is identical.
		/// Column 128 at gamma 1 gives gray 127.
		/// </summary>
		public void RefreshGrayScale()
		{
			double gray;

			for (int x=0; x < bmpGrayScale.Width; x++)
			{
				for (int y=0; y < bmpGrayScale.Height; y++)
				{
						gray = (double)x / 256;
						gray = Math.Pow(gray, CAdmin.Ecat7.Gamma);
						gray = gray *255.0;
						bmpGrayScale.SetPixel(x, y, Color.FromArgb((byte)gray, (byte)gray, (byte)gray));
				}
			}
			pbGrayScale.Image=bmpGrayScale;

		}
		/// <summary>
		/// Plots the display transfer function: input X across the width is raised to Gamma, then
		/// clipped to 0 at or below GrayMin and to 1 at or above GrayMax, and stretched linearly in
		/// between. The result is flipped so 1 is the top row. For example, gamma 1, window
		/// 0.2..0.6 and X 0.4 give Y 0.5, row 37 of 75.
		/// </summary>
		public void RefreshCurve()
		{

			int i;
			double X, Y;
			Graphics bmpG = Graphics.FromImage(bmpCurve);
			bmpG.Clear(Color.White);
			Pen pen = new Pen(Color.Red);
			pen.Width = 2;
			// The first segment starts at the bottom-left corner, so the curve is drawn as a chain
			// of line segments from there.
			Point ptLast = new Point(0, (bmpCurve.Height-1));
			Point ptCurrent = new Point();

			for (i=0; i<bmpCurve.Width; i++) {
				X = (double)i / (double)bmpCurve.Width;
				Y = Math.Pow(X, Gamma);
				if (Y <= GrayMin) Y=0;
				if (Y >= GrayMax) Y=1;
				// The strict comparisons mean an empty window (GrayMin equal to GrayMax) never
				// reaches this division.
				if (GrayMin < Y && Y < GrayMax) Y = (Y - GrayMin)/(GrayMax - GrayMin);
				Y= (bmpCurve.Height-1) * ( 1.0 - Y);

				ptCurrent.X = i;
				ptCurrent.Y = (int)Y;
					
				bmpG.DrawLine(pen, ptLast, ptCurrent);

				ptLast = ptCurrent;
			}
			pen.Dispose();
			bmpG.Dispose();

			pbCurve.Image = bmpCurve;
		}

		/// <summary>
		/// Closes any projection window for the previous file before reading the new one; Display
		/// then creates a fresh projection form.
		/// </summary>
		public void OpenFile()
		{
			if (FiOpenFileDialog.ShowDialog()==DialogResult.OK)
			{
				if(axialProjection!=null)
				{
					axialProjection.Close();
					axialProjection = null;
				}
				CAdmin.Ecat7.FiRead(FiOpenFileDialog.FileName);
				Display();
			}
		}


		/// <summary>
		/// Maps the cursor to volume fractions with the same zoom mapping as the crosshairs, run in
		/// reverse: pixel/size * bmpScale + Origin. The fixed axis comes from the current y_plane,
		/// and each fraction times its dimension gives the voxel index. With a patient weight above
		/// 0.01 it shows SUV: voxel * 1000 * calibration * scale factor / (dosage / weight).
		/// Otherwise it shows calibrated activity in Bq/cc.
		/// </summary>
		private void pbCoronal_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			fPOI_MouseMove[0] = (double)e.X / (double)pbCoronal.Size.Width * CAdmin.Ecat7.bmpScale + CAdmin.Ecat7.Origin[0];
			fPOI_MouseMove[1] = (double)CAdmin.Ecat7.y_plane / (double)CAdmin.Ecat7.ImageHeader.y_dimension;
			fPOI_MouseMove[2] = (double)e.Y / (double)pbCoronal.Size.Height * CAdmin.Ecat7.bmpScale + CAdmin.Ecat7.Origin[2];
			iPOI_MouseMove[0] = (short)(fPOI_MouseMove[0] * CAdmin.Ecat7.ImageHeader.x_dimension);
			iPOI_MouseMove[1] = (short)(fPOI_MouseMove[1] * CAdmin.Ecat7.ImageHeader.y_dimension);
			iPOI_MouseMove[2] = (short)(fPOI_MouseMove[2] * CAdmin.Ecat7.ImageHeader.z_dimension);
			double act, voxel;
			// Only reads the voxel while the cursor is inside the box and voxel data is loaded.
			if (CAdmin.Ecat7.Voxel.Value != null && pbCoronal.ClientRectangle.Contains(e.X, e.Y))
			{
				if (CAdmin.Ecat7.MainHeader.patient_weight > .01)
				{
					act = CAdmin.Ecat7.Voxel.Value[iPOI_MouseMove[0], iPOI_MouseMove[1], iPOI_MouseMove[2]] * 1000.0;
					Activity = act * CAdmin.Ecat7.MainHeader.calibration_factor * CAdmin.Ecat7.ImageHeader.scale_factor / ((double)CAdmin.Ecat7.MainHeader.dosage / (double)CAdmin.Ecat7.MainHeader.patient_weight);
					lblActivity.Text="SUV= " + Math.Round(Activity, 2).ToString();
				}
				else
				{
					voxel = CAdmin.Ecat7.Voxel.Value[iPOI_MouseMove[0], iPOI_MouseMove[1], iPOI_MouseMove[2]];
					Activity = voxel * CAdmin.Ecat7.MainHeader.calibration_factor * CAdmin.Ecat7.ImageHeader.scale_factor;
					lblActivity.Text="Activity= " + Math.Round(Activity, 1).ToString() + " Bq/cc";
				}
			}
		}
		/// <summary>
		/// Same readout as the coronal view, with x and y from the cursor and z fixed by the
		/// current z_plane.
		/// </summary>
		private void pbAxial_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			fPOI_MouseMove[0] = (double)e.X / (double)pbAxial.Size.Width * CAdmin.Ecat7.bmpScale + CAdmin.Ecat7.Origin[0];
			fPOI_MouseMove[1] = (double)e.Y / (double)pbAxial.Size.Height * CAdmin.Ecat7.bmpScale + CAdmin.Ecat7.Origin[1];
			fPOI_MouseMove[2] = (double)CAdmin.Ecat7.z_plane / (double)CAdmin.Ecat7.ImageHeader.z_dimension;
			iPOI_MouseMove[0] = (short)(fPOI_MouseMove[0] * CAdmin.Ecat7.ImageHeader.x_dimension);
			iPOI_MouseMove[1] = (short)(fPOI_MouseMove[1] * CAdmin.Ecat7.ImageHeader.y_dimension);
			iPOI_MouseMove[2] = (short)(fPOI_MouseMove[2] * CAdmin.Ecat7.ImageHeader.z_dimension);
			double act, voxel;
			if (CAdmin.Ecat7.Voxel.Value != null && pbAxial.ClientRectangle.Contains(e.X, e.Y))
			{
				if (CAdmin.Ecat7.MainHeader.patient_weight > .01)
				{
					act = CAdmin.Ecat7.Voxel.Value[iPOI_MouseMove[0], iPOI_MouseMove[1], iPOI_MouseMove[2]] * 1000.0;
					Activity = act* CAdmin.Ecat7.MainHeader.calibration_factor * CAdmin.Ecat7.ImageHeader.scale_factor / ((double)CAdmin.Ecat7.MainHeader.dosage / (double)CAdmin.Ecat7.MainHeader.patient_weight);
					lblActivity.Text="SUV= " + Math.Round(Activity, 2).ToString();
				}
				else
				{
					voxel = CAdmin.Ecat7.Voxel.Value[iPOI_MouseMove[0], iPOI_MouseMove[1], iPOI_MouseMove[2]];
					Activity = voxel * CAdmin.Ecat7.MainHeader.calibration_factor * CAdmin.Ecat7.ImageHeader.scale_factor;
					lblActivity.Text="Activity= " + Math.Round(Activity, 1).ToString() + " Bq/cc";
				}
			}
		}
		/// <summary>
		/// Same readout, with y and z from the cursor and x fixed by the current x_plane. This view
		/// uses the form's bmpScale, which RefreshAfterMouseClick copies into Ecat7.bmpScale after
		/// each zoom.
		/// </summary>
		private void pbSagittal_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			fPOI_MouseMove[0] = (double)CAdmin.Ecat7.x_plane / (double)CAdmin.Ecat7.ImageHeader.x_dimension;
			fPOI_MouseMove[1] = (double)e.X / (double)pbSagittal.Size.Width * bmpScale + CAdmin.Ecat7.Origin[1];
			fPOI_MouseMove[2] = (double)e.Y / (double)pbSagittal.Size.Height * bmpScale + CAdmin.Ecat7.Origin[2];
			iPOI_MouseMove[0] = (short)(fPOI_MouseMove[0] * CAdmin.Ecat7.ImageHeader.x_dimension);
			iPOI_MouseMove[1] = (short)(fPOI_MouseMove[1] * CAdmin.Ecat7.ImageHeader.y_dimension);
			iPOI_MouseMove[2] = (short)(fPOI_MouseMove[2] * CAdmin.Ecat7.ImageHeader.z_dimension);
			double act, voxel;
			if (CAdmin.Ecat7.Voxel.Value != null && pbSagittal.ClientRectangle.Contains(e.X, e.Y))
			{
				if (CAdmin.Ecat7.MainHeader.patient_weight > .01)
				{
					act = CAdmin.Ecat7.Voxel.Value[iPOI_MouseMove[0], iPOI_MouseMove[1], iPOI_MouseMove[2]] * 1000.0;
					Activity = act * CAdmin.Ecat7.MainHeader.calibration_factor * CAdmin.Ecat7.ImageHeader.scale_factor / ((double)CAdmin.Ecat7.MainHeader.dosage / (double)CAdmin.Ecat7.MainHeader.patient_weight);
					lblActivity.Text="SUV= " + Math.Round(Activity, 2).ToString();
				}
				else
				{
					voxel = CAdmin.Ecat7.Voxel.Value[iPOI_MouseMove[0], iPOI_MouseMove[1], iPOI_MouseMove[2]];
					Activity = voxel * CAdmin.Ecat7.MainHeader.calibration_factor * CAdmin.Ecat7.ImageHeader.scale_factor;
					lblActivity.Text="Activity= " + Math.Round(Activity, 1).ToString() + " Bq/cc";
				}
			}
		}

		/// <summary>
		/// Press and release positions as fractions of the clicked box, shared by the three views'
		/// MouseDown and MouseUp handlers.
		/// </summary>
		private double x_down, y_down, z_down;
		private double x_up, y_up, z_up;
		/// <summary>
		/// Recentres on the midpoint of the press and release points and zooms to the larger extent
		/// of the drag. For example, a drag from x 0.2 to 0.6 and z 0.3 to 0.5 at scale 1 sets
		/// POI[0] to 0.4 + Origin[0] and bmpScale to 0.4. A plain click, or a drag of 1/16 of the
		/// box or less, only recentres.
		/// </summary>
		private void pbCoronal_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The release point is clamped to 0..1 because the mouse may be let go outside the
			// box; the press point needs no clamp.
			x_up = Math.Min(Math.Max((double)e.X / (double)pbCoronal.Size.Width, 0.0), 1.0);
			z_up = Math.Min(Math.Max((double)e.Y / (double)pbCoronal.Size.Height, 0.0), 1.0);

			POI[0] = ((x_down + x_up)/2 * bmpScale) + CAdmin.Ecat7.Origin[0];
			POI[2] = ((z_down + z_up)/2 * bmpScale) + CAdmin.Ecat7.Origin[2];

			double tempScale=Math.Max(Math.Abs(x_up - x_down),Math.Abs(z_up - z_down));

			if(tempScale > 0.0625) bmpScale=bmpScale * tempScale;

			RefreshAfterMouseClick();
		}
		private void pbAxial_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			x_up  = Math.Min(Math.Max((double)e.X / (double)pbAxial.Size.Width, 0.0), 1.0);
			y_up  = Math.Min(Math.Max((double)e.Y / (double)pbAxial.Size.Height, 0.0), 1.0);

			POI[0] = ((x_down + x_up)/2 * bmpScale) + CAdmin.Ecat7.Origin[0];
			POI[1] = ((y_down + y_up)/2 * bmpScale) + CAdmin.Ecat7.Origin[1];

			double tempScale=Math.Max(Math.Abs(x_up - x_down),Math.Abs(y_up - y_down));

			if(tempScale > 0.0625) bmpScale=bmpScale * tempScale;

			RefreshAfterMouseClick();
		}
		private void pbSagittal_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			y_up = Math.Min(Math.Max((double)e.X / (double)pbSagittal.Size.Width, 0.0), 1.0);
			z_up = Math.Min(Math.Max((double)e.Y / (double)pbSagittal.Size.Height, 0.0), 1.0);

			POI[1] = ((y_down + y_up)/2 * bmpScale) + CAdmin.Ecat7.Origin[1];
			POI[2] = ((z_down + z_up)/2 * bmpScale) + CAdmin.Ecat7.Origin[2];

			double tempScale=Math.Max(Math.Abs(y_up - y_down),Math.Abs(z_up - z_down));

			if(tempScale > 0.0625) bmpScale=bmpScale * tempScale;

			RefreshAfterMouseClick();
		}

		/// <summary>
		/// Clears the readout so a stale value is not shown once the cursor leaves a view.
		/// </summary>
		private void pbCoronal_MouseLeave(object sender, System.EventArgs e)
		{
			Activity=0;
			lblActivity.Text="Activity: ";
		}
		private void pbAxial_MouseLeave(object sender, System.EventArgs e)
		{
			Activity=0;
			lblActivity.Text="Activity: ";
		}
		private void pbSagittal_MouseLeave(object sender, System.EventArgs e)
		{
			Activity=0;
			lblActivity.Text="Activity: ";
		}



		private void menuHelpAbout_Click(object sender, System.EventArgs e)
		{
			About();
		}


		public void About()
		{
			AboutForm ab=new AboutForm();
			ab.ShowDialog();
		}

		/// <summary>
		/// Lays the three views out side by side, scaled by one common ratio so the strip fits the
		/// client area by whichever of width or height runs out first. For example, w 760, h 300
		/// and three 128x128 bitmaps give a strip aspect of 3 against 2.53, so the ratio is
		/// 760/384, about 1.98, and each box is 197 wide. Each box's height then follows the
		/// physical aspect from dimension times pixel size.
		/// </summary>
		private void PetViewer_Resize(object sender, System.EventArgs e)
		{
			int w=this.Width - 8;
			int h=this.Height - this.pbAxial.Top - 88;
			// Guards the aspect division against a window shrunk below the margins.
			if (w < 1) w = 1;			if (h < 1) h = 1;
			double curAP = (double)w / (double)h;

			// Runs only once a file has produced zoomed bitmaps; the other two are read on the
			// same condition.
			if(CAdmin.Ecat7.bmpAxialZoom!=null){
				int zoomedWidthAxial=CAdmin.Ecat7.bmpCoronalZoom.Width + CAdmin.Ecat7.bmpAxialZoom.Width + CAdmin.Ecat7.bmpSagittalZoom.Width;
				int zoomedHeightAxial=Math.Max(Math.Max(CAdmin.Ecat7.bmpCoronalZoom.Height, CAdmin.Ecat7.bmpSagittalZoom.Height), CAdmin.Ecat7.bmpAxialZoom.Height);

				double zoomAP = (double)zoomedWidthAxial / (double)zoomedHeightAxial;
				double zoomRatio;
				if(curAP < zoomAP) zoomRatio = (double)w / (double)zoomedWidthAxial;
				else zoomRatio = (double)h / (double)zoomedHeightAxial;

				//axial
				this.pbCoronal.Left=0;
				this.pbAxial.Left=(int)(CAdmin.Ecat7.bmpCoronalZoom.Width * zoomRatio);
				this.pbSagittal.Left=this.pbAxial.Left + (int)(CAdmin.Ecat7.bmpAxialZoom.Width * zoomRatio);
				this.pbCoronal.Width=(int)(CAdmin.Ecat7.bmpCoronalZoom.Width * zoomRatio);
				this.pbAxial.Width=(int)(CAdmin.Ecat7.bmpAxialZoom.Width * zoomRatio);
				this.pbSagittal.Width=(int)(CAdmin.Ecat7.bmpSagittalZoom.Width * zoomRatio);
				this.pbCoronal.Height =  (int)(this.pbCoronal.Width * CAdmin.Ecat7.ImageHeader.z_dimension * CAdmin.Ecat7.ImageHeader.z_pixel_size / (CAdmin.Ecat7.ImageHeader.x_dimension * CAdmin.Ecat7.ImageHeader.x_pixel_size));
				this.pbAxial.Height =  (int)(this.pbAxial.Width * CAdmin.Ecat7.ImageHeader.y_dimension * CAdmin.Ecat7.ImageHeader.y_pixel_size / (CAdmin.Ecat7.ImageHeader.x_dimension * CAdmin.Ecat7.ImageHeader.x_pixel_size));
				this.pbSagittal.Height =  (int)(this.pbSagittal.Width * CAdmin.Ecat7.ImageHeader.z_dimension * CAdmin.Ecat7.ImageHeader.z_pixel_size / (CAdmin.Ecat7.ImageHeader.y_dimension * CAdmin.Ecat7.ImageHeader.y_pixel_size));

				//scroll bar
				this.sbCoronal.Top=this.pbCoronal.Bottom + 4;
				this.sbCoronal.Left=this.pbCoronal.Left;
				this.sbCoronal.Width=this.pbCoronal.Width;
				this.sbAxial.Top=this.pbAxial.Bottom + 4;
				this.sbAxial.Left=this.pbAxial.Left;
				this.sbAxial.Width=this.pbAxial.Width;
				this.sbSagittal.Top=this.pbSagittal.Bottom + 4;
				this.sbSagittal.Left=this.pbSagittal.Left;
				this.sbSagittal.Width=this.pbSagittal.Width;
				//label
				this.lblCoronal.Width=this.pbCoronal.Width;
				this.lblCoronal.Left=this.pbCoronal.Left;
				this.lblAxial.Width=this.pbAxial.Width;
				this.lblAxial.Left=this.pbAxial.Left;
				this.lblSagittal.Width=this.pbSagittal.Width;
				this.lblSagittal.Left=this.pbSagittal.Left;

				if (cbCrosshair.Checked) DrawCrosshairAll();
			}
		}
		/// <summary>
		/// Only the press position is stored here; zooming and recentring happen on release.
		/// </summary>
		private void pbCoronal_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			x_down = (double)e.X / (double)pbCoronal.Size.Width;
			z_down = (double)e.Y / (double)pbCoronal.Size.Height;
		}
		private void pbAxial_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			x_down = (double)e.X / (double)pbAxial.Size.Width;
			y_down = (double)e.Y / (double)pbAxial.Size.Height;
		}
		private void pbSagittal_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			y_down = (double)e.X / (double)pbSagittal.Size.Width;
			z_down = (double)e.Y / (double)pbSagittal.Size.Height;
		}

		private void RefreshZoom()
		{
			if (CAdmin.Ecat7.gbmpAxialZoom != null)
				RefreshAfterMouseClick();
		}

		/// <summary>
		/// The single path that turns new POI and bmpScale values into updated images. It pushes
		/// the scale to Ecat7, rebuilds all slices, and sets each scroll bar from its own axis of
		/// POI: coronal from y, axial from z, sagittal from x. For example, POI[2] 0.5 with Maximum
		/// 47 gives 23.
		/// </summary>
		public void RefreshAfterMouseClick()
		{
			CAdmin.Ecat7.bmpScale=bmpScale;
			CAdmin.Ecat7.RefreshAll(POI[0], POI[1], POI[2]);
			pbCoronal.Image = CAdmin.Ecat7.bmpCoronalZoom;
			pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;
			pbSagittal.Image = CAdmin.Ecat7.bmpSagittalZoom;

			sbCoronal.Value = (int)(POI[1] * sbCoronal.Maximum);
			sbAxial.Value = (int)(POI[2] * sbAxial.Maximum);
			sbSagittal.Value = (int)(POI[0] * sbSagittal.Maximum);

			if (cbCrosshair.Checked) DrawCrosshairAll();
		}


		private void cbProjection_CheckedChanged(object sender, System.EventArgs e)
		{
			AxialProjection();
		}
		/// <summary>
		/// Shows the projection window only after it reports its frames as ready.
		/// </summary>
		private void AxialProjection()
		{
			if(axialProjection!=null && axialProjection.mipReadyFlag)
			{
				axialProjection.Show();
			}
		}

		/// <summary>
		/// Forwards this form's paint event to the projection form and marks the viewer as having
		/// painted at least once.
		/// </summary>
		private void CPetViewerForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(axialProjection!=null)
			{
				axialProjection.AxialProjectionForm_Paint(sender,e);
			}
			readyFlag=true;
		}

		/// <summary>
		/// The projection bitmaps are rebuilt on release rather than on each Scroll step, so a drag
		/// rebuilds them once.
		/// </summary>
		private void tbGrayMin_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(this.axialProjection!=null) this.axialProjection.RefreshAxialBmpArray2();
		}

		private void tbGrayMax_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(this.axialProjection!=null) this.axialProjection.RefreshAxialBmpArray2();
		}

		private void tbGamma_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(this.axialProjection!=null) this.axialProjection.RefreshAxialBmpArray2();
		}

		/// <summary>
		/// Fills the views from a freshly read file. Each box height follows the physical aspect;
		/// for the axial box it is width * y_dim * y_pixel / (x_dim * x_pixel). Each scroll bar
		/// spans 0..dimension and starts at the middle slice via a right shift, so 47 gives 23. The
		/// form height is then fitted to the lowest scroll bar, and the patient details are written
		/// to the info box.
		/// </summary>
		public void Display()
		{
			pbAxial.Image = CAdmin.Ecat7.bmpAxialZoom;
			pbAxial.Height =  (int)(pbAxial.Width * CAdmin.Ecat7.ImageHeader.y_dimension * CAdmin.Ecat7.ImageHeader.y_pixel_size / (CAdmin.Ecat7.ImageHeader.x_dimension * CAdmin.Ecat7.ImageHeader.x_pixel_size));

			sbAxial.Minimum = 0;
			sbAxial.Maximum = CAdmin.Ecat7.ImageHeader.z_dimension;
			sbAxial.Value = (CAdmin.Ecat7.ImageHeader.z_dimension >> 1);
			sbAxial.Top=this.pbAxial.Bottom+8;

			pbCoronal.Image = CAdmin.Ecat7.bmpCoronalZoom;
			pbCoronal.Height =  (int)(pbCoronal.Width * CAdmin.Ecat7.ImageHeader.z_dimension * CAdmin.Ecat7.ImageHeader.z_pixel_size / (CAdmin.Ecat7.ImageHeader.x_dimension * CAdmin.Ecat7.ImageHeader.x_pixel_size));

			sbCoronal.Minimum = 0;
			sbCoronal.Maximum = CAdmin.Ecat7.ImageHeader.y_dimension;
			sbCoronal.Value = (CAdmin.Ecat7.ImageHeader.y_dimension >> 1);
			sbCoronal.Top=this.pbCoronal.Bottom+8;

			pbSagittal.Image = CAdmin.Ecat7.bmpSagittalZoom;
			pbSagittal.Height =  (int)(pbSagittal.Width * CAdmin.Ecat7.ImageHeader.z_dimension * CAdmin.Ecat7.ImageHeader.z_pixel_size / (CAdmin.Ecat7.ImageHeader.y_dimension * CAdmin.Ecat7.ImageHeader.y_pixel_size));

			sbSagittal.Minimum = 0;
			sbSagittal.Maximum = CAdmin.Ecat7.ImageHeader.x_dimension;
			sbSagittal.Value = (CAdmin.Ecat7.ImageHeader.x_dimension >> 1);
			sbSagittal.Top=this.pbSagittal.Bottom+8;

			this.Height=(Math.Max(Math.Max(sbCoronal.Bottom, sbSagittal.Bottom) , sbAxial.Bottom)) + 64;

			string s;
			// Header text fields are character arrays, turned into strings and trimmed before
			// display.
			s = new string(CAdmin.Ecat7.MainHeader.patient_name);
			s = CFiString.FiStringTrim(s);
			this.tbPtInfo.Text="Name: " + s;
			this.tbPtInfo.Text+=System.Environment.NewLine;
			s = new string(CAdmin.Ecat7.MainHeader.patient_id);
			s = CFiString.FiStringTrim(s);
			this.tbPtInfo.Text+="ID: " + s;
			this.tbPtInfo.Text+=System.Environment.NewLine;

			s = "";
			string age;
			// Header times are seconds since the Unix epoch.
			DateTime scan_date = new DateTime(1970, 1, 1, 0,0,0).AddSeconds(CAdmin.Ecat7.MainHeader.scan_start_time);

			age = "";
			DateTime birth_date = new DateTime(1970, 1, 1, 0,0,0).AddSeconds(CAdmin.Ecat7.MainHeader.patient_birth_date);

			if (birth_date < scan_date) // birth date_time atleast 1 sec less than scan date date time
			{
				int difYrs;
				int difMon;
				int difDays;

				// Age is found by field-wise subtraction with borrowing, treating every month as
				// 30 days. For example, a year difference of 1, month difference of -2 and day
				// difference of -5 become 0 years, 9 months and 25 days, shown as "9 months".
				difYrs = scan_date.Year - birth_date.Year;
				difMon = scan_date.Month - birth_date.Month;
				difDays  = scan_date.Day - birth_date.Day;
				if (difDays < 0) { difMon--; difDays += 30; }				// borrow a month
				if (difMon < 0) { difYrs--; difMon += 12; }				// borrow a year
				// if a year and a month
				if (difYrs > 1)
					age = difYrs.ToString() + " years";
				else if (difYrs > 0)
					age = "1 year and " + difMon.ToString() + "months";		// if a bit more than a year
				else if (difMon > 1)
					age = difMon.ToString() + " months";						// if a few months old
				else if (difMon > 0)
					age = (30 + difDays).ToString() + " days";				// get days for the month + days from 2nd month
				else
					age = difDays.ToString() + " days";						// So it's 1 month or less but atleast 1 day
			}
			else
				age = "";			// want it as birthDate less than scanDate
			this.tbPtInfo.Text+="Age: " + age;
			this.tbPtInfo.Text+=System.Environment.NewLine;

			string sex;
			// Only F or M in either case is shown; any other code leaves the field blank.
			sex=CAdmin.Ecat7.MainHeader.patient_sex.ToString();
			if(sex.ToUpper() == "F") sex="Female";
			else if(sex.ToUpper() == "M") sex="Male";
			else sex="";
			this.tbPtInfo.Text+="Sex: " + sex;
			this.tbPtInfo.Text+=System.Environment.NewLine;
			string weight;
			weight = CAdmin.Ecat7.MainHeader.patient_weight.ToString();
			// A weight of 0.01 or less is treated as unknown, the same threshold the mouse readout
			// uses to choose between SUV and activity.
			if ((CAdmin.Ecat7.MainHeader.patient_weight > 0.01))
			{
				this.tbPtInfo.Text+="Weight: " + weight + " kg";
			}
			else this.tbPtInfo.Text+="Weight: ";
			this.tbPtInfo.Text+=System.Environment.NewLine;

			s = scan_date.ToString("MM/dd/yyyy");
			this.tbPtInfo.Text+="Date of scan: " + s;
			this.tbPtInfo.Text+=System.Environment.NewLine;
			this.Refresh();

			// A new projection form is created for every displayed file, after the main views are
			// painted.
			axialProjection=new AxialProjectionForm();
		}
		/// <summary>
		/// Saves each of the projNum*2 projection frames as a BMP, appending a four-digit index to
		/// the full chosen file name.
		/// </summary>
		private void	menuFileSaveMip_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog FiSaveFileDialog=new SaveFileDialog();

			FiSaveFileDialog.Filter="Bitmap files|*.bmp";

			if(FiSaveFileDialog.ShowDialog()==DialogResult.OK){
				Application.DoEvents();

				Cursor.Current = Cursors.WaitCursor;

				for(int i=0; i<axialProjection.projNum*2; i++)
					axialProjection.bmpAxialProj[i].Bitmap.Save(FiSaveFileDialog.FileName + i.ToString("0000") + ".bmp", System.Drawing.Imaging.ImageFormat.Bmp);

				Cursor.Current = Cursors.Default;
			}
		}
		/// <summary>
		/// Writes the projection frames as an AVI at 1000/timerInterval frames per second with
		/// integer division. For example, an interval of 100 ms gives 10 fps; any interval above
		/// 1000 ms gives 0, which is raised to 1.
		/// </summary>
		private void menuMipAvi_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog FiSaveFileDialog=new SaveFileDialog();

				FiSaveFileDialog.Filter="AVI files|*.avi";

			if(FiSaveFileDialog.ShowDialog()==DialogResult.OK){
				Application.DoEvents();

				Cursor.Current = Cursors.WaitCursor;

				AviWriter aviWriter=new AviWriter();
				aviWriter.Open(FiSaveFileDialog.FileName, (uint)Math.Max(1, 1000/ axialProjection.timerInterval));
				
				for(int i=0; i<axialProjection.projNum*2; i++)
				{
					aviWriter.AddFrame(axialProjection.bmpAxialProj[i].Bitmap);
				}
				aviWriter.Close();
				Cursor.Current = Cursors.Default;
			}

		}
		private void pbProjection_Click(object sender, System.EventArgs e)
		{
			AxialProjection();
		}
		private void pbProjection_MouseHover(object sender, System.EventArgs e)
		{
		}
		private void pbProjection_MouseLeave(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.Default;
		}
		/// <summary>
		/// A hand cursor signals the projection can be opened; a wait cursor shows its frames are
		/// still being prepared.
		/// </summary>
		private void pbProjection_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(axialProjection!=null)
				if(axialProjection.mipReadyFlag) Cursor.Current = Cursors.Hand;
				else Cursor.Current = Cursors.WaitCursor;
		}
	}
}
