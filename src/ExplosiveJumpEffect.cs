/*
 * Jumps the user from its node to the target node, setting off one attack at the take-off node and
 * another at the landing node. UpdateEffect previews the path and both attacks, keeping a unit
 * simulation on the landing node alive in Simulation until CleanBeforeUpdate or CleanPrepare
 * releases it. Run chains the move, the jump coroutines and both attacks. JumpToTarget drives
 * GoToTarget, which stores the EndJump routine in a shared wrapper that Run later awaits.
 * Post-processing of the path and of the merged attacks runs only after both attacks finish.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu( fileName= "ExplosiveJumpEffect", menuName= "MetalSlug/SpecialActions/Effects/ExplosiveJumpEffect" )]
	class ExplosiveJumpEffect : SpecialActionEffect, IPathEffect, IAttackEffect
	{
		[SerializeField, ContextualizedText]
		string _description = "Jumps to the target node";
		
		[Header("Anims")]
		[SerializeField]
		string _beginAnim = "exploJumpBegin";

		[SerializeField]
		string _loopAnim = "exploJumpLoop";
		
		[SerializeField]
		string _endAnim = "exploJumpEnd";

		[SerializeField]
		float _jumpSpeed = 5f;

		[SerializeField]
		int _framesBeforeLerp = 5;

		/// <summary>
		/// Distance short of the landing point where the flight lerp stops; EndJump covers the
		/// rest.
		/// </summary>
		[SerializeField]
		float _endAnimDistance = 1f;
		
		[SerializeField]
		AudioPlayer _audioPlayer;

		[SerializeField]
		AudioEvent _sfxBegin;
		
		[SerializeField]
		AudioEvent _sfxEnd;
		
		[SerializeField]
		FxHandle _explosion;
		
		[SerializeField]
		FxAnimationEffect.Config _fxConfig;

		[SerializeField]
		AttackFactory _attackFactory;
		
		[SerializeField]
		AttackManager _attackManager;

		[SerializeField]
		AttackPostProcess _attackPostProcess;
		
		[Header("Attacks")]
		[SerializeField]
		int _framesBeforeAttack1 = 5;
		
		[SerializeField]
		int _framesBeforeAttack2 = 5;
		
		[Header("Path")]
		[SerializeField]
		PathPostProcess _pathPostProcess;

		PathContext RunPath
		{
			get;
			set;
		}
		
		SimulateUnitNodeScope Simulation
		{
			get;
			set;
		}

		public override EffectDescription GetDescription()
		{
			return new EffectDescription( _description );
		}

		public override void UpdateEffect( SAContext context )
		{
			using(PathContext path = PoolPath( context ))
			{
				using(PoolableList<AttackContext>.Pool( out List<AttackContext> allAttacks ))
				{
					context.PreviewPath( path );
					
					// Built before the landing simulation below is set up, so the take-off blast
					// is computed at the user's origin.
					AttackContext attack1 = _attackFactory.CreateSpecialActionAttack( context.tacticMap, context.user, context.Origin, context.Origin );
					
					// Because this SA is focused around activating mines, we need to simulate the character on the target
					Simulation = SimulateUnitNodeScope.Pool( context.user, path.Target );
					// The scope is stored rather than disposed here, so the unit stays simulated
					// on the target after this method returns; ClearSimulation disposes it.
					AttackContext attack2 = _attackFactory.CreateSpecialActionAttack( context.tacticMap, context.user, path.Target, path.Target );
					
					allAttacks.AddNotNullNoDuplicate( attack1 );
					allAttacks.AddNotNullNoDuplicate( attack2 );

					using(attack1)
					using(attack2)
					using(AttackContext merge = allAttacks.PoolMerge())
					{
						// The merged attack is shown at the pivot of the last attack added. That
						// is attack2, the landing blast, whenever both attacks are non-null.
						if(!allAttacks.IsNullOrEmpty())
						{
							context.ShowAttack( allAttacks.Last()?.Pivot, merge );
						}
					}
				}
			}
		}

		public override void CleanBeforeUpdate( SAContext context )
		{
			ClearSimulation();
		}

		public override IEnumerator Run( SAContext context )
		{
			using(PathContext path = PoolPath( context ))
			using(PoolableWrapper<WaitForRentetorCoroutine> endAnim = PoolableWrapper<WaitForRentetorCoroutine>.Pool())
			using(PoolableList<AttackContext>.Pool( out List<AttackContext> attacks ))
			{
				context.AddMove( path );
				
				// Perform the attacks, their chosen orientations and everything
				ComputeAttacks( context, out AttackContext attack1, out AttackContext attack2 );
				
				// Do the jump process
				WaitForRentetorCoroutine jumpAnim = CoroutineHelper.StartCoroutine( JumpToTarget( context, endAnim ) );
					
				// attack1 starts this many frames into the jump, while JumpToTarget keeps running
				// in parallel.
				if(_framesBeforeAttack1 > 0)
					yield return Tick.WaitForFrames( _framesBeforeAttack1 );
				
				CoroutineHelper.StartCoroutine( FxAnimationEffect.Play( _explosion, _fxConfig, context, context.Origin ) );
				WaitForRentetorCoroutine playA1 = CoroutineHelper.StartCoroutine( _attackManager.SafeAttack( attack1 ) );
				
				// Wait for the jump to complete to play the second attack animation
				yield return jumpAnim;
				
				// By this point jumpAnim has completed. GoToTarget sets endAnim.value before it
				// returns inside JumpToTarget, so the wrapper awaited below is already filled.
				if(_framesBeforeAttack2 > 0)
					yield return Tick.WaitForFrames( _framesBeforeAttack2 );
				
				CoroutineHelper.StartCoroutine( FxAnimationEffect.Play( _explosion, _fxConfig, context, context.targetNode ) );
				WaitForRentetorCoroutine playA2 = CoroutineHelper.StartCoroutine( _attackManager.SafeAttack( attack2 ) );
				
				// Wait for the attack animation to be done to properly clean the unit
				yield return endAnim.value;
				
				// Wait for both attacks to be done to do the post process
				yield return playA1;
				yield return playA2;
				
				// Path post-processing waits for both attacks. The two attacks are then merged for
				// a single attack post-process, and the using blocks dispose attack1, attack2 and
				// the merge.
				yield return _pathPostProcess.SafePostProcess( path );
				
				attacks.Add( attack1 );
				attacks.Add( attack2 );
				
				using(attack1)
				using(attack2)
				using(AttackContext merge = attacks.PoolMerge())
				{
					yield return _attackPostProcess.SafePostProcess( merge );
				}
			}
		}

		public override IEnumerator Clean( SAContext context )
		{
			return CoroutineHelper.NoWait;
		}

		public override IEnumerator CleanPrepare( SAContext context )
		{
			ClearSimulation();
			return base.CleanPrepare( context );
		}

		IEnumerator JumpToTarget( SAContext context, PoolableWrapper<WaitForRentetorCoroutine> endAnim )
		{
			// Facing for the take-off animation, taken from the user's current node toward the
			// target.
			EDirection direction = context.user.CurrentNode.DirectionToNotAligned( context.targetNode );
			
			WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine( context.user.PlayAnimThenLoop( _beginAnim, _loopAnim, direction ) );
			_audioPlayer.SafePlay( _sfxBegin );
			
			if(_framesBeforeLerp > 0)
				yield return Tick.WaitForFrames( _framesBeforeLerp );
			
			yield return GoToTarget( context, endAnim );
			yield return anim;
		}
		
		IEnumerator GoToTarget( SAContext context, PoolableWrapper<WaitForRentetorCoroutine> endAnim )
		{
			Node targetNode = GetTarget( context );
			
			Vector3 origin = context.Origin.ElevatedPosition;
			Vector3 target = targetNode.ElevatedPosition;
			float maxDistance = Vector3.Distance( origin, target );
			
			// For example, a 10-unit jump at a _jumpSpeed of 5 gives a duration of 2; a speed of
			// zero or less falls back to 1.
			float duration = _jumpSpeed > 0f ? maxDistance / _jumpSpeed : 1f;
			
			Vector3 direction = ( target - origin ).normalized;
			Vector3 lerpTarget;
			// With _endAnimDistance at 1, the flight stops 1 unit short, at 9 of those 10 units.
			// When the jump is no longer than that margin, the error is logged and the flight
			// lerps to the origin, leaving EndJump to cover the whole distance.
			if(maxDistance <= _endAnimDistance)
			{
				Debug.LogError( name + " _endAnimDistance is larger than actual jump distance", this );
				lerpTarget = origin;
			}
			else
			{
				lerpTarget = target - _endAnimDistance * direction;
			}
			yield return context.user.transform.LerpPosition( duration, lerpTarget );
			// The user is simulated on the target node once the flight lerp ends and before the
			// landing animation starts.
			context.user.SimulateNode( targetNode );
			
			// Started here and not awaited, so Run can pick it up through endAnim and wait for it
			// separately.
			endAnim.value = CoroutineHelper.StartCoroutine( EndJump( context, target ) );
		}
		
		IEnumerator EndJump( SAContext context, Vector3 target )
		{
			float maxDistance = Vector3.Distance( context.user.transform.position, target );

			// Uses the same speed over the leftover distance: 1 unit at speed 5 lasts 0.2.
			float duration = _jumpSpeed > 0f ? maxDistance / _jumpSpeed : 1f;	
				
			WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine( context.user.PlayAnimThenIdle( _endAnim ) );
			_audioPlayer.SafePlay( _sfxEnd );
			yield return context.user.transform.LerpPosition( duration, target );
			yield return anim;
		}
		
		PathContext PoolPath( SAContext context )
		{
			// Builds a two-node path from the user's current node straight to the target; callers
			// dispose it through using.
			PathContext path = StaticPooler<PathContext>.Get();
			
			path.path.Nodes.Add( context.user.CurrentNode );

			Node target = GetTarget( context );
			path.path.Nodes.Add( target );
			
			path.SetOwner( context.user );
			path.SetGraph( context.tacticMap );
			
			return path;
		}
		
		Node GetTarget( SAContext context )
		{
			return context.targetNode;
		}

		void ClearSimulation()
		{
			if(Simulation == null) return;
			
			Simulation.Dispose();
			Simulation = null;
		}

		void ComputeAttacks( SAContext context, out AttackContext attack1, out AttackContext attack2 )
		{
			// Both attacks are made real and free: they are not dummies and cost zero.
			attack1 = _attackFactory.CreateSpecialActionAttack( context.tacticMap, context.user, context.Origin, context.Origin );
			attack1.SetIsDummy( false );
			attack1.SetCost( 0 );
			
			// Unlike in UpdateEffect, the landing simulation lasts only while attack2 is created
			// and is disposed right after.
			using(SimulateUnitNodeScope.Pool( context.user, context.targetNode ))
			{
				attack2 = _attackFactory.CreateSpecialActionAttack( context.tacticMap, context.user, context.targetNode, context.targetNode );
			}
			attack2.SetIsDummy( false );
			attack2.SetCost( 0 );
		}

		/// <summary>
		/// Reports the user as a unit moved by this effect.
		/// </summary>
		public void FillMoved( SAContext context, List<CharacterInstance> targets )
		{
			targets.AddNotNullNoDuplicate( context.user );
		}
	}
}
