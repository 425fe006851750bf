using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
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
        private const string SampleAvi = @"C:\Users\Jane Doe\Desktop\Golf Swings\GolfSwings\Sample\sample_swing.avi_out.avi";

        // Part 001 always flips; part 002 flips while its Flip box is checked, as it starts.
        [Theory]
        [InlineData(typeof(MediaStreamSourceNS.App), SampleAvi)]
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

        // At a high-speed camera's 1000 fps the worker converts the next frame while the player
        // copies the last one: each frame shown is still one whole frame of the AVI.
        [Theory]
        [InlineData(typeof(MediaStreamSourceNS.App), SampleAvi)]
        [InlineData(typeof(App), Avi)]
        public void EachFrameShownIsOneWholeFrame(Type app, string avi)
        {
            using (var part = new Part(app))
            {
                part.WriteAvi(avi, 1000, true);
                part.Click("OpenStream");
                Part.WaitFor(() => part.Player.FramesShown >= 1);
                for (int i = 0; i < 200; i++)
                {
                    // The halves of a whole frame differ; a torn one begins with the next frame.
                    byte[] frame = part.Player.Frame;
                    Assert.NotEqual(frame[..4], frame[^4..]);
                    Thread.Sleep(5);
                }
                part.Click("CloseStream");
            }
        }

        // Part 001 loaded anew, as at its start: until a frame comes, its first stream waits,
        // rather than answering the player at once, again and again, with an empty sample.
        [Fact]
        public void TheFirstStreamOfPart001WaitsForAFrame()
        {
            Assembly fresh = new AssemblyLoadContext(null).LoadFromAssemblyPath(typeof(MediaStreamSourceNS.App).Assembly.Location);
            using (var part = new Part(fresh.GetType("MediaStreamSourceNS.App")))
            {
                // No AVI: no frame ever comes.
                part.Click("OpenStream");
                Thread.Sleep(1000);
                TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(1000);
                cpu = Process.GetCurrentProcess().TotalProcessorTime - cpu;
                part.Click("CloseStream");
                Assert.True(cpu < TimeSpan.FromMilliseconds(500), cpu + " of processor time in a second");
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

                // A stream opened while the box is unchecked shows the rows as stored from the start.
                int shown = part.Player.FramesShown;
                part.Click("OpenStream");
                Part.WaitFor(() => part.Player.FramesShown > shown);
                Assert.Equal(Part.BottomPixel, part.Player.Frame[..4]);
                part.Click("CloseStream");
            }
        }

        // The player drops the source that a second Open replaces, and that source's worker closes
        // its AVI as Close Stream's does.
        [Theory]
        [InlineData(typeof(MediaStreamSourceNS.App), SampleAvi)]
        [InlineData(typeof(App), Avi)]
        public void OpeningAgainWithoutClosingStopsTheFirstStream(Type app, string avi)
        {
            using (var part = new Part(app))
            {
                part.WriteAvi(avi, 25);
                part.Click("OpenStream");
                Part.WaitFor(() => part.Player.FramesShown >= 2);
                part.Click("OpenStream");
                Part.WaitFor(() => part.Player.FramesShown >= 5);
                Thread.Sleep(300);
                Assert.Equal(1, Part.OpenAvis());
                part.Click("CloseStream");
                Part.WaitFor(() => Part.OpenAvis() == 0);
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
