/*
 * Changes ItemBattery behaviour for batteries that belong to the head charger item. The prefix
 * skips the look-at routine on any battery whose object carries a DHHItemHeadCharger. The
 * transpiler rewrites Update so head charger batteries bypass the batteryLifeInt check by jumping
 * to that check's branch target. The three fields are resolved by name once, through reflection.
 */
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Items;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Unity.VisualScripting;
using UnityEngine;

namespace DeathHeadHopper.Patches
{
    [HarmonyPatch(typeof(ItemBattery))]
    public class ItemBatteryPatch
    {
        private static readonly FieldInfo f_batteryActive = AccessTools.Field(typeof(ItemBattery), "batteryActive");
        private static readonly FieldInfo f_batteryLifeInt = AccessTools.Field(typeof(ItemBattery), "batteryLifeInt");
        private static readonly FieldInfo f_batteryVisualLogic = AccessTools.Field(typeof(ItemBattery), "batteryVisualLogic");

        [HarmonyPatch("BatteryLookAt")]
        [HarmonyPrefix]
        public static bool BatteryLookAt_Prefix(ItemBattery __instance)
        {
            // A Harmony prefix that returns false skips the original, so BatteryLookAt runs only
            // when no head charger is attached.
            return __instance.GetComponent<DHHItemHeadCharger>() == null;
        }

        [HarmonyPatch("Update")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Update_Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            // Handle REPO v0.1.2 or below
            if (f_batteryVisualLogic == null)
            {
                DeathHeadHopper.Logger.LogDebug("Could not find batteryVisualLogic field in ItemBattery, this is REPO v0.1.2 or below. Skipping transpiler");
                return instructions;
            }

            var code = instructions.ToList();

            // The batteryLifeInt search starts at the first batteryActive load, so an earlier use
            // of that field is not matched. An index of 0 or -1 leaves Update unchanged.
            int batteryActiveIndex = code.FindIndex(ci => ci.LoadsField(f_batteryActive));

            if (batteryActiveIndex <= 0)
            {
                return instructions;
            }

            DeathHeadHopper.Logger.LogDebug($"{nameof(ItemBatteryPatch)}_{nameof(Update_Transpiler)} batteryActiveIndex: {batteryActiveIndex}");

            int batteryLifeIntIndex = code.FindIndex(batteryActiveIndex, ci => ci.LoadsField(f_batteryLifeInt));

            Label runLabel;

            // The instruction two places after the batteryLifeInt load must carry a Label operand.
            // That branch label becomes the jump target for head charger batteries; any other
            // layout aborts the rewrite.
            if (batteryLifeIntIndex > 0 && code[batteryLifeIntIndex + 2].operand is Label label)
            {
                runLabel = label;
            }
            else
            {
                DeathHeadHopper.Logger.LogError("Could not find itemBattery.batteryLifeInt check in Update");
                return instructions;
            }

            DeathHeadHopper.Logger.LogDebug($"{nameof(ItemBatteryPatch)}_{nameof(Update_Transpiler)} index: {batteryLifeIntIndex}");
            DeathHeadHopper.Logger.LogDebug("Found itemBattery.batteryLifeInt check in Update, replacing code instructions");

            // This is inserted just before the field load, while the ItemBattery instance is on
            // the stack. The call consumes the instance, and Brtrue jumps when it is a head
            // charger battery. Otherwise Ldarg_0 pushes the instance again so the original field
            // load still finds it.
            code.InsertRange(batteryLifeIntIndex, new[] {
                CodeInstruction.Call(typeof(DHHFunc), nameof(DHHFunc.IsHeadChargerBattery), new Type[] { typeof(ItemBattery) }),
                    new CodeInstruction(OpCodes.Brtrue, runLabel),
                    new CodeInstruction(OpCodes.Ldarg_0)
            });

            return code.AsEnumerable();
        }

    }
}
