using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pull-to-refresh indicator. Its X scale runs from 0 (hidden) to 1 (deployed), and it is dismissed
/// when data arrives or when the watchdog times out.
/// </summary>
public class LoaderScript : MonoBehaviour
{
    #region Variables
    private Animator loaderAnimator;
    private Image loaderImage;


    static readonly int anim_Play = Animator.StringToHash("Play");
    static readonly Vector3 cachedScale = new Vector3(0, 1, 1);
    #endregion

    #region Instance accessors
    /// <summary>
    /// Shortcut to component <see cref="RectTransform"/> and its exposure
    /// </summary>
    [HideInInspector]
    public RectTransform LoaderTransform;

    /// <summary>
    /// State of this component
    /// </summary>
    [HideInInspector]
    public bool isDeployed = false;
    #endregion

    void Awake()
    {
        loaderAnimator = GetComponent<Animator>();
        LoaderTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Subscribes only while enabled, so a disabled loader never reacts to polled data.
    /// </summary>
    void OnEnable()
    {
        DataManager.OnDataPolled += DismissLoader;
    }

    /// <summary>
    /// Disabling snaps the bar back to zero width and clears the deployed state, so the next enable
    /// starts out hidden.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        ResetLoader();
        DataManager.OnDataPolled -= DismissLoader;
    }

    /// <summary>
    /// This method stops this component which is deployed, coroutine <see cref="LerpScaleToZero"/> 
    /// is started to take it back to its original scale
    /// please refer <see cref="LoaderScript"/> for more details
    /// </summary>
    public void CancelDeploy()
    {
        // Started by string name so that StopCoroutine("LerpScaleToZero") could target it. The
        // call does not check isDeployed.
        StartCoroutine("LerpScaleToZero");
    }

    /// <summary>
    /// This method stops deployed, coroutine <see cref="LerpScaleToZero"/> 
    /// with animation will be started to re/scale down 
    /// bringing deployed view to its original scale
    /// please refer <see cref="LoaderScript"/> for more details
    /// </summary>
    public void DismissLoader()
    {
        StopAnimation();
        StartCoroutine("LerpScaleToZero");
    }

    void ResetLoader()
    {
        StopAnimation();
        LoaderTransform.localScale = cachedScale;
        isDeployed = false;
    }

    public void StopAnimation()
    {
        loaderAnimator.SetBool(anim_Play, false);
    }

    /// <summary>
    /// This start the loading animation and logic
    /// </summary>
    /// <param name="loadFromCacheIfTimedOut">if true will load games list if time out reach otherwise just dismiss the loader</param>
    public void StartLoading(bool loadFromCacheIfTimedOut = false)
    {
        isDeployed = true;
        if (!loadFromCacheIfTimedOut)
            DataManager.Instance.RequestDataEmission();
        loaderAnimator.SetBool(anim_Play, true);
        StartCoroutine(TimeoutWatchdog(loadFromCacheIfTimedOut));
    }

    /// <summary>
    /// Basic watchdog for this loader, if time-out is triggered it will close the deployed view with same logic as <see cref="
    /// DismissLoader"/> but also sets <see cref="GamesListManager"/> to load ist from cache
    /// </summary>
    /// <param name="setGamesListToLoadFromCache">
    /// set to false so <see cref="GamesListManager"/> will not load from cached on timeout
    /// </param>
    /// <returns></returns>
    public IEnumerator TimeoutWatchdog(bool setGamesListToLoadFromCache = false)
    {
        // Waits up to 50 seconds, or less if the loader is dismissed first, since dismissal clears
        // isDeployed.
        var timer = 0f;
        while (isDeployed && timer < 50f)
        {
            yield return null;
            timer += Time.deltaTime;
        }

        // When the loader is dismissed normally, a timeout does nothing further; otherwise it
        // dismisses the loader, and loads the list from cache only when the caller asked for it.
        if (isDeployed)
        {
            DismissLoader();
            if (setGamesListToLoadFromCache)
                GamesListManager.Instance.InstantiateGamesList();
        }
    }

    /// <summary>
    /// Animates scale of loader to zero for re-sizing
    /// </summary>
    /// <returns>IEnumerator to automatically loop this method until duration is complete</returns>
    IEnumerator LerpScaleToZero()
    {
        // The flag is cleared at once rather than when the animation ends, so the drag handler can
        // redeploy during the shrink.
        isDeployed = false;

        float t = 0, overTime = 0.5f, startTime = Time.time;
        while (t < 1)
        {
            // The lerp starts from the current scale each frame, so the bar eases out and reaches
            // zero width at t = 1, after 0.5 seconds.
            t = Mathf.Min((Time.time - startTime) / overTime, 1);
            LoaderTransform.localScale = Vector3.Lerp(LoaderTransform.localScale, cachedScale, t);
            yield return null;
        }
    }
}
