/*
 * Singleton text message that starts hidden. It shows a given text by replaying its tweens from
 * the start, and hides itself whenever the active scene changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class TextMessage : Singleton<TextMessage>
{
    public GameObject container;
    public Text message;
    public Tween[] tweens;


    void Start()
    {
        container.SetActive(false);

        // listen to scene change
        SceneManager.activeSceneChanged += OnSceneChanged;
    }

    #region Text Message

    public void ShowMessage(string text)
    {
        container.SetActive(true);

        message.text = text;

        for (int i = 0; i < tweens.Length; ++i)
            tweens[i].PlayForwardFromStart();


    }

    public void Hide()
    {
        // The check covers a container object that was already destroyed when a scene change calls
        // Hide.
        if (container)
            container.SetActive(false);

    }

    [ContextMenu("Test")]
    public void Test()
    {
        ShowMessage("TEST MESSAGE " + UnityEngine.Random.Range(0, int.MaxValue));
    }

    #endregion

    #region Event Listeners

    private void OnSceneChanged(Scene oldScene, Scene newScene)
    {
        Hide();

    }

    #endregion
}
