using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts free items on the world map once the tutorial is done and a rewarded video is ready: a gem
/// and a pack of gems, each offered for a video (FreeGemsPopup), and a medium chest that the shop
/// then gives for a video. An item appears after a random wait at a spawn point; a gem keeps its point
/// until its video is watched, also across visits of the map.
/// </summary>
public class FreeItemSpawner : MonoBehaviour
{
    public Transform[] spawns;
    public Transform chestSpawn;
    public Button singleGemPrefab;
    public Button multiGemPrefab;
    public FreeItemChest chestPrefab;

    // By FreeGemType.
    private Button[] gems = new Button[3];
    private FreeItemChest chest;
    private float chestWaitTime;

    // The ranges of GameSettings.Start's first gem waits (literals there): 3 to 15 minutes, about 5 to 30.
    private static float ShortWait() { return Random.Range(180f, 900f); }
    private static float LongWait() { return Random.Range(320f, 1800f); }

    public void StartFreeCoroutine()
    {
        if (chestWaitTime <= 0f)
            chestWaitTime = Time.time + ShortWait();

        StopAllCoroutines();
        StartCoroutine(IE_Spawn());
    }

    private IEnumerator IE_Spawn()
    {
        while (true)
        {
            GameSettings gs = Singleton<GameSettings>.Instance;
            if (gs.saveData.tutorialState >= TutorialState.Completed && Singleton<AdsController>.Instance.IsRewardedAdsReady())
            {
                if (gems[(int)FreeGemType.single] == null && (gs.isFreeDiamondActive || Time.time >= gs.freeDiamondWaitTime))
                {
                    if (!gs.isFreeDiamondActive)
                        gs.freeDiamondSpawnIndex = RandomSpawn(gs.isFreeDiamondMultiActive ? gs.freeDiamondMultiSpawnIndex : -1);
                    gs.isFreeDiamondActive = true;
                    SpawnGem(FreeGemType.single, gs.freeDiamondSpawnIndex);
                }

                if (gems[(int)FreeGemType.multi] == null && (gs.isFreeDiamondMultiActive || Time.time >= gs.freeDiamondMultiWaitTime))
                {
                    if (!gs.isFreeDiamondMultiActive)
                        gs.freeDiamondMultiSpawnIndex = RandomSpawn(gs.isFreeDiamondActive ? gs.freeDiamondSpawnIndex : -1);
                    gs.isFreeDiamondMultiActive = true;
                    SpawnGem(FreeGemType.multi, gs.freeDiamondMultiSpawnIndex);
                }

                if (chest == null && Time.time >= chestWaitTime)
                {
                    chest = Instantiate(chestPrefab);
                    chest.transform.SetParent(chestSpawn, false);
                    chest.SetChestImage(ChestRarity.medium);
                }
            }
            yield return new WaitForSeconds(1f, true);
        }
    }

    private int RandomSpawn(int taken)
    {
        int index = Random.Range(0, spawns.Length);
        if (index == taken && spawns.Length > 1)
            index = (index + 1) % spawns.Length;
        return index;
    }

    private void SpawnGem(FreeGemType type, int spawn)
    {
        Button gem = Instantiate(type == FreeGemType.single ? singleGemPrefab : multiGemPrefab);
        gem.transform.SetParent(spawns[spawn], false);
        gem.transform.localPosition = Vector3.zero;
        gem.onClick.AddListener(() => OnGemClicked(type));
        gems[(int)type] = gem;
    }

    // The gem is hidden while its offer is open; declining the offer brings it back.
    private void OnGemClicked(FreeGemType type)
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        gems[(int)type].gameObject.SetActive(false);
        Singleton<PopupManager>.Instance.ShowFreeGemsPopup(type, () => ReEnableDiamondVideo(type));
    }

    /// <summary>
    /// The video was watched: the gem goes and the next one of its kind waits a new random time.
    /// </summary>
    public void RemoveDiamondVideo(FreeGemType type)
    {
        if (gems[(int)type] != null)
            Destroy(gems[(int)type].gameObject);
        gems[(int)type] = null;

        GameSettings gs = Singleton<GameSettings>.Instance;
        if (type == FreeGemType.single)
        {
            gs.isFreeDiamondActive = false;
            gs.lastFreeDiamondTime = Time.time;
            gs.freeDiamondWaitTime = Time.time + ShortWait();
        }
        else
        {
            gs.isFreeDiamondMultiActive = false;
            gs.lastFreeDiamondMultiTime = Time.time;
            gs.freeDiamondMultiWaitTime = Time.time + LongWait();
        }
    }

    public void ReEnableDiamondVideo(FreeGemType type)
    {
        if (gems[(int)type] != null)
            gems[(int)type].gameObject.SetActive(true);
    }

    /// <summary>
    /// The chest's OnDestroy takes the free video chest out of the shop.
    /// </summary>
    public void RemoveChestVideo()
    {
        if (chest != null)
            Destroy(chest.gameObject);
        chest = null;
        chestWaitTime = Time.time + LongWait();
    }
}
