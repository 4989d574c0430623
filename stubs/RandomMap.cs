// Stands in for the game engine's random map API (namespace Random_Map_Scripting). It does not
// generate terrain: it keeps what it is told and writes one line to RandomMap.Log for each area
// built, object or grouping placed, status text, info, trigger, effect, tech level and difficulty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Random_Map_Scripting
{
    public enum ElevationType { ELEVATION_NONE }

    public abstract class RandomMap
    {
        // Host side: set by the program that plays the engine's part, never by the script.
        public static List<string> Log = new List<string>();
        public static Dictionary<string, object> Variables = new Dictionary<string, object>();
        public static Dictionary<int, (string Civ, int CivID, bool Human)> Players = new Dictionary<int, (string Civ, int CivID, bool Human)>();

        static Random random = new Random(1);
        static Dictionary<string, string> replacements = new Dictionary<string, string>();
        static List<(string Proto, int Player, float X, float Z)> externalObjects = new List<(string Proto, int Player, float X, float Z)>();
        internal static List<Area> areas = new List<Area>();

        public abstract void Main();

        // Starts a new game: empties the log, the host's settings and the engine's state.
        public static void Reset()
        {
            Log.Clear();
            Variables.Clear();
            Players.Clear();
            random = new Random(1);
            replacements.Clear();
            externalObjects.Clear();
            areas.Clear();
        }

        public static T VariableGet<T>(string name, T defaultValue)
        {
            return Variables.TryGetValue(name, out object value) && value is T typed ? typed : defaultValue;
        }

        public static int RandInt(int min, int max) => random.Next(min, max + 1);
        public static float RandFloat(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static float AreaTilesToFraction(int tiles) => tiles / 40000.0f;
        public static float XFractionToMeters(float fraction) => fraction * 400.0f;
        internal static bool OnMap(float xFraction, float zFraction) => xFraction >= 0.0f && xFraction <= 1.0f && zFraction >= 0.0f && zFraction <= 1.0f;

        protected static int cNumberNonSpectatorPlayers => Players.Count;
        public static bool IsPlayerHuman(int player) => Players.TryGetValue(player, out var p) && p.Human;
        public static string GetPlayerCiv(int player) => Players.TryGetValue(player, out var p) ? p.Civ : "";
        public static int GetPlayerCivID(int player) => Players.TryGetValue(player, out var p) ? p.CivID : -1;

        public static void SetStatusText(string text, float progress) => Log.Add($"Status {progress}: {text}");
        public static void Info(string text) => Log.Add("Info: " + text);
        public static void SetSkipBeautify(bool skip) { }

        public static void AddObjectReplacement(string from, string to) => replacements[from] = to;

        // Plain text, one object a line: proto player xFraction zFraction.
        public static void InitializeFromScenario(string file)
        {
            foreach (string line in File.ReadAllLines(file).Where(l => l.Trim() != ""))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string proto = replacements.TryGetValue(parts[0], out string swapped) ? swapped : parts[0];
                externalObjects.Add((proto, int.Parse(parts[1]), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture)));
            }
        }

        public static List<(string Proto, int Player, float X, float Z)> GetExternalObjects() => externalObjects;

        public static void BuildAllAreas()
        {
            foreach (Area area in areas.Where(a => !a.built).ToList())
            {
                area.Build();
            }
        }

        public static void AddTrigger(string name, bool active, bool loop) => Log.Add($"Trigger {name}: active {active}, loop {loop}");
        public static void SetTriggerRunImmediately(bool run) => Log.Add($"Trigger runs immediately: {run}");
        public static void AddTriggerEffect(string effect, params object[] values) => Log.Add($"Effect {effect}: {string.Join(", ", values)}");
        public static void SetTechLevel(int player, string line, int level, float delay) => Log.Add($"Tech player {player} {line} {level} after {delay}");
        public static void SetDifficulty(string name) => Log.Add("Difficulty: " + name);
    }

    public class Class
    {
        public readonly string Name;
        public Class(string name) { Name = name; }
    }

    public class Constraint
    {
        public readonly string Name;
        public Constraint(string name) { Name = name; }
    }

    public class ClassDistanceConstraint : Constraint
    {
        public ClassDistanceConstraint(string name, Class avoided, float distance) : base(name) { }
    }

    public class AreaMaxDistanceConstraint : Constraint
    {
        public AreaMaxDistanceConstraint(string name, Area area, float distance) : base(name) { }
    }

    public class Area
    {
        readonly string name;
        readonly List<string> settings = new List<string>();
        readonly List<string> classes = new List<string>();
        readonly List<Constraint> constraints = new List<Constraint>();
        string type = "";
        float minSize, maxSize;
        float? xFraction, zFraction;
        internal bool built;

        public Area(string name)
        {
            this.name = name;
            RandomMap.areas.Add(this);
        }

        // Fails where its location lies off the map; an area without a location is placed by the engine.
        public bool Build()
        {
            built = true;
            bool ok = xFraction == null || RandomMap.OnMap(xFraction.Value, zFraction.Value);
            RandomMap.Log.Add($"Area {name}: {type} at ({xFraction}, {zFraction}) size {minSize}-{maxSize} [{string.Join(", ", classes)}]" + (ok ? "" : " failed"));
            return ok;
        }

        public void SetSize(float min, float max) { minSize = min; maxSize = max; }
        public void SetLocation(float x, float z) { xFraction = x; zFraction = z; }
        public void AddToClass(Class c) => classes.Add(c.Name);
        public void AddConstraint(Constraint c) => constraints.Add(c);
        public void SetWaterType(string waterType) => type = waterType;
        public void SetCliffType(string cliffType) => type = cliffType;
        public void SetTerrainType(string terrainType) => type = terrainType;
        public void SetForestType(string forestType) => type = forestType;
        public void SetMix(string mix) => type = mix;
        public void SetCoherence(float coherence) => settings.Add($"Coherence {coherence}");
        public void SetSmoothDistance(int distance) => settings.Add($"SmoothDistance {distance}");
        public void SetMinBlobs(int blobs) => settings.Add($"MinBlobs {blobs}");
        public void SetMaxBlobs(int blobs) => settings.Add($"MaxBlobs {blobs}");
        public void SetMinBlobDistance(float distance) => settings.Add($"MinBlobDistance {distance}");
        public void SetMaxBlobDistance(float distance) => settings.Add($"MaxBlobDistance {distance}");
        public void SetBlobParams(int minBlobs, int maxBlobs, float minDistance, float maxDistance) => settings.Add($"BlobParams {minBlobs} {maxBlobs} {minDistance} {maxDistance}");
        public void SetBaseHeight(float height) => settings.Add($"BaseHeight {height}");
        public void SetElevationType(ElevationType elevationType) => settings.Add($"ElevationType {elevationType}");
        public void SetElevationEdgeFalloffDist(float distance) => settings.Add($"ElevationEdgeFalloffDist {distance}");
        public void SetElevationRelative(bool relative) => settings.Add($"ElevationRelative {relative}");
        public void SetElevationNoiseParams(float freq, int octaves, float persistence, float variation, float bias) => settings.Add($"ElevationNoiseParams {freq} {octaves} {persistence} {variation} {bias}");
        public void SetHeightBlend(int blend) => settings.Add($"HeightBlend {blend}");
        public void SetWarnFailure(bool warn) => settings.Add($"WarnFailure {warn}");
        public void SetForestDensity(float min, float max) => settings.Add($"ForestDensity {min} {max}");
        public void SetCliffEdge(int count, float size, float variance, float spacing, int mapEdge) => settings.Add($"CliffEdge {count} {size} {variance} {spacing} {mapEdge}");
        public void SetCliffHeight(float height, float variance, float ramp, bool clampHighEdgeOnRamp) => settings.Add($"CliffHeight {height} {variance} {ramp} {clampHighEdgeOnRamp}");
        public void SetConstraintBufferParameters(float buffer, float min, float max) => settings.Add($"ConstraintBuffer {buffer} {min} {max}");
        public void AddInfluencePoint(float x, float z) => settings.Add($"InfluencePoint {x} {z}");
        public void AddInfluenceSegment(float x1, float z1, float x2, float z2) => settings.Add($"InfluenceSegment {x1} {z1} {x2} {z2}");
    }

    public class ObjectDef
    {
        readonly string name;
        readonly List<string> items = new List<string>();
        readonly List<string> classes = new List<string>();
        readonly List<Constraint> constraints = new List<Constraint>();
        float minDistance, maxDistance;
        bool createHerd;

        public ObjectDef(string name) { this.name = name; }

        public void AddItem(string proto, int count, float clusterDistance) => items.Add($"{count} {proto}");
        public void SetMinDistance(float meters) => minDistance = meters;
        public void SetMaxDistance(float meters) => maxDistance = meters;
        public void AddConstraint(Constraint c) => constraints.Add(c);
        public void AddToClass(Class c) => classes.Add(c.Name);
        public void SetCreateHerd(bool herd) => createHerd = herd;

        public int PlaceAtLoc(int player, float xFraction, float zFraction, int count)
        {
            return Placed(player, $"at ({xFraction}, {zFraction})", RandomMap.OnMap(xFraction, zFraction) ? count : 0);
        }

        public int PlaceInArea(int player, Area area, int count) => Placed(player, "in an area", count);

        int Placed(int player, string where, int placed)
        {
            RandomMap.Log.Add($"Object {name}: {string.Join(", ", items)} for player {player} {where}, {placed} placed [{string.Join(", ", classes)}]");
            return placed;
        }
    }

    public class Grouping
    {
        readonly string name, file;
        bool offMapOK;

        public Grouping(string name, string file) { this.name = name; this.file = file; }

        public void SetGroupingPlaceOffMapOK(bool ok) => offMapOK = ok;

        public int PlaceAtLoc(int player, float xFraction, float zFraction, int count)
        {
            int placed = offMapOK || RandomMap.OnMap(xFraction, zFraction) ? count : 0;
            RandomMap.Log.Add($"Grouping {name} ({file}) for player {player} at ({xFraction}, {zFraction}), {placed} placed");
            return placed;
        }
    }
}
