/*
 * Drives a hit-light sprite. Hit sets its opacity from a volume and plays a FadeIn animation,
 * which chains into FadeOut, and the end of FadeOut deactivates the object. Update applies
 * lightScale as the sprite's scale every frame.
 */
using UnityEngine;

public class HitLight : MonoBehaviour
{
    private SpriteRenderer sprite;

    private Animator animator;
    public float lightScale = 2f;

    private void Awake()
    {
        sprite = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
    }

    private void OnDisable()
    {
        // Resets the speed and scale so the next activation starts with default playback.
        this.animator.speed = 1f;
        this.lightScale = 2f;
    }

    public void Hit(float volume)
    {
        // The volume becomes the alpha, so a louder hit gives a brighter light.
        sprite.color = new Color(1, 1, 1, volume);
        animator.speed = 1f;
        animator.Play("FadeIn");
    }

    private void Update()
    {
        transform.localScale = new Vector3(lightScale, lightScale, 1);
    }

    private void FadeInAnimationEnd()
    {
        animator.Play("FadeOut");
    }

    private void FadeOutAnimationEnd()
    {
        gameObject.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D collision) // TRIGGER
    {
        if (collision.CompareTag("BossNull"))
        {
            // Multiplies rather than sets the speed, so two BossNull triggers give 25× speed until
            // Hit or OnDisable sets it back to 1.
            animator.speed *= 5f;
        }
    }

}
