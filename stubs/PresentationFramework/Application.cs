// Stand-in for WPF's System.Windows.Application (see the project file): the type, for loading, and
// Current, null as no WPF application runs.
namespace System.Windows
{
    public class Application : Threading.DispatcherObject
    {
        public static Application Current => null;
    }
}
