/*
 * Turns the local player's input into death-head actions and keeps a spectate anchor following the
 * head. Awake caches the local player's death head, its PhotonView and controller, makes this
 * object's transform the player's spectate point, and stores the main camera. Each Update moves
 * the anchor above the head to face the head's flat heading; during a charge windup it also pushes
 * the current camera aim. LateUpdate turns jump and crouch presses into jumps and hops while the
 * local player is being spectated. Each action runs directly on the head's handlers for the master
 * client or in single player; otherwise it is sent to the master client as an RPC of the same
 * name.
 */
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.DeathHead.Handlers;
using Photon.Pun;
using UnityEngine;

namespace DeathHeadHopper.Managers;

public class DHHInputManager : MonoBehaviour
{
    public static DHHInputManager instance { get; internal set; }

    // Cache death head ref:
    private PlayerDeathHead deathHead;
    private Transform headTransform;
    private PhotonView headPhotonView;
    private DeathHeadController headController;
    
    private Transform _tMainCamera;

    public Vector3 spectateOffset = new Vector3(0f, 0.6f, 0f);
    public float lowChargePitch = 0.8f;
    public float highChargePitch = 1.4f;

    protected void Awake()
    {
        instance = this;

        // An empty host version is taken to mean the host lacks the add-on. This only logs a
        // warning, and setup continues.
        if (string.IsNullOrWhiteSpace(DHHPunManager.hostVersion))
        { Logger.LogWarning("Host does not have DeathHeadHopper installed!"); }
        
        deathHead = PlayerAvatar.instance.playerDeathHead;
        headTransform = deathHead.transform;
        headPhotonView = deathHead.GetComponent<PhotonView>();
        headController = deathHead.GetComponent<DeathHeadController>();
        
        // The spectate camera follows this object's transform instead of the head itself.
        PlayerAvatar.instance.spectatePoint = this.transform;
        
        _tMainCamera = Camera.main.transform;
    }

    protected void Update()
    {
        // Re-fetch the main camera if it was destroyed
        if (_tMainCamera == null)
        {
            _tMainCamera = Camera.main.transform;
        }
        
        if (headTransform == null || transform == null)
        { return; }

        // Only the head's yaw is used: its forward is flattened onto the ground plane, while the
        // anchor keeps its own x and z rotation.
        Quaternion lookDirection = Quaternion.LookRotation(Vector3.ProjectOnPlane(headTransform.forward, Vector3.up));
        Quaternion targetRotation = Quaternion.Euler(transform.rotation.eulerAngles.x, lookDirection.eulerAngles.y, transform.rotation.eulerAngles.z);
        transform.SetPositionAndRotation(headTransform.position + spectateOffset, targetRotation);
        
        // While the charge is winding up, the aim is re-sent every frame so it follows the camera.
        if (headController.chargeHandler.State == ChargeHandler.ChargeState.Windup)
        { UpdateChargeWindup(); }
    }

    protected void LateUpdate()
    {
        // Input is ignored unless the spectate camera is watching the local player.
        if (SpectateCamera.instance.player != PlayerAvatar.instance)
        { return; }

        if (SemiFunc.InputDown(InputKey.JUMP))
        { Jump(); }
        
        if (SemiFunc.InputDown(InputKey.CROUCH))
        { Hop(); }
        
        Vector3 forwardWithExtra = _tMainCamera.transform.forward;
        // Add up, since we dont use the x axis of the camera when moving the death head
        // 20 degrees = 0.34906585 radians
        forwardWithExtra = Vector3.RotateTowards(forwardWithExtra, Vector3.up, 0.34906585f, 0);

        // The tilted vector is only drawn as a 10-unit ray, which Debug.DrawRay shows in the
        // editor's Scene view.
        Debug.DrawRay(transform.position, forwardWithExtra.normalized * 10f, Color.blue);
    }

    private Vector3 GetMoveDirection()
    {
        // Camera forward is flattened and renormalised so looking up or down does not shorten
        // movement. Right is computed as up crossed with forward.
        Vector3 cameraForward = Vector3.ProjectOnPlane(_tMainCamera.transform.forward, Vector3.up).normalized;
        Vector3 cameraRight = Vector3.Cross(Vector3.up, cameraForward);

        float cameraMovementX = SemiFunc.InputMovementX();
        float cameraMovementY = SemiFunc.InputMovementY();

        Vector3 moveDirection = Vector3.zero;
        // Only the sign of each axis counts, so partial stick input gives the same direction as
        // full input. Forward plus right normalises to length 1, each part about 0.707. No input
        // gives the zero vector.
        if (cameraMovementY > 0) { moveDirection += cameraForward; }
        if (cameraMovementY < 0) { moveDirection -= cameraForward; }
        if (cameraMovementX < 0) { moveDirection -= cameraRight; }
        if (cameraMovementX > 0) { moveDirection += cameraRight; }
        
        return moveDirection.normalized;
    }
    
    private void Jump()
    {
        Vector3 moveDirection = GetMoveDirection();
        
        if (SemiFunc.IsMasterClientOrSingleplayer()) {
            headController.jumpHandler.JumpHead(moveDirection);
        }
        else {
            // The master client runs the jump with this direction; the RPC name must match the
            // handler's method name.
            headPhotonView.RPC(nameof(JumpHandler.JumpHead), RpcTarget.MasterClient, moveDirection);
        }
    }

    private void Hop()
    {
        Vector3 cameraForward = Vector3.ProjectOnPlane(_tMainCamera.transform.forward, Vector3.up).normalized;
        
        if (SemiFunc.IsMasterClientOrSingleplayer()) {
            // Sends the flattened camera facing together with the move direction. GetMoveDirection
            // is called separately in each branch.
            headController.hopHandler.HopRealign(cameraForward, GetMoveDirection());
        }
        else {
            headPhotonView.RPC(nameof(HopHandler.HopRealign), RpcTarget.MasterClient, cameraForward, GetMoveDirection());
        }
    }

    /// <summary>
    /// Starts the windup with the camera aim tilted up. After that, Update keeps re-aiming through
    /// UpdateChargeWindup for as long as the handler reports Windup.
    /// </summary>
    public void ChargeWindup()
    {
        Vector3 forwardWithExtra = _tMainCamera.transform.forward;
        // Add up, since we don't use the x axis of the camera when moving the death head
        // 8 degrees = 0.13962634 radians
        forwardWithExtra = Vector3.RotateTowards(forwardWithExtra, Vector3.up, 0.13962634f, 0);

        if (SemiFunc.IsMasterClientOrSingleplayer()) {
            headController.chargeHandler.ChargeWindup(forwardWithExtra);
        }
        else {
            headPhotonView.RPC(nameof(ChargeHandler.ChargeWindup), RpcTarget.MasterClient, forwardWithExtra);
        }
    }

    private void UpdateChargeWindup()
    {
        Vector3 forwardWithExtra = _tMainCamera.transform.forward;
        // Add up, since we don't use the x axis of the camera when moving the death head
        // 8 degrees = 0.13962634 radians
        forwardWithExtra = Vector3.RotateTowards(forwardWithExtra, Vector3.up, 0.13962634f, 0);
        
        if (SemiFunc.IsMasterClientOrSingleplayer()) {
            headController.chargeHandler.UpdateWindupDirection(forwardWithExtra);
        }
        else {
            headPhotonView.RPC(nameof(ChargeHandler.UpdateWindupDirection), RpcTarget.MasterClient, forwardWithExtra);
        }
    }

    /// <summary>
    /// Cancels the charge through the same master-or-RPC routing, with no arguments.
    /// </summary>
    public void CancelCharge() {
        if (SemiFunc.IsMasterClientOrSingleplayer()) {
            headController.chargeHandler.CancelCharge();
        }
        else {
            headPhotonView.RPC(nameof(ChargeHandler.CancelCharge), RpcTarget.MasterClient);
        }
    }
}
