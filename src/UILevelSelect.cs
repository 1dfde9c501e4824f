/*
 * Level picker that maps a button index to a scene name and starts GameSettings' IE_LoadGame
 * coroutine on this component. UIControlsSelect opens it when the debugLevels option is set, and
 * its back button returns to unit selection.
 */
using UnityEngine;

public class UILevelSelect : UIScreen
{
    /// <summary>
    /// Matches the eleven cases in OnlevelSelected, indexes 0 to 10.
    /// </summary>
    public const int numOfLevels = 11;

    public override void Show()
    {
        base.Show();

        // Unlike UIControlsSelect, this screen leaves the currency bar's visibility as it is.
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(OnBackSelected);
    }

    public void OnBackSelected()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
    }

    public void OnlevelSelected(int index)
    {

        switch (index)
        {
            case 0:
                // The coroutine runs on this screen's MonoBehaviour, so it stops if this object is
                // deactivated or destroyed before the load finishes.
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Stadion"));
                break;
            case 1:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("City_Train"));
                break;
            case 2:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("City_Roof"));
                break;
            case 3:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("City_Street"));
                break;
            case 4:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Industrial_Scrapyard"));
                break;
            case 5:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Industrial_Spalovna"));
                break;
            case 6:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Olympus_Tennis"));
                break;
            case 7:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Cave"));
                break;
            case 8:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Cliff"));
                break;
            case 9:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Forest"));
                break;
            case 10:
                StartCoroutine(Singleton<GameSettings>.Instance.IE_LoadGame("Wildlands_Village"));
                break;
            // Any index outside 0 to 10, including negatives, loads nothing and leaves the screen
            // as it is.
            default:
                break;
        }
            
    }
}
