/*
 * Builds rotating maximum-intensity projections of the volume in CAdmin.Ecat7 and shows them as an
 * animation. A worker thread copies a selected x-y region of the voxel volume and rotates it about
 * the z axis in projNum steps over half a turn. For each angle it keeps the maximum along y,
 * renders the results into grayscale bitmaps, and mirrors them to fill the second half turn. It
 * also renders a top-down maximum along z of the whole volume into the right picture box, where
 * the user can drag a region that the next Regenerate uses. Shared flags keep the timer and
 * painting away from bitmaps that are being rebuilt.
 */
namespace PET_Viewer
	{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Threading;

////<summary>
/// AxialProjectionForm object creates an Axial Projection form.
///</summary>

	public class AxialProjectionForm : System.Windows.Forms.Form
		{
		/// <summary>
		/// Windows message number checked in WndProc, so that a close request only hides the form.
		/// </summary>
		private const int WM_CLOSE = 0x0010;		//['the code for close message thru windowprocs
		public System.Windows.Forms.PictureBox pbAxialProj;
		/// <summary>
		/// Copy of the selected x-y region of the volume, with the region's top-left corner moved
		/// to index 0,0; indexed [x, y, z].
		/// </summary>
		private short[,,] oldM;
		/// <summary>
		/// The region after rotation by the current angle; rebuilt by MakeRotationMatrix for each
		/// angle.
		/// </summary>
		private short[,,] newM;
		/// <summary>
		/// Maximum along y for each rotation angle, indexed [x, z, angle index]; only indices below
		/// projNum are filled.
		/// </summary>
		private int[,,] projM;
		/// <summary>
		/// Receives the source coordinates that GetOldCoord computes for one destination pixel.
		/// </summary>
		private intPoint oldP;
		private intPoint newP;
		private double rotAngle;
		/// <summary>
		/// Half the number of animation frames; only projNum angles are computed, and the other
		/// half are mirror images.
		/// </summary>
		public int projNum= 8;
		/// <summary>
		/// Index of the next frame that Timer_Tick shows; it is always below bmpAxialProj.Length.
		/// </summary>
		private int iter= 0;
		/// <summary>
		/// Holds 2*projNum frames, each as wide as the region and z_dimension rows high.
		/// </summary>
		public UnsafeBitmap[] bmpAxialProj;
		/// <summary>
		/// Loop counters shared by several methods in this class, so two of these loops must not
		/// run at the same time.
		/// </summary>
		private int x, y, z, t;
		private System.EventHandler idleEventHandler;
		private System.Windows.Forms.Timer timerRotation;
		public System.Windows.Forms.TrackBar tbRotSpeed;
		private System.Windows.Forms.TrackBar tbRotAngle;
		private System.ComponentModel.IContainer components;
		private PixelData pixelData;
		/// <summary>
		/// Scales a short voxel value into 0..1; for example, 16384 gives 0.5.
		/// </summary>
		private double normalizeFactor= 1.0 / 32768.0;
		private double normVoxelValue;
		private System.Threading.Thread threadConstructProj;
		private bool threadConstructProjIsActive= false;
		private System.Windows.Forms.PictureBox pbCranioCaudalMip;
		private System.Windows.Forms.MainMenu mainMenuMip;
		/// <summary>
		/// Selected region as fractions 0..1 of the full x and y extent, set by dragging on
		/// pbCranioCaudalMip and read when the arrays are sized.
		/// </summary>
		private double XY_Upper, XY_Left, XY_Lower, XY_Right;
		private System.Drawing.Rectangle rect;
		private int[,] projCcM;						//[' Stores  bitmap image of CranioCaudal MIP
		private System.Windows.Forms.Button btnStartStopProj;
		private System.Windows.Forms.TextBox txtProjNum;
		public UnsafeBitmap bmpCcProj = null;				//[' bitmap image of CranioCaudal MIP
		public Graphics g;
		public Pen pen;
		/// <summary>
		/// Timer period in milliseconds; also gives the frame rate of a saved AVI.
		/// </summary>
		public int timerInterval= 200;
		private System.Windows.Forms.Button btnRegenerateMip;
		public bool bmpCcProjFlag;						//['  Redraws the pbCc  image only if this flag is true!
		private System.Windows.Forms.Label lblProjNum;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuMipAvi;
		private System.Windows.Forms.MenuItem menuMipBmp;
		/// <summary>
		/// Set once the first construction has finished; until then the timer and
		/// RefreshAxialBmpArray2 do nothing.
		/// </summary>
		public bool mipReadyFlag;
		private System.Windows.Forms.SaveFileDialog FiSaveFileDialog;
		private System.Windows.Forms.MenuItem menuFileClose;
		private System.Windows.Forms.TextBox txtRpm;
		private System.Windows.Forms.Label lblRpm;
		private bool mouseLeftButtonDown;						//['variables for handling drawing between mouse events.
		/// <summary>
		/// True only after every angle in projM has been filled, so the bitmaps are never rendered
		/// from a partial matrix.
		/// </summary>
		private bool createProjMatrixFlag;
		/// <summary>
		/// While true the timer advances frames; it is cleared while the frame bitmaps are
		/// rewritten and toggled by the Start/Stop button.
		/// </summary>
		private bool revolutionFlag;
		

		public AxialProjectionForm()
		//['This is the constructor of the Form
		//[' When the form is first called the Constructor () first creates the form, the pcture boxes. The project data is taken from the CAdmin object Ecat7.
		//[' Then threadConstructProj is activated
		//['
		//[' threadConstructProj calls
		//['  DefineVariables() to set up the necessary arrays
		//['  CreateProjMatrix() composes the intensity matrix of all rotation angles
		//['  RefreshAxialBmpArray() composes the array of axial plane rotation images
		//['  DemoProjMatrix() sets form size and picture box size
		//['  GetCranioCaudalProjection() sets up the cranio caudal MIP matrix
		//['  RefreshCranioCaudalProjection() renders the bmp from the MIP matrix
		//['
		//['Constructor  is responsible for showing images on AxialProjectionForm each of which is a computer generated X-Ray like
		//['images. AxialProjection form is devided into 3 parts:
		//[' (1) First, AxialBmpArray images are calculated. These are 16 in number(default). All Axial(transverse) views of
		//['   Matrix intensities are rotated by 360 degrees in 16 steps. They are shown in the first picture box in a loop.
		//[' (2) Second, The pbCranioCaudalMip represents the Cranio Caudal MIP images. correspondence to first picturebox of inner
		//['   tomo images
		//[' (3) Third, The trackbar namely tbRotSpeed, is responcible for rmp speed of firstpicturebox of
		//['   inner tomo images.
		//[' Menu List of AxialProjectionForm:
		//[' File:
		//['   Save MIP as AVI, Save MIP as BMP,Close
		//[' ----------------------------------------------------------------------------
		//[' This function prepares the structure of the form, picture boxes and sets the initial trackbar and text settings.
		//[' Next creates a new thread to be ran in ConstructProj method.
		//[' --------------------------------------------------------------------------------------------------------------------------

			{
			InitializeComponent();
			//[ this constructor  initializes components
			mouseLeftButtonDown= false;
			createProjMatrixFlag= false;
			bmpCcProjFlag= false;
			mipReadyFlag= false;
			revolutionFlag = true;
			// Shows the total frame count, twice projNum, which is 16 by default.
			txtProjNum.Text= (2*projNum).ToString();
			txtRpm.Text= tbRotSpeed.Value.ToString();
			btnStartStopProj.Text= "Stop";
			tbRotAngle.Minimum= 0;
			// One slider position per frame, 0 to 15 by default.
			tbRotAngle.Maximum= projNum*2-1;
			tbRotAngle.Value= 0;
			tbRotAngle.TickFrequency= 1;
			XY_Upper= 0.0D;
			XY_Left= 0.0D;
			XY_Lower= 1.0D;
			XY_Right= 1.0D;
			threadConstructProj= new Thread(new ThreadStart(ConstructProj));
			threadConstructProj.IsBackground= true;		//[' a closing program doesn't wait for the build, which waits for this thread
			this.timerRotation.Tick += new EventHandler (Timer_Tick);
			this.timerRotation.Interval = timerInterval;
			// The timer runs from the start, but its ticks do nothing until mipReadyFlag is set.
			this.timerRotation.Start();
			pixelData= new PixelData();
			pen= new Pen(Color.Red, 2);
			// Without a loaded header no worker thread starts and bmpCcProj stays null, so Resize
			// does not lay anything out.
			if (CAdmin.Ecat7.ImageHeader != null)
				{
				CreateHandle();			//[' the handle through which the thread hands the layout to this thread
				threadConstructProj.Start();
				}
			}

		/// <summary>
		/// When btnRegenerateMip_Click calls this method it runs on the UI thread, where Invoke
		/// simply runs the delegate in place.
		/// </summary>
		private void ConstructProj()
				//[' runs in threadConstructProj
				//[' called by Constructor AxialProjectionForm() and btnRegenerateMip
				// --------------------------------------------------------------------------

			{
			Cursor.Current= Cursors.WaitCursor;
			threadConstructProjIsActive= true;
			DefineVariables();
			CreateProjMatrix();
			RefreshAxialBmpArray();
			// DemoProjMatrix moves and resizes controls, so it has to run on the UI thread; Invoke
			// waits until it has finished.
			this.Invoke(new MethodInvoker(DemoProjMatrix));
			GetCranioCaudalProjection();
			RefreshCranioCaudalProjection();
			// Setting Width and Height raises Resize, which runs DemoProjMatrix again for the new
			// form size.
			this.Invoke(new MethodInvoker(delegate
				{
				this.Width = pbCranioCaudalMip.Right;

				this.Height= tbRotAngle.Bottom + 30;
				}));
			threadConstructProjIsActive= false;
			// Set last, so the timer starts cycling frames only once both projections exist.
			mipReadyFlag= true;
			Cursor.Current= Cursors.Default;
			}

		/// <summary>
		/// Maps each maximum along z to a gray level in four steps: scale by 1/32768, optionally
		/// invert, apply gamma, then stretch the GrayMin to GrayMax window to 0..1. For example,
		/// with Gamma 1, GrayMin 0.2 and GrayMax 0.6, a value of 13107 gives 0.4, then 0.5, then
		/// byte 127.
		/// </summary>
		private unsafe void RefreshCranioCaudalProjection()
				//[' Draws the bitmap of the right picture box pbCranioCaudalMip
				//[' called by ConstructProj and RefreshAxialBmpArray2
					// --------------------------------------------------------------------------
			{
			// Clearing the flag makes pbCranioCaudalMip_Paint skip the bitmap while it is locked
			// and half written.
			bmpCcProjFlag= false;
			bmpCcProj.LockBitmap();
			{for (y= 0; y < CAdmin.Ecat7.ImageHeader.y_dimension; y++)
				{
				PixelData* pixelData= bmpCcProj.PixelAt(0,y);
				for (x= 0; x < CAdmin.Ecat7.ImageHeader.x_dimension; x++)
					{
					normVoxelValue= normalizeFactor * projCcM[x,y];
					if (CAdmin.Ecat7.Inverse == true)
						{
						normVoxelValue= 1- normVoxelValue;
						}
					normVoxelValue= Math.Pow(normVoxelValue, CAdmin.Ecat7.Gamma);
					if (normVoxelValue <= CAdmin.Ecat7.GrayMin)
						{
						normVoxelValue= 0;
						}
					else {if (normVoxelValue >= CAdmin.Ecat7.GrayMax)
						{
						normVoxelValue= 1;
						}
					else
						{
						normVoxelValue = (normVoxelValue - CAdmin.Ecat7.GrayMin)/(CAdmin.Ecat7.GrayMax - CAdmin.Ecat7.GrayMin);
						}
					}
				normVoxelValue= normVoxelValue*255;
				pixelData->red= (byte)normVoxelValue;
				pixelData->green= (byte)normVoxelValue;
				pixelData->blue= (byte)normVoxelValue;
				pixelData++;
				}
			}
		}
		bmpCcProj.UnlockBitmap();
		bmpCcProjFlag= true;
		}

		private void AxialProjectionForm_Idle(Object sender, EventArgs e)
			{
			}
		/// <summary>
		/// Redraws both images with the current gray settings, but only after the matrices have
		/// been built.
		/// </summary>
		public void RefreshAxialBmpArray2()
			//[' Refreshes the bmpAxialProj array drawing all bitmaps
			//[' and redraws the cranio caudal MIP bitmap
		//[' ------------------------------------
		{
			if (mipReadyFlag == true)
				{
				RefreshAxialBmpArray();
				RefreshCranioCaudalProjection();
				}
		}
		/// <summary>
		/// Renders each computed angle from projM into its frame bitmap with the same gray mapping
		/// as the cranio-caudal image, then fills the second half turn.
		/// </summary>
		public unsafe void RefreshAxialBmpArray()
		//[' Refreshes the bmpAxialProj array drawing all bitmaps
		//[' called by ConstructProj and RefreshAxialBmpArray2
		//[' ------------------------------------

			{
			// Stops Timer_Tick from showing frames while they are locked or being replaced.
			revolutionFlag = false;
			if (createProjMatrixFlag == true)
				{
				int width= bmpAxialProj[0].Bitmap.Width;		//[' the region they were built for, not one dragged since
				for (t= 0; t < projNum; t++)
					{
					bmpAxialProj[t].LockBitmap();
					for ( z= 0; z < CAdmin.Ecat7.ImageHeader.z_dimension; z++)
						{
						PixelData* pixelData= bmpAxialProj[t].PixelAt(0,z);
						for (x= 0; x < width; x++)
							{
							normVoxelValue= normalizeFactor * projM[x, z, t];
							if (CAdmin.Ecat7.Inverse == true)
								{
								normVoxelValue= 1- normVoxelValue;
								}
							normVoxelValue= Math.Pow(normVoxelValue, CAdmin.Ecat7.Gamma);
							if (normVoxelValue <= CAdmin.Ecat7.GrayMin)
								{
								normVoxelValue= 0;
								}
							else {if (normVoxelValue >= CAdmin.Ecat7.GrayMax)
								{
								normVoxelValue= 1;
								}
							else
								{
								normVoxelValue = (normVoxelValue - CAdmin.Ecat7.GrayMin)/(CAdmin.Ecat7.GrayMax - CAdmin.Ecat7.GrayMin);
								}
							}
						normVoxelValue= normVoxelValue*255;
						pixelData->red= (byte)normVoxelValue;
						pixelData->green= (byte)normVoxelValue;
						pixelData->blue= (byte)normVoxelValue;
						pixelData++;
						}
					}
					bmpAxialProj[t].UnlockBitmap();
					}

				// A maximum projection seen from angle θ+π is the horizontal mirror of the one
				// from θ, so flipped copies complete the turn. With projNum 8, frames 0 to 7 cover
				// 0° to 157.5° in 22.5° steps, and frames 8 to 15 are their mirrors.
				for (t= projNum; t < projNum*2; t++)
					{
					bmpAxialProj[t].Bitmap= (Bitmap)bmpAxialProj[t-projNum].Bitmap.Clone();
					bmpAxialProj[t].Bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
					}
				// Resumes the animation when done, even if it had been stopped before.
				revolutionFlag= true;
				}
			}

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
		/// The contents of this method should always match the output of the Forms Designer.
		/// </summary>

		private void InitializeComponent()
			{
			this.components = new System.ComponentModel.Container();
			this.pbAxialProj = new System.Windows.Forms.PictureBox();
			this.timerRotation = new System.Windows.Forms.Timer(components);
			this.tbRotSpeed = new System.Windows.Forms.TrackBar();
			this.tbRotAngle = new System.Windows.Forms.TrackBar();
			this.pbCranioCaudalMip = new System.Windows.Forms.PictureBox();
			this.mainMenuMip = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuMipAvi = new System.Windows.Forms.MenuItem();
			this.menuMipBmp = new System.Windows.Forms.MenuItem();
			this.menuFileClose = new System.Windows.Forms.MenuItem();
			this.btnStartStopProj = new System.Windows.Forms.Button();
			this.txtProjNum = new System.Windows.Forms.TextBox();
			this.btnRegenerateMip = new System.Windows.Forms.Button();
			this.lblProjNum = new System.Windows.Forms.Label();
			this.FiSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.txtRpm = new System.Windows.Forms.TextBox();
			this.lblRpm = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.tbRotSpeed)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbRotAngle)).BeginInit();
			this.SuspendLayout();
			//
			this.pbAxialProj.BackColor = System.Drawing.SystemColors.Window;
			// Inner image boxes
			this.pbAxialProj.Location = new System.Drawing.Point(8, 8);
			this.pbAxialProj.Name = "pbAxialProj";
			this.pbAxialProj.Size = new System.Drawing.Size(256, 256);
			this.pbAxialProj.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbAxialProj.TabIndex = 0;
			this.pbAxialProj.TabStop = false;
			//
			this.tbRotSpeed.AllowDrop = true;
			// trackbar-speed
			this.tbRotSpeed.Location = new System.Drawing.Point(8, 272);
			this.tbRotSpeed.Maximum = 120;
			this.tbRotSpeed.Name = "tbRotSpeed";
			this.tbRotSpeed.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbRotSpeed.Size = new System.Drawing.Size(256, 45);
			this.tbRotSpeed.TabIndex = 1;
			this.tbRotSpeed.TickFrequency = 10;
			this.tbRotSpeed.Value = 10;
			this.tbRotSpeed.Scroll += new System.EventHandler(this.tbRotSpeed_Scroll);
			// trackbar-spacial
			this.tbRotAngle.Location = new System.Drawing.Point(8, 304);
			this.tbRotAngle.Maximum = 15;
			this.tbRotAngle.Name = "tbRotAngle";
			this.tbRotAngle.Size = new System.Drawing.Size(256, 45);
			this.tbRotAngle.TabIndex = 2;
			this.tbRotAngle.Value = 1;
			this.tbRotAngle.Scroll += new System.EventHandler(this.tbRotAngle_Scroll);
			//
			this.pbCranioCaudalMip.BackColor = System.Drawing.SystemColors.Window;
			// MIP Images (right)
			this.pbCranioCaudalMip.Location = new System.Drawing.Point(272, 8);
			this.pbCranioCaudalMip.Name = "pbCranioCaudalMip";
			this.pbCranioCaudalMip.Size = new System.Drawing.Size(256, 256);
			this.pbCranioCaudalMip.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbCranioCaudalMip.TabIndex = 3;
			this.pbCranioCaudalMip.TabStop = false;
			this.pbCranioCaudalMip.Paint += new System.Windows.Forms.PaintEventHandler(this.pbCranioCaudalMip_Paint);
			this.pbCranioCaudalMip.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbCranioCaudalMip_MouseUp);
			this.pbCranioCaudalMip.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbCranioCaudalMip_MouseMove);
			this.pbCranioCaudalMip.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbCranioCaudalMip_MouseDown);
			//
			this.mainMenuMip.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuFile});
			// menu MIP
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuMipAvi,
				this.menuMipBmp,
				this.menuFileClose});
			this.menuFile.Text = "&File";
			//
			this.menuMipAvi.Index = 0;
			this.menuMipAvi.Text = "Save MIP as AVI";
			this.menuMipAvi.Click += new System.EventHandler(this.menuMipAvi_Click);
			//
			this.menuMipBmp.Index = 1;
			this.menuMipBmp.Text = "Save MIP as BMP";
			this.menuMipBmp.Click += new System.EventHandler(this.menuMipBmp_Click);
			//
			this.menuFileClose.Index = 2;
			this.menuFileClose.Text = "&Close";
			this.menuFileClose.Click += new System.EventHandler(this.menuClose_Click);
			//
			// button start/stop
			this.btnStartStopProj.Location = new System.Drawing.Point(400, 280);
			this.btnStartStopProj.Name = "btnStartStopProj";
			this.btnStartStopProj.Size = new System.Drawing.Size(72, 23);
			this.btnStartStopProj.TabIndex = 4;
			this.btnStartStopProj.Text = "Start / Stop";
			this.btnStartStopProj.Click += new System.EventHandler(this.btnStartStopProj_Click);
			// textbox projection number
			this.txtProjNum.Location = new System.Drawing.Point(344, 307);
			this.txtProjNum.Name = "txtProjNum";
			this.txtProjNum.Size = new System.Drawing.Size(40, 20);
			this.txtProjNum.TabIndex = 5;
			this.txtProjNum.Text = "";
			//
			// button btnRegenerateMip
			this.btnRegenerateMip.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnRegenerateMip.Location = new System.Drawing.Point(400, 304);
			this.btnRegenerateMip.Name = "btnRegenerateMip";
			this.btnRegenerateMip.Size = new System.Drawing.Size(72, 23);
			this.btnRegenerateMip.TabIndex = 6;
			this.btnRegenerateMip.Text = "Regenerate";
			this.btnRegenerateMip.Click += new System.EventHandler(this.btnRegenerateMip_Click);
			// Label projection
			this.lblProjNum.Location = new System.Drawing.Point(272, 310);
			this.lblProjNum.Name = "lblProjNum";
			this.lblProjNum.Size = new System.Drawing.Size(64, 23);
			this.lblProjNum.TabIndex = 7;
			this.lblProjNum.Text = "Projection #";
			// Textbox rpm
			this.txtRpm.Location = new System.Drawing.Point(344, 280);
			this.txtRpm.Name = "txtRpm";
			this.txtRpm.Size = new System.Drawing.Size(40, 20);
			this.txtRpm.TabIndex = 8;
			this.txtRpm.Text = "";
			// Label RPM
			this.lblRpm.Location = new System.Drawing.Point(272, 283);
			this.lblRpm.Name = "lblRpm";
			this.lblRpm.Size = new System.Drawing.Size(40, 23);
			this.lblRpm.TabIndex = 9;
			this.lblRpm.Text = "RPM";
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(536, 342);
			this.Controls.Add(this.lblRpm);
			this.Controls.Add(this.txtRpm);
			this.Controls.Add(this.txtProjNum);
			this.Controls.Add(this.lblProjNum);
			this.Controls.Add(this.btnRegenerateMip);
			this.Controls.Add(this.btnStartStopProj);
			this.Controls.Add(this.pbCranioCaudalMip);
			this.Controls.Add(this.tbRotAngle);
			this.Controls.Add(this.tbRotSpeed);
			this.Controls.Add(this.pbAxialProj);
			this.MaximizeBox = false;
			this.Menu = this.mainMenuMip;
			this.MinimizeBox = false;
			this.Name = "AxialProjectionForm";
			this.ShowInTaskbar = false;
			this.Text = "Axial Projection";
			this.Resize += new System.EventHandler(this.AxialProjectionForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AxialProjectionForm_Closing);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.AxialProjectionForm_Paint);
			((System.ComponentModel.ISupportInitialize)(this.tbRotSpeed)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbRotAngle)).EndInit();
			this.ResumeLayout(false);
			}
		#endregion
		/// <summary>
		/// Sizes the arrays from the current region. For example, with x_dimension 128 and XY_Left
		/// 0.25, XY_Right 0.75, the region is 64 voxels wide, and oldM, newM and projM get one
		/// extra slot in each dimension.
		/// </summary>
		public void DefineVariables()
			//[' called by ConstructProj and btnRegenerateMip_Click
			//[' Setting up the arrays
			//[' ----------------------------------------
			
			{
			oldP= new intPoint();
			newP= new intPoint();
			oldM= new short[1 + (int)(CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left)), 1 + (int)(CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper)), 1 + CAdmin.Ecat7.ImageHeader.z_dimension];
			newM= new short[1 + (int)(CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left)), 1 + (int)(CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper)), 1 + CAdmin.Ecat7.ImageHeader.z_dimension];
			projM= new int[1 + (int)(CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left)), 1 + CAdmin.Ecat7.ImageHeader.z_dimension, 1 +projNum];
			// bmpAxialProj is assigned before bmpCcProj, so a non-null bmpCcProj means the frame
			// bitmaps exist; AxialProjectionForm_Resize relies on this.
			bmpAxialProj= new UnsafeBitmap[projNum*2];
			for (int i= 0; i < bmpAxialProj.Length; i++)
				{
				bmpAxialProj[i]= new UnsafeBitmap((int)(CAdmin.Ecat7.ImageHeader.x_dimension*(XY_Right - XY_Left)), CAdmin.Ecat7.ImageHeader.z_dimension);
				}
			// The cranio-caudal image always covers the whole slice, whatever region is selected.
			projCcM= new int[CAdmin.Ecat7.ImageHeader.x_dimension, CAdmin.Ecat7.ImageHeader.y_dimension];
			bmpCcProj= new UnsafeBitmap(CAdmin.Ecat7.ImageHeader.x_dimension, CAdmin.Ecat7.ImageHeader.y_dimension);
			}

		public void CreateProjMatrix()
			//['Generates all projections and saves them as a 3D matrix.
			//[' called by ConstructProj
			//[' -------------------------------------
			
			{
			createProjMatrixFlag= false;
			// Copies the voxels inside the region, shifted by the region's start, so that later
			// loops can run from 0 up to the region size.
			for (int  i= (int)(XY_Left * CAdmin.Ecat7.ImageHeader.x_dimension); i < (int) (XY_Right * CAdmin.Ecat7.ImageHeader.x_dimension); i++)
				{
				for (int j= (int) (XY_Upper * CAdmin.Ecat7.ImageHeader.y_dimension); j < (int) (XY_Lower * CAdmin.Ecat7.ImageHeader.y_dimension); j++)
					{
					for (int k= 0; k < CAdmin.Ecat7.ImageHeader.z_dimension; k++)
						{
						oldM[i - (int) (XY_Left * CAdmin.Ecat7.ImageHeader.x_dimension), j - (int) (XY_Upper * CAdmin.Ecat7.ImageHeader.y_dimension), k] = CAdmin.Ecat7.Voxel.Value[i, j, k];
						}
					}
				}
			for (t= 0; t < projNum; t++)
				{
				// Angles run from 0 up to just under π, in steps of π/projNum.
				rotAngle= Math.PI * t / projNum; //[' Der Winkel in Bogenmass berechnen.
				MakeRotationMatrix(rotAngle);
				GetProjection(t);
				}
			createProjMatrixFlag= true;
			}

		/// <summary>
		/// Replaces oldM with the full volume instead of the region-sized array from
		/// DefineVariables, so its bounds then differ from those that MakeRotationMatrix loops
		/// over.
		/// </summary>
		public void GetVolumeMatrix()
			//[' ----------------------------------------------------------------------------

			{
			oldM= CAdmin.Ecat7.Voxel.Value;
			//[ copies the TOM Matrix data to oldM
			}

		/// <summary>
		/// Works backwards from each destination pixel to its source pixel, so every pixel of newM
		/// gets a value. Sources outside the region give a column of zeros.
		/// </summary>
		public void MakeRotationMatrix( double rotAngle)
			//['MakeRotationMatrix copies the oldM matrix values, rotated by rotAngle in the x-y plane, to the newM matrix
			//[' -------------------------------------------------------------------------
			{
			for (int i= 0; i < (int)(CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left)); i++)
				{
				for (int j= 0; j < (int)(CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper)); j++)
					{
					GetOldCoord(ref oldP.X, ref oldP.Y, i, j, rotAngle);
					if(oldP.X >= 0 && oldP.X < (int)(CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left)) && oldP.Y >= 0 && oldP.Y < (int)(CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper)))
						{
						for (int k= 0; k < CAdmin.Ecat7.ImageHeader.z_dimension; k++)
							{
							newM[i, j, k]= oldM[oldP.X, oldP.Y, k];
							}
						}
					else
						{
						for ( int k= 0; k < CAdmin.Ecat7.ImageHeader.z_dimension; k++)
							{
							newM[i,j,k]= 0;
							}
						}
					}
				}
			}

		/// <summary>
		/// Rotates a destination pixel about the region centre to find its source pixel. For a 128
		/// by 128 region at π/2, the destination (100,64) becomes (36,0) around the centre, rotates
		/// to (0,36), and is shifted back to (64,100).
		/// </summary>
		public void GetOldCoord (ref int oldPx, ref int oldPy, int newPx, int newPy, double rotAngle)
			//[' This procedure is called by MakeRotationMatrix
			//[' ------------------------------------------------------------------------------------------------------------
		//[' ----------------------------------------

		{
			double cos= Math.Cos(rotAngle);
			double sin= Math.Sin(rotAngle);
			newPx= newPx - ((int) (CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left))  >> 1);
			newPy= newPy - ((int) (CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper))  >> 1);
			// The cast truncates toward zero, so the source pixel is the one whose index the
			// rotated point falls in, rounded toward the centre.
			oldPx= (int) (cos * newPx - sin * newPy);
			oldPy= (int) (sin * newPx + cos * newPy);
			oldPx= oldPx + ((int) (CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left))  >> 1);
			oldPy= oldPy + ((int) (CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper))  >> 1);
		}

		/// <summary>
		/// Fills angle slice t of projM with, for each x and z, the largest value along y of the
		/// rotated region.
		/// </summary>
		public void GetProjection(int t)
			//['Gets projection
			//[' -----------------------------------------------------------------------------------------------------------

			{
			for(z= 0; z < CAdmin.Ecat7.ImageHeader.z_dimension; z++)
				{
				for(x= 0; x < (int)(CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left)); x++)
					{
					// Starting at 0 means negative voxel values never reach the projection.
					int value= 0;
					for (y= 0; y < (int)(CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper)); y++)
						{
						if (newM[x, y, z] > value)
							{
							value= newM[x, y, z];
							}
						}
					projM[x, z, t]= value;
					}
				}
			}

		/// <summary>
		/// Works over the whole volume, not the selected region, and reads the voxels directly
		/// rather than oldM.
		/// </summary>
		public void GetCranioCaudalProjection()
			//[' Computes the cranio caudal MIP: the maximum of the CAdmin.Ecat7.Voxel.Value matrix along z is stored in projCcM
			//[' ----------------------------------------

			{
			for(x= 0; x < CAdmin.Ecat7.ImageHeader.x_dimension; x++)
				{
				for(y= 0; y < CAdmin.Ecat7.ImageHeader.y_dimension; y++)
					{
					int value= 0;
					for (z= 0; z < CAdmin.Ecat7.ImageHeader.z_dimension; z++)
						{
						if (CAdmin.Ecat7.Voxel.Value[x, y, z] > value)
							{
							value= CAdmin.Ecat7.Voxel.Value[x, y, z];
							}
						}
					projCcM[x, y]= value;
					}
				}
			}

		public void DemoProjMatrix()
			//['sets the size and position of the pbAxialProj and pbCranioCaudalMip picture boxes and of the controls below them
			//['Called by ConstructProj and AxialProjectionForm_Resize
			//[' ------------------------------------
			{
			// Stretches the projection height by the ratio of z to x voxel size, so slices appear
			// in physical proportion.
			double z_pixelFactor= (double) CAdmin.Ecat7.ImageHeader.z_pixel_size/(double)CAdmin.Ecat7.ImageHeader.x_pixel_size;
			double targetHeight = this.Height;
			if(targetHeight < 1) targetHeight= 1.0D;
			double targetWidth = this.Width;
			if(targetWidth < 1) targetWidth= 1.0D;
			// Compares the width-to-height ratio of the two images side by side with that of the
			// form, and fits whichever dimension is tighter. For example, images 128+128 wide and
			// 63 high give about 4.06; a 536 by 400 form gives 1.34, so the factor is 536/256,
			// about 2.09.
			double tetaOriginal= (double)(bmpAxialProj[0].Bitmap.Width + bmpCcProj.Bitmap.Width) / (double)(bmpAxialProj[0].Bitmap.Height);
			double tetaTarget= targetWidth / targetHeight;
			double boxSizeFactor;
			if (tetaTarget > tetaOriginal) boxSizeFactor = targetHeight / bmpAxialProj[0].Bitmap.Height;
			else boxSizeFactor = targetWidth / (bmpAxialProj[0].Bitmap.Width + bmpCcProj.Bitmap.Width);
			pbAxialProj.Width = (int)(bmpAxialProj[0].Bitmap.Width * boxSizeFactor);
			if(pbAxialProj.Width < 1) pbAxialProj.Width= 1;
			pbAxialProj.Height = (int)(bmpAxialProj[0].Bitmap.Height * boxSizeFactor * z_pixelFactor);
			if(pbAxialProj.Height < 1) pbAxialProj.Height= 1;
			// Uses the boxes' current bottoms, before pbAxialProj is moved to the top and
			// pbCranioCaudalMip is resized below.
			int biggest_bottom = (pbAxialProj.Bottom > pbCranioCaudalMip.Bottom) ? pbAxialProj.Bottom : pbCranioCaudalMip.Bottom;

			tbRotSpeed.Top= biggest_bottom + 4;
			tbRotAngle.Top= tbRotSpeed.Bottom;
			tbRotSpeed.Width  = pbAxialProj.Width;
			tbRotAngle.Width  = pbAxialProj.Width;
			pbAxialProj.Top= 0;
			pbAxialProj.Left= 0;
			tbRotSpeed.Left= pbAxialProj.Left;
			tbRotAngle.Left= pbAxialProj.Left;

			pbCranioCaudalMip.Width= (int)(bmpCcProj.Bitmap.Width * boxSizeFactor);
			if(pbCranioCaudalMip.Width < 1) pbCranioCaudalMip.Width= 1;
			pbCranioCaudalMip.Height= (int)(bmpCcProj.Bitmap.Height * boxSizeFactor);
			if(pbCranioCaudalMip.Height < 1) pbCranioCaudalMip.Height= 1;
			pbCranioCaudalMip.Top= 0;
			pbCranioCaudalMip.Left= pbAxialProj.Right;

			lblRpm.Left= tbRotSpeed.Right + 4;
			lblRpm.Top= tbRotSpeed.Top + 4;
			lblProjNum.Left= tbRotAngle.Right + 4;
			lblProjNum.Top= tbRotAngle.Top;
			txtProjNum.Left= lblProjNum.Right + 4;
			txtProjNum.Top= lblProjNum.Top;
			txtRpm.Left= txtProjNum.Left;
			txtRpm.Top= tbRotSpeed.Top;
			btnStartStopProj.Left= txtRpm.Right + 4;
			btnStartStopProj.Top= txtRpm.Top;
			btnRegenerateMip.Top= txtProjNum.Top;
			btnRegenerateMip.Left= txtProjNum.Right + 4;
			}

		private void Timer_Tick(Object sender, EventArgs e)
			//[' This is an image rotation loop to flip between with the Axial Projection Images
			{
			if(revolutionFlag == true && mipReadyFlag == true)
				{
				// Shows the frame at iter and wraps iter after the last frame, so the animation
				// loops through all 2*projNum frames.
				pbAxialProj.Image= bmpAxialProj[iter].Bitmap;
				iter++;
				if(iter >= bmpAxialProj.Length) iter= 0;
				this.Refresh();
				}
			}

		private void OnIdle(Object sender, EventArgs e)
			{
			}

		public void AxialProjectionForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
			{
			}
		private void AxialProjectionForm_Resize(object sender, System.EventArgs e)
			{
			// Before the first construction there are no bitmaps to lay out.
			if (bmpCcProj != null) DemoProjMatrix();
			}
		private void tbRotSpeed_Scroll(object sender, System.EventArgs e)
			{
			// The slider value is revolutions per minute; at its minimum the timer stops, so the
			// interval is only computed for a nonzero speed.
			if (tbRotSpeed.Value == tbRotSpeed.Minimum)
				{
				timerRotation.Enabled= false;
				txtRpm.Text= "0";
				}
			else
				{
				timerRotation.Enabled= true;
				// Each frame gets an equal share of one revolution. For example, 10 rpm with
				// projNum 8 gives 60000/10/16 = 375 ms; a result under 1 ms is raised to 1.
				timerInterval= (int)(60000.0D/tbRotSpeed.Value/projNum/2.0D);
				if(timerInterval < 1) timerInterval= 1;
				timerRotation.Interval =  timerInterval;
				txtRpm.Text= tbRotSpeed.Value.ToString();
				}
			}
		private void btnStartStopProj_Click(object sender, System.EventArgs e)
			{
			revolutionFlag = !revolutionFlag;
			if (revolutionFlag == true)
				{
				btnStartStopProj.Text= "Stop";
				// Only the slider is reset; the animation resumes from iter.
				tbRotAngle.Value= 0;
				}
			else
				{
				btnStartStopProj.Text= "Start";
				// Because iter is advanced after each frame is shown, the slider shows the index
				// of the next frame, which is always within its 0..2*projNum-1 range.
				tbRotAngle.Value= iter;
				}
			}
		private void pbCranioCaudalMip_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
			{
			mouseLeftButtonDown= true;
			// Stores the click as fractions of the box size, which starts a region of zero size.
			XY_Left= ((double)e.X)/(pbCranioCaudalMip.Width);
			XY_Upper= ((double)e.Y)/(pbCranioCaudalMip.Height);
			XY_Right= XY_Left;
			XY_Lower= XY_Upper;
			this.Refresh();
			}
		private void pbCranioCaudalMip_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
			{
			if (mouseLeftButtonDown == true)
				{
				// Only values above 1 are clamped; dragging up or left leaves Right or Lower below
				// Left or Upper, and MouseUp then resets the region.
				XY_Right= ((double)e.X)/(pbCranioCaudalMip.Width);
				XY_Lower= ((double)e.Y)/(pbCranioCaudalMip.Height);
				if (XY_Right > 1.0D) XY_Right= 1.0D;
				if (XY_Lower > 1.0D) XY_Lower= 1.0D;
				this.Refresh();
				}
			}
		private void pbCranioCaudalMip_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
			{
			mouseLeftButtonDown= false;
			// A region less than one voxel wide or high, including one with a negative span, falls
			// back to the full slice. For example, with x_dimension 128, a span of 0.005 gives
			// 0.64, which truncates to 0.
			if ((int)(CAdmin.Ecat7.ImageHeader.x_dimension * (XY_Right - XY_Left)) < 1 || (int)(CAdmin.Ecat7.ImageHeader.y_dimension * (XY_Lower - XY_Upper)) < 1)
				{
				//[' no region to project: the whole image again
				XY_Left= 0.0D;
				XY_Upper= 0.0D;
				XY_Right= 1.0D;
				XY_Lower= 1.0D;
				this.Refresh();
				}
			}
		private void pbCranioCaudalMip_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		//[' Draws the cranio caudal MIP and the selection rectangle
		{
		g= e.Graphics;
		g.Clear(Color.White);
		//'draw the bitmap according to pbCranioCaudalMip width and height. by stretching
		if(bmpCcProjFlag== true)
			{
			g.DrawImage(bmpCcProj.Bitmap, 0, 0, pbCranioCaudalMip.Width, pbCranioCaudalMip.Height);
			}
		// Converts the fractions back to box pixels; for example, XY_Left 0.25 in a 256-pixel box
		// starts the rectangle at x 64.
		g.DrawRectangle(pen, (int) (XY_Left * pbCranioCaudalMip.Width), (int) (XY_Upper * pbCranioCaudalMip.Height), (int) ((XY_Right - XY_Left) * pbCranioCaudalMip.Width), (int) ((XY_Lower - XY_Upper) * pbCranioCaudalMip.Height));
		}
		private void btnRegenerateMip_Click(object sender, System.EventArgs e)
			{
			Cursor.Current= Cursors.WaitCursor;
			// Resetting iter keeps it inside the new, possibly shorter, frame array.
			iter= 0;
			int number;
			// The text box holds the total frame count, and projNum is half of it. For example, 20
			// gives 10, 15 gives 7 (shown again as 14), and 1 gives 0, which is raised to 1.
			projNum= int.TryParse(txtProjNum.Text, out number) ? number : 2*projNum;		//[' not a number: the projections that there are
			projNum= projNum >> 1;
			if(projNum < 1) projNum= 1;
			// The projection count is capped at the smaller of x_dimension and y_dimension.
			if(projNum > CAdmin.Ecat7.ImageHeader.x_dimension) projNum= CAdmin.Ecat7.ImageHeader.x_dimension;
			if(projNum > CAdmin.Ecat7.ImageHeader.y_dimension) projNum= CAdmin.Ecat7.ImageHeader.y_dimension;
			txtProjNum.Text= (2*projNum).ToString();
			tbRotAngle.Minimum= 0;
			tbRotAngle.Maximum= projNum*2-1;
			tbRotAngle.Value= 0;
			tbRotAngle.TickFrequency= 1;
			if (tbRotSpeed.Value == tbRotSpeed.Minimum)
				{
				timerRotation.Enabled= false;
				txtRpm.Text= "0";
				}
			else
				{
				timerRotation.Enabled= true;
				timerInterval= (int)(60000.0D/tbRotSpeed.Value/projNum/2.0D);
				if(timerInterval < 1) timerInterval= 1;
				timerRotation.Interval =  timerInterval;
				txtRpm.Text= tbRotSpeed.Value.ToString();
				}
			// Runs synchronously on the UI thread, so the form does not respond until both
			// projections are rebuilt with the current region.
			ConstructProj();
			Cursor.Current= Cursors.Default;
			}

		private void AxialProjectionForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
			{
			// Cancelling the close and hiding the form keeps it and its computed frames for the
			// next time it is shown.
			e.Cancel= true;
			this.Hide();
			}

		protected override void WndProc( ref Message m )
			// Overrides WndProc
			{
			// Default processing of WM_CLOSE raises Closing, which is cancelled above; the form is
			// then hidden.
			base.WndProc( ref m );
			// Listen for operating system messages
			if (WM_CLOSE == m.Msg) this.Hide();
			}

		private void menuMipBmp_Click(object sender, System.EventArgs e)
			{
			SaveFileDialog dlg= new SaveFileDialog();
			dlg.Filter = "Bitmap files|*.bmp";
			if (dlg.ShowDialog() == DialogResult.OK)
				{
				// Lets pending paints run before the saving loop blocks the UI thread.
				Application.DoEvents();
				Cursor.Current= Cursors.WaitCursor;
				for (int i = 0; i < projNum*2; i++)
					{
					// Drops the last four characters of the chosen name and appends a four-digit
					// frame number; for example, scan.bmp becomes scan0000.bmp through
					// scan0015.bmp.
					bmpAxialProj[i].Bitmap.Save(dlg.FileName.Substring(0, dlg.FileName.Length-4) + i.ToString("0000") + ".bmp",  System.Drawing.Imaging.ImageFormat.Bmp);
					}
				Cursor.Current= Cursors.Default;
				}
			}
		private void menuMipAvi_Click(object sender, System.EventArgs e)
			{
			SaveFileDialog dlg= new SaveFileDialog();
			dlg.Filter = "AVI files|*.avi";

			if (dlg.ShowDialog() == DialogResult.OK)
				{
				Application.DoEvents();
				Cursor.Current= Cursors.WaitCursor;
				AviWriter aviWriter = new AviWriter();
				// The rate comes from the timer period in whole frames per second, at least 1. For
				// example, 375 ms gives 2, and 1500 ms gives 0, which is raised to 1.
				aviWriter.Open(dlg.FileName,  (uint)Math.Max(1, 1000/timerInterval));
				// Writes one full revolution in frame order.
				for (int i = 0; i < projNum*2; i++)
					{
					aviWriter.AddFrame( bmpAxialProj[i].Bitmap );
					}
				aviWriter.Close();
				Cursor.Current= Cursors.Default;
				}
			}
			private void menuClose_Click(object sender, System.EventArgs e)
				{
				// Hides rather than closes, like the Closing handler.
				this.Hide();
				}
		private void tbRotAngle_Scroll(object sender, System.EventArgs e)
			{
			if (revolutionFlag == false)
				{
				// Only while stopped: shows the chosen frame and sets iter, so Start continues
				// from it.
				iter= tbRotAngle.Value;
				pbAxialProj.Image= bmpAxialProj[iter].Bitmap;
				//[' order of Axialprojection revolution images
				}
			}
		}	//[' Class of Form
	}		//[' end of the namespace block
