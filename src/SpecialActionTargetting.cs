/*
 * Abstract base for targetting assets: subclasses decide per node whether it is in range and can
 * be validated, while CanAutoValidate reports whether targetting can finish on its own.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
using Rentetor.Tools.Attributes;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
	public abstract class SpecialActionTargetting : RentetorScriptableObject
	{
		[Header("Autovalidate")]
		[SerializeField] bool _allowAutovalidate;
		[SerializeField, ShowIf("_allowAutovalidate")] int _minimumTargetsInQueueForAutovalidate;
		
		public abstract bool IsInRange(SAContext context, Node target);
		public abstract bool CanValidate(SAContext context, Node target);

		public virtual bool CanAutoValidate(SAContext context)
		{
			// Autovalidation needs the flag and at least the minimum queued count. It then
			// succeeds only when every valid target is already queued; e.g. valid {A,B} with queue
			// {A} leaves B, so it returns false.
			if (!_allowAutovalidate || context.QueueCount < _minimumTargetsInQueueForAutovalidate)
				return false;
			
			using (context.PoolTargetsInQueue(out var queue))
			using (context.validTargets.Pool(out var validLeft))
			{
				validLeft.RemoveRange(queue);
				return validLeft.Count == 0;
			}
		}
	}
}
