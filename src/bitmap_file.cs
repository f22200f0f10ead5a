using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace PET_Viewer
{
	public partial class BitmapFile 
	{
		#region Public Methods

		public static bool SaveToFile(Control cont, String fileName, short bpp, int width, int height)
		{
			BinaryWriter bw = null;
			MemoryStream ms = null;
			FileStream fs   = null;
			
			try {
				BITMAPINFOHEADER infoHdr = new BITMAPINFOHEADER(bpp,width,height);
				BITMAPFILEHEADER fileHdr = new BITMAPFILEHEADER(infoHdr);
				
				// allocate buffer
				byte[] buff				= new byte[fileHdr.bfSize];

				// Create stream leader friends
				ms = new MemoryStream(buff);
				bw = new BinaryWriter(ms);
		
				// Store BMP header
				fileHdr.Store(bw);
				// false keeps the header at 40 bytes with no masks, so the pixels that follow
				// start at bfOffBits.
				infoHdr.Store(bw,false);

				// Capture is held only while source is read; cont's previous capture state is then
				// restored.
				bool saveCap = cont.Capture;
				cont.Capture = true;
				IntPtr source = Windows.GetCapture();
				cont.Capture = saveCap;

				// On false the method returns before the file is created.
				if(!CopyImageSource(source,buff,fileHdr,infoHdr))
					return false;

				// write the header and data to file
				fs = File.Create(fileName);
				fs.Write( buff, 0, (int)fileHdr.bfSize );
			} 
			finally 
			{
				if (fs != null) fs.Close();
				if (bw != null) bw.Close();
				if (ms != null) ms.Close();
			}			
			return true;
		}

		public static bool SaveToFile(Image image, String fileName, short bpp)
		{
			BinaryWriter bw = null;
			MemoryStream ms = null;
			FileStream fs   = null;
			
			try {
				BITMAPINFOHEADER infoHdr = new BITMAPINFOHEADER(bpp,
					image.Width,image.Height);
				BITMAPFILEHEADER fileHdr = new BITMAPFILEHEADER(infoHdr);
				
				// allocate buffer
				byte[] buff				= new byte[fileHdr.bfSize];

				// Create stream leader friends
				ms = new MemoryStream(buff);
				bw = new BinaryWriter(ms);
		
				// Store BMP header
				fileHdr.Store(bw);
				infoHdr.Store(bw,false);
				
				// Throws InvalidCastException when image is not a Bitmap.
				Bitmap bmp = (Bitmap)image;
				WritePixels(bw, bmp, bpp);

				// write the header and data to file
				fs = File.Create(fileName);
				fs.Write( buff, 0, (int)fileHdr.bfSize );
			} 
			finally 
			{
				if (fs != null) fs.Close();
				if (bw != null) bw.Close();
				if (ms != null) ms.Close();
			}			
			return true;
		}
		#endregion

		#region Protected Members

		internal static void WritePixels(BinaryWriter bw, Bitmap bmp, short bpp)
		{
			// Rows are written bottom-up, as a BMP with positive biHeight expects.
			for( int Row = bmp.Height-1; Row >= 0; Row --)
			{
				for( int Col = 0; Col < bmp.Width; Col ++)
				{
					int p = bmp.GetPixel(Col,Row).ToArgb();
					uint R = (byte)((p & 0xFF0000)>>16);
					uint G = (byte)((p & 0x00FF00)>>8);
					uint B = (byte) (p & 0x0000FF);

					if( bpp == 16 )
					{
						// Each 8-bit channel keeps its top 5 bits for the 5-5-5 word, so 255
						// becomes 31. Red then lands in bits 10-14, green in 5-9 and blue in 0-4.
						R >>= 3;
						G >>= 3;
						B >>= 3;
						ushort 
							buff16 = (ushort)(
							(R << 10) |
							(G << 5 ) |
							(B)
							);
						bw.Write( buff16 );
					}
					else
					{
						// BGR file ordering
						bw.Write((byte)(B));
						bw.Write((byte)(G));
						bw.Write((byte)(R));
					}
				}
				// pad the row to a multiple of 4 bytes
				bw.Write(new byte[(4 - bmp.Width * bpp / 8 % 4) % 4]);
			}
		}

		//  NOTE:
		//	The BMP that uses the 16-bit (per pixel) format. The 16 bits in
		//	each word are divided as follows:

		//	Bits 0-4:   Blue, with values ranging from 0 (minimum intensity) to 31 (maximum). 
		//	Bits 5-9:   Green, with values ranging from 0 (minimum intensity) to 31 (maximum). 
		//	Bits 10-14: Red, with values ranging from 0 (minimum intensity) to 31 (maximum). 
		//	Bit 15:     Not Used.

		protected class BITMAPFILEHEADER
		{
			// constants
			protected const ushort fBitmapFileDesignator = 19778;
			protected const uint fBitmapFileOffsetToData = 0x00000036;

			// local fields
			public uint sizeOfImageData;	// just the image pixels, no hdrs
			public ushort	bfType;
			public uint	bfSize;				//   entire file size
			public short	bfReserved1;
			public short	bfReserved2;
			public uint	bfOffBits;				//  offset to start of data

			public BITMAPFILEHEADER(  BITMAPINFOHEADER infoHdr )
			{
				bfType				= fBitmapFileDesignator;	// 'BM'
				bfOffBits			= fBitmapFileOffsetToData;	// 0x00000036L
				bfReserved1			= 0;
				bfReserved2			= 0;

				// get bytes pixel
				uint	bpp			= (uint)(infoHdr.biBitCount>>3);
				// Rows are padded to a multiple of 4 bytes; the outer % 4 turns a padding of 4
				// into 0. Example: width 5 at 24 bpp is 15 bytes, so padding is 1 and scanLine is
				// 16.
				uint	offset		= (4 - (uint)(infoHdr.biWidth * bpp) % 4) % 4;	// row padding
				uint	scanLine	= bpp * (uint)infoHdr.biWidth + offset;
				sizeOfImageData		= (uint)infoHdr.biHeight * scanLine;
				// bfOffBits 0x36 is 54: the 14 bytes from BITMAPFILEHEADER.Store plus the 40 from
				// BITMAPINFOHEADER.Store without masks. Example: 5 x 2 at 24 bpp gives 54 + 2 * 16
				// = 86 bytes.
				bfSize				= bfOffBits + sizeOfImageData;
			}

			public void Store( BinaryWriter	bw )
			{
				bw.Write( bfType );
				bw.Write( bfSize );
				bw.Write( bfReserved1 );
				bw.Write( bfReserved2 );
				bw.Write( bfOffBits );
			}
		}

		protected class BITMAPINFOHEADER
		{
			private const uint kBitmapInfoHeaderSize = 40;

			public uint	biSize;				//  struct size
			public int		biWidth;
			public int		biHeight;
			public short	biPlanes;
			public short	biBitCount;
			public uint	biCompression;
			public uint	biSizeImage;
			public int		biXPelsPerMeter;
			public int		biYPelsPerMeter;
			public uint	biClrUsed;
			public uint	biClrImportant;

			public BITMAPINFOHEADER( short bpp, int w, int h )
			{
				// An unsupported depth only shows a message; the header is still built with that
				// depth.
				switch( bpp )
				{
					case 16 :
						break;
					case 24 :
						break;
					default :
						MessageBox.Show(@"Error: Non-supported bitmap pixel depth sepcified");
						break;
				}

				biSize				= kBitmapInfoHeaderSize;
				biWidth				= w;
				biHeight			= h;
				biPlanes			= 1;
				biBitCount			= bpp;
				biCompression		= 0;
				biSizeImage			= 0;
				biXPelsPerMeter		= 0;
				biYPelsPerMeter		= 0;
				biClrUsed			= 0;
				biClrImportant		= 0;
			}

			public void Store( BinaryWriter bw, bool bFromDIB )
			{
				bw.Write( biSize );
				bw.Write( biWidth );
				bw.Write( biHeight );
				bw.Write( biPlanes );
				bw.Write( biBitCount );
				// Only with bFromDIB and 16 bpp: compression 3 plus three 32-bit masks, 12 bytes
				// beyond the 40-byte header. Both SaveToFile methods pass false.
				if(( bFromDIB )&&( biBitCount == 16 ))
					bw.Write( 3 );
				else
					bw.Write( biCompression );
				bw.Write( biSizeImage );
				bw.Write( biXPelsPerMeter );
				bw.Write( biYPelsPerMeter );
				bw.Write( biClrUsed );
				bw.Write(  biClrImportant );
				if(( bFromDIB )&&( biBitCount == 16 ))
				{
					// The masks match the 5-5-5 layout that WritePixels writes.
					uint 
						red = (0x1f << 10),
						green = (0x1f << 5),
						blue = 0x1f;
					bw.Write( red );
					bw.Write( green );
					bw.Write( blue );
				}
			}
		}
		#endregion
	}
}
