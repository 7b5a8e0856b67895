// Stands in for TextMesh Pro (TMPro): a text component that keeps its values, and a sprite asset
// that finds sprites by name.
using System.Collections.Generic;

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public int maxVisibleCharacters = 99999;
    }

    public class TMP_SpriteAsset : UnityEngine.ScriptableObject
    {
        public List<string> spriteNames = new List<string>();
        public int GetSpriteIndexFromName(string name) => spriteNames.IndexOf(name);
    }
}
