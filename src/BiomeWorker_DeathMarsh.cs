/*
 * Rates world tiles for the swamp biome: water tiles, and tiles outside -4 to 28 degrees or below
 * 1800 rainfall, get -100, and the rest score 16 plus rain, swampiness and temperature bonuses.
 */
using System;
using RimWorld;
using RimWorld.Planet;

namespace DeathMarsh
{
    public sealed class BiomeWorker_DeathMarsh : BiomeWorker
    {
        public override float GetScore(BiomeDef biome, Tile tile, PlanetTile planetTile)
        {
            if (tile.WaterCovered || tile.temperature < -4f || tile.temperature > 28f || tile.rainfall < 1800f)
            {
                return -100f;
            }

            float rainScore = (tile.rainfall - 1800f) / 900f;
            float swampScore = tile.swampiness * 4f;
            float temperatureScore = 1f - Math.Abs(tile.temperature - 12f) / 28f;
            // For example, rainfall 2700, swampiness 0.5 and temperature 12 give 16 + 1 + 2 + 1 =
            // 20.
            return 16f + rainScore + swampScore + temperatureScore;
        }
    }
}
