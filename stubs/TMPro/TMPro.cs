// Stand-in for TextMeshPro's text types: keeps text state plainly and counts shown characters so the game's scripts can run.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public struct TMP_CharacterInfo
    {
        public char character;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public class TMP_Text : MonoBehaviour
    {
        private TMP_FontAsset fontAsset;
        [NonSerialized] private TMP_TextInfo info = new TMP_TextInfo();

        public string text { get; set; } = "";
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get; set; } = 99999;
        public bool raycastTarget { get; set; } = true;
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public Color color { get; set; } = Color.white;
        public TMP_FontAsset font { get => fontAsset != null ? fontAsset : TMP_Settings.defaultFontAsset; set => fontAsset = value; }

        /// <summary>Layout as of the last ForceMeshUpdate.</summary>
        public TMP_TextInfo textInfo => info ??= new TMP_TextInfo();

        /// <summary>Lists the shown characters of text; with richText on, tags are left out.</summary>
        public void ForceMeshUpdate()
        {
            string source = text ?? "";
            var shown = new List<TMP_CharacterInfo>(source.Length);
            for (int i = 0; i < source.Length; i++)
            {
                if (richText && source[i] == '<')
                {
                    int end = TagEnd(source, i);
                    if (end > i) { i = end; continue; }
                }
                shown.Add(new TMP_CharacterInfo { character = source[i] });
            }
            textInfo.characterInfo = shown.ToArray();
            textInfo.characterCount = shown.Count;
        }

        // A tag runs from '<' to the next '>' with no '<' between and starts with a letter, '/' or '#'.
        private static int TagEnd(string s, int open)
        {
            if (open + 1 >= s.Length) return -1;
            char first = s[open + 1];
            if (!char.IsLetter(first) && first != '/' && first != '#') return -1;
            for (int j = open + 1; j < s.Length; j++)
            {
                if (s[j] == '>') return j;
                if (s[j] == '<') return -1;
            }
            return -1;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value { get; set; }
    }

    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>Every character the font holds (set by the host).</summary>
        public string characters = "";

        /// <summary>True when the font holds every character of text; the missing ones are listed.</summary>
        public bool HasCharacters(string text, out uint[] missingCharacters, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            var missing = new List<uint>();
            string held = characters ?? "";
            foreach (Rune rune in (text ?? "").EnumerateRunes())
                if (!held.Contains(rune.ToString()) && !missing.Contains((uint)rune.Value))
                    missing.Add((uint)rune.Value);
            missingCharacters = missing.ToArray();
            return text != null && missing.Count == 0;
        }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }
}
