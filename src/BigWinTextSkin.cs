/*
 * Holds the visual settings for a win banner and picks the ranged label that covers a winWager
 * value, from either the normal list or the free-spins list. Each label covers the half-open range
 * [_begin, _end), and -1 leaves that side open.
 */
using UnityEngine;

public class BigWinTextSkin : MonoBehaviour
{
	[System.Serializable]
	public class RangedLabel
	{
		[System.Serializable]
		public class DecorationSettings
		{
			public Transform _transform;
			public bool _visible = true;
		}
		
		public Transform _instantiatedObjectPrefab;
		public tk2dSprite _label;
		public Transform _labelTransform;
		public int _begin = -1;
		public int _end = -1;
		public Vector2 _bannerPosition = new Vector2(0.5f, 0.5f);
	}
	public tk2dSprite _bg;
	public RangedLabel[] _labels;
	public RangedLabel[] _freeSpinsLabels;
	public RangedLabel _specificLabel;
	public bool _useFader;

	public RangedLabel GetRangedLabel( double winWager )
	{
		return GetRangedLabelFromLabels(winWager, _labels);
	}
	public RangedLabel GetRangedFreeSpinsLabel( double winWager )
	{
		return GetRangedLabelFromLabels(winWager, _freeSpinsLabels);
	}

	/// <summary>
	/// Returns the first label in array order whose range contains winWager, so overlapping ranges
	/// resolve to the earlier entry, and returns null when none match. Example: _begin 5 and _end
	/// 10 accept 5 and 9.99 but not 10.
	/// </summary>
	RangedLabel GetRangedLabelFromLabels( double winWager, RangedLabel[] labels )
	{
		foreach( RangedLabel label in labels )
		{
			bool condition1 = false;
			if( label._begin == -1 )
				condition1 = true;
			else if( winWager >= label._begin )
				condition1 = true;
			bool condition2 = false;
			if( condition1 )
			{
				if( label._end == -1 )
					condition2 = true;
				else if( winWager < label._end )
					condition2 = true;
			}
			if( condition1 && condition2 )
				return label;
		}
		return null;
	}
}
