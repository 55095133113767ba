/*
 * Tethers the head to a ground point or a cart, draws the tether, and pulls the head back once it
 * strays past a radius that grows with the owner's power upgrade. Each frame the host decides in
 * UpdateAnchorState whether to anchor, switch carts or release, and sends the result by RPC to
 * every client, which builds or breaks the tether visuals. A rebound registered in Start does the
 * pulling, eye conditions warn near the edge, and a head dragged far from its cart is phased back
 * beside it.
 */
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Managers;
using DeathHeadHopper.Models;
using Photon.Pun;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

internal class AnchorHandler : MonoBehaviour
{
	public Vector3 tetherOffset = new Vector3(0f, 0.2f, 0f);

	public float anchorReboundForce = 0.05f;

	public float lightThreshold = 0.95f;

	public float minGroundedTime = 0.5f;

	public float breakSpeed = 2f;

	public float unAnchorDelay = 0.4f;

	public Vector4 cameraShake = new Vector4(1f, 3f, 5f, 0.4f);

	public Vector4 cameraImpact = new Vector4(2f, 3f, 8f, 0.1f);

	public Vector3 cartAnchorPointOffset = new Vector3(0.5f, -0.2f, 0.2f);

	public Vector3 smallCartAnchorPointOffset = new Vector3(0.4f, -0.2f, 0.1f);

	public Vector3 phasePointOffset = new Vector3(0f, 0.6f, 0f);

	public float shakeMagnitude = 0.3f;

	public float shakeDuration = 0.4f;

	public float shakeInterval = 0.05f;

	private DeathHeadController controller;

	private Vector3 anchorOrigin = Vector3.zero;

	private Vector3 breakPoint = Vector3.zero;

	internal bool isAnchored;

	internal float? timeSinceAnchorCartGrabbed;

	private float distanceFromAnchor;

	private float unAnchorTimer;

	private float anchoredFor;

	private Tether anchorTether;

	private bool isBreaking;

	private float breakingLerp;

	private bool hasAnchoredAfterExtracted;

	private float reAnchorCooldown;

	private PhysGrabCart anchorCart;

	private bool isUnAnchoringSoundPlaying;

	private float phaseTimer;

	private int PowerLevel => DHHStatsManager.GetHeadPowerUpgrade(controller.deathHead.playerAvatar.steamID);

	public float anchorRadiusIncrease => 2f;

	/// <summary>
	/// The radius starts from 8 and rises by 2 per power level through
	/// DHHFunc.StatWithDiminishingReturns; PhaseRadius lies 6 further out.
	/// </summary>
	public float AnchorRadius => DHHFunc.StatWithDiminishingReturns(8f, anchorRadiusIncrease, PowerLevel, 10, 0.9f);

	public float PhaseRadius => AnchorRadius + 6f;

	/// <summary>
	/// This is null without a cart. It is recomputed on each read, so it follows the moving cart,
	/// and it uses a smaller offset for a small cart.
	/// </summary>
	private Vector3? CartAnchorPoint => anchorCart?.cartGrabPoint.TransformPoint(anchorCart.isSmallCart ? smallCartAnchorPointOffset : cartAnchorPointOffset);

	private Vector3? CartCenterPhasePoint => anchorCart?.transform.TransformPoint(phasePointOffset);

	protected void Awake()
	{
		controller = GetComponent<DeathHeadController>();
	}

	protected void Start()
	{
		// The pull acts only beyond AnchorRadius and grows with distance, capped at the default
		// rebound force. For example, radius 8 and distance 12 give 12 / 8 × 0.05 = 0.075 before
		// the cap.
		controller.reboundHandler.AddReboundForce(new ReboundHandler.Rebound(() => anchorOrigin - transform.position, () => isAnchored && distanceFromAnchor > AnchorRadius, () => Mathf.Min(distanceFromAnchor / AnchorRadius * anchorReboundForce, controller.reboundHandler.defaultReboundForce), shouldNegateProductVelocity: false));
		controller.eyeHandler.eyeNegativeConditions.Add(() => controller.anchorHandler.anchoredFor > 0.1f && controller.anchorHandler.anchoredFor < 1f);
		// Past lightThreshold (95%) of the radius the eyes turn negative and flicker, at the same
		// point where the tether starts to change colour.
		bool IsOutsideAnchorRange()
		{
			return controller.anchorHandler.distanceFromAnchor / controller.anchorHandler.AnchorRadius > controller.anchorHandler.lightThreshold;
		}
		controller.eyeHandler.eyeNegativeConditions.Add(IsOutsideAnchorRange);
		controller.eyeHandler.eyeFlickerConditions.Add(IsOutsideAnchorRange);
	}

	protected void Update()
	{
		anchorOrigin = CartAnchorPoint.GetValueOrDefault(anchorOrigin);
		UpdateAnchorState();
		UpdatePhasing();
		UpdateUnAnchoringSound();
		if (isAnchored)
		{
			distanceFromAnchor = Vector3.Distance(anchorOrigin, transform.position);
			anchoredFor += Time.deltaTime;
		}
		else
		{
			distanceFromAnchor = 0f;
			anchoredFor = 0f;
		}
		UpdateTetherBreaking();
		if (isAnchored && !isBreaking)
		{
			RepositionTether();
		}
	}

	/// <summary>
	/// Runs on the host only. The anchor is released when the head has been held longer than
	/// unAnchorDelay, when the head is not triggered, or when the config forbids anchors. Anchors
	/// are allowed after extraction, or during levels in Always mode.
	/// </summary>
	private void UpdateAnchorState()
	{
		if (!SemiFunc.IsMasterClientOrSingleplayer())
		{
			return;
		}
		if (!RoundDirector.instance.allExtractionPointsCompleted)
		{
			hasAnchoredAfterExtracted = false;
		}
		if (anchorCart == null)
		{
			timeSinceAnchorCartGrabbed = null;
		}
		else if (anchorCart.gameObject.GetComponent<PhysGrabObject>().grabbed)
		{
			timeSinceAnchorCartGrabbed = 0f;
		}
		else
		{
			// This is a lifted nullable addition: if the cart has not been grabbed since
			// anchoring, the value stays null and only starts counting after the first grab.
			timeSinceAnchorCartGrabbed += Time.deltaTime;
		}
		unAnchorTimer = (controller.impactDetector.physGrabObject.grabbed ? (unAnchorTimer + Time.deltaTime) : 0f);
		reAnchorCooldown = (controller.impactDetector.physGrabObject.grabbed ? (reAnchorCooldown - Time.deltaTime) : 0.5f);
		bool anchorAllowed = DHHConfigManager.anchorMode.Value != AnchorMode.Never && (RoundDirector.instance.allExtractionPointsCompleted || (DHHConfigManager.anchorMode.Value == AnchorMode.Always && SemiFunc.RunIsLevel()));
		if (unAnchorTimer > unAnchorDelay || !controller.deathHead.triggered || !anchorAllowed)
		{
			if (isAnchored)
			{
				DestroyAnchor();
			}
			return;
		}
		if (reAnchorCooldown <= 0f)
		{
			return;
		}
		// Touching a different cart moves the anchor onto it even when already anchored; touching
		// the same cart changes nothing.
		if (controller.collisionHandler.isCollidingCart && controller.collisionHandler.collidingCart != null)
		{
			if (anchorCart != controller.collisionHandler.collidingCart)
			{
				AnchorToCart(controller.collisionHandler.collidingCart);
			}
			return;
		}
		// Right after extraction completes, the head anchors once to the ground below it without
		// needing contact. The flag is set only when a ground point is found, so it retries until
		// one is. An existing anchor is never moved to new ground.
		bool firstAnchorAfterExtraction = !hasAnchoredAfterExtracted && RoundDirector.instance.allExtractionPointsCompleted;
		if (firstAnchorAfterExtraction || (controller.collisionHandler.isColliding && !controller.collisionHandler.isCollidingCart))
		{
			Vector3? groundPointDown = controller.collisionHandler.GetGroundPointDown();
			if (groundPointDown.HasValue)
			{
				if (firstAnchorAfterExtraction)
				{
					hasAnchoredAfterExtracted = true;
				}
				if (!isAnchored)
				{
					CreateAnchor(groundPointDown.Value);
				}
			}
		}
	}

	/// <summary>
	/// A cart-anchored head beyond PhaseRadius is phased to a point above the cart. PhaseToPoint is
	/// repeated every frame while phasing so the target tracks the cart. phaseTimer, held at 0.5
	/// during phasing, blocks a new phase until 0.5 s after the last one ends.
	/// </summary>
	private void UpdatePhasing()
	{
		if (SemiFunc.IsMasterClientOrSingleplayer())
		{
			bool shouldPhase = isAnchored && distanceFromAnchor > PhaseRadius && anchorCart != null && !controller.phaseHandler.phasing && phaseTimer <= 0f;
			phaseTimer = ((shouldPhase || controller.phaseHandler.phasing) ? 0.5f : (phaseTimer - Time.deltaTime));
			if (shouldPhase || controller.phaseHandler.phasing)
			{
				controller.phaseHandler.PhaseToPoint(CartCenterPhasePoint.GetValueOrDefault(anchorOrigin + phasePointOffset));
			}
		}
	}

	private void UpdateUnAnchoringSound()
	{
		if (isAnchored && controller.impactDetector.physGrabObject.grabbed)
		{
			if (!isUnAnchoringSoundPlaying)
			{
				isUnAnchoringSoundPlaying = true;
				controller.audioHandler.PlayUnAnchoringSound();
			}
		}
		else if (isUnAnchoringSoundPlaying)
		{
			isUnAnchoringSoundPlaying = false;
			controller.audioHandler.StopUnAnchoringSound();
		}
	}

	/// <summary>
	/// The tether shrinks from its break point back to the origin over 1 / breakSpeed seconds (0.5
	/// s at 2), then it is hidden.
	/// </summary>
	private void UpdateTetherBreaking()
	{
		if (!isBreaking || anchorTether == null)
		{
			return;
		}
		breakingLerp += Time.deltaTime * breakSpeed;
		anchorTether.origin = anchorOrigin;
		anchorTether.point = Vector3.Lerp(breakPoint, anchorOrigin, breakingLerp);
		if (breakingLerp >= 1f)
		{
			anchorTether.gameObject.SetActive(value: false);
			isBreaking = false;
		}
	}

	private void RepositionTether()
	{
		if (anchorTether == null || !anchorTether.gameObject.activeInHierarchy)
		{
			return;
		}
		anchorTether.origin = anchorOrigin;
		Vector3 point = transform.TransformPoint(tetherOffset);
		anchorTether.point = point;
		// The value stays 0 up to 95% of the radius and reaches 1 at the edge. For example, at
		// 97.5% it is (0.975 − 0.95) × 20 = 0.5.
		anchorTether.colorInterpolation = Mathf.Max(0f, (Mathf.Clamp01(distanceFromAnchor / AnchorRadius) - lightThreshold) * (1f / (1f - lightThreshold)));
	}

	/// <summary>
	/// The tether object is created once under the head and reused. A null position anchors at the
	/// head itself, and clearing isBreaking cancels any shrink in progress.
	/// </summary>
	private void EnableTether(Vector3? position)
	{
		if (anchorTether == null)
		{
			GameObject tetherObject = new GameObject("HeadAnchorTether");
			tetherObject.transform.parent = transform;
			anchorTether = tetherObject.AddComponent<Tether>();
		}
		anchorTether.gameObject.SetActive(value: true);
		anchorOrigin = position ?? transform.position;
		anchorTether.curveEnabled = true;
		controller.audioHandler.PlayAnchorAttachSound();
		RepositionTether();
		anchorTether.ResetCurvePointSmooth();
		isBreaking = false;
	}

	/// <summary>
	/// The break sound, effect and shake play only for a triggered head, and the camera shake plays
	/// only for its own player.
	/// </summary>
	private void DisableTether()
	{
		if (anchorTether != null)
		{
			if (controller.deathHead.triggered)
			{
				controller.audioHandler.PlayAnchorBreakSound();
				controller.effectHandler.PlayBreakEffect();
				controller.shakeHandler.ShakeEffect(shakeMagnitude, shakeDuration, shakeInterval);
				if (controller.deathHead.playerAvatar.isLocal)
				{
					GameDirector.instance.CameraShake.ShakeDistance(cameraShake.x, cameraShake.y, cameraShake.z, transform.position, cameraShake.w);
					GameDirector.instance.CameraImpact.ShakeDistance(cameraImpact.x, cameraImpact.y, cameraImpact.z, transform.position, cameraImpact.w);
				}
			}
			anchorTether.curveEnabled = false;
			isBreaking = true;
			breakPoint = anchorTether.point;
			breakingLerp = 0f;
		}
	}

	internal void CreateAnchor(Vector3 position)
	{
		isAnchored = true;
		if (!SemiFunc.IsMultiplayer())
		{
			CreateAnchorRPC(position);
			return;
		}
		controller.photonView.RPC("CreateAnchorRPC", RpcTarget.All, position);
	}

	[PunRPC]
	internal void CreateAnchorRPC(Vector3 position)
	{
		isAnchored = true;
		EnableTether(position);
	}

	internal void AnchorToCart(PhysGrabCart cart)
	{
		if (!SemiFunc.IsMultiplayer())
		{
			AnchorToCartRPC(cart);
			return;
		}
		controller.photonView.RPC("AnchorToCartRPC", RpcTarget.All, cart.photonView.ViewID);
		isAnchored = true;
	}

	[PunRPC]
	internal void AnchorToCartRPC(int cartViewID)
	{
		// The cart arrives as a view ID and is resolved back to its PhysGrabCart here.
		AnchorToCartRPC(PhotonView.Find(cartViewID).GetComponent<PhysGrabCart>());
	}

	/// <summary>
	/// When switching carts, DisableTether still plays its break effects. EnableTether then reuses
	/// the same tether and clears isBreaking, so only the shrink animation is skipped.
	/// </summary>
	internal void AnchorToCartRPC(PhysGrabCart cart)
	{
		anchorCart = cart;
		if (isAnchored)
		{
			DisableTether();
		}
		isAnchored = true;
		EnableTether(CartAnchorPoint);
	}

	internal void DestroyAnchor()
	{
		anchorCart = null;
		isAnchored = false;
		if (!SemiFunc.IsMultiplayer())
		{
			DestroyAnchorRPC();
		}
		else
		{
			controller.photonView.RPC("DestroyAnchorRPC", RpcTarget.All);
		}
	}

	[PunRPC]
	internal void DestroyAnchorRPC()
	{
		anchorCart = null;
		isAnchored = false;
		DisableTether();
	}
}
