/*
 * Publishes the ability panel as a static instance and hides it every frame once the level is
 * generated. The spectate-camera patch shows it again on frames where the spectated head has an
 * ability equipped.
 */
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.Managers;
using UnityEngine;

namespace DeathHeadHopper.UI
{
    public class AbilityUI : SemiUI
    {
        public static AbilityUI instance;

        protected void Awake()
        {
            instance = this;
        }

        public override void Start()
        {
            base.Start();
            uiText = null;
        }

        public override void Update()
        {
            if (LevelGenerator.Instance.Generated)
            {
                base.Update();
                Hide();
            }
        }
    }
}
