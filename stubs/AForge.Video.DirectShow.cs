// Stand-in for the AForge.NET DirectShow library (namespaces AForge.Video.DirectShow and
// AForge.Video.DirectShow.Internals). There is no DirectShow and no camera on these machines:
// the machine's devices are two stand-in cameras, each with the modes 320x240, 640x480 and
// 1280x720 at 30 fps, one video compressor whose moniker ends in \xvid, and no microphone. A
// started camera delivers a new 24-bit picture at its mode's size and rate on its own thread: a
// background in the camera's own colour with a white bar in its lower half that moves with the
// frame number.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public static class Clsid
    {
        public static readonly Guid FilterGraph = new Guid("E436EBB3-524F-11CE-9F53-0020AF0BA770");
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
        public static readonly Guid AudioInputDevice = new Guid("33D9A762-90C8-11D0-BD43-00A0C911CE86");
        public static readonly Guid VideoCompressorCategory = new Guid("33D9A760-90C8-11D0-BD43-00A0C911CE86");
    }

    /// <summary>
    /// The devices of one category, ordered by name
    /// </summary>
    public class FilterInfoCollection : CollectionBase
    {
        internal static readonly string[] Cameras = { @"@device:pnp:\\?\stub#camera#0", @"@device:pnp:\\?\stub#camera#1" };
        private static readonly string[] Compressors = { @"@device:cm:{33D9A760-90C8-11D0-BD43-00A0C911CE86}\xvid" };

        public FilterInfoCollection(Guid category)
        {
            string[] monikers = category == FilterCategory.VideoInputDevice ? Cameras
                : category == FilterCategory.VideoCompressorCategory ? Compressors : new string[0];
            foreach (string moniker in monikers)
                InnerList.Add(new FilterInfo(moniker));
            InnerList.Sort();
        }

        public FilterInfo this[int index]
        {
            get { return (FilterInfo)InnerList[index]; }
        }
    }

    public class VideoCapabilities
    {
        public readonly Size FrameSize;
        public readonly int FrameRate;

        internal VideoCapabilities(int width, int height, int frameRate)
        {
            FrameSize = new Size(width, height);
            FrameRate = frameRate;
        }
    }

    public class VideoCaptureDevice
    {
        private static readonly Color[] colors = { Color.FromArgb(30, 80, 170), Color.FromArgb(40, 150, 60) };

        private int camera;
        private Thread thread;
        private volatile bool stop;

        public VideoCapabilities VideoResolution;

        public event NewFrameEventHandler NewFrame;

        public VideoCaptureDevice(string deviceMoniker)
        {
            camera = Array.IndexOf(FilterInfoCollection.Cameras, deviceMoniker);
        }

        /// <summary>
        /// The modes of the camera, null for a moniker that names no camera
        /// </summary>
        public VideoCapabilities[] VideoCapabilities
        {
            get
            {
                if (camera < 0)
                    return null;
                return new VideoCapabilities[] { new VideoCapabilities(320, 240, 30),
                    new VideoCapabilities(640, 480, 30), new VideoCapabilities(1280, 720, 30) };
            }
        }

        public void Start()
        {
            stop = false;
            thread = new Thread(WorkerThread);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            stop = true;
            thread.Join();
        }

        private void WorkerThread()
        {
            Size size = VideoResolution.FrameSize;
            for (int frame = 0; !stop; frame++)
            {
                using (Bitmap b = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.Clear(colors[camera]);
                        g.FillRectangle(Brushes.White, frame * 8 % size.Width, size.Height / 2, size.Width / 16, size.Height / 2);
                    }
                    if (NewFrame != null)
                        NewFrame(this, new NewFrameEventArgs(b));
                }
                Thread.Sleep(1000 / VideoResolution.FrameRate);
            }
        }
    }
}

namespace AForge.Video.DirectShow.Internals
{
    internal static class Win32
    {
        // there is no OLE here: both calls fail with E_NOTIMPL
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        public static unsafe void memcpy(byte* dst, byte* src, int count)
        {
            Buffer.MemoryCopy(src, dst, count, count);
        }

        public static int CreateBindCtx(int reserved, out IBindCtx ppbc)
        {
            ppbc = null;
            return E_NOTIMPL;
        }

        public static int MkParseDisplayName(IBindCtx pbc, string szUserName, ref int pchEaten, out IMoniker ppmk)
        {
            ppmk = null;
            return E_NOTIMPL;
        }
    }
}
