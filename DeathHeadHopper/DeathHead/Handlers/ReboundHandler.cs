/*
 * Keeps a list of rebound rules, and on every physics step on the master client or in single
 * player adds each active rule's push to the head's velocity. A rule supplies a direction, a
 * condition and optionally a force. The push grows with how fast the head moves into the surface
 * and is capped when the head already moves away. Nothing is pushed while the head is grabbed or
 * its rigidbody is kinematic, as it is during a phase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers
{
    /// <summary>
    /// This handler is used to rebound the head away / upwards off of walls or other objects.<br/>
    /// This class allows the programmer to add specific rules for rebound, the class adds the forces as long as they are true.
    /// </summary>
    internal class ReboundHandler : MonoBehaviour
    {
        private DeathHeadController controller;
        private Rigidbody rb;

        public float reboundDuration = 3f;

        public float defaultReboundForce = 0.1f;
        public float velocityProductMultiplier = 0.05f;
        public float reboundYVelocity = 0.08f;

        public float maxTotalReboundForce = 7f;
        /// <summary>
        /// One rule: direction is re-read and normalized on each call, and a null force falls back
        /// to defaultReboundForce.
        /// </summary>
        internal class Rebound
        {
            public Func<Vector3> direction;
            public Func<bool> shouldApply;
            public Func<float> force;
            public bool shouldNegateProductVelocity;
            public Rebound(Func<Vector3> direction, Func<bool> shouldApply, Func<float> force = null, bool shouldNegateProductVelocity = true)
            {
                this.direction = () => direction().normalized;
                this.shouldApply = shouldApply;
                this.force = force;
                this.shouldNegateProductVelocity = shouldNegateProductVelocity;
            }
        }

        private readonly List<Rebound> reboundEffects = new List<Rebound>();

        protected void Awake()
        {
            controller = GetComponent<DeathHeadController>();
            rb = controller.rb;
        }

        internal void FixedUpdate()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer())
                return;
            if (controller.impactDetector.physGrabObject.grabbed)
                return;
            foreach (Rebound rebound in reboundEffects)
            {
                if (rebound.shouldApply() && !rb.isKinematic)
                {
                    float reboundSpeed = rebound.force != null ? rebound.force() : defaultReboundForce; // Base bounce speed
                    float dotProduct = Vector3.Dot(-rebound.direction(), rb.velocity.normalized); // What portion of the velocity is in the direction of the rebound
                    float velocityInDirection = dotProduct * rb.velocity.magnitude; // The magnitude of the velocity in the direction of the rebound
                    // Example: with the direction along +X and the head moving at 4 along −X, the
                    // dot is 1, velocityInDirection is 4 and the speed is 0.1 + 0.05 × 4 = 0.3.
                    if (rebound.shouldNegateProductVelocity)
                        reboundSpeed += velocityProductMultiplier * Mathf.Max(0f, velocityInDirection);
                    // Example: moving away at 3 gives a cap of 7 − 3 = 4, so the speed along the
                    // direction cannot pass 7.
                    if (velocityInDirection < 0) // If the velocity is in the opposite direction of the rebound, add the rebound speed, but cap it
                        reboundSpeed = Mathf.Min(reboundSpeed, maxTotalReboundForce + velocityInDirection);
                    // Applied on every step the condition holds, together with a fixed 0.08 upward
                    // nudge, so lasting contact keeps pushing.
                    rb.velocity += rebound.direction() * reboundSpeed + new Vector3(0f, reboundYVelocity, 0f);
                }
            }
        }

        public void AddReboundForce(Rebound rebound)
        {
            // Rules stay for the component's life, and a rule added twice applies twice.
            reboundEffects.Add(rebound);
        }
    }
}
