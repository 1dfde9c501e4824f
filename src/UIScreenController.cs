/*
 * Switches between menu screens and runs the background blur and loading-screen fades. Start
 * resets drop data and shows the default screen, or the unit selection screen in local-only games.
 * Each switch hides every screen in the screens array and records the previous one in lastScreen.
 * ShowScreen then logs an analytics event, clears the currency bar's back action and sets both
 * nextScreen and currentScreen to the shown screen. Static helpers let other code ask which screen
 * is current or next without holding a reference.
 */
using UnityEngine;
using System.Collections;
using System;

public class UIScreenController : Singleton<UIScreenController>
{
    //Blur settings
    public UnityStandardAssets.ImageEffects.BlurOptimized blur;
    public UnityEngine.UI.GraphicRaycaster raycaster;

    public UIScreen defaultScreen;
    /// <summary>
    /// Every managed screen. Reset fills this in the editor with all UIScreen objects in the scene,
    /// and hiding and type lookup go only through this array.
    /// </summary>
    public UIScreen[] screens;

    //Stores the current screen we are in
    [HideInInspector]
    public UIScreen currentScreen;

    [Space(20f)]
    public UIScreen lastScreen;
    public UIScreen nextScreen;

    //Loading screen
    public GameObject loadingScreen;
    public UnityEngine.UI.Image loadingBG;

    public UnityEngine.UI.Text dAloneText;
    public UnityEngine.UI.Text obstaclesText;

    /// <summary>
    /// The running blur tween, kept so SetBlur can stop it before starting another.
    /// </summary>
    private Coroutine blurCoroutine;

    void Start()
    {
        Singleton<GameSettings>.Instance.ResetDropData ();

        currentScreen = defaultScreen;
        if (Singleton<GameSettings>.Instance.isLocalGameOnly) {
            currentScreen = GetScreen (UIScreenType.UnitSelection);
        }
        SwitchToScreen(currentScreen);
    }

    void Update()
    {
        // Shows the maintenance popup once: alreadyWarned is set first, so later frames skip it.
        if(Singleton<GameSettings>.Instance.maintenanceData.shouldWarn && !Singleton<GameSettings>.Instance.maintenanceData.alreadyWarned)
        {
            Singleton<GameSettings>.Instance.maintenanceData.alreadyWarned = true;
            Singleton<PopupManager>.Instance.ShowMaintenanceWarningPopup();
        }
    }

    /// <summary>
    /// Also shows or hides the menu bar when leaving or entering the world map; leaving is handled
    /// first, so going from map to map hides it and then shows it. If several screens share the
    /// type, each is shown in turn and the last becomes currentScreen. If none matches, all stay
    /// hidden and currentScreen keeps the old screen.
    /// </summary>
    public void SwitchToScreen(UIScreenType uiScreenType)
    {
        HideAllScreens();

        lastScreen = currentScreen;

        if(lastScreen.screenType == UIScreenType.WorldMap)
        {
            Singleton<UIMenuBar>.Instance.Hide();
        }
        if(uiScreenType == UIScreenType.WorldMap)
        {
            Singleton<UIMenuBar>.Instance.Show();
        }
        //Loop through all screens w/ handler
        for (int i = 0; i < screens.Length; i++)
        {
            if (screens[i].screenType == uiScreenType)
            {
                ShowScreen(screens[i]);
            }
        }
    }
    //Overload
    public void SwitchToScreen(UIScreen screen)
    {
        // Unlike the type overload, this one leaves the menu bar alone and shows the given screen
        // even if it is not in screens.
        HideAllScreens();

        lastScreen = currentScreen;
        nextScreen = screen;

        ShowScreen(screen);
    }
    void ShowScreen(UIScreen screen)
    {
        Analytics.Instance.logScreenEvent(screen.screenType.ToString());

        if(Singleton<CurrencyBar>.Instance)
        { 
            Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        }

        // Set together with currentScreen, so after any switch nextScreen equals currentScreen.
        nextScreen = screen;
        screen.Show();

        //Set the reference of the current screen
        currentScreen = screen;
    }
    void HideAllScreens()
    {
        for (int i = 0; i < screens.Length; i++)
            screens[i].Hide();
    }

    void Reset()
    {
        screens = FindObjectsOfType<UIScreen>();
    }

    public void GoToGame()
    {

    }


    public void SetDebugAlone(){
        GameSettings.debugAlone = !GameSettings.debugAlone;
        dAloneText.text = "Alone = " + GameSettings.debugAlone;
    }
    public void SetObstacles(){
        GameSettings.obstacles = !GameSettings.obstacles;
        obstaclesText.text = "Obstacles " + GameSettings.obstacles;
    }

    /// <summary>
    /// Returns specified UIScreen, null if not found
    /// </summary>
    /// <param name="screenType"></param>
    /// <returns></returns>
    public UIScreen GetScreen(UIScreenType screenType)
    {
        // Returns the first match in array order.
        for (int i = 0; i < screens.Length; i++)
            if (screens[i].screenType == screenType)
                return screens[i];

            return null;
    }

    /// <summary>
    /// Returns screen cast as a T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="screenType"></param>
    /// <returns></returns>
    public T GetScreen<T>(UIScreenType screenType)
    {
        return (T)Convert.ChangeType(GetScreen(screenType),typeof(T));
    }

    //Static methods
    public static bool IsCurrentScreen(UIScreenType screenType)
    {
        // Both static helpers return false when no controller instance exists or when the tracked
        // screen is null.
        if(Singleton<UIScreenController>.Instance)
        {
            if(Singleton<UIScreenController>.Instance.currentScreen != null && Singleton<UIScreenController>.Instance.currentScreen.screenType == screenType)
            { 
                return true;
            }
            else
            {
                return false;
            } 
        }
        else { return false;}
    }
    public static bool IsNextScreen(UIScreenType screenType)
    {
        if(Singleton<UIScreenController>.Instance)
        {
            if(Singleton<UIScreenController>.Instance.nextScreen != null && Singleton<UIScreenController>.Instance.nextScreen.screenType == screenType)
            { 
                return true;
            }
            else
            {
                return false;
            } 
        }
        else { return false;}
    }

    /// <summary>
    /// SetFinalBlurState(!state) first applies the opposite end state at once. Turning blur on
    /// removes the static blurred image; turning it off shows it briefly, and the tween then drops
    /// it at its first step.
    /// </summary>
    public void SetBlur(bool state)
    {
        if(blurCoroutine != null)
        {StopCoroutine(blurCoroutine);}

        //Blur the background when in main menu
        SetFinalBlurState(!state);
        blurCoroutine = StartCoroutine(IE_BlurUpdate(state));
    }

    /// <summary>
    /// Tweens blurSize between 0 and 2.6 at four times the frame time, so it takes about a quarter
    /// second, waiting for end of frame each step. When turning off, the static image is dropped at
    /// once and the live effect fades out. When turning on, the live effect fades in and is then
    /// replaced by a static image made from blur.rt.
    /// </summary>
    IEnumerator IE_BlurUpdate(bool state)
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        blur.enabled = true;

        blur.blurIterations = 2;
        blur.blurSize = 0.0f;
        blur.downsample = 2;

        float t = 0f;
        float from = state ? 0f : 2.6f;
        float to = state ? 2.6f : 0f;

        if(!state)
        { 
            blur.blurSize = from;
            Singleton<BlurController>.Instance.DisableBlurredImage();
        }

        while (t < 1.0f)
        {
            t += Time.deltaTime * 4;
            blur.blurSize = Mathf.Lerp( from, to, t );
            yield return wait;
        }

        blur.enabled = false;
        blur.blurIterations = 0;
        blur.blurSize = 0.0f;

        if(state)
        { Singleton<BlurController>.Instance.EnableBlurredImage(blur.rt); }
        blurCoroutine = null;
    }
    void SetFinalBlurState(bool state)
    {
        if(state)
        { Singleton<BlurController>.Instance.EnableBlurredImage(blur.rt); }
        else
        { Singleton<BlurController>.Instance.DisableBlurredImage(); }
    }
    public void ShowLoadingScreen()
    {
        StartCoroutine(IE_ShowLoading());
    }

    /// <summary>
    /// Alpha grows by four times the frame time each frame, so the fade lasts about a quarter
    /// second. Nothing here hides the loading screen again.
    /// </summary>
    IEnumerator IE_ShowLoading()
    {
        loadingScreen.SetActive(true);

        float t=0;
        while (t < 1f)
        {
            t += Time.deltaTime * 4;
            Functions.SetColorAlpha(loadingBG,t);
            yield return null;
        }
    }

}
