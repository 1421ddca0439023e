using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class ToggleScript : BetterToggle
{
    private Animator toggleAnimator;
    /// <summary>
    /// Null means no value has been assigned yet. Until then IsOn reads false and OnEnable skips
    /// syncing; an enable before Start skips it too, and Start applies the value.
    /// </summary>
    private bool? isOn;

    public bool IsOn
    {
        get { return isOn != null && isOn.Value; }
        set
        {
            // The null check forces the first assignment through even when it is false.
            if (isOn != value || isOn == null)
            {
                isOn = value;
                // An inactive toggle only stores the value. OnEnable (or Start, on the first
                // enable) applies it later, since the animator cannot be driven while inactive.
                if (isActiveAndEnabled)
                    Toggle(value);
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        toggleAnimator = GetComponent<Animator>();
        toggle.onValueChanged.AddListener(Toggle);
        if (isOn != null)
            Toggle(IsOn);
    }

    void OnEnable()
    {
        if (isOn != null && !toggle.IsNull())
            Toggle(IsOn);
    }

    protected override void OnToggleValueChanged(bool newValue)
    {
        base.OnToggleValueChanged(newValue);
        isOn = newValue;
        Toggle(newValue);
    }

    protected virtual void Toggle(bool newValue)
    {
        if (toggle.IsNull()) return;
        // Writing isOn only when it differs avoids re-firing onValueChanged, which would call this
        // method again.
        if (toggle.isOn != newValue)
            toggle.isOn = newValue;
        // The Animator can be uninitialized right after activation, and SetBool would then only
        // log a warning.
        if (toggleAnimator.isInitialized)
            toggleAnimator.SetBool(GameConstants.Anim_Selected, newValue);
    }
}
