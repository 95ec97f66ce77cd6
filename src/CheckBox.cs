/*
 * Toggles a tk2d sprite between an on frame and an off frame, and keeps the linked tk2dButton's
 * sprite ids in step with it. Start resolves both frame names to ids, marks setup done, then
 * reapplies the serialized _checked value so the sprite matches it.
 */
using UnityEngine;

public class CheckBox : MonoBehaviour
{
	public string _offStateName;
	public string _onStateName;
	public tk2dSprite _sprite;
	public tk2dButton _button;
	public bool _checked;
	private bool _setup;
	private int _offSpriteId;
	private int _onSpriteId;
	private void Start()
	{
		ChangedCollection(_onStateName, _offStateName);
		_setup = true;
		Checked = _checked;
	}

	/// <summary>
	/// Only the ids are looked up here, so the shown sprite changes on the next Checked assignment.
	/// </summary>
	public void ChangedCollection(string onStateName, string offStateName)
	{
		_offStateName = offStateName;
		_onStateName = onStateName;
		_offSpriteId = _sprite.Collection.GetSpriteIdByName(_offStateName);
		_onSpriteId = _sprite.Collection.GetSpriteIdByName(_onStateName);
	}

	public bool Checked
	{
		get
		{
			return _checked;
		}
		set
		{
			_checked = value;
			if (_setup)
			{
				if (_checked)
				{
					_sprite.spriteId = _onSpriteId;
				}
				else
				{
					_sprite.spriteId = _offSpriteId;
				}
			}
			_button.UpdateSpriteIds(_sprite.spriteId, _sprite.GetCurrentSpriteDef().name);
		}
	}
}
