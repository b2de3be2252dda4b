using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools.Tables.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Abilities
{
    /// <summary>Maps each ability to the special action it gives.</summary>
    [CreateAssetMenu(fileName = "AbilitySpecialActionsTable.table.asset", menuName = "MetalSlug/Abilities/" + nameof(AbilitySpecialActionsTable))]
    public class AbilitySpecialActionsTable : AssetTable<Ability, SpecialActionProxy>
    {
    }
}
