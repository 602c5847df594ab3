/*
 * Moves a fly with the same force-based steering as the other prey. It thrusts toward a target
 * point when facing it and turns with a damped torque. A new random target around the spawn point
 * is picked when the old one is reached, and also on a timer, so the fly keeps wandering even if
 * it cannot arrive. A looping coroutine emits its buzzing sound at random intervals from the
 * moment Spawn runs.
 */
using System.Collections;
using UnityEngine;

public class Fly : Prey
{
    private Vector3 targetPoint;
    [SerializeField] private float speed = 1f;
    [SerializeField] private float alignmentSpeed = 10f;
    [SerializeField] private float alignmentDamping = 1f;
    [SerializeField] private float minDist = 1f;
    [SerializeField] private float maxDist = 2f;
    [SerializeField] private float dotTarget = 0.5f;
    [SerializeField] private float maxSpeed = 1f;
    [SerializeField] private float newTargetDistance = 0.3f;
    [SerializeField] private SoundSource soundSource;
    [SerializeField] private float minSoundDelay = 1f;
    [SerializeField] private float maxSoundDelay = 1.5f;
    [SerializeField] private float minSoundFrequency = 0.1f;
    [SerializeField] private float maxSoundFrequency = 0.15f;
    [SerializeField] private float minSoundAmplitude = 0.5f;
    [SerializeField] private float maxSoundAmplitude = 1f;
    /// <summary>
    /// If more than this many seconds pass without a new target, ResetTargetPoint runs anyway.
    /// </summary>
    [SerializeField] private float maxTimeBetweenNewTargets = 5f;
    private Rigidbody body;
    /// <summary>
    /// Latch that allows only one target reset per arrival. It is set again whenever the fly is
    /// outside newTargetDistance.
    /// </summary>
    private bool resetOnClose;

    private float lastNewTargetTime;
    private Coroutine soundCoroutine;

    private IEnumerator EmitSound()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(minSoundDelay, maxSoundDelay));
            // The wave carries the current Rigidbody velocity along with a random frequency and
            // amplitude between the configured limits.
            Sound sound = new Sound(transform.position, body.velocity, Random.Range(minSoundFrequency, maxSoundFrequency),
                Random.Range(minSoundAmplitude, maxSoundAmplitude));
            soundSource?.Emit(ref sound);
        }
    }

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(targetPoint, 0.1f);
    }

    public override void Spawn(PreySpawnPoint preySpawnPoint)
    {
        base.Spawn(preySpawnPoint);

        // Copies the transform position into the Rigidbody so the physics body starts where the
        // object was placed.
        body.position = transform.position;
        soundCoroutine = StartCoroutine(EmitSound());
    }

    private void ResetTargetPoint()
    {
        targetPoint = spawnPoint.GenerateRandomPosition();
        // Recording the time restarts the maxTimeBetweenNewTargets countdown checked in
        // FixedUpdate.
        lastNewTargetTime = Time.time;
    }

    public override void KillInternal()
    {
        base.KillInternal();
        StopCoroutine(soundCoroutine);
    }

    private void FixedUpdate()
    {
        float distance = Vector3.Distance(transform.position, targetPoint);
        float dot = Vector3.Dot(transform.forward, (targetPoint - transform.position).normalized);
        if (distance < newTargetDistance)
        {
            if (resetOnClose)
            {
                resetOnClose = false;
                if (spawnPoint != null)
                    ResetTargetPoint();
            }
        }
        else
        {
            resetOnClose = true;
        }

        // With the default of 5, a fly still short of its target after 5 seconds gets a fresh one.
        // This does not depend on the resetOnClose latch.
        if (Time.time > lastNewTargetTime + maxTimeBetweenNewTargets)
        {
            ResetTargetPoint();
        }

        // Thrust is only added when the target lies within the cone set by dotTarget. Velocity is
        // then capped at maxSpeed.
        if (dot > dotTarget)
        {
            body.AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * speed, ForceMode.VelocityChange);
            body.velocity = Vector3.ClampMagnitude(body.velocity, maxSpeed);
        }

        if (distance > maxDist)
        {
            resetOnClose = true;
        }

        // Within minDist no turning torque is added.
        if (distance < minDist) return;


        // The local rotation toward the target, expressed as signed Euler angles in world space,
        // acts as the steering error. It is damped by the current angular velocity.
        Quaternion q = Quaternion.LookRotation((targetPoint - transform.position).normalized, Vector3.up);
        Quaternion deltaRot = Quaternion.Inverse(transform.rotation) * q;
        Vector3 euler = GetRelativeAngles(deltaRot.eulerAngles);
        Vector3 dir = transform.TransformDirection(euler);
        body.AddTorque(alignmentSpeed * dir - alignmentDamping * body.angularVelocity, ForceMode.Acceleration);  
    }

    /// <summary>
    /// Converts 0..360 angles to signed ones, so 270 becomes -90, letting the torque turn the short
    /// way round.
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
