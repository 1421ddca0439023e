using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The static event reports which toggle changed, so a single listener can serve every toggle.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Toggle))]
public class BetterToggle : MonoBehaviour
{
    protected Toggle toggle;
    public static event Action<BetterToggle> ToggleValueChanged;

    /// <summary>
    /// The listener is added in Start, so value changes made before Start are not reported.
    /// </summary>
    protected virtual void Start()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnToggleValueChanged);                                                 // Listen for changes to the toggle's selected state.
    }

    protected virtual void OnToggleValueChanged(bool isOn)                                             // When the toggle changes, tell the listener.
    {
        if (ToggleValueChanged != null)
            ToggleValueChanged(this);
    }
}
