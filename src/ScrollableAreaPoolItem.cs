using UnityEngine;

/// <summary>
/// A pooled row of a ScrollableAreaWithPool that shows one data entry at a time; setting _data
/// refills the row (OnItemSet). With an avatar sprite set up, LoadAvatar shows the entry's picture
/// in place of the _avatarHolder placeholder.
/// </summary>
public class ScrollableAreaPoolItem<T> : MonoBehaviour where T : ScrollableAreaItem
{
    public FCQuadSpriteDownload _avatar;
    public tk2dSprite _avatarHolder;

    private T _item;

    public Transform _t
    {
        get { return transform; }
    }

    public GameObject _go
    {
        get { return gameObject; }
    }

    public T _data
    {
        get { return _item; }
        set
        {
            _item = value;
            if (_item != null)
                OnItemSet();
        }
    }

    protected virtual void OnItemSet()
    {
    }

    public virtual void LoadAvatar()
    {
        if (_avatar == null || _avatarHolder == null || _item == null || string.IsNullOrEmpty(_item._avatarUrl))
            return;
        _avatar.DownloadAndReplaceExternalTextureCacheToMemory(_avatarHolder, _item._avatarUrl, null, GetType().Name);
    }
}
