// Plays the game engine's part: hands the arguments to the engine stand-in, runs the map script
// and prints what the engine was asked to build.
// name=value goes into the variables (bool, int or string); playerN=Civ:CivID[:human] into the players.
using System;
using Random_Map_Scripting;

foreach (string arg in args)
{
    string[] pair = arg.Split('=', 2);
    if (pair[0].StartsWith("player") && int.TryParse(pair[0].Substring("player".Length), out int player))
    {
        string[] civ = pair[1].Split(':');
        RandomMap.Players[player] = (civ[0], int.Parse(civ[1]), civ.Length > 2 && civ[2] == "human");
    }
    else if (bool.TryParse(pair[1], out bool flag))
    {
        RandomMap.Variables[pair[0]] = flag;
    }
    else if (int.TryParse(pair[1], out int number))
    {
        RandomMap.Variables[pair[0]] = number;
    }
    else
    {
        RandomMap.Variables[pair[0]] = pair[1];
    }
}
new RMScript().Main();
RandomMap.Log.ForEach(Console.WriteLine);
