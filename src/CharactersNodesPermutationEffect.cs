/*
 * Swaps two characters between two nodes and uses drones to show and perform the swap. The first
 * node is the user's origin or a queued target. The second is a queued target or, before the
 * action has run, the hovered target node. Preparation creates hidden drones and lowers the first
 * one onto the origin, and each targeting update moves the drones and previews both two-node paths
 * through pooled simulations, which are freed before the next update. Run has two drones carry the
 * characters across at the same time, sends the drones away, then records and post-processes each
 * move when a path post-process is set.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	[CreateAssetMenu(fileName = "CharactersNodesPermutationEffect", menuName = "MetalSlug/SpecialActions/Effects/CharactersNodesPermutationEffect")]
	internal class CharactersNodesPermutationEffect : SpecialActionEffect, IPathEffect
	{
		// -- FIELDS ------------------------------
		[SerializeField]              bool           _firstTargetIsSelf;
		/// <summary>
		/// Index passed to GetQueuedTarget; used only when _firstTargetIsSelf is false.
		/// </summary>
		[SerializeField]              int            _firstTargetIndex;
		[SerializeField]              int            _secondTargetIndex;
		[SerializeField, ContextualizedText]  string         _description;
		[SerializeField]              PathPostProcess _pathPostProcess;
		                              /// <summary>
		                              /// Kept on the asset between uses and created lazily; entries
		                              /// that report null are pruned in PrepareDrones.
		                              /// </summary>
		                              List<CharacterInstance>     _drones;
		                              /// <summary>
		                              /// Filled by PreviewPaths and released by CleanBeforeUpdate.
		                              /// </summary>
		                              List<SimulatePathScope>     _simulations;
		
		[Header("Anims and Audio")]
		[SerializeField]              string         _beginAnim = "nudgeBegin";
		[SerializeField]              string         _loopAnim = "nudgeLoop";
		[SerializeField]              string         _endAnim = "nudgeEnd";
		[SerializeField]              AudioPlayer     _audioPlayer;
		[SerializeField]              AudioEvent      _sfxBegin;
		[SerializeField]              AudioEvent      _sfxLoop;
		[SerializeField]              AudioEvent      _sfxEnd;

		[Header("Drone")]
		[SerializeField]              int            _dronesCount = 2;
		[SerializeField]              CharacterInstance _dronePrefab;
		[SerializeField]              string         _dronePrefix = "nudge";
		[SerializeField]              float          _droneVerticalOffset = 10F;
		[SerializeField]              float          _droneVerticalDuration = 0.3F;
		[SerializeField]              AudioEvent      _sfxSpawn;
		[SerializeField]              AudioEvent      _sfxLeave;
		[SerializeField]              string         _droneGrabAnim = "grab";
		[SerializeField]              string         _droneDropAnim = "drop";
		[SerializeField]              float          _droneGrabVerticalOffset = 0.5F;
		[SerializeField]              float          _droneTravelDuration = 0.5F;
		[SerializeField]              AudioEvent      _sfxGrab;
		[SerializeField]              AudioEvent      _sfxDrop;
		// -- PROPERTIES --------------------------
		List<CharacterInstance> Drones => _drones ??= new List<CharacterInstance>(_dronesCount);
		List<SimulatePathScope> Simulations => _simulations ??= new List<SimulatePathScope>(2);
		// -- METHODS -----------------------------
		public void PreviewPositions(SAContext context, Dictionary<CharacterInstance, Node> positions)
		{
			GetTargets(context, out Node firstNode, out CharacterInstance firstCharacter, out Node secondNode, out CharacterInstance secondCharacter);
			// A character not found on its node is left out, and an existing entry for a found
			// character is overwritten with its current node.
			if (firstCharacter.IsNotNull())
				positions[firstCharacter] = firstCharacter.CurrentNode;

			if (secondCharacter.IsNotNull())
				positions[secondCharacter] = secondCharacter.CurrentNode;
		}
		public override IEnumerator Prepare(SAContext context)
		{
			SafePlay(_audioPlayer, _sfxBegin);
			// Drones must exist before RevealDrone indexes them.
			yield return PrepareDrones();
			yield return context.user.PlayAnimThenLoop(_beginAnim, _loopAnim, EDirection.None);

			SafePlay(_audioPlayer, _sfxLoop);
			// Only drone 0 appears here; drone 1 is shown by PreviewDrones once a target is
			// queued.
			yield return RevealDrone(0, context.Origin);
		}
		public override void CleanBeforeUpdate(SAContext context)
		{
			// Without this, each update would add two more simulations on top of the previous
			// ones.
			Simulations.FreeAndClear();
			base.CleanBeforeUpdate(context);
		}
		public override void UpdateEffect(SAContext context)
		{
			PreviewDrones(context);
			PreviewPaths(context);
		}
		public override IEnumerator CleanPrepare(SAContext context)
		{
			// Run already plays the leave and end steps, so here they happen only when the action
			// was not run.
			if (context.hasBeenRun == false)
			{
				SafePlay(_audioPlayer, _sfxEnd);
				yield return SendDronesAway();
				yield return context.user.PlayAnimThenIdle(_endAnim, EDirection.None);
			}
		}

		public override IEnumerator Clean(SAContext context)
		{
			return null;
		}
		public override EffectDescription GetDescription()
		{
			return new EffectDescription(_description);
		}
		public override IEnumerator Run(SAContext context)
		{
			GetTargets(context, out Node firstNode, out CharacterInstance firstCharacter, out Node secondNode, out CharacterInstance secondCharacter);
			if (firstCharacter.IsNull() && secondCharacter.IsNull())
				yield break;

			// The first transfer runs as its own coroutine while the second is awaited inline, so
			// both drones travel together; awaiting sendFirstCharacter afterwards makes sure both
			// have landed. Indices 0 and 1 choose the drone for each character.
			WaitForRentetorCoroutine sendFirstCharacter = CoroutineHelper.StartCoroutine(SendToNode(context, firstCharacter, secondNode, 0));
			yield return SendToNode(context, secondCharacter, firstNode, 1);
			yield return sendFirstCharacter;

			yield return SendDronesAway();
			yield return context.user.PlayAnimThenIdle(_endAnim, EDirection.None);
			// Without a post-process, the moves are neither recorded nor post-processed.
			if (_pathPostProcess.IsNull())
				yield break;

			// Each path goes from a character's old node to the other node: first moves firstNode
			// to secondNode, second moves secondNode to firstNode.
			yield return TryPostProcess(context, firstCharacter, firstNode, secondNode);
			yield return TryPostProcess(context, secondCharacter, secondNode, firstNode);
		}

		void PreviewDrones(SAContext context)
		{
			if (_dronesCount <= 0)
				return;

			// With nothing queued, drone 0 follows the hovered node and drone 1 stays hidden. With
			// at least one queued target, drone 0 stays put and drone 1 follows the hover instead.
			// For example, with _dronesCount 2 and QueueCount 1, drone 1 is moved to targetNode
			// and shown if it was hidden.
			if (context.QueueCount == 0)
			{
				if (context.targetNode != null)
					Drones[0].SetPosition(context.targetNode.ElevatedPosition);
				if (_dronesCount == 2)
					Drones[1].View.Hide();
			}
			else
			{
				if (context.targetNode != null && _dronesCount == 2)
				{
					Drones[1].SetPosition(context.targetNode.ElevatedPosition);
					if (Drones[1].View.Visible == false)
					{
						Drones[1].View.Show();
						Drones[1].PlayIdle();
					}
				}
			}
		}
		IEnumerator PrepareDrones()
		{
			// The loop runs backwards so that RemoveAt does not skip the entry after a removed
			// one.
			for (int d = Drones.Count - 1; d >= 0; --d)
				if (Drones[d].IsNull())
					Drones.RemoveAt(d);

			int droneIndex = 0;
			// Existing drones are reused and only missing slots are instantiated. For example,
			// with one live drone and _dronesCount 2, only index 1 is created.
			while (droneIndex < _dronesCount)
			{
				// If the drone does not exist, create it
				if (droneIndex >= Drones.Count)
				{
					CharacterInstance drone = Instantiate(_dronePrefab);
					Drones.Add(drone);
					drone.View.Hide();
					// Each new drone's setup is awaited before the next one is created.
					yield return drone.View.SetSnake(_dronePrefix);
				}
				droneIndex++;
			}
		}
		IEnumerator RevealDrone(int index, Node target)
		{
			// No drone at this index, as when _dronesCount is 0, means nothing is revealed.
			if (Drones.TryGet(index, out CharacterInstance drone) == false)
				yield break;

			// The drone starts _droneVerticalOffset above the node, for example 10 units, and
			// descends to it over _droneVerticalDuration.
			drone.transform.position = target.ElevatedPosition.AddY(_droneVerticalOffset);
			SafePlay(_audioPlayer, _sfxSpawn, drone.transform);
			drone.PlayIdle();
			drone.View.Show();
			yield return drone.transform.LerpPosition(_droneVerticalDuration, target.ElevatedPosition);
		}
		IEnumerator SendDronesAway()
		{
			// The pooled list is returned when the using block ends, after every send has
			// completed.
			using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> sends))
			{
				SafePlay(_audioPlayer, _sfxLeave);
				foreach (CharacterInstance drone in Drones)
					CoroutineHelper.StartAndAddRoutine(SendDroneAway(drone), sends);

				yield return CoroutineHelper.WaitForRoutines(sends);
			}
		}
		IEnumerator SendDroneAway(CharacterInstance drone)
		{
			// Hidden drones, such as a drone 1 that was never shown, are skipped rather than
			// animated.
			if (drone.IsNull() || drone.View.Visible == false)
				yield break;

			Vector3 targetPosition = drone.transform.position.AddY(_droneVerticalOffset);

			yield return drone.transform.LerpPosition(_droneVerticalDuration, targetPosition);
			drone.View.Hide();
		}

		void PreviewPaths(SAContext context)
		{
			GetTargets(context, out Node firstNode, out CharacterInstance firstCharacter, out Node secondNode, out CharacterInstance secondCharacter);
			// A preview needs two distinct nodes, a second node among the valid targets, and at
			// least one character to move.
			if (firstNode == null || secondNode == null || firstNode == secondNode || context.validTargets.Contains(secondNode) == false || (firstCharacter.IsNull() && secondCharacter.IsNull()))
				return;

			using PoolableList<PathContext> pooledPaths = PoolableList<PathContext>.Pool(out List<PathContext> paths);
			if (firstCharacter.IsNotNull())
			{
				PathContext path = PoolPath(context.tacticMap, firstCharacter, firstNode, secondNode);
				paths.Add(path);

				SimulatePathScope scope = SimulatePathScope.Pool(path);
				Simulations.Add(scope);
			}
			
			if (secondCharacter.IsNotNull())
			{
				PathContext path = PoolPath(context.tacticMap, secondCharacter, secondNode, firstNode);
				paths.Add(path);

				SimulatePathScope scope = SimulatePathScope.Pool(path);
				Simulations.Add(scope);
			}
			// The paths are freed right after the preview; their scopes stay in Simulations until
			// the next CleanBeforeUpdate.
			context.PreviewPaths(paths);
			paths.FreeAndClear();
		}

		void GetTargets(SAContext context, out Node firstNode, out CharacterInstance firstUnit, out Node secondNode, out CharacterInstance secondUnit)
		{
			firstNode = _firstTargetIsSelf ? context.Origin : context.GetQueuedTarget(_firstTargetIndex);
			secondNode = context.GetQueuedTarget(_secondTargetIndex);

			// Before running, a second target that is not queued yet falls back to the hovered
			// node, so the swap can be previewed while hovering.
			if (context.hasBeenRun == false && secondNode == null)
				secondNode = context.targetNode;

			// The return values are ignored; callers test the out characters with IsNull instead.
			context.tacticMap.TryFindCharacterOnNode(firstNode, out firstUnit);
			context.tacticMap.TryFindCharacterOnNode(secondNode, out secondUnit);
		}
		IEnumerator SendToNode(SAContext context, CharacterInstance unit, Node target, int index)
		{
			if (unit.IsNull() || target == null)
				yield break;

			// The move is recorded here only when post-processing will follow, which matches the
			// early exit in Run.
			if (_pathPostProcess.IsNotNull())
				context.AddMove(unit, target);
			// Without a drone at this index, the unit skips the animation and is only reassigned
			// by SetNode below.
			if (Drones.TryGet(index, out CharacterInstance drone))
			{
				SafePlay(_audioPlayer, _sfxGrab);
				yield return drone.PlayAnim(_droneGrabAnim);
				// The unit is frozen while carried and resumed once it reaches the drop height.
				unit.View.Freeze();
				using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> units))
				{
					units.Add(unit);
					units.Add(drone);
					// Both are lifted _droneGrabVerticalOffset above the unit's node in 0.1
					// seconds, then flown together to the same height above the target over
					// _droneTravelDuration.
					Vector3 liftPosition = unit.CurrentNode.ElevatedPosition.AddY(_droneGrabVerticalOffset);
					unit.View.HideShadow(true);
					drone.View.HideShadow(true);

					yield return GoTo(units, liftPosition, 0.1F);

					Vector3 dropPosition = target.ElevatedPosition.AddY(_droneGrabVerticalOffset);
					yield return GoTo(units, dropPosition, _droneTravelDuration);

					// The drop animation plays while the unit settles onto the node, and both are
					// awaited before leaving the block.
					WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(drone.PlayAnimThenIdle(_droneDropAnim));
					unit.View.HideShadow(false);
					unit.View.Resume();
					unit.PlayIdle();

					SafePlay(_audioPlayer, _sfxDrop);
					yield return unit.LerpTo(target, 0.1F);
					yield return anim;
				}

				unit.View.Resume();
			}
			// The logical node changes only after the visual move, and in every case where unit
			// and target are present.
			unit.SetNode(target);
		}
		IEnumerator GoTo(List<CharacterInstance> units, Vector3 target, float duration)
		{
			using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> waits))
			{
				foreach (CharacterInstance unit in units)
					CoroutineHelper.StartAndAddRoutine(unit.transform.LerpPosition(duration, target), waits);

				yield return CoroutineHelper.WaitForRoutines(waits);
			}
		}
		IEnumerator TryPostProcess(SAContext context, CharacterInstance unit, Node from, Node to)
		{
			if (unit.IsNotNull())
			{
				using PathContext path = PoolPath(context.tacticMap, unit, from, to);
				context.AddMove(path);
				yield return _pathPostProcess.SafePostProcess(path);
			}
		}
		PathContext PoolPath(TacticMapGraph graph, CharacterInstance unit, Node from, Node target)
		{
			// The path holds just the two endpoints, with no intermediate nodes.
			PathContext path = StaticPooler<PathContext>.Get();
			path.path.Nodes.Add(from);
			path.path.Nodes.Add(target);

			path.SetOwner(unit);
			path.SetGraph(graph);
			return path;
		}

		/// <summary>
		/// Fills a list with all the uniques source and traget units
		/// </summary>
		/// <param name="targets">The list to fill</param>
		public void FillMoved(SAContext context, List<CharacterInstance> targets)
		{
			// The nodes are discarded; only the characters on them matter here.
			GetTargets(context, out Node _, out CharacterInstance first, out Node _, out CharacterInstance second);
			// When both nodes resolve to the same character, it is added only once.
			targets.AddNotNullNoDuplicate(first);
			targets.AddNotNullNoDuplicate(second);
		}
	}
}
