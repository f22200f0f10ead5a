using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PET_Viewer;
using Xunit;

// Forms and the static CAdmin.Ecat7 are shared state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PET_Viewer.Tests
{
    // A small ECAT7 file, written as CEcat7.FiRead reads it.
    public static class Ecat
    {
        /// <summary>
        /// The sides all differ, so a swapped axis fails the tests; 6*5*4 = 120 voxels.
        /// </summary>
        public const int X = 6, Y = 5, Z = 4;
        public const float Dosage = 1e6f;

        // The voxel at (i, j, k): it rises along every axis.
        public static short Voxel(int i, int j, int k) => (short)(1000 + 400 * i + 700 * j + 2000 * k);

        // The grey level that the views and the MIPs give a voxel value (inverse scale).
        public static byte Gray(int value, double min = 0, double max = 1, double gamma = 1)
        {
            // For example, 8000 gives 1 - 8000/32768 = 0.756, and 0.756*255 = 192.
            double g = Math.Pow(1.0 - value / 32768.0, gamma);
            g = g <= min ? 0 : g >= max ? 1 : (g - min) / (max - min);
            return (byte)(g * 255.0);
        }

        // Main header, directory and image header of 512 bytes each, then the voxels, x fastest;
        // everything big-endian. voxels: how many the file holds.
        public static string Write(float weight = 70, int voxels = X * Y * Z)
        {
            // 1536 header bytes plus 2 bytes a voxel: 1776 for the full 120.
            var data = new byte[3 * 512 + 2 * voxels];
            Encoding.ASCII.GetBytes("P123").CopyTo(data, 166);
            Encoding.GetEncoding(28591).GetBytes("Doe^J\u00e9r\u00f4me").CopyTo(data, 182);  // one byte a letter
            data[214] = (byte)'F';
            Put(data, 62, BitConverter.GetBytes(1200000000));   // scan start: 2008-01-10; birth date: 1970-01-01
            Put(data, 144, BitConverter.GetBytes(1f));          // calibration factor
            Put(data, 224, BitConverter.GetBytes(weight));
            Put(data, 458, BitConverter.GetBytes(Dosage));
            Put(data, 1024 + 4, BitConverter.GetBytes((ushort)X));
            Put(data, 1024 + 6, BitConverter.GetBytes((ushort)Y));
            Put(data, 1024 + 8, BitConverter.GetBytes((ushort)Z));
            Put(data, 1024 + 26, BitConverter.GetBytes(1f));    // scale factor
            for (int at = 34; at <= 42; at += 4)
                Put(data, 1024 + at, BitConverter.GetBytes(2f)); // pixel sizes
            // Voxel n is (n % X, n / X % Y, n / (X*Y)); for example n = 37 gives (1, 1, 1).
            for (int n = 0; n < voxels; n++)
                Put(data, 1536 + 2 * n, BitConverter.GetBytes(Voxel(n % X, n / X % Y, n / (X * Y))));
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".v");
            File.WriteAllBytes(path, data);
            return path;
        }

        static void Put(byte[] data, int at, byte[] littleEndian)
        {
            // BitConverter gives little-endian bytes here; reversed, they take the file's
            // big-endian order.
            Array.Reverse(littleEndian);
            littleEndian.CopyTo(data, at);
        }
    }

    // The program behind its expiry check, as CAdmin.Main goes on once the check has passed.
    public sealed class Viewer : IDisposable
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly CPetViewerForm Form;

        public Viewer(string file = null)
        {
            // Fresh statics for every test, since earlier tests leave theirs behind.
            CAdmin.Ecat7 = new CEcat7();
            CAdmin.FiFloodFill = new CFiFloodFill();
            Form = file == null ? new CPetViewerForm() : new CPetViewerForm(file);
            Form.Show();
            // Loading a file starts the MIP build, which the MIP tests need to be finished.
            if (file != null)
                WaitForMip();
        }

        public AxialProjectionForm Mip => Get<AxialProjectionForm>(Form, "axialProjection");

        // The MIP window is built in the background.
        public void WaitForMip()
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!Mip.mipReadyFlag)
            {
                Assert.True(DateTime.Now < until, "the MIP window was not built");
                // Work posted back from the background build runs only while the message loop is
                // pumped.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // The projection button shows the MIP window.
        public AxialProjectionForm ShowMip()
        {
            Call(Form, "pbProjection_Click", null, EventArgs.Empty);
            return Mip;
        }

        public T Get<T>(string field) => Get<T>(Form, field);

        public void Dispose()
        {
            Mip?.Dispose();
            Form.Dispose();
        }

        /// <summary>
        /// Reaches private fields too. A misspelt name gives a NullReferenceException, since
        /// GetField returns null.
        /// </summary>
        public static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, Members).GetValue(owner);

        public static void Call(object owner, string method, params object[] args) =>
            owner.GetType().GetMethod(method, Members).Invoke(owner, args);

        /// <summary>
        /// Depth first, each control before its children.
        /// </summary>
        public static IEnumerable<T> Controls<T>(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls<Control>(c))).OfType<T>();

        // Runs open; the modal dialog that it shows is handed to answer, from a timer of its message loop,
        // once the dialog is ready and holding the lock that it takes to close (see ClosingLock).
        public static void WithDialog(Action<Form> answer, Action open)
        {
            // Ticks run on the message loop that the modal dialog keeps running while open blocks.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                object closingLock = dialog == null ? null : ClosingLock(dialog);
                // Not ready yet: the next tick tries again.
                if (closingLock == null || !Monitor.TryEnter(closingLock))
                    return;
                try
                {
                    // Stopped before answer, so no tick comes in again while answer runs.
                    timer.Stop();
                    answer(dialog);
                }
                finally { Monitor.Exit(closingLock); }
            };
            timer.Start();
            // Disposing in finally stops the timer even when open shows no dialog or throws.
            try { open(); }
            finally { timer.Dispose(); }
        }

        // Mono's file dialog reads its folder on a thread, then makes thumbnails of its pictures on another,
        // which holds a lock while the dialog redraws each one; closing, the dialog takes that lock, so closed
        // while the thread holds it, it never returns. Held by the answer instead, the closing stops the thread
        // at its next picture. Null until the folder is read and shown; another dialog gets a lock of its own.
        static object ClosingLock(Form dialog)
        {
            ListView files = Controls<ListView>(dialog).FirstOrDefault(view => view.GetType().Name == "MWFFileView");
            // A dialog without a file view gets a fresh object, which TryEnter always takes.
            if (files == null)
                return new object();
            object thumbnails = Get<object>(files, "thumbCreator");
            // A live worker means the folder is still being read.
            if (thumbnails == null || Get<Thread>(Get<object>(files, "vfs"), "worker").IsAlive)
                return null;
            return Get<object>(thumbnails, "lockobject");
        }

        // Runs open and accepts its file dialog with fileName.
        public static void WithFile(string fileName, Action open) => WithDialog(dialog =>
        {
            // The file name box is the only editable combo box.
            Controls<ComboBox>(dialog).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
            // Both the open dialog and the save dialog are accepted this way.
            Controls<Button>(dialog).First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }, open);

        public static string TempName() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    }
}
