/*
 * Shows symbol animations through off-screen cameras, one camera per reel symbol object.
 * PlayAnimation finds or creates that symbol's tk2dCamera. It then reuses or instantiates a
 * SymbolAnimation (with an optional frame effect), keyed by symbol value, source and tall height,
 * and parks new ones at the first free slot in _positions. Last, it sets the camera's depth and
 * position from the symbol's place on the reels. PauseAnimation and ResetForSpin only deactivate
 * objects so later calls can reuse them; CleanAnimations destroys the cached animations and frees
 * every slot. Awake sets the static instance, and SlotMachine.instance is looked up on the first
 * PlayAnimation call.
 */
using System;
using System.Collections.Generic;
using Com.JalteRio.Infrastructure;
using UnityEngine;

public class OffScreenCameras : MonoBehaviour
{
	public enum AnimationSource
	{
		Normal,
		Expanding
	}
	
	/// <summary>
	/// Camera depths for the reels layer and the symbols layer; the symbol's
	/// _offscreenCameraDepthOffset is added to whichever is chosen, so an offset of 0.2 on the
	/// reels layer gives depth 3.7.
	/// </summary>
	private const float _REELS_CAMERA_DEPTH = 3.5f,
						_SYMBOLS_CAMERA_DEPTH = 1.1f;
	
	public tk2dCamera _cameraPrefab;
	/// <summary>
	/// Parking slots for animation instances. A slot is marked busy when a new animation takes it,
	/// and only CleanAnimations clears it, because ResetForSpin keeps the animations cached.
	/// </summary>
	public List<SymbolPos> _positions = new List<SymbolPos>();
	public Transform _animationsRoot;
	[HideInInspector]
	public float _zoomFactor = 1;
	[HideInInspector]
	public Vector3 _camOffset = Vector3.zero;
	
	/// <summary>
	/// One entry per reel symbol object, matched by reference; entries are deactivated but never
	/// removed.
	/// </summary>
	private List<CameraEntry> _cameras = new List<CameraEntry>();
	/// <summary>
	/// Cached animations, shared by every reel symbol with the same value, source and tall height
	/// key.
	/// </summary>
	private List<SymbolEntry> _animations = new List<SymbolEntry>();
	private SlotMachine _slotMachine;
	public static OffScreenCameras instance;
	
	private int _offScreenCameraId;

	/// <summary>
	/// Overwritten with the prefab camera's depth each time a camera is created, before
	/// PlayAnimation sets the new depth.
	/// </summary>
	protected float _defaultDepth;
	
	private void Awake()
	{
		instance = this;
	}
	
	/// <summary>
	/// Linear search by Unity camera. It returns the entry's _id, which PlayAnimation sets to the
	/// symbol's _uniqueMaskId only when the animation has a mask, so other entries report 0.
	/// Returns -1 when no entry has this camera.
	/// </summary>
	public int GetOffscreenCameraId(Camera cam)
	{
		for (int i = 0, imax = _cameras.Count; i < imax; ++i)
		{
			CameraEntry entry = _cameras[i];
			if (entry._unityCamera == cam)
			{
				return entry._id;
			}
		}
		
		return -1;
	}

	public void PlayAnimation(SlotReelSymbol reelSymbol, Symbol symbol, AnimationSource source = AnimationSource.Normal, PaylineController.PaylineAnimationState state = null)
	{
		if (_slotMachine == null)
		{
			_slotMachine = SlotMachine.instance;
		}			
		CameraEntry cameraEntry = null;		
		for (int i = 0, imax = _cameras.Count; i < imax; ++i)
		{
			CameraEntry entry = _cameras[i];
			if (entry._symbol == reelSymbol)
			{
				cameraEntry = entry;
				break;
			}
		}
		
		// No camera exists yet for this reel symbol object, so one is instantiated from the
		// prefab, parented under _animationsRoot and recorded.
		if (cameraEntry == null)
		{
			tk2dCamera cam = Instantiate(_cameraPrefab);
			
			cameraEntry = new CameraEntry();
			_cameras.Add(cameraEntry);
			cameraEntry._camera = cam;
			cameraEntry._unityCamera = cam.GetComponent<Camera>();
			_defaultDepth = cameraEntry._unityCamera.depth;
			cameraEntry._symbol = reelSymbol;
			cameraEntry._t = cam.transform;
			cameraEntry._t.parent = _animationsRoot;
			cameraEntry._camera.ZoomFactor = _zoomFactor;
			_offScreenCameraId++;
		}
		else
		{
			// The camera was deactivated by PauseAnimation or ResetForSpin and is switched back
			// on.
			cameraEntry._camera.gameObject.SetActive(true);	
		}
		
		SymbolEntry animEntry = null;
		foreach (var value in _animations)
		{
			if (value._symbolValue == reelSymbol._symbolValue && value._source == source)
			{
				// An entry with height 1 or less matches only a symbol that is not tall, so a tall
				// symbol of the same value gets its own entry.
				if(value._tallSymbolHeight == (reelSymbol._tallSymbolHeight > 1 ? reelSymbol._tallSymbolHeight : 0))
				{
					animEntry = value;
					break;
				}
			}
		}
		
		if (animEntry == null)
		{
			SymbolAnimation animation = null;
			switch (source)
			{
				case AnimationSource.Normal:
					animation = symbol._symbolAnimation;
					break;
				case AnimationSource.Expanding:
					animation = symbol._expandingSymbolAnimation;
					break;
			}

			if (animation == null)
			{
				Debug.LogError("No animation associated with symbol: " + symbol._value);
				return;					
			}

			// A tall symbol with a height table uses the entry at height minus one, so height 3
			// takes element 2; the table needs at least that many entries.
			if (reelSymbol._tallSymbolHeight > 1)
			{
				if (symbol._dynamicHeightStaticSymbols != null && symbol._dynamicHeightStaticSymbols.Length > 0)
				{
                animation = symbol._dynamicHeightStaticSymbols[reelSymbol._tallSymbolHeight - 1];
            	}
				
			}
					
			SymbolAnimation anim = (SymbolAnimation)Instantiate(animation);	
			
			anim._t.parent = _animationsRoot;
			
			// The true argument also finds inactive children, so every masked skeleton renderer
			// gets the mask callback enabled.
			SkeletonRenderer[] skeletonRenderers = anim.GetComponentsInChildren<SkeletonRenderer>(true);
			foreach (SkeletonRenderer skeletonRenderer in skeletonRenderers)
			{
				if (skeletonRenderer.useMaskMaterial)
				{
					skeletonRenderer.runOnRenderMaskedObjectCallback = true;
				}
			}
			
			FrameAnimation addfA = null;

			// A piece of an attached tall symbol gets the tall frame and any other symbol gets the
			// normal frame. Expanding animations always get the tall frame, overriding both.
			if(reelSymbol._tallPos != -1 && reelSymbol._attachedTallSymbolOwner != null)
			{
				addfA = _slotMachine._themeConfig._fxTallSymbolFramePrefab;
			}
			else
			{
				addfA = _slotMachine._themeConfig._fxSymbolFramePrefab;
			}

			if(source == AnimationSource.Expanding)
			{
				addfA = _slotMachine._themeConfig._fxTallSymbolFramePrefab;
			}
			
			FrameAnimation fA = null;
			if(addfA != null)
			{
				// The frame becomes a child of the animation, 150 units toward the camera on z, so
				// it moves and is destroyed with the animation.
				fA = (FrameAnimation)Instantiate(addfA);
				fA.transform.parent = anim._t;
				fA.transform.localPosition = new Vector3(0,0,-150);
				fA.transform.localScale = Vector3.one;
			}	
			
			SymbolPos atPos = null;
			// Takes the first free slot in list order.
			foreach (SymbolPos position in _positions)
			{
				if (!position._busy)
				{
					position._busy = true;
					atPos = position;
					break;
				}
			}
			
			// With no free slot the new instance is destroyed, along with its child frame, and
			// nothing is cached.
			if (atPos == null)
			{
				Debug.LogError("Add symbol animation position to list.");
				Destroy(anim.gameObject);
				return;
			}
			
			// Every slot being busy was handled above, so atPos is set here.
			anim._t.localPosition = atPos._pos.localPosition;
			anim._t.localScale = Vector3.one;
			anim.Play();

			animEntry = new SymbolEntry();
			animEntry._symbolValue = reelSymbol._symbolValue;
			animEntry._animation = anim;
			animEntry._frameAnimation = fA;
			animEntry._source = source;
			// The height is stored only above 1, so it matches the lookup above, which compares
			// against 0 for symbols that are not tall.
			if(reelSymbol._tallSymbolHeight > 1)
			{
				animEntry._tallSymbolHeight = reelSymbol._tallSymbolHeight;
			}
			_animations.Add(animEntry);
		}
		else
		{
			// A cached animation normally rewinds and replays. An animation that opts out of
			// rewinding on each pulse, when given a payline state, restarts only at pulse 0 and
			// otherwise keeps playing. The frame restarts in every case.
			animEntry._animation.gameObject.SetActive(true);
			bool shouldPlayOnPulseEvents = true;
			if (!animEntry._animation._rewindOnEachPulse && state != null)
			{
				if (state._pulseNumber == 0)
				{
					shouldPlayOnPulseEvents = true;
				}
				else
				{
					shouldPlayOnPulseEvents = false;
				}
			}

			if (shouldPlayOnPulseEvents)
			{
				animEntry._animation.Rewind();
				animEntry._animation.Play();
			}
			if(animEntry._frameAnimation != null)
			{
				animEntry._frameAnimation.Restart();
			}
		}
		
		// For a piece of an attached tall symbol, the row is taken as row plus tall position. Rows
		// from the tall height up to numSymbols minus 2 use the reels camera. For example, with 6
		// symbols and height 3, rows 3 and 4 use the reels camera and rows 2 and 5 use the symbols
		// camera.
		if (reelSymbol._attachedTallSymbolOwner != null)
		{
			SlotReelModel reelModel = _slotMachine._model._reels[reelSymbol._reelId];
			int row = reelSymbol._row + reelSymbol._tallPos;
			int usedTallHeight = reelSymbol._tallSymbolHeight > 1 ? reelSymbol._tallSymbolHeight : _slotMachine._themeConfig._tallSymbolHeight;
			if (row >= usedTallHeight && row <= reelModel._numSymbols - 1 - 1)
			{
				animEntry._animation._usedCamera = SymbolAnimation.UsedCamera.Reels;
			}
			else
			{
				animEntry._animation._usedCamera = SymbolAnimation.UsedCamera.Symbols;
			}
		}
		else
		{
			animEntry._animation._usedCamera = SymbolAnimation.UsedCamera.Reels;
		}
		
		// Sets the id that GetOffscreenCameraId reports, only for masked animations.
		if (animEntry._animation._mask != null)
		{
			cameraEntry._id = reelSymbol._uniqueMaskId;
		}
		
		cameraEntry._unityCamera.depth = animEntry._animation._usedCamera == SymbolAnimation.UsedCamera.Reels ? _REELS_CAMERA_DEPTH + symbol._offscreenCameraDepthOffset : _SYMBOLS_CAMERA_DEPTH + symbol._offscreenCameraDepthOffset;
		
		// The camera ends at the animation position minus the symbol's world x and y, 1750 back on
		// z, plus _camOffset. For example, an animation at (1000,0,0) and a symbol at (200,-100)
		// give (800,100,-1750) before the offset.
		Vector3 camPos = Vector3.zero;
		camPos = reelSymbol._attachedTallSymbolOwner == null
			? new Vector3(-reelSymbol._t.position.x, -reelSymbol._t.position.y, 0)
			: new Vector3(-reelSymbol._attachedTallSymbolOwner._attachedTallSymbol.position.x, -reelSymbol._attachedTallSymbolOwner._attachedTallSymbol.position.y, 0);
		
		// Expanding animations keep the symbol's x but take y from the middle symbol of reel 0.
		if (source == AnimationSource.Expanding)
		{
			SlotReelModel reel = _slotMachine._model._reels[0];
			SlotReelSymbol s = reel._view._symbolsFromTopToBottom[reel._middleSymbol];
			camPos = new Vector3(-reelSymbol._t.position.x, -s._t.position.y, 0);
		}
		
		cameraEntry._t.position = animEntry._animation.transform.position + new Vector3(0, 0, -1750) + camPos + _camOffset;
	}

	/// <summary>
	/// Hides only the camera; the cached animation object is left as it is.
	/// </summary>
	public void PauseAnimation(SlotReelSymbol reelSymbol)
	{
		foreach (var value in _cameras)
		{
			if (value._symbol == reelSymbol)
			{
				value._camera.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Hides cameras and animations and stops frames, but keeps the animations cached and their
	/// slots busy, so the next PlayAnimation for the same key reactivates them.
	/// </summary>
	public void ResetForSpin()
	{
		foreach (CameraEntry ce in _cameras)
		{
			if (ce._camera != null && ce._camera.gameObject != null)
			{
				ce._camera.gameObject.SetActive(false);
			}
		}
		
		foreach (var value in _animations)
		{
			if (value._frameAnimation != null)
			{
				value._frameAnimation.Stop();
			}
			
			if (value._animation != null)
			{
				value._animation.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Destroys every cached animation, whose frame children go with it, and frees all slots.
	/// Cameras are kept and reused.
	/// </summary>
	public void CleanAnimations()
	{
		foreach (var value in _animations)
		{
			Destroy(value._animation.gameObject);
		}
		
		_animations.Clear();
		
		foreach (SymbolPos position in _positions)
		{
			position._busy = false;
		}
	}

	/// <summary>
	/// _id holds the symbol's mask id, set only for masked animations.
	/// </summary>
	[Serializable]
	public class CameraEntry
	{
		public tk2dCamera _camera;
		public Camera _unityCamera;
		public Transform _t;
		public SlotReelSymbol _symbol;
		public int _id;
	}
	
	[Serializable]
	public class SymbolEntry
	{
		public SymbolValue _symbolValue;
		public SymbolAnimation _animation;
		public FrameAnimation _frameAnimation;
		public AnimationSource _source;
		public int _tallSymbolHeight;
	}
	
	/// <summary>
	/// A parking place for one animation; _busy marks it as taken.
	/// </summary>
	[Serializable]
	public class SymbolPos
	{
		public Transform _pos;
		public bool _busy;
	}
}
