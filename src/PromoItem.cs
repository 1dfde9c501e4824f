/*
 * Picks one promotion at random when the object starts. It shows that slot's image and description
 * and tints the button with the slot's color. A click then opens the matching store or web link.
 * The four arrays are read with the same index, so they must be ordered alike and be at least as
 * long as buttonImages.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromoItem : MonoBehaviour
{
    public Image button;
    public GameObject[] buttonImages;
    public GameObject[] descriptions;
    public Color[] buttonColors;

    private int index;

    void Start()
    {
        index = Random.Range(0, buttonImages.Length);
        buttonImages[index].SetActive(true);
        descriptions[index].SetActive(true);
        button.color = buttonColors[index];

    }

    public void OnPromoClicked()
    {
        // Only indices 0 to 4 have a link; any higher index chosen in Start opens nothing.
        switch (index)
        {
            case 0:
                Application.OpenURL("market://details?id=com.example.gunmaster3");
            break;

            case 1:
                Application.OpenURL("market://details?id=com.example.overkill3");
                break;

            case 2:
                Application.OpenURL("market://details?id=com.example.artdrive");
                break;

            case 3:
                Application.OpenURL("https://twitter.com/examplestudio");
                break;

            case 4:
                Application.OpenURL("https://www.facebook.com/examplestudio/");
                break;

        }
    }
}
