/*
 * Tracks the head's contacts on the host or in single player. Any contact on a listed layer
 * refreshes a 0.1 s timer, and Update turns that timer into a debounced isColliding flag. The flag
 * goes true only after collisionDelay of continuous contact and false once the timer lapses. Enter
 * and exit events keep a contact list used to find a touching cart, and GetGroundPointDown gives
 * the ground below the head's centre.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers;

public class CollisionHandler : MonoBehaviour
{
	private PhysGrabObjectImpactDetector impactDetector;

	public LayerMask layerMask;

	public float collisionDelay = 0.05f;

	internal bool isColliding;

	private float collisionTimer;

	private float collisionDelayTimer;

	internal bool isCollidingCart;

	internal PhysGrabCart collidingCart;

	private readonly List<Collision> activeCollisions = new List<Collision>();

	internal float timeSinceCollidedGrabbedCart = float.PositiveInfinity;

	protected void Awake()
	{
		impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
		// Building the mask here replaces any value set in the inspector.
		layerMask = LayerMask.GetMask("Default", "PhysGrabObject", "PhysGrabObjectHinge", "PhysGrabObjectCart");
	}

	protected void OnEnable()
	{
		// A sleep threshold of zero keeps the rigidbody from ever sleeping.
		impactDetector.rb.sleepThreshold = 0f;
	}

	protected void Update()
	{
		if (!SemiFunc.IsMasterClientOrSingleplayer())
		{
			return;
		}
		// This resets to 0 on every frame the touching cart is grabbed and otherwise grows; it
		// starts at infinity, meaning no grabbed cart has been touched yet.
		timeSinceCollidedGrabbedCart = ((collidingCart is not null && collidingCart.physGrabObject.grabbed) ? 0f : (timeSinceCollidedGrabbedCart + Time.deltaTime));
		// For example, contact must last past the 0.05 s delay before isColliding turns true.
		// After contact stops, the 0.1 s timer runs out, the flag clears and the delay is
		// re-armed.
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
		isCollidingCart = isColliding && collidingCart is not null;
	}

	protected void OnCollisionEnter(Collision collision)
	{
		activeCollisions.Add(collision);
		UpdateCollidingCart();
	}

	protected void OnCollisionExit(Collision collision)
	{
		activeCollisions.RemoveAll(x => x.collider == collision.collider);
		UpdateCollidingCart();
	}

	private void UpdateCollidingCart()
	{
		// The impact detector's current cart comes first; otherwise it uses the first active
		// contact whose collider has a cart among its parents, or null.
		collidingCart = impactDetector.currentCart ?? activeCollisions.Select(x => x.collider.GetComponentInParent<PhysGrabCart>()).FirstOrDefault(cart => cart is not null);
	}

	protected void OnCollisionStay(Collision other)
	{
		int otherMask = 1 << other.gameObject.layer;
		if ((otherMask & layerMask) > 0)
		{
			collisionTimer = 0.1f;
		}
	}

	internal Vector3? GetGroundPointDown()
	{
		// Casts straight down from the physics centre for up to 50 units on the Default layer
		// only, and returns null when nothing is hit.
		if (Physics.Raycast(impactDetector.physGrabObject.centerPoint, Vector3.down, out var hitInfo, 50f, LayerMask.GetMask("Default")))
		{
			return hitInfo.point;
		}
		return null;
	}
}
