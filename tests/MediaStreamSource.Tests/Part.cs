using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using Silverlight;
using Xunit;

namespace MediaStreamSource.Tests
{
    /// <summary>
    /// A part started through its App as the launcher starts it, with C: at a folder of its own.
    /// </summary>
    public sealed class Part : IDisposable
    {
        // The picture's top and bottom halves, as the player shows a pixel of each.
        public static readonly byte[] TopPixel = { 10, 20, 30, 255 };
        public static readonly byte[] BottomPixel = { 40, 50, 60, 255 };

        private readonly string _driveC = Directory.CreateTempSubdirectory().FullName;

        public Part(Type app)
        {
            Environment.SetEnvironmentVariable("DRIVE_C", _driveC);
            Host.Start(app.Assembly);
        }

        public MediaElement Player
        {
            get { return (MediaElement)Host.Find("mediaPlayer"); }
        }

        public void Click(string name)
        {
            Host.Click((Button)Host.Find(name));
        }

        /// <summary>
        /// Plays the AVI, written at the part's path, until three frames show, then closes the
        /// stream; gives the frames shown.
        /// </summary>
        public int PlayThenClose(string windowsPath, int rate)
        {
            WriteAvi(windowsPath, rate);
            Click("OpenStream");
            WaitFor(() => Player.FramesShown >= 3);
            Click("CloseStream");
            return Player.FramesShown;
        }

        /// <summary>
        /// Writes an uncompressed 24-bit 640x480 AVI of two frames at rate frames a second to the
        /// part's Windows path under C:; with halvesSwapped, the second frame is the first upside down.
        /// </summary>
        public void WriteAvi(string windowsPath, int rate, bool halvesSwapped = false)
        {
            string path = _driveC + windowsPath.Substring(2).Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A DIB holds the bottom row first.
            byte[] frame = new byte[640 * 480 * 3];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (i < frame.Length / 2 ? BottomPixel : TopPixel)[i % 3];
            byte[] second = halvesSwapped ? frame[(frame.Length / 2)..].Concat(frame[..(frame.Length / 2)]).ToArray() : frame;
            byte[] strh = Chunk("strh", Ascii("vids"), Ints(0, 0, 0, 0, 1, rate, 0, 2, 0, 0, 0, 0, 0));
            byte[] strf = Chunk("strf", Ints(40, 640, 480, 1 | 24 << 16, 0, 0, 0, 0, 0, 0));
            File.WriteAllBytes(path, Chunk("RIFF", Ascii("AVI "),
                Chunk("LIST", Ascii("hdrl"), Chunk("LIST", Ascii("strl"), strh, strf)),
                Chunk("LIST", Ascii("movi"), Chunk("00db", frame), Chunk("00db", second))));
        }

        private static byte[] Ascii(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        private static byte[] Ints(params int[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        private static byte[] Chunk(string id, params byte[][] data)
        {
            byte[] body = data.SelectMany(d => d).ToArray();
            return Ascii(id).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
        }

        /// <summary>
        /// How many AVI files the process holds open.
        /// </summary>
        public static int OpenAvis()
        {
            return new DirectoryInfo("/proc/self/fd").GetFiles().Count(fd => fd.LinkTarget?.EndsWith(".avi") == true);
        }

        public static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Directory.Delete(_driveC, true);
        }
    }
}
