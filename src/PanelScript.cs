/*
 * Base for screen panels that slide in and out through Animator triggers. Open and Close choose a
 * direction from the panel levels and the UIManager's top and destination panels, then fire a
 * trigger from the static cache. Both calls also disable input events. Animation events at the end
 * of each slide re-enable input and clear UIManager.IsTransitioning. At the end of a slide-out,
 * the panel also hides and cleans up. CalculateAnimatorTriggers must run before any SetTrigger
 * call.
 */
using UnityEngine;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class PanelScript : MonoBehaviour
{
    /// <summary>
    /// The direction of the last transition. It starts at initialDirection, and an opening panel
    /// reads the current top panel's value.
    /// </summary>
    private ScreenDirections direction;
    public bool isOverlay;

    [SerializeField]
    private ScreenDirections initialDirection;

    /// <summary>
    /// Holds hashed trigger names: open triggers at indices 0 to 3 and close triggers at 4 to 7, in
    /// direction order.
    /// </summary>
    private static int[] cachedAnimatorTriggers;

    [SerializeField]
    private int level;

    /// <summary>
    /// Set by a close-before-redirect and cleared in CleanUp. It keeps such a close from ending the
    /// transition state.
    /// </summary>
    private bool isClosingBeforeRedirect;

    private Canvas panelCanavas;
    private Animator panelAnimator;

    public int Level
    {
        get { return level; }
    }

    public PanelScript Previous { get; set; }

    protected virtual void Awake()
    {
        direction = initialDirection;
        panelAnimator = GetComponent<Animator>();
        panelCanavas = GetComponent<Canvas>();
    }

    public static void CalculateAnimatorTriggers()
    {
        cachedAnimatorTriggers = new int[8];

        // Covers direction values 1 to 4. For value 2, "Open…" lands at index 1 and "Close…" at
        // index 5.
        for (int i = 1; i < 5; i++)
        {
            ScreenDirections dir = (ScreenDirections)i;
            string key = GetTransitionName(dir, true);
            cachedAnimatorTriggers[i - 1] = Animator.StringToHash(key);
            key = GetTransitionName(dir, false);
            cachedAnimatorTriggers[i + 3] = Animator.StringToHash(key);
        }
    }

    protected virtual void Init()
    {
        UIManager.CloseBeforeRedirect += CloseBeforeRedirect;
    }

    protected virtual void CleanUp()
    {
        UIManager.CloseBeforeRedirect -= CloseBeforeRedirect;
        isClosingBeforeRedirect = false;
    }

    public virtual void HidePanel()
    {
        CleanUp();
        if(isOverlay)EnableEvents();
        gameObject.SetActiveSafe(false);
    }

    protected void EnableEvents()
    {
        UIManager.EnableEvents();
    }

    protected void DisableEvents()
    {
        UIManager.DisableEvents();
    }

    private static void UpdateTransitionStateOnOpen()
    {
        UIManager.IsTransitioning = false;
    }

    private void UpdateTransitionStateOnClose()
    {
        if (isOverlay && !isClosingBeforeRedirect)
        {
            UIManager.IsTransitioning = false;
        }
    }

    /// <summary>
    /// Overlays always enter from the Bottom. A panel above the current top level uses its own
    /// initialDirection. Otherwise it enters opposite to the top panel's direction. When there is
    /// no top panel and it is not an overlay, the last direction is kept.
    /// </summary>
    public void Open()
    {
        if (panelCanavas == null)
        {
            Debug.LogWarning("Trying to quit so quickly?!");
            return;
        }

            // Input stays disabled until PanelInScreenEvent fires at the end of the slide-in.
            DisableEvents();
            panelCanavas.enabled = true;
            gameObject.SetActiveSafe(true);
            Init();

            if (isOverlay)
            {
                direction = ScreenDirections.Bottom;
            }
            else if (UIManager.topPanel != null)
            {
                if (UIManager.topPanel.Level < Level)
                {
                    direction = initialDirection;
                }
                else
                {
                    direction = GetOppositeDirection(UIManager.topPanel.direction);
                }
            }
            SetTrigger(direction, true);
    }

    /// <summary>
    /// On a normal close toward a higher-level destination, the panel exits opposite to that
    /// destination's entry side. Otherwise it uses its own initialDirection. A close before a
    /// redirect exits opposite to the top panel's direction.
    /// </summary>
    public virtual void Close(bool closeBeforeRedirect = false)
    {
            DisableEvents();
            if (!closeBeforeRedirect)
            {
                if (UIManager.destinationPanel.Level > Level)
                {
                    direction = GetOppositeDirection(UIManager.destinationPanel.initialDirection);
                }
                else
                {
                    direction = initialDirection;
                }
            }
            else
            {
                direction = GetOppositeDirection(UIManager.topPanel.direction);
                isClosingBeforeRedirect = true;
            }
            SetTrigger(direction, false);
    }

    private void CloseBeforeRedirect()
    {
        Close(true);
    }

    /// <summary>
    /// For a value of 3, open uses index 2 and close uses index 6. Undefined fires no trigger and
    /// only logs.
    /// </summary>
    protected void SetTrigger(ScreenDirections dir, bool open)
    {
        if (dir != ScreenDirections.Undefined)
        {
            var triggerIndex = (int) dir - 1;
            if (!open)
            {
                triggerIndex += 4;
            }
            panelAnimator.SetTrigger(cachedAnimatorTriggers[triggerIndex]);
        }
        else
        {
            Debug.LogErrorFormat("Unexpected Undefined ScreenDirection with open = {0}",open);
        }
    }

    private static string GetTransitionName(ScreenDirections? dir, bool open)
    {
        if (!dir.HasValue)
        {
            Debug.LogErrorFormat("Can't get transition name.");
            return null;
        }

        return string.Format(open ? "Open{0}" : "Close{0}", dir.Stringify(false));
    }

    /// <summary>
    /// Undefined maps to itself. Any other unlisted value throws.
    /// </summary>
    private static ScreenDirections GetOppositeDirection(ScreenDirections dir)
    {
        switch (dir)
        {
            case ScreenDirections.Bottom:
                return ScreenDirections.Top;
            case ScreenDirections.Left:
                return ScreenDirections.Right;
            case ScreenDirections.Right:
                return ScreenDirections.Left;
            case ScreenDirections.Top:
                return ScreenDirections.Bottom;
            case ScreenDirections.Undefined:
                return ScreenDirections.Undefined;
            default:
                throw new System.ArgumentOutOfRangeException
                    (
                        paramName: "dir",
                        actualValue: dir,
                        message: null
                    );
        }
    }

    public override string ToString()
    {
        return string.Format("panelname={0} (level={1})", name, level);
    }

    /// <summary>
    /// Animation event at the end of the slide-in. It restores input and ends the transition.
    /// </summary>
    protected virtual void PanelInScreenEvent()
    {
        EnableEvents();
        UpdateTransitionStateOnOpen();
    }

    /// <summary>
    /// Animation event at the end of the slide-out: the transition flag is read before CleanUp
    /// resets isClosingBeforeRedirect.
    /// </summary>
    protected virtual void PanelOutScreenEvent()
    {
        UpdateTransitionStateOnClose();
        HidePanel();
    }
}
