using System;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Starts the game with its PlayerPrefs in this folder, then plays one command a line; the end
    /// of input is quit.
    /// </summary>
    public static void Main()
    {
        var game = Scene.Build("game.prefs");
        Host.Step();
        Console.WriteLine(Scene.Status(game));
        string command;
        while ((command = Console.ReadLine()) != null)
        {
            if (!Scene.Run(game, command))
                return;
            Console.WriteLine(Scene.Status(game));
        }
        Scene.Run(game, "quit");
    }
}
