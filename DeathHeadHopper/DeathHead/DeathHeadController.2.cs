/*
 * Gives a dead player's head its extra behaviour. Start looks up the head's existing game
 * components and adds the handler components, and those handlers read shared state back through
 * this controller. Update tracks how long ago the head was last grabbed and how long it has been
 * in the truck. On the host it uses these to hold the game's in-truck revive timer whenever
 * ShouldRevive says no, and it moves heads that fell below the map to a safety spawn. LateUpdate
 * lets the owning client work out whether the spectate camera is on the local player and share
 * that over a Photon RPC.
 */
using DeathHeadHopper.DeathHead.Handlers;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

namespace DeathHeadHopper.DeathHead;

public class DeathHeadController : MonoBehaviourPun
{
    internal PlayerDeathHead deathHead = null!;
    internal Rigidbody rb = null!;
    internal PhysGrabObjectImpactDetector impactDetector = null!;
    internal CollisionHandler collisionHandler = null!;
    internal HopHandler hopHandler = null!;
    internal JumpHandler jumpHandler = null!;
    internal AudioHandler audioHandler = null!;
    internal ReboundHandler reboundHandler = null!;
    internal AnchorHandler anchorHandler = null!;
    internal EyeHandler eyeHandler = null!;
    internal PhaseHandler phaseHandler = null!;
    internal EffectHandler effectHandler = null!;
    internal ShakeHandler shakeHandler = null!;

    public UnityEvent m_HeadJumpEvent = new();
    public UnityEvent m_HeadHopEvent = new();

    internal bool spectated;

    /// <summary>
    /// Starts at infinity, so a head that was never grabbed never passes the "grabbed after
    /// entering the truck" test in ShouldRevive.
    /// </summary>
    internal float timeSinceGrabbed = Mathf.Infinity;

    internal float timeInTruck;

    private bool localSeen;

    internal void Start()
    {
        deathHead = GetComponent<PlayerDeathHead>();
        rb = GetComponent<Rigidbody>();
        impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
        impactDetector.playerHurtDisable = false;
        m_HeadJumpEvent ??= new();
        m_HeadHopEvent ??= new();

        // AddComponent runs each handler's Awake at once, so deathHead, rb and impactDetector must
        // already be assigned here; AudioHandler's Awake, for one, reads controller.deathHead.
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
    }

    internal void Update()
    {
        // Held at 0 while grabbed, so after release it counts seconds since release. If the head
        // has been in the truck 5 s and was let go 2 s ago, then 2 < 5 and it counts as grabbed
        // after arriving.
        timeSinceGrabbed = deathHead.physGrabObject.grabbed ? 0f : timeSinceGrabbed + Time.deltaTime;
        timeInTruck = deathHead.roomVolumeCheck.inTruck ? timeInTruck + Time.deltaTime : 0f;

        CancelReviveInCart();
        FixDeathHeadTpWhenOutsideRoom();
    }

    /// <summary>
    /// Host or singleplayer only, and only in the main game state. A head below y = -50 goes to the
    /// active extraction point's safety spawn, or the truck's spawn when none is active.
    /// </summary>
    internal void FixDeathHeadTpWhenOutsideRoom()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()
            || GameDirector.instance.currentState != GameDirector.gameState.Main)
        {
            return;
        }

        if (transform.position.y < -50f)
        {
            if (RoundDirector.instance.extractionPointActive)
            {
                deathHead.physGrabObject.Teleport(RoundDirector.instance.extractionPointCurrent.safetySpawn.position,
                    RoundDirector.instance.extractionPointCurrent.safetySpawn.rotation);
            }
            else
            {
                deathHead.physGrabObject.Teleport(TruckSafetySpawnPoint.instance.transform.position,
                    TruckSafetySpawnPoint.instance.transform.rotation);
            }

            // Velocity is cleared and any anchor dropped so the head neither keeps its fall speed
            // nor stays tethered to the spot it fell from.
            rb.velocity = Vector3.zero;
            if (anchorHandler.isAnchored)
            {
                anchorHandler.DestroyAnchor();
            }
        }

        // Runs every frame, so the head's outside-level timer never builds up.
        if (deathHead.outsideLevelTimer > 0f)
        {
            deathHead.outsideLevelTimer = 0f;
        }
    }

    internal void CancelReviveInCart()
    {
        // Outside the revive condition localSeen is reset, so the discover effect can show again
        // the next time the head qualifies.
        if (!StandardReviveCondition())
        {
            localSeen = false;
            return;
        }

        // Runs every frame while the condition holds; AudioHandler's own cooldown keeps this from
        // playing every frame.
        if (spectated && SemiFunc.PlayerNearestDistance(transform.position) < 3f)
        {
            audioHandler.PlayMouseTalkSound();
        }

        // localSeen is set only when the effect is actually created, so a failed attempt is
        // retried on the next frame.
        if (!localSeen && effectHandler.TryCreateDiscoverEffect(ValuableDiscoverGraphic.State.Discover))
        {
            localSeen = true;
        }

        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }

        // Revival is allowed only when ShouldRevive is true; otherwise the timer is reset to 0.4
        // on every frame.
        if (!ShouldRevive())
        {
            deathHead.inTruckReviveTimer = 0.4f;
        }
    }

    internal bool StandardReviveCondition()
    {
        return RoundDirector.instance.allExtractionPointsCompleted && !deathHead.playerAvatar.finalHeal && deathHead.roomVolumeCheck.inTruck;
    }

    /// <summary>
    /// With anchoring off, revival needs the head grabbed after it entered the truck, or a cart it
    /// touched grabbed within the last 2 s or after it arrived. With anchoring on, an unanchored
    /// head qualifies, and so does one whose anchor cart was grabbed within 2 s or that was itself
    /// grabbed after arriving.
    /// </summary>
    internal bool ShouldRevive()
    {
        if (Helpers.DHHConfig.anchorMode.Value == AnchorMode.Never)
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

        // The value is null for a ground anchor, so this test is skipped then.
        if (anchorHandler.timeSinceAnchorCartGrabbed is { } r && r < 2f)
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

        // This clears only the local flag; no RPC goes out in this branch.
        if (!deathHead.triggered || SpectateCamera.instance?.player == null)
        {
            spectated = false;
            return;
        }

        // The RPC goes out only when the state changes, not on every frame.
        if (SpectateCamera.instance.player == PlayerAvatar.instance && !spectated)
        {
            if (GameManager.Multiplayer())
            {
                photonView.RPC("SetSpectated", RpcTarget.Others, true);
            }

            SetSpectated(true);
            return;
        }

        if (SpectateCamera.instance.player != PlayerAvatar.instance && spectated)
        {
            if (GameManager.Multiplayer())
            {
                photonView.RPC("SetSpectated", RpcTarget.Others, false);
            }

            SetSpectated(false);
        }
    }

    /// <summary>
    /// Runs on the other clients through the RPC, and is also called directly on the sender.
    /// </summary>
    [PunRPC]
    internal void SetSpectated(bool value)
    {
        spectated = value;
    }
}
