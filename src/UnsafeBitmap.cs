namespace PET_Viewer
	{
	using System.Drawing;
	using System.Drawing.Imaging;

////<summary>
/// PixelData is one 24-bit pixel as it lies in memory: blue, green, red.
///</summary>

	public struct PixelData
		{
		public byte blue;
		public byte green;
		public byte red;
		}

////<summary>
/// UnsafeBitmap gives pointer access to the pixels of a 24-bit bitmap between LockBitmap and UnlockBitmap.
///</summary>

	public unsafe class UnsafeBitmap
		{
		public Bitmap Bitmap;
		private BitmapData bitmapData;

		public UnsafeBitmap(int width, int height)
			{
			Bitmap= new Bitmap(width, height, PixelFormat.Format24bppRgb);
			}

		public void LockBitmap()
			{
			bitmapData= Bitmap.LockBits(new Rectangle(0, 0, Bitmap.Width, Bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			}

		public PixelData* PixelAt(int x, int y)
			//[' pixel x of row y; the pixels of a row follow each other
			{
			// Stride is the byte length of a row and can exceed Width * 3, so y steps in bytes
			// before the cast. x then steps whole 3-byte PixelData. Valid only between LockBitmap
			// and UnlockBitmap.
			return (PixelData*)((byte*)bitmapData.Scan0 + y * bitmapData.Stride) + x;
			}

		public void UnlockBitmap()
			{
			Bitmap.UnlockBits(bitmapData);
			bitmapData= null;
			}
		}
	}
