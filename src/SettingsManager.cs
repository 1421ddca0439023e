/*
 * Keeps the sound, notifications and default-language settings in PlayerPrefs under keys built
 * from the PlayFab id at login. On login the stored values are loaded, defaulting to on and to
 * language 1, the volume is applied and the settings and language toggles are set to match. The
 * setters ignore changes before login, when the keys are not built yet, and write only when the
 * value really changes. Language toggle events from BetterToggle feed DefaultLanguage.
 */
using System;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

public class SettingsManager : Singleton<SettingsManager>
{
    #region Serializable fields
    [SerializeField]
    private ToggleScript[] languageToggles;
    [SerializeField]
    private CheckToggleScript[] settingsToggles;
    #endregion

    #region Private fields
    private bool soundOn;
    private string soundKey;
    private bool notificationsOn;
    private string notificationsKey;
    Languages defaultLanguage;
    string defaultLanguageKey;
    #endregion

    public string DefaultPhotonRegion = "EU";

    #region Properties
    /// <summary>
    /// Stored as 1 or 0 under soundKey; the same login guard and change check apply to
    /// NotificationsOn.
    /// </summary>
    public bool SoundOn
    {
        get
        {
            return soundOn;
        }

        set
        {
            if (!PlayFabLogic.IsLoggedIn)
            {
                Debug.LogWarningFormat("Trying to set sound setting to {0} while player is not logged in", value);
                return;
            }
            if (soundOn != value)
            {
                soundOn = value;
                if (value)
                    PlayerPrefs.SetInt(soundKey, 1);
                else
                    PlayerPrefs.SetInt(soundKey, 0);
            }
        }
    }

    public bool NotificationsOn
    {
        get
        {
            return notificationsOn;
        }

        set
        {
            if (!PlayFabLogic.IsLoggedIn)
            {
                Debug.LogWarningFormat("Trying to set notifications setting to {0} while player is not logged in", value);
                return;
            }
            if (notificationsOn != value)
            {
                notificationsOn = value;
                if (value)
                    PlayerPrefs.SetInt(notificationsKey, 1);
                else
                    PlayerPrefs.SetInt(notificationsKey, 0);
            }
        }
    }

    public Languages DefaultLanguage
    {
        get
        {
            return defaultLanguage;
        }

        set
        {
            if (!PlayFabLogic.IsLoggedIn)
            {
                Debug.LogWarningFormat("Trying to set default languge to {0} while player is not logged in", value.Stringify());
                return;
            }

            if (value != defaultLanguage)
            {
                defaultLanguage = value;
                PlayerPrefs.SetInt(defaultLanguageKey, (int)value);
            }
        }
    }
    #endregion

    #region Unity methods
    private void OnEnable()
    {
        BetterToggle.ToggleValueChanged += BetterToggle_ToggleValueChanged;
        PlayFabLogic.LoggedIn += PlayFabLogic_LoggedIn;
    }

    private void OnDisable()
    {
        BetterToggle.ToggleValueChanged -= BetterToggle_ToggleValueChanged;
        PlayFabLogic.LoggedIn -= PlayFabLogic_LoggedIn;
    }
    #endregion

    /// <summary>
    /// The volume changes at once even before login, when the setter below ignores the value.
    /// </summary>
    public void ToggleSound(bool toggled)
    {
        AudioListener.volume = toggled ? 1 : 0;
        SoundOn = toggled;
    }

    public void ToggleNotifications(bool toggled)
    {
        NotificationsOn = toggled;
    }

    private void PlayFabLogic_LoggedIn(string playFabId)
    {
        // The notifications key is built from ProfileManager.LocalPlayFabId, the other two from
        // the id passed with the event.
        notificationsKey = string.Format("{0}_{1}", ProfileManager.LocalPlayFabId, "Notifications");
        soundKey = string.Format("{0}_{1}", playFabId, "Volume");
        defaultLanguageKey = string.Format("{0}_{1}", playFabId, "DefaultLanguage");

        soundOn = PlayerPrefs.GetInt(soundKey, 1) == 1;
        AudioListener.volume = soundOn ? 1 : 0;
        notificationsOn = PlayerPrefs.GetInt(notificationsKey, 1) == 1;
        defaultLanguage = (Languages)PlayerPrefs.GetInt(defaultLanguageKey, 1);

        settingsToggles[0].IsOn = SoundOn;
        settingsToggles[1].IsOn = NotificationsOn;

        // Language values start at 1, so a language's toggle sits at index value - 1.
        languageToggles[(int)DefaultLanguage - 1].IsOn = true;
    }

    #region External events
    private void BetterToggle_ToggleValueChanged(BetterToggle toggle)
    {
        switch (toggle.name)
        {
            case "En-Settings":
            case "Fr-Settings":
                // The language is the toggle's sibling index + 1, so the toggles must sit under
                // their parent in the order of Languages starting from 1.
                DefaultLanguage = (Languages)(toggle.transform.GetSiblingIndex() + 1);
                break;
        }
    }
    #endregion
}
