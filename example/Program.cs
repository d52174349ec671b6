/*
 * The start of the game. Arguments: the screen's width and height, 720 1280 when none are given.
 * Commands, one a line from standard input until its end: press NAME, tap, wait SECONDS. After each
 * the screen is printed as text.
 */
using System;
using System.Globalization;
using UnityEngine;

int width = args.Length > 1 ? int.Parse(args[0]) : 720, height = args.Length > 1 ? int.Parse(args[1]) : 1280;
Scene.Build(width, height);
Engine.Frame();
Console.WriteLine(Player.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Trim().Split(' ', 2);
    Console.WriteLine("> " + line.Trim());
    try
    {
        if (words[0] == "press" && words.Length > 1) Console.Write(Player.Press(words[1]) is string refused ? refused + "\n" : "");
        else if (words[0] == "tap") Player.Tap();
        else if (words[0] == "wait" && words.Length > 1) Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
        else { Console.WriteLine("commands: press NAME, tap, wait SECONDS"); continue; }
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e);
    }
    Console.WriteLine(Player.Screen());
}
