/*
 * Holds one slot machine theme's settings as a Unity component: identity, symbols, audio, bets,
 * tuning flags, display options, tutorial data, paytable pages, and bonus and FX prefabs. Because
 * the class uses field opt-in JSON mode, only fields tagged JsonSerialize are written to or read
 * from JSON. All other fields live only on the Unity object. Two properties expose a theme config:
 * one returns this component and the other returns null.
 */
using System;
using UnityEngine;

/// <summary>
/// In FieldOptIn mode, any field without JsonSerialize is skipped by JsonFx, for example
/// _unlockText, the audio clips and the FX prefabs.
/// </summary>
[JsonFx.Json.JsonSerializationMode(JsonFx.Json.JsonSerializationModes.FieldOptIn)]
public class SlotMachineThemeConfig : MonoBehaviour
{
	[JsonFx.Json.JsonSerialize]
	public string _name;

	[JsonFx.Json.JsonSerialize]
	public string _id;

	[JsonFx.Json.JsonSerialize]
	public SlotReelModel.ReelConfigId _reelConfigId;

	[Multiline]
	public string _unlockText;

	public ThemeSelectorTags.TagType _tagType;
	public GameObject _themeSpecificUIObjectPrefab;
	public GameObject _customMechanicsContainer;

	[Header("Symbols")]
	public Symbol[] _symbols;

	[Header("Audio")]
	public FCMusicClip _music;
	public FCSoundClip _reelStart;
	public FCSoundClip _reelStop;
	public FCSoundClip _suspenseSound;
	
	[System.Serializable]
	public class NewConfig
	{
		public Sprite _reelBg;
	}

	public NewConfig _config;

	[Header("Bets")]
	[JsonFx.Json.JsonSerialize]
	public float[] _betAmounts = null;

	[Header("Tuning")]
	[JsonFx.Json.JsonSerialize]
	public bool _useSlotDesignerTuning = false;
	[JsonFx.Json.JsonSerialize]
	public TextAsset _tuningConfig;
	[JsonFx.Json.JsonSerialize]
	public bool _use1024Paylines = false;
	[JsonFx.Json.JsonSerialize]
	public bool _useTallSymbols = false;
	[JsonFx.Json.JsonSerialize]
	public bool _variableHeightTallSymbols = false;

	[Header("Experience")]
	public bool _useCustomExperienceFromBet = false;
	public double _customExperienceFromBet = 0.8;

	#region Option Overrides

	[Header("Options")]
	[JsonFx.Json.JsonSerialize]
	public bool _show5InARowAnimation = true;

	public bool _showRegularMessages = true;
	public bool _playCoinHitSound = true;
	public bool _playExperienceSound = true;

	public int _paylineNumPulses = 2;
	public float _customReelPadding = 11f;

	public Vector3 _phoneScale = Vector3.one;
	public Vector3 _tabletScale = Vector3.one;

	/// <summary>
	/// Channels are given as 0–255 values divided by 255, so red is 154/255 ≈ 0.604 and green is
	/// 99/255 ≈ 0.388, with no blue and full alpha, giving a dark amber.
	/// </summary>
	public Color _tournamentSideBarTextColor = new Color(154f / 255f, 99f / 255f, 0.0f, 1.0f);

	[JsonFx.Json.JsonSerialize]
	public float _bigWinWager = 4;
	#endregion

	#region Tutorial
	[Header("Tutorial")]
	[JsonFx.Json.JsonSerialize]
	public SymbolValue[] _helpScreenSymbols;
	public int[] _helpScreenReels;
	#endregion

	[Header("Pay table")]
	public Paytable.CustomPageInfo[] _paytablePages;

	[Header("Bonus Game")]
	public SlotMachineBonusGameType _bonusGameType;
	public GameObject _genericMiniGamePrefab;
	public BigWinTextSkin _customBigWinSkin;

	// Tuning
	[JsonFx.Json.JsonSerialize]
	public int _tallSymbolHeight = 3;
	[JsonFx.Json.JsonSerialize]
	public int _scatterWinCount = 3;
	[JsonFx.Json.JsonSerialize]
	public int _scatterWinCountFreeSpins = 3;
	public float _paylineAnimationTime;
	public bool _useCustomReelPadding;

	public bool _useCustomIconsSize;
	public Vector2 _customIconSize;
	public bool _useInnerShadow;

	public bool _scaleSymbolsBasedOnDistance;


	[Header("FX")]
	public GameObject _fxPaylinePrefab;
	public GameObject _fxExpandPrefab;
	public GameObject _fxBonusSymbolPrefab;
	public FrameAnimation _fxSymbolFramePrefab;
	public FrameAnimation _fxTallSymbolFramePrefab;

	public ForcedWinOverride[] _forcedWinOverrides;

	/// <summary>
	/// HideInInspector keeps these arrays out of the inspector, but JsonSerialize still includes
	/// them in JSON output.
	/// </summary>
	[HideInInspector]
	[JsonFx.Json.JsonSerialize]
	public string[] _customMechanicsSerialized;

	[HideInInspector]
	[JsonFx.Json.JsonSerialize]
	public string[] _customMechanicsTypes;

	public SymbolValue _cometSymbol = SymbolValue.Hi_Bonus;

	/// <summary>
	/// Returns this same component, so reading the property gives the fields declared above.
	/// </summary>
	public SlotMachineThemeConfig _themeConfig
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// Returns null every time, whatever values this component holds.
	/// </summary>
	public SlotMachineThemeConfig _themeConfigNew
	{
		get
		{
			return null;
		}
	}
}
