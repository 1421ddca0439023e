/*
 * List row showing a room's name. SetDefaultUI runs the base setup, caches the bound
 * RoomObservableInfo and writes the name; UpdateUI rewrites the name from that cache on any
 * change.
 */
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

public class RoomItem : ListItem
{

    
    private RoomObservableInfo roomObservableInfo;

    [SerializeField]
    private Text roomText;
  

    protected override void SetDefaultUI()
    {
        base.SetDefaultUI();
        roomObservableInfo = Info as RoomObservableInfo;
        roomText.SetText("{0}", roomObservableInfo.Name);
    }

    protected override void UpdateUI(object sender, PropertyChangedEventArgs args)
    {
        base.UpdateUI(sender, args);
        roomText.SetText("{0}", roomObservableInfo.Name);
    }
}
