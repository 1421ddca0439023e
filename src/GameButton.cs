using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A game in the games list. A tap calls onClick; holding it for GameConstants.LongPressDuration
/// calls onLongPress (the dialogs that resign, cancel or delete), and the button stays in its
/// long-pressed look until SetAnimatorBackToNormal. The bar shows the local player's share of the
/// points in the player's colour over the opponent's.
/// </summary>
public class GameButton<T> : ObservableBehaviour<T>, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    where T : ObservableInfo
{
    [SerializeField]
    protected PlayerScript opponentScript;
    [SerializeField]
    protected Color playerColor;
    [SerializeField]
    protected Color opponentColor;
    [SerializeField]
    private Image dominationBar;
    [SerializeField]
    private UnityEvent onClick = new UnityEvent();
    [SerializeField]
    private UnityEvent onLongPress = new UnityEvent();

    protected GamesListManager gamesListManager;
    protected Animator buttonAnimator;
    protected Image buttonImage;
    protected bool allowLongpress = true;

    private bool pressed;
    private bool longPressed;
    private float pressTime;

    public UnityEvent OnClick
    {
        get { return onClick; }
    }

    public UnityEvent OnLongPress
    {
        get { return onLongPress; }
    }

    protected virtual void Awake()
    {
        gamesListManager = Singleton<GamesListManager>.Instance;
        buttonAnimator = GetComponent<Animator>();
        buttonImage = GetComponent<Image>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        allowLongpress = true;
        pressed = false;
        longPressed = false;
    }

    private void Update()
    {
        if (pressed && allowLongpress && !longPressed && Time.time - pressTime >= GameConstants.LongPressDuration)
        {
            longPressed = true;
            allowLongpress = false;
            if (buttonAnimator != null)
            {
                buttonAnimator.SetBool(GameConstants.Anim_LongPressed, true);
            }
            onLongPress.Invoke();
        }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        pressed = true;
        longPressed = false;
        pressTime = Time.time;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        pressed = false;
        allowLongpress = true;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (longPressed)
        {
            longPressed = false;
            return;
        }
        onClick.Invoke();
    }

    /// <summary>
    /// Leaves the long-pressed look, once its dialog is answered.
    /// </summary>
    public virtual void SetAnimatorBackToNormal()
    {
        if (buttonAnimator != null)
        {
            buttonAnimator.SetBool(GameConstants.Anim_LongPressed, false);
        }
    }

    protected void ChangeMaterialColors(Color player, Color opponent)
    {
        if (dominationBar != null)
        {
            dominationBar.color = player;
        }
        if (buttonImage != null)
        {
            buttonImage.color = opponent;
        }
    }

    /// <summary>
    /// The local player's share of the points, from 0 to 1.
    /// </summary>
    protected void SetDomination(float domination)
    {
        if (dominationBar != null)
        {
            dominationBar.fillAmount = Mathf.Clamp(domination, 0f, 1f);
        }
    }
}
