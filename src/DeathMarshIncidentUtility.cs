/*
 * Shared checks for the swamp incidents: whether a map belongs to the biome, whether an incident
 * def counts as a candidate, which def an incident worker holds, and which map an incident
 * targets.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace DeathMarsh
{
    public static class DeathMarshIncidentUtility
    {
        private const string DeathMarshBiomeDefName = "DeathMarsh";

        private static readonly string[] IncidentNameFragments =
        {
            "Shambler",
            "Deadlife"
        };

        /// <summary>
        /// Looked up once by reflection; if the lookup fails, GetIncidentDef returns null and the
        /// patch then leaves incidents alone.
        /// </summary>
        private static readonly FieldInfo IncidentDefField = AccessTools.Field(typeof(IncidentWorker), "def");

        public static bool IsDeathMarshMap(Map map)
        {
            // Compares the biome def name, and returns false for a null map or biome.
            return map?.Biome?.defName == DeathMarshBiomeDefName;
        }

        public static bool IsDeathMarshIncidentCandidate(IncidentDef incidentDef)
        {
            // Defs without a category are excluded because the component builds its parameters
            // from the category.
            if (incidentDef == null || incidentDef.category == null)
            {
                return false;
            }

            // Case-insensitive substring match, so any defName containing either fragment counts.
            return IncidentNameFragments.Any(fragment =>
                incidentDef.defName.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static IncidentDef GetIncidentDef(IncidentWorker worker)
        {
            return IncidentDefField?.GetValue(worker) as IncidentDef;
        }

        public static Map TryGetTargetMap(IncidentParms parms)
        {
            if (parms?.target is Map map)
            {
                return map;
            }

            // A map parent yields its Map, which may be null, and other targets yield null.
            if (parms?.target is MapParent mapParent)
            {
                return mapParent.Map;
            }

            return null;
        }
    }
}
