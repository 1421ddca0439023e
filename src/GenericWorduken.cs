using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slot of a worduken rack, showing one WordukenInfo ("Worduken-{type}" sprite, hidden when the
/// slot is empty). A click on a usable slot raises WordukenClicked; the rack's owner decides what
/// it means (take it off the rack before a game, ask to use it in a game).
/// </summary>
[RequireComponent(typeof(Button))]
public class GenericWorduken : ObservableBehaviour<WordukenInfo>
{
    public static event Action<GenericWorduken> WordukenClicked;

    [SerializeField]
    private Image icon;

    /// <summary>The type's name, where the art has no icon for it.</summary>
    [SerializeField]
    private Text label;

    private Button button;
    private Animator animator;

    public ObservableInfo Info
    {
        get { return ItemInfo; }
    }

    private void Awake()
    {
        button = GetComponent<Button>();
        animator = GetComponent<Animator>();
        button.SetOnClick(OnClick);
    }

    public void MakeInteractable(bool interactable)
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        ButtonStateHandler stateHandler = GetComponent<ButtonStateHandler>();
        if (stateHandler != null)
        {
            stateHandler.SetInteractable(interactable);
        }
        else
        {
            button.interactable = interactable;
        }
    }

    /// <summary>
    /// Uses this worduken in the current game; it cannot be used again.
    /// </summary>
    public void Use()
    {
        MakeInteractable(false);
        Singleton<WordukensManager>.Instance.UseWorduken(this);
    }

    /// <summary>
    /// Shows the worduken being used, as in a replay of the move that used it.
    /// </summary>
    public void Select()
    {
        MakeInteractable(false);
        if (animator != null)
        {
            animator.SetTrigger(GameConstants.Anim_Animate);
        }
    }

    protected override void SetDefaultUI()
    {
        ShowType();
    }

    protected override void UpdateUI(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == WordukenInfo.TYPE)
        {
            ShowType();
        }
    }

    private void ShowType()
    {
        if (icon == null)
        {
            return;
        }
        bool empty = ItemInfo == null || ItemInfo.Type == WordukenType.NoWorduken;
        icon.enabled = !empty;
        if (label != null)
        {
            label.text = empty ? string.Empty : ItemInfo.Type.Stringify();
        }
        if (!empty)
        {
            icon.SetSprite(SpriteDpiManager.GetSpriteByName("Worduken-{0}", ItemInfo.Type.Stringify()), true);
        }
    }

    private void OnClick()
    {
        if (!button.interactable || ItemInfo == null || ItemInfo.Type == WordukenType.NoWorduken)
        {
            return;
        }
        if (WordukenClicked != null)
        {
            WordukenClicked(this);
        }
    }
}
