/*
 * Moves a prey beetle with Rigidbody forces. Each physics step it keeps or picks a target point
 * near its spawn point, pushes forward when it faces the target closely enough, and turns toward
 * the target with a damped torque. A looping coroutine emits sounds at random intervals. A loud
 * enough wave from PC_Movement.OnWaveEmitted starts a delayed flight: the target is moved away
 * from the bat, speed is multiplied, and a sphere cast steers the beetle around obstacles.
 * FixedUpdate and the coroutines share the takeFlight and resetOnClose flags.
 */
using System.Collections;
using UnityEngine;

public class Beetle : Prey
{
    private Vector3 targetPoint = Vector3.zero;
    [SerializeField] private float speed = 1f;
    [SerializeField] private float alignmentSpeed = 10f;
    [SerializeField] private float alignmentDamping = 1f;
    [SerializeField] private float minDist = 1f;
    [SerializeField] private float maxDist = 2f;
    /// <summary>
    /// Cosine of the allowed angle to the target. Forward thrust is applied only above it, so 0.5
    /// means within 60 degrees. Fleeing ignores this limit.
    /// </summary>
    [SerializeField] private float dotTarget = 0.5f;
    [SerializeField] private float maxSpeed = 1f;
    /// <summary>
    /// Once the beetle is closer than this to targetPoint, the target counts as reached.
    /// </summary>
    [SerializeField] private float newTargetDistance = 0.3f;
    [Header("Sound Wave Properties")]
    [SerializeField] private SoundSource soundSource;
    [SerializeField] private float minSoundDelay = 1f;
    [SerializeField] private float maxSoundDelay = 1.5f;
    [SerializeField] private float minSoundFrequency = 0.7f;
    [SerializeField] private float maxSoundFrequency = 0.75f;
    [SerializeField] private float minSoundAmplitude = 0.5f;
    [SerializeField] private float maxSoundAmplitude = 1f;
    /// <summary>
    /// If the beetle moved less than this since lastFramePos, it counts as stuck and is handled as
    /// if it had reached its target.
    /// </summary>
    [SerializeField] private float deltaDistStuckRecognitionThreshold = 0.01f;

    [Header("Behavior")]
    [SerializeField, Min(0f)] private float soundReactionThreshold = 1f;
    [SerializeField, Min(0f)] private float flightTime = 1f;
    /// <summary>
    /// Scales both the thrust and the speed cap while fleeing. With the default of 50, a maxSpeed
    /// of 1 allows 50 units per second.
    /// </summary>
    [SerializeField, Min(1f)] private float flightSpeedMultiplier = 50f;
    /// <summary>
    /// Flight continues for as long as the bat stays within this distance.
    /// </summary>
    [SerializeField, Min(0f)] private float discoveredRadius = 3000f;
    
    [Header("Flee Avoidance")]
    [SerializeField] private LayerMask collisionAvoidanceRayMask;
    /// <summary>
    /// Multiplied by localScale.y, so the avoidance ray's height above the pivot grows with the
    /// beetle's size.
    /// </summary>
    [SerializeField] private float collisionAvoidanceRayVerticalOffset;
    
    [SerializeField] private float collisionAvoidanceDistance = 5f;
    [SerializeField] private float collisionAvoidanceForce = 100f;
    [SerializeField] private float evadeTurnForce = 50f;
    private Rigidbody body;
    private SphereCollider coll;
    private Coroutine soundCoroutine;
    private Coroutine flightCoroutine;

    private Transform batTrans;
    /// <summary>
    /// Latch that allows only one new target per arrival. It is cleared when a target is picked and
    /// set again once the beetle is away from the target.
    /// </summary>
    private bool resetOnClose;
    private bool takeFlight;
    /// <summary>
    /// Only written at the end of FixedUpdate, after the minDist early return. Inside minDist it
    /// keeps an older position, so deltaDist measures movement since then.
    /// </summary>
    private Vector3 lastFramePos;

    private IEnumerator EmitSound()
    {
        while (true)
        {
            // Random.Range with float bounds gives a delay anywhere between the two limits,
            // inclusive.
            yield return new WaitForSeconds(Random.Range(minSoundDelay, maxSoundDelay));
            Sound sound = new Sound(transform.position, body.velocity, Random.Range(minSoundFrequency, maxSoundFrequency),
                Random.Range(minSoundAmplitude, maxSoundAmplitude));
            soundSource?.Emit(ref sound);
        }
    }

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
        coll = GetComponent<SphereCollider>();
        // Caches the bat's transform here, so BatBehaviour.Instance must already be set when this
        // Awake runs.
        batTrans = BatBehaviour.Instance.transform;
        lastFramePos = transform.position;
    }

    private void OnDrawGizmosSelected()
    {
        
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(targetPoint, 0.125f);
        
        Gizmos.color = takeFlight ? Color.red : Color.yellow;

        Vector3 rayStart = transform.position + transform.up * (collisionAvoidanceRayVerticalOffset * transform.localScale.y);

        Gizmos.DrawLine(rayStart, rayStart + transform.forward * collisionAvoidanceDistance);
    }

    private void OnEnable()
    {
        PC_Movement.OnWaveEmitted += OnSoundEmitted;
    }

    public override void Spawn(PreySpawnPoint preySpawnPoint)
    {
        base.Spawn(preySpawnPoint);

        // Copies the transform position into the Rigidbody so the physics body starts where the
        // object was placed.
        body.position = transform.position;
        targetPoint = preySpawnPoint.GenerateRandomPosition();
        soundCoroutine = StartCoroutine(EmitSound());
    }

    public override void KillInternal()
    {
        base.KillInternal();
        // The coroutines are stopped so that no sound is emitted and no flight resumes while the
        // beetle is dead.
        if (soundCoroutine != null) StopCoroutine(soundCoroutine);
        if (flightCoroutine != null) StopCoroutine(flightCoroutine);
        takeFlight = false;
        PC_Movement.OnWaveEmitted -= OnSoundEmitted;
    }

    private void FixedUpdate()
    {
        float distance = Vector3.Distance(transform.position, targetPoint);
        float dot = Vector3.Dot(transform.forward, (targetPoint - transform.position).normalized);
        float deltaDist = Vector3.Distance(transform.position, lastFramePos);

        // Reaching the target and being stuck are handled the same way. The resetOnClose latch
        // lets each arrival pick a target only once.
        if (distance < newTargetDistance || deltaDist < deltaDistStuckRecognitionThreshold)
        {
            if (takeFlight && resetOnClose)
            {
                resetOnClose = false;
                // Points 10 units away from the bat. When fleeing, the new target is a random spot
                // around the spawn point shifted by this offset.
                Vector3 awayFromBat = (batTrans.position - transform.position).normalized * -10f;

                targetPoint = spawnPoint.GenerateRandomPosition() + awayFromBat;
            }
            else if (resetOnClose)
            {
                resetOnClose = false;
                if (spawnPoint != null)
                {
                    targetPoint = spawnPoint.GenerateRandomPosition();
                }
            }
        }
        else
        {
            resetOnClose = true;
        }

        // While fleeing, thrust is applied whatever the facing angle.
        if (takeFlight || dot > dotTarget)
        {
            if (takeFlight)
            {
                float distToBat = Vector3.Distance(batTrans.position, transform.position);
                // Evasive turns only happen within 20 units of the bat, and the torque scales with
                // 1/distance. At 10 units the torque is evadeTurnForce * 0.1.
                if (distToBat < 20f)
                {
                    // Farther than 50 units from the spawn point, the beetle turns back toward it
                    // instead of dodging sideways.
                    if (Vector3.Distance(transform.position, spawnPoint.transform.position) > 50f)
                    {
                        body.AddRelativeTorque(
                            Vector3.Cross(transform.forward, (spawnPoint.transform.position - transform.position).normalized) *
                            (1f / distToBat) * evadeTurnForce, ForceMode.VelocityChange);
                    }
                    else if (Vector3.Dot(batTrans.forward, transform.forward) > 0.9f)
                    {
                        // Random.Range(0, 2) returns 0 or 1, which maps to -1 or +1. This picks a
                        // random turn direction.
                        Vector3 randomVec = new Vector3(Random.Range(0, 2) * 2 - 1, 0, 0);
                        body.AddRelativeTorque(
                            Vector3.Cross(transform.forward, randomVec) * (1f / distToBat) * evadeTurnForce, ForceMode.VelocityChange);
                    }
                }

                Vector3 dirToBat = (batTrans.position - transform.position).normalized;
                // Dividing the vertical part by 10 keeps the fleeing target close to the beetle's
                // current height.
                dirToBat.y /= 10f;
                // Re-aimed every step to 10 units directly away from the bat. While fleeing, this
                // overrides any target chosen above.
                targetPoint = transform.position + dirToBat * -10f;
            }
            
            // Multiplying by fixedDeltaTime makes the velocity gain per second equal to speed, or
            // speed * flightSpeedMultiplier while fleeing.
            body.AddRelativeForce(
                Vector3.forward * (Time.fixedDeltaTime * speed * (takeFlight ? flightSpeedMultiplier : 1f)), ForceMode.VelocityChange);
            body.velocity = Vector3.ClampMagnitude(body.velocity, maxSpeed * (takeFlight ? flightSpeedMultiplier : 1f));
            

            if (takeFlight)
            {
                Vector3 rayStart = transform.position + transform.up * (collisionAvoidanceRayVerticalOffset * transform.localScale.y);
                // The cast radius is half the collider radius, scaled by localScale.x.
                float scaledRadius = coll.radius * .5f * transform.localScale.x;
                if (Physics.SphereCast(rayStart, scaledRadius, transform.forward, out RaycastHit hit, collisionAvoidanceDistance,
                        collisionAvoidanceRayMask.value))
                {
                    Debug.DrawLine(rayStart, hit.point, Color.magenta);
                    Debug.DrawLine(hit.point, hit.point + hit.normal, Color.red);

                    // Steering torque is inversely proportional to the hit distance. With force
                    // 100, a hit at 1 unit gives 100 and a hit at 5 units gives 20.
                    body.AddTorque(
                        Vector3.Cross(transform.forward, hit.normal) * (1f / hit.distance) * collisionAvoidanceForce,
                        ForceMode.VelocityChange);


                    // Only an object named exactly "Terrain" lifts the target. Inside FixedUpdate
                    // Time.deltaTime equals the fixed step, so the target rises about 2 units per
                    // second.
                    if (hit.transform.gameObject.name == "Terrain")
                    {
                        targetPoint += Vector3.up * 2f * Time.deltaTime;
                    }
                }
            }
        }

        if (distance > maxDist)
        {
            resetOnClose = true;
        }

        // Within minDist no alignment torque is added, so the beetle does not spin around a target
        // it is sitting on.
        if (distance < minDist) return;


        // PD-style steering. The local rotation from the current heading to the target is turned
        // into signed Euler angles, converted to world space, and used as a torque with damping
        // against the current angular velocity.
        Quaternion q = Quaternion.LookRotation((targetPoint - transform.position).normalized, Vector3.up);
        Quaternion deltaRot = Quaternion.Inverse(transform.rotation) * q;
        Vector3 euler = GetRelativeAngles(deltaRot.eulerAngles);
        Vector3 dir = transform.TransformDirection(euler);
        body.AddTorque(alignmentSpeed * dir - alignmentDamping * body.angularVelocity, ForceMode.Acceleration);

        lastFramePos = transform.position;
        
        Debug.DrawLine(transform.position, targetPoint, Color.magenta);
    }

    private void OnSoundEmitted(ref Sound sound)
    {
        // Quiet waves are ignored. A reaction only happens while no flight is already active.
        if (sound.AmplitudeAt(transform.position) < soundReactionThreshold) return;
        if (!takeFlight)
        {
            // Waits for the sound's travel time, so the beetle reacts when the wave would
            // physically reach it.
            flightCoroutine = StartCoroutine(ReactToSoundDelayed(sound.TimeToReach(transform.position)));
        }
    }

    private IEnumerator ReactToSoundDelayed(float time)
    {
        yield return new WaitForSeconds(time);
        takeFlight = true;
        resetOnClose = true;
        // Rechecks every flightTime seconds. Flight ends only once the bat is at least
        // discoveredRadius away.
        while (Vector3.Distance(batTrans.position, transform.position) < discoveredRadius)
        {
            yield return new WaitForSeconds(flightTime);
        }

        resetOnClose = true;
        takeFlight = false;
    }

    /// <summary>
    /// Maps Euler angles from 0..360 to signed values, so 350 becomes -10. A value of exactly 180
    /// is left unchanged.
    /// </summary>
    private Vector3 GetRelativeAngles(Vector3 angles)
    {
        if (angles.x > 180)
        {
            angles.x = angles.x - 360;
        }

        if (angles.y > 180)
        {
            angles.y = angles.y - 360;
        }

        if (angles.z > 180)
        {
            angles.z = angles.z - 360;
        }

        return angles;
    }
}
