// Replacement of the COM AVI reader registered as ProgID myAVI.myAVIcls, written from its callers
// in both parts. It reads RIFF AVI files whose video is uncompressed 24-bit and hands out each
// frame's bits as a 24-bit DIB holds them: rows bottom row first.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace myAVI
{
    public class myAVIcls
    {
        // One stream of the file: its strh and strf fields, and where its frame chunks lie.
        private class AviStream
        {
            public string Type;
            public uint Scale;
            public uint Rate;
            public int Height;
            public short BitCount;
            public uint Compression;
            public List<(long Offset, int Size)> Frames = new List<(long, int)>();
        }

        private FileStream _file;
        private BinaryReader _reader;
        private List<AviStream> _streams = new List<AviStream>();
        private AviStream _video;
        private int _next;
        private Stopwatch _sinceFrame = new Stopwatch();

        /// <summary>
        /// A Windows path opens here with "\" as "/" and the drive C: as the folder that DRIVE_C
        /// names, or the current folder where it is unset.
        /// </summary>
        public bool openAVIFile(string path)
        {
            path = path.Replace('\\', '/');
            if (path.StartsWith("C:", StringComparison.OrdinalIgnoreCase))
            {
                string drive = Environment.GetEnvironmentVariable("DRIVE_C");
                path = (string.IsNullOrEmpty(drive) ? Directory.GetCurrentDirectory() : drive) + path.Substring(2);
            }
            try
            {
                _file = File.OpenRead(path);
                _reader = new BinaryReader(_file, Encoding.ASCII);
                string riff = ReadId();
                _reader.ReadUInt32();
                if (riff != "RIFF" || ReadId() != "AVI ")
                {
                    closeFrames();
                    return false;
                }
                Scan(0, _file.Length);
                return true;
            }
            catch (IOException)
            {
                closeFrames();
                return false;
            }
        }

        private string ReadId()
        {
            return Encoding.ASCII.GetString(_reader.ReadBytes(4));
        }

        // Walks the chunks from start to end, into every RIFF and LIST, noting each stream's
        // headers and its frame chunks ("00db", "00dc" for stream 0).
        private void Scan(long start, long end)
        {
            for (long pos = start; pos + 8 <= end; )
            {
                _file.Position = pos;
                string id = ReadId();
                long size = _reader.ReadUInt32();
                long data = pos + 8;
                if (id == "RIFF" || id == "LIST")
                    Scan(data + 4, Math.Min(data + size, end));
                else if (id == "strh")
                {
                    var s = new AviStream { Type = ReadId() };
                    _file.Position = data + 20;
                    s.Scale = _reader.ReadUInt32();
                    s.Rate = _reader.ReadUInt32();
                    _streams.Add(s);
                }
                else if (id == "strf" && _streams.Count > 0)
                {
                    AviStream s = _streams[_streams.Count - 1];
                    _file.Position = data + 8;
                    s.Height = _reader.ReadInt32();
                    _reader.ReadInt16();
                    s.BitCount = _reader.ReadInt16();
                    s.Compression = _reader.ReadUInt32();
                }
                else if ((id.EndsWith("db") || id.EndsWith("dc")) && int.TryParse(id.Substring(0, 2), out int n) && n < _streams.Count)
                    _streams[n].Frames.Add((data, (int)size));
                pos = data + size + (size & 1);
            }
        }

        /// <summary>
        /// Opens the first video stream; false where there is none or it is not uncompressed 24-bit.
        /// </summary>
        public bool getStream()
        {
            _video = _streams.Find(s => s.Type == "vids");
            if (_video == null || _video.BitCount != 24 || _video.Compression != 0)
            {
                _video = null;
                return false;
            }
            return true;
        }

        public int getTotalNumberOfFrames()
        {
            return _video == null ? 0 : _video.Frames.Count;
        }

        public int videoFPS()
        {
            return _video == null || _video.Scale == 0 ? 0 : (int)Math.Round((double)_video.Rate / _video.Scale);
        }

        /// <summary>
        /// The next frame, no sooner than 1/fps after the one before; the first again after the last.
        /// stream is the one that getStream opened: the parts pass 0.
        /// </summary>
        public byte[] getFrameRGBBits(int stream, long fps)
        {
            if (_video == null || _file == null)
                throw new InvalidOperationException("no video stream is open");
            TimeSpan wait = TimeSpan.FromSeconds(1.0 / fps) - _sinceFrame.Elapsed;
            if (_sinceFrame.IsRunning && wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            _sinceFrame.Restart();

            var (offset, size) = _video.Frames[_next];
            _next = (_next + 1) % _video.Frames.Count;
            byte[] bits = new byte[size];
            _file.Position = offset;
            // A negative height marks a top-down DIB: its rows are turned bottom row first.
            int height = Math.Abs(_video.Height), row = size / height;
            for (int y = 0; y < height; y++)
                _file.ReadExactly(bits, (_video.Height < 0 ? height - 1 - y : y) * row, row);
            return bits;
        }

        public void closeFrames()
        {
            _file?.Dispose();
            _file = null;
        }
    }
}
