/*
 * Plays a looping footstep animation on the loading screen by triggering FadeOut on each animator
 * in turn, one every 0.7 s, and wrapping back to the first.
 */
using System.Collections;
using UnityEngine;

public class LoadingFootPrints : MonoBehaviour
{
    public Animator[] footPrints;

    private int currentIndex = 0;

    private void Start()
    {
        StartCoroutine(PlayFootPrintAnimations());
    }

    IEnumerator PlayFootPrintAnimations()
    {
        while (true)
        {
            if (footPrints.Length > 0)
            {
                Animator currentAnimator = footPrints[currentIndex];
                // A null entry is skipped but still takes its 0.7 s slot in the cycle.
                if (currentAnimator != null)
                {
                    currentAnimator.Play("FadeOut"); // 애니메이션 실행
                }

                currentIndex++;

                // 인덱스 순환
                if (currentIndex >= footPrints.Length)
                {
                    currentIndex = 0;
                }
            }

            // With four animators, one full cycle takes 2.8 s; an empty array just waits forever.
            yield return new WaitForSeconds(0.7f);
        }
    }
}
