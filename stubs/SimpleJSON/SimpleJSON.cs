// Stand-in for SimpleJSON: a file imports the namespace but calls nothing from it.
namespace SimpleJSON
{
    // A namespace with no type is not visible from another assembly, so it holds this marker.
    internal static class Marker { }
}
