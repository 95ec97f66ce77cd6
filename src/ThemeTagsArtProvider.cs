using UnityEngine;

/// <summary>
/// Holds the art of the lobby tile tags (new, hot, coming soon...), one entry per tag type.
/// </summary>
public class ThemeTagsArtProvider : MonoBehaviour
{
    public static ThemeTagsArtProvider instance;

    public ThemeSelectorTags.ThemeSelectorTagArt[] _tags = new ThemeSelectorTags.ThemeSelectorTagArt[0];

    void Awake()
    {
        instance = this;
    }

    /// <summary>The art of the tag type, or null.</summary>
    public ThemeSelectorTags.ThemeSelectorTagArt GetTag(ThemeSelectorTags.TagType tag)
    {
        for (int i = 0; i < _tags.Length; i++)
        {
            if (_tags[i] != null && _tags[i]._tagType == tag)
                return _tags[i];
        }
        return null;
    }
}
