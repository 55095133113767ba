/*
 * Base asset type for head abilities. Each subclass supplies its name, cooldown, energy cost and
 * level as read-only properties, and reacts to four input callbacks for press, hold, release and
 * cancel. Listeners subscribe to m_AbilityUsedLocal to hear of local use.
 */
using UnityEngine;
using UnityEngine.Events;
using DeathHeadHopper.DeathHead;

namespace DeathHeadHopper.Abilities
{
    /// <summary>
    /// Base class for an ability to be activated by the Death Head.
    /// </summary>
    public abstract class AbilityBase : ScriptableObject
    {
        /// <summary>
        /// Name of the ability.
        /// </summary>
        internal abstract string AbilityName { get; }

        /// <summary>
        /// Icon of the ability.
        /// </summary>
        public Sprite icon;
        /// <summary>
        /// Cooldown of the ability.
        /// </summary>
        internal abstract float Cooldown { get; }
        /// <summary>
        /// Cost of the ability.
        /// </summary>
        internal abstract float EnergyCost { get; }

        /// <summary>
        /// Current upgrade level of the ability; ChargeAbility reads it from the local player's
        /// head charge upgrade.
        /// </summary>
        internal abstract int AbilityLevel { get; }

        /// <summary>
        /// This event will be triggered whenever the ability has been used by the local player.
        /// </summary>
        public UnityEvent<AbilityBase> m_AbilityUsedLocal = new UnityEvent<AbilityBase>();

        /// <summary>
        /// This method gets called when the player presses down on the ability input.
        /// </summary>
        public abstract void OnAbilityDown();
        /// <summary>
        /// This method gets called when the player holds down the ability input.
        /// </summary>
        public abstract void OnAbilityHold();
        /// <summary>
        /// This method gets called when the player releases the ability input.
        /// </summary>
        public abstract void OnAbilityUp();
        /// <summary>
        /// This method gets called when the player cancels the ability.
        /// </summary>
        public abstract void OnAbilityCancel();
    }
}
