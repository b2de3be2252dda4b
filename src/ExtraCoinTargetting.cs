/*
 * Measures distance from the character held by _target when that reference resolves to a
 * character, and otherwise uses DistanceTargetting's origin; every other check is inherited
 * unchanged.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "ExtraCoinTargetting", menuName = "MetalSlug/SpecialActions/Targetting/ExtraCoinTargetting")]
	class ExtraCoinTargetting : DistanceTargetting
	{
		[SerializeField] CharacterInstanceReference _target;
		
		protected override Node GetOrigin(SAContext context)
		{
			var character = _target.SafeGetObject();
			if (character.IsNotNull())
				return character.CurrentNode;
			
			return base.GetOrigin(context);
		}
	}
}
