using UnityEngine;
using UnityEngine.UI;

public class CheckToggleScript : ToggleScript
{
    [SerializeField]
    private Image iconImage;
    private Text toggleText;
    private string originalText;

    [SerializeField]
    private Color activeColor = Color.white;
    [SerializeField]
    private Color inactiveColor = Color.black;

    protected override void Start()
    {
        // The label text is captured once in Start, so later edits to it in the editor or code are
        // lost; ON and OFF are appended to that original. It is captured before the base applies
        // a value assigned while inactive.
        toggleText = GetComponentInChildren<Text>();
        originalText = toggleText.text;
        base.Start();
    }

    protected override void Toggle(bool isOn)
    {
        base.Toggle(isOn);
        if (isOn)
        {
            iconImage.color = activeColor;
            toggleText.SetText("{0} {1}", originalText, "ON");
        }
        else
        {
            iconImage.color = inactiveColor;
            toggleText.SetText("{0} {1}", originalText, "OFF");
        }
    }
}
