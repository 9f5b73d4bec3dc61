using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using AForge.Video.DirectShow;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CamWorker.Tests
{
    /// <summary>
    /// A worker as a program joins it: a shown form with a panel, settings in a temporary INI whose
    /// SavePath names a temporary folder, and a low MemoryUsePersent
    /// </summary>
    class Rig : IDisposable
    {
        public static readonly string Cam0 = new FilterInfoCollection(FilterCategory.VideoInputDevice)[0].MonikerString;
        public static readonly string Cam1 = new FilterInfoCollection(FilterCategory.VideoInputDevice)[1].MonikerString;

        public string Dir = Path.Combine(Path.GetTempPath(), "camworker-" + Guid.NewGuid().ToString("N"));
        public string Ini;
        public Form Form = new Form();
        public Panel Panel = new Panel();
        public VideoWorker Worker;

        public Rig(params string[] settings)
        {
            Directory.CreateDirectory(Dir);
            Ini = Path.Combine(Dir, "test.ini");
            File.WriteAllLines(Ini, new[] { "[Cam]", "SavePath=" + Dir, "MemoryUsePersent=1" }.Concat(settings));
            Panel.SetBounds(0, 0, 320, 240);
            Form.ClientSize = Panel.Size;
            Form.Controls.Add(Panel);
            Form.Show();
        }

        public VideoWorker Start()
        {
            Worker = new VideoWorker(new Configurer(Ini), Panel, "Cam", new GPSWorker("COM1"));
            Worker.SetRect(Panel.RectangleToScreen(Panel.ClientRectangle));
            // clips are named by the time the mixer reads at its first ticks
            Pump(500);
            return Worker;
        }

        public string Setting(string key)
        {
            return new Configurer(Ini).ReadConfigStr("Cam", key);
        }

        public Clip Record(int ms)
        {
            Worker.StartWrite();
            Pump(ms);
            Worker.StopWriteWait();
            return new Clip(Assert.Single(Worker.GetVideoFiles()).FullName);
        }

        /// <summary>
        /// The colour on the screen at a share of the panel's width and height
        /// </summary>
        public Color Screen(double fx, double fy)
        {
            Point p = Panel.PointToScreen(new Point((int)(Panel.Width * fx), (int)(Panel.Height * fy)));
            using (Bitmap b = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.CopyFromScreen(p, Point.Empty, new Size(1, 1));
                return b.GetPixel(0, 0);
            }
        }

        public static void Pump(int ms)
        {
            Stopwatch w = Stopwatch.StartNew();
            while (w.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        public void ShutDown()
        {
            Worker.ShutDown();
            Worker = null;
        }

        public void Dispose()
        {
            if (Worker != null)
                Worker.ShutDown();
            Form.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// A recorded clip: size and frame count from the main header, frames from the movi list
    /// </summary>
    class Clip
    {
        public int Width, Height, TotalFrames;
        public bool Indexed;
        public List<int> Frames = new List<int>();
        private byte[] b;

        public Clip(string path)
        {
            b = File.ReadAllBytes(path);
            TotalFrames = BitConverter.ToInt32(b, 48);
            Width = BitConverter.ToInt32(b, 64);
            Height = BitConverter.ToInt32(b, 68);
            for (int p = 12; p + 8 <= b.Length; p += 8 + BitConverter.ToInt32(b, p + 4))
            {
                Indexed |= Fourcc(p) == "idx1";
                if (Fourcc(p) == "LIST" && Fourcc(p + 8) == "movi")
                    for (int q = p + 12; q < p + 8 + BitConverter.ToInt32(b, p + 4); q += 8 + BitConverter.ToInt32(b, q + 4))
                        if (Fourcc(q) == "00db")
                            Frames.Add(q + 8);
            }
        }

        private string Fourcc(int p)
        {
            return Encoding.ASCII.GetString(b, p, 4);
        }

        /// <summary>
        /// A pixel of a frame, y from the top of the picture (the DIB rows are stored bottom-up)
        /// </summary>
        public Color Pixel(int frame, int x, int y)
        {
            int o = Frames[frame] + (Height - 1 - y) * ((Width * 3 + 3) & ~3) + x * 3;
            return Color.FromArgb(b[o + 2], b[o + 1], b[o]);
        }
    }
}
