/*
 * Grants extra actions to the user when the special action starts from inside an Electric Mine's
 * area. The mine check happens in Prepare and is stored in IsInAOE. Run consults that flag before
 * applying the bonus, and CleanPrepare clears it, so the three calls share the flag and must run
 * in that order.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu( fileName= "EnergizeEffect", menuName= "MetalSlug/SpecialActions/Effects/EnergizeEffect" )]
	class EnergizeEffect : SpecialActionEffect
	{
		[SerializeField]
		int _bonusActionPoints = 1;
		
		[SerializeField, ContextualizedText]
		string _description = "If the Special Action is used from an Electric Mine's AOE, grants [BONUS] additional actions";
		
		[SerializeField]
		AoeComputer _aoeComputer;
		
		[SerializeField]
		ApplyBonusAction _applyBonusAction;

		bool IsInAOE
		{
			get;
			set;
		}
		
		public override EffectDescription GetDescription()
		{
			// A _bonusActionPoints of 1 yields "grants 1 additional actions".
			return new EffectDescription( _description.Replace( "[BONUS]", _bonusActionPoints.ToCulture() ) );
		}

		public override IEnumerator Prepare( SAContext context )
		{
			IsInAOE = false;
			using(context.tacticMap.PoolPropModules( out List<ElectricMine> allMines ))
			{
				foreach(LandMine landMine in allMines)
				{
					// The first mine whose area holds the origin ends the search. The using blocks
					// dispose the pooled lists on that early return as well.
					using(landMine.PoolAoeNodes( context.tacticMap, _aoeComputer, out List<Node> mineAoe ))
					{
						if(mineAoe.Contains( context.Origin ))
						{
							IsInAOE = true;
							// No need to check the others
							return base.Prepare( context );
						}
					}
				}
			}
			
			return base.Prepare( context );
		}

		public override IEnumerator Run( SAContext context )
		{
			// False when Prepare found no mine or CleanPrepare has already run; in either case
			// nothing is granted.
			if(IsInAOE)
			{
				return _applyBonusAction.AddBonusAction( context.user, _bonusActionPoints, context.ability );
			}
			return CoroutineHelper.NoWait;
		}

		public override IEnumerator Clean( SAContext context )
		{
			return CoroutineHelper.NoWait;
		}

		public override IEnumerator CleanPrepare( SAContext context )
		{
			IsInAOE = false;
			return base.CleanPrepare( context );
		}
	}
}
