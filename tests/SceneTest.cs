using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The managers are singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays a release build on LinuxPlayer with empty PlayerPrefs, builds the example's
/// scene, lets the test change its inspector fields, activates it, and reads what was printed.
/// </summary>
public abstract class SceneTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();

    protected Scene scene;

    protected SceneTest()
    {
        Console.SetOut(output);
        PlayerPrefs.DeleteAll();
        Debug.isDebugBuild = false;
        Application.platform = RuntimePlatform.LinuxPlayer;
        Screen.SetResolution(1080, 1920, true);
    }

    protected void Start(Action<Scene> inspector = null)
    {
        Application.Quit();
        scene = new Scene();
        inspector?.Invoke(scene);
        scene.Activate();
    }

    /// <summary>
    /// Types the lines into the example; returns what they printed.
    /// </summary>
    protected string Type(params string[] lines)
    {
        int start = output.ToString().Length;
        foreach (string line in lines) Program.Execute(scene, line);
        return output.ToString().Substring(start);
    }

    /// <summary>
    /// All that was printed since the test began.
    /// </summary>
    protected string Printed => output.ToString();

    protected static int Count(string text, string line) => Regex.Matches(text, Regex.Escape(line)).Count;

    public void Dispose()
    {
        Application.Quit();
        Console.SetOut(console);
    }
}
