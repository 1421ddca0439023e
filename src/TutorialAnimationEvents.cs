/*
 * Relays animation events from a child of the tutorial panel to that panel, forwarding selection,
 * score and gradient updates. DisableAnimatorAndParent turns off the panel's Canvas and
 * deactivates the panel object. It requires the direct parent to hold a TutorialPanel with a
 * Canvas.
 */
using UnityEngine;

public class TutorialAnimationEvents : MonoBehaviour 
{
    TutorialPanel tutorialPanel;
    Canvas tutorialPanelCanvas;

    void Awake()
    {
        tutorialPanel = transform.parent.GetComponent<TutorialPanel>();
        tutorialPanelCanvas = tutorialPanel.GetComponent<Canvas>();
    }

    public void ResetSelection()
    {
        tutorialPanel.ResetSelection();
    }

    public void UpdateSelectionAndScore()
    {
        tutorialPanel.UpdateSelectionTextAndScore();
    }

    public void UpdateGradient(float value)
    {
        tutorialPanel.UpdateGradientRange(value);
    }

    void DisableAnimatorAndParent()
    {
        tutorialPanelCanvas.enabled = false;
        tutorialPanel.gameObject.SetActiveSafe(false);
    }
}
