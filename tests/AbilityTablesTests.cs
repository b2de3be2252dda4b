using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Abilities.Descriptions;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.Tables.Generic;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using Xunit;

namespace Rentetor.MetalSlug.Tests
{
    public class AbilityTablesTests
    {
        /// <summary>
        /// A condition that allows every use and every target, so only its description text affects
        /// the output.
        /// </summary>
        class DescribedCondition : SpecialActionCondition
        {
            public string text;
            public override ConditionDescription GetDescription() => new ConditionDescription { description = text };
            public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit) => true;
            public override bool CanValidate(SAContext context, Node target) => true;
        }

        /// <summary>
        /// An effect whose description is set by the test and may be null. Running and cleaning it
        /// does nothing the assertions depend on.
        /// </summary>
        class DescribedEffect : SpecialActionEffect
        {
            public EffectDescription description;
            public override EffectDescription GetDescription() => description;
            public override IEnumerator Run(SAContext context) => CoroutineHelper.NoWait;
            public override IEnumerator Clean(SAContext context) => CoroutineHelper.NoWait;
        }

        /// <summary>
        /// Builds a table of type T with exactly one entry mapping key to value, by loading it with
        /// its private _entries list already filled.
        /// </summary>
        static T Table<T, TKey, TValue>(TKey key, TValue value) where T : AssetTable<TKey, TValue>
            => Deserializer.Load<T>(("_entries", new List<AssetTable<TKey, TValue>.Entry> { new AssetTable<TKey, TValue>.Entry { key = key, value = value } }));

        /// <summary>
        /// Each call creates a separate effect asset, so two effects may share one description
        /// object and still be distinct effects.
        /// </summary>
        static DescribedEffect Effect(EffectDescription description)
        {
            var effect = ScriptableObject.CreateInstance<DescribedEffect>();
            effect.description = description;
            return effect;
        }

        [Fact]
        public void AbilitySpecialActionsDescriptor_DescribesTheAbilitysActionAndItsCostForTheSelectedUnit()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var ability = Deserializer.Load<Ability>();
            var condition = ScriptableObject.CreateInstance<DescribedCondition>();
            condition.text = "Has ammo";
            var shared = new EffectDescription("Shoots");
            // The same description twice is listed once, a missing one not at all.
            var action = SpecialActionTests.Action(new SpecialActionTargetting[0],
                new SpecialActionEffect[] { Effect(shared), Effect(null), Effect(shared), Effect(new EffectDescription("Heals")) }, condition);
            // The cost of 3 should appear in the short type text as a link to the Adrenaline
            // keyword.
            action.Set("_adrenalineCost", 3);
            var data = Deserializer.Load<UnitsTrackedData>();
            // The descriptor reads the selected unit and the tracked data on each query. That is
            // why a later cost override or a _consumeAllAdrenaline change shows up without
            // building a new descriptor.
            var descriptor = Deserializer.Load<AbilitySpecialActionsDescriptor>(("_table", Table<AbilitySpecialActionsTable, Ability, SpecialActionProxy>(ability, action)),
                ("_selectedUnit", game.SelectedUnit), ("_trackedData", data));

            Assert.True(descriptor.TryGetDescription(ability, out AbilityDescription description));
            // The expected text shows the listing rules. The condition text comes first. Effects
            // follow in action order, the shared description appears once although two effects
            // return it, and the effect with a null description is skipped.
            Assert.Equal("Special Action!\nConditions:\n- Has ammo\nEffects:\n- Shoots\n- Heals", description.Description);
            Assert.True(descriptor.TryGetType(ability, out AbilityType type));
            Assert.Equal(("[SpecialAction]", "<link=\"Adrenaline\">3</link>"), (type.Full, type.Short));

            // The selected unit's overridden cost is the one shown; an action that takes all shows "All".
            data.OverrideSpecialActionCost(game.Flow.SelectSpecialAction(user, action), 1, 1);
            Assert.True(descriptor.TryGetType(ability, out type));
            Assert.Equal("<link=\"Adrenaline\">1</link>", type.Short);
            action.Set("_consumeAllAdrenaline", true);
            Assert.True(descriptor.TryGetType(ability, out type));
            Assert.Equal("<link=\"Adrenaline\">All</link>", type.Short);

            // An ability the table does not know is left to other descriptors.
            var other = Deserializer.Load<Ability>();
            Assert.False(descriptor.TryGetDescription(other, out _));
            Assert.False(descriptor.TryGetType(other, out _));
        }

        [Fact]
        public void AbilityStatsTableSource_WritesTheAbilitysStatsInALocalizedText()
        {
            // _displayName is the word a keyword prints, while name is what a selector matches and
            // the style a value is wrapped in. For example, Damage prints as damage and styles its
            // value as Damage.
            var damage = Deserializer.Load<Characteristic>(("_displayName", "damage"));
            damage.name = "Damage";
            var range = Deserializer.Load<Characteristic>();
            range.name = "Range";
            var stats = Deserializer.Load<Stats>(("_stats", new List<Stats.SStat> { new Stats.SStat { characteristic = damage, value = 5 }, new Stats.SStat { characteristic = range, value = 3 } }));
            var ability = Deserializer.Load<Ability>();
            var source = new AbilityStatsTableSource()
                .Set("_table", Table<AbilityStatsTable, Ability, Stats>(ability, stats))
                .Set("_selector", new LocalizeVariableDescription("stats"))
                .Set("_characteristic", new LocalizeVariableDescription("characteristic"))
                .Set("_characteristics", new SelectorProviderUnique<Characteristic>())
                .Set("_format", new SFormat(true, null));
            var formatter = Smart.CreateFormatter(new ISource[] { source }, new LocalizableFormatter());

            // Each value is written in its characteristic's style; a following keyword names the characteristic.
            Assert.Equal("Deals <style=\"Damage\">5</style> damage up to <style=\"Range\">03</style> tiles.",
                formatter.Format("Deals {0.stats.Damage} {0.stats.Damage.characteristic} up to {0.stats.range:00} tiles.", ability));

            // An ability without stats, or a characteristic its stats lack, resolves nothing.
            Assert.Throws<SmartFormat.Core.Formatting.FormattingException>(() => formatter.Format("{0.stats.Damage}", Deserializer.Load<Ability>()));
            // Speed is never added to the stats list, so it shows a name the ability's stats lack.
            var speed = Deserializer.Load<Characteristic>();
            speed.name = "Speed";
            Assert.Throws<SmartFormat.Core.Formatting.FormattingException>(() => formatter.Format("{0.stats.Speed}", ability));
        }

        [Fact]
        public void IsAttackAndIsPathBoolTargets_FollowTheSelectedActionUntilDestroyed()
        {
            var game = new Game();
            var user = game.Unit("Marco", 0, 0);
            var selected = game.SelectedContext;
            // The engine wakes the scripts once their loaded object is active.
            var go = new GameObject("Hud");
            // The object is deactivated first because AddComponent on an active object wakes the
            // script at once, before the chained Set calls have given it _context and _target.
            // Activating it afterwards runs Awake with the fields in place.
            go.SetActive(false);
            var isAttack = go.AddComponent<BoolTarget>();
            var isPath = go.AddComponent<BoolTarget>();
            var attackScript = go.AddComponent<IsAttackSpecialActionBoolTarget>().Set("_context", selected).Set("_target", isAttack);
            go.AddComponent<IsPathSpecialActionBoolTarget>().Set("_context", selected).Set("_target", isPath);
            go.SetActive(true);

            // The values follow the action the player picks, right at the pick, and are false once it has run.
            SAContext Pick(SpecialActionProxy action) => game.Flow.SelectSpecialAction(user, action);
            var empty = new SpecialActionTargetting[0];
            // AttackEffect makes the action an attack. TeleportUserEffect, used next, makes it a
            // path action. Each pick replaces the values of the previous one.
            var attack = SpecialActionTests.Action(empty, new SpecialActionEffect[] { Deserializer.Load<AttackEffect>() });
            Pick(attack);
            Assert.Equal((true, false), (isAttack.Value, isPath.Value));
            Pick(SpecialActionTests.Action(empty, new SpecialActionEffect[] { Deserializer.Load<TeleportUserEffect>() }));
            Assert.Equal((false, true), (isAttack.Value, isPath.Value));
            // An action marked as an attack is one whatever its effects.
            var context = Pick(SpecialActionTests.Action(empty, new SpecialActionEffect[0]).Set("_isAttack", true));
            Assert.Equal((true, false), (isAttack.Value, isPath.Value));
            // Running the action through the player loop until it ends is what resets both values
            // to false.
            PlayerLoop.Run(game.Flow.PerformSpecialAction(context));
            Assert.Equal((false, false), (isAttack.Value, isPath.Value));

            // Once destroyed, a script no longer follows the context.
            Object.Destroy(attackScript);
            // Both values were already false after the run, and the destroyed script no longer
            // follows. Picking the attack again therefore leaves isAttack false instead of turning
            // it true.
            Pick(attack);
            Assert.Equal((false, false), (isAttack.Value, isPath.Value));
            // Destroying the HUD takes it and its scripts out of the live objects the player loop
            // updates. Later ticks in other tests then do not reach them.
            Object.Destroy(go);
        }
    }
}
