/*
 * Declares one method that takes a special-action context and a character list to fill.
 */
using Rentetor.MetalSlug.TacticMap;
using System.Collections.Generic;

namespace Rentetor.MetalSlug.SpecialActions {
	public interface IPathEffect {
		void FillMoved(SAContext context, List<CharacterInstance> targets);
	}
}
