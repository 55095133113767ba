/*
 * Represents one ability slot on the HUD. It holds the equipped ability, shows that ability's
 * icon, energy cost and level, and forwards cooldowns to the child AbilityCooldown overlay. In a
 * level or shop, Start registers the slot with DHHAbilityManager under abilitySpotIndex.
 * EquipAbility and RemoveAbility then refresh the slot through UpdateUI, which also plays a
 * spring-scale pulse.
 */
using DeathHeadHopper.Abilities;
using DeathHeadHopper.Managers;
using System;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DeathHeadHopper.UI
{
    public class AbilitySpot : SemiUI
    {
        public int abilitySpotIndex;
        public TextMeshProUGUI noAbility;
        public TextMeshProUGUI energyCost;
        public TextMeshProUGUI level;
        public Image backgroundIcon;
        private AbilityCooldown cooldownUI;
        private Image cooldownIcon;

        private AbilityBase _currentAbility;
        public AbilityBase CurrentAbility { get => _currentAbility; private set => _currentAbility = value; }
        internal float lastUseTime;

        protected void Awake()
        {
            // These references must be cached in Awake because Start's UpdateUI and SetIcon
            // already use cooldownIcon. A slot without an AbilityCooldown child throws here.
            cooldownUI = GetComponentInChildren<AbilityCooldown>();
            cooldownIcon = cooldownUI.GetComponent<Image>();
        }

        public override void Start()
        {
            UpdateUI();
            base.Start();
            uiText = null;
            SetIcon(null);

            // Only levels and the shop register the slot, so in other scenes the manager has no
            // reference to equip into.
            if (SemiFunc.RunIsLevel() || SemiFunc.RunIsShop())
            {
                DHHAbilityManager.instance.SetAbilitySpotAtIndex(this, abilitySpotIndex);
            }

        }

        public void SetIcon(Sprite sprite)
        {
            // The bool cast uses Unity's object check, so a destroyed sprite counts as no sprite.
            // The background and the cooldown overlay get the same sprite, so the fill draws over
            // a matching image.
            if (!(bool)sprite)
            {
                backgroundIcon.enabled = false;
                cooldownIcon.enabled = false;
                noAbility.enabled = true;
                return;
            }
            backgroundIcon.enabled = true;
            backgroundIcon.sprite = sprite;

            cooldownIcon.enabled = true;
            cooldownIcon.sprite = sprite;

            noAbility.enabled = false;
        }

        public void UpdateUI()
        {
            if(CurrentAbility != null)
            {
                SemiUISpringScale(0.5f, 2f, 0.2f);
                SetIcon(CurrentAbility.icon);

                level.enabled = true;
            } 
            else
            {
                SetIcon(null);
                SemiUISpringScale(0.5f, 2f, 0.2f);

                level.enabled = false;
            }
        }

        public void EquipAbility(AbilityBase ability)
        {
            CurrentAbility = ability;
            // This dereferences the ability, so passing null here throws; clearing a slot goes
            // through RemoveAbility instead.
            energyCost.text = CurrentAbility.EnergyCost.ToString();
            UpdateUI();
        }

        public void RemoveAbility()
        {
            CurrentAbility = null;
            energyCost.text = "0";
            UpdateUI();
        }

        public override void Update()
        {
            if(CurrentAbility == null)
            {
                // An empty slot is scooted 20 units down each frame. An equipped slot instead
                // refreshes its level label, for example "LV. 3" for level 3.
                SemiUIScoot(new Vector2(0, -20));
            }
            else
            {
                level.text = string.Format("LV. {0}", CurrentAbility.AbilityLevel);
            }

            base.Update();
        }

        public void SetCooldown(float cooldown)
        {
            cooldownUI.SetCooldown(cooldown);
        }

    }
}
