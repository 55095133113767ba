/*
 * Drives a radial cooldown overlay. SetCooldown stores the full duration and the time left, and
 * each frame Update counts the time left down to zero while refilling the image from empty to
 * full. The image stays dimmed until the fill is complete.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DeathHeadHopper.UI
{
    public class AbilityCooldown : MonoBehaviour
    {
        private float startCooldown;
        private float cooldownTimer;
        private Image cooldownIcon;

        protected void Awake()
        {
            cooldownIcon = GetComponent<Image>();
        }

        protected void Update()
        {
            if (cooldownTimer > 0)
            {
                // The timer is clamped at zero. On the frame it reaches zero the circle is still
                // redrawn at fill 1 and full opacity, and after that the outer check stops
                // redraws. A cooldown of 0 therefore never reaches the division below.
                cooldownTimer = Mathf.Max(cooldownTimer - Time.deltaTime, 0f);

                UpdateCooldownCircle();
            }
        }

        public void SetCooldown(float cooldown)
        {
            startCooldown = cooldownTimer = cooldown;
        }

        private void UpdateCooldownCircle()
        {
            // The fill rises linearly from 0 to 1 as the timer runs down. With startCooldown 4 and
            // 1 second left, -0.25 * 1 + 1 = 0.75.
            cooldownIcon.fillAmount = ((-1 / startCooldown) * cooldownTimer) + 1;

            if (cooldownIcon.fillAmount < 1.0f)
            {
                Color colorTemp = cooldownIcon.color;
                colorTemp.a = 0.3f;
                cooldownIcon.color = colorTemp;
            }
            else
            {
                Color colorTemp = cooldownIcon.color;
                colorTemp.a = 1.0f;
                cooldownIcon.color = colorTemp;
            }
        }
    }
}
