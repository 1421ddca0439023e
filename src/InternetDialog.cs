/*
 * Redirects the button's click to InternetWatchdog.InternetDownAction while the connection is
 * down. Its own click event, saved at Start, is restored when the watchdog reports the connection
 * back.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public class InternetDialog : MonoBehaviour
{

    [SerializeField]
    private Button.ButtonClickedEvent originalButtonAction;
    private Button button;

    private void OnEnable()
    {
        InternetWatchdog.InternetStatusChanged += InternetWatchdogOnInternetStatusChanged;
    }

    private void OnDisable()
    {
        InternetWatchdog.InternetStatusChanged -= InternetWatchdogOnInternetStatusChanged;
    }

    private void Start()
    {
        button = gameObject.GetComponent<Button>();
        // Keeps the button's configured click event so it can be put back after an outage.
        originalButtonAction = button.onClick;
    }

    private void InternetWatchdogOnInternetStatusChanged(bool internet)
    {
        if (internet)
        {
            button.onClick = originalButtonAction;
        }
        else
        {
            button.onClick = InternetWatchdog.InternetDownAction;
        }
    }
}
