/*
 * Drives CPetViewerForm through its private handlers, menus and dialogs against the small ECAT7
 * file that Ecat.Write makes, and checks the bitmaps, labels and scroll bars it updates. Viewer
 * sets the shared CAdmin.Ecat7, reaches private members by reflection and waits for the MIP window
 * built in the background. Expected grey levels come from Ecat.Gray over Ecat.Voxel, so the
 * numbers follow the file's voxel formula. Dialogs are answered from a timer through
 * Viewer.WithDialog and Viewer.WithFile.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PET_Viewer;
using Xunit;
using static PET_Viewer.Tests.Ecat;

namespace PET_Viewer.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void Start_ShowsTheRenewalNoticeAndOpensNoViewer()
        {
            // Cleared first, so the null check below proves Main did not load the file.
            CAdmin.Ecat7 = null;
            string notice = null;
            // Main is private and static, so reflection calls it, with the file path as its one
            // argument.
            Viewer.WithDialog(box => { notice = Viewer.Get<string>(box, "msgbox_text"); box.Close(); },
                () => typeof(CAdmin).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new[] { Write() } }));

            // The notice is shown, and neither the image nor a viewer form is left behind.
            Assert.Contains("for renewal", notice);
            Assert.Null(CAdmin.Ecat7);
            Assert.Empty(Application.OpenForms.OfType<CPetViewerForm>());

            // behind the check the window opens empty
            using (var viewer = new Viewer())
                Assert.Null(viewer.Get<PictureBox>("pbAxial").Image);
        }

        [Fact]
        public void FileOpen_ReadsTheFileAndShowsItsSlicesAndPatient()
        {
            using (var viewer = new Viewer())
            {
                // The open dialog is answered with the path of the written file.
                Viewer.WithFile(Write(), () => Viewer.Get<MenuItem>(viewer.Form, "menuFileOpen").PerformClick());

                Assert.Same(CAdmin.Ecat7.bmpAxialZoom, viewer.Get<PictureBox>("pbAxial").Image);
                Assert.Same(CAdmin.Ecat7.bmpCoronalZoom, viewer.Get<PictureBox>("pbCoronal").Image);
                Assert.Same(CAdmin.Ecat7.bmpSagittalZoom, viewer.Get<PictureBox>("pbSagittal").Image);
                // The views open on the middle planes: axial z = Z/2 = 2, coronal y = Y/2 = 2,
                // sagittal x = X/2 = 3. These supply the fixed index of each voxel checked.
                Assert.Equal(Gray(Voxel(4, 1, Z / 2)), CAdmin.Ecat7.bmpAxial.GetPixel(4, 1).R);
                Assert.Equal(Gray(Voxel(4, Y / 2, 3)), CAdmin.Ecat7.bmpCoronal.GetPixel(4, 3).R);
                Assert.Equal(Gray(Voxel(X / 2, 1, 3)), CAdmin.Ecat7.bmpSagittal.GetPixel(1, 3).R);
                var axial = viewer.Get<HScrollBar>("sbAxial");
                // A slice bar's maximum is the voxel count along its axis, e.g. 4 for axial.
                Assert.Equal(new[] { Z, Z / 2 }, new[] { axial.Maximum, axial.Value });
                Assert.Equal(Y, viewer.Get<HScrollBar>("sbCoronal").Maximum);
                Assert.Equal(X, viewer.Get<HScrollBar>("sbSagittal").Maximum);

                string nl = Environment.NewLine;
                Assert.Equal("Name: Doe^J\u00e9r\u00f4me" + nl + "ID: P123" + nl + "Age: 38 years" + nl + "Sex: Female" + nl +
                    "Weight: 70 kg" + nl + "Date of scan: " + new DateTime(2008, 1, 10).ToString("MM/dd/yyyy") + nl,
                    viewer.Get<TextBox>("tbPtInfo").Text);
                // Lets the background MIP build finish before the window is disposed.
                viewer.WaitForMip();
            }
        }

        [Fact]
        public void FiRead_RefusesAFileShorterThanItsDimensions()
        {
            CAdmin.Ecat7 = new CEcat7();
            // One voxel short of 6 x 5 x 4 = 120, the data ends before the last voxel can be read.
            Assert.Throws<EndOfStreamException>(() => CAdmin.Ecat7.FiRead(Write(voxels: X * Y * Z - 1)));
        }

        [Fact]
        public void SliceScrollBars_ShowAnotherPlane()
        {
            using (var viewer = new Viewer(Write()))
            {
                Scroll(viewer, "sbAxial", 1);
                Scroll(viewer, "sbCoronal", 4);
                Scroll(viewer, "sbSagittal", 5);

                // Axial slice 1 gives voxel (2,3,1) at pixel (2,3); coronal plane y = 4 gives
                // (2,4,3); sagittal plane x = 5 gives (5,2,3).
                Assert.Equal(Gray(Voxel(2, 3, 1)), CAdmin.Ecat7.bmpAxial.GetPixel(2, 3).R);
                Assert.Equal(Gray(Voxel(2, 4, 3)), CAdmin.Ecat7.bmpCoronal.GetPixel(2, 3).R);
                Assert.Equal(Gray(Voxel(5, 2, 3)), CAdmin.Ecat7.bmpSagittal.GetPixel(2, 3).R);
            }
        }

        static void Scroll(Viewer viewer, string bar, int value)
        {
            viewer.Get<HScrollBar>(bar).Value = value;
            // Setting Value raises no Scroll event, so the handler is called by hand with the new
            // position.
            Viewer.Call(viewer.Form, bar + "_Scroll", null, new ScrollEventArgs(ScrollEventType.ThumbPosition, value));
        }

        [Fact]
        public void GrayLevelSliders_RenderTheViewsCurveScaleAndMips()
        {
            using (var viewer = new Viewer(Write()))
            {
                Bitmap curve = viewer.Form.bmpCurve;
                // The test expects these slider values to give black 153/255 = 0.6, white 230/255
                // ≈ 0.9 and gamma 20^0.5 ≈ 4.47.
                viewer.Get<TrackBar>("tbGrayMin").Value = 153;
                Viewer.Call(viewer.Form, "tbGrayMin_Scroll", null, EventArgs.Empty);
                viewer.Get<TrackBar>("tbGrayMax").Value = 230;
                Viewer.Call(viewer.Form, "tbGrayMax_Scroll", null, EventArgs.Empty);
                viewer.Get<TrackBar>("tbGamma").Value = 50;
                Viewer.Call(viewer.Form, "tbGamma_Scroll", null, EventArgs.Empty);

                double gamma = Math.Pow(20, 0.5);
                Assert.Equal("Black < 0.6", viewer.Get<Label>("lblGrayMin").Text);
                Assert.Equal("White > 0.9", viewer.Get<Label>("lblGrayMax").Text);
                Assert.Equal("g = " + Math.Round(gamma, 2), viewer.Get<Label>("lblGamma").Text);
                Assert.Equal(Gray(Voxel(1, 1, Z / 2), 0.6, 0.9, gamma), CAdmin.Ecat7.bmpAxial.GetPixel(1, 1).R);
                // Column 128 is about the middle of the scale: 0.5^4.47 ≈ 0.045 of 255, so about
                // 11.
                Assert.Equal((byte)(Math.Pow(0.5, gamma) * 255), viewer.Get<Bitmap>("bmpGrayScale").GetPixel(128, 0).R);
                // the transfer curve stays on its floor up to where x^gamma passes the black level
                int floor = curve.Height - 1;
                // With gamma ≈ 4.47, x^gamma reaches the 0.6 black level only at about 0.89 of its
                // input range.
                Assert.Equal(Color.Red.ToArgb(), curve.GetPixel(40, floor).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), curve.GetPixel(70, floor).ToArgb());

                // Releasing the gamma slider rebuilds the MIPs with the same levels. Projection 0
                // is the maximum along y, which lies at j = Y - 1 since voxels rise in j.
                Viewer.Call(viewer.Form, "tbGamma_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.Equal(Gray(Voxel(1, Y - 1, 2), 0.6, 0.9, gamma), viewer.Mip.bmpAxialProj[0].Bitmap.GetPixel(1, 2).R);
            }
        }

        [Fact]
        public void CrosshairCheckBox_ShowsAndHidesTheCrosshairAtThePoint()
        {
            using (var viewer = new Viewer(Write()))
            {
                var check = viewer.Get<CheckBox>("cbCrosshair");
                var axial = viewer.Get<PictureBox>("pbAxial");
                string[] lines = { "pbAxialCrosshairHorizontal", "pbAxialCrosshairVertical", "pbCoronalCrosshairHorizontal",
                    "pbCoronalCrosshairVertical", "pbSagittalCrosshairHorizontal", "pbSagittalCrosshairVertical" };

                // Setting Checked raises CheckedChanged itself, so no handler call is needed; the
                // lines cross at the view's centre.
                check.Checked = true;
                Assert.All(lines, line => Assert.True(viewer.Get<PictureBox>(line).Visible));
                Assert.Equal(axial.Top + axial.Height / 2, viewer.Get<PictureBox>("pbAxialCrosshairHorizontal").Top);
                Assert.Equal(axial.Left + axial.Width / 2, viewer.Get<PictureBox>("pbAxialCrosshairVertical").Left);

                check.Checked = false;
                Assert.All(lines, line => Assert.False(viewer.Get<PictureBox>(line).Visible));
            }
        }

        [Fact]
        public void DragOnAView_ZoomsToItAndRecentresTheOthers()
        {
            using (var viewer = new Viewer(Write()))
            {
                var axial = viewer.Get<PictureBox>("pbAxial");
                // A drag from the top left corner to the centre picks the top-left quarter. The
                // scale becomes 0.5, and the crossing planes move to a quarter of each axis:
                // (int)(0.25 * 6) = 1 and (int)(0.25 * 5) = 1.
                Viewer.Call(viewer.Form, "pbAxial_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Viewer.Call(viewer.Form, "pbAxial_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, axial.Width / 2, axial.Height / 2, 0));

                Assert.Equal(0.5, CAdmin.Ecat7.bmpScale, 2);
                Assert.Equal((int)(0.25 * X), CAdmin.Ecat7.x_plane);
                Assert.Equal((int)(0.25 * Y), CAdmin.Ecat7.y_plane);
                // The coronal bar tracks y and the sagittal bar tracks x.
                Assert.Equal((int)(0.25 * Y), viewer.Get<HScrollBar>("sbCoronal").Value);
                Assert.Equal((int)(0.25 * X), viewer.Get<HScrollBar>("sbSagittal").Value);

                // a drag released beyond the view's top left corner zooms to the corner
                Viewer.Call(viewer.Form, "pbAxial_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, axial.Width / 2, axial.Height / 2, 0));
                Viewer.Call(viewer.Form, "pbAxial_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, -axial.Width, -axial.Height, 0));
                // A quarter of the already halved view gives 0.5 * 0.5 = 0.25, with the planes at
                // the origin.
                Assert.Equal(0.25, CAdmin.Ecat7.bmpScale, 2);
                Assert.Equal(new[] { 0, 0 }, new[] { CAdmin.Ecat7.x_plane, CAdmin.Ecat7.y_plane });
            }
        }

        [Fact]
        public void MouseOverAView_ShowsTheSuvWhereTheWeightIsKnown()
        {
            using (var viewer = new Viewer(Write(weight: 70)))
            {
                var axial = viewer.Get<PictureBox>("pbAxial");
                // 9/(2X) and 5/(2Y) of the view put the mouse at column 4.5 and row 2.5, which is
                // voxel (4,2) of slice Z/2.
                Viewer.Call(viewer.Form, "pbAxial_MouseMove", null,
                    new MouseEventArgs(MouseButtons.None, 0, axial.Width * 9 / (2 * X), axial.Height * 5 / (2 * Y), 0));
                // SUV is the value times 1000 over the dosage per kilogram: voxel (4,2,2) = 8000,
                // and 8000 * 1000 / (1e6 / 70) = 560.
                double suv = Voxel(4, 2, Z / 2) * 1000.0 / (Dosage / 70.0);
                Assert.Equal("SUV= " + Math.Round(suv, 2), viewer.Get<Label>("lblActivity").Text);
                // dragged beyond the view, the mouse reads no voxel
                Viewer.Call(viewer.Form, "pbAxial_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, -5, axial.Height + 5, 0));
                Assert.Equal("SUV= " + Math.Round(suv, 2), viewer.Get<Label>("lblActivity").Text);

                Viewer.Call(viewer.Form, "pbAxial_MouseLeave", null, EventArgs.Empty);
                // Leaving the view resets the label to its caption.
                Assert.Equal("Activity: ", viewer.Get<Label>("lblActivity").Text);
            }
        }

        [Fact]
        public void MouseOverAView_ShowsBqPerCcWhereTheWeightIsUnknown()
        {
            using (var viewer = new Viewer(Write(weight: 0)))
            {
                var sagittal = viewer.Get<PictureBox>("pbSagittal");
                // Horizontal is y and vertical is z here: 3.5 of Y and 2.5 of Z give voxel (X/2,
                // 3, 2).
                Viewer.Call(viewer.Form, "pbSagittal_MouseMove", null,
                    new MouseEventArgs(MouseButtons.None, 0, sagittal.Width * 7 / (2 * Y), sagittal.Height * 5 / (2 * Z), 0));
                // With weight 0 no SUV can be formed, so the raw value shows: 1000 + 1200 + 2100 +
                // 4000 = 8300 Bq/cc.
                Assert.Equal("Activity= " + Voxel(X / 2, 3, 2) + " Bq/cc", viewer.Get<Label>("lblActivity").Text);
            }
        }

        [Fact]
        public void SaveAxialAsBmp_WritesEveryAxialSlice()
        {
            using (var viewer = new Viewer(Write()))
            {
                string name = Viewer.TempName();
                Viewer.WithFile(name + ".bmp", () => Viewer.Get<MenuItem>(viewer.Form, "menuSaveAxialBmp").PerformClick());

                // Each slice file is the chosen name without .bmp plus a four-digit number, e.g.
                // name0000.bmp to name0003.bmp for Z = 4. The axial bar is back at the middle
                // slice afterwards.
                for (int k = 0; k < Z; k++)
                    using (var slice = new Bitmap(name + k.ToString("0000") + ".bmp"))
                        Assert.Equal(Gray(Voxel(3, 2, k)), slice.GetPixel(3, 2).R);
                Assert.False(File.Exists(name + Z.ToString("0000") + ".bmp"));
                Assert.Equal(Z / 2, viewer.Get<HScrollBar>("sbAxial").Value);
            }
        }

        [Fact]
        public void Resizing_LaysTheViewsOutAgain()
        {
            using (var viewer = new Viewer(Write()))
            {
                var coronal = viewer.Get<PictureBox>("pbCoronal");
                var axial = viewer.Get<PictureBox>("pbAxial");
                var sagittal = viewer.Get<PictureBox>("pbSagittal");
                int width = axial.Width;
                // Growing the window must lay the views out again side by side as coronal, axial,
                // sagittal, with the sagittal width scaled by Y/X to within a pixel of rounding.
                viewer.Form.Size += new Size(300, 300);

                Assert.True(axial.Width > width);
                Assert.Equal(axial.Width, coronal.Width);
                Assert.InRange(sagittal.Width, axial.Width * Y / X - 1, axial.Width * Y / X + 1);
                Assert.Equal(coronal.Right, axial.Left);
                Assert.Equal(axial.Right, sagittal.Left);
                Assert.Equal(axial.Width, viewer.Get<HScrollBar>("sbAxial").Width);
            }
        }

        [Fact]
        public void HelpAbout_ShowsTheAboutDialog()
        {
            using (var viewer = new Viewer())
            {
                string text = null;
                Viewer.WithDialog(about =>
                {
                    text = string.Join(" ", Viewer.Controls<Label>(about).Select(l => l.Text));
                    // OK closes the modal dialog, so the menu click returns.
                    Viewer.Controls<Button>(about).Single(b => b.Text == "OK").PerformClick();
                }, () => Viewer.Get<MenuItem>(viewer.Form, "menuHelpAbout").PerformClick());

                Assert.Contains("PET Viewer", text);
                Assert.Contains("Version " + typeof(AboutForm).Assembly.GetName().Version, text);
            }
        }

        [Fact]
        public void FileExit_ClosesTheWindow()
        {
            using (var viewer = new Viewer())
            {
                Viewer.Get<MenuItem>(viewer.Form, "menuFileExit").PerformClick();
                // Exit disposes the form, not just hides it.
                Assert.True(viewer.Form.IsDisposed);
            }
        }
    }
}
