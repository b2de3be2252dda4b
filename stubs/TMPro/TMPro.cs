// Stand-in for TextMesh Pro (TMPro): texts and their style sheets. Nothing is drawn; a text keeps
// the string and the style it is given, and a style sheet finds its styles by name.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_Style
    {
        public TMP_Style(string name) => this.name = name;

        public string name { get; }
    }

    public class TMP_StyleSheet : ScriptableObject
    {
        [SerializeField] private List<TMP_Style> _styles = new List<TMP_Style>();

        public TMP_Style GetStyle(string name) => _styles.Find(style => style.name == name);
    }

    public static class TMP_Settings
    {
        public static TMP_StyleSheet defaultStyleSheet { get; set; }
    }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_Style textStyle { get; set; }
        public TMP_StyleSheet styleSheet { get; set; }
    }
}
