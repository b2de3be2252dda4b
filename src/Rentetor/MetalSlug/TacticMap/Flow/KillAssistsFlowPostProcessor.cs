/*
 * Runs at the end of a tactic-map flow and kills or removes assist units whose required partner is
 * gone. It runs three steps one after another, each waiting for the previous to finish. First,
 * Alice dies if Marco is not alive. Next, the bots die if Nadia is not alive. Last, dead assists
 * are cleaned from the player party. All three steps read the same party and the same
 * inspector-set sheets.
 */
using System;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.SpecialActions;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    public class KillAssistsFlowPostProcessor : FlowPostProcessor
    {
        /// <summary>
        /// Always reports that there is work to do. The routine is only created here and runs when
        /// the caller iterates it.
        /// </summary>
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess()
        {
            yield return Alice();
            yield return Bots();
            yield return CleanDeadAssists();
        }

        [SerializeField]
        private TacticMapFlowManager _flow;

        [SerializeField]
        private CharacterParty _playerParty;

        /// <summary>
        /// Alice's sheet is paired with Marco's sheet, the partner she depends on.
        /// </summary>
        [Serializable]
        private struct SAlice
        {
            public CharacterSheet marco;
            public CharacterSheet alice;
        }

        [SerializeField]
        private SAlice _alice;

        private IEnumerator Alice()
        {
            // Alice dies only while she is alive, Marco is not, and her unit is an AliceInstance.
            // The death sequence itself is handed to her owner.
            if (_playerParty.TryGetUnitAlive(_alice.alice, out var alice) && !_playerParty.TryGetUnitAlive(_alice.marco, out _) && alice is AliceInstance aliceInstance)
            {
                yield return aliceInstance.Owner.AliceDeath();
            }
        }

        /// <summary>
        /// The bot sheets are grouped with Nadia's sheet and the gunbot handler, since they all
        /// depend on Nadia being alive.
        /// </summary>
        [Serializable]
        private struct SBots
        {
            public CharacterSheet nadia;
            public List<CharacterSheet> bots;
            public GunbotDestroyedAttackPostProcessor gunbot;
        }

        [SerializeField]
        private SBots _bots;

        private IEnumerator Bots()
        {
            // While Nadia lives, no bot is touched.
            if (_playerParty.TryGetUnitAlive(_bots.nadia, out _))
            {
                yield break;
            }

            // The alive bots are gathered into pooled lists before any removal, and both pools are
            // returned when the routine ends.
            using var botsPool = _playerParty.PoolUnitsAliveWithSheets(_bots.bots, out var bots);
            using var routinesPool = CoroutineHelper.PoolRoutinesContainer(out var killAssistCurrentCoroutines);

            // The gunbot is shut down first, and its routine is awaited before the other bots are
            // handled.
            if (_bots.gunbot.TryDeactivateGunbot(out var gunbotDestroyed))
            {
                yield return gunbotDestroyed;
            }

            // Bots leave the flow one at a time. Each death animation is started without waiting,
            // so the animations overlap, and the loop collects them to be awaited together.
            foreach (var bot in bots)
            {
                yield return _flow.RemovePlayerCharacter(bot);
                CoroutineHelper.StartAndAddRoutine(bot.PlayDeath(bot.CurrentDirection), killAssistCurrentCoroutines);
            }

            yield return CoroutineHelper.WaitForRoutines(killAssistCurrentCoroutines);
        }

        /// <summary>
        /// Walks every configured assist sheet, not just the ones handled above, and removes any
        /// that are dead.
        /// </summary>
        private IEnumerator CleanDeadAssists()
        {
            if (_playerParty.TryGetUnitDead(_alice.alice, out var alice))
            {
                yield return _flow.RemovePlayerCharacter(alice);
            }

            if (_bots.gunbot.TryCleanDeadGunbot(out var gunbotCleaned))
            {
                yield return gunbotCleaned;
            }

            foreach (var bot in _bots.bots)
            {
                if (_playerParty.TryGetUnitDead(bot, out var botInstance))
                {
                    yield return _flow.RemovePlayerCharacter(botInstance);
                }
            }
        }
    }
}
