/*
 * Hops the head on request: a hop gives an upward impulse, sets a target facing and, after a short
 * delay, adds one sideways impulse. FixedUpdate steers angular velocity toward that facing until
 * the head has settled. Hop and jump hold each other off through the controller's events: a jump
 * sets this cooldown to half, and each hop raises the hop event that JumpHandler listens to.
 */
using System;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace DeathHeadHopper.DeathHead.Handlers;

public class HopHandler : MonoBehaviour
{
	public float jumpIncrease = 0.11f;

	public float moveIncrease = 0.05f;

	public float rotationForce = 20f;

	public float damping = 12f;

	public float angleThreshold = 2f;

	public float velocityThreshold = 0.03f;

	public float cooldown = 0.6f;

	public float moveDelay = 0.04f;

	private DeathHeadController controller;

	private Rigidbody rb;

	private float cooldownTimer;

	private bool isHopping;

	private Quaternion hopTargetRotation;

	private Vector3 hopDirection;

	private float hopTimer;

	private bool hasMoved;

	private int PowerLevel => DHHStatsManager.GetHeadPowerUpgrade(controller.deathHead.playerAvatar.steamID);

	/// <summary>
	/// PowerLevel + 1 is passed, so a head with no upgrades still hops.
	/// </summary>
	public float JumpForce => DHHFunc.StatWithDiminishingReturns(3f, jumpIncrease, PowerLevel + 1, 5, 0.9f);

	public float MoveForce
	{
		get
		{
			// At level 0 the sideways push is zero, so hops only lift and turn.
			if (PowerLevel <= 0)
			{
				return 0f;
			}
			return DHHFunc.StatWithDiminishingReturns(1f, moveIncrease, PowerLevel, 5, 0.9f);
		}
	}

	protected void Awake()
	{
		controller = GetComponent<DeathHeadController>();
		rb = controller.rb;
		controller.m_HeadJumpEvent.AddListener(OnHeadJump);
	}

	protected void Update()
	{
		if (cooldownTimer > 0f)
		{
			cooldownTimer -= Time.deltaTime;
		}
	}

	protected void FixedUpdate()
	{
		if (isHopping && !rb.isKinematic)
		{
			hopTimer += Time.fixedDeltaTime;
			Quaternion rotationDelta = hopTargetRotation * Quaternion.Inverse(rb.rotation);
			rotationDelta.ToAngleAxis(out var angle, out var axis);
			// ToAngleAxis gives 0 to 360 degrees; wrapping to -180..180 takes the short way round,
			// so 350 becomes -10.
			if (angle > 180f)
			{
				angle -= 360f;
			}
			// The target spin is proportional to the remaining angle in radians times
			// rotationForce.
			Vector3 targetAngularVelocity = axis.normalized * angle * Mathf.Deg2Rad * rotationForce;
			if (hopTimer > moveDelay && !hasMoved)
			{
				rb.AddForce(hopDirection * MoveForce, ForceMode.Impulse);
				hasMoved = true;
			}
			// Blends toward the target spin with t = fixedDeltaTime × damping, which is 0.24 in a
			// 0.02 s step.
			rb.angularVelocity = Vector3.Lerp(rb.angularVelocity, targetAngularVelocity, Time.fixedDeltaTime * damping);
			// The hop ends only when spin is under 0.03 and the facing is within 2 degrees of the
			// target.
			if (rb.angularVelocity.magnitude < velocityThreshold && Quaternion.Angle(rb.rotation, hopTargetRotation) < angleThreshold)
			{
				isHopping = false;
			}
		}
		else
		{
			// Any hop that was cut short or blocked by a kinematic body clears its timer and its
			// pending sideways push.
			hopTimer = 0f;
			hasMoved = false;
		}
	}

	private void OnHeadJump()
	{
		isHopping = false;
		// After a jump, hops are blocked for half the cooldown, 0.3 s by default.
		cooldownTimer = cooldown / 2f;
	}

	[Obsolete("Made obsolete in version 2.0.0, use HopRealign with moveDirection instead")]
	[PunRPC]
	internal void HopRealign(Vector3 forwardVector)
	{
		// The request is ignored during cooldown or while the body is kinematic.
		if (cooldownTimer <= 0f && !rb.isKinematic)
		{
			controller.m_HeadHopEvent.Invoke();
			rb.AddForce(new Vector3(0f, JumpForce, 0f), ForceMode.Impulse);
			hopTargetRotation = Quaternion.LookRotation(forwardVector, Vector3.up);
			// A zero direction means this overload never pushes sideways.
			hopDirection = Vector3.zero;
			isHopping = true;
			cooldownTimer = cooldown;
			hopTimer = 0f;
			hasMoved = false;
		}
	}

	[PunRPC]
	internal void HopRealign(Vector3 forwardVector, Vector3 moveDirection)
	{
		if (cooldownTimer <= 0f && !rb.isKinematic)
		{
			controller.m_HeadHopEvent.Invoke();
			rb.AddForce(new Vector3(0f, JumpForce, 0f), ForceMode.Impulse);
			hopTargetRotation = Quaternion.LookRotation(forwardVector, Vector3.up);
			hopDirection = moveDirection;
			isHopping = true;
			cooldownTimer = cooldown;
			hopTimer = 0f;
			hasMoved = false;
		}
	}
}
