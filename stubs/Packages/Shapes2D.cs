// Stand-in for the asset-store Shapes2D package: src imports the namespace and uses none of it. A namespace with
// no type is not in the assembly, so an internal placeholder keeps it there.
namespace Shapes2D
{
    internal static class Placeholder { }
}
