/*
 * Lets the player view and change the nickname stored in GameSettings.playerData. On Show, a
 * non-empty social network name is sent to the server at once; otherwise the player edits the
 * field, and ending the edit submits the text. Each request waits on
 * DatabaseHandler.IE_RequestUpdateName and reads nameChangeResponse: "success" saves the name
 * locally and shows the OK button, while "notvalid" shows a localized error only for typed names.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class NameChangePopup : PopupTemplate 
{
    public Text title;
    public InputField nicknameField;
    public Text error;
    public Button nicknameEdit;
    public GameObject okButton;
    public Image fade;

    /// <summary>
    /// Cached in Show; both coroutines write the new nickname through it, so Show must run first.
    /// </summary>
    private GameSettings gs;

    public override void Show()
    {
        base.Show();

        this.gs = Singleton<GameSettings>.Instance;
        this.nicknameField.text = Singleton<GameSettings>.Instance.playerData.nickname;

        if(Singleton<SocialManager>.Instance.socialName.Length > 0)
        {
            StartCoroutine(TryProcessNameChange());
        }

        this.error.text = string.Empty;
    }

    public void ExecuteContinue()
    {
        // Clears the fade and unlocks popup hiding before closing.
        this.fade.enabled = false;
        Singleton<PopupManager>.Instance.CanHide = true;
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
    }

    public void OnButtonEditName()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1.0f);
        // "NewPlayer" is treated as a placeholder and cleared so the player types into an empty
        // field.
        if (this.nicknameField.text.Equals("NewPlayer"))
        {
            this.nicknameField.text = string.Empty;
        }

        this.nicknameField.interactable = true;
        this.nicknameField.ActivateInputField();
    }

    public void OnNicknameInputEndEdit()
    {
        // Locked while the request runs; both coroutines unlock it once the response arrives.
        this.nicknameField.interactable = false;
        StartCoroutine(ProcessNameChange());
    }

    private IEnumerator TryProcessNameChange()
    {
        this.nicknameEdit.interactable = false;

        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateName(Singleton<SocialManager>.Instance.socialName));

        // Only on success does the social name replace the field text and the stored nickname.
        if (Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("success"))
        {
            this.nicknameField.text = Singleton<SocialManager>.Instance.socialName;
            gs.playerData.nickname = this.nicknameField.text;

            this.okButton.SetActive(true);
            this.error.text = string.Empty;
        }
        else
        {
            if (Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("notvalid"))
            {
                // You already have a name.
            }
            else
            {
                this.error.text = string.Empty;
            }
        }

        this.nicknameEdit.interactable = true;
        this.nicknameField.interactable = true;
    }

    private IEnumerator ProcessNameChange()
    {
        // Blocks a new edit until this request's response is handled.
        this.nicknameEdit.interactable = false;

        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateName(nicknameField.text));

        if (Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("success"))
        {
            gs.playerData.nickname = this.nicknameField.text;
            this.okButton.SetActive(true);
            this.error.text = string.Empty;
        }
        else if (Singleton<DatabaseHandler>.Instance.nameChangeResponse.Equals("notvalid"))
        {
            this.error.text = ScriptLocalization.Get("nickNotValid");
        }
        else
        {
            this.error.text = string.Empty;
        }

        this.nicknameEdit.interactable = true;
        this.nicknameField.interactable = true;
    }
}
