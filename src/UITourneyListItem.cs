/*
 * Fills one tournament list row from Init's arguments. It sets the player and opponent portraits,
 * the order number, an optional score, defeated styling and an optional save icon, and can strip
 * the row's animations.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITourneyListItem : MonoBehaviour
{
    #region references
    public int charID;
    public int opponentCharID;
    public Text opponentName;
    public Text score;
    public Text number;
    public Image charImageBG;
    public Image numberImageBG;
    public Image opponentImageBG;
    public Image charImage;
    public Image opponentImage;
    public Image crossIcon;
    public GameObject saveIcon;
    #endregion

    #region private members
    /// <summary>
    /// Grey row background and dark text colour used to style a defeated row.
    /// </summary>
    private Color defeatedRowBG = new Color(160/255f, 160/255f, 160/255f, 1);
    private Color defeatedText = new Color(23/255f, 55/255f, 65/255f, 1);
    #endregion

    /// <summary>
    /// A negative char id shows the unknown icon. Otherwise the icon name comes from the second
    /// segment of the unit prefab path, so "Units/Ninja" gives "icon_ninja". A positive fbID loads
    /// the opponent's social picture instead of a unit icon.
    /// </summary>
    public void Init(int charID, long fbID, int opponentCharID, string opponentName, int order, int exp, string score = "", bool isActive = false, bool defeated = false, bool saveIcon = false, bool dontAnimate = false)
    {
        this.charID = charID;
        this.opponentCharID = opponentCharID;
        this.opponentName.text = opponentName.ToUpper();
        number.text = order.ToString();

        if (charID < 0)
        {
            charImage.sprite = Resources.Load("Icon_Unknown", typeof(Sprite)) as Sprite;
        }
        else
        {
            charImage.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        }

        if (fbID > 0)
        {
            Singleton<SocialManager>.Instance.AssignPicture(opponentImage, fbID);
        }
        else
        {
            if (opponentCharID < 0)
            {
                opponentImage.sprite = Resources.Load("Icon_Unknown", typeof(Sprite)) as Sprite;
            }
            else
            {
                opponentImage.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(opponentCharID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
            }
        }

        // The player's portrait background stays visible only for the active or defeated row.
        if (!(isActive || defeated))
        {
            charImageBG.gameObject.SetActive(false);
        }

        this.score.text = score;

        // A non-empty score replaces the player's portrait with the score text.
        if (score.Length > 0)
        {
            this.score.enabled = true;
            charImage.enabled = false;
        }
        else
        {
            this.score.enabled = false;
        }

        if (defeated)
        {
            charImage.enabled = false;
            charImageBG.color = defeatedRowBG;
            opponentImageBG.color = defeatedRowBG;
            this.opponentName.color = defeatedText;
            crossIcon.gameObject.SetActive(true);
            numberImageBG.color = defeatedRowBG;
            number.color = Color.white;
        }
        else
        {
            crossIcon.gameObject.SetActive(false);
        }

        SetSaveIcon(saveIcon);

        // DestroyImmediate removes every AnimationSequence under the row during this call, before
        // any of them can run.
        if (dontAnimate)
        {
            AnimationSequence[] animations = GetComponentsInChildren<AnimationSequence>();

            for (int i = 0; i < animations.Length; i++)
            {
                DestroyImmediate(animations[i]);
            }
        }
    }

    /// <summary>
    /// Showing the icon re-lays out the opponent name rect through Functions.SetRect, using its
    /// current offsets and 35. Hiding only deactivates the icon.
    /// </summary>
    public void SetSaveIcon(bool state)
    {
        if (state)
        {
            RectTransform oppName = opponentName.rectTransform;
            Functions.SetRect(opponentName.rectTransform, oppName.offsetMin.x, -oppName.offsetMax.y, 35, oppName.offsetMin.y);
        }

        saveIcon.SetActive(state);
    }
}
