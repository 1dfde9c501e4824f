using UnityEngine;

/// <summary>
/// Match-wide flags. Static fields keep their values across scene loads, so they must be reset
/// explicitly.
/// </summary>
public static class GameStateManager
{
    /// <summary>
    /// Whether the game has started.
    /// </summary>
    public static bool GameStarted = true;

    /// <summary>
    /// Whether the game is paused (due to a menu or otherwise).
    /// </summary>
    public static Observable<bool> GamePaused = new Observable<bool>(false);
}
