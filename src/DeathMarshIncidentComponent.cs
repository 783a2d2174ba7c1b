/*
 * Fires undead-named incidents on maps of the swamp biome and stops them from firing anywhere
 * else. The map component checks every 15000 ticks on swamp maps, rolls a two-day mean-time
 * chance, and on success tries candidates in random order until one executes. The postfix on
 * IncidentWorker.CanFireNow turns an allowed candidate off when its target resolves to a map
 * outside the biome, and the component's own CanFireNow calls pass through it too.
 */
using System;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace DeathMarsh
{
    public sealed class DeathMarshIncidentComponent : MapComponent
    {
        private const int CheckIntervalTicks = 15000;
        private const float IncidentMtbDays = 2f;
        private const float MinimumIncidentPoints = 350f;

        public DeathMarshIncidentComponent(Map map) : base(map)
        {
        }

        public override void MapComponentTick()
        {
            base.MapComponentTick();

            if (!map.IsHashIntervalTick(CheckIntervalTicks))
            {
                return;
            }

            if (!DeathMarshIncidentUtility.IsDeathMarshMap(map))
            {
                return;
            }

            // The mean time is 2 × 60000 ticks, checked every 15000, so roughly one check in eight
            // succeeds.
            if (!Rand.MTBEventOccurs(IncidentMtbDays, 60000f, CheckIntervalTicks))
            {
                return;
            }

            TryFireDeathMarshIncident();
        }

        private void TryFireDeathMarshIncident()
        {
            // The list is built first and then shuffled; the loop stops at the first incident that
            // both can fire and executes, and if none does, nothing happens until the next
            // successful roll.
            foreach (IncidentDef incidentDef in DefDatabase<IncidentDef>.AllDefsListForReading
                .Where(DeathMarshIncidentUtility.IsDeathMarshIncidentCandidate)
                .InRandomOrder()
                .ToList())
            {
                IncidentParms parms = StorytellerUtility.DefaultParmsNow(incidentDef.category, map);
                // Raises low storyteller points to a floor of 350 but keeps higher values.
                parms.points = Math.Max(parms.points, MinimumIncidentPoints);
                parms.forced = false;

                if (incidentDef.Worker.CanFireNow(parms) && incidentDef.Worker.TryExecute(parms))
                {
                    return;
                }
            }
        }
    }

    [HarmonyPatch(typeof(IncidentWorker), nameof(IncidentWorker.CanFireNow))]
    public static class Patch_IncidentWorker_CanFireNow
    {
        public static void Postfix(IncidentWorker __instance, IncidentParms parms, ref bool __result)
        {
            // Only narrows the result: an incident that was already refused stays refused.
            if (!__result)
            {
                return;
            }

            IncidentDef incidentDef = DeathMarshIncidentUtility.GetIncidentDef(__instance);
            if (!DeathMarshIncidentUtility.IsDeathMarshIncidentCandidate(incidentDef))
            {
                return;
            }

            Map targetMap = DeathMarshIncidentUtility.TryGetTargetMap(parms);
            // A null target map, from a missing target or a world object without a map, leaves the
            // incident allowed.
            if (targetMap != null && !DeathMarshIncidentUtility.IsDeathMarshMap(targetMap))
            {
                __result = false;
            }
        }
    }
}
