/*
 * Stands in for the game's RimWorld namespace (RimWorld cannot be had here): only the members that
 * the mod, the example and the tests call, each doing the plain work its name says.
 */
using System;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using Verse;

namespace RimWorld
{
    public interface IIncidentTarget
    {
    }

    public class BiomeDef : Def
    {
        public Type workerClass;
        public string texture;
        private BiomeWorker worker;

        public BiomeWorker Worker => worker ??= (BiomeWorker)Activator.CreateInstance(workerClass);
    }

    public abstract class BiomeWorker
    {
        public abstract float GetScore(BiomeDef biome, Tile tile, PlanetTile planetTile);
    }

    public class IncidentCategoryDef : Def
    {
    }

    public class IncidentDef : Def
    {
        public IncidentCategoryDef category;
        public Type workerClass = typeof(IncidentWorker);
        private IncidentWorker worker;

        public IncidentWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (IncidentWorker)Activator.CreateInstance(workerClass);
                    worker.def = this;
                }

                return worker;
            }
        }
    }

    public class IncidentWorker
    {
        public IncidentDef def;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanFireNow(IncidentParms parms)
        {
            // In this stub CanFireNow only hands on to CanFireNowSub, whereas the game's
            // CanFireNow first runs its own checks on the def and target unless parms.forced is
            // set.
            return CanFireNowSub(parms);
        }

        protected virtual bool CanFireNowSub(IncidentParms parms)
        {
            return true;
        }

        public virtual bool TryExecute(IncidentParms parms)
        {
            return true;
        }
    }

    public class IncidentParms
    {
        public float points = -1f;
        public bool forced;
        public IIncidentTarget target;
    }

    public static class StorytellerUtility
    {
        /// <summary>Stands in for the storyteller's reckoning of threat points from the colony's wealth.</summary>
        public static float threatPointsNow = 35f;

        public static IncidentParms DefaultParmsNow(IncidentCategoryDef category, IIncidentTarget target)
        {
            return new IncidentParms { target = target, points = threatPointsNow };
        }
    }

    public static class WeatherDefOf
    {
        public static WeatherDef Fog => DefDatabase<WeatherDef>.GetNamedSilentFail("Fog");
    }

    public class Page_SelectStartingSite
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PreOpen()
        {
        }
    }
}
