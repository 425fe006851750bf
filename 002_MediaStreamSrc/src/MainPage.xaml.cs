/*
 * Open Stream creates a fresh source, gives it the Flip box state and starts its frame worker.
 * Only if the worker starts is the source handed to the media player. Close Stream stops that
 * worker and the player and drops the source. While a source is held, Flip box changes are
 * forwarded to it. mediaOpen records whether there is an open stream for Close to act on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MediaStreamSrc.Classes;

namespace MediaStreamSrc
{
    public partial class MainPage : UserControl
    {
        MyDerivedMediaStreamSource _mediaSource;
        bool mediaOpen = false;
        public MainPage()
        {
            InitializeComponent();
            // The click and check handlers are attached in Loaded, once the named controls exist.
            this.Loaded += MainPage_Loaded;
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            OpenStream.Click += (s, ex) =>
            {
                _mediaSource = new MyDerivedMediaStreamSource();
                // The new source turns its frames as the Flip box shows.
                _mediaSource.flipped(chkFlip.IsChecked == true);
                // startStreamThread returns false when AutomationFactory is not available. In that
                // case the player keeps its old source and mediaOpen is left unchanged.
                if(_mediaSource.startStreamThread()){
                    mediaOpen = true;
                    mediaPlayer.SetSource(_mediaSource);
                }
            };

            CloseStream.Click += (s, ex) =>
            {
                if (mediaOpen)
                {
                    _mediaSource.closeStream();
                    mediaPlayer.Stop();
                    // Once the reference is cleared, Flip box changes are ignored until the next
                    // Open Stream.
                    _mediaSource = null;
                    mediaOpen = false;
                }
            };
            chkFlip.Checked += (s, ex) =>
                {
                    // With no open stream there is nothing to update; Open Stream hands the box's
                    // state to a new source.
                    if (_mediaSource != null)
                        _mediaSource.flipped(true);
                };
            chkFlip.Unchecked += (s, ex) =>
            {
                if (_mediaSource != null)
                    _mediaSource.flipped(false);
            };

        }
    }
}
