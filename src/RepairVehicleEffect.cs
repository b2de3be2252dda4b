/*
 * Repairs the targeted vehicle's armor by the difference between its current armor and that value
 * after _modifier is applied. UpdateRepair fills a single, lazily created RepairContext. Prepare
 * hands that context to the heal manager, and UpdateEffect refreshes it and notifies both the old
 * and the new target. Run applies the repair only when a vehicle is targeted, and CleanPrepare
 * hands the context back to the heal manager for cleanup.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Heal;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "RepairVehicleEffect", menuName = "MetalSlug/SpecialActions/Effects/RepairVehicleEffect")]
    class RepairVehicleEffect : SpecialActionEffect
    {
        [SerializeField] private HealManager _healManager;
        
        [SerializeField] protected ModifierImplementation _modifier;
        [SerializeField, ContextualizedText] private string _description;

        private RepairContext _repair;
        /// <summary>
        /// Created on first access and reused afterwards, so every step works on the same context.
        /// </summary>
        private RepairContext Repair => _repair ?? (_repair = new RepairContext());

        public override EffectDescription GetDescription()
        {
            // The [MODIFIER] placeholder in the description becomes the modifier's text.
            return new EffectDescription(_description.Replace("[MODIFIER]", _modifier.ToString()));
        }

        public override IEnumerator Prepare(SAContext context)
        {
            _healManager.PrepareRepair(UpdateRepair(context));
            return base.Prepare(context);
        }

        public override void UpdateEffect(SAContext context)
        {
            // Captured before UpdateRepair overwrites the shared context's target.
            var current = Repair.Target;
            var repair = UpdateRepair(context);
            current?.CallUpdateCallback();

            // The new target is notified separately only when it changed, so a single target is
            // not called back twice.
            if (current != repair.Target)
            {
                repair.Target?.CallUpdateCallback();
            }

            base.UpdateEffect(context);
        }
        
        public override IEnumerator Run(SAContext context)
        {
            if (context.vehicleTarget == null)
            {
                return CoroutineHelper.NoWait;
            }
            
            _healManager.ApplyRepair(Repair);
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator Clean(SAContext context)
        {
            return CoroutineHelper.NoWait;
        }

        public override IEnumerator CleanPrepare(SAContext context)
        {
            _healManager.CleanRepair(Repair);
            return base.CleanPrepare(context);
        }

        RepairContext UpdateRepair(SAContext context)
        {
            var vehicle = context.vehicleTarget;
            var repair = Repair;

            // With no vehicle, the context is reset to empty.
            if (!vehicle)
            {
                repair.Reset();
                return repair;
            }

            var max = vehicle.CurrentArmor;
            max = _modifier.GetModifiedValue(max);

            // For example, current armor of 40 and a modifier giving 60 yields a repair of 20. A
            // modifier that lowers the value gives a negative amount.
            var value = max - vehicle.CurrentArmor;
            repair.Reset(vehicle, value);

            return repair;
        }
    }
}
