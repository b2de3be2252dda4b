/*
 * Extension helpers that inspect a special action's effects and work out its displayed range and
 * shape. Proxy overloads look at effects only when the proxy is an actual SpecialAction, and
 * otherwise fall back to false, default or one required target. Range prefers the first
 * OverrideWeaponEffect's weapon values unless the proxy has FeedbackActionRange set, and otherwise
 * reads the proxy's own range and flags.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    public static partial class SpecialActionExtensions
    {
        public static bool HasAttackEffect(this SpecialActionProxy proxy) =>
            proxy is SpecialAction action && action.HasEffect<IAttackEffect>();
        
        public static bool HasAttackEffect(this SpecialAction specialAction) =>
            specialAction.HasEffect<IAttackEffect>();
        
        public static bool HasPathEffect(this SpecialAction specialAction) => 
            specialAction.HasEffect<IPathEffect>();
        
        /// <summary>
        /// Scans Effects in order and returns on the first effect of type T; a null action yields
        /// false.
        /// </summary>
        public static bool HasEffect<T>(this SpecialAction specialAction)
        {
            if (specialAction.IsNull())
                return false;
            
            foreach (var effect in specialAction.Effects)
            {
                if (effect is T)
                    return true;
            }
            
            return false;
        }

        public static bool TryGetFirstEffect<T>(this SpecialActionProxy proxy, out T effect)
        {
            if (proxy is SpecialAction action)
                return action.TryGetFirstEffect(out effect);
            
            effect = default;
            return false;
        }

        /// <summary>
        /// Proxies that aren't a SpecialAction are treated as needing exactly one target.
        /// </summary>
        public static int RequiredTargetsCount(this SpecialActionProxy proxy) =>
            proxy is SpecialAction action ? action.RequiredTargets : 1;

        public static Vector2Int Range(this SpecialActionUiContext context, Characteristic min, Characteristic max,
            List<Ability> circle, List<Ability> overObstacle, out bool crossShape, out bool circleShape, out bool over)
            => (context?.SA).Range(min, max, circle, overObstacle, out crossShape, out circleShape, out over);

        public static Vector2Int Range(this SpecialActionProxy proxy, Characteristic min, Characteristic max,
            List<Ability> circle, List<Ability> overObstacle)
            => proxy.Range(min, max, circle, overObstacle, out _, out _, out _);
        
        public static Vector2Int Range(this SpecialActionProxy proxy, Characteristic min, Characteristic max,
            List<Ability> circle, List<Ability> overObstacle, out bool crossShape, out bool circleShape, out bool over)
        {
            // A null proxy yields a zero range, crossShape true, and the other flags false.
            if (proxy.IsNull())
            {
                crossShape = true;
                circleShape = false;
                over = false;
                return Vector2Int.zero;
            }

            var range = Vector2Int.zero;

            if (!proxy.FeedbackActionRange)
            {
                if (proxy is SpecialAction specialAction && specialAction.TryGetFirstEffect(out OverrideWeaponEffect effect))
                {
                    // The weapon's min and max characteristics become range x and y. Cross shape
                    // needs y above 1 and no circle ability; e.g. y = 3 without a circle ability
                    // gives crossShape true.
                    range.x = effect.GetWeaponValue(min);
                    range.y = effect.GetWeaponValue(max);
                    circleShape = effect.HasAnyAbility(circle);
                    crossShape = range.y > 1 && !circleShape;

                    over = effect.HasAnyAbility(overObstacle);
                    return range;
                }
            }

            range = proxy.Range;
            
            // With y of 1 or less, the range is neither cross nor circle. E.g. range (1,3) with
            // CrossShape false gives circleShape true. Over needs y above 2 and no altitude check.
            crossShape = range.y > 1 && proxy.CrossShape;
            circleShape = range.y > 1 && !crossShape;
            
            over = range.y > 2 && !proxy.CheckAltitude;
            
            return range;
        }
    }
}
