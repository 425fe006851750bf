// Stand-in of Silverlight's bridge to the hosting page (System.Windows.Browser): there is no page
// here, so a script handed to it is written to standard error.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }
}
