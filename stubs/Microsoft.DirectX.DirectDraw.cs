// Stand-in for Managed DirectX DirectDraw (namespace Microsoft.DirectX.DirectDraw). There is no
// DirectDraw on these machines: off-screen surfaces hold 32-bit pixels in memory, and the primary
// surface's Draw paints the source rectangle, opaque and scaled, into the destination rectangle,
// taken as screen coordinates, on the clipper's window through that window's own UI thread. It
// does nothing while the window has no handle.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectDraw
{
    public enum CooperativeLevelFlags
    {
        Normal = 8
    }

    public enum LockFlags
    {
        WriteOnly = 0x20000
    }

    public enum DrawFlags
    {
        Default = 0
    }

    public class Device : IDisposable
    {
        public void SetCooperativeLevel(Control window, CooperativeLevelFlags flags)
        {
        }

        /// <summary>
        /// Surfaces in memory are never lost, so there is nothing to restore
        /// </summary>
        public void RestoreAllSurfaces()
        {
        }

        public void Dispose()
        {
        }
    }

    public class SurfaceCaps
    {
        public bool PrimarySurface;
    }

    public class SurfaceDescription
    {
        public SurfaceCaps SurfaceCaps = new SurfaceCaps();

        public void Clear()
        {
            SurfaceCaps = new SurfaceCaps();
        }
    }

    public class Clipper
    {
        public Control Window;

        public Clipper(Device device)
        {
        }
    }

    public unsafe class GraphicsStream
    {
        public void* InternalDataPointer;
    }

    public class LockedData
    {
        public int Pitch;
        public GraphicsStream Data = new GraphicsStream();
    }

    public class Surface : IDisposable
    {
        private Bitmap bitmap;
        private BitmapData locked;
        // the newest picture waiting for the window's UI thread
        private Bitmap pending;

        public Clipper Clipper;

        /// <summary>
        /// The primary surface: the screen
        /// </summary>
        public Surface(SurfaceDescription description, Device device)
        {
        }

        /// <summary>
        /// An off-screen surface holding the picture of the bitmap
        /// </summary>
        public Surface(Bitmap image, SurfaceDescription description, Device device)
        {
            bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppRgb);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.DrawImageUnscaled(image, 0, 0);
        }

        public unsafe LockedData Lock(Rectangle rect, LockFlags flags)
        {
            locked = bitmap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            LockedData data = new LockedData();
            data.Pitch = locked.Stride;
            data.Data.InternalDataPointer = (void*)locked.Scan0;
            return data;
        }

        public void Unlock(Rectangle rect)
        {
            bitmap.UnlockBits(locked);
        }

        public void Draw(Rectangle destination, Surface source, Rectangle sourceRectangle, DrawFlags flags)
        {
            Control window = Clipper.Window;
            if (!window.IsHandleCreated)
                return;
            Bitmap picture = source.bitmap.Clone(sourceRectangle, PixelFormat.Format32bppRgb);
            Bitmap old = Interlocked.Exchange(ref pending, picture);
            if (old != null)
            {
                // a paint is already waiting and takes the newest picture
                old.Dispose();
                return;
            }
            window.BeginInvoke((MethodInvoker)delegate
            {
                Bitmap b = Interlocked.Exchange(ref pending, null);
                using (Graphics g = window.CreateGraphics())
                    g.DrawImage(b, window.RectangleToClient(destination));
                b.Dispose();
            });
        }

        public void Dispose()
        {
            if (bitmap != null)
                bitmap.Dispose();
        }
    }
}
