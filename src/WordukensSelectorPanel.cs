/*
 * Pre-game panel that picks the game language through toggles under a container. Init subscribes
 * to the global toggle event. For a challenge with no opponent set, it shows only the toggle whose
 * name starts with the current language. Otherwise it resets the language to the settings default
 * and switches on that language's toggle. Changes to the En-PreGame or Fr-PreGame toggles set the
 * language from sibling order, and CleanUp removes the subscription.
 */
using UnityEngine;

public class WordukensSelectorPanel : PanelScript
{
    [SerializeField]
    Transform languagesTogglesContainer;

    ToggleScript[] toggles;
    InternetDialog internetDialog;

    protected override void Awake()
    {
        base.Awake();
        toggles = languagesTogglesContainer.GetComponentsInChildren<ToggleScript>(true);
        // Found including inactive children; the dialog is enabled only outside practice games.
        internetDialog = GetComponentInChildren<InternetDialog>(true);
    }

    protected override void Init()
    {
        base.Init();
        // Added on each Init and removed in CleanUp, so the two calls must stay paired.
        BetterToggle.ToggleValueChanged += BetterToggle_ToggleValueChanged;
        internetDialog.enabled = GameManager.Instance.CurrentGameType != GameTypes.Practice;
        // If challenging opponent, only show opponent language toggle
        if (GameManager.Instance.CurrentGameType == GameTypes.Challenge
            && GameManager.Instance.CurrentGameOpponent.IsNullOrEmpty())
        {
            if (GameManager.Instance.CurrentGameLanguage == Languages.Unknown)
            {
                Debug.LogErrorFormat("CurrentGameLanguage is undefined when accepting challenge {0}", GamesListManager.CurrentGameId.Stringify());
                // Returning here leaves each toggle's visibility as it was, while the handler
                // stays subscribed.
                return;
            }

            for (int i = 0; i < toggles.Length; i++)
            {
                if (toggles[i].name.StartsWith(GameManager.Instance.CurrentGameLanguage.Stringify()))
                {
                    toggles[i].gameObject.SetActiveSafe(true);
                    // The object is activated first, so ToggleScript applies IsOn at once if the
                    // toggle is active in the hierarchy; otherwise the value is stored and applied
                    // on enable.
                    toggles[i].IsOn = true;
                }
                else
                {
                    toggles[i].gameObject.SetActiveSafe(false);
                }
            }
        }
        else
        {
            if (GameManager.Instance.CurrentGameLanguage != Languages.Unknown)
            {
                Debug.LogWarningFormat("CurrentGameLanguage should be undefined type={0} opponent={1}", 
                    GameManager.Instance.CurrentGameType.Stringify(), GameManager.Instance.CurrentGameOpponent.Stringify());
            }
            // Otherwise initialize with default language
            GameManager.Instance.CurrentGameLanguage = SettingsManager.Instance.DefaultLanguage;
            // Every toggle is shown here; only the default language's toggle is switched on, and
            // the others keep their state.
            for (int i = 0; i < toggles.Length; i++)
            {
                toggles[i].gameObject.SetActiveSafe(true);
                if (toggles[i].name.StartsWith(GameManager.Instance.CurrentGameLanguage.Stringify()))
                {
                    toggles[i].IsOn = true;
                }

            }
        }
    }

    void BetterToggle_ToggleValueChanged(BetterToggle toggle)
    {
        switch (toggle.name)
        {
            case "En-PreGame":
            case "Fr-PreGame":
                // Maps sibling order to the enum by adding 1, so the first toggle gives
                // (Languages)1 and the second (Languages)2. The toggles' order under their parent
                // must match that enum order.
                GameManager.Instance.CurrentGameLanguage = (Languages)(toggle.transform.GetSiblingIndex() + 1);
                break;
        }
    }

    protected override void CleanUp()
    {
        base.CleanUp();
        BetterToggle.ToggleValueChanged -= BetterToggle_ToggleValueChanged;
    }
}
