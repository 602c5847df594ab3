/*
 * Keeps per-type lists of live and pooled prey and places them at registered spawn points. Awake
 * builds the lookup tables and spawn points add themselves through RegisterSpawnPoint. A coroutine
 * from Start then waits one or two frames, drops points destroyed since registering and spawns
 * each type's count. Spawn reuses pooled prey before instantiating new ones, and Kill deactivates
 * a prey and returns it to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PreySpawnManager : MonoBehaviour
{
    /// <summary>
    /// Spawn points read this to register, so it must be set before their registration runs.
    /// </summary>
    public static PreySpawnManager Instance { get; private set; }

    [System.Serializable]
    public class PreySpawnable
    {
        public PreyType type;
        public GameObject prefab;
        public int spawnCount;
        public List<PreySpawnPoint> spawnPoints;

        public float randomScaleMin = 1;
        public float randomScaleMax = 1;
    }

    [Tooltip("Turned into Dictionary at Awake")]
    [SerializeField] private List<PreySpawnable> spawnableList;

    /// <summary>
    /// All three tables share the types in spawnableList; looking up a type missing from it throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<PreyType, PreySpawnable> typeSpawnable;
    private Dictionary<PreyType, List<Prey>> typeAlive;
    private Dictionary<PreyType, List<Prey>> typePooled;

    [SerializeField] private int spawnTries = 50;

    private bool hasRegisteredSpawnPoints;

    private void Awake()
    {
        // Only the duplicate component is destroyed; its tables stay unbuilt, and the Instance
        // check in OnDestroy keeps it from reading them.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;

        InitLists();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            foreach (var t in typeAlive.Keys)
            {
                foreach (var p in typeAlive[t])
                {
                    p.KillInternal();
                }
            }
        }
    }

    private void InitLists()
    {
        typeSpawnable = new Dictionary<PreyType, PreySpawnable>();
        typeAlive = new Dictionary<PreyType, List<Prey>>();
        typePooled = new Dictionary<PreyType, List<Prey>>();
        // Add throws if two entries share a type, so each type may appear only once.
        foreach (var s in spawnableList)
        {
            typeSpawnable.Add(s.type, s);
            typeAlive.Add(s.type, new List<Prey>());
            typePooled.Add(s.type, new List<Prey>());
        }
    }

    public void RegisterSpawnPoint(PreySpawnPoint point)
    {
        // Set before the empty check, so a rejected point still counts as a registration.
        hasRegisteredSpawnPoints = true;

        if (point.preySpawnTypes.Count == 0)
        {
            Debug.LogError("Tried to register empty PreySpawn '" + point.gameObject + "'");
            return;
        }
        foreach (var t in point.preySpawnTypes)
        {
            // s is the stored object, so Add changes it in place. A point listing a type twice is
            // added twice, doubling its odds of being picked.
            var s = typeSpawnable[t];
            s.spawnPoints.Add(point);
            typeSpawnable[t] = s;
        }
    }

    private PreySpawnPoint ChooseSpawnPoint(PreyType type)
    {
        var spawnable = typeSpawnable[type];
        PreySpawnPoint spawnPoint;
        // Picks are random with replacement, so one populated point can repeat; with 50 tries it
        // gives up after 50 picks, and a value of 0 or less still makes one pick.
        var tries = spawnTries;
        do
        {
            spawnPoint = spawnable.spawnPoints[Random.Range(0, spawnable.spawnPoints.Count)];
            if (!spawnPoint.populated)
            {
                return spawnPoint;
            }
            tries--;
        } while (tries > 0);

        Debug.LogError("No unpopulated " + type + " spawn point found after " + spawnTries + " tries, now using a populated point (may lead to strange behavior later)");
        return spawnPoint;
    }


    private void Start()
    {
        StartCoroutine(DelayedStart());
    }

    private IEnumerator DelayedStart()
    {
        // Lets points that could only register in Start, because Instance was unset in their
        // Awake, get in first.
        yield return null;

        if (!hasRegisteredSpawnPoints)
        {
            yield return null;// wait another frame because the Startups of the PreySpawnPoints might take longer
        }
        if (!hasRegisteredSpawnPoints)
        {
            Debug.LogError("After 2 frames still no registered SpawnPoint");
            yield break;
        }

        foreach (var t in typeSpawnable.Keys)
        {
            var s = typeSpawnable[t];

            var prelistcount = s.spawnPoints.Count;
            // Points overlapping a collider are destroyed after registering; Unity's == treats
            // destroyed objects as null, so they are removed here.
            s.spawnPoints.RemoveAll(x => x == null);

            var listcount = s.spawnPoints.Count;
            if (prelistcount != listcount)
            {
                Debug.Log("removed " + (prelistcount - listcount) + " of " + prelistcount + " spawnpoints of type " + t + " that collide with physics (most likely shared with all types)");
            }
        }

        foreach (var t in typeSpawnable.Keys)//done in a later for-loop to make sure all spawnpoints are registered
        {
            var s = typeSpawnable[t];
            Spawn(t, s.spawnCount);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// A count of 0 or less spawns nothing, but a type without points still logs the error.
    /// </summary>
    public void Spawn(PreyType type, int count = 1)
    {
        var spawnable = typeSpawnable[type];
        var aliveList = typeAlive[type];
        var pooledList = typePooled[type];

        if (spawnable.spawnPoints.Count == 0)
        {
            Debug.LogError("No SpawnPoint registered for type '" + type + "' abort spawning x" + count);
            return;// abort method;
        }

        for (int i = 0; i < count; i++)
        {
            var selectedSpawnPoint = ChooseSpawnPoint(type);
            Vector3 spawnPoint = selectedSpawnPoint.GenerateRandomPosition();
            Quaternion randomRotation = selectedSpawnPoint.GenerateRandomRotation();

            Prey prey;
            if (pooledList.Count > 0)
            {
                // The oldest pooled prey is taken first, since Kill appends to the end.
                prey = pooledList[0];
                prey.transform.position = spawnPoint;
                prey.transform.rotation = randomRotation;

                pooledList.RemoveAt(0);
            }
            else
            {
                prey = Instantiate(spawnable.prefab, spawnPoint, randomRotation, transform).GetComponent<Prey>();
            }
            aliveList.Add(prey);

            // One value for all axes; with min 0.8 and max 1.2, a draw of 1.1 gives a scale of
            // (1.1, 1.1, 1.1).
            float random_range_scale = Random.Range(spawnable.randomScaleMin, spawnable.randomScaleMax);
            prey.transform.localScale = Vector3.one * random_range_scale;

            // Activated and positioned before prey.Spawn, so that call sees the final transform.
            prey.gameObject.SetActive(true);
            prey.Spawn(selectedSpawnPoint);
        }
        typePooled[type] = pooledList;
        typeAlive[type] = aliveList;
    }

    public void Kill(Prey p)
    {
        // Returns before any list changes when the prey reports it is not alive.
        if (!p.IsAlive())
        {
            return;
        }
        
        p.KillInternal();
        PreyType type = p.GetPreyType();

        var aliveList = typeAlive[type];
        var pooledList = typePooled[type];

        p.gameObject.SetActive(false);

        p.transform.position = new Vector3(0, -100, 0);//move it far away from the stage for safety timing reasons (unity schedules physics calculating only after end of frame)

        aliveList.Remove(p);
        pooledList.Add(p);

        typeAlive[type] = aliveList;
        typePooled[type] = pooledList;
    }
}
