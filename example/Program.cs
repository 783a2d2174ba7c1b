// Does the game's part to start the mod on the stand-in in stubs/: loads the mod and its defs, runs
// the startup constructors, then makes a small world and two maps and ticks them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;

// Loading the mod's assembly first puts its types among the loaded assemblies. The XML loader
// searches those to resolve the defs' worker class, and CreateAll scans them for components.
Assembly mod = Assembly.Load("DeathMarsh");
BiomeDef scarlands = new BiomeDef { defName = "Scarlands" };
BiomeDef forest = new BiomeDef { defName = "TemperateForest" };
BiomeDef ocean = new BiomeDef { defName = "Ocean" };
foreach (BiomeDef biome in new[] { scarlands, forest, ocean })
{
    // DefDatabase.Add replaces any def with the same defName, so adding a def again never leaves
    // duplicates.
    DefDatabase<BiomeDef>.Add(biome);
}

foreach (string name in new[] { "Clear", "Rain", "FoggyRain", "RainyThunderstorm", "Fog" })
{
    DefDatabase<WeatherDef>.Add(new WeatherDef { defName = name });
}

IncidentCategoryDef threat = new IncidentCategoryDef { defName = "ThreatBig" };
foreach (string name in new[] { "ShamblerAssault", "DeadlifeDust", "RaidEnemy" })
{
    DefDatabase<IncidentDef>.Add(new IncidentDef { defName = name, category = threat, workerClass = typeof(PrintingIncidentWorker) });
}

// LoadDefs adds each def it reads to its DefDatabase. The cast below expects every def in this
// file to be a BiomeDef, and Worker builds the worker from workerClass on first access.
foreach (Def def in DirectXmlLoader.LoadDefs(Path.Combine(AppContext.BaseDirectory, "Defs", "BiomeDefs", "DeathMarsh.xml")))
{
    Console.WriteLine($"Loaded {def.GetType().Name} {def.defName} ({def.label}), worker {((BiomeDef)def).Worker.GetType().FullName}");
}

BiomeDef deathMarsh = DefDatabase<BiomeDef>.GetNamedSilentFail("DeathMarsh");

foreach (Type type in mod.GetTypes().Where(type => type.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
{
    // The runtime runs a class constructor at most once, so a type already initialized is not run
    // again.
    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
}

// Lists each method that any Harmony instance has patched, with the Harmony ids owning its
// patches, so patches made by the constructors just run show up here.
foreach (MethodBase method in Harmony.GetAllPatchedMethods())
{
    Console.WriteLine($"Patched {method.DeclaringType.Name}.{method.Name} by {string.Join(", ", Harmony.GetPatchInfo(method).Owners)}");
}

// The world: 10 by 7 tiles, colder to the north, wetter to the east, a patch of Scarlands and some water.
const int Width = 10;
WorldGrid grid = new WorldGrid(Width, 7);
for (int id = 0; id < grid.TilesCount; id++)
{
    int x = id % Width;
    int y = id / Width;
    Tile tile = grid[id];
    // Temperature rises by 9 per row, from -14° at y 0 to 40° at y 6. Rainfall rises by 400 per
    // column, from 300 at x 0 to 3900 at x 9, and swampiness cycles 0, 0.1, 0.2 by column. Tile 35
    // (x 5, y 3) is Scarlands at 13° with 2300 rainfall and 0.2 swampiness.
    tile.temperature = -14f + 9f * y;
    tile.rainfall = 300f + 400f * x;
    tile.swampiness = x % 3 * 0.1f;
    tile.biome = x >= 4 && x <= 5 && y >= 2 && y <= 4 ? scarlands : forest;
    if (x == 0 || (x == 6 && y == 3))
    {
        tile.elevation = -100f;
        tile.biome = ocean;
    }
}

Console.WriteLine("DeathMarsh score of each tile:");
for (int y = 0; y < grid.TilesCount / Width; y++)
{
    Console.WriteLine(string.Concat(Enumerable.Range(y * Width, Width).Select(id => $"{deathMarsh.Worker.GetScore(deathMarsh, grid[id], new PlanetTile(id, grid.Surface)),7:0.0}")));
}

World world = new World { grid = grid };
Find.World = world;
PrintWorld("World before its first tick (S Scarlands, M DeathMarsh, ~ water, . other land):");
// Makes one instance of each concrete WorldComponent subclass in any loaded assembly, each built
// with this world.
List<WorldComponent> worldComponents = CreateAll<WorldComponent>(world);
for (int tick = 0; tick < 3; tick++)
{
    worldComponents.ForEach(component => component.WorldComponentTick());
}

PrintWorld("World after three ticks:");
new Page_SelectStartingSite().PreOpen();
PrintWorld("World after the starting-site page opened:");

Map swampMap = new Map { Biome = deathMarsh };
Map forestMap = new Map { Biome = forest };
var maps = new[] { swampMap, forestMap }.ToDictionary(map => map, map => CreateAll<MapComponent>(map));
foreach (Map map in maps.Keys)
{
    map.weatherManager.curWeather = DefDatabase<WeatherDef>.GetNamedSilentFail("Clear");
}

// The game loop for six days; like the game's own weather decider, it ends other weather after a day.
for (GenTicks.TicksGame = 1; GenTicks.TicksGame <= 6 * 60000; GenTicks.TicksGame++)
{
    foreach (KeyValuePair<Map, List<MapComponent>> entry in maps)
    {
        WeatherManager weather = entry.Key.weatherManager;
        WeatherDef before = weather.curWeather;
        // The age goes up once per tick. After 60000 ticks (one day), any weather but Clear turns
        // back to Clear, and TransitionTo resets the age to 0.
        if (++weather.curWeatherAge >= 60000 && before.defName != "Clear")
        {
            weather.TransitionTo(DefDatabase<WeatherDef>.GetNamedSilentFail("Clear"));
        }

        entry.Value.ForEach(component => component.MapComponentTick());
        // Defs are compared by reference, so only a change to a different def is printed, whether
        // the loop or a component made it.
        if (weather.curWeather != before)
        {
            Console.WriteLine($"Tick {GenTicks.TicksGame}: weather on the {entry.Key.Biome.defName} map turns from {before.defName} to {weather.curWeather.defName}");
        }
    }
}

IncidentDef shambler = DefDatabase<IncidentDef>.GetNamedSilentFail("ShamblerAssault");
foreach (Map map in maps.Keys)
{
    // PrintingIncidentWorker keeps the base CanFireNowSub, which returns true, so a false here
    // comes from a patch on CanFireNow.
    Console.WriteLine($"Can {shambler.defName} fire on the {map.Biome.defName} map? {shambler.Worker.CanFireNow(new IncidentParms { target = map })}");
}

void PrintWorld(string title)
{
    Console.WriteLine(title);
    for (int y = 0; y < grid.TilesCount / Width; y++)
    {
        Console.WriteLine("  " + string.Concat(Enumerable.Range(y * Width, Width).Select(id =>
            grid[id].WaterCovered ? '~' : grid[id].biome == scarlands ? 'S' : grid[id].biome == deathMarsh ? 'M' : '.')));
    }
}

// The game makes one of every concrete component subclass for each map and for the world.
List<T> CreateAll<T>(object owner)
{
    // IsSubclassOf leaves out T itself. Activator throws unless each subclass has a public
    // constructor taking the owner.
    return AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes())
        .Where(type => type.IsSubclassOf(typeof(T)) && !type.IsAbstract)
        .Select(type => (T)Activator.CreateInstance(type, owner)).ToList();
}

/// <summary>
/// Prints the tick, def and points instead of running the incident. IncidentDef.Worker sets def,
/// and the cast requires the target to be a Map.
/// </summary>
public sealed class PrintingIncidentWorker : IncidentWorker
{
    public override bool TryExecute(IncidentParms parms)
    {
        Console.WriteLine($"Tick {GenTicks.TicksGame}: {def.defName} fires on the {((Map)parms.target).Biome.defName} map with {parms.points} points");
        return true;
    }
}
