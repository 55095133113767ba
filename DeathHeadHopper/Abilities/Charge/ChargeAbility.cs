/*
 * Charge ability asset: pressing the ability input starts the windup through DHHInputManager, and
 * cancelling stops it. Hold and release do nothing here. Its constants tune the stun and impact
 * that StunHandler applies.
 */
using DeathHeadHopper.Managers;
using UnityEngine;

namespace DeathHeadHopper.Abilities.Charge
{
    [CreateAssetMenu(fileName = "NewItem", menuName = "Death Head Hopper/Abilities/Charge")]
    public class ChargeAbility : AbilityBase
    {
        internal override string AbilityName => "Charge";
        internal override float Cooldown => 6f;
        internal override float EnergyCost => 40f;

        /// <summary>
        /// Uses the local player's Steam ID, unlike StunHandler, which reads the head owner's.
        /// </summary>
        internal override int AbilityLevel => DHHStatsManager.GetHeadChargeUpgrade(PlayerAvatar.instance.steamID);
        /// <summary>
        /// Seconds of stun added per upgrade level on top of StunHandler's 5 s base.
        /// </summary>
        internal float StunIncrease => 1f;

        internal float ChargeStrengthIncrease => 1f;

        internal float MinLevelHeavyImpact => 2;

        internal float HeavyStunModifier => 0.75f;

        internal float VeryHeavyStunModifier => 0.5f;

        internal float MaxBounceIncrease => 0.5f;

        internal float EnemiesHitIncrease => 0.5f;

        public override void OnAbilityDown()
        {
            DHHInputManager.instance.ChargeWindup();
        }

        public override void OnAbilityHold()
        {
        }

        public override void OnAbilityCancel()
        {
            DHHInputManager.instance.CancelCharge();
        }

        public override void OnAbilityUp()
        {
        }
    }
}
