/*
 * Tracks the head's ability energy, whose cap grows with the owner's head power upgrade, and keeps
 * it in step across clients. The host pushes each change to the others by RPC, and the recharge
 * sound plays at most once per rechargeSoundDelay.
 */
using DeathHeadHopper.Managers;
using Photon.Pun;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

public class AbilityEnergyHandler : MonoBehaviourPun
{
	public static float baseEnergyMax = 100f;

	public float energyIncrease = 20f;

	public float chargeSpeed = 2f;

	public float rechargeSoundDelay = 0.5f;

	private DeathHeadController controller;

	private float lastRechargeSoundTime;

	private int PowerLevel => DHHStatsManager.GetHeadPowerUpgrade(controller.deathHead.playerAvatar.steamID);

	public float Energy { get; private set; }

	/// <summary>
	/// For example, power level 2 gives 100 + 20 × 2 = 140.
	/// </summary>
	public float EnergyMax => baseEnergyMax + energyIncrease * PowerLevel;

	protected void Awake()
	{
		controller = GetComponent<DeathHeadController>();
		// Starts full at the cap read here; later changes to the cap leave Energy as it is.
		Energy = EnergyMax;
	}

	public void IncreaseEnergy(float amount)
	{
		Energy += amount;
		if (SemiFunc.IsMasterClient())
		{
			photonView.RPC("SyncEnergyRPC", RpcTarget.Others, Energy);
		}
		PlayRechargeSound();
	}

	public void DecreaseEnergy(float amount)
	{
		Energy -= amount;
		if (SemiFunc.IsMasterClient())
		{
			photonView.RPC("SyncEnergyRPC", RpcTarget.Others, Energy);
		}
	}

	[PunRPC]
	protected void SyncEnergyRPC(float energy)
	{
		Energy = energy;
		PlayRechargeSound();
	}

	private void PlayRechargeSound()
	{
		if (Time.time - lastRechargeSoundTime > rechargeSoundDelay)
		{
			controller.audioHandler.PlayRechargeSound();
			lastRechargeSoundTime = Time.time;
		}
	}
}
