// Stand-in for Odin's Sirenix.Serialization: files import the namespace but call nothing from it.
namespace Sirenix.Serialization
{
    // A namespace with no type is not visible from another assembly, so it holds this marker.
    internal static class Marker { }
}
