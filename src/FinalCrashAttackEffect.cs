/*
 * Runs extra effects after an attack hits enough units.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu( fileName= "FinalCrashAttackEffect", menuName= "MetalSlug/SpecialActions/Effects/FinalCrashAttackEffect" )]
	class FinalCrashAttackEffect : AttackEffect
	{
		[Space( 10 )]
		[Header("Final Crash")]

		[SerializeField]
		int _minimumUnitsHitForBonus = 3;

		[SerializeField]
		List<SpecialActionEffect> _bonusEffects;

		protected override IEnumerator CustomPostProcessAttack( SAContext context, AttackContext attack )
		{
			// With the threshold at 3, an attack that hits two units grants nothing. One that hits
			// three or more runs each bonus effect one after another, in list order.
			if(attack.CountTargetsHit() < _minimumUnitsHitForBonus) yield break;
			
			foreach(SpecialActionEffect bonusEffect in _bonusEffects)
			{
				yield return bonusEffect.Run( context );
			}
		}
	}
}
