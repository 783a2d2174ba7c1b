/*
 * Turns land around scarred wasteland tiles on the world map into the swamp biome. One pass over
 * every tile normalizes tiles already in the swamp biome and collects wasteland tiles; their
 * neighbors form an inner ring, and the neighbors of that ring form an outer ring. Inner-ring
 * tiles convert when they are dry land within the temperature limits; outer-ring tiles must also
 * pass a fixed per-tile 35 percent roll and be wet enough. Biomes are written through reflection,
 * and tile-id hashes make repeat calls on an unchanged world convert no further tiles.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace DeathMarsh
{
    public static class DeathMarshWorldUtility
    {
        private const string ScarlandsDefName = "Scarlands";
        private const string DeathMarshDefName = "DeathMarsh";

        /// <summary>
        /// The tile's biome is written through this field; if it cannot be found, TryApplyBuffer
        /// does nothing.
        /// </summary>
        private static readonly FieldInfo TileBiomeField = AccessTools.Field(typeof(Tile), "biome");

        public static void TryApplyBuffer(World world)
        {
            if (world?.grid == null || TileBiomeField == null)
            {
                return;
            }

            BiomeDef deathMarsh = DefDatabase<BiomeDef>.GetNamedSilentFail(DeathMarshDefName);
            if (deathMarsh == null)
            {
                return;
            }

            WorldGrid grid = world.grid;
            HashSet<int> scarlandTiles = new HashSet<int>();

            for (int tileId = 0; tileId < grid.TilesCount; tileId++)
            {
                Tile tile = grid[tileId];
                // Existing swamp tiles get their rainfall and swampiness reset here even when the
                // world has no wastelands.
                if (tile?.PrimaryBiome?.defName == DeathMarshDefName)
                {
                    NormalizeDeathMarshTile(tile, tileId);
                }

                if (tile?.PrimaryBiome?.defName == ScarlandsDefName)
                {
                    scarlandTiles.Add(tileId);
                }
            }

            if (scarlandTiles.Count == 0)
            {
                return;
            }

            HashSet<int> innerRing = new HashSet<int>();
            HashSet<int> outerRing = new HashSet<int>();
            List<PlanetTile> tmpNeighbors = new List<PlanetTile>();

            foreach (int tileId in scarlandTiles)
            {
                // The inner ring can contain wasteland tiles that border each other;
                // TrySetDeathMarsh skips them.
                AddNeighbors(grid, MakeTile(grid, tileId), tmpNeighbors, innerRing);
            }

            foreach (int tileId in innerRing)
            {
                // The outer ring includes inner-ring and wasteland tiles, which the loop below
                // filters out.
                AddNeighbors(grid, MakeTile(grid, tileId), tmpNeighbors, outerRing);
            }

            int convertedTiles = 0;

            foreach (int tileId in innerRing)
            {
                if (TrySetDeathMarsh(grid, tileId, deathMarsh, false))
                {
                    convertedTiles++;
                }
            }

            foreach (int tileId in outerRing)
            {
                // StableChance depends only on the tile id, so the same outer tiles win the roll
                // on every run.
                if (innerRing.Contains(tileId) || scarlandTiles.Contains(tileId) || !StableChance(tileId, 35))
                {
                    continue;
                }

                if (TrySetDeathMarsh(grid, tileId, deathMarsh, true))
                {
                    convertedTiles++;
                }
            }

            if (convertedTiles > 0)
            {
                // Layers are redrawn only when a biome actually changed.
                world.renderer?.SetAllLayersDirty();
                Log.Message($"[Death Marsh] Converted {convertedTiles} tiles into Death Marsh around Scarlands.");
            }
        }

        private static PlanetTile MakeTile(WorldGrid grid, int tileId)
        {
            return new PlanetTile(tileId, grid.Surface);
        }

        private static void AddNeighbors(
            WorldGrid grid,
            PlanetTile tile,
            List<PlanetTile> tmpNeighbors,
            HashSet<int> output)
        {
            tmpNeighbors.Clear();
            grid.GetTileNeighbors(tile, tmpNeighbors);

            for (int i = 0; i < tmpNeighbors.Count; i++)
            {
                PlanetTile neighbor = tmpNeighbors[i];
                if (neighbor.Valid)
                {
                    output.Add(neighbor.tileId);
                }
            }
        }

        private static bool TrySetDeathMarsh(WorldGrid grid, int tileId, BiomeDef deathMarsh, bool requireWetTile)
        {
            Tile tile = grid[tileId];
            if (tile == null || tile.WaterCovered)
            {
                return false;
            }

            // Keeps wastelands intact and stops already converted tiles from counting twice.
            if (tile.PrimaryBiome?.defName == ScarlandsDefName || tile.PrimaryBiome?.defName == DeathMarshDefName)
            {
                return false;
            }

            if (tile.temperature < -8f || tile.temperature > 34f)
            {
                return false;
            }

            // A tile fails only when it is both dry and not swampy; for example, rainfall 700 with
            // swampiness 0.2 still passes.
            if (requireWetTile && tile.rainfall < 900f && tile.swampiness < 0.12f)
            {
                return false;
            }

            TileBiomeField.SetValue(tile, deathMarsh);
            NormalizeDeathMarshTile(tile, tileId);
            return true;
        }

        private static void NormalizeDeathMarshTile(Tile tile, int tileId)
        {
            // StableRange yields 0 to 2999, so rainfall lands between 4000 and 6999 and is the
            // same for a given tile on every run.
            tile.rainfall = 4000f + StableRange(tileId, 3000);
            // Swampiness is only ever raised: 0.1 becomes 0.35, while 0.6 stays 0.6.
            tile.swampiness = System.Math.Max(tile.swampiness, 0.35f);
        }

        private static int StableRange(int tileId, int exclusiveMax)
        {
            // The remainder is taken before Math.Abs, so its size stays below exclusiveMax and Abs
            // cannot overflow even when the integer products wrap.
            return System.Math.Abs(((tileId * 397 ^ 2845329) * 397 ^ 4996495) % exclusiveMax);
        }

        private static bool StableChance(int tileId, int percent)
        {
            // The remainder's absolute value falls in 0 to 99, so a percent of 35 accepts 35 of
            // those 100 values.
            return System.Math.Abs(((tileId * 397 ^ 6109771) * 397 ^ 2041801) % 100) < percent;
        }
    }
}
