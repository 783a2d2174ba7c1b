/*
 * Pins down the mod's rules case by case: which tiles score -100, the floor on incident points,
 * which incident defs the filter looks at, how CanFireNow treats its targets, when weather is left
 * alone, and how the world buffer treats the inner ring, the outer ring and existing swamp tiles.
 * Tests that change a static value put it back in a finally block, so later tests see the default.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Xunit;

namespace DeathMarsh.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData(-100f, 12f, 2700f)]
        [InlineData(100f, -5f, 2700f)]
        [InlineData(100f, 29f, 2700f)]
        [InlineData(100f, 12f, 1799f)]
        public void ScoreRejectsWaterColdHotAndDryTiles(float elevation, float temperature, float rainfall)
        {
            // Each row changes one of elevation, temperature or rainfall, and every such tile must
            // score -100.
            Tile tile = new Tile { elevation = elevation, temperature = temperature, rainfall = rainfall };
            Assert.Equal(-100f, Swamp.DeathMarsh.Worker.GetScore(Swamp.DeathMarsh, tile, new PlanetTile(0, 0)));
        }

        [Theory]
        [InlineData(35f, 350f)]
        [InlineData(1000f, 1000f)]
        public void IncidentPointsAreRaisedToTheFloorAndKeptAbove(float threatPoints, float expected)
        {
            RecordingWorker.Executed.Clear();
            StorytellerUtility.threatPointsNow = threatPoints;
            try
            {
                // The finally block restores the default of 35 even if ticking throws.
                Swamp.TickDays(new DeathMarshIncidentComponent(Swamp.NewMap(Swamp.DeathMarsh)), 30);
            }
            finally
            {
                StorytellerUtility.threatPointsNow = 35f;
            }

            Assert.NotEmpty(RecordingWorker.Executed);
            // Every fired incident must carry the expected points: 35 is raised to 350, while 1000
            // is kept.
            Assert.All(RecordingWorker.Executed, parms => Assert.Equal(expected, parms.points));
        }

        [Theory]
        [InlineData("ShamblerSwarm", true, true)]
        [InlineData("deadlifeDust", true, true)]
        [InlineData("RaidEnemy", true, false)]
        [InlineData("ShamblerSwarm", false, false)]
        [InlineData(null, false, false)]
        public void OnlyUndeadNamedDefsWithACategoryAreCandidates(string defName, bool hasCategory, bool expected)
        {
            IncidentDef def = defName == null ? null : new IncidentDef
            {
                defName = defName,
                category = hasCategory ? new IncidentCategoryDef() : null
            };
            // The lower-case deadlifeDust row expects true. RaidEnemy and a def without a category
            // expect false, and a null def must give false without throwing.
            Assert.Equal(expected, DeathMarshIncidentUtility.IsDeathMarshIncidentCandidate(def));
        }

        [Fact]
        public void FilterKeepsRefusalsResolvesMapParentsAndAllowsUnknownMaps()
        {
            IncidentWorker shambler = Swamp.Shambler.Worker;
            // A MapParent is judged by its Map, so one over a forest map is refused. No target, or
            // a MapParent with no map, is let through.
            Assert.False(shambler.CanFireNow(new IncidentParms { target = new MapParent { Map = Swamp.NewMap(Swamp.Forest) } }));
            Assert.True(shambler.CanFireNow(new IncidentParms()));
            Assert.True(shambler.CanFireNow(new IncidentParms { target = new MapParent() }));

            IncidentDef raid = new IncidentDef { defName = "RaidEnemy", category = new IncidentCategoryDef(), workerClass = typeof(RecordingWorker) };
            // RaidEnemy is not a candidate, so it may fire even on a forest map.
            Assert.True(raid.Worker.CanFireNow(new IncidentParms { target = Swamp.NewMap(Swamp.Forest) }));

            RecordingWorker.CanFire = false;
            try
            {
                // Swamp.Shambler caches its worker in the static def, so the CanFire change
                // reaches it. The worker's own refusal must stand even on a swamp map.
                Assert.False(shambler.CanFireNow(new IncidentParms { target = Swamp.NewMap(Swamp.DeathMarsh) }));
            }
            finally
            {
                RecordingWorker.CanFire = true;
            }
        }

        [Theory]
        [InlineData("Rain", 5000, true, 2500)]
        [InlineData("Clear", 4999, true, 2500)]
        [InlineData("Clear", 5000, false, 2500)]
        [InlineData("Clear", 5000, true, 2501)]
        public void WeatherIsLeftAloneUnlessLastingClearOnASwampMapAtTheCheck(string weather, int age, bool swamp, int tick)
        {
            // Each row changes one thing from the case that gets replaced (Clear, age 5000, swamp
            // map, tick 2500). Weather and age must then stay as they were.
            Map map = Swamp.NewMap(swamp ? Swamp.DeathMarsh : Swamp.Forest, weather, age);
            GenTicks.TicksGame = tick;
            new DeathMarshWeatherComponent(map).MapComponentTick();
            Assert.Equal(weather, map.weatherManager.curWeather.defName);
            Assert.Equal(age, map.weatherManager.curWeatherAge);
        }

        // On a 9x9 grid with Scarlands at tile 40 (the centre), tile 31 is in the inner ring.
        [Theory]
        [InlineData(34f, 100f, true)]
        [InlineData(-8f, 100f, true)]
        [InlineData(35f, 100f, false)]
        [InlineData(-9f, 100f, false)]
        [InlineData(10f, -100f, false)]
        public void InnerRingConvertsDryLandWithinTheTemperatureLimits(float temperature, float elevation, bool converts)
        {
            // Only tile 31, directly above the centre, is changed. The other tiles keep NewWorld's
            // 10° and 500 rainfall.
            World world = Swamp.NewWorld(9, 9, new[] { 40 }, (id, tile) =>
            {
                if (id == 31)
                {
                    tile.temperature = temperature;
                    tile.elevation = elevation;
                }
            });
            DeathMarshWorldUtility.TryApplyBuffer(world);
            Assert.Equal(converts, world.grid[31].biome == Swamp.DeathMarsh);
            // The Scarlands tile itself must never be converted.
            Assert.Same(Swamp.Scarlands, world.grid[40].biome);
        }

        [Theory]
        [InlineData(500f, 0f, false)]
        [InlineData(1000f, 0f, true)]
        [InlineData(500f, 0.2f, true)]
        public void OuterRingNeedsTheStableRollAndWetness(float rainfall, float swampiness, bool someConvert)
        {
            // These are the tiles at Chebyshev distance 2 from the centre (4, 4): the 16 tiles of
            // the 5 by 5 square around it, less the inner 3 by 3.
            int[] outerRing = Enumerable.Range(0, 81).Where(id => System.Math.Max(System.Math.Abs(id % 9 - 4), System.Math.Abs(id / 9 - 4)) == 2).ToArray();
            World world = Swamp.NewWorld(9, 9, new[] { 40 }, (id, tile) =>
            {
                tile.rainfall = rainfall;
                tile.swampiness = swampiness;
            });
            DeathMarshWorldUtility.TryApplyBuffer(world);
            int converted = outerRing.Count(id => world.grid[id].biome == Swamp.DeathMarsh);
            Assert.Equal(someConvert, converted > 0);
            // In every row at least one outer tile must stay unconverted.
            Assert.True(converted < outerRing.Length);
        }

        [Fact]
        public void SwampTilesGetHeavyRainAndAtLeastTheMinimumSwampiness()
        {
            World world = Swamp.NewWorld(9, 9, new int[0], (id, tile) =>
            {
                tile.biome = id < 2 ? Swamp.DeathMarsh : tile.biome;
                tile.swampiness = id == 0 ? 0.1f : 0.6f;
            });
            DeathMarshWorldUtility.TryApplyBuffer(world);
            Assert.All(new[] { world.grid[0], world.grid[1] }, tile => Assert.InRange(tile.rainfall, 4000f, 6999f));
            // Tile 0's swampiness of 0.1 is raised to 0.35, tile 1's 0.6 is kept, and both get
            // rainfall between 4000 and 6999.
            Assert.Equal(0.35f, world.grid[0].swampiness);
            Assert.Equal(0.6f, world.grid[1].swampiness);
        }
    }
}
