/*
 * Holds one frame's byte buffer and the time it was made, each behind a plain get/set property
 * over a private field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MediaStreamSourceNS.Classes
{
    public class Sample
    {
        private DateTime Time;
        public DateTime sampleTime
        {
            set { Time = value; }
            get { return Time; }
        }

        private Byte[] Buffer;
        public Byte[] sampleBuffer
        {
            set { Buffer = value; }
            get { return Buffer; }
        }
    }
}
