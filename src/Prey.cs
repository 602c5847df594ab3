/*
 * Base class for the prey types. It records the spawn time and spawn point on Spawn, marks the
 * point populated, frees it on KillInternal, and routes Eat through PreySpawnManager.
 */
using UnityEngine;

public class Prey : MonoBehaviour
{
    [SerializeField] private PreyType preyType;

    /// <summary>
    /// -1 marks the prey as not alive. Spawn sets the current time and KillInternal sets -1 again.
    /// </summary>
    private float spawnTime = -1;
    protected PreySpawnPoint spawnPoint;

    public virtual void Spawn(PreySpawnPoint preySpawnPoint)
    {
        spawnTime = Time.time;
        spawnPoint = preySpawnPoint;
        spawnPoint.populated = true;
    }

    public virtual void KillInternal()
    {
        spawnTime = -1;

        // The null-conditional allows a kill when no spawn point was ever assigned.
        spawnPoint?.Unpopulate();
        spawnPoint = null;
    }

    public bool Eat()
    {
        if (!IsAlive()) return false;
        // Eating only reports success. The kill itself goes through PreySpawnManager.Instance.
        PreySpawnManager.Instance.Kill(this);
        return true;
    }

    public PreyType GetPreyType()
    {
        return preyType;
    }

    public bool IsAlive()
    {
        if (spawnTime < 0f) return false;
        // Strictly greater, so prey spawned at the current Time.time does not count as alive until
        // time has advanced.
        return Time.time > spawnTime;
    }
}
