// Stand-in of the vendor platform: namespaces that src/ names only in using directives. A namespace of
// a referenced assembly exists only through a type in it, so each holds one empty internal class.
namespace Agilent.SS.Host.Common.Command
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.SS.Host.Common.Scpi
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.SS.Framework.FileLoggerService
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.SignalSolution.Platform.Tracing
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.SignalSolution.Platform.PlatformCommon
{
    internal static class NamespaceMarker
    {
    }
}
