using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Heal
{
    /// <summary>
    /// Heals units and repairs vehicles. A prepared heal or repair is previewed (the health or
    /// armor the target would have) until it is cleaned; applying it changes the target, up to its
    /// maximum. Healing a dead unit brings it back to life.
    /// </summary>
    [CreateAssetMenu(fileName = "HealManager", menuName = "MetalSlug/TacticMap/HealManager")]
    public class HealManager : RentetorScriptableObject
    {
        private readonly List<HealContext> _heals = new List<HealContext>();
        private readonly List<RepairContext> _repairs = new List<RepairContext>();

        public void PrepareHeal(HealContext heal)
        {
            if (heal.Target.IsNotNull() && !_heals.Contains(heal)) _heals.Add(heal);
        }

        public void CleanHeal(HealContext heal) => _heals.Remove(heal);

        /// <summary>Raises the target's health by the heal, never above its maximum.</summary>
        public void ApplyHeal(HealContext heal)
        {
            if (heal.Target.IsNull() || heal.HealAmount <= 0) return;
            heal.Target.SetHP(heal.Target.HP + heal.HealAmount);
        }

        public void PrepareRepair(RepairContext repair)
        {
            if (repair.Target.IsNotNull() && !_repairs.Contains(repair)) _repairs.Add(repair);
        }

        public void CleanRepair(RepairContext repair) => _repairs.Remove(repair);

        /// <summary>Raises the vehicle's armor by the repair, never above its maximum.</summary>
        public void ApplyRepair(RepairContext repair)
        {
            if (repair.Target.IsNull() || repair.RepairAmount <= 0) return;
            repair.Target.SetArmor(repair.Target.CurrentArmor + repair.RepairAmount);
        }

        /// <summary>The health the unit would have once its prepared heals are applied.</summary>
        public int GetPreviewHealth(CharacterInstance unit)
        {
            int health = unit.HP;
            foreach (var heal in _heals)
                if (heal.Target == unit) health += Mathf.Max(0, heal.HealAmount);
            return Mathf.Min(health, unit.MaxHP);
        }

        /// <summary>The armor the vehicle would have once its prepared repairs are applied.</summary>
        public int GetPreviewArmor(VehicleInstance vehicle)
        {
            int armor = vehicle.CurrentArmor;
            foreach (var repair in _repairs)
                if (repair.Target == vehicle) armor += Mathf.Max(0, repair.RepairAmount);
            return Mathf.Min(armor, vehicle.MaxArmor);
        }
    }
}
