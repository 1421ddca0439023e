/*
 * Switches a logo tile between four looks by setting the background color, the face visibility and
 * the letter color. Idle and InValidate restore the background color captured in Start, so before
 * Start they apply the default Color.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileLogoScript : MonoBehaviour 
{
    public Image tileFace;
    public Image tileBackground;
    public Text tileLetter;
    public Color validColor;
    public Color outOfReachColor;
    private Color tileColor;

    public void Idle()
    {
        tileBackground.color = tileColor;
		tileFace.enabled = false;
        tileLetter.color = Color.white;
    }

    public void Validate()
    {
        tileBackground.color = validColor;
        tileFace.enabled = false;
        tileLetter.color = Color.white;
    }

    public void InValidate()
    {
        tileBackground.color = tileColor;
        tileFace.enabled = true;
        tileLetter.color = Color.black;
    }

    public void NotReachable()
    {
        tileBackground.color = outOfReachColor;
        tileFace.enabled = false;
        tileLetter.color = Color.white;
    }

    void Start()
    {
        tileColor = tileBackground.color;
    }
}
