/*
 * Loads sprite sets for a DPI range from Resources into static dictionaries keyed by sprite name,
 * and swaps the matching sprite into each UI Image whose GameObject has that name. LoadSprites
 * must run before GetSpriteByName or SwapSprites, and LoadAnimatedSprites before
 * GetAnimatedSpritesByType, because the dictionaries stay null until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpriteDpiManager
{
    /// <summary>
    /// Static and avatar sprites share this dictionary; Dictionary.Add throws on a repeated key, so
    /// sprite names must be unique across both folders.
    /// </summary>
    static Dictionary<string, Sprite> staticSprites;
    static string avatarsPath = "Spritesheets/Avatars";
    static Dictionary<AnimatedObject, Dictionary<string, Sprite>> animatedSprites;

    public static void LoadSprites(DpiRange dpiRange)
    {
        string path = string.Format("Spritesheets/Static/{0}", dpiRange.Stringify());

        Sprite[] sprites = Resources.LoadAll<Sprite>(path);
        staticSprites = new Dictionary<string, Sprite>(sprites.Length);
        for (int i = 0; i < sprites.Length; i++)
        {
            staticSprites.Add(sprites[i].name, sprites[i]);
        }

        sprites = Resources.LoadAll<Sprite>(avatarsPath);
        for (int i = 0; i < sprites.Length; i++)
        {
            staticSprites.Add(sprites[i].name, sprites[i]);
        }

        // FindObjectsOfTypeAll also returns inactive objects, so hidden UI is swapped too.
        Image[] images = Resources.FindObjectsOfTypeAll<Image>();
        SwapSprites(images);
    }

    public static void SwapSprites(Image[] images)
    {
        for (int i = 0; i < images.Length; i++)
        {
            Image image = images[i];

            //skip images that are animated, sliced or filled
            if (image.GetComponent<AnimationDpiAdaptor>() || image.type == Image.Type.Sliced || image.type == Image.Type.Filled)
                continue;

            // The GameObject name is the lookup key; images with no sprite of that name keep their
            // current one.
            string name = image.gameObject.name;
            Sprite newSprite = GetSpriteByName(name);
            if (!newSprite.IsNull())
                image.SetSprite(newSprite);
        }
    }

    /// <summary>
    /// Returns null for an unknown name instead of throwing.
    /// </summary>
    public static Sprite GetSpriteByName(string format, params object[] objects)
    {
        string name = Utils.Format(format, objects);

        if (staticSprites.ContainsKey(name))
            return staticSprites[name];
        return null;
    }

    public static void LoadAnimatedSprites(DpiRange dpiRange)
    {
        // One dictionary per AnimatedObject value, each read from its own folder for the range; an
        // empty folder yields an empty dictionary.
        AnimatedObject[] animatedObjects = Enum.GetValues(typeof(AnimatedObject)) as AnimatedObject[];
        int count = animatedObjects.Length;
        animatedSprites = new Dictionary<AnimatedObject, Dictionary<string, Sprite>>(count);
        for (int i = 0; i < count; i++)
        {
            animatedSprites.Add(animatedObjects[i], LoadAnimatedSprites(animatedObjects[i], dpiRange));
        }
    }

    public static Dictionary<string, Sprite> GetAnimatedSpritesByType(AnimatedObject animatedObject)
    {
        return animatedSprites[animatedObject];
    }

    static Dictionary<string, Sprite> LoadAnimatedSprites(AnimatedObject animatedObject, DpiRange dpiRange)
    {
        string path = string.Format("Spritesheets/Animated/{0}/{1}", animatedObject.Stringify(), dpiRange.Stringify());

        Sprite[] sprites = Resources.LoadAll<Sprite>(path);
        Dictionary<string, Sprite> result = new Dictionary<string, Sprite>(sprites.Length);
        for (int i = 0; i < sprites.Length; i++)
        {
            Sprite sprite = sprites[i];
            result.Add(sprite.name, sprite);
        }

        return result;
    }
}
