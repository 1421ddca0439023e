/*
 * A clickable UI button whose icon and label are set together, and whose click runs the action
 * last assigned, or nothing if none was.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonUIScript : MonoBehaviour, IPointerClickHandler
{
    public Image buttonIcon;
    public Text buttonText;
    public UnityAction buttonAction;

    public void AssignButtonProperties(Sprite icon, string text)
    {
        buttonIcon.SetSprite(icon);
        buttonText.text = text;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (buttonAction != null)
            buttonAction();
    }
}
