using System;
using System.Linq;
using System.Runtime.InteropServices.Automation;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using MediaStreamSrc;
using MediaStreamSrc.Classes;
using Silverlight;
using Xunit;

namespace MediaStreamSource.Tests
{
    public class StreamTests
    {
        private const string Avi = @"C:\Users\SampleUser\Desktop\Golf Swings\GolfSwings\Player\player_swing.avi_out.avi";

        // Part 001 always flips; part 002 flips while its Flip box is checked, as it starts.
        [Theory]
        [InlineData(typeof(MediaStreamSourceNS.App), @"C:\Users\Jane Doe\Desktop\Golf Swings\GolfSwings\Sample\sample_swing.avi_out.avi")]
        [InlineData(typeof(App), Avi)]
        public void OpenStreamShowsFramesTopSideUpAndCloseStreamStopsThem(Type app, string avi)
        {
            using (var part = new Part(app))
            {
                int shown = part.PlayThenClose(avi, 25);
                Thread.Sleep(300);

                Assert.Equal(MediaElementState.Stopped, part.Player.CurrentState);
                Assert.Equal(shown, part.Player.FramesShown);
                Assert.Equal(Part.TopPixel, part.Player.Frame[..4]);
                Assert.Equal(Part.BottomPixel, part.Player.Frame[^4..]);
                // Two frame durations apart: 2 x 40 ms at 25 fps, from 0.
                Assert.Equal(800000L * (shown - 1), part.Player.Position.Ticks);
            }
        }

        [Fact]
        public void UncheckingFlipShowsTheRowsAsStored()
        {
            using (var part = new Part(typeof(App)))
            {
                part.WriteAvi(Avi, 25);
                part.Click("OpenStream");
                Part.WaitFor(() => part.Player.FramesShown >= 1);
                Host.Check((CheckBox)Host.Find("chkFlip"), false);
                Part.WaitFor(() =>
                {
                    byte[] frame = part.Player.Frame;
                    return frame[..4].SequenceEqual(Part.BottomPixel) && frame[^4..].SequenceEqual(Part.TopPixel);
                });
                part.Click("CloseStream");
            }
        }

        [Fact]
        public void AMissingAviShowsNoFrameAndTheSampleTimeoutLeavesThePlayerBuffering()
        {
            using (var part = new Part(typeof(App)))
            {
                // The sample timeout, in seconds, is taken from _speed when the source is made.
                MyDerivedMediaStreamSource._speed = 1;
                part.Click("OpenStream");
                Part.WaitFor(() => part.Player.CurrentState == MediaElementState.Buffering);
                part.Click("CloseStream");
                Assert.Equal(0, part.Player.FramesShown);
            }
        }

        [Fact]
        public void WithoutAutomationOpenStreamSetsNoSourceAndCloseStreamDoesNothing()
        {
            using (var part = new Part(typeof(App)))
            {
                part.WriteAvi(Avi, 25);
                AutomationFactory.IsAvailable = false;
                part.Click("OpenStream");
                part.Click("CloseStream");
                Thread.Sleep(200);
                Assert.Equal(MediaElementState.Closed, part.Player.CurrentState);
            }
        }

        [Fact]
        public void AnAviWhoseHeaderGivesZeroFpsPlaysWithThirty()
        {
            using (var part = new Part(typeof(App)))
            {
                int shown = part.PlayThenClose(Avi, 0);
                // Each step is two frame durations at 30 fps.
                Assert.InRange(part.Player.Position.Ticks / (shown - 1), 660000, 666667);
            }
        }
    }
}
