/*
 * Adapts the spectate camera to death-head play. The LateUpdate postfix shows the ability and
 * energy panels while the local head is spectated with an ability equipped, and the StateNormal
 * prefix activates the input-manager object after death. One transpiler lets PlayerSwitch stop on
 * disabled players whose heads are spectatable. Another strips the jump-key switch from
 * StateNormal and skips its camera height lock while the spectated player is disabled.
 */
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using DeathHeadHopper.UI;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace DeathHeadHopper.Patches
{
    [HarmonyPatch(typeof(SpectateCamera))]
    internal static class SpectateCameraPatch
    {
        private static readonly FieldInfo f_isDisabled = AccessTools.Field(typeof(PlayerAvatar), nameof(PlayerAvatar.isDisabled));

        private static readonly MethodInfo m_inputDown = AccessTools.Method(typeof(SemiFunc), nameof(SemiFunc.InputDown));
        private static readonly MethodInfo m_playerSwitch = AccessTools.Method(typeof(SpectateCamera), nameof(SpectateCamera.PlayerSwitch));
        /// <summary>
        /// Property getters are looked up by their get_ names because IL calls the accessor
        /// methods, and Calls matches against those methods.
        /// </summary>
        private static readonly MethodInfo m_componentTransform = AccessTools.Method(typeof(Component), "get_" + nameof(Component.transform));
        private static readonly MethodInfo m_transformPosition = AccessTools.Method(typeof(Transform), "get_" + nameof(Transform.position));

        private static readonly FieldInfo f_vector3Y = AccessTools.Field(typeof(Vector3), nameof(Vector3.y));

        [HarmonyPatch("LateUpdate")]
        [HarmonyPostfix]
        private static void LateUpdate_Postfix()
        {
            if (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop())
            {
                return;
            }

            // Unity runs every Update before any LateUpdate, so this Show comes after the Hide
            // both panels issued in their Update and keeps them visible for the frame. It happens
            // only when no menu is open.
            if (MenuManager.instance.currentMenuState == (int)MenuManager.MenuState.Closed 
                && PlayerAvatar.instance.playerDeathHead != null 
                && PlayerAvatar.instance.playerDeathHead.TryGetComponent<DeathHeadController>(out DeathHeadController controller)
                && controller.spectated
                && DHHAbilityManager.instance.HasEquippedAbility())
            {
                AbilityUI.instance.Show();
                AbilityEnergyUI.instance.Show();
            }
        }


        [HarmonyPatch("StateNormal")]
        [HarmonyPrefix]
        private static void StateNormal_Prefix()
        {
            if (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop())
            {
                return;
            }

            // A missing object is caught by either the Unity bool check or the null test. An
            // already active object means the mode is running, so activation and its log message
            // happen once per death.
            if (!DHHFunc.DeathHeadHopperObj || DHHFunc.DeathHeadHopperObj == null || DHHFunc.DeathHeadHopperObj.activeSelf) 
            {
                return;
            }

            DeathHeadHopper.Logger.LogInfo("You died! Enabling DeathHeadHopper");
            DHHFunc.DeathHeadHopperObj.SetActive(true);
        }

        [HarmonyPatch("PlayerSwitch")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> PlayerSwitch_Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            var code = instructions.ToList();

            int isDisabledIndex = code.FindIndex(ci => ci.LoadsField(f_isDisabled));
            Label notDisabledLabel;

            // The instruction right after the isDisabled load must be a branch with a label.
            // Otherwise PlayerSwitch is returned untouched.
            if (isDisabledIndex > 0 && code[isDisabledIndex + 1].operand is Label label)
            {
                notDisabledLabel = label;
            } else
            {
                return instructions;
            }

            DeathHeadHopper.Logger.LogDebug($"{nameof(PlayerSwitch_Transpiler)} index: {isDisabledIndex}");

            // The first ret after that check is taken as the end of the block the original branch
            // jumps over.
            int returnIndex = code.FindIndex(isDisabledIndex, ci => ci.opcode == OpCodes.Ret);

            if (returnIndex <= 0)
            {
                DeathHeadHopper.Logger.LogError("Could not find playerAvatar.isDisabled check in PlayerSwitch");
                return instructions;
            }

            DeathHeadHopper.Logger.LogDebug($"{nameof(PlayerSwitch_Transpiler)} returnIndex: {returnIndex}");
            DeathHeadHopper.Logger.LogDebug("Found playerAvatar.isDisabled check in PlayerSwitch, replacing code instructions");

            Label retLabel = generator.DefineLabel();

            // The instruction after that ret gets the new retLabel and loses notDisabledLabel.
            // notDisabledLabel moves onto the first instruction after the branch, which stays in
            // place behind the inserted block.
            code[returnIndex + 1].labels.Add(retLabel);
            code[returnIndex + 1].labels.Remove(notDisabledLabel);

            // The branch becomes Brfalse_S, so a player who is not disabled now jumps straight
            // into the block that follows the ret check.
            code[isDisabledIndex + 1].opcode = OpCodes.Brfalse_S;
            code[isDisabledIndex + 2].labels.Add(notDisabledLabel);

            // Ldloc_3 assumes the loop's PlayerAvatar sits in local slot 3. Traced through: a
            // player who is not disabled branches to notDisabledLabel, a disabled player whose
            // head is spectatable falls into the same code, and a disabled player whose head is
            // not spectatable takes Brfalse to retLabel past the ret.
            code.InsertRange(isDisabledIndex + 2, new[] {
                new CodeInstruction(OpCodes.Ldloc_3), // PlayerAvatar player local variable
                CodeInstruction.Call(typeof(DHHFunc), nameof(DHHFunc.IsDeathHeadSpectatable), new[] { typeof(PlayerAvatar) }),
                new CodeInstruction(OpCodes.Brfalse, retLabel)
            });

            return code.AsEnumerable();
        }

        [HarmonyPatch("StateNormal")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> StateNormal_Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            var code = instructions.ToList();

            // The start is the ldc.i4.1 pushed just before the InputDown call. If the call is
            // absent, FindIndex gives -1 and start becomes -2, which the check rejects along with
            // any other opcode.
            int startIndex = code.FindIndex(ci => ci.Calls(m_inputDown)) - 1;

            if (startIndex <= 0 || code[startIndex].opcode != OpCodes.Ldc_I4_1)
            {
                return instructions;
            }

            DeathHeadHopper.Logger.LogDebug($"{nameof(StateNormal_Transpiler)} start: {startIndex}");

            // The search includes the start index and stops at the first PlayerSwitch call after
            // it. A result of -1 leaves StateNormal unchanged.
            int endIndex = code.FindIndex(startIndex, ci => ci.Calls(m_playerSwitch));

            if (endIndex == -1)
            {
                return instructions;
            }

            DeathHeadHopper.Logger.LogDebug($"{nameof(StateNormal_Transpiler)} end: {endIndex}");
            DeathHeadHopper.Logger.LogDebug("Found jump check in StateNormal, removing code instructions");

            var startInstruction = code[startIndex];
            startInstruction.opcode = OpCodes.Nop; // Needed to preserve regular jumping code in target method (cannot remove since it has a label)

            // This drops everything after the start instruction up to and including the
            // PlayerSwitch call. With start 10 and end 25, RemoveRange(11, 15) removes indexes 11
            // to 25.
            code.RemoveRange(startIndex + 1, endIndex - startIndex);

            int yCheckIndex = -1;
            // The search looks for the sequence this.transform.position.y, which is taken as the
            // start of the camera height lock. It runs on the already trimmed list, so the indexes
            // refer to the code after removal.
            for (int i = 0; i < code.Count; i++)
            {
                if (code[i].IsLdarg(0)
                    && code[i + 1].Calls(m_componentTransform)
                    && code[i + 2].Calls(m_transformPosition)
                    && code[i + 3].LoadsField(f_vector3Y))
                {
                    yCheckIndex = i;
                    break;
                }
            }

            // Without that sequence the jump-key removal still applies, and only the
            // disabled-player check is left out.
            if (yCheckIndex < 0)
            {
                DeathHeadHopper.Logger.LogWarning("Camera Y lock not found in StateNormal");
                return code.AsEnumerable();
            }

            DeathHeadHopper.Logger.LogDebug("Adding player is disabled check to camera Y lock in StateNormal");

            Label jumpLabel = generator.DefineLabel();
            // The jump target is the nop left where the removed input check began, so the label
            // stays valid after RemoveRange.
            startInstruction.labels.Add(jumpLabel);

            // These instructions are inserted ahead of the height-lock sequence. They load
            // this.player.isDisabled and branch to the nop when it is true, so the lock code does
            // not run for a disabled spectated player.
            code.InsertRange(yCheckIndex, new[] {
                new CodeInstruction(OpCodes.Ldarg_0),
                CodeInstruction.LoadField(typeof(SpectateCamera), nameof(SpectateCamera.player)),
                CodeInstruction.LoadField(typeof(PlayerAvatar), nameof(PlayerAvatar.isDisabled)),
                new CodeInstruction(OpCodes.Brtrue, jumpLabel),
            });

            return code.AsEnumerable();
        }
    }
}
