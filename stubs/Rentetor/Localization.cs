// Stand-in for the studio's toolkit (Rentetor.Tools.Localization): what its game objects need to
// show in localized texts: keywords that selectors match, a pick among given objects by name,
// values that write themselves (ILocalizable) and the formatter that lets them.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace Rentetor.Tools.Localization
{
    /// <summary>A value that writes itself in a localized text.</summary>
    public interface ILocalizable
    {
        void WriteLocalization(IFormattingInfo formattingInfo);
    }

    /// <summary>Writes the ILocalizable values of a text; add it to the text formatter.</summary>
    public class LocalizableFormatter : IFormatter
    {
        public bool TryEvaluateFormat(IFormattingInfo formattingInfo)
        {
            if (!(formattingInfo.CurrentValue is ILocalizable localizable)) return false;
            localizable.WriteLocalization(formattingInfo);
            return true;
        }
    }

    /// <summary>A variable's keyword in the texts ("stats" in "{0.stats.Damage}").</summary>
    [Serializable]
    public class LocalizeVariableDescription
    {
        [SerializeField] private string _name;

        public LocalizeVariableDescription(string name) => _name = name;

        /// <summary>Whether the selector is this keyword (case ignored).</summary>
        public bool Match(ISelectorInfo selectorInfo) => string.Equals(selectorInfo.SelectorText, _name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Picks, among the objects a source offers, the one a selector names (case ignored).</summary>
    [Serializable]
    public class SelectorProviderUnique<T> where T : UnityEngine.Object
    {
        public bool TryGetValue(ISelectorInfo selectorInfo, IEnumerable<T> candidates, out T value)
        {
            if (candidates != null)
                foreach (var candidate in candidates)
                    if (candidate != null && string.Equals(candidate.name, selectorInfo.SelectorText, StringComparison.OrdinalIgnoreCase))
                    {
                        value = candidate;
                        return true;
                    }
            value = null;
            return false;
        }
    }
}

namespace Rentetor.Tools
{
    using Rentetor.Tools.Localization;
    using UnityEngine.Localization.SmartFormat.PersistentVariables;

    /// <summary>
    /// Selector values may come wrapped in a variable (IVariable), which the selectors that follow
    /// read through.
    /// </summary>
    public static class LocalizationExtensions
    {
        public static bool TryGetWrappedValue<T>(this ISelectorInfo selectorInfo, out T value)
        {
            bool found = selectorInfo.CurrentValue is T;
            value = found ? (T)selectorInfo.CurrentValue : default;
            return found;
        }

        /// <summary>Sets the selector's result; true, the selector is resolved.</summary>
        public static bool SetWrappedResult(this ISelectorInfo selectorInfo, object result)
        {
            selectorInfo.Result = result;
            return true;
        }

        /// <summary>Writes the value in the placeholder's format ("N2"...), in the current culture.</summary>
        public static void WriteFormat(this IFormattingInfo formattingInfo, object value)
        {
            string format = formattingInfo.FormatText.IsNullOrEmpty() ? null : formattingInfo.FormatText;
            formattingInfo.Write(value is IFormattable formattable ? formattable.ToString(format, CultureInfo.CurrentCulture) : value?.ToString());
        }
    }

    /// <summary>A value wrapped with the style it is written in.</summary>
    internal sealed class FormattedValue : IVariable, ILocalizable
    {
        private readonly object _value;
        private readonly string _style;

        public FormattedValue(object value, string style)
        {
            _value = value;
            _style = style;
        }

        public object GetSourceValue(ISelectorInfo selector) => _value;

        public void WriteLocalization(IFormattingInfo formattingInfo)
        {
            if (!_style.IsNullOrEmpty()) formattingInfo.Write("<style=\"" + _style + "\">");
            if (_value is ILocalizable localizable) localizable.WriteLocalization(formattingInfo);
            else formattingInfo.WriteFormat(_value);
            if (!_style.IsNullOrEmpty()) formattingInfo.Write("</style>");
        }
    }
}
