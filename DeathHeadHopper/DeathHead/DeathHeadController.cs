/*
 * Attaches the hop, jump, anchor, audio, effect and energy handlers to a death head and runs the
 * per-frame checks that tie them to the round. Start gathers the game's components and adds each
 * handler, and the handlers reach one another through this controller's fields. Update advances
 * the grab and truck timers, holds back the truck revive while it should wait, returns a fallen
 * head on the host and drives mouse-talk. LateUpdate lets the owner broadcast whether they are
 * spectating their own head.
 */
using DeathHeadHopper.DeathHead.Handlers;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace DeathHeadHopper.DeathHead;

public class DeathHeadController : MonoBehaviourPun
{
	public float mouseTalkPlayerDistanceRange = 5f;

	public UnityEvent m_HeadJumpEvent = new UnityEvent();

	public UnityEvent m_HeadHopEvent = new UnityEvent();

	internal PlayerDeathHead deathHead;

	internal Rigidbody rb;

	internal PhysGrabObjectImpactDetector impactDetector;

	internal CollisionHandler collisionHandler;

	internal HopHandler hopHandler;

	internal JumpHandler jumpHandler;

	internal AudioHandler audioHandler;

	internal ReboundHandler reboundHandler;

	internal AnchorHandler anchorHandler;

	internal EyeHandler eyeHandler;

	internal PhaseHandler phaseHandler;

	internal EffectHandler effectHandler;

	internal ShakeHandler shakeHandler;

	internal ChargeHandler chargeHandler;

	internal AbilityEnergyHandler abilityEnergyHandler;

	internal float timeSinceGrabbed = float.PositiveInfinity;

	internal bool spectated;

	internal float timeInTruck;

	private bool localSeen;

	private float mouseTalkTimer;

	internal void Start()
	{
		deathHead = GetComponent<PlayerDeathHead>();
		rb = GetComponent<Rigidbody>();
		impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
		impactDetector.playerHurtDisable = false;
		if (m_HeadJumpEvent == null)
		{
			m_HeadJumpEvent = new UnityEvent();
		}
		if (m_HeadHopEvent == null)
		{
			m_HeadHopEvent = new UnityEvent();
		}
		// AddComponent runs each handler's Awake at once, so deathHead must already be set,
		// because AudioHandler's Awake reads it. Links between handlers, such as AnchorHandler's
		// use of reboundHandler, wait for Start, by which time every field here is set.
		collisionHandler = gameObject.AddComponent<CollisionHandler>();
		hopHandler = gameObject.AddComponent<HopHandler>();
		jumpHandler = gameObject.AddComponent<JumpHandler>();
		audioHandler = gameObject.AddComponent<AudioHandler>();
		reboundHandler = gameObject.AddComponent<ReboundHandler>();
		anchorHandler = gameObject.AddComponent<AnchorHandler>();
		eyeHandler = gameObject.AddComponent<EyeHandler>();
		phaseHandler = gameObject.AddComponent<PhaseHandler>();
		effectHandler = gameObject.AddComponent<EffectHandler>();
		shakeHandler = gameObject.AddComponent<ShakeHandler>();
		chargeHandler = gameObject.AddComponent<ChargeHandler>();
		abilityEnergyHandler = gameObject.AddComponent<AbilityEnergyHandler>();
	}

	internal void Update()
	{
		// Grabbing resets timeSinceGrabbed to 0 and leaving the truck resets timeInTruck, so
		// timeSinceGrabbed < timeInTruck means the head was grabbed after it entered the truck.
		timeSinceGrabbed = (deathHead.physGrabObject.grabbed ? 0f : (timeSinceGrabbed + Time.deltaTime));
		timeInTruck = (deathHead.roomVolumeCheck.inTruck ? (timeInTruck + Time.deltaTime) : 0f);
		CancelReviveInCart();
		FixDeathHeadTpWhenOutsideRoom();
		MouseTalkUpdate();
	}

	/// <summary>
	/// Runs on the host only, in main gameplay. Below y = -50 the head goes to the active
	/// extraction point's safety spawn, or else the truck's, with its velocity cleared and any
	/// anchor dropped so the tether does not pull it back.
	/// </summary>
	internal void FixDeathHeadTpWhenOutsideRoom()
	{
		if (SemiFunc.IsMasterClientOrSingleplayer() && GameDirector.instance.currentState == GameDirector.gameState.Main)
		{
			if (transform.position.y < -50f)
			{
				if (RoundDirector.instance.extractionPointActive)
				{
					deathHead.physGrabObject.Teleport(RoundDirector.instance.extractionPointCurrent.safetySpawn.position, RoundDirector.instance.extractionPointCurrent.safetySpawn.rotation);
				}
				else
				{
					deathHead.physGrabObject.Teleport(TruckSafetySpawnPoint.instance.transform.position, TruckSafetySpawnPoint.instance.transform.rotation);
				}
				rb.velocity = Vector3.zero;
				if (anchorHandler.isAnchored)
				{
					anchorHandler.DestroyAnchor();
				}
			}
			if (deathHead.outsideLevelTimer > 0f)
			{
				deathHead.outsideLevelTimer = 0f;
			}
		}
	}

	/// <summary>
	/// The discover effect is retried each frame until it is created, then not again until the
	/// revive condition lapses. The host pins inTruckReviveTimer at 0.4 on every frame that
	/// ShouldReviveInTruck is false, which holds the revive back.
	/// </summary>
	internal void CancelReviveInCart()
	{
		if (!StandardTruckReviveCondition())
		{
			localSeen = false;
			return;
		}
		if (!localSeen && effectHandler.TryCreateDiscoverEffect(ValuableDiscoverGraphic.State.Discover))
		{
			localSeen = true;
		}
		if (SemiFunc.IsMasterClientOrSingleplayer() && !ShouldReviveInTruck())
		{
			deathHead.inTruckReviveTimer = 0.4f;
		}
	}

	internal bool StandardTruckReviveCondition()
	{
		return RoundDirector.instance.allExtractionPointsCompleted && !deathHead.playerAvatar.finalHeal && deathHead.roomVolumeCheck.inTruck;
	}

	/// <summary>
	/// With anchoring off, revive is allowed after a grab since entering the truck, or after a
	/// touch on a grabbed cart within 2 s or since entering. For example, 5 s in the truck and a
	/// grab 3 s ago gives true. Otherwise an unanchored head always qualifies.
	/// </summary>
	internal bool ShouldReviveInTruck()
	{
		if (DHHConfigManager.anchorMode.Value == AnchorMode.Never)
		{
			if (timeSinceGrabbed < timeInTruck)
			{
				return true;
			}
			if (collisionHandler.timeSinceCollidedGrabbedCart < 2f)
			{
				return true;
			}
			if (collisionHandler.timeSinceCollidedGrabbedCart < timeInTruck)
			{
				return true;
			}
			return false;
		}
		if (!anchorHandler.isAnchored)
		{
			return true;
		}
		// This is null for a ground anchor, which skips the test; a cart anchor qualifies if its
		// cart was grabbed within the last 2 s.
		if (anchorHandler.timeSinceAnchorCartGrabbed < 2f)
		{
			return true;
		}
		if (timeSinceGrabbed < timeInTruck)
		{
			return true;
		}
		return false;
	}

	internal void LateUpdate()
	{
		UpdateSpectated();
	}

	private void UpdateSpectated()
	{
		if (!deathHead.playerAvatar.isLocal)
		{
			return;
		}
		// This branch clears the flag only locally. The RPCs below fire only when the state
		// changes, not every frame.
		if (!deathHead.triggered || SpectateCamera.instance?.player == null)
		{
			spectated = false;
		}
		else if (SpectateCamera.instance.player == PlayerAvatar.instance && !spectated)
		{
			if (GameManager.Multiplayer())
			{
				photonView.RPC("SetSpectated", RpcTarget.Others, true);
			}
			SetSpectated(value: true);
		}
		else if (SpectateCamera.instance.player != PlayerAvatar.instance && spectated)
		{
			if (GameManager.Multiplayer())
			{
				photonView.RPC("SetSpectated", RpcTarget.Others, false);
			}
			SetSpectated(value: false);
		}
	}

	/// <summary>
	/// While spectated, waiting in the truck or an extraction point, with a player within
	/// mouseTalkPlayerDistanceRange, mouse-talk runs for up to 10 s in total; any failed condition
	/// resets that 10 s.
	/// </summary>
	private void MouseTalkUpdate()
	{
		if (!spectated)
		{
			mouseTalkTimer = 0f;
		}
		else if ((StandardTruckReviveCondition() || deathHead.roomVolumeCheck.inExtractionPoint) && DHHFunc.ActivePlayerNearestDistance(transform.position) < mouseTalkPlayerDistanceRange)
		{
			if (mouseTalkTimer < 10f)
			{
				audioHandler.PlayMouseTalkSound();
				mouseTalkTimer += Time.deltaTime;
			}
		}
		else
		{
			mouseTalkTimer = 0f;
		}
	}

	[PunRPC]
	internal void SetSpectated(bool value)
	{
		spectated = value;
	}
}
