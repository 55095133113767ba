/*
 * Jitters the head with random impulses for a set time on the master client or in single player.
 * ShakeEffect sets the strength, length and spacing and restarts the timer. FixedUpdate then
 * applies an impulse at most once per interval until the duration has passed.
 */
using System;
using UnityEngine;

namespace DeathHeadHopper.DeathHead.Handlers
{
    public class ShakeHandler : MonoBehaviour
    {
        private DeathHeadController controller;
        private Rigidbody rb;

        private float magnitude = 0.2f;
        private float duration = 1f;
        internal bool isShaking = false;
        private float interval;

        private float shakeTime;
        private float lastShakeTime;

        private Vector3 lastForce = Vector3.zero;

        protected void Awake()
        {
            controller = GetComponent<DeathHeadController>();
            rb = GetComponent<Rigidbody>();
        }

        protected void FixedUpdate()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer())
                return;
            if (!isShaking)
                return;
            if (shakeTime >= duration)
            {
                isShaking = false;
                return;
            }
            shakeTime += Time.fixedDeltaTime;
            // An interval of zero fires on every physics step.
            if (Time.fixedTime - lastShakeTime < interval)
                return;
            // After scaling, each axis is random in [−magnitude, magnitude].
            Vector3 randomVector = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            Vector3 shake = randomVector * magnitude;
            // Half of the previous shake is pushed back, so the head jitters around its path
            // instead of drifting; with a last shake of (0.2, 0, 0) and a new one of (0, 0.1, 0),
            // the impulse is (−0.1, 0.1, 0).
            Vector3 force = -lastForce * 0.5f + shake;
            rb.AddForce(force, ForceMode.Impulse);
            // Stores only the random part, not the total impulse.
            lastForce = shake;
            lastShakeTime = Time.fixedTime;
        }

        public void ShakeEffect(float magnitude, float duration, float interval)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer())
                return;
            this.magnitude = magnitude;
            this.duration = duration;
            this.interval = interval;
            shakeTime = 0;
            isShaking = true;
            lastForce = Vector3.zero;
        }
    }
}
