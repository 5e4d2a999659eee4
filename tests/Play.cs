using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's scene as its commands do, with PlayerPrefs in a file of the test's own and
/// what the game logs kept.
/// </summary>
public abstract class Play : IDisposable
{
    readonly string prefs = Path.GetTempFileName();
    readonly StringWriter log = new StringWriter();
    protected GameControl game;

    protected Play()
    {
        Console.SetOut(log);
        Open();
    }

    /// <summary>
    /// Starts the game (again) from what is saved.
    /// </summary>
    protected void Open()
    {
        eQuests.current = null;
        game = Scene.Build(prefs);
        Host.Step();
    }

    public void Dispose()
    {
        Host.Clear();
        File.Delete(prefs);
    }

    protected void Do(params string[] commands)
    {
        foreach (var command in commands)
            Scene.Run(game, command);
    }

    protected string Status { get { return Scene.Status(game); } }
    protected string Log { get { return log.ToString(); } }
    protected Dot[] Dots { get { return game.GetComponentsInChildren<Dot>(); } }

    /// <summary>
    /// A round past the tutorial; quiet, its columns drop nothing, so the test's own dots are all.
    /// </summary>
    protected void Round(bool quiet = true)
    {
        PlayerPrefs.SetInt("bestScore", 10);
        Open();
        Do("press StartGame");
        if (quiet)
            Quiet();
    }

    protected void Quiet()
    {
        foreach (var column in game.gameObject.GetComponents<Column>())
            column.Init(column.xPos);
    }

    protected Dot Spawn(float x, float type)
    {
        var before = Dots;
        game.AddDot(x, type);
        return Dots.Except(before).Single();
    }

    protected void Join(Dot dot)
    {
        Touch(dot.transform.position);
    }

    /// <summary>
    /// A finger on that point for one frame.
    /// </summary>
    protected void Touch(Vector3 at)
    {
        Do(FormattableString.Invariant($"touch {at.x} {at.y}"), "wait 0.02", "lift");
    }

    protected void Until(Func<bool> done)
    {
        for (var frame = 0; frame < 60 * 30 && !done(); frame++)
            Host.Step();
    }

    protected IEnumerable<string> Shown(string parent)
    {
        return GameObject.Find(parent).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name);
    }
}
