/*
 * Shows a round announcement pop-up: each play spawns a pooled digit object under the holder and
 * gives it a sprite looked up by its name. Disabling despawns those digits before the base
 * teardown.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnnouncerScript : PopUpAnimationScript
{
    [SerializeField]
    private Transform roundNumbereHolder;
    [SerializeField]
    private GameObject roundDigitPrefab;

    public void PlayAnimation(int roundNumber)
    {
        gameObject.SetActiveSafe(true);     // this is just to be safe

        var roundDigit = Singleton<PoolManager>.Instance.SpawnObject(roundDigitPrefab, roundNumbereHolder);
        // The object's name is also its sprite key, so roundNumber 0 becomes 1-Digit.
        roundDigit.name = string.Format("{0}-Digit", roundNumber + 1);
        roundDigit.GetComponent<Image>().SetSprite(SpriteDpiManager.GetSpriteByName(roundDigit.name));

        triggerAnimation();
    }

    public override void DisableAnimationObject()
    {
        Singleton<PoolManager>.Instance.DespawnChildren(roundDigitPrefab, roundNumbereHolder);

        base.DisableAnimationObject();
    }
}
