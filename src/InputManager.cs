/*
 * Turns single-finger touches over board tiles into selection calls while the game screen is in
 * its playing state. Movement above a small per-frame threshold drags a selection across tiles,
 * and a touch that ends without such movement is a tap or a double tap. Only the tracked finger id
 * is acted on; a touch with another id is adopted on its Began phase.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputManager : Singleton<InputManager>
{
    SelectionManager selectionManager;

    /// <summary>
    /// Stays -1 until the first touch is adopted.
    /// </summary>
    private int fingerId = -1;
    private bool swipe = false;

    private EventSystem eventSystem = null;

    /// <summary>
    /// Compared with the per-frame deltaPosition, which Unity reports in pixels: a finger held
    /// still on a tap jitters by a pixel or two.
    /// </summary>
    public float maxTapScreenTravel = 5f;


    List<RaycastResult> hits = new List<RaycastResult>();

    private void ResetTouch(Touch touch)
    {
        fingerId = touch.fingerId;
        swipe = false;
    }
    protected override void AwakeSingleton()
    {
        selectionManager = Singleton<SelectionManager>.Instance;
        eventSystem = EventSystem.current;
    }

    /// <summary>
    /// Raycasts through all UI raycasters at the screen position and checks only the first result
    /// for a TileScript; the results list is reused and cleared on each call.
    /// </summary>
    private TileScript GetTileFromInput(Vector3 inputPosition)
    {
        PointerEventData pointerEventData = new PointerEventData(eventSystem);

        // Reset, set current mouse position and call the event system to raycast all
        pointerEventData.Reset();
        pointerEventData.delta = Vector2.zero;
        pointerEventData.position = new Vector2(inputPosition.x, inputPosition.y);
        pointerEventData.scrollDelta = Vector2.zero;

        hits.Clear();
        eventSystem.RaycastAll(pointerEventData, hits);

        return (hits.Count > 0) ? hits[0].gameObject.GetComponent<TileScript>() : null;
    }

    private void Update()
    {
        if (GameManager.Instance.CurrentScreenState == GameScreenStates.Playing)
            HandleTouch();
    }


    private void HandleTouch()
    {
        int touchesCount = Input.touchCount;
        if (touchesCount == 0) return;
        // Two or more fingers are ignored, and no tracking state changes.
        if (touchesCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            TouchPhase phase = touch.phase;

            TileScript tile = GetTileFromInput(touch.position);

            // A touch not over a tile returns before its phase is read, so a finger off the board
            // neither taps, drags nor gets adopted.
            if (tile == null) return;

            if (fingerId == touch.fingerId)
            {
                switch (phase)
                {
                    case TouchPhase.Began:
                        swipe = false;
                        break;
                    case TouchPhase.Moved:
                        var deltaPos = touch.deltaPosition;
                        float mag = deltaPos.magnitude;

                        // Example: a delta of (3, 4) has magnitude 5, which is not above the
                        // default 5, so the touch still counts as a tap. Once set, swipe stays
                        // true until the next Began.
                        if (mag > maxTapScreenTravel)
                        {
                            selectionManager.OnTileTouched(tile);
                            swipe = true;
                        }
                        break;
                    case TouchPhase.Ended:
                        if (!swipe)
                        {
                            if (touch.tapCount == 1)
                                selectionManager.OnTileTap(tile);
                            else if (touch.tapCount == 2)
                                selectionManager.OnDoubleTap();
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (phase == TouchPhase.Began)
                ResetTouch(touch);
        }
    }
}
