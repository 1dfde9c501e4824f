/*
 * Debug options panel. The chest and level toggles each flip a flag in saveData.options and sync
 * their on and off buttons and labels. The chest toggle also shows or hides the CurrencyBar debug
 * chests. Show reads the current flags; the toggles change saveData in memory and do not call
 * SaveAll here.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPopup : PopupTemplate
{
    public InputField coinsField;
    public InputField gemsField;
    public InputField keysField;

    public GameObject chestsButtonON;
    public GameObject chestsButtonOFF;
    public GameObject chestsTextON;
    public GameObject chestsTextOFF;

    public GameObject levelsButtonON;
    public GameObject levelsButtonOFF;
    public GameObject levelsTextON;
    public GameObject levelsTextOFF;

    /// <summary>
    /// Cached in Show; the toggle handlers rely on Show having run first.
    /// </summary>
    private GameSettings gs;

    public override void Show()
    {
        base.Show();
        gs = Singleton<GameSettings>.Instance;
        SetChestButtons(gs.saveData.options.debugChests);
        SetLevelsButtons(gs.saveData.options.debugLevels);
    }

    public void ExecuteContinue()
    {
        Hide();
    }

    public void OnButtonChests()
    {
        gs.saveData.options.debugChests = !gs.saveData.options.debugChests;
        SetChestButtons(gs.saveData.options.debugChests);
    }

    public void OnButtonLevels()
    {
        gs.saveData.options.debugLevels = !gs.saveData.options.debugLevels;
        SetLevelsButtons(gs.saveData.options.debugLevels);
    }

    private void SetChestButtons(bool state)
    {
        chestsButtonON.SetActive(state);
        chestsButtonOFF.SetActive(!state);
        // Labels run opposite to the buttons: when the state is true, the OFF label shows.
        chestsTextOFF.SetActive(state);
        chestsTextON.SetActive(!state);
        Singleton<CurrencyBar>.Instance.debugChests.SetActive(state);
    }

    private void SetLevelsButtons(bool state)
    {
        levelsButtonON.SetActive(state);
        levelsButtonOFF.SetActive(!state);
        levelsTextOFF.SetActive(state);
        levelsTextON.SetActive(!state);
    }

    /// <summary>
    /// Index 0 reads the coins field, 1 the gems field and 2 the keys field; int.Parse throws
    /// FormatException on empty or non-numeric text.
    /// </summary>
    public void OnButtonAdd(int index)
    {
        int i = 0;

        switch (index)
        {
            case 0:
                i = int.Parse(coinsField.text);
                break;

            case 1:
                i = int.Parse(gemsField.text);
                break;

            case 2:
                i = int.Parse(keysField.text);
                break;
        }
    }

    public void OnButtonUnlockAll() {
    }
}
