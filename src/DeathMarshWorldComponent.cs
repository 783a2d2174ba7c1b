/*
 * Builds the swamp ring around wastelands once for each world, from the first world tick, and
 * again each time the starting-site page opens.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace DeathMarsh
{
    public sealed class WorldComponent_DeathMarshBuffer : WorldComponent
    {
        /// <summary>
        /// Saved with the world, so a loaded game does not rebuild the ring on its first tick.
        /// </summary>
        private bool bufferApplied;

        public WorldComponent_DeathMarshBuffer(World world) : base(world)
        {
        }

        public override void WorldComponentTick()
        {
            base.WorldComponentTick();
            ApplyBufferIfNeeded();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref bufferApplied, "deathMarshBufferApplied");
        }

        private void ApplyBufferIfNeeded()
        {
            if (bufferApplied)
            {
                return;
            }

            DeathMarshWorldUtility.TryApplyBuffer(world);
            // Set even when TryApplyBuffer returned early or converted nothing, so the tick runs
            // the buffer at most once per save.
            bufferApplied = true;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Page_SelectStartingSite), nameof(Page_SelectStartingSite.PreOpen))]
    public static class Patch_Page_SelectStartingSite_PreOpen
    {
        /// <summary>
        /// Runs on every page open and ignores the saved flag; the conversion's fixed hashes keep
        /// these repeat runs from converting further tiles.
        /// </summary>
        public static void Postfix()
        {
            DeathMarshWorldUtility.TryApplyBuffer(Find.World);
        }
    }
}
