// Stand-in of Silverlight's media pipeline (System.Windows.Media and MediaElement): the
// MediaStreamSource that the parts derive from, and a plain renderer that drives it. It draws
// nothing: a frame shown is kept as its bytes.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows.Media
{
    public enum MediaStreamType
    {
        Video
    }

    public enum MediaStreamAttributeKeys
    {
        VideoFourCC,
        Height,
        Width
    }

    public enum MediaSourceAttributesKeys
    {
        Duration,
        CanSeek
    }

    // The parts only name these two as types.
    public enum MediaSampleAttributeKeys
    {
    }

    public enum MediaStreamSourceDiagnosticKind
    {
    }

    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Stopped
    }

    public class MediaStreamDescription
    {
        // The renderer reads nothing from it: it shows each sample's bytes as they come.
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
        }
    }

    public class MediaStreamSample
    {
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count, long timestamp, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            Stream = stream;
            Offset = offset;
            Count = count;
            Timestamp = timestamp;
        }

        public Stream Stream { get; private set; }
        public long Offset { get; private set; }
        public long Count { get; private set; }
        public long Timestamp { get; private set; }
    }

    public abstract class MediaStreamSource
    {
        // The player that SetSource gave this source to; each report answers its last request.
        internal MediaElement Player;

        protected internal abstract void OpenMediaAsync();
        protected internal abstract void SeekAsync(long seekToTime);
        protected internal abstract void GetSampleAsync(MediaStreamType mediaStreamType);
        protected internal abstract void CloseMedia();
        protected abstract void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind);
        protected abstract void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription);

        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes, IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            Player.Opened(this);
        }

        protected void ReportSeekCompleted(long timeSeekedTo)
        {
            Player.Next(this, null, false);
        }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            Player.Next(this, mediaStreamSample, false);
        }

        protected void ReportGetSampleProgress(double bufferingProgress)
        {
            Player.Next(this, null, true);
        }
    }
}

namespace System.Windows.Controls
{
    public class MediaElement : FrameworkElement
    {
        private MediaStreamSource _source;
        private byte[] _frame;

        public MediaElementState CurrentState { get; private set; }
        public TimeSpan Position { get; private set; }

        /// <summary>
        /// What the stand-in shows in place of drawing: how many frames it showed, and the last.
        /// </summary>
        public int FramesShown { get; private set; }
        public byte[] Frame
        {
            get { return _frame; }
        }

        public void SetSource(MediaStreamSource source)
        {
            MediaStreamSource old;
            lock (this)
            {
                old = _source;
                _source = source;
                CurrentState = MediaElementState.Opening;
            }
            if (old != null)
                old.CloseMedia();
            source.Player = this;
            new Thread(source.OpenMediaAsync) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (this)
            {
                CurrentState = MediaElementState.Stopped;
            }
        }

        // What a stopped or replaced source reports is ignored.
        private bool Plays(MediaStreamSource source)
        {
            return source == _source && CurrentState != MediaElementState.Stopped;
        }

        internal void Opened(MediaStreamSource source)
        {
            lock (this)
            {
                if (Plays(source))
                    source.SeekAsync(0);
            }
        }

        // Takes the answer to the last request, then asks for the next sample: one request at a time.
        internal void Next(MediaStreamSource source, MediaStreamSample sample, bool buffering)
        {
            lock (this)
            {
                if (!Plays(source))
                    return;
                if (buffering)
                    CurrentState = MediaElementState.Buffering;
                else if (sample != null && sample.Count > 0)
                {
                    // Copied at once: the source rewrites the same stream for its next sample.
                    byte[] frame = new byte[sample.Count];
                    sample.Stream.Seek(sample.Offset, SeekOrigin.Begin);
                    sample.Stream.ReadExactly(frame);
                    _frame = frame;
                    FramesShown++;
                    Position = TimeSpan.FromTicks(sample.Timestamp);
                    CurrentState = MediaElementState.Playing;
                }
                source.GetSampleAsync(MediaStreamType.Video);
            }
        }

        // What the launcher's show prints.
        public override string ToString()
        {
            lock (this)
            {
                return CurrentState + ", " + FramesShown + " frames, position " + Position + (_frame == null ? ""
                    : ", first pixel " + BitConverter.ToString(_frame, 0, 4) + ", last pixel " + BitConverter.ToString(_frame, _frame.Length - 4, 4));
            }
        }
    }
}
