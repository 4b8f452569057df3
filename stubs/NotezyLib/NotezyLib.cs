// Replacement for NotezyLib, with the real logic of the calls the plug-ins make.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;

namespace NotezyLib
{
    public static class NotezyExtensions
    {
        /// <summary>True when one of the type's own methods calls a method of that name.</summary>
        public static bool DoesTypeUseMethod(this Type type, string methodName)
        {
            const BindingFlags own = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            return type.GetMethods(own).Cast<MethodBase>().Concat(type.GetConstructors(own))
                .Where(m => m.GetMethodBody() != null)
                .Any(m => PatchProcessor.ReadMethodBody(m).Any(op => op.Value is MethodBase called && called.Name == methodName));
        }

        public static bool ContainsLowercase(this List<string> list, string value) =>
            list.Any(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds the value unless the list holds it; true when added.</summary>
        public static bool AddIfNotAlreadyInList(this List<string> list, string value)
        {
            if (list.Contains(value)) return false;
            list.Add(value);
            return true;
        }

        public static T[] AddToArray<T>(this T[] array, T item) => array.Append(item).ToArray();
        public static T[] RemoveFromArray<T>(this T[] array, T item) => array.Where(x => !Equals(x, item)).ToArray();
    }
}

namespace NotezyLib.Utils
{
    public static class PlayerUtils
    {
        public static PlayerControllerB GetPlayerByClientId(ulong clientId) =>
            StartOfRound.Instance.allPlayerScripts.FirstOrDefault(p => p.OwnerClientId == clientId);

        public static void SetPlayerInside(PlayerControllerB player, bool inside)
        {
            player.isInsideFactory = inside;
            foreach (var item in player.ItemSlots)
                if (item != null) item.isInFactory = inside;
        }
    }
}
