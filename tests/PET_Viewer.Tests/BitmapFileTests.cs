/*
 * Saves images with BitmapFile.SaveToFile and reads the files back with System.Drawing. The images
 * are a bitmap at 24 and 16 bits per pixel, an unsupported depth that must raise a notice, and a
 * shown control that must be saved as drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PET_Viewer;
using Xunit;

namespace PET_Viewer.Tests
{
    public class BitmapFileTests
    {
        [Fact]
        public void SaveImage_Writes16And24BitBmpsThatReadBack()
        {
            // Channels come from the coordinates, e.g. pixel (2,1) is R 90, G 120, B 95, so a
            // swapped or shifted pixel fails.
            var image = new Bitmap(5, 3);
            for (int x = 0; x < 5; x++)
                for (int y = 0; y < 3; y++)
                    image.SetPixel(x, y, Color.FromArgb(40 * x + 10, 100 * y + 20, 30 * (x + y) + 5));

            foreach (short bpp in new short[] { 24, 16 })
            {
                string file = Viewer.TempName() + ".bmp";
                Assert.True(BitmapFile.SaveToFile(image, file, bpp));
                using (var saved = new Bitmap(file))
                    for (int x = 0; x < 5; x++)
                        for (int y = 0; y < 3; y++)
                        {
                            Color want = image.GetPixel(x, y), got = saved.GetPixel(x, y);
                            // A 16-bit pixel cannot hold 8 bits a channel, so each channel may be
                            // off by up to 7; 24 bits must match exactly.
                            int error = bpp == 24 ? 0 : 7;
                            Assert.InRange(got.R - want.R, -error, error);
                            Assert.InRange(got.G - want.G, -error, error);
                            Assert.InRange(got.B - want.B, -error, error);
                        }
            }

            string notice = null;
            // The message box is closed from a timer in its own loop; Record.Exception swallows
            // whatever SaveToFile throws afterwards, so only the notice is checked.
            Viewer.WithDialog(box => { notice = Viewer.Get<string>(box, "msgbox_text"); box.Close(); },
                () => Record.Exception(() => BitmapFile.SaveToFile(image, Viewer.TempName(), 8)));
            Assert.Contains("Non-supported bitmap pixel depth", notice);
        }

        [Fact]
        public void SaveControl_WritesWhatTheControlShows()
        {
            using (var form = new Form { ClientSize = new Size(60, 40) })
            {
                var picture = new Bitmap(30, 20);
                for (int x = 0; x < 30; x++)
                    for (int y = 0; y < 20; y++)
                        picture.SetPixel(x, y, y >= 15 ? Color.Lime : x >= 20 ? Color.Blue : Color.Red);
                var box = new PictureBox { Image = picture, Size = picture.Size };
                form.Controls.Add(box);
                form.Show();

                string file = Viewer.TempName() + ".bmp";
                Assert.True(BitmapFile.SaveToFile(box, file, 24, 30, 20));
                using (var saved = new Bitmap(file))
                {
                    Assert.Equal(new Size(30, 20), saved.Size);
                    Assert.Equal(Color.Red.ToArgb(), saved.GetPixel(5, 2).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), saved.GetPixel(25, 2).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), saved.GetPixel(25, 17).ToArgb());
                }
            }
        }
    }
}
