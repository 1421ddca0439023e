/*
 * Shows a blocking message canvas with a timeout. If the overlay is not dismissed within
 * timeoutTime seconds, it closes itself and shows a timed-out error.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class OverlayScript : MonoBehaviour
{
    [SerializeField]
    private Text messageText;
    private Canvas overlayLoaderCanvas;

    public bool Deployed;
	private float timer;

	public void Awake()
    {
        messageText = GetComponentInChildren<Text>();
        overlayLoaderCanvas = GetComponent<Canvas>();
    }

    /// <summary>
    /// Calling it while already shown replaces the message and restarts the countdown from zero.
    /// With the default of 50, an unanswered overlay closes after 50 seconds.
    /// </summary>
    public void Display(string message, float timeoutTime = 50f)
    {
        if (Deployed)
        {
            StopAllCoroutines();
        }
        Deployed = true;
        overlayLoaderCanvas.enabled = true;
        messageText.text = message;
		timer = 0;
        StartCoroutine(DisplayOverlay(timeoutTime));
    }

    public void Dismiss()
    {
        if (!Deployed) return;
        Deployed = false;
        // Its timeout loop ends here, so a Display right after starts the only one.
        StopAllCoroutines();
        overlayLoaderCanvas.enabled = false;
    }

	/// <summary>
	/// Counting deltaTime gives elapsed seconds of game time. The Deployed check ends the loop
	/// early when the overlay is dismissed or replaced.
	/// </summary>
	IEnumerator DisplayOverlay(float timeoutTime)
	{
		while (Deployed && timer < timeoutTime)
		{
			timer += Time.deltaTime; // this is frame rate independent
			yield return null;
		}
        if (Deployed)
        {
            Dismiss();
            UIManager.Instance.DisplayErrorMessage(
                String.Format("OPERATION TIMED OUT.{0}PLEASE TRY AGAIN.",Environment.NewLine), true);
        }
    }
}
