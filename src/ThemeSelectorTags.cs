/*
 * Defines the tag kinds a theme can show in the selector, plus a serializable record that pairs
 * each kind with its ribbon, text and sprite art, label text and prefab.
 */
using System;
using UnityEngine;

public class ThemeSelectorTags
{
    public enum TagType
    {
        None,
        New,
        BonusXp,
        LimitedTime,
        Paylines1024,
        ProgressiveBonus,
        NeedsMoreKeys,
        ComingSoon
    }

    [Serializable]
    public class ThemeSelectorTagArt
    {
        public TagType _tagType;
        public tk2dSprite _ribbon;
        public tk2dSprite _textSprite;
        public Sprite _sprite;
        public Sprite _background;
        public string _text;
        public Transform _tagPrefab;
    }
        
}
