using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DialogOverlayScript : MonoBehaviour
{
    [SerializeField]
    private Image panelOverlay;

    private Canvas DialogOverlayCanvas;

    public void Awake()
    {
        DialogOverlayCanvas = GetComponent<Canvas>();
    }

    public void StartOverlayFadeIn()
    {
        // The canvas is enabled before fading in so the fade is visible; fading out disables it
        // only after finishing.
        DialogOverlayCanvas.enabled = true;

        // An earlier fade-out still running would disable the canvas when it ends.
        StopAllCoroutines();
        StartCoroutine(LerpOverlay(0.95f));     // overlay is 95% blocky
    }

    public void StartOverlayFadeOut()
    {
        StartCoroutine(LerpOverlay(0f));        // overlay is 100% transparent
    }

    /// <summary>
    /// Each frame lerps from the current colour, so t acts as a step fraction and the alpha
    /// approaches the target without being forced to hit it exactly. A fade-in stops an earlier
    /// fade; a fade-out started during a fade-in is not stopped and fights it over the colour.
    /// </summary>
    IEnumerator LerpOverlay(float targetAlpha)
    {
        float overTime = 0.7f;

        float startTime = Time.time;
        bool overlayToggle = targetAlpha > 0f;  // >0 overlay on

        var targetColor = new Color(panelOverlay.color.r, panelOverlay.color.g, panelOverlay.color.b, targetAlpha);

        while (Time.time < startTime + overTime)
        {
            float t;
            if (!overlayToggle)
            {
                // quartic-easing-in: accelerating from zero velocity
                t = (Time.time - startTime) / overTime;
                t = t * t * t * t;
            }
            else
            {
                // quartic-easing-out: decelerating to zero velocity
                t = (overTime - (Time.time - startTime)) / overTime;
                // For fade-in, t starts near 0 and ends near 1; e.g. halfway, t = 1 - 0.5^4 =
                // 0.9375.
                t = -1f * (t * t * t * t - 1);
            }

            panelOverlay.color = Color.Lerp(panelOverlay.color, targetColor, t);

            yield return null;
        }

        // turn off canvas when overlay is gone
        if (!overlayToggle) DialogOverlayCanvas.enabled = false;
    }
}
