/*
 * Tethers a dead head to an anchor, which is either a ground point below it or a point on a cart,
 * and pulls the head back when it strays. The host or singleplayer decides in UpdateAnchorState
 * when to create, switch or remove the anchor. Each change goes out through a PunRPC method that
 * every client runs, so all clients keep isAnchored and the tether visual in step. Each client
 * then recomputes anchorOrigin and the distance every frame. Start hooks a rebound force into
 * ReboundHandler and eye conditions into EyeHandler. Leaving the anchor also drives phasing,
 * audio, effects and shakes, and DeathHeadController reads isAnchored and
 * timeSinceAnchorCartGrabbed when deciding revival.
 */
using System.Linq;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.Models;
using Photon.Pun;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

internal class AnchorHandler : MonoBehaviour
{
    private DeathHeadController controller = null!;

    /// <summary>
    /// Past this distance the rebound force starts pulling the head back toward anchorOrigin.
    /// </summary>
    public float anchorRadius = 8f;

    /// <summary>
    /// Past this distance a cart-anchored head is phased back to the cart.
    /// </summary>
    public float phaseRadius = 14f;

    public Vector3 tetherOffset = new(0f, 0.2f, 0f);

    public Vector4 cameraShake = new(1f, 3f, 5f, 0.4f);

    public Vector4 cameraImpact = new(2f, 3f, 8f, 0.1f);

    public Vector3 cartAnchorPointOffset = new(0.5f, -0.2f, 0.2f);

    public Vector3 smallCartAnchorPointOffset = new(0.4f, -0.2f, 0.1f);

    public Vector3 phasePointOffset = new(0f, 0.6f, 0f);

    /// <summary>
    /// Null when there is no cart. The offset is in the cart grab point's local space and depends
    /// on the cart's size.
    /// </summary>
    private Vector3? CartAnchorPoint => anchorCart?.cartGrabPoint.TransformPoint(anchorCart.isSmallCart ? smallCartAnchorPointOffset : cartAnchorPointOffset);

    private Vector3? CartCenterPhasePoint => anchorCart?.transform.TransformPoint(phasePointOffset);

    public float anchorReboundForce = 0.05f;

    /// <summary>
    /// Fraction of anchorRadius past which the eye warns and the tether colour starts to shift; at
    /// radius 8 this is 7.6 units.
    /// </summary>
    public float lightThreshold = 0.95f;

    public float minGroundedTime = 0.5f;

    public float shakeMagnitude = 0.3f;

    public float shakeDuration = 0.4f;

    public float shakeInterval = 0.05f;

    internal bool isAnchored;

    /// <summary>
    /// Null while not anchored to a cart.
    /// </summary>
    internal float? timeSinceAnchorCartGrabbed;

    private float distanceFromAnchor;

    private float unAnchorTimer;

    private float anchoredFor;

    private Vector3 anchorOrigin = Vector3.zero;

    private Tether? anchorTether;

    private bool isBreaking;

    private Vector3 breakPoint = Vector3.zero;

    private float breakingLerp;

    public float breakSpeed = 2f;

    private bool hasAnchoredAfterExtracted;

    private float reAnchorCooldown;

    private PhysGrabCart? anchorCart;

    private bool isUnAnchoringSoundPlaying;

    private float phaseTimer;

    public float unAnchorDelay = 0.4f;

    protected void Awake()
    {
        controller = GetComponent<DeathHeadController>();
    }

    protected void Start()
    {
        // The pull points toward the anchor and is active only when the head is anchored and
        // beyond anchorRadius. Its strength grows with distance: at 12 units it is 12 / 8 * 0.05 =
        // 0.075, capped at the default rebound force.
        controller.reboundHandler.AddReboundForce(new ReboundHandler.Rebound(
            () => anchorOrigin - transform.position,
            () => isAnchored && distanceFromAnchor > anchorRadius,
            () => Mathf.Min(distanceFromAnchor / anchorRadius * anchorReboundForce, controller.reboundHandler.defaultReboundForce)
        ));

        controller.eyeHandler.eyeNegativeConditions.Add(() =>
        {
            // Shows a negative eye briefly, from 0.1 s to 1 s after anchoring.
            float x = controller.anchorHandler.anchoredFor;
            return x > 0.1f && x < 1f;
        });

        bool isOutsideAnchorRange() => controller.anchorHandler.distanceFromAnchor / controller.anchorHandler.anchorRadius > controller.anchorHandler.lightThreshold;
        controller.eyeHandler.eyeNegativeConditions.Add(isOutsideAnchorRange);
        controller.eyeHandler.eyeFlickerConditions.Add(isOutsideAnchorRange);
    }

    protected void Update()
    {
        // While anchored to a cart the origin follows the cart each frame; otherwise the last
        // origin is kept.
        anchorOrigin = CartAnchorPoint ?? anchorOrigin;

        UpdateAnchorState();
        UpdatePhasing();
        UpdateUnAnchoringSound();

        // isAnchored is set by RPC on every client, so every client computes distance and
        // duration, not just the host.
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

        // While the break animation runs, it owns the tether's points, so normal repositioning
        // waits.
        if (isAnchored && !isBreaking)
        {
            RepositionTether();
        }
    }

    private void UpdateAnchorState()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }

        // Cleared until all extractions are done, so the automatic ground anchor happens once
        // after completion.
        if (!RoundDirector.instance.allExtractionPointsCompleted)
        {
            hasAnchoredAfterExtracted = false;
        }

        // C# lifted arithmetic keeps null + deltaTime null, so after anchoring to a cart the value
        // stays null until that cart is first grabbed. It is 0 while the cart is held and counts
        // up afterward.
        timeSinceAnchorCartGrabbed = anchorCart == null
            ? null
            : !anchorCart.gameObject.GetComponent<PhysGrabObject>().grabbed
                ? timeSinceAnchorCartGrabbed + Time.deltaTime
                : 0f;

        // Holding the head for more than unAnchorDelay (0.4 s) pulls it free of its anchor.
        unAnchorTimer = controller.impactDetector.physGrabObject.grabbed ? unAnchorTimer + Time.deltaTime : 0f;

        // Reset to 0.5 while the head is not held, and counts down while it is held.
        reAnchorCooldown = controller.impactDetector.physGrabObject.grabbed ? reAnchorCooldown - Time.deltaTime : 0.5f;

        // Anchoring is enabled only when the mode is not Never and either all extractions are done
        // or the mode is Always during a level.
        bool anchoringEnabled = DHHConfig.anchorMode.Value != AnchorMode.Never &&
                                (RoundDirector.instance.allExtractionPointsCompleted ||
                                 DHHConfig.anchorMode.Value == AnchorMode.Always && SemiFunc.RunIsLevel());
        bool unAnchored = unAnchorTimer > unAnchorDelay || !controller.deathHead.triggered || !anchoringEnabled;
        if (unAnchored)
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

        // Cart contact wins over surfaces. A new anchor is made only when the cart differs, so
        // staying on the same cart sends no repeated RPCs, while touching a cart from a ground
        // anchor switches to it.
        if (controller.collisionHandler.isCollidingCart && controller.collisionHandler.collidingCart != null)
        {
            if (anchorCart != controller.collisionHandler.collidingCart)
            {
                AnchorToCart(controller.collisionHandler.collidingCart);
            }

            return;
        }

        // True on the first check after all extractions are done, which anchors the head to the
        // ground even without contact.
        bool anchorGrounded = !hasAnchoredAfterExtracted && RoundDirector.instance.allExtractionPointsCompleted;
        bool surfaceAnchored = anchorGrounded || controller.collisionHandler.isColliding && !controller.collisionHandler.isCollidingCart;

        if (surfaceAnchored)
        {
            // With no Default-layer ground within 50 units below, nothing changes this frame and
            // the check repeats on the next one.
            if (controller.collisionHandler.GetGroundPointDown() is not { } groundPoint)
            {
                return;
            }

            if (anchorGrounded)
            {
                hasAnchoredAfterExtracted = true;
            }

            // An existing anchor, including a cart anchor, is kept when the head touches other
            // surfaces.
            if (!isAnchored)
            {
                CreateAnchor(groundPoint);
            }
        }
    }

    private void UpdatePhasing()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }

        // Phasing happens only for cart anchors beyond phaseRadius, and not while already phasing
        // or before phaseTimer runs out.
        bool shouldPhase = isAnchored && distanceFromAnchor > phaseRadius && anchorCart != null && !controller.phaseHandler.phasing && phaseTimer <= 0f;
        // The timer is held at 0.5 during phasing, so at least 0.5 s passes after one phase before
        // the next can start.
        phaseTimer = shouldPhase || controller.phaseHandler.phasing ? 0.5f : phaseTimer - Time.deltaTime;
        if (shouldPhase || controller.phaseHandler.phasing)
        {
            // Called every frame while phasing so the target follows a moving cart; it falls back
            // to the stored origin if the cart is gone.
            controller.phaseHandler.PhaseToPoint(CartCenterPhasePoint ?? anchorOrigin + phasePointOffset);
        }
    }

    private void UpdateUnAnchoringSound()
    {
        // The flag makes the sound start once per grab of an anchored head and stop once on
        // release or unanchoring.
        if (isAnchored && controller.impactDetector.physGrabObject.grabbed)
        {
            if (!isUnAnchoringSoundPlaying)
            {
                isUnAnchoringSoundPlaying = true;
                controller.audioHandler.PlayUnAnchoringSound();
            }

            return;
        }

        if (isUnAnchoringSoundPlaying)
        {
            isUnAnchoringSoundPlaying = false;
            controller.audioHandler.StopUnAnchoringSound();
        }
    }

    private void UpdateTetherBreaking()
    {
        if (isBreaking && anchorTether != null)
        {
            // At breakSpeed 2 the tether end slides from breakPoint back to the origin over 0.5 s,
            // then the tether is hidden.
            breakingLerp += Time.deltaTime * breakSpeed;

            anchorTether.origin = anchorOrigin;
            anchorTether.point = Vector3.Lerp(breakPoint, anchorOrigin, breakingLerp);

            if (breakingLerp >= 1f)
            {
                anchorTether.gameObject.SetActive(false);
                isBreaking = false;
            }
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

        // Maps distance above the threshold onto 0 to 1. At 7.8 of 8 units: 0.975 - 0.95 = 0.025,
        // times 1 / 0.05 = 0.5. Anything at or below 7.6 gives 0.
        anchorTether.colorInterpolation = Mathf.Max(0f, (Mathf.Clamp01(distanceFromAnchor / anchorRadius) - lightThreshold) * (1f / (1f - lightThreshold)));
    }

    private void EnableTether(Vector3? position)
    {
        // The tether object is made on first use and then reused as a child of the head.
        if (anchorTether == null)
        {
            GameObject tetherObject = new("HeadAnchorTether");
            tetherObject.transform.parent = transform;
            anchorTether = tetherObject.AddComponent<Tether>();
        }

        anchorTether.gameObject.SetActive(true);
        // When no cart point is available, the head's current position becomes the origin.
        anchorOrigin = position ?? transform.position;

        anchorTether.curveEnabled = true;

        controller.audioHandler.PlayAnchorAttachSound();
        RepositionTether();
        anchorTether.ResetCurvePointSmooth();
        isBreaking = false;
    }

    private void DisableTether()
    {
        if (anchorTether == null)
        {
            return;
        }

        // Sound, effect and head shake only play while the head is triggered; camera shakes are
        // limited to the head's owner.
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

    internal void CreateAnchor(Vector3 position)
    {
        // Set before the RPC so the host treats the head as anchored straight away.
        isAnchored = true;

        if (!SemiFunc.IsMultiplayer())
        {
            CreateAnchorRPC(position);
            return;
        }

        // RpcTarget.All includes the sender, so the host also runs CreateAnchorRPC.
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

        // A component cannot travel over an RPC, so the cart goes by its PhotonView ID and is
        // looked up again on each client.
        controller.photonView.RPC("AnchorToCartRPC", RpcTarget.All, cart.photonView.ViewID);
        isAnchored = true;
    }

    [PunRPC]
    internal void AnchorToCartRPC(int cartViewID)
    {
        AnchorToCartRPC(PhotonView.Find(cartViewID).GetComponent<PhysGrabCart>());
    }

    internal void AnchorToCartRPC(PhysGrabCart cart)
    {
        anchorCart = cart;
        // Any old tether gets its break sound and effects. EnableTether then clears isBreaking, so
        // the same tether jumps to the new cart instead of running its retract animation.
        if (isAnchored)
        {
            DisableTether();
        }

        isAnchored = true;
        EnableTether(CartAnchorPoint);
    }

    internal void DestroyAnchor()
    {
        // Cleared at once on the host so the next UpdateAnchorState sees no anchor; the RPC then
        // clears it on every client and starts the break.
        anchorCart = null;
        isAnchored = false;

        if (!SemiFunc.IsMultiplayer())
        {
            DestroyAnchorRPC();
            return;
        }

        controller.photonView.RPC("DestroyAnchorRPC", RpcTarget.All);
    }

    [PunRPC]
    internal void DestroyAnchorRPC()
    {
        anchorCart = null;
        isAnchored = false;
        DisableTether();
    }
}
