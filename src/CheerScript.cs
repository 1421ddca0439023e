/*
 * Plays a cheer pop-up whose sprite is chosen by the cheer type's name, optionally with a
 * multiplier sprite. Disabling clears the multiplier and makes it transparent, so a later play
 * without one shows nothing stale.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheerScript : PopUpAnimationScript
{
    /// <summary>
    /// The two colours differ only in alpha, which alone decides whether the multiplier shows.
    /// </summary>
    readonly Color32 displayedColor = new Color32(255, 255, 255, 255);
    readonly Color32 hiddenColor = new Color32(255, 255, 255, 0);

    [SerializeField]
    private Image cheerSpriteHolder;
    [SerializeField]
    private Image multiplierSpriteHolder;
    
    public void PlayAnimation(CheerTypes type, bool addMultiplier)
    {
        gameObject.SetActiveSafe(true);     // just to be safe

        cheerSpriteHolder.SetSprite(SpriteDpiManager.GetSpriteByName("Cheer-{0}Move", type.Stringify()));

        // When false, the multiplier keeps the cleared, transparent state set on disable.
        if (addMultiplier)
        {
            multiplierSpriteHolder.SetSprite(SpriteDpiManager.GetSpriteByName("Cheer-Multiplier"));
            multiplierSpriteHolder.color = displayedColor;
        }

        triggerAnimation();
    }

    public override void DisableAnimationObject()
    {
        multiplierSpriteHolder.SetSprite(null);
        multiplierSpriteHolder.color = hiddenColor;

        base.DisableAnimationObject();
    }
}
