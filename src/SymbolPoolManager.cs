using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of the instances of a theme's symbol animations, so reel symbols can swap their art while
/// spinning without instantiating: one pool per prefab, filled for the theme by CreatePools,
/// grown when empty, emptied (instances destroyed) by DestroyPools.
/// </summary>
public static class SymbolPoolManager
{
	private static Transform _root;
	private static Dictionary<SymbolAnimation, Stack<SymbolAnimation>> _free = new Dictionary<SymbolAnimation, Stack<SymbolAnimation>>();
	private static Dictionary<SymbolAnimation, SymbolAnimation> _prefabOf = new Dictionary<SymbolAnimation, SymbolAnimation>();

	/// <summary>
	/// Makes, for every symbol drawn with custom animations, one instance of its reel art per reel.
	/// </summary>
	public static void CreatePools(SlotMachineThemeConfig theme)
	{
		DestroyPools();
		_root = new GameObject("symbol pools").transform;
		foreach (Symbol symbol in theme._symbols)
		{
			if (!symbol._useCustomAnimationForSprite)
			{
				continue;
			}
			SymbolAnimation prefab = symbol._symbolStatic != null ? symbol._symbolStatic : symbol._symbolAnimation;
			if (prefab == null)
			{
				continue;
			}
			for (int i = 0; i < SlotMachineModel.REELS_POOL_SIZE; i++)
			{
				ReturnToPool(Create(prefab));
			}
		}
	}

	/// <summary>
	/// An instance of the prefab, from its pool or new.
	/// </summary>
	public static SymbolAnimation Get(SymbolAnimation prefab)
	{
		Stack<SymbolAnimation> free;
		while (_free.TryGetValue(prefab, out free) && free.Count > 0)
		{
			SymbolAnimation pooled = free.Pop();
			if (pooled != null)
			{
				pooled.gameObject.SetActive(true);
				return pooled;
			}
		}
		return Create(prefab);
	}

	public static void ReturnToPool(SymbolAnimation instance)
	{
		SymbolAnimation prefab;
		if (instance == null || !_prefabOf.TryGetValue(instance, out prefab))
		{
			if (instance != null)
			{
				Object.Destroy(instance.gameObject);
			}
			return;
		}
		instance.gameObject.SetActive(false);
		instance.transform.SetParent(_root, false);
		Stack<SymbolAnimation> free;
		if (!_free.TryGetValue(prefab, out free))
		{
			free = new Stack<SymbolAnimation>();
			_free[prefab] = free;
		}
		free.Push(instance);
	}

	/// <summary>
	/// Destroys every instance made, pooled or in use.
	/// </summary>
	public static void DestroyPools()
	{
		foreach (SymbolAnimation instance in _prefabOf.Keys)
		{
			if (instance != null)
			{
				Object.Destroy(instance.gameObject);
			}
		}
		_prefabOf.Clear();
		_free.Clear();
		if (_root != null)
		{
			Object.Destroy(_root.gameObject);
		}
		_root = null;
	}

	private static SymbolAnimation Create(SymbolAnimation prefab)
	{
		if (_root == null)
		{
			_root = new GameObject("symbol pools").transform;
		}
		SymbolAnimation instance = Object.Instantiate(prefab);
		instance.name = prefab.name;
		instance.transform.SetParent(_root, false);
		_prefabOf[instance] = prefab;
		return instance;
	}
}
