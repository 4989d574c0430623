/*
 * Holds the shared pieces of the map script: small data types for tech levels, map points and
 * segments, a hunting-ground helper, and the RMScript fields and helpers that the rest of the
 * script calls. UtilsGT_PreInit reads the main and co-op player IDs from the engine's variables.
 * UtilsGT_Init creates the Class tags that areas and objects are grouped under, so it must run
 * before anything tags or constrains by them. GetTerrain fills the region's resource names, and
 * the other helpers hand difficulty, tech levels, triggers, scenario objects and forests on to the
 * RandomMap engine API.
 */
using System.Collections.Generic;
using Random_Map_Scripting;

public enum buildTerrainSettings { eBuildIndividual, eBuildAllAreas }

public enum mapMineSizes { eSmallMine, eMediumMine, eLargeMine, eHugeMine, eMaxMine }

public enum ModifyProtoUnitFields { Hitpoints, RangedAttackPierce }

/// <summary>
/// Gets each quadrant's index, its x and z signs and its share of the total; in the tests a total
/// of 7 is shared out as 2, 2, 2, 1 over quadrants 0 to 3.
/// </summary>
public delegate void QuadrantPlacement(float xSign, float zSign, int quadrant, int count);

/// <summary>
/// One level per unit line; UtilsCH_UpgradeTech sends them in the order Age, Infantry, Archer,
/// Cavalry, Siege, Special.
/// </summary>
public class TechLevelSet
{
    public int PlayerAge, INF_TechLevel, ARC_TechLevel, CAV_TechLevel, SIE_TechLevel, SPC_TechLevel;
}

/// <summary>
/// A location as fractions of the map, where 0 to 1 is on the map; the tests pass lists of these to
/// createPath as waypoints.
/// </summary>
public class InfluencePoint
{
    public float xFraction, zFraction;
}

public class InfluenceSegment
{
    public float xFraction1, zFraction1, xFraction2, zFraction2;

    public InfluenceSegment(float xFraction1, float zFraction1, float xFraction2, float zFraction2)
    {
        this.xFraction1 = xFraction1;
        this.zFraction1 = zFraction1;
        this.xFraction2 = xFraction2;
        this.zFraction2 = zFraction2;
    }

    // t runs from 0 at the first endpoint to 1 at the second.
    public void GetPoint(float t, out float x, out float z)
    {
        // This is linear interpolation, and t outside 0..1 extrapolates past the ends; for (0,
        // 0.5) to (0.5, 0.5), t = 0.25 gives (0.125, 0.5).
        x = xFraction1 + (xFraction2 - xFraction1) * t;
        z = zFraction1 + (zFraction2 - zFraction1) * t;
    }

    public void GetMidpoint(out float x, out float z)
    {
        GetPoint(0.5f, out x, out z);
    }
}

// A hunting ground: one area with a herd of the huntable in it.
public class GenericHuntingArea
{
    public Area MainArea;
    ObjectDef herd;
    int count;

    public GenericHuntingArea(string region, string huntableType, int count)
    {
        // The name is built from region and huntable type, so two hunting areas of the same region
        // and type share a name.
        MainArea = new Area(region + " " + huntableType + " Hunting Area");
        // 60 to 80 tiles, converted into the fraction-of-map size that SetSize expects.
        MainArea.SetSize(RandomMap.AreaTilesToFraction(60), RandomMap.AreaTilesToFraction(80));
        herd = new ObjectDef(region + " " + huntableType + " Herd");
        herd.AddItem(huntableType, 1, 1.0f);
        herd.SetCreateHerd(true);
        this.count = count;
    }

    // True when the area was built and the herd placed in it.
    public bool Place()
    {
        // && short-circuits, so the herd is placed only if the area built; placement is for player
        // 0 and counts as success when at least one object is placed.
        return MainArea.Build() && herd.PlaceInArea(0, MainArea, count) > 0;
    }
}

public partial class RMScript
{
    /// <summary>
    /// These stay null until UtilsGT_Init runs, so a caller must run it before any helper that tags
    /// or constrains by them.
    /// </summary>
    Class mClassHill, mClassCliff, mClassIsland, mClassPath, mClassMineCluster, mClassDangerousAndHerdable;
    Area mBigCliff;
    Constraint mInsideCanyon;
    Constraint mFishAvoidEdgeOfMap;

    string region;
    string forestTerrainTexture, huntableType, stragglerTreeType, grassBladesType, predatorType, skirmishDangerousOrHerdableType;
    int skirmishSuggestedDangerousOrHerdableNum;

    bool _bIsRepeat, _bIsElite, _bIsLegendary, _isMapCoop;
    int _mainPlayerId, _coopPlayerId;

    void UtilsGT_PreInit()
    {
        // Falls back to player 1 when the variable gives no value.
        _mainPlayerId = RandomMap.VariableGet("MainPlayerID", 1);
        // -1 means no co-op player.
        _coopPlayerId = RandomMap.VariableGet("CoopPlayerID", -1);
    }

    void UtilsGT_Init()
    {
        mClassHill = new Class("Hill");
        mClassCliff = new Class("Cliff");
        mClassIsland = new Class("Island");
        mClassPath = new Class("Path");
        mClassMineCluster = new Class("MineCluster");
        mClassDangerousAndHerdable = new Class("DangerousAndHerdable");
    }

    /// <summary>
    /// region is stored for any name, but only "Greek Inland" fills the resource fields; any other
    /// name leaves them as they were.
    /// </summary>
    void GetTerrain(string regionName)
    {
        region = regionName;
        switch (regionName)
        {
            case "Greek Inland":
                forestTerrainTexture = "GreekForestFloor";
                huntableType = "Deer";
                stragglerTreeType = "TreeOlive";
                grassBladesType = "GrassBlades";
                predatorType = "Wolf";
                skirmishDangerousOrHerdableType = "Goat";
                skirmishSuggestedDangerousOrHerdableNum = 2;
                break;
        }
    }

    // Places each object of the loaded scenario for its player at its spot, tagged into targetClass.
    void PlaceExternalObjects(Class targetClass, float minDistance)
    {
        foreach (var external in RandomMap.GetExternalObjects())
        {
            // Each scenario object gets its own definition named after its proto, so objects with
            // the same proto make definitions with the same name.
            ObjectDef def = new ObjectDef(external.Proto);
            def.AddItem(external.Proto, 1, 0.0f);
            def.SetMinDistance(minDistance);
            def.AddToClass(targetClass);
            // One object for the scenario's player, at the scenario's fractional location.
            def.PlaceAtLoc(external.Player, external.X, external.Z, 1);
        }
    }

    // Legendary wins over Elite, Elite over Normal; a repeat is marked on the chosen difficulty.
    void CommonMapSetup(bool isRepeat, bool isElite, bool isLegendary)
    {
        // Both flags set gives "Legendary"; isRepeat with isElite gives "Elite (Repeat)".
        string difficulty = isLegendary ? "Legendary" : isElite ? "Elite" : "Normal";
        RandomMap.SetDifficulty(isRepeat ? difficulty + " (Repeat)" : difficulty);
    }

    bool UtilsCH_IsCivMatching(int playerId, int civId)
    {
        return RandomMap.GetPlayerCivID(playerId) == civId;
    }

    // Player -1 (no co-op player) changes nothing.
    void UtilsCH_UpgradeTech(int playerId, TechLevelSet techLevels, float delay)
    {
        if (playerId == -1)
        {
            return;
        }
        // All six lines share the same delay.
        RandomMap.SetTechLevel(playerId, "Age", techLevels.PlayerAge, delay);
        RandomMap.SetTechLevel(playerId, "Infantry", techLevels.INF_TechLevel, delay);
        RandomMap.SetTechLevel(playerId, "Archer", techLevels.ARC_TechLevel, delay);
        RandomMap.SetTechLevel(playerId, "Cavalry", techLevels.CAV_TechLevel, delay);
        RandomMap.SetTechLevel(playerId, "Siege", techLevels.SIE_TechLevel, delay);
        RandomMap.SetTechLevel(playerId, "Special", techLevels.SPC_TechLevel, delay);
    }

    void CreateTrigger(string name, bool active, bool loop)
    {
        RandomMap.AddTrigger(name, active, loop);
    }

    void TriggerEffect_ModifyProtounit(int playerId, string protoUnit, ModifyProtoUnitFields field, float value, string operation)
    {
        // The field goes on as the enum value, followed by value and operation; the tests expect
        // "2, In_Bldg_Fortress, Hitpoints, 10450, Assign".
        RandomMap.AddTriggerEffect("ModifyProtounit", playerId, protoUnit, field, value, operation);
    }

    /// <summary>
    /// Builds desiredForestCount areas, named forestName plus the index ("Forest0", "Forest1", …);
    /// a count of zero or less builds none. Each area is built at once, and a failed build does not
    /// stop the loop.
    /// </summary>
    void createForest(List<Constraint> constraints, string forestName, int desiredForestCount,
                     float minFraction, float maxFraction,
                     string forestTypeName,
                     float minForestDensity, float maxForestDensity,
                     float height,
                     int minBlobs, int maxBlobs, float minBlobDistance, float maxBlobDistance,
                     float coherence, int smoothDistance,
                     float xLocFraction, float zLocFraction,
                     bool elevationRelative, float elevationEdgeFalloffDist, bool warnFailure)
    {
        for (int i = 0; i < desiredForestCount; i++)
        {
            Area theArea = new Area(forestName + i);
            theArea.SetSize(minFraction, maxFraction);
            theArea.SetForestType(forestTypeName);
            theArea.SetForestDensity(minForestDensity, maxForestDensity);
            theArea.SetBaseHeight(height);
            theArea.SetMinBlobs(minBlobs);
            theArea.SetMaxBlobs(maxBlobs);
            theArea.SetMinBlobDistance(minBlobDistance);
            theArea.SetMaxBlobDistance(maxBlobDistance);
            // A negative fraction on either axis leaves the location unset, so the engine picks
            // one.
            if (xLocFraction >= 0.0f && zLocFraction >= 0.0f)
            {
                theArea.SetLocation(xLocFraction, zLocFraction);
            }
            theArea.SetCoherence(coherence);
            theArea.SetSmoothDistance(smoothDistance);
            theArea.SetElevationRelative(elevationRelative);
            theArea.SetElevationEdgeFalloffDist(elevationEdgeFalloffDist);
            theArea.SetWarnFailure(warnFailure);
            // A null list adds no constraints.
            if (constraints != null)
            {
                foreach (Constraint c in constraints)
                {
                    theArea.AddConstraint(c);
                }
            }
            theArea.Build();
        }
    }
}
