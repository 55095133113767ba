/*
 * Buffers a jump request for 0.25 s and fires it from Update once the head is touching something
 * and the cooldown has expired. The jump is an impulse along the requested direction with a set
 * vertical part, plus a tipping torque. HeadJumped then plays the jump sound on every client. Hops
 * push the jump cooldown to half, and each jump raises the event that HopHandler listens to.
 */
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace DeathHeadHopper.DeathHead.Handlers;

public class JumpHandler : MonoBehaviourPun
{
	public float forceIncrease = 0.4f;

	public float jumpVertical = 1f;

	public float rotationForce = 0.05f;

	public float jumpCooldown = 1f;

	private DeathHeadController controller;

	private Rigidbody rb;

	private float jumpCooldownTimer;

	private float jumpBufferTimer;

	private Vector3 jumpDirection;

	private int PowerLevel => DHHStatsManager.GetHeadPowerUpgrade(controller.deathHead.playerAvatar.steamID);

	/// <summary>
	/// PowerLevel + 1 is passed, so a head with no upgrades still gets a jump.
	/// </summary>
	public float JumpForce => DHHFunc.StatWithDiminishingReturns(2.8f, forceIncrease, PowerLevel + 1, 5, 0.9f);

	protected void Awake()
	{
		controller = GetComponent<DeathHeadController>();
		rb = controller.rb;
		controller.m_HeadHopEvent.AddListener(OnHeadHop);
	}

	protected void Update()
	{
		if (jumpBufferTimer > 0f)
		{
			jumpBufferTimer -= Time.deltaTime;
			if (controller.collisionHandler.isColliding && jumpCooldownTimer <= 0f)
			{
				controller.m_HeadJumpEvent.Invoke();
				// The vertical part is replaced with jumpVertical, while the horizontal part keeps
				// the requested vector's length as given.
				jumpDirection.y = jumpVertical;
				Vector3 force = jumpDirection * JumpForce;
				rb.AddForce(force, ForceMode.Impulse);
				// The torque axis is perpendicular to both up and the jump direction, so it tips
				// the head about a horizontal axis.
				Vector3 torque = Vector3.Cross(Vector3.up, jumpDirection);
				rb.AddTorque(torque * rotationForce, ForceMode.Impulse);
				jumpCooldownTimer = jumpCooldown;
				jumpBufferTimer = 0f;
				// In multiplayer the RPC goes to all clients, this one included, so the sound
				// plays once everywhere.
				if (!SemiFunc.IsMultiplayer())
				{
					HeadJumped(JumpForce);
				}
				else
				{
					photonView.RPC("HeadJumped", RpcTarget.All, JumpForce);
				}
			}
		}
		if (jumpCooldownTimer > 0f)
		{
			jumpCooldownTimer -= Time.deltaTime;
		}
	}

	private void OnHeadHop()
	{
		// After a hop, jumps wait half the cooldown, 0.5 s by default.
		jumpCooldownTimer = jumpCooldown / 2f;
	}

	[PunRPC]
	internal void JumpHead(Vector3 forwardVector)
	{
		// The request lapses after 0.25 s if the head never touches anything in time.
		jumpBufferTimer = 0.25f;
		jumpDirection = forwardVector;
	}

	[PunRPC]
	internal void HeadJumped(float jumpForce)
	{
		controller.audioHandler.PlayJumpSound();
	}
}
