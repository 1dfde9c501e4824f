/*
 * Once the tutorial has passed the WorldMap1 step, spawns one promo prefab under a randomly chosen
 * spawn point, centered on it.
 */
using UnityEngine;
using Security;

public class PromoSpawner : MonoBehaviour
{
    public Transform promoPrefab;
    public Transform[] spawns;

    void Start()
    {
        if (Singleton<GameSettings>.Instance.saveData.tutorialState > TutorialState.WorldMap1)
        {
            Transform child = Instantiate(promoPrefab, spawns[UnityEngine.Random.Range(0, spawns.Length)]);
            child.localPosition = Vector3.zero;
        }
    }
}
