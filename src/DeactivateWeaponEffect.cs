/*
 * Removes the weapon in a named slot from the user when the action runs; it has no preview and no
 * clean step.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "DeactivateWeaponEffect", menuName = "MetalSlug/SpecialActions/Effects/DeactivateWeaponEffect")]
	internal class DeactivateWeaponEffect : SpecialActionEffect
	{
		[SerializeField]
		private string _weaponToGiveToAssist = null;

		public override EffectDescription GetDescription() => new("Deactivate a weapon.");

		public override void UpdateEffect(SAContext context) { }

		public override IEnumerator Run(SAContext context)
		{
			// A null or empty slot name skips the lookup, and if the user has no weapon in that
			// slot, nothing happens.
			if (!_weaponToGiveToAssist.IsNullOrEmpty() &&
				context.user.TryGetWeaponOnSlot(_weaponToGiveToAssist, out WeaponInstance weapon))
			{
				weapon.Remove();
			}
			yield break;
		}

		public override IEnumerator Clean(SAContext context) => null;
	}
}
