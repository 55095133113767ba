using DeathHeadHopper.Helpers;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace DeathHeadHopper.Patches
{
	[HarmonyPatch(typeof(SpectateCamera))]
	internal static class SpectateCameraPatch
	{
		private static readonly FieldInfo f_isDisabled = AccessTools.Field(typeof(PlayerAvatar), nameof(PlayerAvatar.isDisabled));

		private static readonly MethodInfo m_inputDown = AccessTools.Method(typeof(SemiFunc), nameof(SemiFunc.InputDown));

		private static readonly MethodInfo m_playerSwitch = AccessTools.Method(typeof(SpectateCamera), nameof(SpectateCamera.PlayerSwitch));

		private static readonly MethodInfo m_componentTransform = AccessTools.Method(typeof(UnityEngine.Component), $"get_{nameof(UnityEngine.Component.transform)}");

		private static readonly MethodInfo m_transformPosition = AccessTools.Method(typeof(UnityEngine.Transform), $"get_{nameof(UnityEngine.Transform.position)}");

		private static readonly FieldInfo f_vector3Y = AccessTools.Field(typeof(UnityEngine.Vector3), nameof(UnityEngine.Vector3.y));

		/// <summary>
		/// Disables the DeathHeadHopper object when the player dies and the spectator camera starts
		/// </summary>
		[HarmonyPatch(nameof(SpectateCamera.StateNormal))]
		[HarmonyPrefix]
		private static void StateNormal_Prefix()
		{
			// Don't execute prefix if not in a level or the shop, as the spectator camera doesn't run outside of them
			if (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop())
				return;

			// Don't run if the object doesn't exists or is already active
			if (!DHHFunc.DeathHeadHopperObj
				|| DHHFunc.DeathHeadHopperObj == null
				|| DHHFunc.DeathHeadHopperObj!.activeSelf
			) return;

			DeathHeadHopper.Logger.LogInfo("You died! Enabling DeathHeadHopper");
			DHHFunc.DeathHeadHopperObj.SetActive(true);
		}

		/// <summary>
		/// Allow spectating our DeathHeadHopper object
		/// </summary>
		/// Injects a call to <see cref="DHHFunc.IsDeathHeadSpectatable"/> in the <see cref="SpectateCamera.PlayerSwitch"/> check for player spectatability.<br />
		/// The method will replace <c>if (!playerAvatar.isDisabled)</c>
		/// with <c>if (!playerAvatar.isDisabled || DHHFunc.IsDeathHeadSpectatable(playerAvatar))</c>
		/// <param name="instructions"></param>
		[HarmonyPatch(nameof(SpectateCamera.PlayerSwitch))]
		[HarmonyTranspiler]
		private static IEnumerable<CodeInstruction> PlayerSwitch_Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> instructionList = instructions.ToList();

			int index = instructionList.FindIndex(
				(CodeInstruction ci) => CodeInstructionExtensions.LoadsField(ci, f_isDisabled));
			Label skipLabel;
			if (index > 0 && instructionList[index + 1].operand is Label label)
				skipLabel = label;
			else
				return instructions;

			DeathHeadHopper.Logger.LogDebug($"{nameof(PlayerSwitch_Transpiler)} index: {index}");

			int returnIndex = instructionList.FindIndex(index, (CodeInstruction ci) => ci.opcode == OpCodes.Ret);
			if (returnIndex <= 0) return instructions;

			DeathHeadHopper.Logger.LogDebug($"{nameof(PlayerSwitch_Transpiler)} returnIndex: {returnIndex}");

			DeathHeadHopper.Logger.LogDebug($"Found playerAvatar.isDisabled check in {nameof(SpectateCamera.PlayerSwitch)}, replacing code instructions");

			// Replacing labels
			Label jumpLabel = generator.DefineLabel();
			instructionList[returnIndex + 1].labels.Add(jumpLabel);
			instructionList[returnIndex + 1].labels.Remove(skipLabel);
			instructionList[index + 1].opcode = OpCodes.Brfalse_S; // Invert the branch check and reuse the label
			instructionList[index + 2].labels.Add(skipLabel);
			instructionList.InsertRange(
				index + 2, new CodeInstruction[]
				{
					// load DHHFunc.IsDeathHeadSpectatable
					new CodeInstruction(OpCodes.Ldloc_3),
					CodeInstruction.Call(typeof(DHHFunc), nameof(DHHFunc.IsDeathHeadSpectatable), new[] { typeof(PlayerAvatar) }),
					// if false, jump to the existing return
					new CodeInstruction(OpCodes.Brfalse, jumpLabel)
				}
			);

			return instructionList.AsEnumerable();
		}

		/// <summary>
		/// Fix camera shift up on normal state for disabled player
		/// </summary>
		/// <param name="instructions"></param>
		[HarmonyPatch(nameof(SpectateCamera.StateNormal))]
		[HarmonyTranspiler]
		private static IEnumerable<CodeInstruction> StateNormal_Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
		{
			List<CodeInstruction> instructionList = instructions.ToList();

			// Find the jump check
			#region FindJumpCheck

			int jumpStart = instructionList.FindIndex(
				(CodeInstruction ci) => ci.Calls(m_inputDown)
			) - 1;
			if (jumpStart <= 0 || instructionList[jumpStart].opcode != OpCodes.Ldc_I4_1)
				return instructions;

			DeathHeadHopper.Logger.LogDebug($"{nameof(StateNormal_Transpiler)} start: {jumpStart}");

			int playerSwitchCall = instructionList.FindIndex(
				jumpStart,
				(CodeInstruction ci) => ci.Calls(m_playerSwitch)
			);
			if (playerSwitchCall == -1) // if not found
				return instructions;

			DeathHeadHopper.Logger.LogDebug($"{nameof(StateNormal_Transpiler)} end: {playerSwitchCall}");

			#endregion FindJumpCheck

			DeathHeadHopper.Logger.LogDebug("Found jump check in StateNormal, removing code instructions");

			// Replace push SemiFunc.InputDown() with null instruction and remove the if block
			CodeInstruction inputDownCheck = instructionList[jumpStart];
			inputDownCheck.opcode = OpCodes.Nop;
			instructionList.RemoveRange(jumpStart + 1, playerSwitchCall - jumpStart);

			// Find camera Y lock
			#region FindYLock

			int vectorYIndex = -1;
			for (int i = 0; i < instructionList.Count; i++)
			{
				// check if we are at the call
				if (!instructionList[i].IsLdarg(0) // SpectateCamera.instance
					|| !instructionList[i + 1].Calls(m_componentTransform)
					|| !instructionList[i + 2].Calls(m_transformPosition)
					|| !instructionList[i + 3].LoadsField(f_vector3Y)
				) continue;

				vectorYIndex = i;
				break;
			}

			if (vectorYIndex < 0) // 0 is a expected value, but might still be there
			{
				DeathHeadHopper.Logger.LogWarning($"Camera Y lock not found in {nameof(SpectateCamera.StateNormal)}");
				return instructionList.AsEnumerable();
			}

			#endregion FindYLock

			// Insert if player is disabled check before the vector 3 y lock call
			DeathHeadHopper.Logger.LogDebug($"Adding player is disabled check to camera Y lock in {nameof(SpectateCamera.StateNormal)}");
			Label jumpLabel = generator.DefineLabel();
			inputDownCheck.labels.Add(jumpLabel);

			instructionList.InsertRange(vectorYIndex, new CodeInstruction[]
			{
				// load SpectateCamera.instance
				new CodeInstruction(OpCodes.Ldarg_0),
				// load spectateCamera.player
				CodeInstruction.LoadField(typeof(SpectateCamera), nameof(SpectateCamera.player)),
				// load playerAvatar.isDisabled
				CodeInstruction.LoadField(typeof(PlayerAvatar), nameof(PlayerAvatar.isDisabled)),
				new CodeInstruction(OpCodes.Brtrue, jumpLabel)
			});

			return instructionList.AsEnumerable();
		}
	}
}
