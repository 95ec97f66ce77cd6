/*
 * Draws one payline entry. Set shows only the child layout that matches the reel configuration,
 * writes the payline number, and colours the grid cells the line passes through; it logs an error
 * and stops when no layout matches.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PaytablePayline : MonoBehaviour
{
    [Serializable]
    public class Layout
    {
        public SlotReelModel.ReelConfigId _config;
        public Image[] _parts;
        public Transform _root;
    }

    public Layout[] _layouts;
    public Image _bg;
    public TextBoxProxy _text;

    [HideInInspector]
    public Transform _t;   

    private void Awake()
    {
        _t = transform;
    }

    public void Set(int index, SlotReelModel.ReelConfigId config, int[] pos, Color color)
    {
        Layout header = null;

        foreach (var item in _layouts)
        {
            if (item._config == config)
            {
                header = item;
                item._root.gameObject.SetActive(true);
            }
            else
            {
                item._root.gameObject.SetActive(false);
            }
        }

        if (header == null)
        {
            Debug.LogError("Layout is null or not supported : " + config);
            return;
        }

        _text.text = index.ToString();

        // y is the number of rows per reel, and any other configuration falls back to 3. Cell i
        // belongs to reel i / y and row i % y, and it is coloured when pos gives that row for that
        // reel. For example, with y = 3 and pos[1] = 2, cell 5 is coloured. All other cells keep
        // their existing colour.
        int y = 3;
        switch (config)
        {
            case SlotReelModel.ReelConfigId.Config3x5:
                y = 3; break;
            case SlotReelModel.ReelConfigId.Config4x5:
                y = 4; break;
            case SlotReelModel.ReelConfigId.Config3x3:
                y = 3; break;
        }

        for (int i = 0; i < header._parts.Length; i++)
        {
            int x = i / y;
            int offset = i % y;

            if (pos[x] == offset)
            {
                header._parts[i].color = color;
            }            
        }
    }
}
