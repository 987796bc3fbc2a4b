// Stand-in for the DebugExtension asset: editor debug drawing, which draws nothing here.
using UnityEngine;

public static class DebugExtension
{
    public static void DebugPoint(Vector3 position, Color color, float scale)
    {
    }
}
