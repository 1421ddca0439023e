/*
 * Turns a vertical pull on the attached ScrollRect into a pull-to-refresh gesture for the linked
 * LoaderScript. While you drag, the content's anchored y offset stretches the loader horizontally.
 * Past a threshold it starts loading, at most once per drag. Releasing before the loader has
 * deployed retracts it. OnBeginDrag and OnEndDrag reset the once-per-drag flag, and
 * AutoDeployLoader shows the loader at full size without any drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListUpdateScript : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    #region Variables
    private ScrollRect scrollRect;
    private int dragThreshold = 200; //Minimum amount of dragging before it snaps back to breakpoint on release
    private float dragAmount;
    /// <summary>
    /// Set once loading starts within a drag, so further movement in that same drag neither
    /// rescales nor restarts the loader.
    /// </summary>
    private bool deployedOnce = false;
    #endregion
    
    /// <summary>
    /// GUI interface linked to logic on scroll pulling loading
    /// </summary>
    public LoaderScript loader;
    
    void Start()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragAmount = scrollRect.content.anchoredPosition.y;

        // A positive offset means the content moved up instead of being pulled down, so an
        // undeployed loader is retracted.
        if (dragAmount > 0 && !loader.isDeployed)
        {
            loader.StopAnimation();
            loader.CancelDeploy();
        }

        if (!loader.isDeployed)
        {
            if (dragAmount < 0 && !deployedOnce)
            {
                // Stops any retract coroutine still running, so it does not fight the scale set
                // below.
                loader.StopAllCoroutines();
                // Maps the pull to an x scale from 0 to 1. With a threshold of 200, an offset of
                // -50 gives 0.25, and -300 clamps to -200, which gives 1.
                loader.LoaderTransform.localScale = new Vector3((Mathf.Clamp(dragAmount, -dragThreshold, 0)) / -dragThreshold, 1, 1);

                if (Mathf.Abs(dragAmount) > dragThreshold)
                {
                    loader.StartLoading();
                    deployedOnce = true;
                }
            }
        }
    }

    public void AutoDeployLoader()
    {
        if (loader.IsNull())
        {
            Debug.LogError("loader is null");
            return;
        }
        loader.LoaderTransform.localScale = new Vector3(1f, 1f, 1f);
        // Passing true skips the data request in StartLoading and lets its timeout load the games
        // list from cache instead.
        loader.StartLoading(true);
    }

    #region IDragHandler implementation

    public void OnBeginDrag(PointerEventData eventData)
    {
        deployedOnce = false;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        deployedOnce = false;

        if (!loader.isDeployed)
        {
            loader.CancelDeploy();
        }
    }

    #endregion
}
