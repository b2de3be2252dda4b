namespace Rentetor.MetalSlug.TacticMap
{
    public static class CharacterPartyExtensions
    {
        /// <summary>
        /// Brings a dead unit back: it belongs to the party and stands on the map again, with at
        /// least 1 HP. With revertDeath its death is undone altogether: it is back at full health.
        /// </summary>
        public static void ReviveCharacter(this CharacterParty party, CharacterInstance unit, TacticMapGraph tacticMap, bool revertDeath)
        {
            party.Add(unit);
            tacticMap.AddCharacter(unit, unit.CurrentNode);
            unit.SetHP(revertDeath ? unit.MaxHP : UnityEngine.Mathf.Max(1, unit.HP));
        }
    }
}
