/*
 * Keeps inactive instances of one prefab in a queue, pre-filled with size copies at start.
 * SpawnObject dequeues an instance, adding one more if the queue is empty. It then subscribes
 * InsertBack to that instance's PooledObject disable event, so deactivating the object puts it
 * back in the queue. The prefab must carry a PooledObject component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions.Must;

public class ObjectPool : MonoBehaviour
{
    private Queue<GameObject> pool = new Queue<GameObject>();

    public GameObject prefab;
    public int size;
    void Start()
    {
        for (int i = 0; i < size; i++)
        {
            AddToPool();
        }
    }

    GameObject AddToPool()
    {
        GameObject instance = Instantiate(prefab);
        instance.transform.SetParent(this.transform);
        // Deactivating before any subscription exists keeps this first OnDisable from enqueuing
        // the instance a second time.
        instance.SetActive(false);

        pool.Enqueue(instance);

        return instance;
    }

    public GameObject SpawnObject()
    {
        GameObject instance = GetObjectFromPool();

        // Removing the handler before adding it keeps exactly one subscription, even if an
        // instance is spawned again.
        instance.GetComponent<PooledObject>().onDisableAction -= InsertBack;
        instance.GetComponent<PooledObject>().onDisableAction += InsertBack;
        return instance;
    }

    GameObject GetObjectFromPool()
    {
        if(pool.Count == 0)
        {
            AddToPool();
        }


        GameObject instance = pool.Dequeue();
        return instance;
    }

    /// <summary>
    /// Unsubscribes first so the handler only fires for a disable that follows a spawn.
    /// </summary>
    public void InsertBack(PooledObject obj)
    {
        obj.onDisableAction -= InsertBack;
        pool.Enqueue(obj.gameObject);
    }
}
