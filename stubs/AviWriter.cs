// Stand-in for the AviWriter that wrapped the Video for Windows AVI library (avifil32.dll),
// which these machines do not have: it writes the AVI file itself, a RIFF 'AVI ' file with
// one uncompressed video stream of 24-bit frames and an idx1 index.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace PET_Viewer
{
	public class AviWriter
	{
		// 'RIFF' and the 'hdrl' list before the 'movi' list, and the start of that list
		private const int HeaderSize = 224;
		private const int MoviStart = HeaderSize - 4;

		private BinaryWriter bw;
		private uint rate;
		private int width, height, frameSize;
		private List<uint> frameOffsets = new List<uint>();

		public void Open(string fileName, uint frameRate)
		{
			bw = new BinaryWriter(File.Create(fileName));
			rate = frameRate;
			bw.Seek(HeaderSize, SeekOrigin.Begin);
		}

		// The frame as bottom-up rows padded to 4 bytes; the first frame gives the frame size.
		public void AddFrame(Bitmap bmp)
		{
			if (frameOffsets.Count == 0)
			{
				width = bmp.Width;
				height = bmp.Height;
				frameSize = (width * 3 + 3) / 4 * 4 * height;
			}
			frameOffsets.Add((uint)(bw.BaseStream.Position - MoviStart));
			WriteFourcc("00db");
			bw.Write((uint)frameSize);
			BitmapFile.WritePixels(bw, bmp, 24);
		}

		// Writes the index, then the headers with the frame count and the sizes.
		public void Close()
		{
			uint moviSize = (uint)(bw.BaseStream.Position - MoviStart);
			WriteFourcc("idx1");
			bw.Write((uint)(16 * frameOffsets.Count));
			foreach (uint offset in frameOffsets)
			{
				WriteFourcc("00db");
				bw.Write((uint)0x10);			// AVIIF_KEYFRAME
				bw.Write(offset);
				bw.Write((uint)frameSize);
			}
			uint fileSize = (uint)bw.BaseStream.Position;
			uint frames = (uint)frameOffsets.Count;

			bw.Seek(0, SeekOrigin.Begin);
			WriteFourcc("RIFF");
			bw.Write(fileSize - 8);
			WriteFourcc("AVI ");
			WriteFourcc("LIST");
			bw.Write((uint)192);
			WriteFourcc("hdrl");

			WriteFourcc("avih");
			bw.Write((uint)56);
			bw.Write(1000000 / rate);			// microseconds a frame
			bw.Write((uint)frameSize * rate);	// bytes a second
			bw.Write((uint)0);					// padding granularity
			bw.Write((uint)0x10);				// AVIF_HASINDEX
			bw.Write(frames);
			bw.Write((uint)0);					// initial frames
			bw.Write((uint)1);					// streams
			bw.Write((uint)frameSize);			// suggested buffer size
			bw.Write(width);
			bw.Write(height);
			bw.Write(new byte[16]);				// reserved

			WriteFourcc("LIST");
			bw.Write((uint)116);
			WriteFourcc("strl");
			WriteFourcc("strh");
			bw.Write((uint)56);
			WriteFourcc("vids");
			WriteFourcc("DIB ");
			bw.Write((uint)0);					// flags
			bw.Write((uint)0);					// priority, language
			bw.Write((uint)0);					// initial frames
			bw.Write((uint)1);					// scale
			bw.Write(rate);
			bw.Write((uint)0);					// start
			bw.Write(frames);					// length
			bw.Write((uint)frameSize);			// suggested buffer size
			bw.Write(-1);						// quality: default
			bw.Write((uint)0);					// sample size
			bw.Write((short)0);					// frame rectangle
			bw.Write((short)0);
			bw.Write((short)width);
			bw.Write((short)height);

			WriteFourcc("strf");				// BITMAPINFOHEADER
			bw.Write((uint)40);
			bw.Write((uint)40);
			bw.Write(width);
			bw.Write(height);
			bw.Write((short)1);					// planes
			bw.Write((short)24);				// bits a pixel
			bw.Write((uint)0);					// BI_RGB
			bw.Write((uint)frameSize);
			bw.Write(new byte[16]);				// resolution, colours

			WriteFourcc("LIST");
			bw.Write(moviSize);
			WriteFourcc("movi");
			bw.Close();
		}

		private void WriteFourcc(string fourcc)
		{
			bw.Write(Encoding.ASCII.GetBytes(fourcc));
		}
	}
}
