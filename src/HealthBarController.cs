/*
 * Drives the two-sided fight HUD: health and armor bars, a low-health overlay, pulsing portrait
 * tweens, trophy indicators, and each side's name, portrait and rank badge. Setting a health or
 * armor property stores the value and shrinks that bar by moving one edge offset by a fraction of
 * a width measured in Start. The health setters also start tweens once health drops below fixed
 * fractions of the base value. On an online non-master client, Awake swaps the two panels and the
 * setters shrink the opposite edges. Start hides the container, measures the width and fills in
 * names and portraits by game mode, and SetVisibility(true) clears effects.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class HealthBarController : Singleton<HealthBarController>
{

    #region structs
    /// <summary>
    /// Widgets of one bar: the health and armor rects whose edge offsets are moved, plus two
    /// parallel trophy sets, one driven by SetStarsCount and one by UpdateTrophies.
    /// </summary>
    [System.Serializable]
    public struct HealthBarInfo {
        public RectTransform hpBarTransform;
        public RectTransform armorTransform;
        public GameObject[] trophyGOs;
        public Image[] trophyWinImages;
    }
    [System.Serializable]
    public struct PanelInfo {
        public HealthBarInfo hpBar;
        public Image icon;
        public Image FBIcon;
        public GameObject fbGo;
        public Text name;
        public RankBadge badge;
        public Image lowHealthOverlay;

        public TweenAlpha hpFlash;
        public TweenAlpha armorFlash;
        public TweenColor lowHealthAlpha;
        public TweenColor iconAlpha;
        public TweenColor fbIconAlpha;
        public TweenScale iconScale;
    } 
    #endregion

    #region instance variables
    public PanelInfo playerInfo;
    public PanelInfo enemyInfo;

    public RectTransform hpBarBGContainer;
    public GameObject container;

    public GameObject buttonWin;
    public GameObject buttonHelp;

    private float playerHealth;
    private float enemyHealth;

    private float playerArmor;
    private float enemyArmor;

    /// <summary>
    /// -1 marks "not measured yet"; Start reads the width once from playerInfo's health bar and
    /// every bar, health and armor on both sides, uses that one value.
    /// </summary>
    private float hpBarWidth = -1;
    #endregion
    #region properties
    /// <summary>
    /// Base values are the full-bar denominators for the setters below and must be set before the
    /// current values; a zero base makes the float division yield infinity or NaN offsets.
    /// </summary>
    public float PlayerBaseHealth { get; set; }
    public float EnemyBaseHealth { get; set; }
    public float PlayerBaseArmor { get; set; }
    public float EnemyBaseArmor { get; set; }

    public float PlayerHealth
    {
        get
        {
            return playerHealth;
        }

        set
        {
            playerHealth = value;

            // Empty fraction times width becomes the edge offset: width 200, base 100, health 25
            // gives 200 * 0.75 = 150, leaving 50 units visible; the client moves the right edge
            // inward with a negative offsetMax, otherwise the left edge moves right via offsetMin.
            if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient)
                playerInfo.hpBar.hpBarTransform.offsetMax = new Vector2(-this.hpBarWidth * (1.0f - playerHealth / this.PlayerBaseHealth), playerInfo.hpBar.hpBarTransform.offsetMax.y);
            else
                playerInfo.hpBar.hpBarTransform.offsetMin = new Vector2(this.hpBarWidth * (1.0f - playerHealth / this.PlayerBaseHealth), playerInfo.hpBar.hpBarTransform.offsetMin.y);
            
            // Below 75% of base, overlay alpha rises linearly from 0 at the threshold to 0.9 at
            // zero health; base 100 and health 37.5 give 0.9 - 37.5 * 0.012 = 0.45, and duration
            // 1.5 + (0.45 - 0.9) * 1.5 / -0.9 = 2.25, so the pulse ranges from 3.0 s near the
            // threshold to 1.5 s at zero.
            if (playerHealth < PlayerBaseHealth * 0.75f)
            {
                float overlayAlpha = 0.9f - playerHealth * (0.9f / (PlayerBaseHealth * 0.75f));
                Functions.SetColorAlpha(playerInfo.lowHealthOverlay, overlayAlpha);
                playerInfo.lowHealthAlpha.from.a = overlayAlpha;
                playerInfo.lowHealthAlpha.duration = 1.5f + (overlayAlpha - 0.9f) * 1.5f / -0.9f;


                // Started only when idle so repeated hits only retune the running tween; the image
                // is re-enabled first because ResetEffects disables it.
                if (!playerInfo.lowHealthAlpha.isRunning)
                {
                    playerInfo.lowHealthAlpha.currentImage.enabled = true;
                    playerInfo.lowHealthAlpha.PlayForward();
                }
            }

            // The setters never stop these tweens when health rises again; only ResetEffects does.
            if (playerHealth < PlayerBaseHealth * 0.4f)
            {
                // Unlike the thresholds, this divides by a fixed 100, not base health: health 30
                // gives 2.6 + (0.3 - 0.4) * 2.5 = 2.35 s, health 0 gives 1.6 s.
                float duration = 2.6f + ((playerHealth / 100) - 0.4f) * 1.0f / 0.4f;

                // Pulses whichever portrait is shown: the fbGo picture when that object is active,
                // otherwise the unit icon.
                if (playerInfo.fbGo.activeInHierarchy)
                {
                    playerInfo.fbIconAlpha.duration = duration;
                    if (!playerInfo.fbIconAlpha.isRunning)
                        playerInfo.fbIconAlpha.PlayForward();
                }
                else
                {
                    playerInfo.iconAlpha.duration = duration;
                    if (!playerInfo.iconAlpha.isRunning)
                        playerInfo.iconAlpha.PlayForward();
                }

                // The scale pulse runs for both portrait kinds.
                playerInfo.iconScale.duration = duration;
                if (!playerInfo.iconScale.isRunning)
                    playerInfo.iconScale.PlayForward();
            }
        }
    }

    public float EnemyHealth
    {
        get
        {
            return enemyHealth;
        }

        set
        {
            enemyHealth = value;

            // Mirror of the player setter: the host shrinks the enemy bar from the right, a client
            // from the left, matching the panels swapped in Awake.
            if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient) //For clients position is inverted
                enemyInfo.hpBar.hpBarTransform.offsetMin = new Vector2(this.hpBarWidth * (1.0f - enemyHealth / this.EnemyBaseHealth), enemyInfo.hpBar.hpBarTransform.offsetMin.y);
            else
                enemyInfo.hpBar.hpBarTransform.offsetMax = new Vector2(-this.hpBarWidth * (1.0f - enemyHealth / this.EnemyBaseHealth), enemyInfo.hpBar.hpBarTransform.offsetMax.y);
            
            if (enemyHealth < EnemyBaseHealth * 0.75f)
            {
                float overlayAlpha = 0.9f - enemyHealth * (0.9f / (EnemyBaseHealth * 0.75f));
                Functions.SetColorAlpha(enemyInfo.lowHealthOverlay, overlayAlpha);
                enemyInfo.lowHealthAlpha.from.a = overlayAlpha;
                enemyInfo.lowHealthAlpha.duration = 1.5f + (overlayAlpha - 0.9f) * 1.5f / -0.9f;
                if (!enemyInfo.lowHealthAlpha.isRunning)
                {
                    enemyInfo.lowHealthAlpha.currentImage.enabled = true;
                    enemyInfo.lowHealthAlpha.PlayForward();
                }
            }
            if (enemyHealth < EnemyBaseHealth * 0.4f)
            {
                float duration = 2.6f + ((enemyHealth / 100) - 0.4f) * 1.0f / 0.4f;

                if (enemyInfo.fbGo.activeInHierarchy)
                {
                    enemyInfo.fbIconAlpha.duration = duration;
                    if (!enemyInfo.fbIconAlpha.isRunning)
                        enemyInfo.fbIconAlpha.PlayForward();
                }
                else
                {
                    enemyInfo.iconAlpha.duration = duration;
                    if (!enemyInfo.iconAlpha.isRunning)
                        enemyInfo.iconAlpha.PlayForward();
                }
                enemyInfo.iconScale.duration = duration;
                if (!enemyInfo.iconScale.isRunning)
                    enemyInfo.iconScale.PlayForward();
            }
        }
    }

    public float PlayerArmor
    {
        get
        {
            return playerArmor;
        }

        set
        {
            playerArmor = value;

            // Same edge arithmetic as health against the base armor, with no overlay or tweens.
            if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient)
                playerInfo.hpBar.armorTransform.offsetMax = new Vector2(-this.hpBarWidth * (1.0f - playerArmor / this.PlayerBaseArmor), playerInfo.hpBar.armorTransform.offsetMax.y);
            else
                playerInfo.hpBar.armorTransform.offsetMin = new Vector2(this.hpBarWidth * (1.0f - playerArmor / this.PlayerBaseArmor), playerInfo.hpBar.armorTransform.offsetMin.y);
        }
    }

    public float EnemyArmor
    {
        get
        {
            return enemyArmor;
        }

        set
        {
            enemyArmor = value;

            if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient) //For clients position is inverted
                enemyInfo.hpBar.armorTransform.offsetMin = new Vector2(this.hpBarWidth * (1.0f - enemyArmor / this.EnemyBaseArmor), enemyInfo.hpBar.armorTransform.offsetMin.y);
            else
                enemyInfo.hpBar.armorTransform.offsetMax = new Vector2(-this.hpBarWidth * (1.0f - enemyArmor / this.EnemyBaseArmor), enemyInfo.hpBar.armorTransform.offsetMax.y);
        }
    }

    /// <summary>
    /// Clears both sides to a calm state: overlay alpha 0, overlay tweens stopped and hidden,
    /// portrait color and scale put back to each tween's starting value; only the portrait that
    /// fbGo currently selects has its color restored.
    /// </summary>
    public void ResetEffects()
    {
        // reset low health blurs
        Functions.SetColorAlpha(this.playerInfo.lowHealthOverlay, 0);
        // The overlay image is hidden only when its tween was running, matching the setter that
        // enables it before playing.
        if (this.playerInfo.lowHealthAlpha.isRunning)
        {
            this.playerInfo.lowHealthAlpha.Stop();
            this.playerInfo.lowHealthAlpha.currentImage.enabled = false;
        }
        Functions.SetColorAlpha(this.enemyInfo.lowHealthOverlay, 0);
        if (this.enemyInfo.lowHealthAlpha.isRunning)
        {
            this.enemyInfo.lowHealthAlpha.Stop();
            this.enemyInfo.lowHealthAlpha.currentImage.enabled = false;
        }

        // reset icons
        if (this.playerInfo.fbGo.activeInHierarchy)
        {
            this.playerInfo.fbIconAlpha.currentImage.color = this.playerInfo.fbIconAlpha.from;
            if (this.playerInfo.fbIconAlpha.isRunning)
                this.playerInfo.fbIconAlpha.Stop();
        }
        else
        {
            this.playerInfo.iconAlpha.currentImage.color = this.playerInfo.iconAlpha.from;
            if (this.playerInfo.iconAlpha.isRunning)
                this.playerInfo.iconAlpha.Stop();
        }
        // Stopped before the scale is written back so a running tween cannot overwrite the
        // restored value.
        if (this.playerInfo.iconScale.isRunning)
            this.playerInfo.iconScale.Stop();
        this.playerInfo.iconScale.currentTransform.localScale = this.playerInfo.iconScale.from;



        if (this.enemyInfo.fbGo.activeInHierarchy)
        {
            this.enemyInfo.fbIconAlpha.currentImage.color = this.enemyInfo.fbIconAlpha.from;
            if (this.enemyInfo.fbIconAlpha.isRunning)
                this.enemyInfo.fbIconAlpha.Stop();
        }
        else
        {
            this.enemyInfo.iconAlpha.currentImage.color = this.enemyInfo.iconAlpha.from;
            if (this.enemyInfo.iconAlpha.isRunning)
                this.enemyInfo.iconAlpha.Stop();
        }
        if (this.enemyInfo.iconScale.isRunning)
            this.enemyInfo.iconScale.Stop();
        this.enemyInfo.iconScale.currentTransform.localScale = this.enemyInfo.iconScale.from;
    }
    #endregion

    #region methods
    /// <summary>
    /// Runs before Start, so every later read of playerInfo or enemyInfo on a client, including the
    /// width measurement and all setters, sees the swapped panels.
    /// </summary>
    void Awake()
    {
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !PhotonNetwork.isMasterClient) //change player and enemy settings
        {
            PanelInfo aux = playerInfo;
            playerInfo = enemyInfo;
            enemyInfo = aux;
        }
    }

    public void Start()
    {
        // Container stays hidden until a caller shows it; SetVisibility(true) also clears leftover
        // effects.
        SetVisibility(false);

        // The -1 check makes the measurement happen once even if Start is called again, since it
        // is public.
        if (hpBarWidth < 0)
            hpBarWidth = playerInfo.hpBar.hpBarTransform.rect.width;

        // Both picture objects start inactive; branches below activate them only when a usable id
        // exists.
        this.playerInfo.fbGo.SetActive(false);
        this.enemyInfo.fbGo.SetActive(false);

        // The picture path needs the options face type set to FB_ONLY and a non-empty id; if the
        // id fails to parse or is not positive, fbGo stays active with no picture assigned.
        if (Singleton<GameSettings>.Instance.saveData.options.faceType == (int)FaceType.FB_ONLY && Singleton<GameSettings>.Instance.playerData.fbID.Length > 0)
        {
            this.playerInfo.icon.enabled = false;
            this.playerInfo.fbGo.SetActive(true);

            long fbID = 0;

            if (long.TryParse(Singleton<GameSettings>.Instance.playerData.fbID, out fbID) && fbID > 0)
                Singleton<SocialManager>.Instance.AssignPicture(playerInfo.FBIcon, fbID);
        }
        else
        {
            // Icon resource name is "icon_" plus the second '/'-separated segment of the unit
            // prefab path, lowercased, e.g. "Units/Knight" gives "icon_knight"; a path without '/'
            // throws, and a missing resource leaves a null sprite.
            this.playerInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.selectedUnitUniqueID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        }

        this.playerInfo.name.text = Singleton<GameSettings>.Instance.playerData.nickname.ToUpper();

        //set enemy
        if (Singleton<GameSettings>.Instance.selectedTournament < 0 && !Singleton<GameSettings>.Instance.isChallengeGame) // Zone Battle
        {
            this.enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.GetBossData(Singleton<GameSettings>.Instance.selectedArea).uniqueID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
            this.enemyInfo.name.text = Singleton<GameSettings>.Instance.GetBossData(Singleton<GameSettings>.Instance.selectedArea).bossName.ToUpper();
            this.enemyInfo.badge.gameObject.SetActive(false);
            this.playerInfo.badge.SetBadge(Singleton<GameSettings>.Instance.playerData.exp);
        }
        else if (Singleton<GameSettings>.Instance.isChallengeGame) // Challenge
        {
            var opponentData = Singleton<GameSettings>.Instance.challengeGameData.GetOpponentPlayerData();
            // Empty and "0" both mean no picture; any other value goes through long.Parse, which
            // throws on non-numeric text.
            if (opponentData.playerFBID != string.Empty && opponentData.playerFBID != "0")
            {
                this.enemyInfo.fbGo.SetActive(true);
                this.enemyInfo.icon.enabled = false;

                long fbID = long.Parse(opponentData.playerFBID);
                Singleton<SocialManager>.Instance.AssignPicture(enemyInfo.FBIcon, fbID);
            }
            else
            {
                this.enemyInfo.fbGo.SetActive(false);
                this.enemyInfo.icon.enabled = true;

                this.enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(opponentData.GetCharIDForBiggestScore()).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
            }

            this.enemyInfo.name.text = opponentData.playerName.ToUpper();
            this.enemyInfo.badge.SetBadge(opponentData.exp);
            this.playerInfo.badge.SetBadge(Singleton<GameSettings>.Instance.playerData.exp);
        }
        else if (!Singleton<GameSettings>.Instance.isLocalMultiplayerGame && !Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) // Tournaments
        {
            // Tournament opponent is opponents[currentOpponentIndex]; a positive fbID there
            // selects the picture, otherwise its charID picks the icon.
            if (Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].fbID > 0)
            {
                this.enemyInfo.fbGo.SetActive(true);
                this.enemyInfo.icon.enabled = false;
                Singleton<SocialManager>.Instance.AssignPicture(this.enemyInfo.FBIcon, Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].fbID);
            }
            else
            {
                this.enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
            }

            this.enemyInfo.name.text = Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].name.ToUpper();
            this.playerInfo.badge.SetBadge(Singleton<GameSettings>.Instance.playerData.exp);
            this.enemyInfo.badge.SetBadge(Singleton<GameSettings>.Instance.Tournament.opponents[Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex].exp);


            // Personalize for tutorial
            if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.NotPlayed)
            {
                this.playerInfo.name.text = ScriptLocalization.Get("youTitle");
                this.enemyInfo.name.text = ScriptLocalization.Get("trainingTitle");
            }
        }
        else if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
        {
            // The "playerTitle" string is formatted with the side number; the player icon keeps
            // the sprite set above from selectedUnitUniqueID, while the enemy icon comes from
            // player 1's selected unit.
            this.playerInfo.name.text = string.Format(ScriptLocalization.Get("playerTitle"), "1");
            this.enemyInfo.name.text = string.Format(ScriptLocalization.Get("playerTitle"), "2");

            this.enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(1).uniqueID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;

            this.playerInfo.badge.gameObject.SetActive(false);
            this.enemyInfo.badge.gameObject.SetActive(false);
        }
        else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
        {
            this.playerInfo.name.text = PhotonNetwork.player.NickName.ToUpper();
            this.enemyInfo.name.text = PhotonNetwork.otherPlayers[0].NickName.ToUpper();

            // Only the first entry of otherPlayers is used as the opponent.
            long fbID = 0;
            if (long.TryParse((string)PhotonNetwork.otherPlayers[0].CustomProperties["facebookID"], out fbID) && fbID > 0)
            {
                Singleton<SocialManager>.Instance.AssignPicture(this.enemyInfo.FBIcon, fbID);
                this.enemyInfo.icon.enabled = false;
                this.enemyInfo.fbGo.SetActive(true);
            }
            // A separate check instead of an else: TryParse leaves fbID at 0 on failure, so both
            // unparsable and non-positive ids fall through to the unit icon.
            if (fbID <= 0)
            {
                this.enemyInfo.icon.sprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab((int)PhotonNetwork.otherPlayers[0].CustomProperties["characterID"]).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
            }
            this.playerInfo.badge.gameObject.SetActive(false);
            this.enemyInfo.badge.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the first starsCount trophy objects on both sides, e.g. 3 turns on indices 0 to 2 and
    /// off 3 and 4; the fixed bound of 5 requires at least five entries in each trophyGOs array.
    /// </summary>
    public void SetStarsCount(int starsCount)
    {
        for (int i = 0; i < 5; i++)
        {
            bool value = false;
            if (i < starsCount)
                value = true;
            this.playerInfo.hpBar.trophyGOs[i].SetActive(value);
            this.enemyInfo.hpBar.trophyGOs[i].SetActive(value);
        }
    }

    /// <summary>
    /// Effects are reset only when showing, so hiding leaves tween state as it was.
    /// </summary>
    public void SetVisibility(bool state)
    {
        this.container.SetActive(state);
        if (state)
        {
            ResetEffects();
        }
    }

    public void UpdatePlayerTrophies(int wins)
    {  
        UpdateTrophies(playerInfo.hpBar, wins);
    }

    public void UpdateEnemyTrophies(int wins)
    {
        UpdateTrophies(enemyInfo.hpBar, wins);
    }

    /// <summary>
    /// hpBar arrives as a struct copy, but its arrays are shared references, so enabling images
    /// here changes the panel's real images; wins 2 enables indices 0 and 1, wins 0 or less
    /// disables all.
    /// </summary>
    private void UpdateTrophies(HealthBarInfo hpBar, int wins)
    {
        for (int i = 0; i < hpBar.trophyWinImages.Length; i++)
        {
            var value = false;
            if (i < wins)
                value = true;
            hpBar.trophyWinImages[i].enabled = value;
        }
    }

    /// <summary>
    /// Each call replays the flash tween from its start; the four flash methods differ only in side
    /// and bar.
    /// </summary>
    public void PlayerHPFlashEffect()
    {
        playerInfo.hpFlash.PlayForward();
    }

    public void PlayerArmorFlashEffect()
    {
        playerInfo.armorFlash.PlayForward();
    }

    public void EnemyHPFlashEffect()
    {
        enemyInfo.hpFlash.PlayForward();
    }

    public void EnemyArmorFlashEffect()
    {
        enemyInfo.armorFlash.PlayForward();
    } 
    #endregion
}
