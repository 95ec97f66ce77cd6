// Stand-in for the NGUI-style UICenterOnChild of the tiled lobby, headless: it sits on the content
// that holds the pages (children placed side by side along x), centres one of them by moving the
// content at once, and tells its listeners.
using System;
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	/// <summary>Called with the page just centred.</summary>
	public Action<GameObject> onCenter;
	/// <summary>Called when a centring move has finished.</summary>
	public Action onFinished;

	/// <summary>The page centred last, or null before the first centring.</summary>
	public GameObject centeredObject { get; private set; }
	/// <summary>The index of the selected page (set by the lobby, stepped by next/prev).</summary>
	public int selected { get; private set; }

	public void SetSelected(int index)
	{
		selected = index;
	}

	/// <summary>Moves the content so that target (one of its children) sits at its origin.</summary>
	public void CenterOn(Transform target, bool instant)
	{
		Vector3 p = transform.localPosition;
		p.x = -target.localPosition.x;
		transform.localPosition = p;
		centeredObject = target.gameObject;
		if (onCenter != null)
			onCenter(centeredObject);
		if (onFinished != null)
			onFinished();
	}

	public void CenterOnNext()
	{
		CenterOnNeighbour(1);
	}

	public void CenterOnPrev()
	{
		CenterOnNeighbour(-1);
	}

	// Centres the nearest child on that side of the current centre; none there, nothing happens.
	private void CenterOnNeighbour(int dir)
	{
		float centre = -transform.localPosition.x;
		Transform best = null;
		float bestDist = 0f;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			float dist = (child.localPosition.x - centre) * dir;
			if (dist > 0.01f && (best == null || dist < bestDist))
			{
				best = child;
				bestDist = dist;
			}
		}
		if (best != null)
		{
			selected += dir;
			CenterOn(best, false);
		}
	}
}
