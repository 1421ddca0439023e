using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of ObservableInfo shown as rows: one copy of the item prefab (with a ListItem) per
/// info, under the content transform, in the order of ItemsCollection. Assigning ItemsCollection
/// shows the new infos; Clear takes the rows away and leaves the infos.
/// </summary>
public class ListView : MonoBehaviour
{
    [SerializeField]
    private GameObject itemPrefab;

    [SerializeField]
    private Transform content;

    private List<ObservableInfo> itemsCollection = new List<ObservableInfo>();
    private readonly List<ListItem> items = new List<ListItem>();

    public List<ObservableInfo> ItemsCollection
    {
        get
        {
            return itemsCollection;
        }
        set
        {
            Clear();
            itemsCollection = value ?? new List<ObservableInfo>();
            for (int i = 0; i < itemsCollection.Count; i++)
            {
                ShowItem(itemsCollection[i]);
            }
        }
    }

    private Transform Content
    {
        get { return content != null ? content : transform; }
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    public void AddItem(ObservableInfo info)
    {
        itemsCollection.Add(info);
        ShowItem(info);
    }

    public void RemoveItem(ObservableInfo info)
    {
        itemsCollection.Remove(info);
        for (int i = items.Count - 1; i >= 0; i--)
        {
            if (items[i].Info == info)
            {
                HideItem(items[i]);
                items.RemoveAt(i);
            }
        }
    }

    public void Clear()
    {
        for (int i = 0; i < items.Count; i++)
        {
            HideItem(items[i]);
        }
        items.Clear();
    }

    private void ShowItem(ObservableInfo info)
    {
        if (info == null)
        {
            return;
        }
        GameObject row = Singleton<PoolManager>.Instance.SpawnObject(itemPrefab, Content);
        ListItem item = row.GetComponent<ListItem>();
        item.Info = info;
        items.Add(item);
    }

    private void HideItem(ListItem item)
    {
        item.UnsubscribeToChanges();
        Singleton<PoolManager>.Instance.DespawnObject(itemPrefab, item.gameObject);
    }
}
