using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>A prop a unit can activate (a switch, a console...), a limited number of times.</summary>
    public class Interactible : PropModule
    {
        [SerializeField, Min(1)] private int _maxActivations = 1;
        [SerializeField] private string _activationAnim = "activate";

        private int _activations;

        public int Activations => _activations;
        public bool CanBeActivated => Active && _activations < _maxActivations;
        /// <summary>The unit that activated it last.</summary>
        public CharacterInstance Activator { get; private set; }
        /// <summary>The animation the prop's view was last asked to play (a stand-in: nothing is drawn).</summary>
        public string CurrentAnimation { get; private set; }

        /// <summary>Activates the prop for the context's unit; does nothing once it cannot be activated.</summary>
        public virtual IEnumerator Run(InteractibleContext context)
        {
            if (!CanBeActivated)
                yield break;
            _activations++;
            Activator = context != null ? context.user : null;
            CurrentAnimation = _activationAnim;
        }
    }
}
