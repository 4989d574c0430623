/*
 * Builds one scenario-based map for a main player and an optional co-op partner, and provides
 * terrain and object helpers that any part of the RMScript partial class can call. Main reads
 * three flags and a scenario file name, and stops with a status message if no file name is given.
 * Otherwise it registers building replacements, loads the scenario, places external objects into a
 * quest-target class and hands off to PostInitSetup. PostInitSetup shuffles seven village
 * groupings onto fixed spots, raises both players' tech levels and adds a fortress trigger. The
 * terrain helpers configure and build Area objects in loops, add caller constraints and tag many
 * areas with shared classes such as mClassHill, mClassCliff, mClassIsland and mClassPath. The
 * object helpers configure an ObjectDef and place it around a fractional location; some retry a
 * single placement and some stop after repeated failures.
 */
using System;
using System.Collections.Generic;
using Random_Map_Scripting;

public partial class RMScript : RandomMap
{
    #region Terrain Tools
    /// <summary>
    /// Builds desiredHillCount raised areas. Each hill rolls its own tile count between
    /// minHillTiles and maxHillTiles and derives its height cap from that count, so larger hills
    /// can rise higher. The Build result is ignored and warnings are off, so a hill that cannot be
    /// placed is skipped silently and the loop still runs to the full count. Every hill joins
    /// mClassHill.
    /// </summary>
    void createHills(List<Constraint> constraints, string hillName, int desiredHillCount,
                   int minHillTiles, int maxHillTiles,
                   float minCoherence, float maxCoherence,
                   int minSmoothDistance, int maxSmoothDistance,
                   int minBlobs, int maxBlobs,
                   float minBlobDistance, float maxBlobDistance,
                   float lowestMaxHeight,
                   float largestMaxHeight,
                   float elevationEdgeFalloffDist,
                   int heightBlend)
    {
        for (int i = 0; i < desiredHillCount; i++)
        {
            // The index suffix gives each hill in the batch its own name: hillName "Hill" yields
            // "Hill0", "Hill1" and so on.
            Area theArea = new Area(hillName + i);
            int areaSize = RandomMap.RandInt(minHillTiles, maxHillTiles);
            // The size is rolled in tiles and converted to a map fraction. That one fraction is
            // passed as both min and max, so each area targets exactly its rolled size rather than
            // a range.
            float areaFraction = RandomMap.AreaTilesToFraction(areaSize);
            theArea.SetSize(areaFraction, areaFraction);
            theArea.SetCoherence(RandomMap.RandFloat(minCoherence, maxCoherence));
            theArea.SetSmoothDistance(RandomMap.RandInt(minSmoothDistance, maxSmoothDistance));
            theArea.SetMinBlobs(minBlobs);
            theArea.SetMaxBlobs(maxBlobs);
            theArea.SetMinBlobDistance(minBlobDistance);
            theArea.SetMaxBlobDistance(maxBlobDistance);
            // The peak height scales linearly with the rolled size: minHillTiles=10,
            // maxHillTiles=30, heights 4..12 and a 20-tile hill give 4 + 8 * 10 / 20 = 8. Equal
            // min and max tile counts give the lowest height rather than dividing by zero.
            float maxHeight = lowestMaxHeight + (largestMaxHeight - lowestMaxHeight) * (areaSize - minHillTiles) / Math.Max(1, maxHillTiles - minHillTiles);
            // The base height is drawn between 2 and the size-scaled cap. With the cap of 8 from
            // the example above, the hill ends somewhere between 2 and 8.
            float height = RandomMap.RandFloat(2.0f, maxHeight);
            theArea.SetBaseHeight(height);
            theArea.SetElevationType(ElevationType.ELEVATION_NONE);
            theArea.SetElevationEdgeFalloffDist(elevationEdgeFalloffDist);
            theArea.SetElevationRelative(true);
            theArea.SetHeightBlend(heightBlend);
            theArea.SetWarnFailure(false);
            // A null list means no constraints. Otherwise each constraint is added to this hill
            // only, in list order.
            if (constraints != null)
            {
                foreach (Constraint c in constraints)
                {
                    theArea.AddConstraint(c);
                }
            }
            theArea.AddToClass(mClassHill);
            theArea.Build();
        }
    }


    /// <summary>
    /// Defines desiredCliffCount cliff areas of one cliff type, edge shape and height, all in
    /// mClassCliff. buildSettings decides when they are built: one at a time inside the loop, all
    /// together after it, or, for any other value, not here at all. An optional fixed location and
    /// influence segments can steer every cliff in the batch.
    /// </summary>
    void createCliffs(List<Constraint> constraints, string cliffName, int desiredCliffCount,
                     float minFraction, float maxFraction,
                     string cliffTypeName,
                     int edgeCount, float edgeSize, float edgeVariance,
                     float edgeSpacing, int edgeMapEdge,
                     int minBlobs, int maxBlobs, float minBlobDistance, float maxBlobDistance,
                     float coherence, int smoothDistance,
                     float heightVal, float heightVariance, float heightRamp, bool heightClampHighEdgeOnRamp,
                     string mixName,
                     float xLocFraction, float zLocFraction,
                     bool bBuildCliffConstraint,
                     List<InfluenceSegment> influenceSegments,
                     buildTerrainSettings buildSettings)
    {
        // Counts consecutive Build failures. Each success resets it, so only two failures in a row
        // end the loop early, and only in eBuildIndividual mode.
        int buildFailures = 0;
        for (int i = 0; i < desiredCliffCount; i++)
        {
            // mBigCliff is a shared field that is overwritten on each pass. After the call it
            // refers to the last cliff defined, whether or not that cliff built.
            mBigCliff = new Area(cliffName + (i.ToString()));
            mBigCliff.SetWarnFailure(false);
            mBigCliff.SetSize(minFraction, maxFraction);
            mBigCliff.SetCliffType(cliffTypeName);
            mBigCliff.AddToClass(mClassCliff);
            mBigCliff.SetCliffEdge(edgeCount, edgeSize, edgeVariance, edgeSpacing, edgeMapEdge);
            mBigCliff.SetCliffHeight(heightVal, heightVariance, heightRamp, heightClampHighEdgeOnRamp);
            // A negative x or z fraction means no SetLocation call is made for this cliff.
            if (xLocFraction >= 0.0f && zLocFraction >= 0.0f)
            {
                mBigCliff.SetLocation(xLocFraction, zLocFraction);
            }
            mBigCliff.SetMix(mixName);
            mBigCliff.SetMinBlobs(minBlobs);
            mBigCliff.SetMaxBlobs(maxBlobs);
            mBigCliff.SetMinBlobDistance(minBlobDistance);
            mBigCliff.SetMaxBlobDistance(maxBlobDistance);
            mBigCliff.SetCoherence(coherence);
            mBigCliff.SetSmoothDistance(smoothDistance);
            if (influenceSegments != null)
            {
                foreach (InfluenceSegment segment in influenceSegments)
                {
                    mBigCliff.AddInfluenceSegment(segment.xFraction1, segment.zFraction1, segment.xFraction2, segment.zFraction2);
                }
            }
            if (constraints != null)
            {
                foreach (Constraint c in constraints)
                {
                    mBigCliff.AddConstraint(c);
                }
            }
            // In eBuildIndividual mode each cliff is built before the next one is defined. In
            // eBuildAllAreas mode the areas are only configured here and built by the single call
            // after the loop.
            if (buildSettings == buildTerrainSettings.eBuildIndividual)
            {
                if (!mBigCliff.Build())
                {
                    buildFailures++;
                    // Fail, succeed, fail keeps going, because the success reset the count. Fail,
                    // fail stops, and the remaining cliffs are never defined.
                    if (buildFailures >= 2)
                    {
                        break;
                    }
                }
                else
                {
                    buildFailures = 0;
                }
                if (bBuildCliffConstraint)
                {
                    // mInsideCanyon is replaced on each pass. It ends up as a max-distance 1.0
                    // constraint tied to the last cliff of the loop and named after the batch.
                    mInsideCanyon = new AreaMaxDistanceConstraint(cliffName + " Constraint", mBigCliff, 1.0f);
                }
            }

        }
        // In eBuildIndividual mode this call is skipped, because each cliff was already built
        // inside the loop.
        if (buildSettings == buildTerrainSettings.eBuildAllAreas)
        {
            RandomMap.BuildAllAreas();
        }

    }

    /// <summary>
    /// Defines and immediately builds desiredWaterCount water areas of the named water type at one
    /// fixed base height. Each Build result is ignored, so failures are neither counted nor
    /// retried. Unlike hills and cliffs, these areas join no class.
    /// </summary>
    void createWaterType(List<Constraint> constraints, string waterName, int desiredWaterCount,
                       float minFraction, float maxFraction,
                       string waterTypeName,
                       float height,
                       int minBlobs, int maxBlobs, float minBlobDistance, float maxBlobDistance,
                       float coherence, int smoothDistance,
                       float xLocFraction, float zLocFraction)
    {
        for (int i = 0; i < desiredWaterCount; i++)
        {
            Area theArea = new Area(waterName + i);
            theArea.SetSize(minFraction, maxFraction);
            theArea.SetWaterType(waterTypeName);
            theArea.SetBaseHeight(height);
            theArea.SetMinBlobs(minBlobs);
            theArea.SetMaxBlobs(maxBlobs);
            theArea.SetMinBlobDistance(minBlobDistance);
            theArea.SetMaxBlobDistance(maxBlobDistance);
            if (xLocFraction >= 0.0f && zLocFraction >= 0.0f)
            {
                theArea.SetLocation(xLocFraction, zLocFraction);
            }
            theArea.SetCoherence(coherence);
            theArea.SetSmoothDistance(smoothDistance);
            theArea.SetWarnFailure(false);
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

    // Creates a single meandering river.  Optionally, passing shallows creates a shallows area along the segments.
    void createRiver(List<Constraint> constraints, string waterName,
                       float minFraction, float maxFraction,
                       string waterTypeName,
                       float height,
                       float coherence, int smoothDistance,
                       float xLocFraction, float zLocFraction,
                       List<InfluenceSegment> riverSegments,
                       List<InfluenceSegment> shallowSegments, float shallowHeight)
    {
        // Builds one river area from a single size range and water type. Its shape is steered by
        // riverSegments, and each entry in shallowSegments then becomes its own shallow area.
        Area theArea = new Area(waterName);
        theArea.SetSize(minFraction, maxFraction);
        theArea.SetWaterType(waterTypeName);
        theArea.SetBaseHeight(height);
        // The blob count is forced to zero, so the river's outline follows its influence segments
        // and size rather than extra blobs.
        theArea.SetMinBlobs(0);
        theArea.SetMaxBlobs(0);
        theArea.SetMinBlobDistance(5.0f);
        theArea.SetMaxBlobDistance(10.0f);
        if (xLocFraction >= 0.0f && zLocFraction >= 0.0f)
        {
            theArea.SetLocation(xLocFraction, zLocFraction);
        }
        theArea.SetCoherence(coherence);
        theArea.SetSmoothDistance(smoothDistance);
        theArea.SetWarnFailure(false);
        if (riverSegments != null)
        {
            foreach (InfluenceSegment segment in riverSegments)
            {
                theArea.AddInfluenceSegment(segment.xFraction1, segment.zFraction1, segment.xFraction2, segment.zFraction2);
            }
        }

        // Add the constraints.
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                theArea.AddConstraint(c);
            }
        }

        // The river is built before any shallow. Its Build result is not checked, so shallows are
        // still created if the river failed.
        theArea.Build();

        if (shallowSegments != null)
        {
            int index = 0;
            foreach (InfluenceSegment segment in shallowSegments)
            {
                // Each shallow gets a numbered name (waterName + " Shallow0", " Shallow1", ...), a
                // fixed size of 0.035 to 0.045 of the map and coherence 0.9. Only the height comes
                // from the caller.
                createShallow(waterName + " Shallow" + (index++), 0.035f, 0.045f, 0.9f, shallowHeight, segment);
            }
        }
    }

    // Builds a small elongated shallow along a segment.
    void createShallow(string shallowName, float minFraction, float maxFraction, float coherence, float height, InfluenceSegment segment)
    {
        // Centres the shallow on the segment's first endpoint and pulls it along the segment. It
        // uses a relative height, a 10.0 edge falloff and height blend 2.
        Area shallowArea = new Area(shallowName);
        shallowArea.SetSize(minFraction, maxFraction);
        shallowArea.SetCoherence(coherence);
        shallowArea.SetSmoothDistance(5);
        shallowArea.SetLocation(segment.xFraction1, segment.zFraction1);
        shallowArea.SetBaseHeight(height);
        shallowArea.SetElevationType(ElevationType.ELEVATION_NONE);
        shallowArea.SetElevationEdgeFalloffDist(10.0f);
        shallowArea.SetElevationRelative(true);
        shallowArea.SetHeightBlend(2);
        shallowArea.SetWarnFailure(false);
        shallowArea.AddInfluenceSegment(segment.xFraction1, segment.zFraction1, segment.xFraction2, segment.zFraction2);
        // Shallows join mClassHill, so any constraint built on the hill class also applies to
        // shallows.
        shallowArea.AddToClass(mClassHill);
        shallowArea.Build();
    }

    /// <summary>
    /// Defines desiredIslandCount island areas that share size, mix, base height, elevation noise
    /// and any influence points and segments. All of them join mClassIsland. buildSettings picks
    /// per-island or all-at-once building, as in createCliffs.
    /// </summary>
    void createIslands(List<Constraint> constraints, string islandName, int desiredIslandCount,
                      float minFraction, float maxFraction,
                      float baseHeight,
                      string mixName,
                      float coherence,
                      int smoothDistance,
                      int heightBlend,
                      ElevationType elevationType,
                      float noiseFreq, int noiseOctaves, float noisePersistence, float noiseVariation, float noiseBias,
                      float xLocFraction, float zLocFraction,
                      List<InfluencePoint> influencePoints,
                      List<InfluenceSegment> influenceSegments,
                      buildTerrainSettings buildSettings)
    {
        // The same consecutive-failure rule as createCliffs, but with a limit of five. Five failed
        // builds in a row end the loop, and any success resets the count.
        int buildFailures = 0;
        for (int i = 0; i < desiredIslandCount; i++)
        {
            Area islandArea = new Area(islandName + i);
            // Set island size.
            islandArea.SetSize(minFraction, maxFraction);
            islandArea.SetBaseHeight(baseHeight);
            islandArea.SetMix(mixName);
            if (xLocFraction >= 0.0f && zLocFraction >= 0.0f)
            {
                islandArea.SetLocation(xLocFraction, zLocFraction);
            }
            islandArea.SetElevationType(elevationType);
            // All five noise values pass straight through. With an elevation type that uses no
            // noise they are still stored on the area.
            islandArea.SetElevationNoiseParams(noiseFreq, noiseOctaves, noisePersistence, noiseVariation, noiseBias);
            islandArea.SetCoherence(coherence);
            islandArea.SetSmoothDistance(smoothDistance);
            islandArea.AddToClass(mClassIsland);
            islandArea.SetHeightBlend(heightBlend);

            // Add the influence points
            if (influencePoints != null)
            {
                foreach (InfluencePoint point in influencePoints)
                {
                    islandArea.AddInfluencePoint(point.xFraction, point.zFraction);
                }
            }

            // Add the influence segments
            if (influenceSegments != null)
            {
                foreach (InfluenceSegment segment in influenceSegments)
                {
                    islandArea.AddInfluenceSegment(segment.xFraction1, segment.zFraction1, segment.xFraction2, segment.zFraction2);
                }
            }

            // Add the constraints.
            if (constraints != null)
            {
                foreach (Constraint c in constraints)
                {
                    islandArea.AddConstraint(c);
                }
            }

            // In eBuildIndividual mode each island is built before the next is configured, so
            // later islands can be constrained against earlier ones through mClassIsland.
            if (buildSettings == buildTerrainSettings.eBuildIndividual)
            {
                if (!islandArea.Build())
                {
                    buildFailures++;
                    if (buildFailures >= 5)
                    {
                        break;
                    }
                }
                else
                {
                    buildFailures = 0;
                }
            }
        }
        if (buildSettings == buildTerrainSettings.eBuildAllAreas)
        {
            RandomMap.BuildAllAreas();
        }
    } // End createIslands

    /// <summary>
    /// Builds one water pool and then one forest, both centred on the same location. The water gets
    /// a new empty constraint list, so forestConstraints restrict only the forest. The water's size
    /// is exactly waterFraction, its height is -2 and it has 3 to 5 blobs spaced 10 to 30 apart.
    /// </summary>
    void createOasis(List<Constraint> forestConstraints, string oasisName, float forestFraction, float waterFraction, string forestType, string waterType, float xLocFraction, float zLocFraction)
    {
        List<Constraint> theseConstraints = new List<Constraint>();
        createWaterType(theseConstraints, oasisName + " Water", 1, waterFraction, waterFraction, waterType, -2.0f, 3, 5, 10.0f, 30.0f, 0.5f, 25, xLocFraction, zLocFraction);
        createForest(forestConstraints, oasisName + " Forest", 1, forestFraction, forestFraction, forestType, 0.25f, 0.5f, 0.0f, 1, 1, 5.0f, 20.0f, 0.8f, 4, xLocFraction, zLocFraction, true, 4.0f, true);
    } // End createOasis

    /// <summary>
    /// Lays a path texture along a chain of waypoints. Each leg between consecutive waypoints is
    /// split into pointsPerWaypoint short segments, and one small area in mClassPath is built per
    /// segment. The endpoints of each piece are jittered independently, so neighbouring pieces need
    /// not meet exactly. Fewer than two waypoints build nothing.
    /// </summary>
    void createPath(List<InfluencePoint> waypoints, int pointsPerWaypoint, string name, string pathTexture, float minSize, float maxSize, float coherence, int smoothDistance, float randomness)
    {
        // Each waypoint leg is cut into pointsPerWaypoint pieces: 4 gives steps of 0.25, the last
        // piece running from 0.75 to the next waypoint at 1.0.
        float curveSize = 1.0f / pointsPerWaypoint;
        for (int i = 0; i < waypoints.Count - 1; i++)
        {
            // Leg i runs from waypoint i to waypoint i+1. GetPoint is then sampled at fractions
            // from 0 to 1 along it.
            InfluenceSegment waypointSegment = new InfluenceSegment(waypoints[i].xFraction, waypoints[i].zFraction, waypoints[i + 1].xFraction, waypoints[i + 1].zFraction);
            for (int j = 0; j < pointsPerWaypoint; j++)
            {
                float x, z, xEnd, zEnd;
                waypointSegment.GetPoint(curveSize * j, out x, out z);
                waypointSegment.GetPoint(curveSize * (j + 1), out xEnd, out zEnd);
                // Four independent draws, one per coordinate. With randomness 0.01, a piece
                // starting at (0.2, 0.3) may start anywhere in 0.19 to 0.21 by 0.29 to 0.31.
                InfluenceSegment innerSegment = new InfluenceSegment(x + RandomMap.RandFloat(-randomness, randomness), z + RandomMap.RandFloat(-randomness, randomness), xEnd + RandomMap.RandFloat(-randomness, randomness), zEnd + RandomMap.RandFloat(-randomness, randomness));

                // Build area.
                float xMid, zMid;
                innerSegment.GetMidpoint(out xMid, out zMid);
                // The name joins the leg index and the piece index: leg 0, piece 3 gives name +
                // "03".
                Area pathArea = new Area(name + i.ToString() + j.ToString());
                pathArea.SetCoherence(coherence);
                // The area is anchored at the midpoint of the jittered segment and stretched along
                // it by the influence segment added next.
                pathArea.SetLocation(xMid, zMid);
                pathArea.AddInfluenceSegment(innerSegment.xFraction1, innerSegment.zFraction1, innerSegment.xFraction2, innerSegment.zFraction2);
                pathArea.SetSize(minSize, maxSize);
                pathArea.SetTerrainType(pathTexture);
                pathArea.SetWarnFailure(false);
                // No blobs, so each piece's shape comes only from its influence segment and the
                // size range.
                pathArea.SetBlobParams(0, 0, 0.0f, 0.0f);
                pathArea.SetSmoothDistance(smoothDistance);
                pathArea.AddToClass(mClassPath);
                pathArea.Build();

            }
        }
    } // End createPath
    #endregion

    #region Object Tools
    /// <summary>
    /// Maps a mine size to an object name. eMaxMine and any value not listed fall through to the
    /// default gold mine object.
    /// </summary>
    private string goldMineSizeLookup(mapMineSizes size)
    {
        switch (size)
        {
            case mapMineSizes.eSmallMine:
                return "Skirmish_MineGoldSmall_1";
            case mapMineSizes.eMediumMine:
                return "Skirmish_MineGoldSmall_2";
            case mapMineSizes.eLargeMine:
                return "Skirmish_MineGoldSmall_3";
            case mapMineSizes.eHugeMine:
                return "Skirmish_MineGoldSmall_4";
            case mapMineSizes.eMaxMine:
            default:
                return "MineGold";
        }
    }

    /// <summary>
    /// Mirrors goldMineSizeLookup for stone mines. createStoneMine and createMineCluster use it.
    /// </summary>
    private string stoneMineSizeLookup(mapMineSizes size)
    {
        switch (size)
        {
            case mapMineSizes.eSmallMine:
                return "Skirmish_MineStoneSmall_1";
            case mapMineSizes.eMediumMine:
                return "Skirmish_MineStoneSmall_2";
            case mapMineSizes.eLargeMine:
                return "Skirmish_MineStoneSmall_3";
            case mapMineSizes.eHugeMine:
                return "Skirmish_MineStoneSmall_4";
            case mapMineSizes.eMaxMine:
            default:
                return "MineStone";
        }
    }

    /// <summary>
    /// Splits count across four place calls. Each call gets count / 4, and the remainder of 0 to 3
    /// gives one extra to each of the first calls in order. For count 7 the base is 1 and the
    /// remainder 3, so calls 0, 1 and 2 get 2 and call 3 gets 1, totalling 7. The delegate receives
    /// two ±1 values and an index from 0 to 3.
    /// </summary>
    void PlaceResourceInQuadrants(int count, QuadrantPlacement place)
    {
        int basecount = count / 4;
        int remainder = count % 4;
        place(-1.0f, -1.0f, 0, basecount + Math.Min(1, remainder / 1));//1 if remainder is 1 or more
        place(1.0f, 1.0f, 1, basecount + Math.Min(1, remainder / 2));//1 if remainder is 2 or more
        place(-1.0f, 1.0f, 2, basecount + Math.Min(1, remainder / 3));//1 if remainder is 3 or more
        place(1.0f, -1.0f, 3, basecount);//never more than 3 remainder
    }
    /// <summary>
    /// Reads row settingMapResources, column resourceIndex, and multiplies by the number of
    /// non-spectator players. A table entry of 2 with 3 such players gives 6. An index outside the
    /// array throws IndexOutOfRangeException.
    /// </summary>
    int GetResourcePerPlayerFromTable(int[,] resourceTable, int settingMapResources, int resourceIndex)
    {
        return resourceTable[settingMapResources, resourceIndex] * cNumberNonSpectatorPlayers;
    }

    /// <summary>
    /// Places desiredGoldMineCount mines of the chosen size around the location. The distances are
    /// map x fractions converted to meters. Only a request for exactly one mine is retried. Returns
    /// true when the last attempt placed at least one mine.
    /// </summary>
    bool createGoldMine(List<Constraint> constraints, string areaName,
                            int desiredGoldMineCount,
                            float minDistance, float maxDistance,
                            float xLocFraction, float zLocFraction,
                            mapMineSizes mineSize)
    {

        ObjectDef goldMineObjDef = new ObjectDef(areaName);
        goldMineObjDef.AddItem(goldMineSizeLookup(mineSize), 1, 0.0f);
        goldMineObjDef.SetMinDistance(RandomMap.XFractionToMeters(minDistance));
        goldMineObjDef.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                goldMineObjDef.AddConstraint(c);
            }
        }
        int placedCount, retryCount;
        // Both counters start at -1. The do-while always runs once, bringing retryCount to 0, so a
        // single requested mine gets at most 101 attempts: the first plus 100 retries.
        placedCount = retryCount = -1;
        do
        {
            placedCount = goldMineObjDef.PlaceAtLoc(0, xLocFraction, zLocFraction, desiredGoldMineCount);
            retryCount++;
        }
        while (desiredGoldMineCount == 1 && placedCount == 0 && retryCount < 100);

        return (placedCount != 0);
    } // End createGoldMine

    /// <summary>
    /// Follows the same placement and single-mine retry rules as createGoldMine, using stone mine
    /// objects, and returns nothing.
    /// </summary>
    void createStoneMine(List<Constraint> constraints, string areaName,
                           int desiredStoneMineCount,
                           float minDistance, float maxDistance,
                           float xLocFraction, float zLocFraction,
                           mapMineSizes mineSize)
    {

        ObjectDef stoneMineObjDef = new ObjectDef(areaName);
        stoneMineObjDef.AddItem(stoneMineSizeLookup(mineSize), 1, 0.0f);
        stoneMineObjDef.SetMinDistance(RandomMap.XFractionToMeters(minDistance));
        stoneMineObjDef.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                stoneMineObjDef.AddConstraint(c);
            }
        }
        int placedCount, retryCount;

        placedCount = retryCount = -1;
        do
        {
            placedCount = stoneMineObjDef.PlaceAtLoc(0, xLocFraction, zLocFraction, desiredStoneMineCount);
            retryCount++;
        }
        while (desiredStoneMineCount == 1 && placedCount == 0 && retryCount < 100);

    } // End createStoneMine

    /// <summary>
    /// Builds desiredCount round areas with coherence 1 in mClassMineCluster. minDistance and
    /// maxDistance serve as the area size range. Each area that builds receives clusterObjects
    /// stone mines and one more gold mine, so 2 gives 2 stone and 3 gold. An area that fails to
    /// build gets no mines and is not retried.
    /// </summary>
    void createMineCluster(List<Constraint> constraints, string areaName, int desiredCount,
                           float minDistance, float maxDistance,
                           float xLocFraction, float zLocFraction,
                           int clusterObjects, mapMineSizes size)
    {
        for (int i = 0; i < desiredCount; i++)
        {
            Area mineArea = new Area(areaName + i);
            mineArea.SetWarnFailure(false);
            mineArea.SetSize(minDistance, maxDistance);
            mineArea.SetCoherence(1f);
            mineArea.AddToClass(mClassMineCluster);

            if (xLocFraction >= 0.0f && zLocFraction >= 0.0f)
            {
                mineArea.SetLocation(xLocFraction, zLocFraction);
            }
            if (constraints != null)
            {
                foreach (Constraint c in constraints)
                {
                    mineArea.AddConstraint(c);
                }
            }

            if (mineArea.Build())
            {
                ObjectDef stoneObject = new ObjectDef(areaName + i + " Stone");
                stoneObject.AddItem(stoneMineSizeLookup(size), 1, 0.0f);
                // Stone goes in first, so the gold placement sees an area that already holds the
                // stone mines.
                stoneObject.PlaceInArea(0, mineArea, clusterObjects);

                ObjectDef goldObject = new ObjectDef(areaName + i + " Gold");
                goldObject.AddItem(goldMineSizeLookup(size), 1, 0.0f);
                goldObject.PlaceInArea(0, mineArea, (clusterObjects + 1));
            }

        }
    }

    /// <summary>
    /// Rolls the herd size once, so every herd in this call has the same number of animals. Caller
    /// constraints go on each GenericHuntingArea's MainArea.
    /// </summary>
    void createHuntables(List<Constraint> constraints, int desiredHuntableCount, int minNumberPerHerd, int maxNumberPerHerd)
    {

        int huntablesPerHerd = RandomMap.RandInt(minNumberPerHerd, maxNumberPerHerd);

        int failures = 0;
        for (int i = 0; i < desiredHuntableCount; i++)
        {
            GenericHuntingArea huntableArea = new GenericHuntingArea(region, huntableType, huntablesPerHerd);
            if (constraints != null)
            {
                foreach (Constraint c in constraints)
                {
                    huntableArea.MainArea.AddConstraint(c);
                }
            }
            if (!huntableArea.Place())
            {
                failures++;
            }

            // The failure counter is never reset, so the second failed placement overall, not in a
            // row, logs a message and stops the loop.
            if (failures > 1)
            {
                RandomMap.Info("Too many Huntables failed to place!");
                break;
            }
        }
    }

    // Used for Skirmish maps only
    int createSkirmishHuntables(List<Constraint> constraints, string areaName, int desiredHuntableCount, int minNumberPerHerd, int maxNumberPerHerd, float distance, float xLocFraction, float zLocFraction)
    {
        // 0
        ObjectDef huntable = new ObjectDef(areaName);
        // One animal per item with herd creation on. The animal count is passed later to
        // PlaceInArea, so each area rolls its own herd size.
        huntable.AddItem(huntableType, 1, 1.0f);
        huntable.SetCreateHerd(true);

        // 1
        ObjectDef straggler = new ObjectDef(areaName + " trees");
        // The straggler tree count (1 to 3) is rolled once here, so every area in this call gets
        // the same number of trees beside its herd.
        straggler.AddItem(stragglerTreeType, RandomMap.RandInt(1, 3), 5.0f);
        straggler.SetCreateHerd(true);

        int placed = 0; int iter = 0;
        int iterFailures = 0;
        // A failed area build decrements i, so that slot is tried again instead of skipped, while
        // iter still advances and gives the next try a new name. The loop gives up once failures
        // exceed ten times the request; for 3 requested herds it stops at the 31st failure. The
        // return value counts areas that actually received a herd.
        for (int i = 0; i < desiredHuntableCount; i++)
        {
            Area newArea = new Area(areaName + " Area " + iter.ToString());
            // Each herd area is 60 to 80 tiles, converted to map fractions, and painted with
            // forestTerrainTexture.
            newArea.SetSize(RandomMap.AreaTilesToFraction(60), RandomMap.AreaTilesToFraction(80));
            newArea.SetTerrainType(forestTerrainTexture);
            newArea.SetCoherence(0.6f);
            newArea.SetSmoothDistance(3);
            newArea.SetConstraintBufferParameters(3.0f, 0.3f, 0.7f); // Try to avoid trees and mines

            if (xLocFraction >= 0.0f && zLocFraction >= 0.0f)
            {
                // Each try jitters the centre by up to distance on both axes, so retries land at
                // different spots. Without a location no SetLocation call is made.
                newArea.SetLocation(xLocFraction + RandomMap.RandFloat(-distance, distance), zLocFraction + RandomMap.RandFloat(-distance, distance));
            }
            newArea.SetWarnFailure(false);
            if (constraints != null)
            {
                foreach (Constraint c in constraints)
                {
                    newArea.AddConstraint(c);
                }

            }
            if (newArea.Build())
            {
                huntable.PlaceInArea(0, newArea, RandomMap.RandInt(minNumberPerHerd, maxNumberPerHerd));
                straggler.PlaceInArea(0, newArea, 1);

                placed++;
            }
            else
            {
                i--;
                iterFailures++;
            }

            if (iterFailures > 10 * desiredHuntableCount)
                break;

            iter++;
        }

        return placed;
    }

    // Used for Skirmish maps only
    void createPredators(List<Constraint> constraints, string areaName, int desiredPredatorCount, int minNumberPerHerd, int maxNumberPerHerd, float minDistance, float maxDistance, float xLocFraction, float zLocFraction)
    {
        // Each loop pass places one group of maxNumberPerHerd predators, spaced 4 apart, with one
        // PlaceAtLoc call. Placement stops with a logged message at the second failure overall.
        ObjectDef def = new ObjectDef(areaName);
        def.AddItem(predatorType, maxNumberPerHerd, 4.0f);
        def.SetMinDistance(minDistance);
        def.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                def.AddConstraint(c);
            }
        }

        int failures = 0;
        for (int i = 0; i < desiredPredatorCount; i++)
        {
            if (def.PlaceAtLoc(0, xLocFraction, zLocFraction, 1) == 0)
            {
                failures++;
            }
            if (failures > 1)
            {
                RandomMap.Info(string.Format("Too many {0} failed to place.", areaName));
                break;
            }

        }
    }

    // Used for Skirmish maps only
    void createDangerousOrHerdables(List<Constraint> constraints, string areaName, int desiredPlacedCount, float minDistance, float maxDistance, float xLocFraction, float zLocFraction)
    {
        // The item type and group size come from the skirmish fields, not from parameters. Each
        // group joins mClassDangerousAndHerdable, so later constraints on that class see it.
        ObjectDef def = new ObjectDef(areaName);
        def.AddItem(skirmishDangerousOrHerdableType, skirmishSuggestedDangerousOrHerdableNum, 4.0f);
        def.SetMinDistance(minDistance);
        def.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        def.AddToClass(mClassDangerousAndHerdable);
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                def.AddConstraint(c);
            }
        }

        // Counts failures across the whole call: the second group that places nothing logs the
        // area name and ends the loop.
        int failures = 0;
        for (int i = 0; i < desiredPlacedCount; i++)
        {
            if (def.PlaceAtLoc(0, xLocFraction, zLocFraction, 1) == 0)
            {
                failures++;
            }
            if (failures > 1)
            {
                RandomMap.Info(string.Format("Too many {0} failed to place.", areaName));
                break;
            }

        }
    }

    void createStragglerTrees(List<Constraint> constraints, string areaName, int desiredStragglerTreeCount, float minDistance, float maxDistance, float xLocFraction, float zLocFraction)
    {
        // Each placement drops a cluster of 3 straggler trees spaced 4 apart and 2 grass-blade
        // objects spaced 2 apart. Everything goes through one PlaceAtLoc call with no retry.
        ObjectDef def = new ObjectDef(areaName);
        def.AddItem(stragglerTreeType, 3, 4.0f);
        def.AddItem(grassBladesType, 2, 2.0f);
        def.SetMinDistance(RandomMap.XFractionToMeters(minDistance));
        def.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                def.AddConstraint(c);
            }
        }
        def.PlaceAtLoc(0, xLocFraction, zLocFraction, desiredStragglerTreeCount);

    }

    void createBerryTrees(List<Constraint> constraints, string areaName, int desiredBerryTreeCount, int treesPerCluster, float minDistance, float maxDistance, float xLocFraction, float zLocFraction)
    {
        ObjectDef def = new ObjectDef(areaName);
        def.AddItem("BerryBush", treesPerCluster, 3.0f);
        def.SetMinDistance(RandomMap.XFractionToMeters(minDistance));
        def.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                def.AddConstraint(c);
            }
        }
        // Retried only for requests of two clusters or fewer, zero included, and only while
        // nothing places. That allows up to 101 attempts, as in createGoldMine.
        int placedCount, retryCount;
        placedCount = retryCount = -1;
        do
        {
            placedCount = def.PlaceAtLoc(0, xLocFraction, zLocFraction, desiredBerryTreeCount);
            retryCount++;
        }
        while (desiredBerryTreeCount <= 2 && placedCount == 0 && retryCount < 100);
    }

    void createShoreFish(List<Constraint> constraints, string areaName, int desiredShoreFishCount, float minDistance, float maxDistance, float xLocFraction, float zLocFraction)
    {
        ObjectDef def = new ObjectDef(areaName);
        def.AddItem("Resource_Fish", 1, 0.0f);
        def.SetMinDistance(RandomMap.XFractionToMeters(minDistance));
        def.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        // When the edge-avoidance field is set it is added before the caller's constraints.
        // createWaterFish does not add it.
        if (mFishAvoidEdgeOfMap != null)
        {
            def.AddConstraint(mFishAvoidEdgeOfMap);
        }
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                def.AddConstraint(c);
            }
        }
        def.PlaceAtLoc(0, xLocFraction, zLocFraction, desiredShoreFishCount);
    }

    void createWaterFish(List<Constraint> constraints, string areaName, int desiredWaterFishCount, float minDistance, float maxDistance, float xLocFraction, float zLocFraction)
    {
        ObjectDef def = new ObjectDef(areaName);
        def.AddItem("Resource_Fish", 1, 0.0f);
        def.SetMinDistance(RandomMap.XFractionToMeters(minDistance));
        def.SetMaxDistance(RandomMap.XFractionToMeters(maxDistance));
        if (constraints != null)
        {
            foreach (Constraint c in constraints)
            {
                def.AddConstraint(c);
            }
        }
        def.PlaceAtLoc(0, xLocFraction, zLocFraction, desiredWaterFishCount);
    }

    #endregion

    #region MAIN

    /// <summary>
    /// Runs the whole generation in a fixed order. It starts with the pre-init utilities, flag
    /// reads and PreInitSetup's replacements. Terrain choice, scenario load and external object
    /// placement come next, then UtilsGT_Init and finally PostInitSetup.
    /// </summary>
    public override void Main()
    {
        //pre-init setup
        UtilsGT_PreInit();
        // Progress starts at 0.01 with empty text. It ends at 1.0 with "Done." after PostInitSetup
        // returns.
        RandomMap.SetStatusText("", 0.01f);


        // Each flag defaults to false when the variable is absent, and the three values are passed
        // on to CommonMapSetup.
        _bIsRepeat = RandomMap.VariableGet("IsREPEAT", false);
        _bIsElite = RandomMap.VariableGet("bIsELITE", false);
        _bIsLegendary = RandomMap.VariableGet("IsLEGENDARY", false);
        string scenarioFileName = RandomMap.VariableGet("scenarioFile", "");
        // Without a scenario file name, Main stops here at full progress with an error status, and
        // nothing else is set up.
        if (string.IsNullOrEmpty(scenarioFileName))
        {
            RandomMap.SetStatusText("Failed to load. Invalid scenarioFile.", 1.0f);
            return;
        }

        // The object replacements are registered before InitializeFromScenario runs.
        PreInitSetup();

        GetTerrain("Greek Inland");


        RandomMap.InitializeFromScenario(scenarioFileName);

        RandomMap.SetSkipBeautify(true); // Don't beautify the final terrain.
        Class questTargets = new Class("questTargets");
        Class nuggets = new Class("nuggets");
        Constraint constrainQuestTargets = new ClassDistanceConstraint("quest target constraint", questTargets, 30.0f);
        Constraint constrainNuggets = new ClassDistanceConstraint("avoidNuggets", nuggets, 5.0f);


        // External objects are placed into the questTargets class, the same class that the 30.0
        // distance constraint above is built on.
        PlaceExternalObjects(questTargets, 0.0f);


        UtilsGT_Init();

        // Co-op applies only when a co-op player id is set (not -1) and that player is human. A
        // computer co-op slot leaves _isMapCoop false.
        _isMapCoop = _coopPlayerId != -1 && RandomMap.IsPlayerHuman(_coopPlayerId);

        //post-init setup
        PostInitSetup();

        RandomMap.SetStatusText("Done.", 1.0f);
    }

    private void PreInitSetup()
    {
        // Both civs are read, but the choices below depend only on the main player's civ. An
        // Indian main player gets the replacement set ending in "2"; any other civ gets the first
        // set.
        var playerCivMain = RandomMap.GetPlayerCiv(_mainPlayerId);
        var playerCivCoop = RandomMap.GetPlayerCiv(_coopPlayerId);

        if(playerCivMain != "Indian")
        {
            RandomMap.AddObjectReplacement("In_Bldg_Stables", "CustomStables");
            RandomMap.AddObjectReplacement("In_Bldg_Barracks", "CustomBarracks");
            RandomMap.AddObjectReplacement("In_Bldg_ArcheryRange", "CustomArcheryRange");
            RandomMap.AddObjectReplacement("In_Bldg_MahoutCamp", "CustomMahoutCamp");
        }
        else
        {
            RandomMap.AddObjectReplacement("In_Bldg_Stables", "CustomStables2");
            RandomMap.AddObjectReplacement("In_Bldg_Barracks", "CustomBarracks2");
            RandomMap.AddObjectReplacement("In_Bldg_ArcheryRange", "CustomArcheryRange2");
            RandomMap.AddObjectReplacement("In_Bldg_MahoutCamp", "CustomMahoutCamp2");
        }

        // Egyptian players use the Egyptian armory - swap it out.
        if (playerCivMain == "Egyptian")
        {
            RandomMap.AddObjectReplacement("In_Bldg_Armory", "CustomArmoryEgypt");
        }
        else
        {
            RandomMap.AddObjectReplacement("In_Bldg_Armory", "CustomArmory");
        }
    }

    private void PostInitSetup()
    {
        if (_isMapCoop)
        {
            // The co-op variant of the log line adds the co-op player id. Otherwise the two lines
            // are identical.
            RandomMap.Info($"MAP SETTINGS: bIsREPEAT:[{_bIsRepeat}], bIsELITE:[{_bIsElite}], bIsLEGENDARY:[{_bIsLegendary}], " + $"region:[{region}], MainPlayerID:[{_mainPlayerId}], CoopPlayerID:[{_coopPlayerId}]");
        }
        else
        {
            RandomMap.Info($"MAP SETTINGS: bIsREPEAT:[{_bIsRepeat}], bIsELITE:[{_bIsElite}], bIsLEGENDARY:[{_bIsLegendary}], " + $"region:[{region}], MainPlayerID:[{_mainPlayerId}]");
        }

        // Shared setup receives the three mission flags before any village or tech work below.
        CommonMapSetup(_bIsRepeat, _bIsElite, _bIsLegendary);

        #region Indian Concession Groupings
        // Seven fixed positions as x,z map fractions, one per village grouping. Row 0 sits near
        // the map centre and the others lie toward the edges.
        float[,] IndConVillageLoc = new float[7,2]
        { { 0.51f, 0.51f}, { 0.37f, 0.12f}, { 0.12f, 0.39f}, { 0.72f, 0.12f }, { 0.85f, 0.46f }, { 0.45f, 0.82f }, {0.12f, 0.76f} };

        Grouping vil1 = new Grouping("Village1", "C08/Custom/ACOI_S11_Village1");
        Grouping vil2 = new Grouping("Village2", "C08/Custom/ACOI_S11_Village2");
        Grouping vil3 = new Grouping("Village3", "C08/Custom/ACOI_S11_Village3");
        Grouping vil4 = new Grouping("Village4", "C08/Custom/ACOI_S11_Village4");
        Grouping vil5 = new Grouping("Village5", "C08/Custom/ACOI_S11_Village5");
        Grouping vil6 = new Grouping("Village6", "C08/Custom/ACOI_S11_Village6");
        Grouping vil7 = new Grouping("Village7", "C08/Custom/ACOI_S11_Village7");

        List<Grouping> vilGroupings = new List<Grouping>(new Grouping[] { vil1, vil2, vil3, vil4, vil5, vil6, vil7 });
        // Fisher–Yates shuffle: each pass swaps the last unshuffled slot with a random slot at or
        // before it, so every ordering of the seven villages is equally likely. It draws from the
        // map's own random stream, so the same seed gives the same order, and RandInt includes
        // its upper bound so an element may stay in place.
        for (int ndx = vilGroupings.Count - 1; ndx > 0; --ndx)
        {
            int swapIndex = RandomMap.RandInt(0, ndx);
            Grouping temp = vilGroupings[ndx];
            vilGroupings[ndx] = vilGroupings[swapIndex];
            vilGroupings[swapIndex] = temp;
        }
        for (int ndxVil = 0; ndxVil < vilGroupings.Count; ndxVil++)
        {
            vilGroupings[ndxVil].SetGroupingPlaceOffMapOK(true);
            // After the shuffle, each fixed location receives a random village, so which village
            // sits in the centre spot changes with the map seed.
            vilGroupings[ndxVil].PlaceAtLoc(2, IndConVillageLoc[ndxVil, 0], IndConVillageLoc[ndxVil, 1], 1);
        }
        #endregion


        #region Tech Upgrades
        // Every field is 4 for the main player, whatever UtilsCH_IsCivMatching returns.
        TechLevelSet pTechLevel = new TechLevelSet
        {
            PlayerAge = UtilsCH_IsCivMatching(_mainPlayerId, 5) ? 4 : 4,
            INF_TechLevel = 4,
            ARC_TechLevel = 4,
            CAV_TechLevel = 4,
            SIE_TechLevel = 4,
            SPC_TechLevel = 4
        };
        // The co-op player id receives the identical set below, whether or not _isMapCoop is true.
        UtilsCH_UpgradeTech(_mainPlayerId, pTechLevel, 0.0f);

        TechLevelSet cTechLevel = new TechLevelSet
        {
            PlayerAge = UtilsCH_IsCivMatching(_coopPlayerId, 5) ? 4 : 4,
            INF_TechLevel = 4,
            ARC_TechLevel = 4,
            CAV_TechLevel = 4,
            SIE_TechLevel = 4,
            SPC_TechLevel = 4
        };
        UtilsCH_UpgradeTech(_coopPlayerId, cTechLevel, 0.0f);

        List<int> playerList = new List<int>();
        playerList.Add(_mainPlayerId);
        playerList.Add(_coopPlayerId);

        #endregion

        #region TRIGGERS

        // The trigger is created and set to run immediately. The two effects issued right after it
        // use "Assign", so In_Bldg_Fortress ends with exactly 10450 hitpoints and 40 ranged pierce
        // attack rather than having these values added.
        CreateTrigger("NerfFortress", true, true);
        RandomMap.SetTriggerRunImmediately(true);
        TriggerEffect_ModifyProtounit(2, "In_Bldg_Fortress", ModifyProtoUnitFields.Hitpoints, 10450.0f, "Assign");
        TriggerEffect_ModifyProtounit(2, "In_Bldg_Fortress", ModifyProtoUnitFields.RangedAttackPierce, 40.0f, "Assign");
        #endregion


        // Resets progress to full with empty text. Main then overwrites the text with "Done.".
        RandomMap.SetStatusText("", 1.0f);
    }
    #endregion
}
