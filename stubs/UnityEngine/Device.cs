// Stand-in for the Unity engine (UnityEngine): the host's device. The example host and the tests drive the game only
// through it: pointer and keys (each call runs the frames it takes), UI presses by GameObject name, and a text dump of
// what the screen would show.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Drives the game the way a player would, and every call steps the engine loop. Pointer and
    /// key calls set Input's fields and run one or more frames. Click, Press and Release find an
    /// active object by name, send the pointer handlers to it or to its nearest ancestor that has
    /// them, and run a frame after each. Find matches the last path segment against the object's
    /// name and the earlier ones against its ancestors in order, not only direct parents, so
    /// "A/B/C" finds a C with some B above it and some A above that. Show builds a text report of
    /// the live objects, reading text and fontStyle through reflection.
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// The active object of that name; "A/B/Name" also asks for ancestors named A then B. Of several, the most
        /// recently made, or with "#k" the k-th in the order they were made.
        /// </summary>
        public static GameObject Find(string name)
        {
            var hash = name.LastIndexOf('#');
            var index = hash > 0 && int.TryParse(name.Substring(hash + 1), out var k) ? k : 0;
            var parts = (index > 0 ? name.Substring(0, hash) : name).Split('/');
            var matches = Engine.LiveObjects().Where(g => g.name == parts[parts.Length - 1] && Under(g.transform.parent, parts, parts.Length - 2)).ToList();
            return index > 0 ? matches.ElementAtOrDefault(index - 1) : matches.LastOrDefault();
        }

        static bool Under(Transform t, string[] parts, int i) => i < 0 || t != null && Under(t.parent, parts, t.name == parts[i] ? i - 1 : i);

        static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

        static GameObject Target(string name)
        {
            var go = Find(name);
            if (go == null) Debug.Log($"Device: no active object named {name}");
            else if (go.GetComponent<Selectable>() is Selectable s && !s.interactable)
            {
                Debug.Log($"Device: {name} is not interactable");
                return null;
            }
            return go;
        }

        /// <summary>To the handlers of the object or, when it has none, of its nearest ancestor that has one.</summary>
        static void Send<T>(GameObject go, Action<T> call)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<T>();
                foreach (var handler in handlers) call(handler);
                if (handlers.Length > 0) return;
            }
        }

        static PointerEventData Data(GameObject go) => new PointerEventData { position = go.transform.position };

        /// <summary>Presses and releases a UI object: pointer down, up and click handlers, one frame each.</summary>
        public static bool Click(string name)
        {
            var go = Target(name);
            if (go == null) return false;
            Press(go);
            Release(go);
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(Data(go)));
            Engine.Step();
            return true;
        }

        public static bool Press(string name)
        {
            var go = Target(name);
            if (go != null) Press(go);
            return go != null;
        }

        public static bool Release(string name)
        {
            var go = Find(name);
            if (go != null) Release(go);
            return go != null;
        }

        static void Press(GameObject go)
        {
            EventSystem.pointerOverUI = true;
            if (EventSystem.current) EventSystem.current.currentSelectedGameObject = go;
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(Data(go)));
            Engine.Step();
        }

        static void Release(GameObject go)
        {
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(Data(go)));
            EventSystem.pointerOverUI = false;
            Engine.Step();
        }

        public static Vector2 WorldToScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

        public static void PointerDown(Vector2 screen)
        {
            if (EventSystem.current) EventSystem.current.currentSelectedGameObject = null;
            Input.mouse = screen;
            Input.held = Input.down = true;
            Engine.Step();
        }

        public static void PointerMove(Vector2 screen, int frames = 2)
        {
            Input.mouse = screen;
            Engine.Step(frames);
        }

        public static void PointerUp(Vector2 screen)
        {
            Input.mouse = screen;
            Input.held = false;
            Input.up = true;
            Engine.Step();
        }

        /// <summary>Presses at the first world point, moves through the others and releases on the last.</summary>
        public static void Drag(params Vector3[] worldPoints)
        {
            PointerDown(WorldToScreen(worldPoints[0]));
            foreach (var p in worldPoints.Skip(1)) PointerMove(WorldToScreen(p));
            PointerUp(WorldToScreen(worldPoints[worldPoints.Length - 1]));
        }

        public static void Tap(Vector3 worldPoint)
        {
            var screen = WorldToScreen(worldPoint);
            PointerDown(screen);
            PointerMove(screen, 3);
            PointerUp(screen);
        }

        public static void Swipe(bool left)
        {
            float from = left ? 0.7f : 0.3f, to = left ? 0.3f : 0.7f;
            PointerDown(new Vector2(Screen.width * from, Screen.height / 2f));
            for (var i = 1; i <= 5; i++) PointerMove(new Vector2(Screen.width * (from + (to - from) * i / 5), Screen.height / 2f), 1);
            PointerUp(new Vector2(Screen.width * to, Screen.height / 2f));
        }

        public static void Key(KeyCode key)
        {
            Input.keysDown.Add(key);
            Engine.Step();
            Input.keysUp.Add(key);
            Engine.Step();
        }

        /// <summary>What the screen would show: the scene, the UI's texts and buttons, the world's named objects, the sounds.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            var scene = SceneManagement.SceneManager.GetActiveScene();
            sb.AppendLine($"Scene {scene.buildIndex} {scene.name}, game time {Time.time:F1} s");
            var live = Engine.LiveObjects().ToList();
            sb.AppendLine("UI:");
            foreach (var g in live.Where(IsUI))
            {
                var line = "  " + Path(g);
                var text = Text(g);
                if (text != null) line += $": \"{text}\"";
                var style = g.components.Select(c => Member(c, "fontStyle")).FirstOrDefault(v => v != null);
                if (style != null && style.ToString() != "Normal") line += $" ({style})";
                if (g.GetComponent<Selectable>() is Selectable s) line += s is Slider slider ? $" [slider {slider.value:F2}]" : s.interactable ? " [button]" : " [button, disabled]";
                else if (g.GetComponent<IPointerClickHandler>() != null) line += " [clickable]";
                else if (g.GetComponent<CanvasGroup>() is CanvasGroup group) line += $" [alpha {group.alpha:F2}]";
                else if (g.GetComponent<Image>() is Image image) line += $" [image {(image.overrideSprite ?? image.sprite)?.name}, alpha {image.color.a:F2}]";
                if (Hidden(g)) line += " (hidden)";
                sb.AppendLine(line);
            }
            sb.AppendLine("World:");
            foreach (var g in live.Where(g => !IsUI(g) && g.GetComponent<Graphic>() == null && g.layer != 2 && (g.GetComponent<Collider>() != null || g.GetComponent<Animator>() != null)))
            {
                var animator = g.GetComponent<Animator>();
                // Ground tiles show only while highlighted.
                if (g.layer == LayerMask.NameToLayer("Tile") && (animator == null || !animator.GetBool("visible"))) continue;
                var p = g.transform.position;
                var f = g.transform.forward;
                var line = $"  {g.name} at ({p.x:F1}, {p.y:F1}, {p.z:F1}) facing ({Mathf.RoundToInt(f.x)}, {Mathf.RoundToInt(f.z)})";
                var children = g.transform.children.Where(c => c.gameObject.activeSelf).Select(c => c.name).ToList();
                if (children.Count > 0) line += " showing " + string.Join(", ", children);
                if (animator != null && animator.values.Count > 0)
                    line += " | " + string.Join(" ", animator.values.Select(v => $"{Animator.NameOf(v.Key)}={v.Value.value}"));
                sb.AppendLine(line);
            }
            sb.AppendLine("Sounds:");
            foreach (var a in live.SelectMany(g => g.GetComponents<AudioSource>()).Where(a => a.isPlaying))
            {
                if (a.clip != null && (a.loop || a.time < a.clip.length)) sb.AppendLine($"  {a.clip.name} (volume {a.volume:F2})");
                foreach (var shot in a.oneShots) sb.AppendLine($"  {shot.clip.name} (volume {shot.volume:F2})");
            }
            return sb.ToString();
        }

        static bool IsUI(GameObject g) => g.GetComponent<Selectable>() != null || g.GetComponent<IPointerClickHandler>() != null
                                          || g.GetComponent<CanvasGroup>() != null || g.GetComponent<Image>() != null || Text(g) != null;

        static bool Hidden(GameObject g)
        {
            for (var t = g.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup cg && cg.alpha < 0.01f) return true;
            return g.GetComponent<Graphic>() is Graphic graphic && graphic.color.a < 0.01f;
        }

        static string Text(GameObject g)
        {
            foreach (var c in g.components)
                if (Member(c, "text") is string s) return s;
            return null;
        }

        /// <summary>A public field or property of that name, as a reader of the screen sees it.</summary>
        static object Member(Component c, string name) =>
            c.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public)?.GetValue(c)
            ?? c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public)?.GetValue(c);
    }
}
