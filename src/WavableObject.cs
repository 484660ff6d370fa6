/*
 * Base for objects that emit a ring of wave particles. SetWave stores the colour, bounce, react
 * and light-wall settings plus the collider's size, and each SpawnWaveParticles overload takes
 * twelve pooled WaveParticle objects and launches one along each direction. The overloads differ
 * only in which settings the caller overrides for that burst and in where the source marker comes
 * from. Those without a Transform take a fresh ParticlePosition object from the pool at the
 * emitter's position, while the others pass on the given Transform. SetWave needs to run before
 * spawning so that colliderRadius reflects the collider.
 */
using UnityEngine;

public class WavableObject : MonoBehaviour
{
    /// <summary>
    /// Defaults used by the overloads that take no colour or bounce argument; SetWave replaces
    /// them.
    /// </summary>
    private bool bouncable = true;
    private Color waveColor = Color.white;
    protected bool doReact = true;

    protected bool isLightWall = false;

    private Collider2D coll;
    /// <summary>
    /// Holds the larger of the collider's bounds width and height, not half of it.
    /// </summary>
    protected float colliderRadius = 0;

    /// <summary>
    /// Twelve unit vectors spaced 30 degrees apart, counter-clockwise from right; one particle is
    /// launched along each.
    /// </summary>
    protected Vector2[] directions = {
        Vector2.right,
        new Vector2(0.866f, 0.5f).normalized,
        new Vector2(0.5f, 0.866f).normalized,
        Vector2.up,
        new Vector2(-0.5f, 0.866f).normalized,
        new Vector2(-0.866f, 0.5f).normalized,
        Vector2.left,
        new Vector2(-0.866f, -0.5f).normalized,
        new Vector2(-0.5f, -0.866f).normalized,
        Vector2.down,
        new Vector2(0.5f, -0.866f).normalized,
        new Vector2(0.866f, -0.5f).normalized,
    };
    protected void SetWave(Color c, bool b, bool r, bool lightable)
    {
        waveColor = c;
        bouncable = b;
        doReact = r;
        isLightWall = lightable;

        // Requires a Collider2D on this object. The bounds are read once here, so later size
        // changes are not picked up until SetWave runs again.
        coll = GetComponent<Collider2D>();

        Vector3 size = coll.bounds.size;
        // For bounds of 2 × 1, colliderRadius is 2.
        colliderRadius = size.x > size.y ? size.x : size.y;
    }

    //볼륨만 설정해서 파장 전파(색:흰색, 반사:true, 반응도출력:true)
    protected void SpawnWaveParticles(float volume)
    {
        // One marker per burst is shared by all twelve particles as their source transform;
        // WaveParticle.Launch also moves it to z = 0.
        GameObject waveParticlePosition = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", transform.position, Quaternion.identity);

        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            // Particles start outside the emitter, offset by half the larger bounds extent plus
            // 0.5. With colliderRadius 2, each appears 1.5 units from the centre; if SetWave never
            // ran, colliderRadius is 0 and the offset is 0.5.
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f),
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            particle.GetComponent<WaveParticle>().Launch(direction, volume, waveColor, bouncable, doReact, waveParticlePosition.transform, isLightWall);
        }
    }

    //볼륨, 색, 반사 설정해서 파장 전파(반응도출력:true)
    protected void SpawnWaveParticles(float volume, Color c, bool b)
    {
        GameObject waveParticlePosition = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", transform.position, Quaternion.identity);

        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f),
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            particle.GetComponent<WaveParticle>().Launch(direction, volume, c, b, doReact, waveParticlePosition.transform, isLightWall);
        }
    }

    //볼륨, 반응여부 설정해서 파장 전파(색:흰색, 반사:true)
    protected void SpawnWaveParticles(float volume, bool r)
    {
        GameObject waveParticlePosition = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", transform.position, Quaternion.identity);

        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f),
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            // Only the react flag is overridden here; colour and bounce come from the values
            // SetWave stored.
            particle.GetComponent<WaveParticle>().Launch(direction, volume, waveColor, bouncable, r, waveParticlePosition.transform, isLightWall);
        }
    }

    //볼륨, 색, 반사, 반응여부 모두 설정해서 파장 전파
    protected void SpawnWaveParticles(float volume, Color c, bool b, bool r)
    {
        GameObject waveParticlePosition = ObjectPoolManager.pm.SpawnFromPool("ParticlePosition", transform.position, Quaternion.identity);

        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f),
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            particle.GetComponent<WaveParticle>().Launch(direction, volume, c, b, r, waveParticlePosition.transform, isLightWall);
        }
    }

    //볼륨, 소스트랜스폼 설정해서 파장 전파(색:흰색, 반사:true, 반응도출력:true)
    protected void SpawnWaveParticles(float volume, Transform t)
    {
        // No marker is spawned here. The caller's Transform is handed to every particle, so Launch
        // sets that Transform's z position to 0.
        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f), 
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            particle.GetComponent<WaveParticle>().Launch(direction, volume, waveColor, bouncable, doReact, t, isLightWall);
        }
    }
    //볼륨, 색, 반사, 소스트랜스폼 설정해서 파장 전파(반응도출력:true)
    protected void SpawnWaveParticles(float volume, Color c, bool b, Transform t)
    {
        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f),
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            particle.GetComponent<WaveParticle>().Launch(direction, volume, c, b, doReact, t, isLightWall);
        }
    }
    //볼륨, 반응도출력, 소스트랜스폼 설정해서 파장 전파(색:흰색, 반사:true)
    protected void SpawnWaveParticles(float volume, bool r, Transform t)
    {
        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f),
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            particle.GetComponent<WaveParticle>().Launch(direction, volume, waveColor, bouncable, r, t, isLightWall);
        }
    }
    //볼륨, 색, 반사, 반응여부, 소스트랜스폼 설정해서 파장 전파
    protected void SpawnWaveParticles(float volume, Color c, bool b, bool r, Transform t)
    {
        foreach (Vector2 direction in directions)
        {
            GameObject particle = ObjectPoolManager.pm.SpawnFromPool("WaveParticle", transform.position, Quaternion.identity);
            particle.transform.position += new Vector3(direction.x * (colliderRadius / 2 + 0.5f),
                direction.y * (colliderRadius / 2 + 0.5f), 0);

            particle.GetComponent<WaveParticle>().Launch(direction, volume, c, b, r, t, isLightWall);
        }
    }
}
