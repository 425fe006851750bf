// Stand-in of the Silverlight namespaces that the parts only name in a using: one empty class each,
// so that the namespace exists.
namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
    }
}
