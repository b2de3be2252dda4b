// Stand-in for the studio's toolkit UI texts (Rentetor.Tools.RentetorText, Rentetor.Tools.Formattor,
// Rentetor.Tools.Localization): nothing is drawn; a text keeps the string it shows, a localized
// variable the style it is given. The range formattor writes a range as the game shows it.
using UnityEngine;

namespace Rentetor.Tools
{
    public class RentetorText : MonoBehaviour
    {
        public string Text { get; private set; }

        public void SetText(string text) => Text = text;
    }

    public static class RentetorTextExtensions
    {
        public static void SafeSetText(this RentetorText text, string value)
        {
            if (text.IsNotNull()) text.SetText(value);
        }
    }
}

namespace Rentetor.Tools.Formattor
{
    /// <summary>Writes a range (x the minimum, y the maximum): "min-max", or one number when both are the same.</summary>
    public class RangeFormattor : ScriptableObject
    {
        [SerializeField] private string _rangeFormat = "{0}-{1}";
        [SerializeField] private string _singleFormat = "{0}";

        public string Format(Vector2Int range)
            => range.x == range.y ? string.Format(_singleFormat, range.x) : string.Format(_rangeFormat, range.x, range.y);
    }
}

namespace Rentetor.Tools.Localization
{
    /// <summary>A variable of a localized string: the text style the string shows it in.</summary>
    public class LocalizeStringVariable : ScriptableObject
    {
        public string Style { get; private set; }

        public void SetStyle(string style) => Style = style;
    }
}
