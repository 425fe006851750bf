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
        /// <summary>
        /// Both handlers in this class are empty, so the Open Stream button does not yet start or
        /// attach a stream source.
        /// </summary>
        public MediaScreen()
        {

            InitializeComponent();
        }

        //Click event for Open Stream button
        private void OpenStream_Click(object sender, RoutedEventArgs e)
        {

        }

        //Layout root to check 
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
