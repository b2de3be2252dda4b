// The narration bubble itself is drawn only: here it shows nothing and finishes at once, whether
// or not it blocks the flow; the line said is kept.
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Narration
{
    /// <summary>Who says a line and whether the flow waits for it.</summary>
    public class CharacterNarrationContext
    {
        public CharacterInstance speaker;
        public bool blockFlow;
    }

    /// <summary>Lines each kind of unit may say.</summary>
    [CreateAssetMenu(fileName = "CharacterInstanceTextTable", menuName = "MetalSlug/TacticMap/Narration/CharacterInstanceTextTable")]
    public class CharacterInstanceTextTable : RentetorScriptableObject
    {
        [Serializable]
        public struct SLines
        {
            public CharacterSheet sheet;
            public List<string> lines;
        }

        [SerializeField] private List<SLines> _lines = new List<SLines>();

        /// <summary>One of the lines of the unit's sheet, at random.</summary>
        public bool TryGetText(CharacterInstance unit, out string text)
        {
            text = null;
            if (unit == null) return false;
            foreach (var entry in _lines)
            {
                if (entry.sheet != unit.Sheet || entry.lines == null || entry.lines.Count == 0) continue;
                text = entry.lines[UnityEngine.Random.Range(0, entry.lines.Count)];
                return true;
            }
            return false;
        }
    }

    /// <summary>Makes a unit say a line over its head.</summary>
    [CreateAssetMenu(fileName = "CharacterNarrationFactory", menuName = "MetalSlug/TacticMap/Narration/CharacterNarrationFactory")]
    public class CharacterNarrationFactory : RentetorScriptableObject
    {
        /// <summary>The last line said, and by whom.</summary>
        public string LastText { get; private set; }
        public CharacterInstance LastSpeaker { get; private set; }

        public CharacterNarrationContext GetContext() => new CharacterNarrationContext();

        public IEnumerator TriggerText(CharacterNarrationContext context, CharacterInstanceTextTable texts)
        {
            if (context?.speaker == null || texts == null || !texts.TryGetText(context.speaker, out var text)) yield break;
            LastSpeaker = context.speaker;
            LastText = text;
        }
    }
}
