using System.IO;
using System.Linq;
using System.Xml.Linq;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Xunit;

namespace DeathMarsh.Tests
{
    public class JobTests
    {
        [Fact]
        public void BiomeWorkerScoresAWetMildTile()
        {
            Tile tile = new Tile { rainfall = 2700f, swampiness = 0.5f, temperature = 26f };
            // A tile at 26° with 2700 rainfall and 0.5 swampiness must score 19.5, compared to
            // three decimal places.
            Assert.Equal(19.5f, Swamp.DeathMarsh.Worker.GetScore(Swamp.DeathMarsh, tile, new PlanetTile(0, 0)), 3);
        }

        [Fact]
        public void BootstrapAppliesBothPatches()
        {
            Assert.NotNull(Swamp.DeathMarsh);
            foreach (var method in new[] { AccessTools.Method(typeof(IncidentWorker), "CanFireNow"), AccessTools.Method(typeof(Page_SelectStartingSite), "PreOpen") })
            {
                // Each of the two methods must carry exactly one postfix, owned by the mod's
                // Harmony id. Assert.Single fails on none or several.
                Assert.Equal("talrorel.deathmarsh", Assert.Single(Harmony.GetPatchInfo(method).Postfixes).owner);
            }
        }

        [Fact]
        public void IncidentComponentFiresOnSwampMap()
        {
            // Executed is a static list shared by the tests, so it is cleared first.
            RecordingWorker.Executed.Clear();
            Map map = Swamp.NewMap(Swamp.DeathMarsh);
            Swamp.TickDays(new DeathMarshIncidentComponent(map), 60);
            Assert.NotEmpty(RecordingWorker.Executed);
            Assert.All(RecordingWorker.Executed, parms => Assert.Same(map, parms.target));
        }

        [Fact]
        public void FilterRefusesIncidentsOutsideTheBiome()
        {
            IncidentWorker worker = Swamp.Shambler.Worker;
            // RecordingWorker's own check returns CanFire, which is true unless a test changes it,
            // so the forest refusal can only come from the mod's postfix.
            Assert.False(worker.CanFireNow(new IncidentParms { target = Swamp.NewMap(Swamp.Forest) }));
            Assert.True(worker.CanFireNow(new IncidentParms { target = Swamp.NewMap(Swamp.DeathMarsh) }));
        }

        [Fact]
        public void WeatherComponentReplacesLastingClearWeather()
        {
            // Clear weather aged 5000 ticks at tick 2500 is the case that must be replaced, after
            // which the age restarts at 0.
            Map map = Swamp.NewMap(Swamp.DeathMarsh, "Clear", 5000);
            GenTicks.TicksGame = 2500;
            new DeathMarshWeatherComponent(map).MapComponentTick();
            Assert.Contains(map.weatherManager.curWeather.defName, new[] { "Rain", "FoggyRain", "RainyThunderstorm", "Fog" });
            Assert.Equal(0, map.weatherManager.curWeatherAge);
        }

        [Fact]
        public void WorldComponentConvertsOnceAndSavesItsFlag()
        {
            World world = Swamp.NewWorld(5, 5, new[] { 12 });
            WorldComponent_DeathMarshBuffer component = new WorldComponent_DeathMarshBuffer(world);
            component.WorldComponentTick();
            // Tile 12 is the centre of the 5 by 5 grid, so these are its eight neighbours.
            Assert.All(new[] { 6, 7, 8, 11, 13, 16, 17, 18 }, id => Assert.Same(Swamp.DeathMarsh, world.grid[id].biome));
            world.grid[6].biome = Swamp.Forest;
            component.WorldComponentTick();
            // A second tick must not convert again, so the tile set back to forest stays forest.
            Assert.Same(Swamp.Forest, world.grid[6].biome);

            Scribe.mode = LoadSaveMode.Saving;
            component.ExposeData();
            World loadedWorld = Swamp.NewWorld(5, 5, new[] { 12 });
            WorldComponent_DeathMarshBuffer loaded = new WorldComponent_DeathMarshBuffer(loadedWorld);
            Scribe.mode = LoadSaveMode.LoadingVars;
            loaded.ExposeData();
            // Mode goes back to Inactive so later ExposeData calls neither write nor read
            // Scribe.saved.
            Scribe.mode = LoadSaveMode.Inactive;
            loaded.WorldComponentTick();
            // The fresh component, loaded with the saved flag, must convert nothing on its own
            // fresh world.
            Assert.DoesNotContain(Enumerable.Range(0, 25), id => loadedWorld.grid[id].biome == Swamp.DeathMarsh);
        }

        [Fact]
        public void StartingSitePageRunsTheRingAndARepeatConvertsNoMore()
        {
            World world = Swamp.NewWorld(7, 7, new[] { 24 }, (id, tile) => tile.rainfall = 1000f);
            new Page_SelectStartingSite().PreOpen();
            BiomeDef[] afterFirst = Enumerable.Range(0, 49).Select(id => world.grid[id].biome).ToArray();
            Assert.Contains(Swamp.DeathMarsh, afterFirst);
            // Tile 24 is the centre of the 7 by 7 grid. The first open must turn some tiles to
            // DeathMarsh and mark all render layers dirty.
            Assert.True(world.renderer.allLayersDirty);

            world.renderer.allLayersDirty = false;
            new Page_SelectStartingSite().PreOpen();
            Assert.Equal(afterFirst, Enumerable.Range(0, 49).Select(id => world.grid[id].biome));
            Assert.False(world.renderer.allLayersDirty);
        }

        [Fact]
        public void ModDataNamesTheHarmonyIdAndTheBiomeWorker()
        {
            XElement about = XDocument.Load(Path.Combine(System.AppContext.BaseDirectory, "About", "About.xml")).Root;
            Assert.Equal("talrorel.deathmarsh", about.Element("packageId").Value);
            Assert.Contains("1.6", about.Element("supportedVersions").Elements("li").Select(li => li.Value));
            Assert.Contains("brrainz.harmony", about.Element("modDependencies").Descendants("packageId").Select(id => id.Value));
            Assert.Equal(typeof(BiomeWorker_DeathMarsh), Swamp.DeathMarsh.workerClass);
            Assert.IsType<BiomeWorker_DeathMarsh>(Swamp.DeathMarsh.Worker);
        }
    }
}
