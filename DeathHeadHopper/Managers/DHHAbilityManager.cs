/*
 * Maps the three inventory keys to three ability slots and routes down, hold and up presses to the
 * ability equipped in each slot, but only while the local death head is active. Slots arrive one
 * at a time through SetAbilitySpotAtIndex, and only when all three are filled does spotsFetched
 * turn on and equipping begin. EquipAbilities runs at that point and again whenever the stats
 * manager signals a local upgrade; it equips or removes the charge ability from the shared static
 * list that the asset manager fills. The manager tracks which slot is held down and which ability
 * is in progress. It cancels the in-progress ability when the head goes inactive, another slot is
 * pressed, or jump, interact or crouch-toggle is pressed, and clears it when the ability reports
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeathHeadHopper.Abilities;
using DeathHeadHopper.Abilities.Charge;
using DeathHeadHopper.Helpers;
using DeathHeadHopper.UI;
using UnityEngine;
using Logger = DeathHeadHopper.Logger;

namespace DeathHeadHopper.Managers;

public class DHHAbilityManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    internal static DHHAbilityManager instance { get; private set; }

    internal const int abilitySlots = 3;
    internal bool spotsFetched = false;

    private readonly AbilitySpot[] abilitySpots = new AbilitySpot[abilitySlots];

    /// <summary>
    /// Filled by DHHAssetManager.LoadAbilities and static, so it is shared across instances of this
    /// component.
    /// </summary>
    internal static List<AbilityBase> abilities = [];

    /// <summary>
    /// First throws if no ChargeAbility is in the list.
    /// </summary>
    internal static ChargeAbility ChargeAbility => (ChargeAbility)abilities.First(x => x is ChargeAbility);
    
    /// <summary>
    /// currentAbilitySpotDown is the slot whose key is physically held, and it blocks other slots
    /// until released. currentAbilitySpot is the slot whose ability is still in progress and may
    /// need cancelling.
    /// </summary>
    private AbilitySpot currentAbilitySpotDown;
    private AbilitySpot currentAbilitySpot;
    
    private Dictionary<InputKey, int> inputKeyToAbilitySpot = new Dictionary<InputKey, int>
    {
        { InputKey.INVENTORY1, 0 },
        { InputKey.INVENTORY2, 1 },
        { InputKey.INVENTORY3, 2 }
    };
    
    protected void Awake()
    {
        instance = this;
    }

    protected void Start()
    {
        // Upgrade listener is from the STAT MANAGER
        DHHStatsManager.instance.m_LocalPlayerUpgrade.AddListener(EquipAbilities);
    }

    protected void Update()
    {
        // When the slots are not ready or the head is inactive, any running ability is cancelled
        // once, a held slot is let go and all input is skipped.
        if (!spotsFetched || !DHHFunc.LocalDeathHeadActive())
        {
            if (currentAbilitySpot is not null)
            {
                currentAbilitySpot.CurrentAbility?.OnAbilityCancel();
                currentAbilitySpot = null;
            }
            currentAbilitySpotDown = null;
            return;
        }
        
        foreach (InputKey inputKey in inputKeyToAbilitySpot.Keys)
        {
            AbilitySpot abilitySpot = abilitySpots[inputKeyToAbilitySpot[inputKey]];
            
            // Only one slot can be pressed at a time. A down press is ignored while any slot is
            // held, and hold and up only count for the slot that went down.
            if (SemiFunc.InputDown(inputKey) && currentAbilitySpotDown is null)
            { HandleInputDown(abilitySpot); }
            else if (SemiFunc.InputHold(inputKey) && currentAbilitySpotDown == abilitySpot)
            { HandleInputHold(abilitySpot); }
            else if (SemiFunc.InputUp(inputKey) && currentAbilitySpotDown == abilitySpot)
            { HandleInputUp(abilitySpot); }
        }

        if (currentAbilitySpot is not null)
        {
            if (SemiFunc.InputDown(InputKey.JUMP) || SemiFunc.InputDown(InputKey.INTERACT) ||
                SemiFunc.InputDown(InputKey.CROUCH_TOGGLE))
            {
                currentAbilitySpot.CurrentAbility?.OnAbilityCancel();
                currentAbilitySpot = null;
            }
        }
    }

    internal void EquipAbilities()
    {
        if (!spotsFetched)
        { return; }
        
        // Any charge upgrade level above zero equips charge, and zero or less removes it. Both
        // calls do nothing when charge is already in that state.
        int chargeUpgrade = DHHStatsManager.GetHeadChargeUpgrade(PlayerAvatar.instance.steamID);
        if (chargeUpgrade > 0)
        {
            EquipAbility(ChargeAbility);
            return;
        }
        
        RemoveAbility(ChargeAbility);
    }

    public void EquipAbility(AbilityBase ability)
    {
        // An ability already in a slot is not added again, which also keeps its used-listener from
        // being registered twice.
        bool hasAbility = abilitySpots.Any(x => x.CurrentAbility == ability);
        if (hasAbility)
        {
            Logger.LogDebug($"Ability {ability.AbilityName} already equipped");
            return;
        }

        // The ability goes into the first empty slot in order. If all three are full, it is not
        // equipped and nothing is logged.
        foreach (AbilitySpot abilitySpot in abilitySpots)
        {
            if (abilitySpot.CurrentAbility == null)
            {
                Logger.LogDebug($"Equipping {ability.AbilityName} to spot {Array.IndexOf(abilitySpots, abilitySpot) + 1}");
                abilitySpot.EquipAbility(ability);
                ability.m_AbilityUsedLocal.AddListener(OnAbilityUsed);
                return;
            }
        }
    }

    public void RemoveAbility(AbilityBase ability)
    {
        AbilitySpot abilitySpot = abilitySpots.FirstOrDefault(x => x.CurrentAbility == ability);
        if (abilitySpot != null)
        {
            Logger.LogDebug($"Removing {ability.AbilityName} from spot {Array.IndexOf(abilitySpots, abilitySpot) + 1}");
            abilitySpot.RemoveAbility();
            ability.m_AbilityUsedLocal.RemoveListener(OnAbilityUsed);
        }
    }
    
    internal bool HasEquippedAbility()
    {
        if (!spotsFetched)
        { return false; }
        
        foreach (AbilitySpot abilitySpot in abilitySpots)
        {
            if (abilitySpot?.CurrentAbility != null)
            { return true; }
        }

        return false;
    }

    internal void SetAbilitySpotAtIndex(AbilitySpot spot, int index)
    {
        // Slots registered outside a level or the shop are ignored.
        if (!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop())
        { return; }

        abilitySpots[index] = spot;
        // For example, after spots 0 and 2 arrive the count is 2 and nothing happens. The third
        // call sets spotsFetched and equips abilities at once.
        int fetchedCount = abilitySpots.Count(a => a != null);
        if (fetchedCount != abilitySlots)
        { return; }

        spotsFetched = true;
        EquipAbilities();
        return;
    }
    
    private void HandleInputDown(AbilitySpot abilitySpot)
    {
        if (abilitySpot.CurrentAbility != null)
        {
            abilitySpot.CurrentAbility.OnAbilityDown();
            currentAbilitySpotDown = abilitySpot;
            // Pressing a different slot cancels the ability still in progress in the previous one.
            if (currentAbilitySpot != null && currentAbilitySpot != abilitySpot)
            {
                currentAbilitySpot.CurrentAbility?.OnAbilityCancel();
            }
            currentAbilitySpot = abilitySpot;
        }
    }

    private void HandleInputHold(AbilitySpot abilitySpot)
    {
        if (abilitySpot.CurrentAbility != null)
        {
            abilitySpot.CurrentAbility.OnAbilityHold();
        }
    }

    private void HandleInputUp(AbilitySpot abilitySpot)
    {
        // lastUseTime is stamped on release even for an empty slot, and the held-slot lock is
        // always cleared.
        abilitySpot.lastUseTime = Time.time;
        if (abilitySpot.CurrentAbility != null)
        { 
            abilitySpot.CurrentAbility.OnAbilityUp();
        }
        currentAbilitySpotDown = null;
    }

    /// <summary>
    /// Runs from each equipped ability's m_AbilityUsedLocal event. The cooldown is applied only
    /// when a local death head controller exists. The in-progress slot is cleared either way, so a
    /// later jump or interact press does not cancel an ability that has already finished.
    /// </summary>
    private void OnAbilityUsed(AbilityBase ability)
    {
        DeathHead.DeathHeadController localDeathHeadController = DHHFunc.GetLocalDeathHeadController();
        if (localDeathHeadController != null)
        {
            AbilitySpot abilitySpot = GetAbilitySpot(ability);
            abilitySpot?.SetCooldown(ability.Cooldown);
        }
        currentAbilitySpot = null;
    }

    private AbilitySpot GetAbilitySpot(AbilityBase ability)
    {
        foreach (AbilitySpot abilitySpot in abilitySpots)
        {
            if (abilitySpot.CurrentAbility == ability)
            {
                return abilitySpot;
            }
        }
        return null;
    }
}
