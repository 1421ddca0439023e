/*
 * Holds a length bonus whose setter rewrites the bubble's label, plus a PeakReached flag; Kill
 * raises a static event so one subscriber hears about every bubble that finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleScript : MonoBehaviour
{
    [SerializeField]
    private Text bonusText;

    private int lengthBonus;
    public int LengthBonus
    {
        get { return lengthBonus; }
        set
        {
            lengthBonus = value;
            // A bonus of 5 shows as +5 with LENGTH BONUS on a second line.
            bonusText.SetText("+{0}\nLENGTH BONUS", lengthBonus);
        }
    }

    public bool PeakReached;

    public delegate void OnBubbleAnimatioFinished(BubbleScript script);
    public static event OnBubbleAnimatioFinished BubbleAnimationFinished;

    public void Kill()
    {
        if (BubbleAnimationFinished != null)
            BubbleAnimationFinished(this);
    }
}
