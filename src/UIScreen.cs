/*
 * Base for a menu screen. Show and Hide only toggle the GameObject, and Awake caches the root
 * object's GraphicRaycaster for subclasses.
 */
using UnityEngine;

public class UIScreen : MonoBehaviour 
{
    [Header("UI Screen Settings")]
    public UIScreenType screenType;
    protected UnityEngine.UI.GraphicRaycaster raycaster;
    void Awake()
    {
        raycaster = transform.root.GetComponent<UnityEngine.UI.GraphicRaycaster>();
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }
    
    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
    
}
