using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animator))]
public class PopUpAnimationScript : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Shared by every pop-up; filled once by the first Awake with the hashes of triggers "Anim1"
    /// to "Anim3".
    /// </summary>
    private static int[] cachedAnimatorTriggers;
    #endregion
    #region Private Variable
    private Animator animator;
    private float width;
    private float height;
    private RectTransform trans;
    #endregion

    /// <summary>
    /// translation point where percentage of width will be considered for translation of the current 
    /// object in X-Axis
    /// </summary>
    [HideInInspector]
    public float xTransPercent;
    /// <summary>
    /// translation point where percentage of height will be considered for translation of the current 
    /// object in Y-Axis
    /// </summary>
    [HideInInspector]
    public float yTransPercent;

    public static event OnPopUpAnimatioFinished PopUpAnimationFinished;

    /// <summary>
    /// Method to all to notify that popUp animation get finished
    /// </summary>
    /// <param name="popUpAnimationScript">Animation script of popUp that get finished <seealso cref="PopUpAnimationScript"/></param>
    public delegate void OnPopUpAnimatioFinished(PopUpAnimationScript popUpAnimationScript);

    void Awake()
    {
        animator = GetComponent<Animator>();
        trans = GetComponent<RectTransform>();
        CalculateCachedTriggers();
    }

    /// <summary>
    /// Runs only while the cache is null, so later instances reuse the same three hashes.
    /// </summary>
    void CalculateCachedTriggers()
    {
        if (!cachedAnimatorTriggers.IsNull()) return;

        cachedAnimatorTriggers = new int[3];
        for (int i = 0; i < 3; i++)
        {
            cachedAnimatorTriggers[i] = Animator.StringToHash(string.Format("Anim{0}", i + 1));
        }
    }

    /// <summary>
    /// Size is read on each enable, because the layout may have resized the rect since the pop-up
    /// was last shown.
    /// </summary>
    void OnEnable()
    {
        width = trans.rect.width;
        height = trans.rect.height;
    }

    /// <summary>
    /// Holds the position for one second so the animator cannot override the offset. For example,
    /// width 400 and xTransPercent 25 give x = 100.
    /// </summary>
    IEnumerator setTranslation()
    {
        float overTime = 1f, startTime = Time.time;
        while (Time.time < startTime + overTime)
        {
            trans.localPosition = new Vector3(width * xTransPercent / 100, height * yTransPercent / 100, trans.localPosition.z);
            yield return null;
        }
    }

    /// <summary>
    /// Picks one of the three triggers at random. Only the third one (index 2) also applies the
    /// percentage offset.
    /// </summary>
    protected void triggerAnimation()
    {
        var randomInt = Random.Range(0, 3);
        animator.SetTrigger(cachedAnimatorTriggers[randomInt]);

        if (randomInt == 2)
            StartCoroutine(setTranslation());
    }

    /// <summary>
    /// Deactivates the object before raising the static event, so listeners already see the pop-up
    /// as inactive.
    /// </summary>
    public virtual void DisableAnimationObject()
    {
        gameObject.SetActiveSafe(false);
        if (PopUpAnimationScript.PopUpAnimationFinished != null) PopUpAnimationScript.PopUpAnimationFinished(this);
    }
}
