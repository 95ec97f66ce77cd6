using System;
using UnityEngine;

/// <summary>
/// Dock position on a 3x3 grid
/// </summary>
public enum DockPosition
{
    TopLeft,
    TopMiddle,
    TopRight,
    CenterLeft,
    Center,
    CenterRight,
    BottomLeft,
    BottomMiddle,
    BottomRight
}


/// <summary>
/// A utility script for docking to camera boundaries
/// </summary>
[ExecuteInEditMode]
public class DockableBox : MonoBehaviour
{
    public DockPosition _dockPosition;
    public Transform _t;
    public Camera _cam;
    public Vector3 _offset;
    public Vector3 _finalPosition;

    /// <summary>
    /// Custom on enabled function to trigger after an activation
    /// </summary>
    public Action _onEnabled;

    /// <summary>
    /// Custom on disabled function to trigger after a deactivation
    /// </summary>
    public Action _onDisabled;

    public void Start()
    {
        Position();
    }

    /// <summary>
    /// Places the object at a viewport anchor of _cam plus _offset, keeping its own z. Without a
    /// camera only _t is cached. Because of ExecuteInEditMode, Start also docks in the editor.
    /// </summary>
    public void Position()
    {
        _t = transform;

        if (_cam == null)
        {
            return;
        }

        // Viewport x and y run from 0 to 1 starting at the bottom left. TopRight is (1, 1) and
        // Center is (0.5, 0.5).
        Vector3 viewPoint = Vector3.zero;
        // ViewportToWorldPoint reads z as distance from the camera. With a perspective camera this
        // changes x and y.
        viewPoint.z = _t.position.z;

        // compute x dock
        if (_dockPosition == DockPosition.TopLeft || _dockPosition == DockPosition.CenterLeft || _dockPosition == DockPosition.BottomLeft)
        {
            viewPoint.x = 0;
        }
        else if (_dockPosition == DockPosition.TopRight || _dockPosition == DockPosition.CenterRight || _dockPosition == DockPosition.BottomRight)
        {
            viewPoint.x = 1;
        }
        else
        {
            viewPoint.x = 0.5f;
        }

        // compute y dock
        if (_dockPosition == DockPosition.TopLeft || _dockPosition == DockPosition.TopMiddle || _dockPosition == DockPosition.TopRight)
        {
            viewPoint.y = 1;
        }
        else if (_dockPosition == DockPosition.BottomLeft || _dockPosition == DockPosition.BottomMiddle || _dockPosition == DockPosition.BottomRight)
        {
            viewPoint.y = 0;
        }
        else
        {
            viewPoint.y = 0.5f;
        }

        Vector3 position = _cam.ViewportToWorldPoint(viewPoint);

        // Restored so docking never changes depth.
        position.z      = _t.position.z;

        _t.position = position + _offset;

        // Records the docked local position, offset included.
        _finalPosition = _t.localPosition;
    }

    private void OnDisable()
    {
        if(_onDisabled != null)
        {
            _onDisabled();
        }
    }

    private void OnEnable()
    {
        if (_onEnabled != null)
        {
            _onEnabled();
        }
    }
}
