// Runs the start as a player does: the scenes of example/, commands typed as on its standard
// input, in a fresh folder that holds a copy of the shipped Assets/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    static readonly string repo = Up(AppContext.BaseDirectory);
    static StringWriter log;
    public static string Dir;

    static string Up(string dir) => Directory.Exists(Path.Combine(dir, "Assets")) ? dir : Up(Path.GetDirectoryName(dir.TrimEnd('/')));

    public static string Data(string name) => Path.Combine(repo, "tests", "data", name);

    // A new folder with the shipped assets, then these files written (null text: deleted).
    public static void NewFolder(params (string path, string text)[] files)
    {
        Dir = Directory.CreateTempSubdirectory("game").FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(repo, "Assets"), "*", SearchOption.AllDirectories))
            Write(Path.GetRelativePath(repo, file), null, file);
        foreach (var (path, text) in files) Write(path, text, null);
    }

    public static void Write(string path, string text, string copyFrom)
    {
        path = Path.Combine(Dir, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        if (copyFrom != null) File.Copy(copyFrom, path, true);
        else if (text != null) File.WriteAllText(path, text);
        else File.Delete(path);
    }

    // The chart Charts/Le.csv at 120 bpm: in GameScene, beat b falls at 2 + (b - 1) / 2 seconds.
    public static (string, string) Chart(string notes) => ("Charts/Le.csv", "bpm,offset\n120,0\nbeat,lane,attribute\n" + notes);

    // Starts the program in the folder, from nothing but what it saved there.
    public static void Start(string scene)
    {
        Engine.Reset();
        Directory.SetCurrentDirectory(Dir);
        Console.SetOut(log = new StringWriter());
        Scenes.Register();
        Engine.Load(scene);
    }

    // Runs the commands; returns all that the program printed since it started.
    public static string Run(params string[] commands)
    {
        foreach (string command in commands) Program.Run(command, log);
        return log.ToString();
    }

    // Runs frames until the one that starts at this time, then the commands.
    public static string At(double seconds, params string[] commands) =>
        Run(commands.Prepend($"wait {Math.Max(0, seconds - Time.time):0.######}").ToArray());

    public static List<GameObject> All(string name) => Engine.Live().Where(o => o.name == name).ToList();
    public static GameObject Obj(string name) => All(name).First();
    public static T Get<T>(string name) => Obj(name).GetComponent<T>();
    public static string Text(string name) => Get<TextMeshProUGUI>(name).text;
    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
}
