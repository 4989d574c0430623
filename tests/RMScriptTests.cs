using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Random_Map_Scripting;
using Xunit;

// The engine stand-in's state is static, so every test starts a new game and all stay in this class.
public class RMScriptTests
{
    static void NewGame(bool withScenario)
    {
        RandomMap.Reset();
        if (withScenario)
        {
            // Without this variable Main stops early, as the first test checks.
            RandomMap.Variables["scenarioFile"] = Path.Combine(AppContext.BaseDirectory, "S11.scn");
        }
    }

    static string[] RunMain()
    {
        // The returned log holds everything since the last Reset, not only this run.
        new RMScript().Main();
        return RandomMap.Log.ToArray();
    }

    /// <summary>
    /// Keeps the log order, so the tests can compare sequences.
    /// </summary>
    static string[] Lines(string[] log, string start) => log.Where(l => l.StartsWith(start)).ToArray();

    [Fact]
    public void MissingScenarioFileStopsWithFailureStatus()
    {
        NewGame(false);
        RandomMap.Players[1] = ("Greek", 1, true);

        // With no scenarioFile the whole log is these two status lines, and no scenario objects
        // are loaded.
        Assert.Equal(new[] { "Status 0.01: ", "Status 1: Failed to load. Invalid scenarioFile." }, RunMain());
        Assert.Empty(RandomMap.GetExternalObjects());
    }

    [Fact]
    public void IndianMainPlayerWithHumanCoopOnLegendary()
    {
        NewGame(true);
        // Player 3 is human here, so the co-op ID counts: it appears in the MAP SETTINGS line and
        // player 3 gets tech levels. The last test gives a computer player 3 and gets neither.
        RandomMap.Variables["CoopPlayerID"] = 3;
        RandomMap.Variables["IsLEGENDARY"] = true;
        RandomMap.Players[1] = ("Indian", 7, true);
        RandomMap.Players[2] = ("Greek", 1, false);
        RandomMap.Players[3] = ("Egyptian", 2, true);
        string[] log = RunMain();

        // The second set of buildings and the plain armory, placed for player 2 in questTargets.
        Assert.Equal(new[]
        {
            "Object In_Bldg_Fortress: 1 In_Bldg_Fortress for player 2 at (0.5, 0.62), 1 placed [questTargets]",
            "Object CustomBarracks2: 1 CustomBarracks2 for player 2 at (0.44, 0.58), 1 placed [questTargets]",
            "Object CustomStables2: 1 CustomStables2 for player 2 at (0.56, 0.58), 1 placed [questTargets]",
            "Object CustomArcheryRange2: 1 CustomArcheryRange2 for player 2 at (0.44, 0.68), 1 placed [questTargets]",
            "Object CustomMahoutCamp2: 1 CustomMahoutCamp2 for player 2 at (0.56, 0.68), 1 placed [questTargets]",
            "Object CustomArmory: 1 CustomArmory for player 2 at (0.5, 0.72), 1 placed [questTargets]",
        }, Lines(log, "Object"));
        Assert.Equal(new[] { "Info: MAP SETTINGS: bIsREPEAT:[False], bIsELITE:[False], bIsLEGENDARY:[True], region:[Greek Inland], MainPlayerID:[1], CoopPlayerID:[3]" }, Lines(log, "Info"));
        Assert.Equal(new[] { "Difficulty: Legendary" }, Lines(log, "Difficulty"));

        // Each village once, one at each of the seven spots in order, for player 2.
        Match[] villages = Lines(log, "Grouping").Select(l => Regex.Match(l, @"^Grouping (Village\d) \(.*\) for player 2 at \((.*)\), 1 placed$")).ToArray();
        Assert.All(villages, m => Assert.True(m.Success));
        // Names are compared after sorting, which shows each village appears once whatever spot it
        // took; the spots themselves are checked in log order on the next line.
        Assert.Equal(Enumerable.Range(1, 7).Select(i => "Village" + i), villages.Select(m => m.Groups[1].Value).OrderBy(n => n));
        Assert.Equal(new[] { "0.51, 0.51", "0.37, 0.12", "0.12, 0.39", "0.72, 0.12", "0.85, 0.46", "0.45, 0.82", "0.12, 0.76" }, villages.Select(m => m.Groups[2].Value));

        string[] lines = { "Age", "Infantry", "Archer", "Cavalry", "Siege", "Special" };
        // Twelve lines: six for player 1, then six for player 3, each at level 4 with no delay.
        Assert.Equal(new[] { 1, 3 }.SelectMany(p => lines.Select(l => $"Tech player {p} {l} 4 after 0")), Lines(log, "Tech"));

        // The tail of the log must be exactly the fortress trigger, its two effects and the
        // closing statuses, in this order.
        Assert.Equal(new[]
        {
            "Trigger NerfFortress: active True, loop True",
            "Trigger runs immediately: True",
            "Effect ModifyProtounit: 2, In_Bldg_Fortress, Hitpoints, 10450, Assign",
            "Effect ModifyProtounit: 2, In_Bldg_Fortress, RangedAttackPierce, 40, Assign",
            "Status 1: ",
            "Status 1: Done.",
        }, log.Skip(log.Length - 6));
    }

    [Fact]
    public void EgyptianMainPlayerWithoutCoop()
    {
        // A local function so a complete second game can be run for the seed check at the end.
        string[] Run()
        {
            NewGame(true);
            RandomMap.Players[1] = ("Egyptian", 2, true);
            RandomMap.Players[2] = ("Greek", 1, false);
            return RunMain();
        }
        string[] log = Run();

        // Field 1 of an Object line is the object name with its trailing colon; an Egyptian main
        // player gets the unnumbered buildings and the Egypt armory.
        Assert.Equal(new[] { "In_Bldg_Fortress", "CustomBarracks", "CustomStables", "CustomArcheryRange", "CustomMahoutCamp", "CustomArmoryEgypt" },
            Lines(log, "Object").Select(l => l.Split(' ')[1].TrimEnd(':')));
        // With CoopPlayerID left unset, the MAP SETTINGS line has no CoopPlayerID entry.
        Assert.Equal(new[] { "Info: MAP SETTINGS: bIsREPEAT:[False], bIsELITE:[False], bIsLEGENDARY:[False], region:[Greek Inland], MainPlayerID:[1]" }, Lines(log, "Info"));
        Assert.Equal(new[] { "Difficulty: Normal" }, Lines(log, "Difficulty"));
        Assert.Equal(6, Lines(log, "Tech player 1 ").Length);
        // Six lines for player 1 and six in total, so no other player got tech levels.
        Assert.Equal(6, Lines(log, "Tech").Length);

        // The same map seed gives the same village order.
        Assert.Equal(Lines(log, "Grouping"), Lines(Run(), "Grouping"));
    }

    [Fact]
    public void CoopIdOfAComputerPlayerIsNoCoopAndEliteRepeatIsMarked()
    {
        NewGame(true);
        RandomMap.Variables["MainPlayerID"] = 2;
        RandomMap.Variables["CoopPlayerID"] = 3;
        RandomMap.Variables["bIsELITE"] = true;
        RandomMap.Variables["IsREPEAT"] = true;
        RandomMap.Players[2] = ("Greek", 1, true);
        RandomMap.Players[3] = ("Greek", 1, false);
        string[] log = RunMain();

        // Player 3 is a computer player, so CoopPlayerID 3 is left out of the settings line.
        Assert.Equal(new[] { "Info: MAP SETTINGS: bIsREPEAT:[True], bIsELITE:[True], bIsLEGENDARY:[False], region:[Greek Inland], MainPlayerID:[2]" }, Lines(log, "Info"));
        Assert.Equal(new[] { "Difficulty: Elite (Repeat)" }, Lines(log, "Difficulty"));
    }

    // The terrain and object tools are private members for the map's own code.
    static RMScript InitializedScript()
    {
        RandomMap.Reset();
        RMScript script = new RMScript();
        // The class fields must exist before any tool tags areas with them.
        Tool(script, "UtilsGT_Init");
        return script;
    }

    static object Tool(RMScript script, string name, params object[] args)
    {
        // GetMethod by name alone throws AmbiguousMatchException if the name is overloaded; an
        // exception inside the tool arrives wrapped in TargetInvocationException.
        return typeof(RMScript).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(script, args);
    }

    /// <summary>
    /// Takes the text before the first colon and drops the "Area " prefix, so "Area Path13: …"
    /// gives "Path13"; a name with a colon in it would be cut short.
    /// </summary>
    static string[] AreaNames() => Lines(RandomMap.Log.ToArray(), "Area").Select(l => l.Split(':')[0].Substring(5)).ToArray();

    [Fact]
    public void CreatePathBuildsEveryPieceOfEachLeg()
    {
        RMScript script = InitializedScript();
        var waypoints = new List<InfluencePoint>
        {
            new InfluencePoint { xFraction = 0.0f, zFraction = 0.5f },
            new InfluencePoint { xFraction = 0.5f, zFraction = 0.5f },
            new InfluencePoint { xFraction = 0.5f, zFraction = 1.0f },
        };
        // Three waypoints make two legs, each split into 4 pieces, and each name is the leg index
        // followed by the piece index.
        Tool(script, "createPath", waypoints, 4, "Path", "Dirt", 0.01f, 0.02f, 0.5f, 2, 0.0f);

        Assert.Equal(new[] { "Path00", "Path01", "Path02", "Path03", "Path10", "Path11", "Path12", "Path13" }, AreaNames());
        // The last piece runs from 0.875 to the last waypoint at 1.0.
        Assert.Equal("Area Path13: Dirt at (0.5, 0.9375) size 0.01-0.02 [Path]", RandomMap.Log.Last());

        RandomMap.Log.Clear();
        Tool(script, "createPath", waypoints, 1, "Road", "Dirt", 0.01f, 0.02f, 0.5f, 2, 0.0f);
        // One piece per leg gives one area per leg.
        Assert.Equal(new[] { "Road00", "Road10" }, AreaNames());
    }

    [Fact]
    public void PlaceResourceInQuadrantsGivesTheRemainderToTheFirstQuadrants()
    {
        RMScript script = InitializedScript();
        int[] counts = new int[4];
        // The cast gives the lambda a delegate type so it can go into Invoke's object array; each
        // call records that quadrant's share.
        Tool(script, "PlaceResourceInQuadrants", 7, (QuadrantPlacement)((xSign, zSign, quadrant, count) => counts[quadrant] = count));

        // 7 = 4 × 1 + 3, so every quadrant gets 1 and the first three get one more.
        Assert.Equal(new[] { 2, 2, 2, 1 }, counts);
    }

    [Fact]
    public void IndividualBuildsStopAfterFailuresInARow()
    {
        // A location off the map makes every build fail.
        RMScript script = InitializedScript();
        Tool(script, "createCliffs", null, "Cliff", 10, 0.01f, 0.02f, "CliffGreek", 1, 0.5f, 0.1f, 1.0f, 0, 0, 0, 5.0f, 10.0f, 0.5f, 2,
            6.0f, 1.0f, 0.5f, false, "CliffMix", 1.5f, 0.5f, false, null, buildTerrainSettings.eBuildIndividual);
        // Ten cliffs are asked for, but only two are logged: the routine stops after two failed
        // builds in a row.
        Assert.Equal(new[] { "Cliff0", "Cliff1" }, AreaNames());

        RandomMap.Log.Clear();
        Tool(script, "createIslands", null, "Island", 10, 0.01f, 0.02f, 1.0f, "IslandMix", 0.5f, 2, 2, ElevationType.ELEVATION_NONE,
            0.1f, 2, 0.5f, 1.0f, 0.0f, 1.5f, 0.5f, null, null, buildTerrainSettings.eBuildIndividual);
        // Islands stop after five failed builds in a row, so the limit differs between routines.
        Assert.Equal(new[] { "Island0", "Island1", "Island2", "Island3", "Island4" }, AreaNames());
    }
}
