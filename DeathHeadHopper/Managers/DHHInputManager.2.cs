/*
 * Handles the local player's head while they spectate it. This component's transform becomes the
 * avatar's spectate point, and each frame it follows the head, raised by spectateOffset and turned
 * to the head's flat heading. Jump and Grab presses are turned into directions taken from the
 * camera's flat forward. The master client or singleplayer calls the head's handlers directly,
 * while other clients send the same call as an RPC to the master client. Awake needs the main
 * camera, the local avatar, its death head and a DeathHeadController to already exist.
 */
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.DeathHead.Handlers;
using Photon.Pun;
using UnityEngine;

namespace DeathHeadHopper.Managers
{
	public class DHHInputManager : MonoBehaviour
	{
		private PlayerDeathHead deathHead;
		private Transform headTransform;
		private PhotonView headPhotonView;
		private JumpHandler jumpHandler;
		private HopHandler hopHandler;

		public Vector3 spectateOffset = new(0f, 0.6f, 0f);

		// Main camera
		private Transform _tMainCamera;

		protected void Awake()
		{
			// Warn if the host version is unknown
			if (DHHPunManager.hostVersion == string.Empty)
			{
				DeathHeadHopper.Logger.LogWarning("Host does not have DeathHeadHopper installed!");
			}

			// Get scripts and components
			_tMainCamera = UnityEngine.Camera.main.transform;
			deathHead = PlayerAvatar.instance.playerDeathHead;
			headTransform = deathHead.transform;
			headPhotonView = deathHead.GetComponent<PhotonView>();

			DeathHeadController deathHeadController = deathHead.GetComponent<DeathHeadController>();
			jumpHandler = deathHeadController.jumpHandler;
			hopHandler = deathHeadController.hopHandler;

			// Update the spectate point to follow
			PlayerAvatar.instance.spectatePoint = transform;
		}

		protected void Update()
		{
			// Unity's bool check also catches destroyed objects, e.g. the head being removed on
			// scene change.
			if (!headTransform || !transform)
				return;

			// Projecting onto the ground plane keeps only the head's yaw, so a rolled or tipped
			// head still gives a level view. The spectate point's own pitch and roll are kept.
			Quaternion targetRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(headTransform.forward, Vector3.up));
			Quaternion rot = Quaternion.Euler(transform.rotation.eulerAngles.x,
				targetRotation.eulerAngles.y,
				transform.rotation.eulerAngles.z
			);
			transform.SetPositionAndRotation(headTransform.position + spectateOffset, rot);
		}

		protected void LateUpdate()
		{
			// Only run when the user is spectating
			if (SpectateCamera.instance.player != PlayerAvatar.instance)
				return;

			// Input for jump
			if (SemiFunc.InputDown(InputKey.Jump))
			{
				Jump();
			}

			// Input for hop realign
			if (SemiFunc.InputDown(InputKey.Grab))
			{
				// The flattened, normalized camera forward is what the head is realigned toward,
				// so the host's copy of the handler needs no camera.
				Vector3 forward = Vector3.ProjectOnPlane(_tMainCamera.transform.forward, Vector3.up).normalized;
				if (SemiFunc.IsMasterClientOrSingleplayer())
					hopHandler.HopRealign(forward);
				else
					headPhotonView.RPC(nameof(hopHandler.HopRealign), RpcTarget.MasterClient, forward);
			}
		}

		/// <summary>
		/// Function called when the jump button is pressed
		/// </summary>
		private void Jump()
		{
			Vector3 forward = Vector3.ProjectOnPlane(_tMainCamera.transform.forward, Vector3.up).normalized;
			// In Unity's left-handed frame, up crossed with forward gives the camera's right.
			Vector3 right = Vector3.Cross(Vector3.up, forward);

			// The X axis value steers along right and the Y axis value along forward. Holding
			// forward and right gives (forward + right) normalized, about 0.707 each. With no
			// input the direction stays zero.
			float upDown = SemiFunc.InputMovementX();
			float leftRight = SemiFunc.InputMovementY();

			Vector3 direction = Vector3.zero;

			if (leftRight > 0)
			{
				direction += forward;
			}
			if (leftRight < 0)
			{
				direction -= forward;
			}
			if (upDown < 0)
			{
				direction -= right;
			}
			if (upDown > 0)
			{
				direction += right;
			}
			direction = direction.normalized;

			// The RPC name comes from nameof, so it targets the JumpHead method on the head's
			// PhotonView.
			if (SemiFunc.IsMasterClientOrSingleplayer())
				jumpHandler.JumpHead(direction);
			else
				headPhotonView.RPC(nameof(jumpHandler.JumpHead), RpcTarget.MasterClient, direction);
		}
	}
}
