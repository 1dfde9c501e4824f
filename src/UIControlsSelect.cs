/*
 * Local multiplayer setup screen that toggles the shared control scheme and the rounds-to-win
 * value in the GameSettings singleton. The play button then starts a level, or opens level select
 * when the debugLevels option is set. Show routes the back button to unit selection and hides the
 * currency bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIControlsSelect : UIScreen
{
    public GameObject joyButtonON;
    public GameObject joyButtonOFF;
    public GameObject joyTextON;
    public GameObject joyTextOFF;

    public Image[] roundsSelection;

    public override void Show()
    {
        base.Show();

        Singleton<GameSettings>.Instance.multiplayerControls = ControllerType.JoyWalkSwing;

        // Show first forces JoyWalkSwing, so this toggle flips it to Standard and the screen opens
        // with the joy buttons set to false.
        OnSelectControls();

        Singleton<CurrencyBar>.Instance.SetBackButtonAction(OnBackSelected);
        Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
    }

    public void OnBackSelected()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
    }

    public void OnSelectControls()
    {
        if(Singleton<GameSettings>.Instance.multiplayerControls == ControllerType.Standard)
        {
            Singleton<GameSettings>.Instance.multiplayerControls = ControllerType.JoyWalkSwing;

            SetJoyButtons(true);
        }
        else
        {
            Singleton<GameSettings>.Instance.multiplayerControls = ControllerType.Standard;

            SetJoyButtons(false);
        }
    }

    void SetJoyButtons(bool state)
    {
        joyButtonON.SetActive(state);
        joyButtonOFF.SetActive(!state);

        joyTextOFF.SetActive(state);
        joyTextON.SetActive(!state);
    }

    public void OnSelectRounds(int index)
    {
        Singleton<GameSettings>.Instance.multiplayerRounds = index;

        // Indicator i lights when i + 2 <= index, so index 3 lights indicators 0 and 1, and index
        // 2 lights only indicator 0.
        for(int i = 0; i < roundsSelection.Length; i++)
        {
            if((i + 2) <= index)
                roundsSelection[i].enabled = true;
            else
                roundsSelection[i].enabled = false;
        }
    }

    public void OnPlayButton()
    {
        if (Singleton<GameSettings>.Instance.saveData.options.debugLevels)
        {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.LevelSelect);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);

            Singleton<GameSettings>.Instance.LoadLevel();

            // Analytics gets the rounds value last stored by OnSelectRounds; the debug path logs
            // nothing.
            Analytics.Instance.LocalMultiplayerStart(new System.Collections.Generic.Dictionary<string, object>() { { "rounds_to_win", Singleton<GameSettings>.Instance.multiplayerRounds } });
        }
    }
}
