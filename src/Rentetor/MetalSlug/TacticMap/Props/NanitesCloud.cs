using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A cloud of nanites over a node, which lasts a number of turns.</summary>
    public class NanitesCloud : PropModule
    {
        private NanitesCloudInstance _instance;
        private int _durationInTurns;

        /// <summary>The cloud's view.</summary>
        public NanitesCloudInstance Instance => _instance ??= gameObject.GetComponent<NanitesCloudInstance>() ?? gameObject.AddComponent<NanitesCloudInstance>();
        public int DurationInTurns => _durationInTurns;
        public override bool BlocksNode => false;

        public void SetDuration(int durationInTurns) => _durationInTurns = durationInTurns;

        /// <summary>A turn has passed: the cloud has one turn less, and leaves the map when it has none left.</summary>
        public void NewTurn()
        {
            _durationInTurns--;
            if (_durationInTurns <= 0 && Active) Prop.TacticMap.DeactivateProp(Prop);
        }
    }
}
