/*
 * Runs the head's charge attack on the host or in single player, in three states: a windup, a
 * charge and none. During windup the head is held kinematic, lifted clear of the ground, allowed
 * to glide on its incoming velocity and turned toward the aim. It then launches and keeps a fixed
 * speed along whatever direction physics gives it, until it has bounced too often or hit enough
 * enemies. The ChargeWindup, UpdateWindupDirection and CancelCharge RPCs drive the states,
 * OnCollisionExit counts bounces and EnemyHit counts hits. Other clients only mirror State through
 * SyncChargeStateRPC.
 */
using System.Collections.Generic;
using DeathHeadHopper.Abilities.Charge;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using Photon.Pun;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

public class ChargeHandler : MonoBehaviour
{
	public enum ChargeState
	{
		None,
		Windup,
		Charging
	}

	internal DeathHeadController controller;

	private Rigidbody rb;

	private StunHandler stunHandler;

	private PhysGrabObjectImpactDetector impactDetector;

	private readonly List<Collider> bounceColliders = new List<Collider>();

	private Vector3 chargeDirection = Vector3.zero;

	private Vector3 startVelocity = Vector3.zero;

	private Vector3 targetStartOffset = Vector3.zero;

	private Vector3 frozenVelocity = Vector3.zero;

	private Vector3 currentStartOffset = Vector3.zero;

	private float chargeStrength;

	private float maxBounces;

	public float baseStrength = 12f;

	public int baseMaxBounces = 3;

	public float chargeRotation = 1600f;

	public float windupRotationMultiplier = 400f;

	public float startOffsetMoveMultiplier = 1.5f;

	public float velocitySlowdown = 0.96f;

	public float minGroundOffset = 0.6f;

	public float windupTime = 1.8f;

	private ChargeState previousState;

	private float cooldownTimer;

	private float windupTimer;

	private float chargeTimer;

	private float lastBounceTime;

	private int enemiesHit;

	internal ChargeState State { get; private set; }

	/// <summary>
	/// A level of 0 turns the ability off: FixedUpdate and ChargeWindup both return early.
	/// </summary>
	private int AbilityLevel => DHHStatsManager.GetHeadChargeUpgrade(controller.deathHead.playerAvatar.steamID);

	/// <summary>
	/// This is read again on every EnemyHit, so it follows the current upgrade level; it is floored
	/// to a whole count.
	/// </summary>
	private int MaxEnemiesHurt => Mathf.FloorToInt(DHHFunc.StatWithDiminishingReturns(1f, DHHAbilityManager.ChargeAbility.EnemiesHitIncrease, AbilityLevel, 20, 0.9f));

	protected void Awake()
	{
		controller = GetComponent<DeathHeadController>();
		rb = GetComponent<Rigidbody>();
		impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
		stunHandler = gameObject.AddComponent<StunHandler>();
		Object.Instantiate(ChargeEffects.prefab, transform);
	}

	protected void Update()
	{
		// Only the master sends, and only on a change; previousState is updated after sending so
		// each new state goes out once.
		if (SemiFunc.IsMultiplayer() && SemiFunc.IsMasterClient() && State != previousState)
		{
			controller.photonView.RPC("SyncChargeStateRPC", RpcTarget.Others, State);
			previousState = State;
		}
	}

	protected void FixedUpdate()
	{
		if (!SemiFunc.IsMasterClientOrSingleplayer())
		{
			return;
		}
		if (AbilityLevel == 0)
		{
			return;
		}
		if (cooldownTimer > 0f)
		{
			cooldownTimer -= Time.fixedDeltaTime;
		}
		if (State == ChargeState.Charging)
		{
			// While the object is frozen, steering is skipped and its frozen velocity is kept so
			// the charge can resume along it after unfreezing.
			if (impactDetector.physGrabObject.frozen)
			{
				frozenVelocity = impactDetector.physGrabObject.frozenVelocity;
			}
			else if (bounceColliders.Count > maxBounces)
			{
				// The check uses greater-than, so with maxBounces 3 the charge ends once a fourth
				// bounce has been recorded.
				EndCharge();
			}
			else
			{
				Vector3 velocity = ((frozenVelocity != Vector3.zero) ? frozenVelocity : rb.velocity);
				frozenVelocity = Vector3.zero;
				// The speed stays fixed at chargeStrength while the direction follows the current
				// velocity, so a bounce redirects the charge without slowing it. A stored frozen
				// velocity is used once and then cleared.
				rb.velocity = chargeStrength * velocity.normalized;
				// Turns the head's up axis toward its travel direction at no more than
				// chargeRotation degrees per second, for example 32 degrees in a 0.02 s step.
				Quaternion travelRotation = Quaternion.FromToRotation(transform.up, rb.velocity) * transform.rotation;
				rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, travelRotation, chargeRotation * Time.fixedDeltaTime));
				chargeTimer += Time.fixedDeltaTime;
			}
		}
		if (State != ChargeState.Windup)
		{
			return;
		}
		// Kinematic during windup, so all motion comes from MovePosition and MoveRotation below.
		rb.isKinematic = true;
		Quaternion aimRotation = Quaternion.FromToRotation(transform.up, chargeDirection) * transform.rotation;
		rb.MoveRotation(Quaternion.RotateTowards(rb.rotation, aimRotation, windupRotationMultiplier * Time.fixedDeltaTime));
		Vector3 position = rb.position;
		// Only magnitudes are compared, so the sign of the accumulated offset does not matter. The
		// lift stops once it reaches the target height, for example 0.4 units at 1.5 units/s takes
		// about 0.27 s.
		if (currentStartOffset.magnitude < targetStartOffset.magnitude)
		{
			Vector3 liftedPosition = Vector3.MoveTowards(position, position + targetStartOffset, startOffsetMoveMultiplier * Time.fixedDeltaTime);
			currentStartOffset += position - liftedPosition;
			position = liftedPosition;
		}
		// The velocity kept from before windup decays by 0.96 each step and moves the head only
		// while it is not touching anything; OnCollisionStay zeroes it on contact.
		if (!controller.collisionHandler.isColliding && startVelocity.magnitude > 0.01f)
		{
			startVelocity *= velocitySlowdown;
			position += startVelocity * Time.fixedDeltaTime;
		}
		rb.MovePosition(position);
		// Counts down from windupTime (1.8 s); the launch happens on the step after the timer
		// drops below zero.
		if (windupTimer < 0f)
		{
			StartCharge();
		}
		else
		{
			windupTimer -= Time.fixedDeltaTime;
		}
	}

	protected void OnCollisionStay()
	{
		startVelocity = Vector3.zero;
	}

	protected void OnCollisionExit(Collision other)
	{
		// A bounce counts only after the first 0.2 s of the charge, at least 0.1 s after the
		// previous bounce, and only for a layer in the game's should-hit mask. The list is used
		// purely as a count, so the same collider can appear more than once.
		if (State == ChargeState.Charging && chargeTimer > 0.2f && Time.time - lastBounceTime > 0.1f)
		{
			int otherMask = 1 << other.gameObject.layer;
			if ((otherMask & SemiFunc.LayerMaskGetShouldHits()) > 0)
			{
				lastBounceTime = Time.time;
				bounceColliders.Add(other.collider);
			}
		}
	}

	private void StartCharge()
	{
		State = ChargeState.Charging;
		rb.isKinematic = false;
		rb.angularVelocity = Vector3.zero;
		// This initial impulse sets the direction; later FixedUpdate steps rescale the velocity to
		// chargeStrength.
		Vector3 force = chargeDirection * chargeStrength;
		rb.AddForce(force, ForceMode.Impulse);
		DHHPunManager.instance.AbilityUsed(controller.deathHead.playerAvatar.steamID, DHHAbilityManager.ChargeAbility);
		// The cooldown starts at launch and blocks StartWindup until FixedUpdate has counted it
		// down to zero.
		cooldownTimer = DHHAbilityManager.ChargeAbility.Cooldown;
	}

	internal void EnemyHit(EnemyRigidbody enemy)
	{
		enemiesHit++;
		if (enemiesHit >= MaxEnemiesHurt)
		{
			EndCharge();
		}
	}

	private void EndCharge()
	{
		State = ChargeState.None;
	}

	private void StartWindup()
	{
		// A windup can start only from idle with no cooldown left.
		if (State == ChargeState.None && cooldownTimer <= 0f)
		{
			ResetState();
			Vector3? groundPointDown = controller.collisionHandler.GetGroundPointDown();
			// With no ground found, the distance is 0 and the full minGroundOffset lift is used.
			// For example, at 0.2 units above the ground the target lift is 0.6 - 0.2 = 0.4, and
			// above 0.6 units it clamps to 0.
			float groundDistance = (groundPointDown.HasValue ? Vector3.Distance(groundPointDown.Value, transform.position) : 0f);
			targetStartOffset = new Vector3(0f, Mathf.Clamp(minGroundOffset - groundDistance, 0f, minGroundOffset), 0f);
			startVelocity = rb.velocity;
			State = ChargeState.Windup;
		}
	}

	private void ResetState()
	{
		rb.isKinematic = false;
		currentStartOffset = Vector3.zero;
		windupTimer = windupTime;
		chargeTimer = 0f;
		bounceColliders.Clear();
		enemiesHit = 0;
		// Stats are recomputed at every windup and cancel, so upgrades bought in between take
		// effect on the next charge.
		chargeStrength = DHHFunc.StatWithDiminishingReturns(baseStrength, DHHAbilityManager.ChargeAbility.ChargeStrengthIncrease, AbilityLevel, 10, 0.75f);
		maxBounces = Mathf.FloorToInt(DHHFunc.StatWithDiminishingReturns(baseMaxBounces, DHHAbilityManager.ChargeAbility.MaxBounceIncrease, AbilityLevel, 20, 0.9f));
		DeathHeadHopper.Logger.LogDebug($"Charge strength: {chargeStrength}");
		DeathHeadHopper.Logger.LogDebug($"Max bounces: {maxBounces}");
		DeathHeadHopper.Logger.LogDebug($"Max Enemies Hurt: {MaxEnemiesHurt}");
	}

	[PunRPC]
	internal void ChargeWindup(Vector3 chargeDirection)
	{
		if (!SemiFunc.IsMasterClientOrSingleplayer() || AbilityLevel == 0)
		{
			return;
		}
		if (controller.abilityEnergyHandler.Energy < DHHAbilityManager.ChargeAbility.EnergyCost)
		{
			return;
		}
		StartWindup();
		// The direction is stored even when StartWindup refuses, so a second request during a
		// windup just re-aims it.
		this.chargeDirection = chargeDirection.normalized;
	}

	[PunRPC]
	internal void UpdateWindupDirection(Vector3 chargeDirection)
	{
		// There is no state check here; the direction is read only by the windup rotation and by
		// StartCharge.
		this.chargeDirection = chargeDirection.normalized;
	}

	[PunRPC]
	internal void CancelCharge()
	{
		// Only a windup can be cancelled; a charge already in progress runs on.
		if (State == ChargeState.Windup)
		{
			State = ChargeState.None;
			ResetState();
		}
	}

	[PunRPC]
	internal void SyncChargeStateRPC(ChargeState state)
	{
		// Clients just overwrite the state; the charge logic in FixedUpdate runs only on the host.
		State = state;
	}
}
