// Stand-in of the Silverlight runtime's application model (System.Windows): the types and members
// that the parts and their XAML use. It draws nothing; Silverlight.Host at the end is the host's
// side, with which the launcher and the tests run a part as the plug-in would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class UIElement
    {
    }

    public class FrameworkElement : UIElement
    {
        // The x:Name that LoadComponent gave it.
        internal string Name;

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            return Tree.FirstOrDefault(e => e.Name == name);
        }

        // The elements directly inside this one (Content or Children) and how LoadComponent adds one.
        internal virtual IEnumerable<UIElement> Items
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        internal virtual void Add(UIElement child)
        {
            throw new NotSupportedException(GetType().Name + " holds no elements");
        }

        // This element and all inside it, parents first.
        internal IEnumerable<FrameworkElement> Tree
        {
            get { return new[] { this }.Concat(Items.OfType<FrameworkElement>().SelectMany(e => e.Tree)); }
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Application
    {
        private static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // Builds the component's tree from its XAML, embedded by Silverlight.targets under its URI.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (var xaml = component.GetType().Assembly.GetManifestResourceStream(resourceLocator.OriginalString))
            {
                Build(component, XElement.Load(xaml), component);
            }
        }

        private static void Build(object target, XElement xml, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute a in xml.Attributes())
            {
                // An event is hooked to the component's method of that name; a property is set where
                // the stand-in has it. Layout and brush attributes, xmlns and x:Class find neither.
                if (a.Name == x + "Name")
                    ((FrameworkElement)target).Name = a.Value;
                else if (a.Name.Namespace != XNamespace.None)
                    continue;
                else if (type.GetEvent(a.Name.LocalName) is EventInfo ev)
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                else if (type.GetProperty(a.Name.LocalName) is PropertyInfo p)
                    p.SetValue(target, p.PropertyType.IsAssignableFrom(typeof(string)) ? a.Value
                        : TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(a.Value));
            }
            // Property elements (Grid.RowDefinitions, Application.Resources) are skipped.
            foreach (XElement child in xml.Elements().Where(e => !e.Name.LocalName.Contains('.')))
            {
                var element = (UIElement)Activator.CreateInstance(typeof(Button).Assembly.GetType("System.Windows.Controls." + child.Name.LocalName, true));
                Build(element, child, component);
                ((FrameworkElement)target).Add(element);
            }
        }

        internal void RaiseStartup()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        internal void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

        // Queued for the host, which runs the queue after each call into the application.
        public void BeginInvoke(Action a)
        {
            _queue.Enqueue(a);
        }

        internal void Run()
        {
            while (_queue.TryDequeue(out Action a))
                a();
        }
    }
}

namespace Silverlight
{
    /// <summary>
    /// The host's side: runs a part out of the browser with elevated trust, as the plug-in would.
    /// </summary>
    public static class Host
    {
        private static FrameworkElement Root
        {
            get { return (FrameworkElement)Application.Current.RootVisual; }
        }

        /// <summary>
        /// Creates the part's Application, raises Startup, then Loaded over the root visual's tree.
        /// </summary>
        public static Application Start(Assembly part)
        {
            AutomationFactory.IsAvailable = true;
            var app = (Application)Activator.CreateInstance(part.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            Call(app.RaiseStartup);
            foreach (FrameworkElement element in Root.Tree.ToList())
                Call(element.RaiseLoaded);
            return app;
        }

        /// <summary>
        /// Calls into the application. An exception that escapes is raised as
        /// Application.UnhandledException and thrown on when nothing marks it handled.
        /// </summary>
        public static void Call(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
                Application.Current.RaiseUnhandledException(e);
                if (!e.Handled)
                    throw;
            }
            finally
            {
                Deployment.Current.Dispatcher.Run();
            }
        }

        public static IEnumerable<string> Names
        {
            get { return Root.Tree.Where(e => e.Name != null).Select(e => e.Name); }
        }

        public static FrameworkElement Find(string name)
        {
            return (FrameworkElement)Root.FindName(name);
        }

        public static void Click(Button button)
        {
            Call(button.RaiseClick);
        }

        public static void Check(CheckBox box, bool value)
        {
            Call(() => box.IsChecked = value);
        }

        public static void Exit()
        {
            Call(Application.Current.RaiseExit);
        }
    }
}
