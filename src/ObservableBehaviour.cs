using System.ComponentModel;
using UnityEngine;

/// <summary>
/// A component that shows one ObservableInfo. Assigning ItemInfo moves the subscription to the new
/// info and draws it whole (SetDefaultUI, also for null); each later change of the info calls
/// UpdateUI with the property's name. The subscription lasts while the component is enabled, or
/// also while disabled when observeWhenDisabled is set; enabled again, it draws the info whole.
/// </summary>
public abstract class ObservableBehaviour<T> : MonoBehaviour where T : ObservableInfo
{
    protected bool observeWhenDisabled = false;

    private T itemInfo;
    private bool subscribed;

    public T ItemInfo
    {
        get
        {
            return itemInfo;
        }
        set
        {
            UnsubscribeToChanges();
            itemInfo = value;
            if (isActiveAndEnabled || observeWhenDisabled)
            {
                SubscribeToChanges();
            }
            SetDefaultUI();
        }
    }

    protected virtual void SetDefaultUI()
    {
    }

    protected virtual void UpdateUI(object sender, PropertyChangedEventArgs args)
    {
    }

    protected virtual void OnEnable()
    {
        // Changes made while it was not subscribed were missed: the info is drawn whole again.
        if (itemInfo != null && !subscribed)
        {
            SubscribeToChanges();
            SetDefaultUI();
        }
    }

    protected virtual void OnDisable()
    {
        if (!observeWhenDisabled)
        {
            UnsubscribeToChanges();
        }
    }

    private void SubscribeToChanges()
    {
        if (itemInfo != null && !subscribed)
        {
            itemInfo.PropertyChanged += OnItemInfoChanged;
            subscribed = true;
        }
    }

    public void UnsubscribeToChanges()
    {
        if (itemInfo != null && subscribed)
        {
            itemInfo.PropertyChanged -= OnItemInfoChanged;
        }
        subscribed = false;
    }

    private void OnItemInfoChanged(object sender, PropertyChangedEventArgs args)
    {
        UpdateUI(sender, args);
    }
}
