/*
 * Captures from up to four DirectShow cameras, pastes their frames into one 24-bit composite,
 * stamps a time and GPS panel on it, shows it through DirectDraw and records it into a rolling
 * series of AVI files. Init runs once from the constructor: it reads the settings for this
 * instance, picks the cams, sizes the composite from the cams' mixer rectangles, allocates a pool
 * of unmanaged frame buffers, chooses a codec, and starts three threads and a multimedia timer.
 * Each timer tick sets workevt and avievt. Run then composes the frame, wakes UpdateScreen through
 * updevt and, while recording, hands its buffer to the used queue, which WriterAVI drains into the
 * file. Buffers move between the pool, Run and the writer only under a lock on usedbuf, and
 * ShutDown waits for the file to close before it stops the threads and frees the memory.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

using Microsoft.DirectX.DirectDraw;

using AForge.Video.DirectShow;
using AForge.Video.DirectShow.Internals;
using AForge.Video.VFW;
using Win32 = AForge.Video.DirectShow.Internals.Win32;

namespace CamWorker
{
    /// <summary>
    /// Видеоработник для записи с нескольких камер в единый файл
    /// </summary>
    public class VideoWorker
    {
        /// <summary>
        /// ширина панели времени и гпс
        /// </summary>
        const int planew=200;
        /// <summary>
        /// высота без гпс
        /// </summary>
        const int planeh1 = 17;
        /// <summary>
        /// высота при использовании гпс
        /// </summary>
        const int planeh2 = 31;


        //устройства
        public FilterInfoCollection videoDevices;
        /// <summary>
        /// Compressors are enumerated so that Init can match the configured codec by the
        /// four-character code at the end of each moniker.
        /// </summary>
        public FilterInfoCollection videocodecs;
        /// <summary>
        /// If this list is empty, Init turns sound recording off and clears WriteAudio in the
        /// config.
        /// </summary>
        public FilterInfoCollection audiodevices;

        //все найденные камеры
        public List<VideoSourceInfo> cams = new List<VideoSourceInfo>();
        //используемые камеры
        public List<VideoSourceInfo> usedcams = new List<VideoSourceInfo>();
        /// <summary>
        /// Holds one started USBCam per entry of usedcams, in the same order, so the Output setting
        /// and SetMixer address a cam by its index here.
        /// </summary>
        public List<USBCam> usbcams;//пользуемые камеры

        /// <summary>
        /// Replaced by a new writer on every CreateAVI call, and disposed by the writer thread on
        /// rollover, on a rate drop and on stop.
        /// </summary>
        private AVIWriter currentAvi = new AVIWriter();

        //запись звука
        public AudioSource mfone;

        System.Drawing.Font framefont = new System.Drawing.Font("Arial", 8, FontStyle.Bold);
        SolidBrush recb = new SolidBrush(Color.Red);
        /// <summary>
        /// Four-character code passed to AVIWriter; Init replaces it with the configured code, then
        /// "xvid", then the first compressor that has a code.
        /// </summary>
        public String codec = "xvid";

        //основное
        private Device device;
        /// <summary>
        /// The control that DirectDraw draws into; the primary surface's clipper is bound to it,
        /// and its location and size give the initial primaryrect.
        /// </summary>
        private Control view;
        SurfaceDescription description = new SurfaceDescription();
        /// <summary>
        /// The primary surface is the screen. The mixer surface has the composite's size and is the
        /// display source when no single cam is chosen.
        /// </summary>
        private Surface primary;
        private Surface mixer;

        //вывод на экран
        Surface outsurf;

        /// <summary>
        /// primaryrect is the blit target on the primary surface; mixerrect is the composite's size
        /// and the AVI frame size; trect covers the text panel; outrect is the region of outsurf
        /// that is copied and shown.
        /// </summary>
        private Rectangle primaryrect;
        private Rectangle mixerrect;
        private Rectangle trect;
        private Rectangle outrect;

        /// <summary>
        /// потоки: в важной записи и видео и менее важный таймер
        /// </summary>
        private Thread thwork;
        /// <summary>
        /// workevt wakes Run and avievt wakes the writer, and the timer sets both. updevt is set by
        /// Run for the screen thread, and avistop is set by the writer once a file is closed after
        /// a stop.
        /// </summary>
        private Thread thwrite;
        private Thread thupd;
        private ManualResetEvent workevt;
        private ManualResetEvent avievt;
        private ManualResetEvent updevt;
        private ManualResetEvent avistop;

        /// <summary>
        /// Off-screen panel, planew by planeh2 pixels. Run redraws it every frame and copies its
        /// top rows into the composite.
        /// </summary>
        Bitmap texts;
        Graphics gtxt;

        /// <summary>
        /// Fires WriterTimer every 1000/fr milliseconds. The writer restarts it with a new period
        /// whenever fr changes.
        /// </summary>
        MMTimer avitimer;

        Brush backb = new SolidBrush(Color.White);

        /// <summary>
        /// The composite that Run is filling now. Each time a frame is queued for writing, it is
        /// swapped with a buffer from the pool, so each pointer is owned by one place at a time.
        /// </summary>
        public IntPtr buffer;//буфер для скриншота
        /// <summary>
        /// Sound buffer filled alongside the frame when sound is on, and swapped with the audio
        /// pool the same way as buffer.
        /// </summary>
        public IntPtr abuffer;//буфер для звука
        /// <summary>
        /// Source for the screen copy: the composite itself when showing the mixer, otherwise the
        /// chosen cam's own buffer.
        /// </summary>
        public IntPtr updbuf;//буфер для рисования

        /// <summary>
        /// unusedbuf is the free pool and usedbuf holds frames waiting for the writer; both start
        /// with bufqlen buffers in total.
        /// </summary>
        private Queue<IntPtr> usedbuf = new Queue<IntPtr>();
        private Queue<IntPtr> unusedbuf = new Queue<IntPtr>();
        
        /// <summary>
        /// Same pooling for sound buffers. Both queues are also guarded by the lock on usedbuf.
        /// </summary>
        private Queue<IntPtr> usedabuf = new Queue<IntPtr>();
        private Queue<IntPtr> unusedabuf = new Queue<IntPtr>();


        /// <summary>
        /// Video frames held back by the writer so that each one is written after
        /// mfone.framesoffset later frames have arrived, which shifts video against sound.
        /// </summary>
        private Queue<IntPtr> tempvbuf = new Queue<IntPtr>();

        /// <summary>
        /// fr is the current frame rate and may be lowered under load. frames is the file length
        /// limit in frames. dur is the clip length in minutes. clipmaxsize is the folder limit
        /// compared against a total in units of 2^20 bytes.
        /// </summary>
        private int fr = 15;
        private int frames = 1;
        private int Quality = 50;
        private int dur = 10;
        private int clipmaxsize = 30000;
        /// <summary>
        /// fc counts every timer tick seen by Run and is shown when ShowFrames is on. bufqlen is
        /// the pool size. dropc counts consecutive written frames with fewer than 5 free buffers.
        /// </summary>
        private int fc = 0;
        private int bufqlen = 50;
        private int dropc = 0;
        private int currentfps = 0;
        /// <summary>
        /// Sound sample rate. It is 0 when sound is off, and that 0 also opens files without a
        /// sound stream.
        /// </summary>
        private int aspeed = 0;

        /// <summary>
        /// needwrite is the request to record. aviopened stays true until the writer has actually
        /// closed the file, so a stop is complete only when both are false.
        /// </summary>
        private bool needwrite = false;
        private bool aviopened = false;

        string avipath = "";
        /// <summary>
        /// When false, Run skips composing unless it is recording, and UpdateScreen does not draw.
        /// </summary>
        public bool NeedUpdate = true;
        /// <summary>
        /// True while a single cam, not the composite, is shown. Run then leaves updbuf pointing at
        /// that cam's buffer.
        /// </summary>
        private bool customoutput = false;

        /// <summary>
        /// Handshake between SetMixer and UpdateScreen used to swap the display source between two
        /// copies.
        /// </summary>
        bool switchoutput=false, screenbusy=false;

        /// <summary>
        /// False when there is no camera, no writable folder or no codec. SetMixer then does
        /// nothing.
        /// </summary>
        public bool isactivecam = false;

        /// <summary>
        /// Date and time text that Run shows in the panel and that CreateAVI uses to name each
        /// file.
        /// </summary>
        private string cdt = "";
        private string Name;

        private bool useGPS = false;
        private bool showframes = false;
        private bool showqueue = false;
        private bool showrec = false;
        private bool showspeed = false;

        private GPSWorker gps;

        /// <summary>
        /// допустимые частоты кадров при понижении
        /// </summary>
        private int[] freqs = new int[] { 1, 5, 10, 15, 20, 24, 25, 30 };

        private string gpsstring = "";
        private string gpsstring1 = "";
        private string gpsstring2 = "";
        private string gpsstring3 = "";

        //использвание звука
        private bool useaudio = false;

        public Configurer cfg;

        /// <summary>
        /// конструктор всего
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="v">полотно для отрисовки</param>
        public VideoWorker(Configurer _cfg, Control v,string _Name,GPSWorker gps_)
        {
            // Init runs here, so camera startup, buffer allocation, the threads and the timer all
            // begin during construction.
            Name = _Name;
            cfg = _cfg;
            view = v;
            gps = gps_;
            Init();
        }

        public void ScreenRestart()
        {
            // Restores every surface of the DirectDraw device after they have been lost.
            device.RestoreAllSurfaces();
        }

        /// <summary>
        /// Установка разрешения камере из конфига
        /// </summary>
        /// <param name="item"></param>
        /// <param name="res"></param>
        private void SetRes(VideoSourceInfo item, string res)
        {
            // Matches the configured string against each capability formatted by
            // GetVideoCapabilities. When nothing matches, currentvc keeps its previous value.
            foreach(VideoCapabilities c in item.VideoCapabilities)
            {
                if(GetVideoCapabilities(c)==res)
                {
                    item.currentvc = c;
                    return;
                }
            }
        }
        /// <summary>
        /// Получение строки из разрешения видео
        /// </summary>
        /// <param name="vc"></param>
        /// <returns></returns>
        public string GetVideoCapabilities(VideoCapabilities vc)
        {
            // For example, a 640 by 480 capability at 30 fps gives "640X480X30", the form stored
            // under the MonikerNRes keys.
            return vc.FrameSize.Width.ToString() + "X" + vc.FrameSize.Height.ToString() + "X"
                + vc.FrameRate.ToString();
        }

        /// <summary>
        /// Поиск камеры с номером k и проверка в конфиге на то, что она есть
        /// </summary>
        /// <param name="k"></param>
        /// <returns></returns>
        public VideoSourceInfo FindFreeCam(int k)
        {
            // Slot k uses the keys MonikerK, MonikerKRes, MonikerKPos and MonikerKUse. The first
            // unused found cam with the stored moniker is configured from them, and if none
            // matches the result is null.
            string c = "Moniker" + k.ToString();
            string mon=cfg.ReadConfigStr(Name, c);
            foreach (VideoSourceInfo item in cams)
            {
                if (item.Moniker == mon && item.used==false)
                {
                    mon = cfg.ReadConfigStr(Name, c + "Res");
                    SetRes(item, mon);
                    mon = cfg.ReadConfigStr(Name, c + "Pos");
                    if(mon!="")
                    {
                        // The position is stored as "x;y", the same form that WriteUsedCamConfig
                        // writes.
                        string[] s = mon.Split(';');
                        item.Pos = new Point(int.Parse(s[0]),int.Parse(s[1]));
                    }
                    else
                    {
                        item.Pos = new System.Drawing.Point(0, 0);
                    }
                    // A stored value of 1 means the cam is pasted into the composite; any other
                    // value keeps it out.
                    item.mixeruse = cfg.ReadConfig(Name, c + "Use") == 1;
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Записать в конфиг инфу о выбранной камере
        /// </summary>
        /// <param name="i"></param>
        /// <param name="moniker"></param>
        /// <param name="res"></param>
        /// <param name="pos"></param>
        public void WriteCamConfig(int i, string moniker, string res, string pos,bool usemix)
        {
            // Writes all four keys of slot i together. Init calls it with empty values to clear a
            // slot.
            string k = "Moniker" + i.ToString();
            cfg.WriteConfigStr(Name, k, moniker);
            cfg.WriteConfigStr(Name, k + "Res", res);
            cfg.WriteConfigStr(Name, k + "Pos", pos);
            cfg.WriteConfigStr(Name, k + "Use", usemix?"1":"0");
        }

        /// <summary>
        /// Единожды запускается при конструкции
        /// </summary>
        public void Init()
        {
            // Order matters here: the cams and config come first, then the DirectDraw surfaces,
            // the cams' start and the mixer size, then the buffers sized from that mixer, then the
            // codec, and the threads last.
            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            
            #region проверка камеры

            // With no video device, Init returns before anything else is created, and all later
            // fields stay null.
            if (videoDevices.Count==0)
            {
                isactivecam = false;
                return;
            }

            videocodecs = new FilterInfoCollection(FilterCategory.VideoCompressorCategory);

            audiodevices = new FilterInfoCollection(FilterCategory.AudioInputDevice);

            foreach(FilterInfo item in videoDevices)
            {
                VideoSourceInfo vs = new VideoSourceInfo(item.Name, item.MonikerString);
                // Devices whose capability list is null are left out of cams entirely.
                VideoCaptureDevice d=new VideoCaptureDevice(item.MonikerString);
                vs.VideoCapabilities = d.VideoCapabilities;
                if (vs.VideoCapabilities != null)
                {
                    cams.Add(vs);
                    
                }
            }
            #endregion
            #region чтение конфига


            //чтение конфига
            string str;

            //проверка папки сохранения
            bool codecfound = false;
            // A path starting with a backslash is taken relative to the program folder, and a
            // trailing backslash is added so file names can be appended directly.
            avipath = cfg.ReadConfigStr(Name, "SavePath");
            if (avipath.Length != 0)
            {
                if (avipath[0] == '\\') avipath = Application.StartupPath + avipath;
                if (!avipath.EndsWith("\\")) avipath = avipath + "\\";
            }
            try
            {
                // A missing folder is replaced by Records under the program folder. A one-byte
                // test file is then written and deleted to prove the folder is writable; any
                // failure leaves the worker inactive.
                if (!System.IO.Directory.Exists(avipath))
                {
                    avipath = Application.StartupPath + "\\Records\\";
                    System.IO.Directory.CreateDirectory(avipath);
                    cfg.WriteConfigStr(Name, "SavePath", "\\Records\\");
                }
                
                System.IO.FileStream ft=System.IO.File.OpenWrite(avipath + "test.txt");
                ft.WriteByte(0);
                ft.Dispose();
                System.IO.File.Delete(avipath + "test.txt");
            }
            catch
            {
                //если папки не сделались, то отменяем все
                isactivecam = false;
                return;
            }
            //число кадров
            fr = cfg.ReadConfig(Name, "FrameRate");
            // The config returns -1 for a missing number, so an unset rate becomes 15 and is
            // saved.
            if (fr == -1)
            {
                fr = 15;
                cfg.WriteConfig(Name, "FrameRate", fr);
            }

            //качество видеопотока
            Quality = cfg.ReadConfig(Name, "Quality");

            showframes = cfg.ReadConfig(Name, "ShowFrames") == 1;
            useGPS = cfg.ReadConfig(Name, "UseGPS") == 1;
            showrec = cfg.ReadConfig(Name, "ShowRec") == 1;
            showqueue = cfg.ReadConfig(Name, "ShowQueue") == 1;
            showspeed = cfg.ReadConfig(Name, "ShowSpeed") == 1;

            //чтение частоты записи звука
            aspeed = cfg.ReadConfig(Name, "AudioFreq");
            // A missing sample rate falls back to 22050 without being saved.
            if (aspeed == -1)
            {
                aspeed = 22050;
            }

            //проверка сохраненных в конфиге камер
            isactivecam = false;
            // Reads slots 1 to 4. Each matched slot is cleared, and the used cams are then
            // rewritten into slots 1 onward, so a cam found in slot 3 after an unmatched slot 2
            // moves to slot 2.
            for (int i = 0; i < 4; i++)
            {
                VideoSourceInfo vs = FindFreeCam(i + 1);
                if (vs != null
                    && vs.used == false
                    )
                {
                    isactivecam = true;
                    usedcams.Add(vs);
                    vs.used = true;

                    WriteCamConfig(i + 1, "", "", "",false);
                }
            }

            //запись информации о камерах в конфиг
            for (int i = 0; i < usedcams.Count;i++)
                WriteUsedCamConfig(i);

            bool found = false;

            //выбор первой камеры по умолчанию в случае первого запуска
            //выбирается первое разрешение шириной от 400 до 1000

            if (cams.Count != 0 && usedcams.Count == 0)
            {
                // On a first run only, the first found cam is used with the first capability whose
                // width is between 401 and 999. If no capability fits, nothing is selected and
                // Init stops inactive.
                VideoSourceInfo vs = cams[0];
                for (int i = 0; i < vs.VideoCapabilities.Length && !found; i++)
                {
                    Size s = vs.VideoCapabilities[i].FrameSize;
                    if (s.Width > 400)
                    {
                        if (vs.VideoCapabilities[i].FrameSize.Width<1000)
                        {
                            vs.currentvc = vs.VideoCapabilities[i];
                            vs.used = true;
                            vs.mixeruse = true;
                            isactivecam = true;
                            // Automatic recording is switched off for this default setup.
                            if (cfg.ReadConfig(Name, "AutoStartWrite") == 1)
                            {
                                cfg.WriteConfig(Name, "AutoStartWrite", 0);
                            }
                            usedcams.Add(vs);

                            WriteUsedCamConfig(usedcams.Count - 1);
                            

                            break;
                        }
                    }
                }
            }

            // Without a usable cam, Init returns before creating the DirectDraw device, so device,
            // usbcams and the threads stay null.
            if (!isactivecam)
                return;


            #endregion

            device = new Device();
            // Normal cooperative level, so the program draws windowed into view instead of taking
            // the screen.
            device.SetCooperativeLevel(view, CooperativeLevelFlags.Normal);

            description.Clear();
            //описание скриншотер

            description.SurfaceCaps.PrimarySurface = true;
            //--описание скриншотера

            primary = new Surface(description, device);
            // The clipper tied to view keeps blits to the primary surface inside that control.
            Clipper clip = new Clipper(device);
            clip.Window = view;
            primary.Clipper = clip;

            description.Clear();

            #region Создание используемых камер

            //размер миксера
            int h = 0;
            int w = 0;

            //проверка камер и создание рабочих экземпляров
            usbcams = new List<USBCam>();
            // The first cam is always placed at the origin of the composite, whatever its stored
            // position.
            usedcams[0].Pos = new Point(0, 0);

            workevt = new ManualResetEvent(false);

            for (int i = 0; i < usedcams.Count; i++)
            {
                // Each cam is started in order and given the shared device, the frame rate and
                // this worker.
                USBCam w1 = new USBCam(usedcams[i], device, fr, this);
                w1.Start();
                usbcams.Add(w1);
                if (w1.ToMixer)
                {
                    // The composite's size is the furthest right and bottom edge among the cams
                    // that feed the mixer.
                    h = Math.Max(h, w1.mixerrect.Bottom);
                    w = Math.Max(w, w1.mixerrect.Right);
                }

                //нужная задержка из-за того, что если сразу запускать несколько камер отваливается
                //неизвестно из-за чего только на старый компьютерах

                Thread.Sleep(200);
            }

            //если размер нечетный, то миксер увеличивается на один пиксель

            if (h % 2 != 0) h++;
            // Odd sizes are rounded up to even, for example a bottom edge of 481 gives a height of
            // 482.
            if (w % 2 != 0) w++;

            mixerrect = new Rectangle(0, 0, w, h);

            #endregion

            // Bitmap of the composite's size from which the mixer surface is created.
            Bitmap bl = new Bitmap(w, h, PixelFormat.Format24bppRgb);

#region создание миксера

            mixer = new Surface(bl, description, device);

            //выбор выходного потока видео

            int outp = cfg.ReadConfig(Name, "Output");
            // An Output index within range shows that cam alone. -1 or any out-of-range value
            // shows the composite.
            if (outp != -1 && outp < usbcams.Count)
            {
                customoutput = true;
                updbuf = usbcams[outp].buf;
                outrect = usbcams[outp].outrect;
                outsurf = usbcams[outp].surf;
            }
            else
            {
                customoutput = false;
                outrect = mixerrect;
                outsurf = mixer;
            }

            useaudio = cfg.ReadConfig(Name, "WriteAudio") == 1;

            // Sound is turned off, and the setting cleared, when there are no input devices or
            // when the chosen device does not report ready.
            if (audiodevices.Count == 0)
            {
                cfg.WriteConfig(Name, "WriteAudio", 0);
                useaudio = false;
            }

            if (useaudio)
            {
                string s = cfg.ReadConfigStr(Name, "AudioDevice");
                if (s == "")
                {
                    // Without a stored device, the first sound input is used and saved.
                    s = audiodevices[0].MonikerString;
                    cfg.WriteConfigStr(Name, "AudioDevice", s);
                }
                mfone = new AudioSource(s, fr, aspeed);
                if (!mfone.ready)
                {
                    cfg.WriteConfig(Name, "WriteAudio", 0);
                    useaudio = false;
                }
            }
            // A zero rate marks sound as off for CreateAVI, and canuseaudio starts equal to
            // useaudio.
            if (!useaudio) aspeed = 0;
            canuseaudio = useaudio;

            #endregion

#region потоки рисования текста

            // The panel is allocated at full GPS height; Run copies only planeh1 rows of it when
            // GPS is off.
            texts = new Bitmap(planew, planeh2, PixelFormat.Format24bppRgb);
            description.Clear();

            gtxt=Graphics.FromImage(texts);

            trect=new Rectangle(0,0,planew,planeh2);

#endregion

#region буферы под кадры

            // One 24-bit composite frame in bytes. The pool length is a share of physical memory
            // divided by this size, or 50 when the memory size reads as 0.
            int size = mixerrect.Width * 3 * mixerrect.Height;
            uint physmemory = Helper.GetPhysicalMemorySize();
            //длина очереди: доля физической памяти, деленная на размер кадра

            
            float parttoall = cfg.ReadConfig(Name, "MemoryUsePersent");
            // The setting is a percentage, so 20 becomes 0.20. When it is missing, 0.20 is used
            // and 20 is saved.
            if (parttoall == -1)
            {
                parttoall = 0.20f;
                cfg.WriteConfig(Name, "MemoryUsePersent",20);
            }
            else
            {
                parttoall /= 100;
            }


            if (physmemory == 0)
            {
                bufqlen = 50;
            }
            else
            {
                // Integer division comes first, then scaling by the share. For example, a reading
                // of 2,000,000,000 with 640 by 480 frames (921,600 bytes) gives 2,170 × 0.20 = 434
                // buffers.
                physmemory = (uint)(physmemory / size * parttoall);
                bufqlen = (int)(physmemory);
            }

            

            // A sound buffer holds one frame's sound at the lowest rate, 1 fps, which is one
            // second: aspeed samples of 2 bytes, since an overload can lower the rate that far.
            for (int i = 0; i < bufqlen; i++)
            {
                if (useaudio) unusedabuf.Enqueue(Marshal.AllocHGlobal(aspeed * 2));
                unusedbuf.Enqueue(Marshal.AllocHGlobal(size));
            }
#endregion


            // Run's working buffer is allocated outside the pool, so bufqlen + 1 frame buffers
            // exist in total.
            buffer = Marshal.AllocHGlobal(mixerrect.Width * 3 * mixerrect.Height);
            if (useaudio) abuffer = Marshal.AllocHGlobal(aspeed * 2);

            primaryrect = new Rectangle(view.Location, view.Size);
            dur = cfg.ReadConfig(Name, "ClipDuration");
            // Zero or missing clip lengths become 10 minutes and are saved.
            if (dur == -1 || dur == 0)
            {
                dur = 10;
                cfg.WriteConfig(Name, "ClipDuration", dur);
            }
            // A missing folder limit becomes 30000 and is saved. VideoManagerThread compares it
            // against total size shifted right by 20 bits.
            clipmaxsize = cfg.ReadConfig(Name, "TotalClipSize");
            if (clipmaxsize == -1)
            {
                clipmaxsize = 30000;
                cfg.WriteConfig(Name, "TotalClipSize", clipmaxsize);
            }


                // Walks the compressors. The first one with a four-character code becomes the
                // fallback, and the search stops when the configured code is found.
                str = cfg.ReadConfigStr(Name, "Codec");
                string def = "";
                string fourcc = "";
                codecfound = false;

                //поиск помнимого кодека

                foreach (FilterInfo item in videocodecs)
                {
                    // Monikers that do not end in exactly four characters after the last backslash
                    // are skipped.
                    fourcc = GetFourCC(item.MonikerString);
                    if (fourcc == "")
                    {
                        continue;
                    }
                    if (def == "")
                    {
                        def = fourcc;
                    }

                    if (str == fourcc)
                    {
                        codecfound = true;
                        codec = str;
                        break;
                    }

                }

                // Without the configured codec, auto-start is turned off, and "xvid" is tried
                // before the fallback. The choice is saved.
                if (!codecfound)
                {
                    cfg.WriteConfig(Name, "AutoStartWrite", 0);


#region по умолчанию xvid. самый лучший в качестве-размере

                    foreach (FilterInfo item in videocodecs)
                    {
                        if (GetFourCC(item.MonikerString) == "xvid")
                        {
                            codecfound = true;
                            codec = "xvid";
                            break;
                        }
                    }

#endregion

                    // With no compressor that has a code, the worker becomes inactive and releases
                    // everything through ShutDown before any thread is started.
                    if (!codecfound && def == "")
                    {
                        isactivecam = false;
                        ShutDown();
                        return;

                    }
                    if(!codecfound)
                    {
                        codec = def;
                    }
                    
                    cfg.WriteConfigStr(Name, "Codec", codec);

                }



#region запуск потоков

                // All four events start unsignalled, so every thread waits for the first timer
                // tick or, for avistop, for the first close.
                workevt = new ManualResetEvent(false);
                avievt = new ManualResetEvent(false);
                updevt = new ManualResetEvent(false);
                avistop = new ManualResetEvent(false);

                // Composing runs at the highest priority, writing below normal and screen drawing
                // lowest, so display suffers first under load.
                thwork = new Thread(Run);
                thwork.Priority = ThreadPriority.Highest;
                thwork.Start();

                thwrite = new Thread(WriterAVI);
                thwrite.Priority = ThreadPriority.BelowNormal;
                thwrite.Start();

                thupd = new Thread(UpdateScreen);
                thupd.Start();
                thupd.Priority = ThreadPriority.Lowest;


#endregion

                // Period in whole milliseconds. For example, 15 fps gives 66 ms, a little over 15
                // ticks a second.
                uint mms=(uint)(1000 / fr);
              
                avitimer = new MMTimer();
                avitimer.Timer += WriterTimer;
                avitimer.Start(mms, true);
        }
        #region больше походит на функции


        /// <summary>
        /// Запись информации о камере
        /// </summary>
        /// <param name="i"></param>
        private void WriteUsedCamConfig(int i)
        {
            // Stores usedcams[i] in slot i + 1 with its current capability, its "x;y" position and
            // its mixer flag.
            WriteCamConfig(i + 1, usedcams[i].Moniker,
                GetVideoCapabilities(usedcams[i].currentvc),
                usedcams[i].Pos.X.ToString() + ";"+usedcams[i].Pos.Y.ToString(),usedcams[i].mixeruse);
        }

        public string GetFourCC(string mon)
        {
            // Keeps what follows the last backslash and accepts it only if it is exactly four
            // characters long; otherwise the result is empty.
            string y = mon.Remove(0, mon.LastIndexOf('\\') + 1);
            if (y.Length != 4)
            {
                return "";
            }
                
            return y;
        }
        
        /// <summary>
        /// создание и настройка ави-файла
        /// </summary>
        private void CreateAVI()
        {
            // Opens a new file with the current rate and quality. The writer calls it on start, on
            // rollover and after a rate drop.
            currentAvi = new AVIWriter(codec);
            currentfps = fr;
            currentAvi.FrameRate = fr;
            currentAvi.Quality = Quality;

            // The file is named after cdt, with dots, colons and slashes turned into underscores.
            string fname = avipath + cdt.Replace(".", "_").Replace(":", "_").Replace("/", "_") + ".avi";
            // The file always has the composite's size, even when a single cam is shown. Sound is
            // added only when both sound flags are set.
            currentAvi.Open(fname, mixerrect.Width, mixerrect.Height, useaudio && canuseaudio ? aspeed : 0);
            // The length limit in frames is dur minutes at the current rate, for example 10 × 60 ×
            // 15 = 9000.
            frames = dur * 60 * fr;

            needwrite = true;

            aviopened = true;

            if (useaudio && canuseaudio)
            {
                mfone.Start();
            }

            // Reset here so that StopWriteWait and ShutDown block until the writer closes this
            // recording.
            avistop.Reset();
        }

        /// <summary>
        /// Запуск записи
        /// </summary>
        public void StartWrite()
        {
            // The file name comes from cdt, which Run refreshes with the current time.
            CreateAVI();
        }
        /// <summary>
        /// Остановка записи
        /// </summary>
        public void StopWrite()
        {
            // Only clears the request. The writer closes the file on its next tick, so the call
            // returns before that happens.
            needwrite = false;
        }
        /// <summary>
        /// дожидается остановки записи
        /// </summary>
        public void StopWriteWait()
        {
            // Returns at once if not recording; otherwise it blocks until the writer has closed
            // the file and set avistop.
            if (!needwrite)
                return;
            needwrite = false;
            if (avistop != null)
                avistop.WaitOne();
        }

        /// <summary>
        /// уменьшить частоту до ближайшей
        /// </summary>
        /// <param name="fps"></param>
        /// <returns></returns>
        private int DownFPS(int fps)
        {
            // Finds the first allowed rate not below fps and steps one lower. For example, 15
            // gives 10, 12 gives 10, 40 gives 30, and 1 stays 1.
            int i = 0;
            for (; i < freqs.Length; i++)
            {
                if (fps <= freqs[i])
                {
                    break;
                }
            }
            if (i != 0)
                i--;

            return freqs[i];
        }

        /// <summary>
        /// фоновый поток записи
        /// </summary>
        private void WriterAVI()
        {

            // Wakes on each timer tick and drains queued frames while recording. After a stop it
            // flushes what remains and closes the file.
            IntPtr temp;
            IntPtr tmpabuf = IntPtr.Zero;

            // The rate in force when the thread starts, restored after a recording that lowered
            // it.
            int startfr=fr;

            while (true)
            {
                avievt.WaitOne();
                avievt.Reset();
                if (aviopened)
                {
                    if (needwrite)
                    {
                        // Each pass takes one sound buffer and one frame in the order Run queued
                        // them, so sound and video stay paired.
                        while (usedbuf.Count != 0)
                        {
                            if (useaudio)
                            {
                                if (canuseaudio)
                                {
                                    lock (usedbuf) tmpabuf = usedabuf.Dequeue();
                                }
                                lock (usedbuf) tempvbuf.Enqueue(usedbuf.Dequeue());

                                // A frame is written only once more than framesoffset frames are
                                // held, and it is written with the sound buffer that has just been
                                // dequeued.
                                while (tempvbuf.Count > mfone.framesoffset)
                                {
                                    temp = tempvbuf.Dequeue();
                                    currentAvi.AddFramePtr(temp, tmpabuf);
                                    lock (usedbuf) unusedbuf.Enqueue(temp);
                                }
                                if (canuseaudio)
                                {
                                    lock (usedbuf) unusedabuf.Enqueue(tmpabuf);
                                }
                            }
                            else
                            {
                                tmpabuf = IntPtr.Zero;
                                lock (usedbuf) temp = usedbuf.Dequeue();
                                currentAvi.AddFramePtr(temp, tmpabuf);
                                lock (usedbuf) unusedbuf.Enqueue(temp);
                            }
                            // Fewer than 5 free buffers means the writer is falling behind. dropc
                            // counts such frames in a row and resets after any frame written with
                            // room to spare.
                            if ((bufqlen - usedbuf.Count) < 5)
                            {
                                dropc++;
                            }
                            else
                            {
                                dropc = 0;
                            }

                            // After more than 100 such frames in a row, the file is closed, and
                            // the timer, the sound and a new file all restart at the next lower
                            // rate from DownFPS.
                            if (dropc > 100)
                            {
                                currentAvi.Dispose();
                                avitimer.Stop();

                                fr = DownFPS(fr);

                                uint mms = (uint)(1000 / fr);
                                avitimer.Start(mms, true);

                                if (useaudio)
                                {
                                    mfone.Stop();
                                    mfone.SetFrameRate(fr);
                                    mfone.Start();
                                }

                                CreateAVI();
                                dropc = 0;
                            }
                        }



                        // A file is closed and replaced when it reaches the frame limit or when
                        // RestartWrite asked for it.
                        if (currentAvi.Position >= frames || needrestart)
                        {
                            needrestart = false;
                            currentAvi.Dispose();

                            if (useaudio && !canuseaudio) mfone.Stop();
                            CreateAVI();

                            // Old clips are trimmed on a separate thread so that deleting files
                            // does not delay writing.
                            new Thread(VideoManagerThread).Start();

                        }
                        continue;
                    }
                    
                    // After a stop, held frames are written out with the last sound buffer. Queued
                    // sound and frames are then returned to the pools unwritten.
                    if (useaudio)
                    {
                        while (tempvbuf.Count != 0)
                        {
                            temp = tempvbuf.Dequeue();
                            currentAvi.AddFramePtr(temp, tmpabuf);
                            lock (usedbuf) unusedbuf.Enqueue(temp);
                        }
                        while (usedabuf.Count != 0)
                        {
                            lock (usedbuf) unusedabuf.Enqueue(usedabuf.Dequeue());
                        }
                    }
                    while (usedbuf.Count != 0)
                    {
                        lock (usedbuf) unusedbuf.Enqueue(usedbuf.Dequeue());
                    }

                    // The file is closed before sound stops and before the rate is restored, so no
                    // later frame reaches it.
                    currentAvi.Dispose();

                    if (useaudio)
                    {
                        mfone.Stop();
                    }

                    // A rate lowered under load goes back to the one in force when this thread
                    // started, with the timer and the sound, so the next recording begins at full
                    // rate.
                    if (fr != startfr)
                    {
                       fr=startfr;
                       avitimer.Stop();
                       avitimer.Start((uint)(1000 / fr), true);
                       if (useaudio) mfone.SetFrameRate(fr);
                    }

                    // aviopened is cleared before avistop is set, so waiters see the recording
                    // fully stopped once they wake.
                    aviopened = false;
                    avistop.Set();
                    
                }
            }
        }
        /// <summary>
        /// Сравнение дат создания файлов
        /// </summary>
        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>
        private int CompareDates(System.IO.FileInfo f1, System.IO.FileInfo f2)
        {
            // Sorts newest first: a later creation time comes earlier in the array.
            if(f1.CreationTime<f2.CreationTime)
                return 1;
            if(f1.CreationTime>f2.CreationTime)
                return -1;
            return 0;
        }

        /// <summary>
        /// Set by RestartWrite and cleared by the writer when it opens the next file.
        /// </summary>
        private bool needrestart = false;

        /// <summary>
        /// Перезапуск записи
        /// </summary>
        public void RestartWrite()
        {
            needrestart = true;
        }
        /// <summary>
        /// возврат файлов в порядке создания
        /// </summary>
        /// <returns></returns>
        public System.IO.FileInfo[] GetVideoFiles()
        {
            // Lists the .avi files of the save folder, newest first.
            System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(avipath);
            System.IO.FileInfo[] files = d.GetFiles("*.avi");
            Array.Sort(files, CompareDates);
            return files;
        }

        /// <summary>
        /// поток управления записью
        /// </summary>
        private void VideoManagerThread()
        {
            // Runs once after each rollover. Nothing is deleted while the folder's total stays
            // below clipmaxsize.
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            System.IO.FileInfo[] files = GetVideoFiles();

            long size = 0;

            for (int i = 0; i < files.Length; i++)
            {
                size+=files[i].Length;
            }

            // The byte total is shifted into 2^20-byte units to match clipmaxsize.
            size >>= 20;
            if (size < clipmaxsize) return;

            // Files are sorted newest first, so deletion starts from the end of the array, the
            // oldest clip, and stops before the first, the clip being written.
            int c = files.Length - 1;
            while (size > clipmaxsize && c > 0)
            { 
                System.IO.File.Delete(files[c].FullName);
                size-= files[c].Length >> 20;
                c--;
            }
        }

        /// <summary>
        /// фоновый таймер записи
        /// </summary>
        private void WriterTimer()
        {
            // Wakes both the writer and Run once per frame period.
            avievt.Set();
            workevt.Set();
        }

        /// <summary>
        /// Возвращает число камер
        /// </summary>
        public int GetCamLen()
        {
            // The number of started cams, which is the upper bound for SetMixer's index.
            return usbcams.Count;
        }
        /// <summary>
        /// выбор камеры для вывода на экран
        /// </summary>
        /// <param name="mix"></param>
        public void SetMixer(int mix)
        {
            // Accepts -1 for the composite or an index into usbcams; any other value is ignored.
            if (!isactivecam) return;
            if (mix >= usbcams.Count || mix<-1) return;
            switchoutput = true;
            screenbusy = true;
            // Waits until the screen thread confirms it has left its copy loop; without screen
            // updating that thread does not run, so there is nothing to wait for.
            while (screenbusy && NeedUpdate)
            {
                Thread.Sleep(10);
            }
            if (mix == -1)
            {
                customoutput = false;
                outrect = mixerrect;
                outsurf = mixer;
            }
            else
            {
                customoutput = true;
                updbuf = usbcams[mix].buf;
                outrect = usbcams[mix].outrect;
                outsurf = usbcams[mix].surf;
            }
            switchoutput = false;
        }

        /// <summary>
        /// поток миксера, кодирования кадра и заполнения контрольной очереди
        /// </summary>
        unsafe void Run()
        {
            // Runs once per tick: it pastes the cams into buffer, overlays the panel, signals the
            // screen thread and, while recording, queues the frame.
            IntPtr ptr;
            
            Rectangle r;
            USBCam w;

            int q, oo;
            byte* ptr2, ptr3;

            int rb, cb;

            int refreshcount = 0;

            // The cam count is fixed for the thread's life, matching usbcams as built in Init.
            int camcount=usbcams.Count;

            string gpsline="";

            // Gives the GPS reader 3 seconds to open. If it has not, GPS is turned off and the
            // setting is cleared.
            if (useGPS)
            {
                Thread.Sleep(3000);
                if (!gps.opened)
                {
                    useGPS = false;
                    cfg.WriteConfig(Name,"UseGPS",0);
                }
            }

            // Auto-start sets cdt first, so the first file is named after the current time.
            if (cfg.ReadConfig(Name,"AutoStartWrite") == 1)
            {
                cdt = System.DateTime.Now.ToString();
                StartWrite();
            }

            int refreshstep;

            if (fr > 9)
            {
                // With fr above 9 the refresh step is fr/4, e.g. 15 fps gives refreshstep = 3, so the
                // text is rebuilt every 4th frame.
                refreshstep = fr >> 2;
            }
            else
            {
                refreshstep = 1;
            }
            while (true)
            {
                workevt.WaitOne();
                workevt.Reset();

                //дальнейший угар насчет скорости записи

                fc++;

                if (!NeedUpdate)
                {
                    // With neither display nor recording needed, the tick is skipped after
                    // counting it.
                    if (!needwrite) continue;
                }

                // Buffers are stored bottom-up, so the last row in memory is the top of the
                // picture.
                for (int i = 0; i < camcount;i++)
                {
                    w = usbcams[i];
                    if (!w.ToMixer) continue;
                    r = w.mixerrect;
                    ptr = w.buf;

                    int hr=r.Height;
                    int wr=r.Width;
                    // A cam as large as the composite is copied in a single block.
                    if (wr == mixerrect.Width && hr == mixerrect.Height)
                    {
                        Win32.memcpy((byte*)(void*)buffer, (byte*)ptr.ToPointer(),
                            wr * hr * 3);
                        continue;
                    }
                    

                    rb = mixerrect.Width*3;
                    cb = wr * 3;

                    // Picture row r.Bottom - 1 goes to buffer row H - r.Bottom. For example, in a
                    // 1280 by 480 composite (3840 bytes per row), a cam at Left 640 with a Bottom
                    // of 480 starts 1920 bytes into row 0.
                    ptr2 = (byte*)buffer.ToPointer() + rb * (mixerrect.Height - r.Bottom) + r.Left * 3;
                    ptr3 = (byte*)ptr.ToPointer();


                    for (oo = 0; oo < hr; oo++)
                    {
                        Win32.memcpy(ptr2, ptr3, cb);
                        ptr2 += rb; ptr3 += cb;
                    }

                }

                //Монитор--------->>>>>>>>>
                if (refreshcount == 0)
                {
                    // The time and GPS text are refreshed only every refreshstep + 1 frames and
                    // reused in between.
                    cdt = System.DateTime.Now.ToString();
                    if (useGPS&&gps.active)
                    {
                        gpsline = gps.latitude.ToString() + ";" + gps.longitude.ToString();
                        if (showspeed) gpsline += ", " + gps.speed.ToString() + " Км/ч";
                    }
                    else
                    {
                        gpsline = "";
                    }
                    refreshcount = refreshstep;
                }
                else refreshcount--;


                // The frame counter and the queue length are appended to the time each frame, when
                // their settings are on.
                string dtd=cdt;
                if (showframes)
                {
                    dtd += " " + fc;
                }
                if (showqueue)
                {
                    dtd += " " + usedbuf.Count;
                }
        
                // The panel is cleared to grey and the text drawn in white. The GPS line sits at y
                // = 16, which needs the taller planeh2 height.
                gtxt.Clear(Color.FromArgb(153, 153, 153));

                gtxt.DrawString(dtd, framefont, backb, 11, 3);

                if (useGPS)
                {
                    q = planeh2;
                    gtxt.DrawString(gpsline, framefont, backb, 11,16);
                }
                else q = planeh1;

                // A red dot in the panel's corner marks recording when ShowRec is on.
                if(showrec && needwrite) gtxt.FillEllipse(recb,0,0,10,10);
                //<<<<<<<<<<Монитор

                BitmapData data = texts.LockBits(trect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                // The panel's top row goes to the composite's last row, which is its top in
                // bottom-up storage. q rows are copied upward, using the bitmap's own stride.
                rb = mixerrect.Width * 3;
                cb = data.Stride;
                ptr = data.Scan0;
                ptr2 = (byte*)ptr.ToPointer();
                ptr3 = (byte*)buffer.ToPointer() + (mixerrect.Height-1) * rb;

                for (oo = 0; oo < q; oo++)
                {
                    // planew pixels at 3 bytes each are copied per row, or fewer when the mixer is
                    // narrower.
                    Win32.memcpy(ptr3, ptr2, Math.Min(planew, mixerrect.Width) * 3);
                    ptr3 -= rb;
                    ptr2 += cb;
                }

                texts.UnlockBits(data);

                #region передача на отображение

                // When the composite is shown, the screen reads the current buffer.
                if (!customoutput)
                {
                    updbuf = buffer;
                }
                // The screen thread is woken only when display is on.
                if (NeedUpdate)
                {
                    updevt.Set();
                }
                #endregion

                // канал памяти
                if (unusedbuf.Count == 0)
                {
                    // With no free buffer the frame is not queued and buffer is overwritten on the
                    // next tick.
                    continue;
                }

                // The frame is queued only while a file is open and recording is requested.
                if (!aviopened)
                    continue;
                if(!needwrite)
                    continue; 

                //+++++++++++++записать

                // The queues are shared with the writer thread, so both take them under a lock
                // on usedbuf.
                lock (usedbuf)
                {
                    // Sound for this frame is captured into abuffer and queued before the frame,
                    // so the writer pulls them as a pair.
                    if (useaudio && canuseaudio)
                    {
                        mfone.Buffer(abuffer);
                        usedabuf.Enqueue(abuffer);
                        abuffer = unusedabuf.Dequeue();
                    }

                    // The composed frame now belongs to the writer, and Run continues with a
                    // buffer from the pool.
                    usedbuf.Enqueue(buffer);
                    buffer = unusedbuf.Dequeue();
                }

            }
        }


        /// <summary>
        /// поток обновления экрана
        /// запускается только при условии NeedUpdate
        /// </summary>
        public unsafe void UpdateScreen()
        {
            // Copies the 24-bit source into the 32-bit output surface, flipping it upright, then
            // blits it to primaryrect.
            IntPtr ptr;

            int w = outrect.Width;
            int h = outrect.Height;

            int wb = w * 3;
            int q = 0;

            while (true)
            {
                updevt.WaitOne();
                updevt.Reset();

                if (!NeedUpdate) continue;
                // SetMixer raises switchoutput and then spins until this thread clears screenbusy, so
                // the output buffer, rect and surface are swapped only while no copy is running.
                if (switchoutput)
                {
                    screenbusy = false;
                    continue;
                }

                // The source and size are read again each pass, because SetMixer may have changed
                // them.
                ptr = updbuf;
                w = outrect.Width;
                h = outrect.Height;
                wb = w * 3;

#region копирование основного потока на полотно

                // The surface is treated as 4 bytes per pixel. q is the padding at the end of each
                // surface row, beyond w × 4 bytes.
                LockedData data = outsurf.Lock(outrect, LockFlags.WriteOnly);
                q = data.Pitch-w*4;
                byte* ptr2 = (byte*)data.Data.InternalDataPointer;
                byte* ptr3;

                // Reading starts at the source's last row and walks back, so the bottom-up source
                // lands top-down on the surface.
                byte* srcrow = (byte*)ptr.ToPointer() + wb*(h-1);

                for (int oo = 0; oo < h; oo++)
                {
                    ptr3 = srcrow;
                    for (int i = 0; i < w; i++)
                    {
                        *ptr2 = *ptr3; ptr3++; ptr2++;
                        *ptr2 = *ptr3; ptr3++; ptr2++;
                        *ptr2 = *ptr3; ptr3++; ptr2++;
                    *ptr2 = 0; ptr2++;
                    }
                    // Skips the surface padding and moves the source back one row.
                    ptr2 += q;
                    srcrow -= wb;
                }
                outsurf.Unlock(outrect);
                // NeedUpdate is checked again, since it may have been cleared during the copy.
                if (NeedUpdate)
                    primary.Draw(primaryrect, outsurf, outrect, DrawFlags.Default);
#endregion


            }
        }

        /// <summary>
        /// Деинициализация и очистка ресурсов
        /// </summary>
        public void ShutDown()
        {
            // The recording is closed first, while the writer thread is still alive to set
            // avistop.
            if (needwrite)
            {
                needwrite = false;
                if (avistop != null)
                    avistop.WaitOne();
            }

            if (mfone != null)
                mfone.ShutDown();

            if (avitimer != null)
                avitimer.Dispose();

            // Threads are aborted before surfaces, the device and buffers are released, so none of
            // them touches freed objects.
            if (thwrite != null) thwrite.Abort();
            if (thwork != null) thwork.Abort();
            if (thupd != null) thupd.Abort();

            // Surfaces and cams are disposed before the DirectDraw device that created them.
            if (primary != null) primary.Dispose();
            if (usbcams != null)
            {
                for (int i = 0; i < usbcams.Count; i++)
                {
                    usbcams[i].Dispose();
                    usbcams[i] = null;

                }

                usbcams.Clear();
            }
            if (mixer != null) mixer.Dispose();

            if (gtxt != null) gtxt.Dispose();
            if (texts != null) texts.Dispose();

            if (device != null) device.Dispose();
            if (workevt != null) workevt.Close();
            if (avievt != null) avievt.Close();
            if (updevt != null) updevt.Close();


            // Every buffer is freed, from the pools, the queues and the held-back frames, along
            // with Run's working buffers.
            while (unusedbuf.Count != 0)
            {
                Marshal.FreeHGlobal(unusedbuf.Dequeue());
            }

            // Freed pointers are cleared, so a second ShutDown, such as after the one Init makes
            // itself, frees nothing twice.
            Marshal.FreeHGlobal(buffer);
            buffer = IntPtr.Zero;

            while (usedbuf.Count != 0)
            {
                Marshal.FreeHGlobal(usedbuf.Dequeue());
            }

            while (tempvbuf.Count != 0)
            {
                Marshal.FreeHGlobal(tempvbuf.Dequeue());
            }

            while (unusedabuf.Count != 0)
            {
                Marshal.FreeHGlobal(unusedabuf.Dequeue());
            }

            Marshal.FreeHGlobal(abuffer);
            abuffer = IntPtr.Zero;

            while (usedabuf.Count != 0)
            {
                Marshal.FreeHGlobal(usedabuf.Dequeue());
            }


            // The cam lists are emptied so that no cam remains marked as selected.
            cams.Clear();
            usedcams.Clear();
        }
        #endregion

        /// <summary>
        /// возвращает размер миксера
        /// </summary>
        /// <returns></returns>
        public Size GetMixerSize()
        {
            // Gives the size of the current display source, which is a single cam's size when one
            // is chosen.
            return outrect.Size;
        }

        /// <summary>
        /// Установка основного полотна
        /// </summary>
        /// <param name="r"></param>
        public void SetRect(Rectangle r)
        {
            // Moves the blit target on the primary surface; UpdateScreen uses the new rectangle on
            // its next draw.
            primaryrect = r;
        }

        /// <summary>
        /// Starts equal to useaudio. Clearing it while useaudio is set stops Run from filling sound
        /// buffers and opens later files without sound, and the writer stops the microphone at the
        /// next file change.
        /// </summary>
        public bool canuseaudio = false;



    }
}
