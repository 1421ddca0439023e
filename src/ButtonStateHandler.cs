/*
 * Makes a UI Button's look follow its interactable state. Start gathers the button, its Text
 * labels and its image, then applies the button's current state. SetInteractable is the public
 * entry point: it sets the button's interactable flag, then either changes the target sprite's
 * alpha or puts a fresh grayscale material copy on both images, and finally changes every label's
 * alpha. The material field holds the current copy, and each call replaces it.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponentAttribute(typeof(Button))]
public class ButtonStateHandler : MonoBehaviour
{
    #region Inspector Data
    [SerializeField]
    private Image targetSprite;

    [SerializeField]
    private Material grayscaleMaterial;

    [SerializeField]
    private bool grayscaleWhenDisabled;
    #endregion

    private Button button;
    [SerializeField]
    private Image buttonSprite;
    private Material material;
    private Text[] targetTexts;

    protected virtual void Start()
    {
        button = gameObject.GetComponent<Button>();
        // Labels are gathered only once here, so Text added later is never faded; by default the
        // search includes this GameObject and skips inactive children.
        targetTexts = GetComponentsInChildren<Text>();

        // An image assigned in the Inspector takes priority; otherwise the Image on this
        // GameObject is used.
        if (!buttonSprite) buttonSprite = GetComponent<Image>();
        // Runs once the labels and the button image are gathered, so the first state reaches them.
        SetInteractable(button.interactable);

        if (grayscaleWhenDisabled && !grayscaleMaterial)
            Debug.LogWarning("Missing grayscale material.");
    }

    #region Interface
    public void SetInteractable(bool state)
    {
        if (state)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }   
    #endregion

    #region Sprite Color
    private void Enable()
    {
        // SetInteractable can run before Start, so the button is looked up here if it has not been
        // cached yet.
        if (!button) button = gameObject.GetComponent<Button>();
        button.interactable = true;

        if (!grayscaleWhenDisabled)
        {
            // Only alpha changes, so the sprite's tint is kept; Disable uses 0.5 instead of 1.
            if (targetSprite) targetSprite.color = new Color(targetSprite.color.r, targetSprite.color.g, targetSprite.color.b, 1f);
        }
        else
        {
            // A fresh material copy is made on every call, so each button's range value stays its
            // own and the shared asset is not changed; the previous copy is destroyed.
            if (material) Destroy(material);
            material = new Material(grayscaleMaterial);
            material.SetFloat(GameConstants.Material_Range, 1f);
            if (buttonSprite) buttonSprite.material = material;
            if (targetSprite) targetSprite.material = material;
        }

        // The label array stays unset until Start runs, so an earlier call skips the texts.
        if (!targetTexts.IsNull())
        {
            EnableTexts();
        }
    }

    private void Disable()
    {
        if (!button) button = gameObject.GetComponent<Button>();
        button.interactable = false;

        if (!grayscaleWhenDisabled)
        {
            if (targetSprite) targetSprite.color = new Color(targetSprite.color.r, targetSprite.color.g, targetSprite.color.b, 0.5f);
        }
        else
        {
            if (material) Destroy(material);
            material = new Material(grayscaleMaterial);
            // Same copy-and-replace as Enable, with range 0 instead of 1.
            material.SetFloat(GameConstants.Material_Range, 0f);

            if (buttonSprite) buttonSprite.material = material;
            else Debug.LogWarningFormat("buttonSprite null? of GameObject:{0}", name, this);             

            if (targetSprite) targetSprite.material = material;            
        }

        if (!targetTexts.IsNull())
        {
            DisableTexts();
        }
    }
    #endregion

    #region Text Color
    private void EnableTexts()
    {
        ChangeTextsAlpha(1f);
    }

    private void DisableTexts()
    {
        ChangeTextsAlpha(0.5f);
    }

    private void ChangeTextsAlpha(float alpha)
    {
        // Each label keeps its RGB and gets a new alpha, so a white label becomes (1, 1, 1, 0.5)
        // when disabled.
        for( int i = 0;i < targetTexts.Length; ++i)
        {
            Text text = targetTexts[i];
            text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
        }
    }
    #endregion
}
