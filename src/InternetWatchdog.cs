using System;
using System.Collections;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Watches whether the game's back end can be reached: a ping to the PlayFab host of the title,
/// repeated on a period and at once when CheckNow is called (as callers do after a
/// ServiceUnavailable error). InternetStatusChanged is raised only when the state changes. The
/// first CheckNow creates the watchdog's object when the scene has none.
/// </summary>
public class InternetWatchdog : MonoBehaviour
{
    public delegate void OnInternetStatusChanged(bool internet);

    public static event OnInternetStatusChanged InternetStatusChanged;

    private static InternetWatchdog watchdog;

    private static bool isConnected = true;

    private static bool checkRequested;

    private static bool checking;

    private static Button.ButtonClickedEvent internetDownAction;

    [SerializeField]
    private float onlineCheckPeriod = 10f;

    [SerializeField]
    private float offlineCheckPeriod = 3f;

    /// <summary>
    /// Real seconds a ping may take before the back end counts as unreachable.
    /// </summary>
    [SerializeField]
    private float pingTimeout = 3f;

    /// <summary>
    /// True until a check finds the back end unreachable.
    /// </summary>
    public static bool IsConnectedToInternet
    {
        get { return isConnected; }
    }

    /// <summary>
    /// True while a check is asked for or running.
    /// </summary>
    public static bool IsChecking
    {
        get { return checkRequested || checking; }
    }

    /// <summary>
    /// What a button that needs the connection does while offline (InternetDialog swaps it in).
    /// </summary>
    public static Button.ButtonClickedEvent InternetDownAction
    {
        get
        {
            if (internetDownAction == null)
            {
                internetDownAction = new Button.ButtonClickedEvent();
                internetDownAction.AddListener(OnInternetDownClick);
            }
            return internetDownAction;
        }
    }

    public static void CheckNow()
    {
        if (watchdog == null)
        {
            new GameObject("InternetWatchdog").AddComponent<InternetWatchdog>();
        }
        checkRequested = true;
    }

    private static void OnInternetDownClick()
    {
        CheckNow();
        Singleton<UIManager>.Instance.OpenInternetAccessLostDialog();
    }

    private void Awake()
    {
        if (watchdog == null)
        {
            watchdog = this;
        }
    }

    private void OnEnable()
    {
        if (watchdog == this)
        {
            StartCoroutine(Watch());
        }
    }

    private void OnDisable()
    {
        checking = false;
    }

    private void OnDestroy()
    {
        if (watchdog == this)
        {
            watchdog = null;
        }
    }

    private IEnumerator Watch()
    {
        while (true)
        {
            checking = true;
            checkRequested = false;
            yield return Check();
            float wait = isConnected ? onlineCheckPeriod : offlineCheckPeriod;
            while (wait > 0f && !checkRequested)
            {
                yield return null;
                wait -= Time.deltaTime;
            }
        }
    }

    private IEnumerator Check()
    {
        Ping ping = new Ping(string.Format("{0}.playfabapi.com", PlayFabSettings.TitleId));
        DateTime deadline = DateTime.UtcNow.AddSeconds(pingTimeout);
        while (!ping.isDone && DateTime.UtcNow < deadline)
        {
            yield return null;
        }
        checking = false;
        SetStatus(ping.isDone);
    }

    private static void SetStatus(bool connected)
    {
        if (connected == isConnected)
        {
            return;
        }
        isConnected = connected;
        Debug.LogFormat("InternetWatchdog: connection {0}", connected ? "back" : "lost");
        if (InternetStatusChanged != null)
        {
            InternetStatusChanged(connected);
        }
    }
}
