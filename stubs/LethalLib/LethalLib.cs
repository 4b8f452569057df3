// Stand-in for LethalLib's map-object registry: it keeps what it is given. Not LethalLib.
using System;
using System.Collections.Generic;

namespace LethalLib.Modules
{
    public class Levels
    {
        /// <summary>
        /// Only None here; LethalLib's enum has a flag per level.
        /// </summary>
        [Flags] public enum LevelTypes { None = 1 }
    }

    public class MapObjects
    {
        public class RegisteredMapObject
        {
            public SpawnableMapObject mapObject;
            public Levels.LevelTypes levels;
        }

        public static List<RegisteredMapObject> mapObjects = new();

        public static void RegisterMapObject(SpawnableMapObject mapObject, Levels.LevelTypes levels) =>
            mapObjects.Add(new RegisteredMapObject { mapObject = mapObject, levels = levels });
    }
}
