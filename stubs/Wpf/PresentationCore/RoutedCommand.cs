// Stand-in for WPF's PresentationCore, which Mono lacks: only the type that 005's view models hold
// in fields, so that the tests can load them. Copied into the test output only.
namespace System.Windows.Input
{
    public class RoutedCommand
    {
    }
}
