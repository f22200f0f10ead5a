using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace PET_Viewer
{
	public partial class BitmapFile 
	{
		#region Protected Members

		// Copies what the window source shows, infoHdr's width x height, into buff
		// after the headers; false where there is no such window.
		protected static bool CopyImageSource(IntPtr source, byte[] buff, BITMAPFILEHEADER fileHdr, BITMAPINFOHEADER infoHdr)
		{
			Control cont = Control.FromHandle(source);
			if (cont == null)
				return false;

			// Draws the top-left biWidth x biHeight of cont; bmp is disposed once its pixels are
			// in buff.
			Bitmap bmp = new Bitmap(infoHdr.biWidth, infoHdr.biHeight);
			cont.DrawToBitmap(bmp, new Rectangle(0, 0, infoHdr.biWidth, infoHdr.biHeight));

			BinaryWriter bw = new BinaryWriter(new MemoryStream(buff));
			// Skips the headers already stored in buff, so the pixels follow them at bfOffBits.
			bw.Seek((int)fileHdr.bfOffBits, SeekOrigin.Begin);
			WritePixels(bw, bmp, infoHdr.biBitCount);
			bw.Close();
			bmp.Dispose();
			return true;
		}
		#endregion
	}
}
