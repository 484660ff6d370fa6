/*
 * A single pooled wave particle. Launch gives it a direction at speed 15, a starting volume, a
 * colour and flags, and plays the FadeOut animation. Update keeps currentvol at the launch volume
 * scaled by animVol, and OnDisable resets its state so the pooled object can be reused.
 */
using UnityEngine;

public class WaveParticle : MonoBehaviour
{
    public float animVol = 1f;
    private float currentvol = 1f;
    private float initialVolume;

    public bool doReact = false;
    public bool isLightWall = false;

    private bool bouncable = true;

    private Color particleColor = Color.white;

    Transform waveSourcePosition;

    Rigidbody2D rb;
    TrailRenderer trail;
    Animator animator;

    public float GetParticleVol() {
        return currentvol;
    }

    public bool GetParticleReact() {
        return doReact;
    }

    public Transform GetParticleSourcePosition() {
        return waveSourcePosition;
    }

    //리지드바디 및 트레일 렌더러 컴포넌트 가져오기
    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        trail = GetComponent<TrailRenderer>();
        trail.enabled = false;

        animator = GetComponent<Animator>();
    }
    public void Launch(Vector2 direction, float v, Color c, bool b, bool r, Transform p, bool lightable)
    {
        initialVolume = v;
        currentvol = v;
        bouncable = b;
        doReact = r;
        isLightWall = lightable;
        waveSourcePosition = p;
        waveSourcePosition.position = new Vector3(waveSourcePosition.position.x, waveSourcePosition.position.y, 0);

        trail.enabled = true;
        // The volume doubles as the trail's alpha.
        particleColor = new Color(c.r, c.g, c.b, v);

        trail.startColor = particleColor;
        trail.endColor = particleColor;

        // Lower volume makes the animation run faster, so quieter waves fade sooner: v = 0.5 gives
        // speed 2.
        animator.speed = 1 / v;
        animator.Play("FadeOut");

        rb.velocity = direction * 15f;
    }

    private void Update()
    {
        // animVol is public and reset to 1 on disable; with a launch volume of 0.8 and animVol
        // 0.5, currentvol is 0.4.
        currentvol = initialVolume * animVol;
    }

    private void OnDisable()
    {
        animVol = 1f;
        // Points back at the particle's own transform so that no pooled marker is still held after
        // deactivation.
        waveSourcePosition = transform;
        particleColor = Color.white;
        rb.velocity = Vector3.zero;
        trail.enabled = false;

        animator.speed = 1f;
    }

    private void FadeAnimationEnd() {
        gameObject.SetActive(false);
    }

    //WallTileMap과 충돌 처리
    private void OnCollisionEnter2D(Collision2D coll)
    {
        // A HitLight effect spawns only for light-wall particles that hit a Wall-tagged object
        // while currentvol exceeds 0.1; the bounce check below runs either way.
        if (currentvol > 0.1f && isLightWall && coll.gameObject.CompareTag("Wall")) {
            GameObject effect = ObjectPoolManager.pm.SpawnFromPool("HitLight", transform.position, Quaternion.identity);
            effect.GetComponent<HitLight>().Hit(currentvol);
        }
        
        if (!bouncable)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("BossNull"))
        {
            gameObject.SetActive(false);
        }
    }
}
