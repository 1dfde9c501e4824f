/*
 * Fills one compact battle-result row from an AttackResult: the outcome colour and icon, the
 * opponent's name, level and picture, the area tint, and an optional consumables badge. Init is
 * the only entry point and does all of the work in one pass. Each call appends a new consumable
 * item instead of replacing one, so a row is meant to be initialised once.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIBattleResultItem : MonoBehaviour
{
    /// <summary>
    /// Compact version of Battle result list item.
    /// </summary>
    public Image background;

    public Image areaIcon;
    public Text areaText;

    public Image resultIconBG;
    public Image[] resultIcons;

    public int opponentCharID;
    public Text opponentName;
    public Text opponentLevel;
    public Image opponentImage;

    public GameObject exp;
    public Transform consumablesContainer;
    public Transform consumablePrefab;

    private int areaIndex;
    private int tourneyIndex;

    private Color defeatColor = new Color(226f / 255f, 69f / 255f, 42f / 255f, 255f / 255f);
    private Color defendedColor = new Color(134f / 255f, 190f / 255f, 80f / 255f, 255f / 255f);

    public void Init(AttackResult ar, bool bg)
    {
        // Only a strictly lower own score counts as a defeat, so a tie such as 10 vs 10 takes the
        // defended branch.
        bool defeated = (ar.myScore < ar.opponentScore) ? true : false;
        areaIndex = ar.areaID;
        tourneyIndex = ar.tournamentID;
        opponentCharID = ar.opponentCharID;

        opponentName.text = ar.opponentName.ToUpper();
        opponentLevel.text = string.Format(ScriptLocalization.Get("levelTitle"), ar.opponentLevel.ToString());

        // The tournament index is zero-based but is shown one-based, so index 0 displays "1".
        areaText.text = (tourneyIndex+1).ToString();

        // If WorldMap
        if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            // The tint is copied from the world map's UIArea at areaIndex only while that screen
            // is current; otherwise the prefab colours stay.
            areaIcon.color = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[areaIndex].unlockedColor;
            areaText.color = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[areaIndex].textColor;
        }

        // The picture comes from the social picture when the ID is positive, otherwise from the
        // unknown icon for a negative character ID, otherwise from the icon named after the
        // lowercased second segment of the unit prefab path.
        if (ar.opponentFBID > 0)
        {
            Singleton<SocialManager>.Instance.AssignPicture(opponentImage, ar.opponentFBID);
        }
        else if (opponentCharID < 0)
        {
            opponentImage.sprite = Resources.Load("Icon_Unknown", typeof(Sprite)) as Sprite;
        }
        else
        {
            opponentImage.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(opponentCharID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        }


        if (defeated)
        {
            resultIconBG.color = defeatColor;

            // resultIcons needs at least two entries: index 0 marks a defeat and index 1 a
            // defence.
            resultIcons[0].enabled = true;
            resultIcons[1].enabled = false;

            // Init only hides exp; the defended branch leaves it as it was.
            exp.SetActive(false);
        }
        else
        {
            resultIconBG.color = defendedColor;

            resultIcons[0].enabled = false;
            resultIcons[1].enabled = true;
        }

        if (bg)
        {
            background.enabled = true;
        }
        else
        {
            background.enabled = false;
        }

        if (ar.consumables.Length > 0)
        {
            int consumableCount = 0;
            // A non-numeric string leaves the count at 0, so "abc" adds no item, just as "0" does.
            int.TryParse(ar.consumables, out consumableCount);

            if (consumableCount > 0)
            {
                Transform t = Instantiate(consumablePrefab);
                t.SetParent(consumablesContainer);
                // Scale is reset to one because SetParent keeps the world scale by default.
                t.localScale = Vector3.one;

                UIConsumableItem cons = t.GetComponent<UIConsumableItem>();
                cons.Init(consumableCount);
            }
        }
    }
}
