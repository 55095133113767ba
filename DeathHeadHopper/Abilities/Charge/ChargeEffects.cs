/*
 * Drives the charge particles and the windup sound loop from ChargeHandler.State every frame.
 * During Windup the loop's pitch rises with elapsed time while the charge particles and glow play.
 * During Charging the loop holds its top pitch and the trail plays. The active flags make each
 * start and stop run once per state change, and Start stops everything so effects begin off.
 */
using DeathHeadHopper.DeathHead.Handlers;
using UnityEngine;

namespace DeathHeadHopper.Abilities.Charge
{
    public class ChargeEffects : MonoBehaviour
    {
        internal static GameObject prefab;
        private ChargeHandler chargeHandler;
        public ParticleSystem chargeParticles;
        public ParticleSystem glow;
        public ParticleSystem trail;
        internal float lowChargePitch = 0.8f;
        internal float highChargePitch = 1.4f;
        private float windupTimer = 0f;

        private bool windupStateActive = false;
        private bool chargeStateActive = false;

        protected void Awake()
        {
            chargeHandler = GetComponentInParent<ChargeHandler>();
        }

        protected void Start()
        {
            StopWindupState();
            StopChargeState();
        }

        protected void Update()
        {
            if (chargeHandler.State == ChargeHandler.ChargeState.Windup)
            {
                // Pitch rises from 0.8 to 1.4 over windupTime; halfway through a 1 s windup it is
                // 1.1, and Lerp holds it at 1.4 once past the end.
                float pitch = Mathf.Lerp(lowChargePitch, highChargePitch, windupTimer / chargeHandler.windupTime);
                chargeHandler.controller.audioHandler.PlayWindupSoundLoop(pitch);
                if (!windupStateActive)
                    StartWindupState();
                // Advanced after the pitch is read, so the first frame plays at 0.8.
                windupTimer += Time.deltaTime;
            }
            else if (windupStateActive)
            {
                // Reset only on leaving Windup, so the next windup starts low again.
                windupTimer = 0f;
                StopWindupState();
            }
            // This block runs after the windup block, so on a change from Windup to Charging the
            // sound that StopWindupState just stopped restarts at high pitch in the same frame.
            if (chargeHandler.State == ChargeHandler.ChargeState.Charging)
            {
                chargeHandler.controller.audioHandler.PlayWindupSoundLoop(highChargePitch);
                if (!chargeStateActive)
                    StartChargeState();
            }
            else if (chargeStateActive)
                StopChargeState();
        }

        private void StartWindupState()
        {
            // Passing false plays only this system, not its children.
            chargeParticles.Play(false);
            glow.Play(false);
            windupStateActive = true;
        }

        private void StopWindupState()
        {
            chargeHandler.controller.audioHandler.StopWindupSound();
            chargeParticles.Stop(false);
            glow.Stop(false);
            windupStateActive = false;
        }

        private void StartChargeState()
        {
            trail.Play();

            chargeStateActive = true;
        }

        private void StopChargeState()
        {
            chargeHandler.controller.audioHandler.StopWindupSound();
            trail.Stop(false);

            chargeStateActive = false;
        }
    }
}
