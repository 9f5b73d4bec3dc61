/*
 * Runs VideoWorker end to end through Rig on the video input devices present, with settings
 * written to a temporary INI before Start, so at least two devices are needed for Rig's Cam0 and
 * Cam1. Tests read back saved settings, the mixer size from camera resolutions and positions,
 * recorded AVI clips parsed by Clip (frame count, index, pixel colours), clip deletion under
 * TotalClipSize, GPS switch-off, the picture SetMixer puts on screen, shutdown while recording and
 * the camera-settings helpers. Colours are compared exactly against the known camera backgrounds
 * and the grey text panel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using AForge.Video.DirectShow;

using Xunit;

namespace CamWorker.Tests
{
    public class VideoWorkerTests
    {
        // the stand-in cameras' backgrounds and the text panel
        static readonly Color Blue = Color.FromArgb(30, 80, 170);
        static readonly Color Green = Color.FromArgb(40, 150, 60);
        static readonly Color Grey = Color.FromArgb(153, 153, 153);

        /// <summary>
        /// Camera 1 at 640x480 at the origin and camera 2 at 320x240 placed at x 640, so the mixed
        /// frame is 640 + 320 = 960 wide and 480 high.
        /// </summary>
        static readonly string[] TwoCams = { "Moniker1=" + Rig.Cam0, "Moniker1Res=640X480X30", "Moniker1Pos=0;0", "Moniker1Use=1",
            "Moniker2=" + Rig.Cam1, "Moniker2Res=320X240X30", "Moniker2Pos=640;0", "Moniker2Use=1" };

        static string[] OneCam(string res, params string[] more)
        {
            return new[] { "Moniker1=" + Rig.Cam0, "Moniker1Res=" + res, "Moniker1Pos=0;0", "Moniker1Use=1" }.Concat(more).ToArray();
        }

        [Fact]
        public void FirstStartTakesFirstCameraAt640x480AndSavesSettings()
        {
            // With no Moniker keys saved, Start takes the first device and writes its defaults,
            // read back here through a fresh Configurer.
            using (Rig rig = new Rig())
            {
                VideoWorker w = rig.Start();
                Assert.True(w.isactivecam);
                Assert.Equal(1, w.GetCamLen());
                Assert.Equal(new Size(640, 480), w.GetMixerSize());
                Assert.Equal(Rig.Cam0, rig.Setting("Moniker1"));
                Assert.Equal("640X480X30", rig.Setting("Moniker1Res"));
                Assert.Equal("0;0", rig.Setting("Moniker1Pos"));
                Assert.Equal("1", rig.Setting("Moniker1Use"));
                Assert.Equal("15", rig.Setting("FrameRate"));
                Assert.Equal("xvid", rig.Setting("Codec"));
                Assert.Equal("10", rig.Setting("ClipDuration"));
                Assert.Equal("30000", rig.Setting("TotalClipSize"));
            }
        }

        [Fact]
        public void FirstStartWithoutXvidTakesTheInstalledCodec()
        {
            // this machine's one compressor, made another one than xvid for this test
            string[] codecs = (string[])typeof(FilterInfoCollection).GetField("Compressors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string xvid = codecs[0];
            // Compressors is a static array, so the renamed entry is seen by every
            // FilterInfoCollection until finally restores it; tests run one at a time, so no other
            // test sees the change.
            codecs[0] = xvid.Replace("xvid", "mjpg");
            try
            {
                using (Rig rig = new Rig())
                {
                    Assert.True(rig.Start().isactivecam);
                    // The saved codec is the one taken from the renamed compressor.
                    Assert.Equal("mjpg", rig.Setting("Codec"));
                }
            }
            finally
            {
                codecs[0] = xvid;
            }
        }

        [Fact]
        public void TwoSavedCamerasAreMixedAtTheirPositions()
        {
            using (Rig rig = new Rig(TwoCams))
            {
                VideoWorker w = rig.Start();
                Assert.Equal(2, w.GetCamLen());
                Assert.Equal(new Size(960, 480), w.GetMixerSize());
                // Record starts writing, pumps 700 ms, waits for the stop and expects exactly one
                // clip.
                Clip c = rig.Record(700);
                int last = c.Frames.Count - 1;
                // x 320 lies in the first camera's 640-wide area and x 800 in the second's, which
                // starts at x 640.
                Assert.Equal(Blue, c.Pixel(last, 320, 100));
                Assert.Equal(Green, c.Pixel(last, 800, 100));
            }
        }

        [Fact]
        public void RecordingLeavesOneClipWithPictureAndTextPanel()
        {
            using (Rig rig = new Rig())
            {
                rig.Start();
                Clip c = rig.Record(1000);
                Assert.Equal(640, c.Width);
                Assert.Equal(480, c.Height);
                Assert.True(c.Frames.Count > 5);
                // The frame count in the main header must match the 00db chunks in movi, and an
                // idx1 chunk must exist, so the file was finished on stop.
                Assert.Equal(c.Frames.Count, c.TotalFrames);
                Assert.True(c.Indexed);
                // Near the top-left corner (x 3, y 10) is the grey panel; x 320, y 100 is the
                // camera picture.
                Assert.Equal(Grey, c.Pixel(0, 3, 10));
                Assert.Equal(Blue, c.Pixel(0, 320, 100));
            }
        }

        [Fact]
        public void AutoStartWriteWithSavedCodecRecords()
        {
            using (Rig rig = new Rig(OneCam("320X240X30", "Codec=xvid", "AutoStartWrite=1")))
            {
                rig.Start();
                // AutoStartWrite=1 starts recording on its own during Start, so the test only
                // waits and stops it.
                Rig.Pump(500);
                rig.Worker.StopWriteWait();
                Clip c = new Clip(Assert.Single(rig.Worker.GetVideoFiles()).FullName);
                Assert.True(c.Frames.Count > 0);
                Assert.Equal("1", rig.Setting("AutoStartWrite"));
            }
        }

        [Fact]
        public void RestartWriteStartsNewClipAndOldestIsDeletedPastTotalSize()
        {
            using (Rig rig = new Rig(OneCam("320X240X30", "TotalClipSize=12")))
            {
                string old = Path.Combine(rig.Dir, "old.avi");
                // 10 << 20 bytes is 10 MiB, dated an hour back; GetVideoFiles lists the newest
                // first, so the new clip is names[0] and old.avi names[1].
                File.WriteAllBytes(old, new byte[10 << 20]);
                File.SetLastWriteTime(old, DateTime.Now.AddHours(-1));
                VideoWorker w = rig.Start();
                w.StartWrite();
                Rig.Pump(1500);
                string[] names = w.GetVideoFiles().Select(f => f.Name).ToArray();
                Assert.Equal("old.avi", names[1]);
                string first = names[0];

                // RestartWrite closes the clip and opens another; with the 12 MB limit passed, the
                // oldest file, old.avi, is deleted while both clips stay.
                w.RestartWrite();
                Rig.Pump(1000);
                names = w.GetVideoFiles().Select(f => f.Name).ToArray();
                Assert.False(File.Exists(old));
                Assert.Equal(2, names.Length);
                Assert.NotEqual(first, names[0]);
                Assert.Equal(first, names[1]);
            }
        }

        [Fact]
        public void SizeLimitBelowTheOpenClipKeepsIt()
        {
            // A limit of 0 puts any total over it, yet the clip being written must survive.
            using (Rig rig = new Rig(OneCam("320X240X30", "TotalClipSize=0")))
            {
                // whole megabytes per file add up to less than their sum
                for (int i = 1; i <= 2; i++)
                {
                    string old = Path.Combine(rig.Dir, "old" + i + ".avi");
                    // 3 << 19 bytes is 1.5 MiB, so two files hold 3 MiB but count as 1 + 1 = 2 in
                    // whole megabytes.
                    File.WriteAllBytes(old, new byte[3 << 19]);
                    File.SetLastWriteTime(old, DateTime.Now.AddHours(-i));
                }
                VideoWorker w = rig.Start();
                w.StartWrite();
                Rig.Pump(300);
                w.RestartWrite();
                Rig.Pump(700);
                w.StopWriteWait();
                // The old files and the clip closed by RestartWrite are gone; only the clip open
                // at that point is left.
                Clip c = new Clip(Assert.Single(w.GetVideoFiles()).FullName);
                Assert.True(c.Frames.Count > 0);
            }
        }

        [Fact]
        public void GpsNotOpenWithin3SecondsIsTurnedOffAndSaved()
        {
            // GPSWorker on COM1 does not open, so within 3 seconds UseGPS is set to 0 in the INI;
            // the 3500 ms pump leaves half a second spare.
            using (Rig rig = new Rig(OneCam("320X240X30", "UseGPS=1")))
            {
                rig.Start();
                Assert.Equal("1", rig.Setting("UseGPS"));
                Rig.Pump(3500);
                Assert.Equal("0", rig.Setting("UseGPS"));
            }
        }

        [Fact]
        public void OutputSettingAndSetMixerChooseThePicture()
        {
            using (Rig rig = new Rig(TwoCams.Concat(new[] { "Output=1" }).ToArray()))
            {
                VideoWorker w = rig.Start();
                // Output=1 shows the second camera over the whole panel, so any point is green.
                Assert.Equal(Green, rig.Screen(0.3, 0.25));
                w.SetMixer(-1);
                Rig.Pump(500);
                // SetMixer(-1) shows the 960-wide mixed frame: 0.3 of the width is x 288, in the
                // first camera's area, and 0.9 is x 864, past 640 in the second's.
                Assert.Equal(Blue, rig.Screen(0.3, 0.25));
                Assert.Equal(Green, rig.Screen(0.9, 0.25));
                w.SetMixer(0);
                Rig.Pump(500);
                // SetMixer(0) shows the first camera over the whole panel.
                Assert.Equal(Blue, rig.Screen(0.9, 0.25));

                // without screen updating the choice is taken at once and shown once it is back on
                w.NeedUpdate = false;
                // The two-second wait checks that SetMixer returns without blocking while
                // NeedUpdate is false.
                Assert.True(Task.Run(() => w.SetMixer(1)).Wait(2000));
                w.NeedUpdate = true;
                Rig.Pump(500);
                Assert.Equal(Green, rig.Screen(0.3, 0.25));
            }
        }

        [Fact]
        public void ShutDownWhileRecordingLeavesCompleteClip()
        {
            using (Rig rig = new Rig())
            {
                rig.Start().StartWrite();
                Rig.Pump(700);
                // The path is read while recording, since Rig.ShutDown clears Worker.
                string file = Assert.Single(rig.Worker.GetVideoFiles()).FullName;
                // a second ShutDown, as after the one that Init makes itself, finds nothing to free
                rig.Worker.ShutDown();
                rig.ShutDown();
                // Frame count, header total and idx1 show ShutDown finished the clip while it was
                // being written.
                Clip c = new Clip(file);
                Assert.True(c.Frames.Count > 0);
                Assert.Equal(c.Frames.Count, c.TotalFrames);
                Assert.True(c.Indexed);
            }
        }

        [Fact]
        public void SettingsScreenFindsWrittenCameraAndReadsFourCC()
        {
            using (Rig rig = new Rig())
            {
                VideoWorker w = rig.Start();
                // After a first start only the first device is saved, so cams[1] is not yet
                // assigned to any camera number.
                VideoSourceInfo cam1 = w.cams[1];
                // Saving it as camera 3 applies the resolution, position and use to that same
                // object, which FindFreeCam(3) then returns.
                w.WriteCamConfig(3, cam1.Moniker, "320X240X30", "10;20", true);
                Assert.Same(cam1, w.FindFreeCam(3));
                Assert.Equal("320X240X30", w.GetVideoCapabilities(cam1.currentvc));
                Assert.Equal(new Point(10, 20), cam1.Pos);
                Assert.True(cam1.mixeruse);

                // Empty resolution and position with use off reset Pos to Point.Empty and clear
                // mixeruse, and the camera is still found.
                w.WriteCamConfig(3, cam1.Moniker, "", "", false);
                Assert.Same(cam1, w.FindFreeCam(3));
                Assert.Equal(Point.Empty, cam1.Pos);
                Assert.False(cam1.mixeruse);

                // a camera already in use and a number with no camera saved are not found
                w.WriteCamConfig(3, w.cams[0].Moniker, "", "", true);
                Assert.Null(w.FindFreeCam(3));
                Assert.Null(w.FindFreeCam(4));

                // The xvid compressor's moniker gives "xvid", a bare four-letter string comes back
                // as it is, and this device path gives an empty string.
                Assert.Equal("xvid", w.GetFourCC(w.videocodecs[0].MonikerString));
                Assert.Equal("abcd", w.GetFourCC("abcd"));
                Assert.Equal("", w.GetFourCC(@"@device:cm:x\mjpeg"));
            }
        }
    }
}
