/*
 * Checks that each part, started through Host as the launcher starts it, shows its page with its
 * named elements, and that an exception escaping a call into it is marked handled by the part and
 * reported to the page. Had the part not marked it handled, Host.Call would throw it on and fail
 * the test. HtmlWindow.Eval writes the script to standard error, so the test reads it by swapping
 * Console.Error.
 */
using System;
using System.IO;
using System.Linq;
using Silverlight;
using Xunit;

// Both parts keep static state (Application.Current, the sources' _done and _speed).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaStreamSource.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData(typeof(MediaStreamSourceNS.App), typeof(MediaStreamSourceNS.MediaScreen), "LayoutRoot mediaPlayer OpenStream CloseStream")]
        [InlineData(typeof(MediaStreamSrc.App), typeof(MediaStreamSrc.MainPage), "LayoutRoot mediaPlayer OpenStream CloseStream chkFlip")]
        public void StartingAPartShowsItsPageWithItsNamedElements(Type app, Type page, string names)
        {
            Assert.IsType(page, Host.Start(app.Assembly).RootVisual);
            // Host.Names walks the tree with each element before those inside it, so the expected
            // names follow the XAML's order.
            Assert.Equal(names, string.Join(" ", Host.Names));
        }

        [Theory]
        [InlineData(typeof(MediaStreamSourceNS.App))]
        [InlineData(typeof(MediaStreamSrc.App))]
        public void AnUnhandledExceptionIsHandledAndReportedToThePage(Type app)
        {
            Host.Start(app.Assembly);
            var page = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(page);
            try
            {
                // The message's double quotes are expected back as single quotes inside the
                // script's quoted string.
                Host.Call(() => throw new InvalidOperationException("no \"frame\""));
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application no 'frame'", page.ToString());
            Assert.EndsWith("\");", page.ToString().TrimEnd());
        }
    }
}
