// Stand-in for the engine's localization package (UnityEngine.Localization.SmartFormat): its
// extension interfaces, handed on to the SmartFormat package, which parses the text, runs the
// selectors through the sources in turn and writes the result. A value that is a variable
// (IVariable) is read through it by the selectors that follow.
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Real = SmartFormat.Core.Extensions;

namespace UnityEngine.Localization.SmartFormat.Core.Extensions
{
    /// <summary>Resolves one selector of a placeholder ("{0.stats.Damage}" has three).</summary>
    public interface ISource
    {
        bool TryEvaluateSelector(ISelectorInfo selectorInfo);
    }

    public interface ISelectorInfo
    {
        string SelectorText { get; }
        /// <summary>The value the previous selector gave (read through it when it is a variable).</summary>
        object CurrentValue { get; }
        object Result { get; set; }
    }

    /// <summary>Writes one value of the text.</summary>
    public interface IFormatter
    {
        bool TryEvaluateFormat(IFormattingInfo formattingInfo);
    }

    public interface IFormattingInfo
    {
        object CurrentValue { get; }
        /// <summary>The placeholder's format ("N2" in "{0:N2}"), empty when none.</summary>
        string FormatText { get; }
        void Write(string text);
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    /// <summary>A value that stands for another one when selectors read it.</summary>
    public interface IVariable
    {
        object GetSourceValue(ISelectorInfo selector);
    }
}

namespace UnityEngine.Localization.SmartFormat
{
    /// <summary>The text formatter: SmartFormat's default one, with these sources and formatters first.</summary>
    public static class Smart
    {
        public static global::SmartFormat.SmartFormatter CreateFormatter(ISource[] sources, params IFormatter[] formatters)
        {
            var formatter = global::SmartFormat.Smart.CreateDefaultSmartFormat();
            for (int i = 0; i < sources.Length; i++) formatter.InsertExtension(i, new SourceAdapter(sources[i]));
            for (int i = 0; i < formatters.Length; i++) formatter.InsertExtension(i, new FormatterAdapter(formatters[i]));
            return formatter;
        }

        sealed class SourceAdapter : Real.ISource
        {
            readonly ISource _source;
            public SourceAdapter(ISource source) => _source = source;
            public bool TryEvaluateSelector(Real.ISelectorInfo selectorInfo) => _source.TryEvaluateSelector(new SelectorInfo(selectorInfo));
        }

        sealed class SelectorInfo : ISelectorInfo
        {
            readonly Real.ISelectorInfo _info;
            public SelectorInfo(Real.ISelectorInfo info) => _info = info;
            public string SelectorText => _info.SelectorText;
            public object CurrentValue => _info.CurrentValue is IVariable variable ? variable.GetSourceValue(this) : _info.CurrentValue;
            public object Result { get => _info.Result; set => _info.Result = value; }
        }

        sealed class FormatterAdapter : Real.IFormatter
        {
            readonly IFormatter _formatter;
            public FormatterAdapter(IFormatter formatter) => _formatter = formatter;
            public string Name { get; set; } = string.Empty;
            public bool CanAutoDetect { get; set; } = true;
            public bool TryEvaluateFormat(Real.IFormattingInfo formattingInfo) => _formatter.TryEvaluateFormat(new FormattingInfo(formattingInfo));
        }

        sealed class FormattingInfo : IFormattingInfo
        {
            readonly Real.IFormattingInfo _info;
            public FormattingInfo(Real.IFormattingInfo info) => _info = info;
            public object CurrentValue => _info.CurrentValue;
            public string FormatText => _info.Format?.GetLiteralText() ?? string.Empty;
            public void Write(string text) => _info.Write(text ?? string.Empty);
        }
    }
}
