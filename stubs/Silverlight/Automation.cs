// Stand-in of Silverlight's COM automation (System.Runtime.InteropServices.Automation). There is no
// COM here: the class registered for a ProgID is the .NET type "<progID>, <its first part>", an
// assembly beside the host.
namespace System.Runtime.InteropServices.Automation
{
    public static class AutomationFactory
    {
        /// <summary>
        /// True only out of the browser with elevated trust: the host sets it.
        /// </summary>
        public static bool IsAvailable { get; set; }

        public static dynamic CreateObject(string progID)
        {
            return Activator.CreateInstance(Type.GetType(progID + ", " + progID.Split('.')[0], true));
        }
    }
}
