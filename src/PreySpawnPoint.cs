/*
 * Marks a spherical area where prey of the listed types may appear and registers it with the spawn
 * manager. Registration runs in Awake, or in Start if the manager's Instance was not set yet; the
 * manager reads populated when choosing points.
 */
using System.Collections.Generic;
using UnityEngine;

public class PreySpawnPoint : MonoBehaviour
{
    public List<PreyType> preySpawnTypes;

    [field: SerializeField]
    public float positionRange { get; private set; } = 1;

    [HideInInspector] public bool populated;

    private bool hasRegistered;

    private void TryRegister(string funcName)
    {
        if (PreySpawnManager.Instance == null)
        {
            Debug.Log("PreySpawnPoint " + funcName + " before PreySpawnManager Instance was set");
            return;
        }
        // Destroy only takes effect at frame end, so the overlapping point still registers below
        // and the manager later removes it as null.
        if (Physics.CheckSphere(transform.position, positionRange))
        {
            Destroy(gameObject);
        }
        PreySpawnManager.Instance.RegisterSpawnPoint(this);
        hasRegistered = true;
    }

    void Awake()
    {
        populated = false;

        TryRegister("Awake");
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!hasRegistered)
        {
            TryRegister("Start");
        }
    }

    public void Unpopulate()
    {
        populated = false;
    }

    public Vector3 GenerateRandomPosition()
    {
        // Returns any point within positionRange of the centre, for example within radius 1 around
        // (0, 5, 0).
        return transform.position + Random.insideUnitSphere * positionRange;//keep in mind that the fish will still get rotated during animation and movement
    }

    public Quaternion GenerateRandomRotation()
    {
        return Random.rotation;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, positionRange);
    }
}
