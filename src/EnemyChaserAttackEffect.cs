/*
 * Plays an attack that sends a projectile at each queued target. Prepare starts the begin
 * animation and sound. PrepareAttack builds the target queue from the shared _overrideAoeNodes
 * list, and BeforeRun plays one loop animation and projectile per queued target before the hit
 * effects. Every clean-up path empties that list, so targets from one use do not carry into the
 * next.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu( fileName= "EnemyChaserAttackEffect", menuName= "MetalSlug/SpecialActions/Effects/EnemyChaserAttackEffect" )]
	class EnemyChaserAttackEffect : AttackEffect
	{
		[Header("Anims")]
		[SerializeField]
		string _beginAnim = "enemyChaserBegin";

		[SerializeField]
		string _loopAnim = "enemyChaserLoop";
		
		[SerializeField]
		string _endAnim = "enemyChaserEnd";

		[SerializeField]
		NodeListValue _overrideAoeNodes;

		[SerializeField]
		AudioPlayer _audioPlayer;

		[SerializeField]
		AudioEvent _sfxBegin;
		
		[SerializeField]
		AudioEvent _sfxLoop;

		[SerializeField]
		AudioEvent _sfxEnd;

		[Header("FXs")]
		[SerializeField]
		FxAnimationEffect.Config _fxConfig;
		
		[SerializeField]
		FxAnimationEffect.Config _fxOnTargetConfig;
		
		[SerializeField]
		List<FxHandle> _projectileFxs;
		
		[SerializeField]
		List<FxHandle> _hitFxs;

		public override IEnumerator Prepare( SAContext context )
		{
			_audioPlayer.SafePlay( _sfxBegin );
			return context.user.PlayAnim( _beginAnim );
		}

		protected override void PrepareAttack( SAContext context, Node origin, Node target )
		{
			// The queue is filled from the nodes already in the override list. The chosen target
			// node is then added only when it is a valid target and not already present, so
			// picking it twice does not duplicate it.
			context.FillTargetsInQueue( _overrideAoeNodes.GetValue );
			if(context.validTargets.Contains( context.targetNode ))
				_overrideAoeNodes.GetValue.AddNotNullNoDuplicate( context.targetNode );
		}

		public override IEnumerator Clean( SAContext context )
		{
			_overrideAoeNodes.Clear();
			return base.Clean( context );
		}

		public override void CleanBeforeUpdate( SAContext context )
		{
			_overrideAoeNodes.Clear();
			base.CleanBeforeUpdate( context );
		}

		public override IEnumerator CleanPrepare( SAContext context )
		{
			_overrideAoeNodes.Clear();
			yield return base.CleanPrepare( context );
			// Because this method contains yield, the Clear above also waits until the routine is
			// iterated. If the action ends without running, the end sound and animation close the
			// begin animation that Prepare started.
			if(!context.hasBeenRun)
			{
				_audioPlayer.SafePlay( _sfxEnd );
				yield return context.user.PlayAnimThenIdle( _endAnim );
			}
		}

		protected override IEnumerator BeforeRun( SAContext context )
		{
			using(PoolableList<WaitForRentetorCoroutine>.Pool( out List<WaitForRentetorCoroutine> fxs ))
			{
				// Each queued target gets a projectile effect, chosen with GetModulo on the index
				// and started without waiting. The loop animation is awaited, so with three
				// targets it plays three times in a row.
				for(var i = 0; i < context.QueueCount; i++)
				{
					CoroutineHelper.StartAndAddRoutine( FxAnimationEffect.Play( _projectileFxs.GetModulo( i ), _fxConfig, context ), fxs );
					_audioPlayer.SafePlay( _sfxLoop );
					yield return context.user.PlayAnim( _loopAnim, EDirection.None, null, false );
				}

				yield return context.user.PlayAnimThenIdle( _endAnim );
				yield return CoroutineHelper.WaitForRoutines( fxs );
				fxs.Clear();
				// Hit effects start only after every projectile routine has finished and the list
				// has been cleared to collect the new routines.
				for(var i = 0; i < context.QueueCount; i++)
				{
					FxHandle fx = _hitFxs.GetModulo( i );
					Node target = context.GetQueuedTarget( i );
					CoroutineHelper.StartAndAddRoutine( FxAnimationEffect.Play( fx, _fxOnTargetConfig, context, target ), fxs );
				}
			}
		}

		protected override IEnumerator CustomPostProcessAttack( SAContext context, AttackContext attack )
		{
			_overrideAoeNodes.Clear();
			return base.CustomPostProcessAttack( context, attack );
		}
	}
}
