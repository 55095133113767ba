/*
 * Lets a charging head knock back, stun and break-flag an enemy it runs into, with the master
 * client or single player deciding. Each collision enter or stay goes to HandleStun. HandleStun
 * needs the ChargeHandler to be Charging, an Enemy tag, a hurtable enemy with no disable timer
 * running, and a speed over 1. A sweep test, or a small overlap sphere as fallback, must find that
 * same enemy before anything happens. Then knockback, torque, stun, a break impulse and a short
 * freeze follow, and ChargeHandler.EnemyHit is told. Strength grows with the head owner's charge
 * upgrade level.
 */
using System;
using System.Linq;
using DeathHeadHopper.Managers;
using UnityEngine;


namespace DeathHeadHopper.DeathHead.Handlers
{
    public class StunHandler : MonoBehaviour
    {
        private DeathHeadController controller;
        private ChargeHandler chargeHandler;
        private Rigidbody rb;
        private PhysGrabObjectImpactDetector impactDetector;

        public float knockbackModifier = 1.5f;

        public float baseStunDuration = 5f;
        /// <summary>
        /// The level comes from the head owner's Steam ID, so each player's own upgrades count on
        /// the master client.
        /// </summary>
        private int AbilityLevel => DHHStatsManager.GetHeadChargeUpgrade(controller.deathHead.playerAvatar.steamID);

        /// <summary>
        /// Levels above MinLevelHeavyImpact (2), that is 3 and up, give Heavy; lower levels give
        /// Medium.
        /// </summary>
        private HurtCollider.BreakImpact Impact => AbilityLevel > DHHAbilityManager.ChargeAbility.MinLevelHeavyImpact ? HurtCollider.BreakImpact.Heavy : HurtCollider.BreakImpact.Medium;
        /// <summary>
        /// Example: level 2 gives 5 + 1 × 2 = 7 seconds before the enemy type modifier.
        /// </summary>
        private float StunDuration => baseStunDuration + DHHAbilityManager.ChargeAbility.StunIncrease * AbilityLevel;

        public float freezeTime = 0.15f;

        protected void Awake()
        {
            controller = GetComponent<DeathHeadController>();
            impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
            chargeHandler = GetComponent<ChargeHandler>();
            rb = GetComponent<Rigidbody>();
        }

        protected void OnCollisionEnter(Collision collision)
        {
            HandleStun(collision);
        }

        protected void OnCollisionStay(Collision collision)
        {
            HandleStun(collision);
        }

        private void HandleStun(Collision collision)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer())
                return;
            if (chargeHandler.State != ChargeHandler.ChargeState.Charging || impactDetector.enemyInteractionTimer > 0f || !collision.transform.CompareTag("Enemy")) return;
            EnemyRigidbody enemy = collision.transform.GetComponent<EnemyRigidbody>();
            if (!enemy || !enemy.enemy.HasHealth || !enemy.enemy.Health.objectHurt || enemy.enemy.Health.objectHurtDisableTimer > 0f) return;
            Vector3 hitDirection = enemy.physGrabObject.centerPoint - impactDetector.contactPoint;
            // Head speed from the impact detector's earlier velocity sample; at 1 or below the
            // bump is ignored.
            float hitForce = impactDetector.previousPreviousVelocityRaw.magnitude;
            if (hitForce <= 1) return;
            // Halfway between the travel direction and the line from the contact point to the
            // enemy center.
            Vector3 sweepDirection = Vector3.Lerp(impactDetector.previousPreviousVelocityRaw.normalized, hitDirection.normalized, 0.5f);
            EnemyRigidbody sweptEnemy = null;
            RaycastHit[] hits = rb.SweepTestAll(sweepDirection, 1f, QueryTriggerInteraction.Collide);

            // sweptEnemy stops at the collided enemy's hit; otherwise it ends as the last hit's
            // EnemyRigidbody, or null if that hit has none.
            foreach (var hit in hits)
            {
                sweptEnemy = hit.transform.GetComponent<EnemyRigidbody>();
                if (sweptEnemy == enemy) break;
            }

            if (!sweptEnemy)
            {
                // Fallback: a sphere of radius 0.2 at the contact point on the grab-object layer,
                // again stopping at the collided enemy.
                Collider[] detectionSphere = Physics.OverlapSphere(impactDetector.contactPoint, 0.2f, SemiFunc.LayerMaskGetPhysGrabObject());
                foreach (var col in detectionSphere)
                {
                    sweptEnemy = col.GetComponentInParent<EnemyRigidbody>();
                    if (sweptEnemy == enemy) break;
                }
            }

            // Effects run only when the confirmed body is the enemy that was collided with;
            // otherwise nothing happens.
            if (sweptEnemy == enemy)
            {
                // The impulse is 1.5 × speed along the hit line, so a speed of 6 gives 9.
                Vector3 hitForceVector = hitDirection.normalized * knockbackModifier * hitForce;
                enemy.rb.AddForce(hitForceVector, ForceMode.Impulse);
                // Perpendicular to both the hit line and the enemy's down axis, then doubled, so
                // the enemy tips over.
                Vector3 hitTorque = Vector3.Cross(hitDirection.normalized, -enemy.rb.transform.up) * 2f;
                enemy.rb.AddTorque(hitTorque, ForceMode.Impulse);
                int damage = Mathf.RoundToInt(20 * (rb.mass * 0.5f));
                damage = Mathf.RoundToInt(damage * enemy.enemy.Health.objectHurtMultiplier);
                DeathHeadHopper.Logger.LogDebug($"Hurt {enemy.enemy.name} for {damage} damage with impact strength: {hitForce}");
                // Stuns only enemies that have a stun state and whose health allows object stuns;
                // a Heavy enemy at level 2 gets 7 × 0.75 = 5.25 s.
                if (enemy.enemy.HasStateStunned && enemy.enemy.Health.objectHurtStun)
                    enemy.enemy.StateStunned.Set(StunDuration * EnemyTypeStunModifier(enemy.enemy.Type));
                PhysObjectHurt(enemy.physGrabObject, Impact, hitForceVector.magnitude);

                if (freezeTime > 0)
                {
                    // Scales with speed: at 6, 0.15 × 0.6 = 0.09 s.
                    float freezeDuration = freezeTime * (hitForce / 10f);
                    impactDetector.physGrabObject.FreezeForces(freezeDuration, Vector3.zero, Vector3.zero);
                    // The head's frozen velocity is its travel velocity reflected off a horizontal
                    // normal pointing from the enemy toward the head.
                    impactDetector.physGrabObject.frozenVelocity = Vector3.Reflect(impactDetector.previousPreviousVelocityRaw, CalculateEnemyBounceNormal(enemy.physGrabObject.centerPoint));
                    enemy.enemy.Freeze(freezeDuration);
                    enemy.FreezeForces(hitForceVector, hitTorque);
                }

                enemy.enemy.EnemyParent.valuableSpawnTimer = 15f;
                enemy.enemy.Health.ObjectHurtDisable(0.5f);
                ImpactEffect();
                chargeHandler.EnemyHit(enemy);
            }
        }

        private void ImpactEffect()
        {
            // In single player the effect runs directly; online it is sent to all clients, this
            // one included.
            if (!SemiFunc.IsMultiplayer())
                impactDetector.ImpactEffectRPC(impactDetector.contactPoint);
            else impactDetector.photonView.RPC(nameof(PhysGrabObjectImpactDetector.ImpactEffectRPC), Photon.Pun.RpcTarget.All, impactDetector.contactPoint);
        }


        private void PhysObjectHurt(PhysGrabObject physGrabObject, HurtCollider.BreakImpact impact, float hitForce)
        {
            // Sets exactly one break flag matching the impact; any other value sets none.
            switch (impact)
            {
                case HurtCollider.BreakImpact.Light:
                    physGrabObject.lightBreakImpulse = true;
                    break;
                case HurtCollider.BreakImpact.Medium:
                    physGrabObject.mediumBreakImpulse = true;
                    break;
                case HurtCollider.BreakImpact.Heavy:
                    physGrabObject.heavyBreakImpulse = true;
                    break;
                default:
                    break;
            }
            DeathHeadHopper.Logger.LogDebug($"{impact} impact on {physGrabObject.name} with force: {hitForce}");
            // Impulses of 5 or more make every player holding the enemy let go; the list is copied
            // first, since releasing may change it.
            if (hitForce >= 5)
                if (physGrabObject.playerGrabbing.Count > 0)
                    foreach (PhysGrabber physGrabber in physGrabObject.playerGrabbing.ToList())
                    {
                        if (!SemiFunc.IsMultiplayer())
                            physGrabber.ReleaseObjectRPC(true, 2f);
                        else physGrabber.photonView.RPC(nameof(PhysGrabber.ReleaseObjectRPC), Photon.Pun.RpcTarget.All, false, 1f);
                    }
        }

        private float EnemyTypeStunModifier(EnemyType enemyType)
        {
            // Heavy enemies get 0.75 of the stun, very heavy ones 0.5, and all others the full
            // time.
            switch (enemyType)
            {
                case EnemyType.Heavy:
                    return DHHAbilityManager.ChargeAbility.HeavyStunModifier;
                case EnemyType.VeryHeavy:
                    return DHHAbilityManager.ChargeAbility.VeryHeavyStunModifier;
                default:
                    return 1f;
            }
        }

        private Vector3 CalculateEnemyBounceNormal(Vector3 enemyCenterPoint)
        {
            // A point 0.3 units up in the head's local frame; the normal runs from the enemy
            // center to this point, flattened to horizontal and normalized.
            Vector3 surfaceUpPoint = transform.TransformPoint(Vector3.up * 0.3f);
            Vector3 enemyToSurfaceDirection = surfaceUpPoint - enemyCenterPoint;
            return Vector3.ProjectOnPlane(enemyToSurfaceDirection, Vector3.up).normalized;
        }
    }
}
