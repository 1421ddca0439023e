/*
 * Runs the tutorial as a sequence of phases driven by an Animator. StartTutorial runs when the
 * panel enters the screen and sets phase 0. Each NextPhase increments the phase, passes it to the
 * animator, loads that phase's sample word and scores, and updates the speech bubble's text and
 * buttons. Animation events then call UpdateSelectionTextAndScore to reveal the word letter by
 * letter and ResetSelection to clear it. Skip in phase 0 and Proceed in phase 4 lead either to the
 * main menu or, on a first run while Photon is not ready, record the tutorial as seen and open the
 * auth panel.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPanel : PanelScript
{
    #region Variables
    [SerializeField]
    private Text selectionContent;
    [SerializeField]
    private Text bubbleContent;
    [SerializeField]
    private RectTransform Bubble;
    [SerializeField]
    private Button skipButton;
    [SerializeField]
    private Button nextButton;
    [SerializeField]
    private Button proceedButton;
    [SerializeField]
    private Image gradientOverlay;
    [SerializeField]
    private Animator tutorialAnimator;

    private LayoutElement cachedLayoutElement;
    private RectTransform cachedRect;
    /// <summary>
    /// Accumulates the letters revealed so far; ResetSelection clears it.
    /// </summary>
    private string tempString;
    private char[] charArray;
    /// <summary>
    /// Position in charArray and score for the next letter to reveal; reset to 0 on each phase
    /// change and each selection reset.
    /// </summary>
    private int index;
    private int phase;
    private int[] score;
    private string selectionText;
    /// <summary>
    /// Read from PlayerPrefs in Init; a missing key reads as 0 (not seen), and any nonzero value
    /// counts as seen.
    /// </summary>
    private bool tutorialSeen;

    private static readonly int anim_Phase = Animator.StringToHash("phase");
    private static readonly int anim_Reset = Animator.StringToHash("reset");
    #endregion
    #region Instance accessors
    /// <summary>
    /// Write-only shortcut to the bubble's text component.
    /// </summary>
    string bubbleText
    {
        set { bubbleContent.text = value; }
    }
    #endregion
    #region Overridden methods

    protected override void Awake()
    {
        base.Awake();
        cachedLayoutElement = Bubble.GetComponent<LayoutElement>();
        // The bubble text's transform is cached at Awake; the bubble's minimum height is later set
        // from its current rect.
        cachedRect = Bubble.GetChild(0).GetComponent<RectTransform>();
    }

    void StartContentAnimations()
    {
        StartTutorial();
    }
    #endregion

    #region Methods

    /// <summary>
    /// Will move the animation to next phase provided in order by animation states
    /// </summary>
    public void NextPhase()
    {
        // StartTutorial sets phase 0, so the first NextPhase moves to 1 and loads PLAN.
        phase++;
        tutorialAnimator.SetInteger(anim_Phase, phase);
        InitSelectionTextAndScore();
        index = 0;
        UpdateBubbleUI();
        // Deferred by one frame through the coroutine, so the bubble height is read after the new
        // text has been laid out.
        StartCoroutine("UpdateBubblePosition");
    }

    void InitSelectionTextAndScore()
    {
        switch (phase)
        {
            case  1:
                selectionText = "PLAN";
                charArray = selectionText.ToCharArray();
                // One score per letter of PLAN. After two UpdateSelectionTextAndScore calls the
                // text reads "PL - 4": index 0 gives "P - 3", and index 1 gives "PL - 4".
                score = new int[4] { 3, 4, 5, 6 };
                break;
            case  2:
                selectionText = "JOY";
                charArray = selectionText.ToCharArray();
                score = new int[3] { 8, 9, 13 };
                break;

            // Phase 3 and later keep the previous charArray and score and show a fixed prompt
            // instead of a word.
            default:
                selectionText = "YOUR TURN";
                selectionContent.text = selectionText;
                break;

        }
    }

    /// <summary>
    /// Updates the range of gradient animation according to animation state
    /// this will increment or decrement transparency from between 0.1 to 1
    /// </summary>
    /// <param name="value">animation state need to be sent in for fade animation</param>
    public void UpdateGradientRange(float value)
    {
        // The target range reaches LerpGradient as the object argument of StartCoroutine with a
        // method name.
        StartCoroutine("LerpGradient", value);
    }

    IEnumerator LerpGradient(float range)
    {
        var duration = 1.0f;
        var startTime = Time.time;
        var currentRange = gradientOverlay.material.GetFloat(GameConstants.Material_Range);
        while (Time.time < startTime + duration)
        {
            // Each frame lerps from the value reached so far toward the target, with a fraction
            // that grows from 0 to 1 over one second, so most of the change happens early.
            currentRange = Mathf.Lerp(currentRange, range, (Time.time - startTime) / duration);
            gradientOverlay.material.SetFloat(GameConstants.Material_Range, currentRange);
            yield return null;
        }
    }

    void UpdateBubbleUI()
    {
        switch (phase)
        {
            case 0:
                nextButton.gameObject.SetActiveSafe(true);
                skipButton.gameObject.SetActiveSafe(true);
                proceedButton.gameObject.SetActiveSafe(false);
                bubbleText = "Hello there! This is SOLDARO, a fun little word game where you can challenge friends and climb the leaderboard ladder. Hit 'Next' To see how the game is played.";
                // Users who have seen the tutorial, or who are already connected to Photon, close
                // it straight to the main menu. Otherwise, skipping records the tutorial as seen
                // and opens the auth panel.
                if (tutorialSeen || PhotonManager.Instance.IsConnectedAndReady)
                {
                    skipButton.SetOnClick(() =>
                    {
                        UIManager.Instance.OpenMainMenuPanel(false);
                    });
                    skipButton.GetComponentInChildren<Text>().text = "CLOSE TUTORIAL";
                }
                else
                {
                    skipButton.SetOnClick(() =>
                    {
                        SetTutorialSeen();
                        UIManager.Instance.OpenAuthPanel(false);
                    });
                }
                break;
            case 1:
                bubbleText = "SOLDARO is about making words out of 4x4 grid. You can select a word using neighboring tiles..";
                break;
            case 2:
                bubbleText = "..You can also make words from tiles with same color..";
                break;
            case 3:
                bubbleText = "That's your Multiplier. You will face your opponent in a serie of 5 rounds. Score higher each round to increase your Multiplier.";
                break;
            case 4:
                bubbleText = "One more thing. In time of doubts, use the WORDUKENS to help you through the game.";
                // The last phase swaps Next and Skip for the Proceed button, whose target follows
                // the same rule as Skip in phase 0.
                nextButton.gameObject.SetActiveSafe(false);
                skipButton.gameObject.SetActiveSafe(false);
                proceedButton.gameObject.SetActiveSafe(true);
                if (tutorialSeen || PhotonManager.Instance.IsConnectedAndReady)
                {
                    proceedButton.SetOnClick(() =>
                    {
                        UIManager.Instance.OpenMainMenuPanel(false);
                    });
                }
                else
                {
                    proceedButton.SetOnClick(() =>
                    {
                        SetTutorialSeen();
                        UIManager.Instance.OpenAuthPanel(false);
                    });
                }
                break;
        }
    }

    void SetTutorialSeen()
    {
        // Written under the same key Init reads, so later runs take the main-menu path.
        PlayerPrefs.SetInt("TutorialSeen", 1);
    }

    /// <summary>
    /// Used in animations to update selection score and text, using animation events
    /// </summary>
    public void UpdateSelectionTextAndScore()
    {
        // Relies on InitSelectionTextAndScore having filled charArray and score. Each call appends
        // one letter, so more calls than letters throw IndexOutOfRangeException.
        tempString = tempString + charArray[index];
        selectionContent.SetText("{0} - {1}", tempString, score[index]);
        index++;
    }

    /// <summary>
    /// Used in animations to reset selection using animation events
    /// </summary>
    public void ResetSelection()
    {
        selectionText = string.Empty;
        selectionContent.text = selectionText;
        index = 0;
        tempString = string.Empty;
    }

    IEnumerator UpdateBubblePosition()
    {
        yield return null;
        // Copies the text child's height into the bubble's minHeight so the bubble grows to fit
        // the new text.
        cachedLayoutElement.minHeight = cachedRect.rect.height;
    }

    public void StartTutorial()
    {
        phase = 0;
        ResetSelection();
        UpdateBubbleUI();
        tutorialAnimator.SetInteger(anim_Phase, phase);
        StartCoroutine("UpdateBubblePosition");
    }

    public override void HidePanel()
    {
        // Phase -1 matches no bubble case, so the UpdateBubbleUI call below leaves the buttons and
        // text as they are. The overlay range is then zeroed and the reset trigger is set.
        tutorialAnimator.SetInteger(anim_Phase, -1);
        ResetSelection();
        UpdateBubbleUI();
        gradientOverlay.material.SetFloat(GameConstants.Material_Range, 0);
        CleanUp();
        if (isOverlay) EnableEvents();
        tutorialAnimator.SetTrigger(anim_Reset);
    }

    public void EnableAnimator()
    {
        tutorialAnimator.enabled = true;
    }

    public void DisableAnimator()
    {
        tutorialAnimator.enabled = false;
    }

    #endregion

    protected override void Init()
    {
        base.Init();
        // Read on each Init, so a value saved by SetTutorialSeen takes effect the next time the
        // panel initializes.
        tutorialSeen = Convert.ToBoolean(PlayerPrefs.GetInt("TutorialSeen"));
    }

    protected override void PanelInScreenEvent()
    {
        base.PanelInScreenEvent();
        StartContentAnimations();
    }
}
