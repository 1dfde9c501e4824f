/*
 * Restarts the band animation by firing the Animator's Restart trigger.
 */
using UnityEngine;

public class BandController : Singleton<BandController>
{
    [SerializeField]
    private Animator animator;

    public void RestartAnimation()
    {
        animator.SetTrigger("Restart");
    }
}
