// sllauncher: stand-in of the Silverlight plug-in, the host of a part. It runs a part's built
// assembly out of the browser with elevated trust through Silverlight.Host, and takes typed
// commands, one a line, in place of a user's clicks.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Silverlight;

class Program
{
    static void Main(string[] args)
    {
        try
        {
            Application app = Host.Start(Assembly.LoadFrom(args[0]));
            Console.WriteLine(app.RootVisual.GetType().FullName + ": " + string.Join(" ", Host.Names));
            Console.WriteLine("commands: click NAME, check NAME, uncheck NAME, show NAME, quit");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] word = line.Trim().Split(' ', 2);
                FrameworkElement element = word.Length == 2 ? Host.Find(word[1]) : null;
                if (word[0] == "click" && element is Button button)
                    Host.Click(button);
                else if ((word[0] == "check" || word[0] == "uncheck") && element is CheckBox box)
                    Host.Check(box, word[0] == "check");
                else if (word[0] == "show" && element != null)
                    Console.WriteLine(word[1] + ": " + element);
                else if (word.Length == 2 && element == null)
                    Console.WriteLine("no element named " + word[1]);
                else
                    Console.WriteLine("cannot " + line);
            }
            Host.Exit();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            Environment.Exit(1);
        }
        // Ends the process even while a worker or sample thread still runs.
        Environment.Exit(0);
    }
}
