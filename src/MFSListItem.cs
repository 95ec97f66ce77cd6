/*
 * Pool item view for a friend entry: binding shows avatar, name and checkbox, and a click flips
 * the checkbox, writes it back to the user and raises _onCheckboxChanged.
 */
using System;
using UnityEngine;

public class MFSListItem : ScrollableAreaPoolItem<MFSListUser>
{
    public tk2dTextMesh _nameField;
    public GameObject _checkArrow;

    public event Action<MFSListItem> _onCheckboxChanged;

    public bool _isChecked
    {
        // Reads activeInHierarchy, so it is false whenever the item itself is inactive.
        get { return _checkArrow.activeInHierarchy; }
        set { _checkArrow.SetActive(value); }
    }

    public void OnCheckboxClicked()
    {
        _isChecked = !_isChecked;
        _data._isChecked = _isChecked;

        if (_onCheckboxChanged != null)
            _onCheckboxChanged(this);
    }

    protected override void OnItemSet()
    {
        LoadAvatar();
        _nameField.text = _data._name;
        _isChecked = _data._isChecked;
    }
}
