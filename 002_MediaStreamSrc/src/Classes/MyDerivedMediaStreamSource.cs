using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Runtime.InteropServices.Automation;
using System.Threading;




namespace MediaStreamSrc.Classes
{
    /// <summary>
    /// One converted frame and the time it was queued.
    /// </summary>
    public class Sample
    {
        DateTime Time;
        byte[] Buffer;

        public DateTime sampleTime { get { return Time; } set { Time = value;} }
        public byte[] sampleBuffer { get { return Buffer; } set { Buffer = value;} }
    }
    public class MyDerivedMediaStreamSource : MediaStreamSource
    {
        private const int _frameWidth = 640;
        private const int _frameHeight = 480;
        private const int _framePixelSize = 4;
        /// <summary>
        /// 640 x 480 x 4 = 1,228,800 bytes, the length of every sample written and reported.
        /// </summary>
        private const int _count = _frameWidth * _frameHeight * _framePixelSize;
        private const int _frameStreamSize = _frameWidth * _frameHeight * _framePixelSize;
        /// <summary>
        /// Once 15 frames are waiting, the producer drops the oldest, so the queue never holds more
        /// than 15.
        /// </summary>
        private const int numberOfSamplesBuffer = 15;
        
        
        private long _timeStamp = 0;
        private MemoryStream _stream = new MemoryStream(_count);
        private int _offset = 0;
        private Queue<Sample> sampleBufferList = new Queue<Sample>();
        public string _filepath = @"C:\Users\SampleUser\Desktop\Golf Swings\GolfSwings\Player\player_swing.avi_out.avi";
        private int numFrames = 0;

        /// <summary>
        /// The wait for a frame, in seconds, is whatever the static _speed holds at construction:
        /// 30 by default, or the rate left by an earlier stream.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromSeconds(_speed);
        private MediaStreamDescription _videoDesc;
        private Dictionary<MediaSampleAttributeKeys, string> emptyDictionary = new Dictionary<MediaSampleAttributeKeys, string>();

        BackgroundWorker _worker = new BackgroundWorker();

        private byte[] RGB_Sample = new byte[_frameWidth * _frameHeight * 3];
        private byte[] RGBA_Sample;

        /// <summary>
        /// Matches the Flip checkbox, which starts checked.
        /// </summary>
        private bool _flipped = true;

        public MyDerivedMediaStreamSource(){
        }
        protected override void OpenMediaAsync()
        {
            List<MediaStreamDescription> availableStreams = new List<MediaStreamDescription>();

            Dictionary<MediaStreamAttributeKeys, string> streamAttribs =
                new Dictionary<MediaStreamAttributeKeys, string>();
            Dictionary<MediaSourceAttributesKeys, string> mediaSourceAttributes =
                new Dictionary<MediaSourceAttributesKeys, string>();

            // Uncompressed RGBA at 640x480, so every sample must be exactly _count bytes.
            streamAttribs[MediaStreamAttributeKeys.VideoFourCC] = "RGBA";
            streamAttribs[MediaStreamAttributeKeys.Height] = _frameHeight.ToString();
            streamAttribs[MediaStreamAttributeKeys.Width] = _frameWidth.ToString();

            _videoDesc = new MediaStreamDescription(MediaStreamType.Video, streamAttribs);
            availableStreams.Add(_videoDesc);

            // A zero duration and no seeking present this as a live stream.
            mediaSourceAttributes[MediaSourceAttributesKeys.Duration] =
                TimeSpan.FromSeconds(0).Ticks.ToString();
            mediaSourceAttributes[MediaSourceAttributesKeys.CanSeek] =
                false.ToString();

            // MediaStreamSource.ReportOpenMediaCompleted() Method
            // Signals the pipeline that the media source has been initialized and has metadata available.
            // After this method is called, the MediaElement renders the video provided by the media source
            // and can back it up with an audio provided by the media source.
            // MediaStreamSource inherits a method called ReportOpenMediaCompleted() so we can use the
            // base keyword to specify that the method being called should come from the base class to
            // which MyDerivedMediaStreamSource belongs
            base.ReportOpenMediaCompleted(mediaSourceAttributes, availableStreams);
        }

        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            if (mediaStreamType == MediaStreamType.Video)
            {
                // A sample request can block for up to the timeout, so it runs on its own thread
                // and GetSampleAsync returns at once.
                Thread sampleThread = new Thread(new ThreadStart(retrieveSampleThread));
                sampleThread.Start();
            }
        }

        protected override void SeekAsync(long seekToTime)
        {
            // The timestamp moves to the seek point so later samples continue from there.
            _timeStamp = seekToTime;
            base.ReportSeekCompleted(seekToTime);
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
        }

        protected override void CloseMedia()
        {
            // Clear all when finished. The worker stops, and checks _done under the same lock
            // before it touches the queue.
            lock (this)
            {
                _done = true;
                sampleBufferList.Clear();
                sampleBufferList = null;
            }

            _stream.Close();
            _stream = null;
        }

        /// <summary>
        /// Stops this source's worker, after the frame it is on.
        /// </summary>
        public void closeStream() { _done = true; }

        /// <summary>
        /// Clearing drops frames converted with the old orientation, so the change shows on the
        /// next sample.
        /// </summary>
        public void flipped(bool val) { _flipped = val; lock (this) { sampleBufferList.Clear(); } }

        private void retrieveSampleThread()
        {
            _offset = 0;
            // The one MemoryStream is rewritten from position 0 for each sample, so the offset is
            // always 0.
            _stream.Seek(0, SeekOrigin.Begin);
            Sample sample = null;
            lock (this)
            {
                // Monitor.Wait releases the lock until the producer pulses, and waits again if
                // another request or a flip emptied the queue first. On timeout, progress 0
                // reports buffering and no sample is completed for this request.
                while (sampleBufferList.Count == 0)
                {
                    if (!Monitor.Wait(this, timeout))
                    {
                        base.ReportGetSampleProgress(0);
                        return;
                    }
                }
                sample = sampleBufferList.Dequeue();
                // Wakes another request thread waiting on the same lock.
                Monitor.Pulse(this);
            }

            _stream.Write(sample.sampleBuffer, 0, _count);

            MediaStreamSample mediaSample = new MediaStreamSample(_videoDesc, _stream, _offset, _count, _timeStamp, emptyDictionary);
            // FromSeconds keeps whole milliseconds. At 30 fps the step is 33 ms = 330,000 ticks,
            // doubled to 660,000.
            _timeStamp += TimeSpan.FromSeconds(1.0 / _speed).Ticks * 2;

            // base is used to indicate the type of method should be searched for
            // If we had created a ReportGetSampleProgress method within this class
            // the base keyword specifies that ReportGetSampleProgress
            // method as defined in the "Base" class should be called
            // We are being more specific in our method call because MyDerivedMediaStreamSource
            // does not define a ReportGetSampleCompleted method, so we move up in the hierarchy
            // until we find a class that does, eventually finding it in the MediaStreamsource.
            // base is not always required when calling methods in derived classes, but it is good
            // practice to always use the base keyword to ensure the correct method is called
            base.ReportGetSampleCompleted(mediaSample);
        }
        public bool startStreamThread()
        {
            // COM automation exists only in an elevated out-of-browser app. Otherwise no worker
            // starts and the page sets no source.
            if (AutomationFactory.IsAvailable)
            {
                _done = false;
                _worker.WorkerReportsProgress = true;

                _worker.DoWork += (s, ex) =>
                {
                    dynamic dynVid = AutomationFactory.CreateObject("myAVI.myAVIcls");
                    // open frames of video
                    if (!dynVid.openAVIFile(_filepath))
                    {
                        // After either failure the worker ends without queuing frames, and
                        // requests only time out.
                        dynVid.closeFrames();
                        return;
                    }
                    if (!dynVid.getStream())
                    {
                        dynVid.closeFrames();
                        return;
                    }

                    numFrames = dynVid.getTotalNumberOfFrames();
                    
                    // The static rate also sets the timestamp step for sample requests. Zero falls
                    // back to 30.
                    MyDerivedMediaStreamSource._speed = dynVid.videoFPS();
                    if(_speed == 0) _speed = 30;
                   
                    int j = 0;
                    // 3 bytes per RGB pixel, so a row is 640 x 3 = 1,920 bytes.
                    int rgbPixelSize = 3;
                    int framewidthmultiple = _frameWidth * rgbPixelSize;

                    while (!_done)
                    {
                        RGB_Sample = dynVid.getFrameRGBBits(0, _speed);
                        // A new array each frame, so the conversion does not overwrite a queued frame.
                        RGBA_Sample = new byte[_count];
                        j = 0;
                        if (!_flipped)
                        {
                            // Each 3-byte pixel is copied in order with alpha 255 added. For
                            // example, pixel 2 reads bytes 6 to 8 and writes bytes 8 to 11.
                            for (int i = 0; i < RGB_Sample.Length; i += rgbPixelSize)
                            {
                                RGBA_Sample[j] = RGB_Sample[i];
                                RGBA_Sample[j + 1] = RGB_Sample[i + 1];
                                RGBA_Sample[j + 2] = RGB_Sample[i + 2];
                                RGBA_Sample[j + 3] = 255;
                                j += _framePixelSize;
                            }
                        }
                        else
                        {
                            int index;
                            // Rows are read from last to first. For a 921,600-byte frame, the
                            // first i is 921,599 and the first index is 919,680, the start of row
                            // 479.
                            for (int i = RGB_Sample.Length - 1; i > -1; i -= framewidthmultiple)
                            {
                                for (int k = 0; k < _frameWidth; k++)
                                {
                                    index = i - framewidthmultiple + k * rgbPixelSize + 1;
                                    RGBA_Sample[j] = RGB_Sample[index];
                                    RGBA_Sample[j + 1] = RGB_Sample[index + 1];
                                    RGBA_Sample[j + 2] = RGB_Sample[index + 2];
                                    RGBA_Sample[j + 3] = 255;
                                    j += _framePixelSize;
                                }
                            }
                        }

                        Sample sample = new Sample();
                        sample.sampleBuffer = RGBA_Sample;
                        sample.sampleTime = DateTime.Now;
                        lock (this)
                        {
                            // A closed source has no queue any more.
                            if (_done) break;
                            // Dropping the oldest frame keeps the producer from ever waiting on
                            // the consumer.
                            if (sampleBufferList.Count == numberOfSamplesBuffer)
                            {
                                sampleBufferList.Dequeue();
                            }
                            sampleBufferList.Enqueue(sample);
                            // Wakes a request thread waiting in retrieveSampleThread.
                            Monitor.Pulse(this);
                        }
                    }

                    dynVid.closeFrames();
                };

                _worker.ProgressChanged += (s, ex) =>
                {
                };
                _worker.RunWorkerCompleted += (s, ex) =>
                {
                };

                _worker.RunWorkerAsync();
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Static, so it is shared by every instance and set by whichever worker ran last.
        /// </summary>
        public static long _speed = 30;
        private bool _done = true;
    }
}
