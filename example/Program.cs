// The start: plays the game's build scenes on the engine stand-in from the build index given (0 when none) and
// reads typed commands from standard input, one a line; what the game logs is printed.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

Scenes.BuildScenes.Register();
Engine.Boot(args.Length > 0 ? int.Parse(args[0]) : 0);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var rest = string.Join(" ", words.Skip(1));
    switch (words[0])
    {
        case "click": Device.Click(rest); break;
        case "press": Device.Press(rest); break;
        case "release": Device.Release(rest); break;
        case "drag": Device.Drag(words.Skip(1).Select(Point).ToArray()); break;
        case "tap": Device.Tap(Point(rest)); break;
        case "swipe": Device.Swipe(rest == "left"); break;
        case "key": Device.Key(KeyCode.Escape); break;
        case "wait": Engine.Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
        case "show": Console.Write(Device.Show()); break;
        case "quit": return;
        default: Console.WriteLine($"unknown command: {words[0]}"); break;
    }
}

// "X,Z": the point of the tile at that place.
static Vector3 Point(string text)
{
    var p = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    return new Vector3(p[0], 0, p[1]);
}
