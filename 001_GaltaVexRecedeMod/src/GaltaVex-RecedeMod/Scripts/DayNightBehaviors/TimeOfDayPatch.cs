/*
 * Redirects TimeOfDay's time calculations to RecedeTimeOfDay. The transpiler rewrites each read of
 * currentDayTime inside TimeOfDayEvents into a read of
 * RecedeTimeOfDay.Instance.trueCurrentDayTime. The two postfixes replace the planet-time results
 * with RecedeTimeOfDay's own calculations whenever a RecedeMoonController exists.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace RecedeMod.MoonPatches
{
    [HarmonyPatch(typeof(TimeOfDay), "TimeOfDayEvents")]
    public class TimeOfDayEventsPatch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var codes = new List<CodeInstruction>(instructions);

            FieldInfo currentDayTimeField = AccessTools.Field(typeof(TimeOfDay), "currentDayTime");
            FieldInfo trueCurrentDayTimeField = AccessTools.Field(typeof(RecedeTimeOfDay), "trueCurrentDayTime");
            PropertyInfo recedeTimeOfDayInstance = AccessTools.Property(typeof(RecedeTimeOfDay), "Instance");
            
            for (int i = 0; i < codes.Count; i++)
            {
                var code = codes[i];
                // Each match assumes the instruction just before the ldfld pushes the TimeOfDay
                // instance. That load is removed, the ldfld slot becomes a call to the static
                // Instance getter, and a new ldfld of trueCurrentDayTime follows. The stack still
                // ends with one float.
                if (code.opcode == OpCodes.Ldfld && code.operand.Equals(currentDayTimeField))
                {
                    // Replace the code that gets this.currentDayTime with RecedeTimeOfDay.Instance.trueCurrentDayTime
                    codes.RemoveAt(i - 1);
                    i--;
                    codes[i] = new CodeInstruction(OpCodes.Call, recedeTimeOfDayInstance.GetGetMethod());
                    codes.Insert(i + 1, new CodeInstruction(OpCodes.Ldfld, trueCurrentDayTimeField));
                    // After this, i points at the inserted ldfld, and the loop's own increment
                    // steps past it.
                    i++;
                }
            }

            return codes;
        }
    }
    
    [HarmonyPatch(typeof(TimeOfDay))]
    public class TimeOfDayPatch
    {
        [HarmonyPatch("CalculatePlanetTime")]
        [HarmonyPostfix]
        public static void CalculatePlanetTime(ref float __result)
        {
            // Without a RecedeMoonController, the vanilla result stands. Otherwise
            // RecedeTimeOfDay.Instance must exist, since it is used unchecked.
            if (RecedeMoonController.Instance == null)
            {
                return;
            }

            // The vanilla value has already been computed; it is discarded and replaced.
            __result = RecedeTimeOfDay.Instance.CalculatePlanetTime(RecedeTimeOfDay.Instance.currentLevel);
        }
        
        [HarmonyPatch("CalculatePlanetTimeClampToEndOfDay")]
        [HarmonyPostfix]
        public static void CalculatePlanetTimeClampToEndOfDay(ref float __result)
        {
            if (RecedeMoonController.Instance == null)
            {
                return;
            }

            __result = RecedeTimeOfDay.Instance.CalculatePlanetTimeClampToEndOfDay(RecedeTimeOfDay.Instance.currentLevel);
        }
    }
}
