/*
 * Swaps lasting clear weather on swamp maps for wet weather. Every 2500 ticks, if the map is in
 * the biome and clear weather has already lasted 5000 ticks, a random weather is picked and the
 * weather manager transitions to it.
 */
using RimWorld;
using Verse;

namespace DeathMarsh
{
    public sealed class DeathMarshWeatherComponent : MapComponent
    {
        private const int CheckIntervalTicks = 2500;
        private const int MinimumClearTicks = 5000;

        public DeathMarshWeatherComponent(Map map) : base(map)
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

            // Only clear weather is replaced, so rain or fog that was already chosen is left to
            // run its course.
            if (map.weatherManager.curWeather?.defName != "Clear")
            {
                return;
            }

            if (map.weatherManager.curWeatherAge < MinimumClearTicks)
            {
                return;
            }

            WeatherDef weatherDef = ChooseDeathMarshWeather();
            // A weather def missing by name comes back null, and the clear weather then stays
            // until a later check.
            if (weatherDef != null)
            {
                map.weatherManager.TransitionTo(weatherDef);
            }
        }

        private static WeatherDef ChooseDeathMarshWeather()
        {
            // Shares are 58% Rain, 24% FoggyRain, 12% RainyThunderstorm and 6% Fog; for example, a
            // roll of 0.7 gives FoggyRain.
            float roll = Rand.Value;
            if (roll < 0.58f)
            {
                return DefDatabase<WeatherDef>.GetNamedSilentFail("Rain");
            }

            if (roll < 0.82f)
            {
                return DefDatabase<WeatherDef>.GetNamedSilentFail("FoggyRain");
            }

            if (roll < 0.94f)
            {
                return DefDatabase<WeatherDef>.GetNamedSilentFail("RainyThunderstorm");
            }

            return WeatherDefOf.Fog;
        }
    }
}
