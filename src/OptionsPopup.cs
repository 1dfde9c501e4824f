/*
 * Shows the player's options and applies changes to them: sound, music, battery saver, face type,
 * Facebook link, nickname, language and the SocialManager sign-in button. Show caches
 * GameSettings.Instance in gs and draws every control from the saved values, so it must run before
 * any handler that reads gs. Each toggle handler flips a flag in gs.saveData.options and redraws
 * its pair of objects. Face theme changes go out as DatabaseHandler requests and only take effect
 * when FaceThemeResponse is called back. ExecuteContinue saves everything and reloads the game if
 * the language changed, while Update polls the sign-in state every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class OptionsPopup : PopupTemplate
{
    // PLAYER DATA //
    public Text playerID;

    /// <summary>
    /// Locked in Show and at end of edit; only OnButtonEditName unlocks it. Show displays the
    /// nickname uppercased.
    /// </summary>
    public InputField nicknameField;
    /// <summary>
    /// Disabled while a name change request is in flight and re-enabled whatever the response.
    /// </summary>
    public Button nicknameEdit;

    // SOUND OPTION //
    public GameObject soundButtonON;
    /// <summary>
    /// Each ON/OFF pair is driven by SetSoundButtons so that exactly one object of the pair is
    /// active.
    /// </summary>
    public GameObject soundButtonOFF;

    /// <summary>
    /// The text pair is set the other way round from the button pair: soundTextOFF is active when
    /// sound is on.
    /// </summary>
    public GameObject soundTextON;
    public GameObject soundTextOFF;

    // MUSIC OPTION //
    public GameObject musicButtonON;
    public GameObject musicButtonOFF;

    public GameObject musicTextON;
    public GameObject musicTextOFF;

    // BATTERY OPTION //
    public GameObject batteryButtonON;
    public GameObject batteryButtonOFF;

    public GameObject batteryTextON;
    public GameObject batteryTextOFF;

    // FACE OPTION //
    public Button faceCharacter;
    public Button faceFB;

    /// <summary>
    /// faceButtonFB is shown when faceType is 1, and faceButtonCharacter otherwise.
    /// </summary>
    public GameObject faceButtonCharacter;
    public GameObject faceButtonFB;

    public GameObject faceTextCharacter;
    public GameObject faceTextFB;

    // FB OPTION //
    public GameObject fbStatus;
    /// <summary>
    /// Tinted black when Facebook is not logged in; otherwise filled by UpdateFBPicture.
    /// </summary>
    public Image fbProfile;

    public Text fbDefault;

    public Button facebook;
    public Text facebookState;

    // LANGUAGES //
    public Image[] languages;

    [Header("Resources")]
    public Sprite buttonBlue;
    public Sprite buttonRed;
    public Sprite buttonBluePressed;
    public Sprite buttonRedPressed;

    /// <summary>
    /// Marks the selected language image; all other language images are set to white.
    /// </summary>
    public Color disabledLanguageColor;

    //GPGS
    [Header("GPGS")]
    public Sprite signedInSprite;
    public Sprite signedOutSprite;
    public Color signedInColor;
    public Color signedOutColor;
    public Image gpgsStateImage;
    public Text gpgsButtonText;
    /// <summary>
    /// Hidden by Update whenever SocialManager.Instance is null.
    /// </summary>
    public GameObject gpgsButtonGo;

    // PRIVATE VARS //
    private GameSettings gs;

    /// <summary>
    /// True when the language picked in this session differs from currentLanguage; ExecuteContinue
    /// reloads the game only in that case.
    /// </summary>
    private bool changedLanguage;
    /// <summary>
    /// Language code captured at Show, used as the baseline for changedLanguage.
    /// </summary>
    private string currentLanguage;

    /// <summary>
    /// Starts false and holds the last seen isSignedIn, so Update refreshes the sign-in button only
    /// when it flips.
    /// </summary>
    private bool lastGPGSState;

    // POPUP BASIC FUNCTIONS //
    public override void Show()
    {
        base.Show();

        // Every handler below reads gs, so they depend on Show having run first.
        gs = GameSettings.Instance;

        // Set PlayerID from playerData
        playerID.text = "#" + gs.playerData.id;

        // Nickname
        nicknameField.text = gs.playerData.nickname.ToUpper();
        nicknameField.interactable = false;

        // Sound Button
        SetSoundButtons(gs.saveData.options.sound);

        // Music Button
        SetMusicButtons(gs.saveData.options.music);

        // Battery Saver Button
        SetBatteryButton(gs.saveData.options.batterySaver);

        // Face Type Button
        SetFaceButton(gs.saveData.options.faceType == 1 ? true : false);

        // Facebook Button
        SetFacebookButton(SocialManager.Instance.IsFBInitializedAndLogged());

        // Language Button
        List<string> availableLanguages = I2.Loc.LocalizationManager.GetAllLanguagesCode();
        // Index i is reused as the index into the languages images, so that array must follow the
        // same order as the code list. Passing true only recolors the buttons and does not switch
        // the language.
        for (int i = 0; i < availableLanguages.Count; ++i)
        {
            if (availableLanguages[i].Equals(I2.Loc.LocalizationManager.CurrentLanguageCode))
                SetLanguage(i, true);
        }

        // Snapshot taken after the loop; since that loop only updates the GUI, changedLanguage
        // starts false.
        currentLanguage = I2.Loc.LocalizationManager.CurrentLanguageCode;
        changedLanguage = false;

        UpdateGPGSButton();
    }

    public void ExecuteContinue()
    {
        Hide();

        GameSettings.Instance.SaveAll();

        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        // A language switch needs a full reload, so it happens only after saving.
        if (changedLanguage)
            GameSettings.Instance.ReloadWholeGameNonStatic();
    }

    // OPTIONS FUNCTIONS //
    // SOUND //
    public void OnButtonSound()
    {
        gs.saveData.options.sound = !gs.saveData.options.sound;

        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        SetSoundButtons(gs.saveData.options.sound);
    }

    // MUSIC //
    public void OnButtonMusic()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        gs.saveData.options.music = !gs.saveData.options.music;

        // Turning music on restarts the menu music and the band animation together, so they start
        // in step.
        if (gs.saveData.options.music)
        {
            AudioManager.Instance.PlayMusic(AudioMenu.Instance.music);  //play Menu music when music is reactivated in pause
            BandController.Instance.RestartAnimation();
        }
        else
        {
            AudioManager.Instance.StopMusic();
        }

        SetMusicButtons(gs.saveData.options.music);
    }

    // BATTERY SAVER //
    public void OnButtonBattery()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        gs.saveData.options.batterySaver = !gs.saveData.options.batterySaver;

        SetBatteryButton(gs.saveData.options.batterySaver);

        // Applies the new flag right away rather than waiting for ExecuteContinue.
        GameSettings.Instance.SetBatterySaver();
    }

    // FACE TYPE //
    public void OnButtonFace()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        // Both face buttons stay disabled until the database answers through FaceThemeResponse.
        faceCharacter.interactable = false;
        faceFB.interactable = false;

        // Requests the other theme: a faceType of 0 asks for 1, and any other value asks for 0.
        DatabaseHandler.Instance.RequestUpdateFaceTheme(gs.saveData.options.faceType == 0 ? 1 : 0);
    }

    // FACKBOOK LOGIN/LOGOUT //
    public void OnButtonFacebook()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        // Stays disabled until the login or logout callback runs.
        facebook.interactable = false;

        if (SocialManager.Instance.IsFBInitializedAndLogged())
        {
            SocialManager.Instance.LogoutFacebook(LogoutCallback);
        }
        else
        {
            SocialManager.Instance.LoginFacebook(LoginCallback);
        }
    }

    private void LoginCallback()
    {
        facebook.interactable = true;

        // A successful login switches the face theme to 1 (the faceButtonFB state).
        if (SocialManager.Instance.IsFBInitializedAndLogged())
        {
            DatabaseHandler.Instance.RequestUpdateFaceTheme(1);
        }

        SetFacebookButton(SocialManager.Instance.IsFBInitializedAndLogged());
    }

    private void LogoutCallback()
    {
        facebook.interactable = true;

        // An fbID of "0" is read as no account; UpdateFBPicture skips any id that is not above 0.
        GameSettings.Instance.playerData.fbID = "0";
        DatabaseHandler.Instance.RequestUpdateFBID("0");
        DatabaseHandler.Instance.RequestUpdateFaceTheme(0);

        SetFacebookButton(SocialManager.Instance.IsFBInitializedAndLogged());
    }

    // CHANGE NAME //
    public void OnButtonEditName()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        nicknameField.interactable = true;
        nicknameField.ActivateInputField();
    }

    public void OnNicknameInputEndEdit()
    {
        nicknameField.interactable = false;

        // The request is only started when the typed text differs from the stored nickname.
        if (nicknameField.text.CompareTo(gs.playerData.nickname) != 0)
            StartCoroutine(ProcessNameChange());
    }

    /// <summary>
    /// Waits for the database coroutine, then reads nameChangeResponse. "success" stores the new
    /// name, "notvalid" restores the old name in the field, and any other value leaves the typed
    /// text in place. The edit button is re-enabled in every branch.
    /// </summary>
    private IEnumerator ProcessNameChange()
    {
        nicknameEdit.interactable = false;

        yield return StartCoroutine(DatabaseHandler.Instance.IE_RequestUpdateName(nicknameField.text));

        if (DatabaseHandler.Instance.nameChangeResponse.Equals("success"))
        {
            gs.playerData.nickname = nicknameField.text;
            nicknameEdit.interactable = true;
        }
        else if (DatabaseHandler.Instance.nameChangeResponse.Equals("notvalid"))
        {
            nicknameField.text = gs.playerData.nickname;
            nicknameEdit.interactable = true;
        }
        else
        {
            nicknameEdit.interactable = true;
        }
    }

    // SUPPORT //
    public void OnButtonSupport()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);

        Functions.MailUs();
    }

    // SET STATE //
    private void SetSoundButtons(bool state)
    {
        soundButtonON.SetActive(state);
        soundButtonOFF.SetActive(!state);

        // The sound ON text is shown while sound is off, and the OFF text while it is on.
        soundTextOFF.SetActive(state);
        soundTextON.SetActive(!state);
    }

    private void SetMusicButtons(bool state)
    {
        musicButtonON.SetActive(state);
        musicButtonOFF.SetActive(!state);

        musicTextOFF.SetActive(state);
        musicTextON.SetActive(!state);
    }

    private void SetBatteryButton(bool state)
    {
        batteryButtonON.SetActive(state);
        batteryButtonOFF.SetActive(!state);

        batteryTextOFF.SetActive(state);
        batteryTextON.SetActive(!state);
    }

    /// <summary>
    /// state true means faceType 1. When Facebook is logged in, the character button is enabled and
    /// the profile picture is loaded. Otherwise the character button is disabled and the black
    /// profile tint and default label are shown.
    /// </summary>
    private void SetFaceButton(bool state)
    {
        faceButtonCharacter.SetActive(!state);
        faceButtonFB.SetActive(state);

        faceTextFB.SetActive(!state);
        faceTextCharacter.SetActive(state);

        if (SocialManager.Instance.IsFBInitializedAndLogged())
        {
            faceButtonCharacter.GetComponent<Button>().interactable = true;
            UpdateFBPicture();
        }
        else
        {
            faceButtonCharacter.GetComponent<Button>().interactable = false;
            fbProfile.color = Color.black;
            fbDefault.enabled = true;
        }
    }

    /// <summary>
    /// Called back once a face theme request finishes. On success it redraws, stores the type and
    /// saves. In either case it re-enables the face buttons, with faceCharacter enabled only while
    /// Facebook is logged in.
    /// </summary>
    public void FaceThemeResponse(bool success, int type)
    {
        if (success)
        {
            SetFaceButton(type == 0 ? false : true);

            gs.saveData.options.faceType = type;
            GameSettings.Instance.SaveAll();
        }

        if (SocialManager.Instance.IsFBInitializedAndLogged())
        {
            faceCharacter.interactable = true;
        }
        else
        {
            faceCharacter.interactable = false;
        }

        faceFB.interactable = true;
    }

    public void UpdateFBPicture()
    {
        long fbID = 0;

        // Empty, non-numeric or "0" ids fail here, so the picture and default label stay as they
        // were. For example, "0" parses to 0 and fails the > 0 test.
        if (long.TryParse(GameSettings.Instance.playerData.fbID, out fbID) && fbID > 0)
        {
            SocialManager.Instance.AssignPicture(fbProfile, fbID);
            fbDefault.enabled = false;
        }
    }

    /// <summary>
    /// Logged in shows the status object. Logged out shows the connect button with blue sprites and
    /// a localized label. Either way, the face controls are redrawn afterwards.
    /// </summary>
    private void SetFacebookButton(bool state)
    {
        if (state)
        {
            fbStatus.gameObject.SetActive(true);
            facebook.gameObject.SetActive(false);
        }
        else
        {
            facebook.gameObject.SetActive(true);
            fbStatus.gameObject.SetActive(false);

            // spriteState is a struct copy, so it has to be assigned back for the pressed sprite
            // to take effect.
            var spriteState = facebook.spriteState;
            facebook.image.sprite = buttonBlue;
            spriteState.pressedSprite = buttonBluePressed;
            facebook.spriteState = spriteState;

            facebookState.text = ScriptLocalization.Get("buttonFBConnect");
        }

        SetFaceButton(gs.saveData.options.faceType == 1 ? true : false);
    }


    // LANGUAGES //
    public void SetLanguage(int index)
    {
        // Single-argument entry point that really switches the language, not just the GUI.
        SetLanguage(index, false);
    }

    public void SetLanguage(int index, bool updateGUIOnly = false)
    {
        // All buttons are whitened first, then only the chosen index gets disabledLanguageColor.
        SetlanguageButtonsColor(Color.white);
        SetlanguageButtonsColor(disabledLanguageColor, index);

        if (!updateGUIOnly)
        {
            List<string> availableLanguages = I2.Loc.LocalizationManager.GetAllLanguages();
            // Selects by index into the language names from GetAllLanguages, then compares codes
            // below.
            I2.Loc.LocalizationManager.CurrentLanguage = availableLanguages[index];

            // For example, with "en" at Show, picking "fr" sets changedLanguage to true and
            // picking "en" again sets it back to false.
            if (!currentLanguage.Equals(I2.Loc.LocalizationManager.CurrentLanguageCode))
                changedLanguage = true;
            else
                changedLanguage = false;
        }
    }

    /// <summary>
    /// The default exclusiveIndex of -1 matches no index, so every image gets the color.
    /// </summary>
    void SetlanguageButtonsColor(Color color, int exclusiveIndex = -1)
    {
        for (int i = 0; i < languages.Length; ++i)
        {
            if (i != exclusiveIndex)
                languages[i].color = color;
        }
    }

    void Update()
    {
        // Refreshes the sign-in button only on a change of isSignedIn and then records the new
        // state.
        if (SocialManager.Instance != null)
        {
            if (lastGPGSState != SocialManager.Instance.isSignedIn)
            {
                UpdateGPGSButton();
                lastGPGSState = SocialManager.Instance.isSignedIn;
            }
        }
        else
        {
            if (gpgsButtonGo.activeSelf) gpgsButtonGo.SetActive(false);
        }
    }

    void UpdateGPGSButton()
    {
        // Re-shows the button whenever SocialManager exists, then sets its label, color and sprite
        // from isSignedIn.
        if (SocialManager.Instance != null && !gpgsButtonGo.activeSelf) gpgsButtonGo.SetActive(true);

        if (gpgsButtonGo.activeSelf)
        {
            if (SocialManager.Instance.isSignedIn)
            {
                gpgsButtonText.text = "SIGN OUT";
                gpgsButtonText.color = signedInColor;
                gpgsStateImage.sprite = signedInSprite;
            }
            else
            {
                gpgsButtonText.text = "SIGN IN";
                gpgsButtonText.color = signedOutColor;
                gpgsStateImage.sprite = signedOutSprite;
            }
        }
    }

    /// <summary>
    /// Only toggles sign-in; the label updates later when Update sees isSignedIn change.
    /// </summary>
    public void OnGPGSButtonClicked()
    {
        if (SocialManager.Instance.isSignedIn)
        {
            SocialManager.Instance.SignOut();
        }
        else
        {
            SocialManager.Instance.SignIn();
        }
    }
}
