/*
 * Stands in for the game's RimWorld.Planet namespace (RimWorld cannot be had here): only the members
 * that the mod, the example and the tests call. The world grid is a small rectangle in which each
 * tile borders the up to eight tiles around it.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld.Planet
{
    public class Tile
    {
        public BiomeDef biome;
        public float elevation = 100f;
        public float temperature;
        public float rainfall;
        public float swampiness;

        public BiomeDef PrimaryBiome => biome;

        public bool WaterCovered => elevation <= 0f;
    }

    public readonly struct PlanetTile
    {
        public readonly int tileId;
        public readonly int layerId;

        public PlanetTile(int tileId, int layerId)
        {
            this.tileId = tileId;
            this.layerId = layerId;
        }

        public bool Valid => tileId >= 0;
    }

    public sealed class WorldGrid
    {
        private readonly Tile[] tiles;
        private readonly int width;

        public WorldGrid(int width, int height)
        {
            this.width = width;
            tiles = Enumerable.Range(0, width * height).Select(_ => new Tile()).ToArray();
        }

        public int TilesCount => tiles.Length;

        public Tile this[int tileId] => tiles[tileId];

        /// <summary>The id of the surface layer, the only layer of this grid.</summary>
        public int Surface => 0;

        public void GetTileNeighbors(PlanetTile tile, List<PlanetTile> outNeighbors)
        {
            int x = tile.tileId % width;
            int y = tile.tileId / width;
            for (int ny = y - 1; ny <= y + 1; ny++)
            {
                for (int nx = x - 1; nx <= x + 1; nx++)
                {
                    if ((nx != x || ny != y) && nx >= 0 && nx < width && ny >= 0 && ny * width < tiles.Length)
                    {
                        outNeighbors.Add(new PlanetTile(ny * width + nx, tile.layerId));
                    }
                }
            }
        }
    }

    public sealed class World
    {
        public WorldGrid grid;
        public WorldRenderer renderer = new WorldRenderer();
    }

    public sealed class WorldRenderer
    {
        public bool allLayersDirty;

        public void SetAllLayersDirty()
        {
            allLayersDirty = true;
        }
    }

    public abstract class WorldComponent
    {
        public World world;

        protected WorldComponent(World world)
        {
            this.world = world;
        }

        public virtual void WorldComponentTick()
        {
        }

        public virtual void ExposeData()
        {
        }
    }

    public class MapParent : IIncidentTarget
    {
        public Map Map { get; set; }
    }
}
