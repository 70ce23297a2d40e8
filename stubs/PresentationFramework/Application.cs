// Stand-in for WPF's System.Windows.Application (see the project file): the type only, for loading.
namespace System.Windows
{
    public class Application : Threading.DispatcherObject
    {
    }
}
