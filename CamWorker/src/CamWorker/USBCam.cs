using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using Microsoft.DirectX.DirectDraw;

using AForge.Video;
using AForge.Video.DirectShow;
using AForge.Video.DirectShow.Internals;

namespace CamWorker
{
    /// <summary>
    /// Работающая камера: последний кадр в буфере для миксера и поверхность для вывода одной камеры
    /// </summary>
    public class USBCam
    {
        /// <summary>
        /// камера рисуется в миксере
        /// </summary>
        public bool ToMixer;
        /// <summary>
        /// место в миксере
        /// </summary>
        public Rectangle mixerrect;
        /// <summary>
        /// кадр целиком
        /// </summary>
        public Rectangle outrect;
        /// <summary>
        /// последний кадр, 24 бита, строки снизу вверх
        /// </summary>
        public IntPtr buf;
        /// <summary>
        /// поверхность для вывода одной камеры
        /// </summary>
        public Surface surf;

        private VideoSourceInfo info;
        private VideoCaptureDevice dev;

        public USBCam(VideoSourceInfo vs, Device device, int fr, VideoWorker worker)
        {
            info = vs;
            ToMixer = vs.mixeruse;
            Size s = vs.currentvc.FrameSize;
            mixerrect = new Rectangle(vs.Pos, s);
            outrect = new Rectangle(new Point(0, 0), s);
            buf = Marshal.AllocHGlobal(s.Width * 3 * s.Height);
            using (Bitmap b = new Bitmap(s.Width, s.Height, PixelFormat.Format24bppRgb))
                surf = new Surface(b, new SurfaceDescription(), device);
        }

        /// <summary>
        /// Запуск захвата
        /// </summary>
        public void Start()
        {
            dev = new VideoCaptureDevice(info.Moniker);
            dev.VideoResolution = info.currentvc;
            dev.NewFrame += NewFrame;
            dev.Start();
        }

        /// <summary>
        /// Копирование кадра в буфер, строки снизу вверх
        /// </summary>
        private unsafe void NewFrame(object sender, NewFrameEventArgs e)
        {
            int w = outrect.Width * 3;
            int h = outrect.Height;
            BitmapData data = e.Frame.LockBits(outrect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte* src = (byte*)data.Scan0.ToPointer();
            byte* dst = (byte*)buf.ToPointer() + w * (h - 1);
            for (int i = 0; i < h; i++)
            {
                Win32.memcpy(dst, src, w);
                src += data.Stride;
                dst -= w;
            }
            e.Frame.UnlockBits(data);
        }

        public void Dispose()
        {
            if (dev != null)
                dev.Stop();
            surf.Dispose();
            Marshal.FreeHGlobal(buf);
        }
    }
}
