/*
 * Spawns an assist unit for the user on the targeted node and adds it to the player's side. Run
 * checks that the node is free, starts removing any earlier copy of the same unit, then spawns,
 * reveals and registers the new one, and waits for the removal last. When _replacePreviousUnit is
 * set, the preview shows the earlier copy's one-shot attack, and the run makes that copy play its
 * death before it is removed. The arrival is either a reveal animation or a fall from above the
 * node.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "InvokeAssistEffect", menuName = "MetalSlug/SpecialActions/Effects/InvokeAssistEffect")]
    
    internal class InvokeAssistEffect : SpecialActionEffect
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private TacticMapFactory _factory;


        [SerializeField] private InvokedAssistBonusAbilities _bonuses;
        
        [SerializeField, Header("Assist Config")] 
        private CharacterMissionConfig _config;
        [SerializeField] private bool _lockDirection = false;
        [SerializeField] private bool _replacePreviousUnit = false;
        
        
        [Header("Assist appear")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _sfxAppear;
        [SerializeField] private float _fallLength = 5;
        [SerializeField] private float _fallDuration = 0.3f;
        [SerializeField] private bool _fallOnTarget = false;
        [SerializeField] private string _fallAnim;
        [SerializeField] private string _landingAnim;
        [SerializeField] private string _revealAnim;

        

        
        public override EffectDescription GetDescription()
        {
            return new("Invoke a bot. If Nadia is in an Electric Mine's AOE, she will regain her action point.");
        }
    
        public override void UpdateEffect(SAContext context)
        {
            // The earlier copy is found by its character sheet, and its one-shot attack is built
            // only for display and is disposed at the end of this block.
            if (_replacePreviousUnit && _flow.TacticMap.TryGetCharacterBySheet(_config.character, out var previousUnit))
            {
                using var attack = previousUnit.GetOneShotAttack(context.tacticMap);
                context.ShowAttack(previousUnit.CurrentNode, attack);
            }
            
            base.UpdateEffect(context);
            
        }

        public override IEnumerator Run(SAContext context)
        {
            // An occupied target node ends the action before any sound plays or anything spawns.
            if (!context.tacticMap.IsNodeFree(context.targetNode)) yield break;
          
            _audioPlayer.SafePlay(_sfxAppear);
            // Started before the spawn so the old unit's death plays alongside the new one's
            // arrival; Run waits for it at the very end.
            var killPreviousUnit = TryKillPreviousUnit().StartCoroutine();
            // The wrapper carries the spawned unit through SpawnAssist, Appear and the flow
            // manager, and it goes back to its pool once the unit is registered.
            using (var agent = PoolableWrapper<CharacterInstance>.Pool())
            {
                yield return SpawnAssist(context, agent);
                yield return Appear(context, agent);
                yield return _flow.AddPlayerCharacter(agent.value);
            }

            yield return killPreviousUnit;
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }

        private IEnumerator TryKillPreviousUnit()
        {
            if (_replacePreviousUnit && _flow.TacticMap.TryGetCharacterBySheet(_config.character, out var previousUnit))
            {
                // Revival is forced off so the replaced unit cannot come back after it is removed.
                yield return previousUnit.PlayDeath(previousUnit.CurrentDirection, string.Empty, ECanRevive.ForceNo);
                previousUnit.KillImmediate(true);
            }
        }
        
        private IEnumerator SpawnAssist(SAContext context, PoolableWrapper<CharacterInstance> agent)
        {
            // A pooled copy of the config with the user's bonuses applied, released when this
            // routine ends.
            using var missionConfig = _bonuses.PoolConfig(context.user, _config);
            var target = context.targetNode;
            // The new unit faces along the line from the user's node to the target node.
            var direction = context.user.CurrentNode.DirectionToNotAligned(target);
            yield return _flow.TacticMap.SpawnAssist(_factory, missionConfig, context.targetNode, direction, agent);

            agent.value.EquipWeapon(0);
            yield return agent.value.NewTurn();
            agent.value.LockDirectionForTakeDamage(_lockDirection);
        }

        private IEnumerator Appear(SAContext context, CharacterInstance agent)
        {
            if (_fallOnTarget)
            {
                // Lifts the unit _fallLength units above its spawn point so the fall below can
                // bring it down onto the node.
                agent.transform.Move(_fallLength * Vector3.up);
            }

            agent.View.Show();
            
            var direction = agent.CurrentDirection;
            
            // A reveal animation takes priority over the fall, and with neither the unit simply
            // becomes visible.
            if(_revealAnim.IsNullOrEmpty() == false)
            {
                yield return agent.View.PlayAnimRoutine(_revealAnim, direction);
            }
            else if (_fallOnTarget)
            {
                agent.View.PlayLoop(_fallAnim, direction);
                yield return agent.LerpTo(context.targetNode, _fallDuration);
                
                yield return agent.View.PlayAnimRoutine(_landingAnim, direction, null, true);
                agent.View.PlayLoop("idle", direction);
            }
        }
    }
}
