/*
 * Runs the DialogUIScript on the same object through the panel life cycle. Opening fades the
 * overlay in and raises a touch blocker, which the first pointer entry lowers. Closing disables
 * events, fades the overlay out and plays the bottom transition. Clean-up despawns the dialog's
 * buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GenericDialogPanel : PanelScript, IPointerEnterHandler
{
    DialogUIScript dialog;

    [SerializeField]
    DialogOverlayScript overlayScript;

    GameObject touchBlocker;

    DialogTypes dialogType;

    protected override void Awake()
    {
        base.Awake();
        dialog = GetComponent<DialogUIScript>();
        // The touch blocker must be the last child in the hierarchy; any child added after it
        // would be taken instead.
        touchBlocker = transform.GetChild(transform.childCount - 1).gameObject;
    }

    protected override void Init()
    {
        base.Init();
        overlayScript.StartOverlayFadeIn();
        touchBlocker.SetActiveSafe(true);
    }

    protected override void CleanUp()
    {
        base.CleanUp();
        dialog.DespawnButtons();
    }

    protected void HideOverlay()
    {
        overlayScript.StartOverlayFadeOut();
    }

    public void AssignDialogProperties(DialogTypes type, object script = null, object data = null)
    {
        // A fill request that arrives before Awake has found the dialog is logged and dropped.
        if (dialog.IsNull())
        {
            Debug.LogWarningFormat("Trying to {0} so quickly", type.Stringify());
            return;
        }
        dialogType = type;
        dialog.AssignDialogProperties(type, script, data);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        touchBlocker.SetActiveSafe(false);
    }

    public override void HidePanel()
    {
        base.HidePanel();
        dialogType = DialogTypes.Undefined;
    }

    public override void Close(bool closeBeforeRedirect = false)
    {
        DisableEvents();
        HideOverlay();
        SetTrigger(ScreenDirections.Bottom, false);
    }

    public override string ToString()
    {
        return string.Format("GenericDialogPanel (level={0} dialogType={1})", Level, dialogType.Stringify());
    }
}
