/*
 * Online matchmaking lobby built on Photon. Show connects, fills the local player's card and
 * subscribes to Photon events, and Update then polls the room each frame. Once a second player has
 * published characterID, the opponent card is filled and faded in. The master client runs a
 * 3-second countdown that closes the room and broadcasts a LoadLevel event, and each subscribed
 * client loads the named level in OnEventCall. Hide and OnDestroy remove the subscription.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;

public class UILobby : UIScreen
{
    [SerializeField]
    private LobbyPlayer localPlayer;
    [SerializeField]
    private LobbyPlayer remotePlayer;
    [SerializeField]
    [Space(20)]
    private GameObject searchingGO;

    private bool _refreshOpponent = true;
    /// <summary>
    /// Lets Update start the master's countdown only once per pairing; IE_WaitForPlay clears it
    /// when the room is lost or drops below two players.
    /// </summary>
    private bool _goToGameEventSent = false;

    private Coroutine waitForPlayCoroutine = null;

    public override void Show()
    {
        base.Show();

        PhotonNetwork.OnEventCall += OnEventCall;
        PhotonNetwork.player.NickName = Singleton<GameSettings>.Instance.playerData.nickname;

        PhotonController.Instance.Connect();

        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(() => OnBackSelected(UIScreenType.UnitSelection));

        searchingGO.SetActive(true);

        remotePlayer.canvasGroup.alpha = 0;
        _refreshOpponent = true;
        // Hiding the screen stops a countdown that was running, so a new one may start.
        _goToGameEventSent = false;

        localPlayer.name.text = PhotonNetwork.player.NickName;
        localPlayer.rank.SetBadge(Singleton<GameSettings>.Instance.playerData.exp);
        // The unit prefab path is split on '/' and its second segment is lowercased, so "A/B"
        // loads the sprite "icon_full_b"; the path must contain a '/'.
        localPlayer.unitImage.sprite = Resources.Load("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(Singleton<GameSettings>.Instance.selectedUnitUniqueID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
    }

    public override void Hide()
    {
        base.Hide();

        PhotonNetwork.OnEventCall -= OnEventCall;
    }

    void OnDestroy()
    {
        PhotonNetwork.OnEventCall -= OnEventCall;
    }

    public void OnBackSelected(UIScreenType toScreen = UIScreenType.UnitSelection)
    {
        PhotonController.Instance.Disconnect();
        Singleton<UIScreenController>.Instance.SwitchToScreen(toScreen);
    }

    void Update()
    {
        if (PhotonNetwork.connectedAndReady && PhotonNetwork.room != null)
        {
            if (PhotonNetwork.room.PlayerCount == 2)
            {
                // The opponent's card waits until the opponent has published characterID, which
                // the sprite lookup needs. exp is unboxed with an int cast, so it must also be
                // stored as an int.
                if (PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("characterID"))
                {
                    // Fills the opponent panel once per pairing; it is reset when the count leaves
                    // 2 and on each Show.
                    if (_refreshOpponent)
                    {
                        remotePlayer.name.text = PhotonNetwork.otherPlayers[0].NickName;
                        remotePlayer.rank.SetBadge((int)PhotonNetwork.otherPlayers[0].CustomProperties["exp"]);
                        remotePlayer.unitImage.sprite = Resources.Load("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab((int)PhotonNetwork.otherPlayers[0].CustomProperties["characterID"]).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;

                        StartCoroutine(IE_ShowOpponent());
                        _refreshOpponent = false;
                    }

                    if (PhotonNetwork.isMasterClient && !_goToGameEventSent)
                    {
                        _goToGameEventSent = true;

                        // Any countdown still running is stopped before a new one starts, so two
                        // never overlap.
                        if (waitForPlayCoroutine != null)
                        {
                            StopCoroutine(waitForPlayCoroutine);
                        }

                        waitForPlayCoroutine = StartCoroutine(IE_WaitForPlay());
                    }
                }
            }
            else
            {
                _refreshOpponent = true;
            }
        }
    }

    IEnumerator IE_ShowOpponent()
    {
        searchingGO.SetActive(false);

        while (remotePlayer.canvasGroup.alpha < 0.95f)
        {
            // Alpha rises by 2 per second, so starting from 0 it passes 0.95 after about 0.475 s
            // and is then snapped to 1.
            remotePlayer.canvasGroup.alpha += Time.deltaTime * 2;

            yield return null;
        }

        remotePlayer.canvasGroup.alpha = 1;
    }

    IEnumerator IE_WaitForPlay()
    {
        var timer = 3f;

        while (timer > 0)
        {
            // If the room is lost or the opponent leaves mid-countdown, the flag is cleared so
            // Update can start a fresh countdown for the next pairing.
            if (PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount != 2)
            {
                _goToGameEventSent = false;
                waitForPlayCoroutine = null;

                yield break;
            }

            timer -= Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        // This is checked again because the master role can move to the other client during the
        // countdown; a closed room takes no new joiners.
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.IsOpen = false;
        }

        GoToGameEvent();
        waitForPlayCoroutine = null;
    }

    void GoToGameEvent()
    {
        // The level from GetRandomLevel travels as the event content with reliable delivery, and
        // ReceiverGroup.All includes the sender, so the master also loads through OnEventCall.
        PhotonNetwork.RaiseEvent((byte)PhotonEvent.LoadLevel, Singleton<GameSettings>.Instance.GetRandomLevel(), true, new RaiseEventOptions() { Receivers = ReceiverGroup.All });
    }

    void OnEventCall(byte eventCode, object content, int senderId)
    {
        switch (eventCode)
        {
            case (byte)PhotonEvent.LoadLevel:
                Singleton<GameSettings>.Instance.LoadLevel((string)content);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Serializable so each card's widgets can be assigned in the Inspector for localPlayer and
    /// remotePlayer.
    /// </summary>
    [System.Serializable]
    public struct LobbyPlayer
    {
        public UnityEngine.UI.Text name;
        public RankBadge rank;
        public UnityEngine.UI.Image unitImage;
        public CanvasGroup canvasGroup;
    }
}
