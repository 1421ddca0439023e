using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Pages laid side by side in a horizontal ScrollRect, one page the width of this object: a drag
/// ends on the nearest page, and StateChanged tells the page indicators which page is shown.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class HorizontalScrollSnap : MonoBehaviour, IEndDragHandler
{
    public static event Action<int> StateChanged;

    [SerializeField]
    private int startingScreen = 0;

    private ScrollRect scrollRect;

    public int CurrentScreen { get; private set; }

    private int ScreensCount
    {
        get { return scrollRect.content.childCount; }
    }

    private float PageWidth
    {
        get { return ((RectTransform)transform).rect.width; }
    }

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    private void Start()
    {
        GoToScreen(startingScreen);
    }

    public void NextScreen()
    {
        GoToScreen(CurrentScreen + 1);
    }

    public void PreviousScreen()
    {
        GoToScreen(CurrentScreen - 1);
    }

    public void GoToScreen(int screen)
    {
        if (ScreensCount == 0)
        {
            return;
        }
        CurrentScreen = Math.Max(0, Math.Min(screen, ScreensCount - 1));
        Vector2 position = scrollRect.content.anchoredPosition;
        scrollRect.content.anchoredPosition = new Vector2(-CurrentScreen * PageWidth, position.y);
        if (StateChanged != null)
        {
            StateChanged(CurrentScreen);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        float width = PageWidth;
        if (width <= 0)
        {
            return;
        }
        GoToScreen((int)Math.Round(-scrollRect.content.anchoredPosition.x / width));
    }
}
