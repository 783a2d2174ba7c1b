/*
 * At game startup, applies all Harmony patch classes in this assembly under one Harmony ID.
 */
using HarmonyLib;
using Verse;

namespace DeathMarsh
{
    [StaticConstructorOnStartup]
    public static class DeathMarshBootstrap
    {
        static DeathMarshBootstrap()
        {
            new Harmony("talrorel.deathmarsh").PatchAll();
        }
    }
}
