using System.Threading;
using System.Windows.Media;
using MediaStreamSourceNS;
using Xunit;

namespace MediaStreamSource.Tests
{
    public class MediaScreenTests
    {
        private const string Avi = @"C:\Users\Jane Doe\Desktop\Golf Swings\GolfSwings\Sample\sample_swing.avi_out.avi";

        [Fact]
        public void OpenStreamShowsFramesTopSideUpAndCloseStreamStopsThem()
        {
            using (var part = new Part(typeof(App)))
            {
                part.WriteAvi(Avi, 25);
                part.Click("OpenStream");
                Part.WaitFor(() => part.Player.FramesShown >= 3);
                part.Click("CloseStream");
                int shown = part.Player.FramesShown;
                Thread.Sleep(300);

                Assert.Equal(MediaElementState.Stopped, part.Player.CurrentState);
                Assert.Equal(shown, part.Player.FramesShown);
                Assert.Equal(Part.TopPixel, part.Player.Frame[..4]);
                Assert.Equal(Part.BottomPixel, part.Player.Frame[^4..]);
            }
        }
    }
}
