/*
 * The head charger item: while its battery is active and the local player's death head is in play, it
 * drains its ItemBattery to recharge that head's ability energy, up to EnergyMax.
 */
using DeathHeadHopper.Helpers;
using UnityEngine;

namespace DeathHeadHopper.Items;

public class DHHItemHeadCharger : MonoBehaviour
{
    public float chargeRate = 10f;

    private ItemBattery battery;

    protected void Awake()
    {
        battery = GetComponent<ItemBattery>();
    }

    protected void Update()
    {
        var controller = DHHFunc.GetLocalDeathHeadController();
        if (battery == null || !battery.batteryActive || battery.batteryLife <= 0f || controller == null || controller.abilityEnergyHandler == null)
        { return; }

        var energy = controller.abilityEnergyHandler;
        float amount = Mathf.Min(Mathf.Min(chargeRate * Time.deltaTime, energy.EnergyMax - energy.Energy), battery.batteryLife);
        if (amount <= 0f)
        { return; }

        battery.batteryLife -= amount;
        energy.IncreaseEnergy(amount);
    }
}
