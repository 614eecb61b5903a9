using System;
using UnityEngine;

/// <summary>
/// The start: boots the first scene, runs frames until the main menu is up and says what it
/// reached, then keeps running frames until Application.Quit() or the count given by --frames N.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int frames = int.MaxValue;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--frames")
            {
                frames = int.Parse(args[i + 1]);
            }
        }

        DollhouseAPI api = Launcher.Boot();
        int before = Time.frameCount;
        bool up = Launcher.RunUntilMainMenu(api, frames);
        Console.WriteLine(up ? "Main menu is up." : "The main menu did not come up.");
        Console.WriteLine("game state: " + api.gameState);
        Console.WriteLine("menu page: " + api.UI.mainMenu.CurrentMenu());
        Console.WriteLine("version: " + api.version);

        int left = frames == int.MaxValue ? int.MaxValue : Math.Max(0, frames - (Time.frameCount - before));
        EngineLoop.Run(left);
        Console.WriteLine(EngineLoop.HasQuit ? "Quit." : "Ran " + Time.frameCount + " frames.");
        return up ? 0 : 1;
    }
}
