using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices.Automation;
using System.Windows.Interop;


namespace MediaStreamSourceNS.Classes
{
    /// <summary>
    /// This class takes an AVI file and opens them and transforms them into usable byte arrays to pass on as media stream samples
    /// AVI files need to have certain parameters in order to be properly compiled in here
    /// </summary>
    public class MyDerivedMediaStreamSource : MediaStreamSource
    {
        // Video format properties
        private const int _frameWidth = 640;
        private const int _frameHeight = 480;

        // _framePixelSize is the number of bytes per pixel in the back buffer (RGBA format)
        private const int _framePixelSize = 4;
        /// <summary>
        /// 640 x 480 pixels x 4 bytes = 1,228,800 bytes for one RGBA frame.
        /// </summary>
        private const int _frameBufferSize = _frameWidth * _frameHeight * _framePixelSize;


        // Video stream properties
        private const int _frameStreamSize = _frameWidth * _frameHeight * _framePixelSize;
        /// <summary>
        /// Upper bound on queued frames; when full, the producer drops the oldest frame so playback
        /// stays near the newest frames.
        /// </summary>
        private const int numberOfSamplesBuffer = 15;

        private long _currentTime = 0;
        private MediaStreamDescription _videoDesc;

        // Back buffer to store the video samples
        private MemoryStream _frameStream = new MemoryStream(_frameStreamSize);
        private int _frameStreamOffset = 0;

        //This is the queue of buffered samples waiting to be passed on
        Queue<Sample> sampleBufferList = new Queue<Sample>(); //size defined by const

        /// <summary>
        /// The wait for a frame, in seconds, is whatever the static _speed holds at construction:
        /// 30 by default, or the rate left by an earlier stream.
        /// </summary>
        TimeSpan timeout = TimeSpan.FromSeconds(_speed);

        public static long _speed = 30;

        //Primitive sample dictionary allocated once than and again passed onto to MediaStreamSample constructor
        Dictionary<MediaSampleAttributeKeys, string> emptyDictionary = new Dictionary<MediaSampleAttributeKeys, string>();

        private bool _done = true;

        private BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// The worker opens this path, so it must point to an AVI file whose frames match 640 x
        /// 480.
        /// </summary>
        public string _filepath = "C:\\Users\\Jane Doe\\Desktop\\Golf Swings\\GolfSwings\\Sample\\sample_swing.avi_out.avi";


        int numFrames = 0;
        /// <summary>
        /// Receives 24-bit frames of 3 bytes per pixel, 921,600 bytes at 640 x 480; the worker
        /// replaces this array with each frame it reads.
        /// </summary>
        byte[] frameBytes = new byte[_frameHeight * _frameWidth * 3]; //24
        /// <summary>
        /// The worker converts each frame into a new array, so the next conversion does not
        /// overwrite a frame that waits in the queue.
        /// </summary>
        byte[] RGBASample; //32

        // Boolean for whether or not to flip the AVI
        private bool _flipped = true;

        // This is used to set the videodescription of the standardizing streaming media source we are creating for the MediaElement
        protected override void OpenMediaAsync()
        {
            // Dictionary used to hold the individual sample stream description objects
            Dictionary<MediaStreamAttributeKeys, string> streamAttributes = new Dictionary<MediaStreamAttributeKeys, string>();

            // Dictionary used to hold the audio & video stream description objects in a List
            List<MediaStreamDescription> mediaStreamDescriptions = new List<MediaStreamDescription>();

            // Dictionary used to hold the attributes about the whole media stream
            Dictionary<MediaSourceAttributesKeys, string> mediaSourceAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            // The FourCC, width and height must match the bytes written per sample,
            // _frameStreamSize.
            streamAttributes[MediaStreamAttributeKeys.VideoFourCC] = "RGBA";
            streamAttributes[MediaStreamAttributeKeys.Height] = _frameHeight.ToString();
            streamAttributes[MediaStreamAttributeKeys.Width] = _frameWidth.ToString();

            //MediaStreamDescription to communicate the description for the video stream
            //The description stores whether or not the stream is currently selected, 
            //which stream it is, how many bits per pixel, the color type, and pixelwidth and height
            _videoDesc = new MediaStreamDescription(MediaStreamType.Video, streamAttributes);

            //Add the stream description above to our list
            mediaStreamDescriptions.Add(_videoDesc);

            // Duration zero and CanSeek false describe an open-ended live stream, so SeekAsync
            // only has to acknowledge.
            mediaSourceAttributes[MediaSourceAttributesKeys.Duration] = TimeSpan.FromSeconds(0).Ticks.ToString(CultureInfo.InvariantCulture);
            mediaSourceAttributes[MediaSourceAttributesKeys.CanSeek] = false.ToString();

            this.ReportOpenMediaCompleted(mediaSourceAttributes, mediaStreamDescriptions);
        }

        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            if (mediaStreamType == MediaStreamType.Video)
            {
                //Retrieve the sample on its own thread
                Thread sampleThread = new Thread(retrieveSampleThread);
                // Each request runs on its own thread so the wait for a buffered frame does not
                // block the caller of GetSampleAsync.
                sampleThread.Start();
            }
        }

        protected override void SeekAsync(long seekToTime)
        {
            ReportSeekCompleted(seekToTime);
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
            throw new NotSupportedException();
        }

        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
            throw new NotSupportedException();
        }

        protected override void CloseMedia()
        {
            // The player has dropped this source, so its worker stops and closes the AVI.
            _done = true;
        }

        //Trying to grab every sample of the buffered queue
        private void retrieveSampleThread()
        {
            // The single back buffer is rewound for every sample, so each sample always spans
            // offset 0 to _frameStreamSize.
            _frameStreamOffset = 0;
            _frameStream.Seek(0, SeekOrigin.Begin);

            //Sample object to pass onto over ReportGetSamplecompleted
            Sample sample = null;

            lock (this)
            {
                // We pull from our buffer so we have something to send back
                if (sampleBufferList.Count == 0)
                {
                    //Wait for a sample until the timeout runs out
                    if (!Monitor.Wait(this, timeout))
                    {
                        // After the timeout with no frame, an empty sample is reported so the
                        // player's request is still answered.
                        MediaStreamSample msEmptySample = new MediaStreamSample(_videoDesc, new MemoryStream(), 0, 0, 0, emptyDictionary);
                        ReportGetSampleCompleted(msEmptySample);
                        return;
                    }
                }
                sample = sampleBufferList.Dequeue();
                // Wakes a thread waiting on this lock after a frame leaves the queue.
                Monitor.Pulse(this);
            }

            // Copy the sample into the back buffer
            _frameStream.Write(sample.sampleBuffer, 0, _frameStreamSize);

            // Create the MediaStreamSample and pass it back.
            MediaStreamSample mediaSample = new MediaStreamSample(_videoDesc, _frameStream, _frameStreamOffset, _frameStreamSize, _currentTime, emptyDictionary);

            // Increment the time for the next sample by twice the frame duration.
            _currentTime += TimeSpan.FromSeconds(1 / ((double)_speed)).Ticks*2;

            // Each timestamp advances by twice the frame duration; at 30 fps that is 2 x 333,333 =
            // 666,666 ticks.
            ReportGetSampleCompleted(mediaSample);
        }

        /// <summary>
        /// Stops this source's worker, after the frame it is on.
        /// </summary>
        public void closeStream()
        {
            _done = true;
        }

        public Boolean startStreamThread()
        {

            // The worker needs COM automation, which is available only with elevated trust;
            // otherwise nothing starts and false is returned.
            if (AutomationFactory.IsAvailable)
            {

                // The worker loop runs while _done is false, until closeStream sets it back to true.
                _done = false;

                _worker.WorkerReportsProgress = true;
                _worker.DoWork += (s, ex) =>
                {

                    dynamic dynCls = AutomationFactory.CreateObject("myAVI.myAVIcls");
                    // Without an open file and video stream, the worker ends without queuing frames.
                    if (!dynCls.openAVIFile(_filepath))
                    {
                        dynCls.closeFrames();
                        return;
                    }
                    if (!dynCls.getStream())
                    {
                        dynCls.closeFrames();
                        return;
                    }
                    numFrames = dynCls.getTotalNumberOfFrames();
                    _speed = dynCls.videoFPS();
                    // A reported frame rate of zero falls back to 30 so the per-sample duration
                    // never divides by zero.
                    if (_speed == 0){ 
                        _speed = 30;
                    }
                    
                int j = 0;
                    while (!_done)
                    {
                        frameBytes = dynCls.getFrameRGBBits(0,_speed); //24 bits
                        RGBASample = new byte[_frameBufferSize];
                        j = 0;
                        if(!_flipped)
                        {
                            for (int k = 0; k < frameBytes.Length; k += 3)
                            {
                                RGBASample[j] = frameBytes[k];
                                RGBASample[j + 1] = frameBytes[k + 1];
                                RGBASample[j + 2] = frameBytes[k + 2];

                                RGBASample[j + 3] = 255;  //alpha

  j += _framePixelSize;
  }


                        }
                        else
                        {
                            // When flipped, rows are read from the last row to the first, which
                            // flips the image vertically.
                            for (int k = frameBytes.Length - 1; k > -1; k-=_frameWidth*3)
                            {
                                for (int idx = 0; idx < _frameWidth; idx++)
                                {
                                    // k starts at the last byte of a row, so k - _frameWidth * 3 +
                                    // 1 is that row's first byte; for the last row, 921,599 -
                                    // 1,920 + 1 = 919,680.
                                    int l = k - _frameWidth * 3 + idx * 3 + 1;

                                    RGBASample[j] = frameBytes[l];
                                    RGBASample[j + 1] = frameBytes[l + 1];
                                    RGBASample[j + 2] = frameBytes[l + 2];

                                    RGBASample[j + 3] = 255;  //alpha

                                    j += _framePixelSize;

                                }
                            }


                        }
                        // Now we can do whatever we want in here--it's asynchronous.
                        Sample sample = new Sample();
                        sample.sampleBuffer = RGBASample;
                        sample.sampleTime = DateTime.Now;

                        // Threads locked here to do quick check and then carry on with over threads
                        lock (this)
                        {
                            // A full queue loses its oldest frame so the newest is always kept.
                            if (sampleBufferList.Count == numberOfSamplesBuffer)
                            {
                                // Get rid of the oldest sample if the buffer is full.
                                sampleBufferList.Dequeue();
                            }
                            // Stick it in the back of the queue so it appears quickly
                            sampleBufferList.Enqueue(sample);
                            Monitor.Pulse(this);
                        }

                    }

                    // Reached only after _done becomes true and the loop ends.
                    dynCls.closeFrames();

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
    }
}
