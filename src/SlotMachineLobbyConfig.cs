using System;

/// <summary>
/// A theme's entry in the lobby (GameSettings._themes): its id, whether its slot machine is
/// downloaded rather than loaded from Resources, and the tag shown on its tile.
/// </summary>
[Serializable]
public class SlotMachineLobbyConfig
{
	public string _id;
	public bool _Download;
	public ThemeSelectorTags.TagType _tagType;
}
