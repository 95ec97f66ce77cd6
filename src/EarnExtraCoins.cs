/*
 * Instantiates each child dialog prefab under _childParent, stacked 250 units apart (index 2 sits
 * at y 500). Each child's _parent is set to this window, and the children's buttons stay disabled
 * until AfterShow turns them on.
 */
using System.Collections.Generic;
using FC;
using UnityEngine;

public class EarnExtraCoins : FullScreenWindow
{
	public ChildDialog[] _childPrefabs;
	private List<ChildDialog> _children = new List<ChildDialog>();
	public Transform _childParent;

	public override void Awake()
	{
		base.Awake();
		for (int i = 0; i < _childPrefabs.Length; i++)
		{
			ChildDialog childPrefab = _childPrefabs[i];
			ChildDialog child = GameObject.Instantiate(childPrefab);
			_children.Add(child);
			child._parent = this;
			child.transform.parent = _childParent;
			child.transform.localPosition = new Vector3(0, i * 250, 0);
			child.SetButtonStatus(false);
		}
	}

	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	protected override void AfterShow()
	{
		base.AfterShow();
		foreach (ChildDialog child in _children)
		{
			child.SetButtonStatus(true);
		}
	}
}
