/*
 * Gives global access, through the static pm, to three object pools looked up by string key.
 * SpawnFromPool takes an instance from the named pool, activates it, and then places it at the
 * given position and rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPoolManager : MonoBehaviour
{
     public static ObjectPoolManager pm;

     [SerializeField]
     private ObjectPool waveParticle;

     [SerializeField]
     private ObjectPool hitLight;

    [SerializeField]
    private ObjectPool particlePosition;

    public Dictionary<string, ObjectPool> poolDictionary;

    private void Awake()
    {
        // Only the first manager to wake becomes pm, but every instance builds its own dictionary.
        if(pm == null) pm = GetComponent<ObjectPoolManager>();

        // The keys must match the strings callers pass to SpawnFromPool exactly.
        poolDictionary = new Dictionary<string, ObjectPool>
        {
            { "WaveParticle", waveParticle },
            { "HitLight", hitLight },
            { "ParticlePosition", particlePosition },
        };
    }

    public GameObject SpawnFromPool(string tag, Vector3 position, Quaternion rotation)
    {
        if (!poolDictionary.ContainsKey(tag))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist.");
            // An unknown key logs a warning and returns null, so callers must handle a missing
            // object.
            return null;
        }

        GameObject objectToSpawn = poolDictionary[tag].SpawnObject();
        // The object is activated before it is moved, so its OnEnable runs while it is still at
        // its previous transform.
        objectToSpawn.SetActive(true);
        objectToSpawn.transform.position = position;
        objectToSpawn.transform.rotation = rotation;
        return objectToSpawn;
    }
    
}
