/*
 * Marks one page of a HorizontalScrollSnap. Its sibling index is compared with each StateChanged
 * index, and it fades its Image between the two colors.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Indicator : MonoBehaviour {

    public Color activeColor;
    public Color inactiveColor;

    private bool isActive;
    private Image indicatorImage;

    /// <summary>
    /// The position among siblings serves as the page number, so reordering children changes which
    /// page it marks.
    /// </summary>
    private int index
    {
        get { return transform.GetSiblingIndex(); }
    }

    private void OnEnable()
    {
        RegisterToEvent();
    }

    private void OnDisable()
    {
        DeregisterToEvent();
    }

    public void RegisterToEvent()
    {
        HorizontalScrollSnap.StateChanged += OnStateChange;
    }

    public void DeregisterToEvent()
    {
        HorizontalScrollSnap.StateChanged -= OnStateChange;
    }

    private void Awake()
    {
        indicatorImage = GetComponent<Image>();
        indicatorImage.color = inactiveColor;
    }

    /// <summary>
    /// The isActive checks stop a fade from restarting when the same index is reported twice.
    /// </summary>
    private void OnStateChange(int _index)
    {
        if (index == _index && !isActive) LerpActive();
        if (index != _index && isActive) LerpInactive();
    }

    /// <summary>
    /// isActive flips as soon as the fade starts, not when it finishes.
    /// </summary>
    private void LerpActive()
    {
        StartCoroutine(Lerp(inactiveColor, activeColor));
        isActive = true;
    }

    private void LerpInactive()
    {
        StartCoroutine(Lerp(activeColor, inactiveColor));
        isActive = false;
    }

    /// <summary>
    /// Fades over one second of Time.time, with t clamped to 1 so the last frame lands exactly on
    /// end. Half a second in, t is 0.5 and the color is halfway.
    /// </summary>
    IEnumerator Lerp(Color start, Color end)
    {
        var t = 0f;
        var duaration = 1f;
        var startTime = Time.time;
        while(t<1f)
        {
            t = Mathf.Min((Time.time - startTime)/ duaration, 1f);
            indicatorImage.color = Color.Lerp(start, end, t);
            yield return null;
        }
    }
}
