// The start: registers the scenes, loads TitleScene or the scene its first argument names, then
// runs one command a line from standard input on the frame loop (one frame = 1/60 s).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        Engine.Load(args.Length > 0 ? args[0] : "TitleScene");
        // Ends when standard input runs out, or once a frame has set Engine.Quitting, as
        // Application.Quit does.
        for (string line; !Engine.Quitting && (line = Console.ReadLine()) != null;) Run(line, Console.Out);
    }

    // press KEY, release KEY, scroll Y, click NAME [I], set NAME VALUE: each, then one frame;
    // wait SECONDS: frames for that long; show [NAME]: the objects' components and values.
    public static void Run(string line, TextWriter output)
    {
        // Empty words are dropped, so names and values can't hold spaces; blank lines and lines
        // starting with # run no frame.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return;
        try
        {
            switch (w[0])
            {
                case "press": Keyboard.current.Press(w[1]); break;
                case "release": Keyboard.current.Release(w[1]); break;
                case "scroll": Mouse.current.Scroll(Number(w[1])); break;
                case "click":
                    // The index counts active objects of that name in creation order, so click
                    // exitButton 1 takes the second one; a button that isn't interactable is
                    // skipped, but the frame still runs.
                    Button button = Active(w[1], w.Length > 2 ? int.Parse(w[2]) : 0).GetComponent<Button>();
                    if (button.interactable) button.onClick.Invoke();
                    break;
                case "set":
                    GameObject o = Active(w[1], 0);
                    float value = Number(w[2]);
                    // A Slider takes the number as it is, a TMP_Dropdown truncates it (2.9 gives
                    // 2), and anything else is dragged as a ScrollRect.
                    if (o.GetComponent<Slider>() is Slider slider) slider.value = value;
                    else if (o.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = (int)value;
                    else o.GetComponent<ScrollRect>().Drag(value);
                    break;
                case "wait":
                    // Seconds become frames at 60 a second, rounded: 0.5 runs 30 frames, 0.01
                    // (0.6) runs one and 0.005 (0.3) runs none; the return skips the extra frame
                    // at the end.
                    for (int n = (int)Math.Round(Number(w[1]) * 60); n > 0 && !Engine.Quitting; n--) Engine.Step();
                    return;
                case "show":
                    Show(w.Length > 1 ? w[1] : null, output);
                    return;
                default:
                    output.WriteLine("unknown command: " + line);
                    return;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is NullReferenceException)
        {
            // Missing words, bad numbers, unknown objects and absent components are reported
            // without running a frame; any other exception leaves Run.
            output.WriteLine($"can't do '{line}': {e.Message}");
            return;
        }
        Engine.Step();
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Only objects active in the hierarchy count, so controls inside a hidden panel can't be used;
    /// past the last match the null becomes an ArgumentException.
    /// </summary>
    static GameObject Active(string name, int index) =>
        Engine.Live().Where(o => o.name == name && o.activeInHierarchy).ElementAtOrDefault(index)
        ?? throw new ArgumentException($"no active object {name} [{index}]");

    static void Show(string name, TextWriter output)
    {
        // With no name, every active object is listed; with a name, every live object of that name
        // is listed, inactive ones too, which is why each Transform line carries active=.
        foreach (GameObject o in Engine.Live().Where(o => name == null ? o.activeInHierarchy : o.name == name))
            foreach (Component c in o.GetComponents<Component>())
            {
                var parts = new List<string>();
                if (c is Transform) parts.Add("active=" + o.activeInHierarchy);
                // Members declared on Object and Component are skipped, as is any value that Plain
                // won't print.
                foreach (MemberInfo m in c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
                    if (m.DeclaringType != typeof(Object) && m.DeclaringType != typeof(Component) && Plain(Value(c, m)) is string v)
                        parts.Add(m.Name + "=" + v);
                if (c is Volume volume && volume.profile.TryGet(out Bloom bloom)) parts.Add("bloomIntensity=" + Plain(bloom.intensity.value));
                output.WriteLine($"{o.name} {c.GetType().Name} {string.Join(" ", parts)}");
            }
    }

    static object Value(Component c, MemberInfo m) =>
        m is FieldInfo f ? f.GetValue(c) : m is PropertyInfo p && p.GetIndexParameters().Length == 0 ? p.GetValue(c) : null;

    /// <summary>
    /// Floats keep up to four decimals (0.123456 gives 0.1235, 2 gives 2), and newlines are escaped
    /// so each component stays on one output line.
    /// </summary>
    static string Plain(object v) => v switch
    {
        string s => s.Replace("\n", "\\n"),
        float f => f.ToString("0.####", CultureInfo.InvariantCulture),
        bool or int or Enum or Vector2 or Vector3 or Color => v.ToString(),
        _ => null,
    };
}
