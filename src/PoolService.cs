/*
 * Keeps one Unity ObjectPool per prefab, created on the first Get for that prefab, and tags each
 * handed-out instance with a Poolable component that remembers its prefab. Poolable.Release
 * returns the object now or after a delay, and a session counter stops a delayed release from
 * returning an object that has since been reused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

/// <summary>
/// Centralized object pooling service for the game.
/// </summary>
public class PoolService : MonoBehaviour
{
    public static PoolService Instance { get; private set; }

    private Dictionary<GameObject, IObjectPool<GameObject>> _pools = new Dictionary<GameObject, IObjectPool<GameObject>>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public GameObject Get(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        if (prefab == null) return null;

        // Pools are keyed by the prefab reference, so each distinct prefab gets its own pool.
        if (!_pools.ContainsKey(prefab))
        {
            _pools.Add(prefab, CreatePool(prefab));
        }

        GameObject instance = _pools[prefab].Get();
        instance.transform.SetPositionAndRotation(position, rotation);
        instance.transform.SetParent(parent);

        // Tag the instance so it knows where it came from
        Poolable poolable = instance.GetComponent<Poolable>();
        if (poolable == null) poolable = instance.AddComponent<Poolable>();
        // OnSpawn runs on every Get, new or reused, so the session counter advances each time the
        // object leaves the pool.
        poolable.OnSpawn(prefab);

        return instance;
    }

    public void Release(GameObject prefab, GameObject instance)
    {
        if (prefab != null && _pools.ContainsKey(prefab))
        {
            _pools[prefab].Release(instance);
        }
        else
        {
            // With no pool for the prefab, for example after ClearAllPools, the instance is
            // destroyed instead.
            Destroy(instance);
        }
    }

    private IObjectPool<GameObject> CreatePool(GameObject prefab)
    {
        // Get activates and Release deactivates the object; collection checks are on, the starting
        // capacity is 10, and past 100 inactive objects a release runs the destroy callback.
        return new ObjectPool<GameObject>(
            () => Instantiate(prefab),
            (obj) => { if (obj != null) obj.SetActive(true); },
            (obj) => { if (obj != null) obj.SetActive(false); },
            (obj) => { if (obj != null) Destroy(obj); },
            true, 10, 100
        );
    }

    public void ClearAllPools()
    {
        foreach (var pool in _pools.Values)
        {
            pool.Clear();
        }
        _pools.Clear();
        Debug.Log("PoolService: All pools cleared.");
    }
}

/// <summary>
/// Component added to pooled objects to track their use session.
/// </summary>
public class Poolable : MonoBehaviour
{
    public GameObject prefab;
    private int _lastSessionId = 0;

    public void OnSpawn(GameObject prefabRef) 
    {
        prefab = prefabRef;
        _lastSessionId++; // New life, new session
    }

    public void Release(float delay = 0f)
    {
        if (delay <= 0f)
        {
            DoRelease(_lastSessionId);
        }
        else
        {
            // The session id is captured now; if the object is returned and handed out again
            // before the delay ends, OnSpawn raises the id, say from 3 to 4, and the late call
            // carrying 3 does nothing.
            StartCoroutine(ReleaseRoutine(_lastSessionId, delay));
        }
    }

    private System.Collections.IEnumerator ReleaseRoutine(int sessionId, float delay)
    {
        yield return new WaitForSeconds(delay);
        DoRelease(sessionId);
    }

    private void DoRelease(int sessionId)
    {
        // Only release if we're still in the same session we started with
        // and the GameObject is actually active (prevents "ghost" returns to pool)
        if (sessionId == _lastSessionId && gameObject.activeSelf && PoolService.Instance != null)
        {
            PoolService.Instance.Release(prefab, gameObject);
        }
    }
}
