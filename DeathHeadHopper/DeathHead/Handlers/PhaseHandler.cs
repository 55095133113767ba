/*
 * Moves the head in a straight line to a target point and through obstacles on the way, with only
 * the master client or single player driving it. PhaseToPoint makes the rigidbody kinematic, turns
 * collisions off and swaps in the phase material. FixedUpdate then steps the head toward the
 * target on each physics tick and calls DisablePhase on arrival, which restores physics and the
 * cached material. Other clients receive only the material change, through SetPhaseRPC.
 */
using DeathHeadHopper.Managers;
using UnityEngine;
using Photon.Pun;

namespace DeathHeadHopper.DeathHead.Handlers
{
    public class PhaseHandler : MonoBehaviour
    {
        private DeathHeadController controller;
        private Rigidbody rb;

        public float phaseMultiplier = 5;
        public float phaseSlowdown = 8;

        public float phaseAcceleration = 1.01f;

        internal bool phasing = false;

        /// <summary>
        /// Vector3.zero means no target: FixedUpdate does nothing while it holds, and DisablePhase
        /// resets the target to it.
        /// </summary>
        private Vector3 phaseTarget = Vector3.zero;
        private float phaseAccelerationMultiplier = 1;

        private Material headMaterial;

        protected void Awake()
        {
            controller = GetComponent<DeathHeadController>();
            rb = controller.rb;
        }

        protected void FixedUpdate()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer())
                return;
            if (!phasing || phaseTarget == Vector3.zero)
                return;
            // Step length for this tick; with the defaults and a 0.02 s step, the first tick moves
            // 5 × 1 × 0.02 = 0.1 units.
            float fixedDistance = phaseMultiplier * phaseAccelerationMultiplier * Time.fixedDeltaTime;
            Vector3 newPosition = Vector3.MoveTowards(transform.position, phaseTarget, fixedDistance);
            rb.MovePosition(newPosition);
            float distance = Vector3.Distance(phaseTarget, transform.position);
            // Within 0.1 units the phase ends; farther than 2 units the multiplier grows 1% per
            // tick, so a long phase speeds up steadily.
            if (distance < 0.1f)
            {
                DisablePhase();
            }
            else if (distance > 2f)
            {
                phaseAccelerationMultiplier *= phaseAcceleration;
            }
            else
            {
                phaseAccelerationMultiplier *= phaseAcceleration * phaseSlowdown;
            }

        }



        public void PhaseToPoint(Vector3 point)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer())
                return;
            phaseTarget = point;
            phasing = true;
            // Kinematic with collisions off lets MovePosition carry the head through walls, and
            // ReboundHandler skips kinematic bodies, so no rebound pushes during the phase.
            rb.isKinematic = true;
            rb.detectCollisions = false;
            // Caches the material only when none is cached, so a second phase does not save the
            // phase material as the original.
            if (headMaterial == null)
                headMaterial = controller.deathHead.headRenderer.material;
            controller.deathHead.headRenderer.material = DHHAssetManager.headPhaseMaterial;
            if (SemiFunc.IsMultiplayer())
                controller.photonView.RPC(nameof(SetPhaseRPC), RpcTarget.Others, true);
        }

        private void DisablePhase()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer())
                return;
            phaseTarget = Vector3.zero;
            phasing = false;
            rb.isKinematic = false;
            rb.detectCollisions = true;
            // Physics resumes from rest at the target.
            rb.velocity = Vector3.zero;
            controller.deathHead.headRenderer.material = headMaterial;
            // Resets so the next phase starts at base speed.
            phaseAccelerationMultiplier = 1;
            if (SemiFunc.IsMultiplayer())
                controller.photonView.RPC(nameof(SetPhaseRPC), RpcTarget.Others, false);
        }

        /// <summary>
        /// Runs on the other clients, and each caches its own original material the first time it
        /// is called.
        /// </summary>
        [PunRPC]
        internal void SetPhaseRPC(bool phasing)
        {
            if (headMaterial == null)
                headMaterial = controller.deathHead.headRenderer.material;
            if (phasing)
                controller.deathHead.headRenderer.material = DHHAssetManager.headPhaseMaterial;
            else
                controller.deathHead.headRenderer.material = headMaterial;
        }
    }
}
