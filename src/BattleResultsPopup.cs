using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the attacks on the player's areas since the last visit, one row per attack. Closing it
/// clears the results, so the world map shows them only once.
/// </summary>
public class BattleResultsPopup : PopupTemplate
{
    public ScrollRect scroll;
    public Transform content;
    public Transform itemPrefab;

    public override void Show()
    {
        base.Show();

        Functions.RemoveAllChildren(content, 0);

        List<AttackResult> results = Singleton<GameSettings>.Instance.battleResults;
        for (int i = 0; i < results.Count; i++)
        {
            // Rows alternate their background, starting with the first one shaded.
            Functions.AddItem<UIBattleResultItem>(itemPrefab, content).Init(results[i], i % 2 == 0);
        }

        scroll.verticalNormalizedPosition = 1f;
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Singleton<GameSettings>.Instance.battleResults.Clear();
        Hide();
    }
}
