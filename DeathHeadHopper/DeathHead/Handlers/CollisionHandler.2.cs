/*
 * Tracks on the host whether the head is touching something and whether that is a cart, for
 * AnchorHandler's decisions and the controller's revive check. OnCollisionStay refreshes a short
 * contact timer for chosen layers, and Update turns it into isColliding only after contact has
 * lasted collisionDelay. Enter and Exit keep a list of current contacts from which the touched
 * cart is picked. GetGroundPointDown gives AnchorHandler a ground point below the head.
 */
using System.Collections.Generic;
using System.Linq;
using DeathHeadHopper.Helpers;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

public class CollisionHandler : MonoBehaviour
{
    private PhysGrabObjectImpactDetector impactDetector = null!;

    public LayerMask layerMask;

    public float collisionDelay = 0.15f;

    internal bool isColliding;
    private float collisionTimer;
    private float collisionDelayTimer;

    private readonly List<Collision> activeCollisions = new();

    internal bool isCollidingCart;
    internal PhysGrabCart? collidingCart;

    /// <summary>
    /// Starts at infinity so an untouched cart never counts as recently grabbed.
    /// </summary>
    internal float timeSinceCollidedGrabbedCart = Mathf.Infinity;

    protected void Awake()
    {
        impactDetector = GetComponent<PhysGrabObjectImpactDetector>();

        layerMask = LayerMask.GetMask(
            "Default",
            "PhysGrabObject",
            "PhysGrabObjectHinge",
            "PhysGrabObjectCart"
        );
    }

    protected void Update()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }

        // 0 while the touched cart is held, and counts up otherwise.
        timeSinceCollidedGrabbedCart = collidingCart != null && collidingCart.physGrabObject.grabbed ? 0f : timeSinceCollidedGrabbedCart + Time.deltaTime;
        // Each Stay sets the timer to 0.1 s. Contact must last past the 0.15 s delay before
        // isColliding turns on, and a gap longer than 0.1 s resets the delay.
        if (collisionTimer > 0f)
        {
            collisionTimer -= Time.deltaTime;
            if (collisionDelayTimer > 0f)
            {
                collisionDelayTimer -= Time.deltaTime;
            }
            else
            {
                isColliding = true;
            }
        }
        else
        {
            isColliding = false;
            collisionDelayTimer = collisionDelay;
        }

        isCollidingCart = isColliding && collidingCart != null;
    }

    protected void OnCollisionEnter(Collision collision)
    {
        activeCollisions.Add(collision);
        UpdateCollidingCart();
    }

    protected void OnCollisionExit(Collision collision)
    {
        // Contacts are matched by collider because each event delivers its own Collision object.
        activeCollisions.RemoveAll(x => x.collider == collision.collider);
        UpdateCollidingCart();
    }

    private void UpdateCollidingCart()
    {
        // The impact detector's current cart wins; otherwise the first contact with a cart among
        // its parents is used.
        collidingCart = impactDetector.currentCart ?? activeCollisions.Select(x => x.collider.GetComponentInParent<PhysGrabCart>()).FirstOrDefault(cart => cart != null);
    }

    protected void OnCollisionStay(Collision other)
    {
        // Turns the layer into its bit so it can be tested against the mask.
        int otherMask = 1 << other.gameObject.layer;
        if ((otherMask & layerMask) > 0)
        {
            collisionTimer = 0.1f;
        }
    }

    internal Vector3? GetGroundPointDown()
    {
        // Casts 50 units straight down, hitting only the Default layer, so carts and grabbable
        // objects below are ignored.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 50f, LayerMask.GetMask("Default")))
        {
            return hit.point;
        }

        return null;
    }
}
