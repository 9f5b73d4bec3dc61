/*
 * Captures audio from a DirectShow device and hands it out in frame-sized slices. The constructor
 * builds a capture graph in which the device filter feeds a sample grabber, and forces mono 16-bit
 * PCM at the given sample rate. Each block the grabber delivers reaches NewData through
 * Grabber.BufferCB and is copied into an unmanaged buffer; Buffer then reads one frame per call
 * from that buffer. Start, Stop and SetFrameRate do nothing until the constructor has finished and
 * set ready. NewData and Buffer share intBuffer, len and fc under a lock on the instance.
 */
using System;
using System.Runtime.InteropServices;
using DSInterface;
using Clsid = AForge.Video.DirectShow.Clsid;
using FilterInfo = AForge.Video.DirectShow.FilterInfo;
using Win32 = AForge.Video.DirectShow.Internals.Win32;

namespace CamWorker
{
    public class AudioSource
    {
        internal IFilterGraph2 pGraph;
        internal ICaptureGraphBuilder2 pCGraph;
        internal IMediaControl pMediaControl;
        internal IMediaEventEx pMediaEvent;
        internal IBasicAudio pBasicAudio;

        private IBaseFilter pFilter;
        private ISampleGrabber sampleGrabber;

        internal bool m_bDisposed;

        private Grabber gr;

        public bool ready;
        /// <summary>
        /// Frames per second: SetFrameRate uses it to size a frame, and NewData uses it to compute
        /// framesoffset.
        /// </summary>
        private int fr;
        /// <summary>
        /// Read offset into intBuffer. NewData resets it to 0, and each Buffer call advances it by
        /// the bytes it copied.
        /// </summary>
        private int fc;
        private int rate;
        /// <summary>
        /// Bytes per frame, always even because each mono 16-bit sample takes two bytes.
        /// </summary>
        public int framesize;
        public int framesoffset;

        /// <summary>
        /// Native copy of the latest block: size is its capacity and len is how many bytes are
        /// valid.
        /// </summary>
        private IntPtr intBuffer;
        private int size = 100000;
        private int len;

        public FilterState State
        {
            get
            {
                FilterState fs = FilterState.Stopped;
                if (pMediaControl == null)
                    return fs;

                // GetState is called with a zero timeout, and any negative HRESULT is reported as
                // Stopped.
                if (pMediaControl.GetState(0, ref fs) < 0) // Get the state
                    return FilterState.Stopped;

                return fs;
            }
        }

        public int Volume
        {
            set
            {
                if (pBasicAudio == null)
                    return;
                pBasicAudio.put_Volume(value);
            }
            get
            {
                int vol = 0;
                if (pBasicAudio == null)
                    return vol;
                if (pBasicAudio.get_Volume(ref vol) < 0) // Get the volume
                    return 0;
                return vol;
            }
        }

        /// <summary>
        /// The graph is stopped even when the object is already disposed; the COM references are
        /// released only before disposal. Each field is nulled after release, so a later call skips
        /// it.
        /// </summary>
        private void InternalFinalize()
        {
            if (pMediaControl != null)
            {
                pMediaControl.Stop();
            }

            if ((this == null) || (m_bDisposed))
                return;

            if (sampleGrabber != null)
            {
                Marshal.ReleaseComObject(sampleGrabber); sampleGrabber = null;
            }

            if (pBasicAudio != null)
            {
                Marshal.ReleaseComObject(pBasicAudio); pBasicAudio = null;
            }
            if (pGraph != null)
            {
                Marshal.ReleaseComObject(pGraph); pGraph = null;
            }
            if (pFilter != null)
            {
                Marshal.ReleaseComObject(pFilter); pFilter = null;
            }
            if (pCGraph != null)
            {
                Marshal.ReleaseComObject(pCGraph); pCGraph = null;
            }
            if (pMediaControl != null)
            {
                Marshal.ReleaseComObject(pMediaControl); pMediaControl = null;
            }

            if (pMediaEvent != null)
            {
                Marshal.ReleaseComObject(pMediaEvent); pMediaEvent = null;
            }
        }

        public void ShutDown()
        {
            InternalFinalize();
            // Besides releasing the graph, ShutDown frees the native buffer that the constructor
            // allocated.
            if (intBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(intBuffer);
                intBuffer = IntPtr.Zero;
            }
        }

        public unsafe void Buffer(IntPtr p)
        {
            // p must have room for framesize bytes. Each call moves fc on by one frame's worth,
            // as far as the delivered block holds; the rest of the frame is silence.
            lock (this)
            {
                // Example: with framesize 3528, len 7000 and fc 6400, n = min(3528, 600) = 600.
                // The remaining 2928 bytes are zeroed and fc becomes 7000. Later calls copy
                // nothing and yield full silence until NewData delivers another block.
                int n = Math.Max(0, Math.Min(framesize, len - fc));
                Win32.memcpy((byte*)p, (byte*)intBuffer + fc, n);
                for (int i = n; i < framesize; i++)
                    ((byte*)p)[i] = 0;
                fc += n;
            }
        }

        public void SetFrameRate(int fr)
        {
            if (!ready)
                return;

            this.fr = fr;
            // Example: rate 44100 and fr 25 give 44100 / 25 = 1764 samples by integer division,
            // times 2 = 3528 bytes. fr must be non-zero.
            framesize = rate / fr * 2;

            if (framesize % 2 != 0)
                framesize --;
        }

        /// <summary>
        /// Every failing step calls InternalFinalize and returns early with ready still false,
        /// which leaves the object inert but not in error.
        /// </summary>
        public AudioSource(string dev, int fr, int aspeed)
        {
            Int32 hr = 0;

            rate = aspeed;

            gr = new Grabber(this);

            Type comtype;
            object comobj;

            // get ICaptureGraphBuilder2
            comtype = Type.GetTypeFromCLSID(new Guid("BF87B6E1-8C27-11d0-B3F0-00AA003761C5"));
            comobj = Activator.CreateInstance(comtype);
            pCGraph = (ICaptureGraphBuilder2) comobj;

            if (pCGraph == null)
            {
                InternalFinalize();
                return;
            }

            // get IFilterGraph2
            comtype = Type.GetTypeFromCLSID(Clsid.FilterGraph);
            comobj = Activator.CreateInstance(comtype);
            pGraph = (IFilterGraph2)comobj;


            // link the two
            pCGraph.SetFiltergraph((IGraphBuilder)pGraph);

            object source = null;

            try
            {
                source = FilterInfo.CreateFilter(dev);
            }
            catch
            {
                InternalFinalize();
                return;
            }

            pFilter = (IBaseFilter)source;

            hr = pGraph.AddFilter(pFilter, "source");

            if (hr < 0)
            {
                // error
                InternalFinalize();
                return;
            }

            // create sample grabber system filter
            comtype = Type.GetTypeFromCLSID(new Guid("C1F400A0-3F08-11d3-9F0B-006008039E37"));
            comobj = Activator.CreateInstance(comtype);

            sampleGrabber = (ISampleGrabber)comobj;

            IBaseFilter pGrabber = (IBaseFilter)comobj;

            hr = pGraph.AddFilter(pGrabber, "grabber");

            if (hr < 0)
            {
                // error
                InternalFinalize();
                return;
            }

            // set media type
            object o = null;

            // Looks up the IAMStreamConfig interface on the filter's audio capture pin, which is
            // used to change the capture format.
            hr = pCGraph.FindInterface((DsGuid) PinCategory.Capture, (DsGuid) MediaType.Audio, pFilter,
                        typeof(IAMStreamConfig).GUID, ref o);

            if (hr < 0)
            {
                InternalFinalize();
                return;
            }

            IAMStreamConfig audioStreamConfig = o as IAMStreamConfig;
            AMMediaType amt = new AMMediaType();

            audioStreamConfig.GetFormat(ref amt);

            AForge.Video.VFW.Win32.WAVEFORMATEX wex = new AForge.Video.VFW.Win32.WAVEFORMATEX();

            // The device's current format is copied first, so fields not set below keep the
            // device's values.
            Marshal.PtrToStructure(amt.formatPtr, wex);

            wex.nChannels = 1;
            wex.nSamplesPerSec = aspeed;
            wex.wBitsPerSample = 16;
            // For 16 bits and one channel, nBlockAlign = 16 * 1 / 8 = 2 and nAvgBytesPerSec =
            // aspeed * 2; for example, 44100 gives 88200.
            wex.nBlockAlign = (short) (wex.wBitsPerSample * wex.nChannels / 8);
            wex.nAvgBytesPerSec = wex.nSamplesPerSec * wex.nBlockAlign;

            Marshal.StructureToPtr(wex, amt.formatPtr, false);

            hr = audioStreamConfig.SetFormat(amt);
            // GetFormat allocated the format block; it is freed once the format is set.
            Marshal.FreeCoTaskMem(amt.formatPtr);

            if (hr < 0)
            {
                InternalFinalize();
                return;
            }

            // The grabber keeps no copy of each sample and keeps delivering after the first one.
            // Callback mode 1 selects BufferCB rather than SampleCB.
            hr = sampleGrabber.SetBufferSamples(false);
            hr = sampleGrabber.SetOneShot(false);
            hr = sampleGrabber.SetCallback(gr , 1);

            Marshal.ReleaseComObject(audioStreamConfig);

            // Connects the device's audio capture pin to the sample grabber, which is given as the
            // sink.
            hr = pCGraph.RenderStream((DsGuid) PinCategory.Capture, (DsGuid) MediaType.Audio, pFilter, null, pGrabber);

            if (hr < 0)
            {
                InternalFinalize();
                return;
            }

            pMediaControl = (IMediaControl) pGraph;

            // Starts at 100000 bytes; NewData grows it when a larger block arrives.
            intBuffer = Marshal.AllocHGlobal(size);

            // ready must be set first, because SetFrameRate returns at once while it is false.
            ready = true;

            SetFrameRate(fr);
        }

        public void Start()
        {
            if (!ready)
                return;

            pMediaControl.Run();
        }

        public void Stop()
        {
            if (!ready)
                return;

            pMediaControl.Stop();
        }

        public void Dispose()
        {
            if ((this != null) && (!m_bDisposed))
            {
                // The m_bDisposed flag keeps a second Dispose from running the release again.
                GC.SuppressFinalize(this);
                InternalFinalize();
                m_bDisposed = true;
            }
        }

        public unsafe void NewData(IntPtr buffer, int bufferLen)
        {
            // Each block overwrites intBuffer from its start, growing it first when the block is
            // larger. Resetting fc makes the next Buffer call read from the first byte of this
            // block.
            lock (this)
            {
                if (bufferLen > size)
                    intBuffer = Marshal.ReAllocHGlobal(intBuffer, (IntPtr)(size = bufferLen));
                Win32.memcpy((byte*)intBuffer, (byte*)buffer, bufferLen);
                len = bufferLen;
                fc = 0;
            }

            // Computed outside the lock. Example: rate 44100, fr 25 and bufferLen 88200 give
            // 1102500 / 88200 = 12 by integer division, then / 2 = 6.
            framesoffset = rate * fr / bufferLen / 2;
        }
    }

    class Grabber : ISampleGrabberCB
    {
        private AudioSource parent;
        public Grabber(AudioSource parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// The sample grabber calls this for each delivered block, because the constructor chose
        /// callback mode 1. Returning 0 reports success.
        /// </summary>
        public int BufferCB(double sampleTime, IntPtr buffer, int bufferLen)
        {
            parent.NewData(buffer, bufferLen);
            return 0;
        }

        /// <summary>
        /// Not called in mode 1; it only satisfies the interface.
        /// </summary>
        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            return 0;
        }
    }
}
