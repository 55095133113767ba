/*
 * Shows the spectated death head's energy as a current/max readout that eases toward the real
 * value instead of jumping. Awake publishes the component as a static instance, and Start copies
 * the Scanlines overlay from the game HUD's Energy panel. Update reads the head controller's
 * energy handler only while the spectate camera is in head mode. It refreshes the stored values
 * only while the head is triggered.
 */
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.Managers;
using System;
using TMPro;
using UnityEngine;

namespace DeathHeadHopper.UI
{
    public class AbilityEnergyUI : SemiUI
    {
        public static AbilityEnergyUI instance;

        public TextMeshProUGUI textCurrent;
        public TextMeshProUGUI textMax;

        public float energyLerpSpeed = 5f;

        private float energyLerp;
        private float actualEnergy;
        private float maxEnergy;
        private Transform scanlines;

        protected void Awake()
        {
            instance = this;
        }

        public override void Start()
        {
            base.Start();
            uiText = null;
            scanlines = DHHUIManager.instance.gameHUD.transform.Find("Energy")?.Find("Scanlines");

            if(scanlines != null)
            {
                Instantiate(scanlines, transform);
            }
        }

        public override void Update()
        {
            // Once the level is generated, the panel hides itself every frame. It is visible only
            // on frames where the spectate-camera LateUpdate postfix calls Show afterwards.
            if (LevelGenerator.Instance.Generated)
            {
                base.Update();
                Hide();
            }

            if (SpectateCamera.instance == null || SpectateCamera.instance.player == null || SpectateCamera.instance.player.playerDeathHead == null
                || !SpectateCamera.instance.CheckState(SpectateCamera.State.Head))
            {
                return;
            }

            DeathHeadController spectatorController = SpectateCamera.instance.player.playerDeathHead.GetComponent<DeathHeadController>();

            // While the head is not triggered, the previous values are kept, so the readout holds
            // the last known energy.
            if (spectatorController != null && spectatorController.deathHead.triggered)
            {
                actualEnergy = spectatorController.abilityEnergyHandler.Energy;
                maxEnergy = spectatorController.abilityEnergyHandler.EnergyMax;
            }

            if (actualEnergy != energyLerp)
            {
                // This is an exponential ease. At speed 5 and 60 frames per second, each frame
                // closes about 8% of the remaining gap. The snap below ends the slow tail once the
                // gap is under 0.3.
                energyLerp = Mathf.Lerp(energyLerp, actualEnergy, Time.deltaTime * energyLerpSpeed);

                if (Mathf.Abs(actualEnergy - energyLerp) < 0.3f)
                {
                    energyLerp = actualEnergy;
                }
            }

            textCurrent.text = Mathf.Floor(energyLerp).ToString();
            // Both numbers are floored, so an eased value of 9.9 shows as 9 rather than rounding
            // up past the real energy.
            textMax.text = "<b><color=orange>/</color></b>" + Mathf.Floor(maxEnergy).ToString();
        }
    }
}
