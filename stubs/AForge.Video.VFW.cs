// Stand-in for the Video for Windows part of the AForge.NET video library (namespace
// AForge.Video.VFW), changed as the project uses it: AVIWriter also takes a sound stream. There is
// no Video for Windows and there are no codecs on these machines: AVIWriter writes a RIFF AVI
// itself, with a video stream of uncompressed 24-bit frames (the bottom-up buffer stored as a DIB)
// whatever codec is named and, when an audio rate is given, a 16-bit mono PCM stream. Dispose
// writes the idx1 index and completes the headers.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AForge.Video.VFW
{
    internal static class Win32
    {
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public class WAVEFORMATEX
        {
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public int nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            public short cbSize;
        }
    }

    public class AVIWriter : IDisposable
    {
        private BinaryWriter file;
        private BinaryWriter index;
        private byte[] row;
        private byte[] sound;
        private int width;
        private int height;
        private int audioRate;
        private int frames;
        private int audioBytes;
        private long movi;

        public int FrameRate = 25;
        public int Quality = -1;

        public AVIWriter()
        {
        }

        public AVIWriter(string codec)
        {
        }

        /// <summary>
        /// Frames written to the open file
        /// </summary>
        public int Position
        {
            get { return frames; }
        }

        public void Open(string fileName, int width, int height, int audioRate)
        {
            this.width = width;
            this.height = height;
            this.audioRate = audioRate;
            // DIB rows are padded to 4 bytes
            row = new byte[(width * 3 + 3) & ~3];
            sound = new byte[audioRate / FrameRate * 2];
            frames = 0;
            audioBytes = 0;
            file = new BinaryWriter(new FileStream(fileName, FileMode.Create));
            index = new BinaryWriter(new MemoryStream());
            WriteHeaders(0, 0);
            movi = file.BaseStream.Position - 4;
        }

        public void AddFramePtr(IntPtr frame, IntPtr audio)
        {
            Chunk("00db", row.Length * height);
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(frame + y * width * 3, row, 0, width * 3);
                file.Write(row);
            }
            if (audioRate > 0)
            {
                Chunk("01wb", sound.Length);
                Marshal.Copy(audio, sound, 0, sound.Length);
                file.Write(sound);
                audioBytes += sound.Length;
            }
            frames++;
        }

        public void Dispose()
        {
            if (file == null)
                return;
            int moviSize = (int)(file.BaseStream.Position - movi);
            Fourcc("idx1");
            file.Write((int)index.BaseStream.Length);
            file.Write(((MemoryStream)index.BaseStream).ToArray());
            WriteHeaders((int)file.BaseStream.Length - 8, moviSize);
            file.Close();
            file = null;
        }

        private void Chunk(string fourcc, int size)
        {
            // the index gives each chunk's offset from the 'movi' code; 0x10 marks a key frame
            index.Write(System.Text.Encoding.ASCII.GetBytes(fourcc));
            index.Write(0x10);
            index.Write((int)(file.BaseStream.Position - movi));
            index.Write(size);
            Fourcc(fourcc);
            file.Write(size);
        }

        private void Fourcc(string fourcc)
        {
            file.Write(System.Text.Encoding.ASCII.GetBytes(fourcc));
        }

        private void WriteHeaders(int riffSize, int moviSize)
        {
            bool audio = audioRate > 0;
            int frameSize = row.Length * height;

            file.Seek(0, SeekOrigin.Begin);
            Fourcc("RIFF"); file.Write(riffSize); Fourcc("AVI ");
            Fourcc("LIST"); file.Write(audio ? 294 : 192); Fourcc("hdrl");

            Fourcc("avih"); file.Write(56);
            file.Write(1000000 / FrameRate);
            file.Write(frameSize * FrameRate);
            file.Write(0);
            file.Write(0x10); // AVIF_HASINDEX
            file.Write(frames);
            file.Write(0);
            file.Write(audio ? 2 : 1);
            file.Write(frameSize);
            file.Write(width);
            file.Write(height);
            file.Write(new byte[16]);

            Fourcc("LIST"); file.Write(116); Fourcc("strl");
            StreamHeader("vids", 1, FrameRate, frames, frameSize, 0);
            // BITMAPINFOHEADER: 24-bit BI_RGB
            Fourcc("strf"); file.Write(40);
            file.Write(40);
            file.Write(width);
            file.Write(height);
            file.Write((short)1);
            file.Write((short)24);
            file.Write(0);
            file.Write(frameSize);
            file.Write(new byte[16]);

            if (audio)
            {
                Fourcc("LIST"); file.Write(94); Fourcc("strl");
                StreamHeader("auds", 2, audioRate * 2, audioBytes / 2, sound.Length, 2);
                // WAVEFORMATEX: PCM, mono, 16 bits
                Fourcc("strf"); file.Write(18);
                file.Write((short)1);
                file.Write((short)1);
                file.Write(audioRate);
                file.Write(audioRate * 2);
                file.Write((short)2);
                file.Write((short)16);
                file.Write((short)0);
            }

            Fourcc("LIST"); file.Write(moviSize); Fourcc("movi");
        }

        private void StreamHeader(string type, int scale, int rate, int length, int bufferSize, int sampleSize)
        {
            Fourcc("strh"); file.Write(56);
            Fourcc(type);
            file.Write(0); // fccHandler: stored uncompressed
            file.Write(0);
            file.Write(0);
            file.Write(0);
            file.Write(scale);
            file.Write(rate);
            file.Write(0);
            file.Write(length);
            file.Write(bufferSize);
            file.Write(-1);
            file.Write(sampleSize);
            file.Write(new byte[8]);
        }
    }
}
