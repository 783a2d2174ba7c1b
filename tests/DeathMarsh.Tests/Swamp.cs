using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using DeathMarsh;
using RimWorld;
using RimWorld.Planet;
using Verse;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DeathMarsh.Tests
{
    /// <summary>Does the game's part once: the mod's startup constructor, then the defs it refers to.</summary>
    internal static class Swamp
    {
        public static readonly BiomeDef Scarlands = new BiomeDef { defName = "Scarlands" };
        public static readonly BiomeDef Forest = new BiomeDef { defName = "TemperateForest" };
        /// <summary>
        /// ShamblerSwarm uses RecordingWorker, so its firings land in RecordingWorker.Executed.
        /// </summary>
        public static readonly IncidentDef Shambler = new IncidentDef
        {
            defName = "ShamblerSwarm",
            category = new IncidentCategoryDef { defName = "ThreatBig" },
            workerClass = typeof(RecordingWorker)
        };

        public static readonly BiomeDef DeathMarsh;

        static Swamp()
        {
            // The runtime runs a class constructor at most once, so the bootstrap starts the same
            // way however many tests touch Swamp.
            RuntimeHelpers.RunClassConstructor(typeof(DeathMarshBootstrap).TypeHandle);
            DirectXmlLoader.LoadDefs(Path.Combine(AppContext.BaseDirectory, "Defs", "BiomeDefs", "DeathMarsh.xml"));
            DeathMarsh = DefDatabase<BiomeDef>.GetNamedSilentFail("DeathMarsh");
            DefDatabase<BiomeDef>.Add(Scarlands);
            DefDatabase<BiomeDef>.Add(Forest);
            DefDatabase<IncidentDef>.Add(Shambler);
            foreach (string name in new[] { "Clear", "Rain", "FoggyRain", "RainyThunderstorm", "Fog" })
            {
                DefDatabase<WeatherDef>.Add(new WeatherDef { defName = name });
            }
        }

        public static Map NewMap(BiomeDef biome, string weather = "Clear", int weatherAge = 0)
        {
            Map map = new Map { Biome = biome };
            // An unknown weather name leaves curWeather null.
            map.weatherManager.curWeather = DefDatabase<WeatherDef>.GetNamedSilentFail(weather);
            map.weatherManager.curWeatherAge = weatherAge;
            return map;
        }

        /// <summary>Mild dry forest everywhere, Scarlands at the given tiles, then the caller's changes.</summary>
        public static World NewWorld(int width, int height, int[] scarlands, Action<int, Tile> setup = null)
        {
            World world = new World { grid = new WorldGrid(width, height) };
            for (int id = 0; id < world.grid.TilesCount; id++)
            {
                Tile tile = world.grid[id];
                tile.biome = Array.IndexOf(scarlands, id) >= 0 ? Scarlands : Forest;
                tile.temperature = 10f;
                tile.rainfall = 500f;
                // setup runs after the defaults, so a caller's values override them.
                setup?.Invoke(id, tile);
            }

            // Setting Find.World makes the newest world the one that code reaching it through Find
            // sees.
            Find.World = world;
            return world;
        }

        /// <summary>Ticks the component through the given number of days, from the game's first tick.</summary>
        public static void TickDays(MapComponent component, int days)
        {
            // Ticks run from 1 to days × 60000 inclusive, 1,800,000 for 30 days, and TicksGame is
            // left one past that.
            for (GenTicks.TicksGame = 1; GenTicks.TicksGame <= days * 60000; GenTicks.TicksGame++)
            {
                component.MapComponentTick();
            }
        }
    }

    public sealed class RecordingWorker : IncidentWorker
    {
        public static readonly List<IncidentParms> Executed = new List<IncidentParms>();
        public static bool CanFire = true;

        protected override bool CanFireNowSub(IncidentParms parms) => CanFire;

        public override bool TryExecute(IncidentParms parms)
        {
            Executed.Add(parms);
            return true;
        }
    }
}
