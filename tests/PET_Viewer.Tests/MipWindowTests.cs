/*
 * Opens the MIP window of a Viewer on the ECAT7 test file and checks its rotating and
 * cranio-caudal projections, the rotation timer and its controls, regeneration from a dragged
 * region or a frame count, and saving the frames as BMP files or an AVI movie. Private controls
 * and handlers are reached through Viewer.Get and Viewer.Call, and file dialogs are answered
 * through Viewer.WithFile.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PET_Viewer;
using Xunit;
using static PET_Viewer.Tests.Ecat;

namespace PET_Viewer.Tests
{
    public class MipWindowTests
    {
        [Fact]
        public void ProjectionButton_ShowsTheRotatingAndCranioCaudalMips()
        {
            using (var viewer = new Viewer(Write()))
            {
                // ShowMip clicks the main window's projection button; the Viewer constructor
                // already waited for the background build.
                AxialProjectionForm mip = viewer.ShowMip();

                Assert.True(mip.Visible);
                Assert.Equal(2 * mip.projNum, mip.bmpAxialProj.Length);
                Bitmap first = mip.bmpAxialProj[0].Bitmap, mirrored = mip.bmpAxialProj[mip.projNum].Bitmap;
                Assert.Equal(new Size(X, Z), first.Size);
                // at angle 0 the projection is the maximum along y; the second half is the first mirrored
                Assert.Equal(Gray(Voxel(1, Y - 1, 2)), first.GetPixel(1, 2).R);
                // Mirroring maps x to X - 1 - x, so pixel 1 of frame 0 is pixel 4 of frame
                // projNum.
                Assert.Equal(first.GetPixel(1, 2), mirrored.GetPixel(X - 2, 2));
                // the cranio-caudal MIP is the maximum along z
                for (int j = 0; j < Y; j++)
                    Assert.Equal(Gray(Voxel(4, j, Z - 1)), mip.bmpCcProj.Bitmap.GetPixel(4, j).R);
            }

            // a window with no image to project can be resized
            CAdmin.Ecat7.ImageHeader = null;
            using (var empty = new AxialProjectionForm())
                empty.Width += 10;
        }

        [Fact]
        public void RpmStartStopAndAngle_ControlTheRotation()
        {
            using (var viewer = new Viewer(Write()))
            {
                AxialProjectionForm mip = viewer.ShowMip();
                var speed = mip.tbRotSpeed;
                var timer = Viewer.Get<System.Windows.Forms.Timer>(mip, "timerRotation");

                // The interval is 60000 / speed / projNum / 2 ms in integer steps, so one turn of
                // 2 * projNum frames takes a minute divided by the speed. For example, projNum 5
                // at speed 60 gives 100 ms.
                speed.Value = 0;
                Viewer.Call(mip, "tbRotSpeed_Scroll", null, EventArgs.Empty);
                Assert.False(timer.Enabled);
                speed.Value = 60;
                Viewer.Call(mip, "tbRotSpeed_Scroll", null, EventArgs.Empty);
                Assert.True(timer.Enabled);
                Assert.Equal(60000 / 60 / mip.projNum / 2, timer.Interval);

                var button = Viewer.Get<Button>(mip, "btnStartStopProj");
                // Clicking while running stops the rotation and relabels the button Start; while
                // stopped, the angle bar picks the frame shown.
                button.PerformClick();
                Assert.Equal("Start", button.Text);
                Viewer.Get<TrackBar>(mip, "tbRotAngle").Value = 5;
                Viewer.Call(mip, "tbRotAngle_Scroll", null, EventArgs.Empty);
                Assert.Same(mip.bmpAxialProj[5].Bitmap, mip.pbAxialProj.Image);
                button.PerformClick();
                Assert.Equal("Stop", button.Text);
            }
        }

        [Fact]
        public void Regenerate_ProjectsTheRegionDraggedOnTheCranioCaudalMip()
        {
            using (var viewer = new Viewer(Write()))
            {
                AxialProjectionForm mip = viewer.ShowMip();
                var cc = Viewer.Get<PictureBox>(mip, "pbCranioCaudalMip");
                // Dragging from the corner to the centre selects x below X/2 = 3 and y below Y/2 =
                // 2.
                Viewer.Call(mip, "pbCranioCaudalMip_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Viewer.Call(mip, "pbCranioCaudalMip_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, cc.Width / 2, cc.Height / 2, 0));
                Viewer.Call(mip, "pbCranioCaudalMip_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, cc.Width / 2, cc.Height / 2, 0));
                // The text box holds the frame count, twice projNum, so 4 gives projNum 2 and 4
                // frames, each X/2 = 3 wide.
                Regenerate(mip, "4");

                Assert.Equal(4, mip.bmpAxialProj.Length);
                Assert.Equal(new Size(X / 2, Z), mip.bmpAxialProj[0].Bitmap.Size);
                // At angle 0 the maximum along y inside the region lies on its last row, Y/2 - 1 =
                // 1.
                Assert.Equal(Gray(Voxel(1, Y / 2 - 1, 2)), mip.bmpAxialProj[0].Bitmap.GetPixel(1, 2).R);

                // a click without a drag selects the whole image again
                Viewer.Call(mip, "pbCranioCaudalMip_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, cc.Width / 2, cc.Height / 2, 0));
                Viewer.Call(mip, "pbCranioCaudalMip_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, cc.Width / 2, cc.Height / 2, 0));
                // the gray levels re-render the projections of the region they were built for
                Viewer.Call(viewer.Form, "tbGamma_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Regenerate(mip, "4");
                // Full width X shows the regenerated frames cover the whole image again.
                Assert.Equal(new Size(X, Z), mip.bmpAxialProj[0].Bitmap.Size);
            }
        }

        [Fact]
        public void Regenerate_ClampsTheProjectionNumberToTheImage()
        {
            using (var viewer = new Viewer(Write()))
            {
                AxialProjectionForm mip = viewer.ShowMip();
                // A count of 0 is raised to projNum 1, and 100 is cut to projNum Min(6, 5) = 5,
                // written back as 10.
                Regenerate(mip, "0");
                Assert.Equal(1, mip.projNum);
                Regenerate(mip, "100");
                Assert.Equal(Math.Min(X, Y), mip.projNum);
                Assert.Equal((2 * Math.Min(X, Y)).ToString(), Viewer.Get<TextBox>(mip, "txtProjNum").Text);
                // a number that isn't one keeps the projections that there are
                Regenerate(mip, "");
                Assert.Equal(Math.Min(X, Y), mip.projNum);
            }
        }

        static void Regenerate(AxialProjectionForm mip, string number)
        {
            Viewer.Get<TextBox>(mip, "txtProjNum").Text = number;
            Viewer.Get<Button>(mip, "btnRegenerateMip").PerformClick();
        }

        [Fact]
        public void SaveMipAsBmp_WritesEveryFrame()
        {
            using (var viewer = new Viewer(Write()))
            {
                AxialProjectionForm mip = viewer.ShowMip();
                string name = Viewer.TempName();
                Viewer.WithFile(name + ".bmp", () => Viewer.Get<MenuItem>(mip, "menuMipBmp").PerformClick());

                // Frames are numbered 0 to 2 * projNum - 1 in four digits after the chosen name,
                // and there is none past the last.
                for (int t = 0; t < 2 * mip.projNum; t++)
                    using (var frame = new Bitmap(name + t.ToString("0000") + ".bmp"))
                        Assert.Equal(mip.bmpAxialProj[t].Bitmap.GetPixel(1, 2), frame.GetPixel(1, 2));
                Assert.False(File.Exists(name + (2 * mip.projNum).ToString("0000") + ".bmp"));
            }
        }

        [Fact]
        public void SaveMipAsAvi_WritesTheRotationAsAMovie()
        {
            using (var viewer = new Viewer(Write()))
            {
                AxialProjectionForm mip = viewer.ShowMip();
                string name = Viewer.TempName() + ".avi";
                Viewer.WithFile(name, () => Viewer.Get<MenuItem>(mip, "menuMipAvi").PerformClick());

                byte[] avi = File.ReadAllBytes(name);
                // chunk finds the first FourCC in the file's text and skips its 4-byte tag and
                // 4-byte size; word reads a 32-bit integer.
                Func<string, int> chunk = fourcc => Encoding.ASCII.GetString(avi).IndexOf(fourcc) + 8;
                Func<int, int> word = at => BitConverter.ToInt32(avi, at);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                Assert.Equal(avi.Length - 8, word(4));
                Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
                int avih = chunk("avih"), strh = chunk("strh");
                // In avih the frame count is 16 bytes into the data, with width and height at 32
                // and 36. In strh, rate (24) over scale (20) gives frames a second, which must
                // equal 1000 / timerInterval.
                Assert.Equal(new[] { 2 * mip.projNum, X, Z }, new[] { word(avih + 16), word(avih + 32), word(avih + 36) });
                Assert.Equal(1000 / mip.timerInterval, word(strh + 24) / word(strh + 20));
                // The idx1 size word, just before its data, counts 16 bytes an entry.
                Assert.Equal(2 * mip.projNum * 16, word(chunk("idx1") - 4));

                // the second frame, bottom-up rows of 24-bit pixels padded to 4 bytes
                int stride = (3 * X + 3) / 4 * 4, frame = chunk("00db") + Z * stride + 8;
                Bitmap expected = mip.bmpAxialProj[1].Bitmap;
                for (int z = 0; z < Z; z++)
                    for (int x = 0; x < X; x++)
                    {
                        // Rows lie bottom-up, so image row z is file row Z - 1 - z, and each pixel
                        // is stored as blue, green, red.
                        int at = frame + (Z - 1 - z) * stride + 3 * x;
                        Assert.Equal(expected.GetPixel(x, z), Color.FromArgb(avi[at + 2], avi[at + 1], avi[at]));
                    }
            }
        }

        [Fact]
        public void FileClose_HidesTheWindowToBeShownAgain()
        {
            using (var viewer = new Viewer(Write()))
            {
                // Both File > Close and Close only hide the window, leaving it undisposed so it
                // can be shown again.
                Viewer.Get<MenuItem>(viewer.ShowMip(), "menuFileClose").PerformClick();
                Assert.False(viewer.Mip.Visible);

                Assert.True(viewer.ShowMip().Visible);
                viewer.Mip.Close();
                Assert.False(viewer.Mip.Visible);
                Assert.False(viewer.Mip.IsDisposed);
            }
        }
    }
}
