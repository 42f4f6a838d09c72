using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a reset engine with the example's scenes, and runs the example's commands.
/// </summary>
public abstract class GameTest
{
    readonly StringWriter output = new StringWriter();

    protected GameTest()
    {
        Host.Reset();
        LoadPlayerCars.PlayerCars = null;
        LoadPlayerCars.ChangableWheels = null;
        Environment.SetEnvironmentVariable("WEB_ORIGIN", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("PARENT_LOCATION", null);
        UnityEngine.Random.InitState(7);
        Scenes.Register();
        Console.SetOut(output);
    }

    /// <summary>
    /// Runs the commands and answers what they printed.
    /// </summary>
    protected string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (var command in commands) Program.Run(command);
        return output.ToString().Substring(start);
    }

    protected static GameObject Find(string name) => System.Linq.Enumerable.First(Host.SceneObjects(), g => g.name == name || g.tag == name);

    protected static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
}
