/*
 * Stands in for the game's Verse namespace (RimWorld cannot be had here): only the members that the
 * mod, the example and the tests call, each doing the plain work its name says.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public class Def
    {
        public string defName;
        public string label;
        public string description;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static List<T> AllDefsListForReading => defs;

        public static void Add(T def)
        {
            defs.RemoveAll(existing => existing.defName == def.defName);
            defs.Add(def);
        }

        public static T GetNamedSilentFail(string defName)
        {
            return defs.FirstOrDefault(def => def.defName == defName);
        }
    }

    public static class DirectXmlLoader
    {
        /// <summary>
        /// Reads a Defs file as the game does: each element names a def type, each child a field of
        /// it, and a Type field takes a full type name from any loaded assembly. Every def read is
        /// added to its DefDatabase.
        /// </summary>
        public static List<Def> LoadDefs(string path)
        {
            List<Def> loaded = new List<Def>();
            foreach (XElement element in XDocument.Load(path).Root.Elements())
            {
                Type defType = FindType("RimWorld." + element.Name.LocalName) ?? FindType("Verse." + element.Name.LocalName)
                    ?? throw new InvalidOperationException($"No def type {element.Name.LocalName}");
                Def def = (Def)Activator.CreateInstance(defType);
                foreach (XElement child in element.Elements())
                {
                    var field = defType.GetField(child.Name.LocalName)
                        ?? throw new InvalidOperationException($"{defType.Name} has no field {child.Name.LocalName}");
                    field.SetValue(def, field.FieldType == typeof(Type)
                        ? FindType(child.Value) ?? throw new InvalidOperationException($"No type {child.Value}")
                        : Convert.ChangeType(child.Value, field.FieldType, CultureInfo.InvariantCulture));
                }

                typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("Add").Invoke(null, new object[] { def });
                loaded.Add(def);
            }

            return loaded;
        }

        private static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(name)).FirstOrDefault(type => type != null);
        }
    }

    public sealed class Map : IIncidentTarget
    {
        public BiomeDef Biome { get; set; }

        public WeatherManager weatherManager = new WeatherManager();

        public bool IsHashIntervalTick(int interval)
        {
            return GenTicks.TicksGame % interval == 0;
        }
    }

    public abstract class MapComponent
    {
        public Map map;

        protected MapComponent(Map map)
        {
            this.map = map;
        }

        public virtual void MapComponentTick()
        {
        }
    }

    public static class GenTicks
    {
        /// <summary>The game's tick count, advanced by whoever runs the game loop.</summary>
        public static int TicksGame { get; set; }
    }

    public static class Rand
    {
        private static readonly Random random = new Random();

        public static float Value => (float)random.NextDouble();

        /// <summary>True with the chance that an event of mean time mtb × mtbUnit ticks happens within checkDuration ticks.</summary>
        public static bool MTBEventOccurs(float mtb, float mtbUnit, float checkDuration)
        {
            return Value < checkDuration / (mtb * mtbUnit);
        }
    }

    public static class GenCollection
    {
        public static IEnumerable<T> InRandomOrder<T>(this IEnumerable<T> source)
        {
            return source.OrderBy(_ => Rand.Value);
        }
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;

        /// <summary>Stands in for the save file: what saving wrote, by label.</summary>
        public static readonly Dictionary<string, object> saved = new Dictionary<string, object>();
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.saved[label] = value;
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                value = Scribe.saved.TryGetValue(label, out object savedValue) ? (T)savedValue : default;
            }
        }
    }

    public static class Log
    {
        public static void Message(string text)
        {
            Console.WriteLine(text);
        }
    }

    public static class Find
    {
        public static RimWorld.Planet.World World { get; set; }
    }

    public class WeatherDef : Def
    {
    }

    public sealed class WeatherManager
    {
        public WeatherDef curWeather;
        public int curWeatherAge;

        public void TransitionTo(WeatherDef newWeather)
        {
            curWeather = newWeather;
            curWeatherAge = 0;
        }
    }
}
