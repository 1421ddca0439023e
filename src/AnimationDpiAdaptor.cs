/*
 * Replaces each sprite an Animator puts on an Image with the sprite of the same name from a set
 * loaded per animated type. Start fetches that name-keyed dictionary. Each LateUpdate runs after
 * animation has written the frame's sprite, looks up that sprite's name and sets the match, or
 * logs an error when there is none. When the component is disabled, the Image is reset to the
 * sprite named by defaultSpriteName.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Animator))]
public class AnimationDpiAdaptor : MonoBehaviour
{
    public AnimatedObject animatedObject;
    public string defaultSpriteName;

    private Image imageComponent;
    private Dictionary<string, Sprite> spriteDictionary;

    private void Start()
    {
        this.imageComponent = GetComponent<Image>();
        this.spriteDictionary = SpriteDpiManager.GetAnimatedSpritesByType(animatedObject);
    }

    private void LateUpdate()
    {
        if (this.imageComponent.sprite.IsNull())
        {
            return;
        }

        var spriteName = this.imageComponent.sprite.name;

        if (spriteName.IsNullOrEmpty())
        {
            return;
        }
        
        Sprite newSprite;
        this.spriteDictionary.TryGetValue(spriteName, out newSprite);
				
        // The replacement has the same name as the original, so on the next frame the lookup finds
        // it again. A frame the Animator did not change is therefore set to the same sprite again.
        if (newSprite)
        {
            this.imageComponent.SetSprite(newSprite, true);
        }
        else
        {
            Debug.LogErrorFormat(this.gameObject,
				"Missing animated sprite {0}, type {1}, gameObject {2}",
				spriteName,
				this.animatedObject.Stringify(),
				this.Stringify()
			);
        }
    }

    private void OnDisable()
    {
        if (!string.IsNullOrEmpty(this.defaultSpriteName) && !this.spriteDictionary.IsNullOrEmpty())
        {
            // defaultSpriteName must be a key in the dictionary, or the indexer throws
            // KeyNotFoundException.
            this.imageComponent.SetSprite(this.spriteDictionary[this.defaultSpriteName], true);
        }
    }
}
