#region usings
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MediaStreamSourceNS.Classes;
#endregion

namespace MediaStreamSourceNS
{
    public partial class MediaScreen
    {
        // The source that the player has while a stream is open.
        MyDerivedMediaStreamSource _mediaSource;

        public MediaScreen()
        {

            InitializeComponent();
        }

        //Click event for Open Stream button
        private void OpenStream_Click(object sender, RoutedEventArgs e)
        {
            // The player gets the new source only if the automation worker could start.
            MyDerivedMediaStreamSource source = new MyDerivedMediaStreamSource();
            if (source.startStreamThread())
            {
                _mediaSource = source;
                mediaPlayer.SetSource(_mediaSource);
            }
        }

        //Click event for Close Stream button
        private void CloseStream_Click(object sender, RoutedEventArgs e)
        {
            if (_mediaSource != null)
            {
                _mediaSource.closeStream();
                mediaPlayer.Stop();
                _mediaSource = null;
            }
        }

        //Layout root to check 
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
