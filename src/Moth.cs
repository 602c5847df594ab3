/*
 * Moves a moth with force-based steering toward random target points around its spawn point. It
 * also reacts to loud waves from PC_Movement.OnWaveEmitted by switching on a jammer object.
 * Hearing a wave sets willJamm for the sound's travel time, then Jamm activates the jammer and
 * waits for as long as remainingJammTime holds. Every loud wave heard during the delay or while
 * jamming adds jammTime to that total. OnDisable stops all three coroutines and clears the flags.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Moth : Prey
{
    [Header("Movement")]
    [SerializeField] private float speed = 1f;
    [SerializeField] private float alignmentSpeed = 10f;
    [SerializeField] private float alignmentDamping = 1f;
    [SerializeField] private float minDist = 1f;
    [SerializeField] private float maxDist = 2f;
    [SerializeField] private float dotTarget = 0.5f;
    [SerializeField] private float maxSpeed = 1f;
    [SerializeField] private float newTargetDistance = 0.3f;
    [SerializeField] private SoundSource soundSource;
    [Header("Sound")]
    [SerializeField, Min(0f)] private float minSoundDelay = 1f;
    [SerializeField, Min(0f)] private float maxSoundDelay = 1.5f;
    [SerializeField, Range(0f, 1f)] private float minSoundFrequency = 0.1f;
    [SerializeField, Range(0f, 1f)] private float maxSoundFrequency = 0.15f;
    [SerializeField, Range(0f, 1f)] private float minSoundAmplitude = 0.5f;
    [SerializeField, Range(0f, 1f)] private float maxSoundAmplitude = 1f;

    [Header("Behavior")]
    [SerializeField, Min(0f)] private float soundReactionThreshold = 1f;
    /// <summary>
    /// Seconds of jamming added for each loud wave heard.
    /// </summary>
    [SerializeField, Min(0f)] private float jammTime = 5f;
    /// <summary>
    /// Used both as the jammer object's uniform scale and as the radius passed to
    /// SoundJammer.StartJamming.
    /// </summary>
    [SerializeField, Min(0f)] private float jammRadius = 5f;
    [SerializeField] private GameObject jammerObject;
    private Rigidbody body;
    private bool resetOnClose;
    

    private Vector3 targetPoint;

    /// <summary>
    /// Jamming time still owed. Jamm drains it into waits, and loud waves add to it.
    /// </summary>
    private float remainingJammTime = 0f;
    /// <summary>
    /// True while a delayed reaction is waiting for the sound's travel time.
    /// </summary>
    private bool willJamm;
    private bool isJamming;

    private Coroutine soundCoroutine;
    private Coroutine delayCoroutine;
    private Coroutine jammerCoroutine;
    
    private IEnumerator EmitSound()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(minSoundDelay, maxSoundDelay));
            Sound sound = new Sound(transform.position, body.velocity, Random.Range(minSoundFrequency, maxSoundFrequency),
                Random.Range(minSoundAmplitude, maxSoundAmplitude));
            soundSource.Emit(ref sound);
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
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position, targetPoint);
    }

    private void OnEnable()
    {
        PC_Movement.OnWaveEmitted += OnSoundEmitted;
    }

    /// <summary>
    /// Disabled mid-jam, the stopped coroutines cannot end the jam, so it is ended here.
    /// </summary>
    private void OnDisable()
    {
        if (soundCoroutine != null) StopCoroutine(soundCoroutine);
        if (delayCoroutine != null) StopCoroutine(delayCoroutine);
        if (jammerCoroutine != null) StopCoroutine(jammerCoroutine);
        PC_Movement.OnWaveEmitted -= OnSoundEmitted;
        jammerObject.SetActive(false);
        willJamm = false;
        isJamming = false;
        remainingJammTime = 0f;
    }

    public override void Spawn(PreySpawnPoint preySpawnPoint)
    {
        base.Spawn(preySpawnPoint);

        body.position = transform.position;
        // Picks the first target right away so that steering has a point around the spawn point
        // from the start.
        targetPoint = preySpawnPoint.GenerateRandomPosition();
        soundCoroutine = StartCoroutine(EmitSound());
    }

    private void FixedUpdate()
    {
        float distance = Vector3.Distance(transform.position, targetPoint);
        float dot = Vector3.Dot(transform.forward, (targetPoint - transform.position).normalized);
        // A new target is picked only once per arrival. resetOnClose is set again as soon as the
        // moth is outside newTargetDistance.
        if (distance < newTargetDistance)
        {
            if (resetOnClose)
            {
                resetOnClose = false;
                if (spawnPoint != null)
                    targetPoint = spawnPoint.GenerateRandomPosition();
            }
        }
        else
        {
            resetOnClose = true;
        }

        // Forward thrust only when the target lies within the dotTarget cone. Speed is capped at
        // maxSpeed.
        if (dot > dotTarget)
        {
            body.AddRelativeForce(speed * Time.fixedDeltaTime * Vector3.forward, ForceMode.VelocityChange);
            body.velocity = Vector3.ClampMagnitude(body.velocity, maxSpeed);
        }

        if (distance > maxDist)
        {
            resetOnClose = true;
        }

        if (distance < minDist) return;

        // The rotation still needed to face the target, as signed local Euler angles in world
        // space, gives the steering torque. It is damped by the angular velocity.
        Quaternion q = Quaternion.LookRotation((targetPoint - transform.position).normalized, Vector3.up);
        Quaternion deltaRot = Quaternion.Inverse(transform.rotation) * q;
        Vector3 euler = GetRelativeAngles(deltaRot.eulerAngles);
        Vector3 dir = transform.TransformDirection(euler);
        body.AddTorque(alignmentSpeed * dir - alignmentDamping * body.angularVelocity, ForceMode.Acceleration);
    }

    private void OnSoundEmitted(ref Sound sound)
    {
        if (sound.AmplitudeAt(transform.position) < soundReactionThreshold) return;
        // A wave arriving during the delay or the jam extends the jam instead of starting a second
        // reaction.
        if (willJamm || isJamming)
        {
            remainingJammTime += jammTime;
            return;
        }
        delayCoroutine = StartCoroutine(ReactToSoundDelayed(sound.TimeToReach(transform.position)));
    }

    private IEnumerator ReactToSoundDelayed(float time)
    {
        // Set before the wait so that waves arriving during the delay are added as extra time.
        willJamm = true;
        yield return new WaitForSeconds(time);
        
        // If a jam is already running, only its time is extended. This avoids starting a second
        // Jamm coroutine on the same jammer object.
        if (isJamming)
        {
         remainingJammTime += jammTime;   
        }
        else
        {
            jammerCoroutine = StartCoroutine(Jamm());
        }
        willJamm = false;
    }

    private IEnumerator Jamm()
    {
        isJamming = true;
        jammerObject.transform.localScale = Vector3.one * jammRadius;
        jammerObject.SetActive(true);
        jammerObject.GetComponent<SoundJammer>().StartJamming(jammRadius);
        remainingJammTime += jammTime;
        // Each pass moves the owed time into one wait. Example with jammTime 5: a second wave at 2
        // seconds adds 5, so after the first 5-second wait the loop waits 5 more, ending 10
        // seconds after the start.
        while (remainingJammTime > 0f)
        {
            float cachedTime = remainingJammTime;
            remainingJammTime = 0f;
            yield return new WaitForSeconds(cachedTime);
        }
        jammerObject.SetActive(false);
        isJamming = false;  
    }

    /// <summary>
    /// Converts Euler angles above 180 to negative values, so 200 becomes -160.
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
