// Stand-in for the studio's toolkit (Rentetor.Tools): text formats for names shown in
// descriptions. The game's version styles the text (a text style is drawing only); this one
// writes the name, wrapped in the format's style tag when the format asks for it.
using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>How a name is written: wrapped in a style (by its name) or plain.</summary>
    [Serializable]
    public struct SFormat
    {
        [SerializeField] private bool _useStyle;
        [SerializeField] private string _style;

        public SFormat(bool useStyle, string style)
        {
            _useStyle = useStyle;
            _style = style;
        }

        public string Apply(string text) => _useStyle && !string.IsNullOrEmpty(_style) ? "<style=\"" + _style + "\">" + text + "</style>" : text;

        /// <summary>
        /// The value for a localized text, written in this format's style; a format that uses a
        /// style but names none takes the key's (a characteristic's) name.
        /// </summary>
        public object WrappValue(object value, UnityEngine.Object key)
            => new FormattedValue(value, !_useStyle ? null : !string.IsNullOrEmpty(_style) ? _style : key != null ? key.name : null);
    }

    /// <summary>Writes an object (an ability, a characteristic, a sheet...) by its name in a format.</summary>
    [CreateAssetMenu(fileName = "Formatter", menuName = "Rentetor/Formatter")]
    public class Formatter : RentetorScriptableObject
    {
        public string Format(object value, SFormat format) => format.Apply(value.IsNull() ? string.Empty : value.ToString());
    }
}

namespace Rentetor.Tools
{
    /// <summary>Marks an asset type the editor loads at start; nothing reads it here.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SafeInitializeOnLoadAttribute : Attribute { }
}
