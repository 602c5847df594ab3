/*
 * Drives the bat model's look and sound. Each frame it publishes its world position to a global
 * shader vector. While the game runs, it rolls the body toward the parent PC_Movement's look input
 * and feeds that mover's glide, brake and flight-speed values into the Animator. Start subscribes
 * to GameManager's owl, crash, starvation and success events and OnDestroy removes them; the
 * handlers play particles, parent the bat to the owl or turn the skeleton into a ragdoll. The
 * static GlideJitter is read by BatGlideBone to scale its wing wobble.
 */
using UnityEngine;

public class BatBehaviour : MonoBehaviour
{
    public AudioSource[] FlapSounds;
    PC_Movement pc;
    Animator animator;

    [Header("Eat")]
    [SerializeField] ParticleSystem eatParticles;
    [SerializeField] AudioSource eatSound;

    [Header("Movement")]
    [SerializeField] float leanAngle = 60;
    [SerializeField] float lerpTime = 5;

    [Header("Death")]
    [SerializeField] ParticleSystem eatenParticles;
    [SerializeField] Rigidbody rootRagdollRB;
    Rigidbody[] boneRBs;

    [Header("Success")]
    [SerializeField] ParticleSystem confettiParticles;

    [Header("Other")]
    public BatOwlWarning owlWarning;

    public static BatBehaviour Instance { get; private set; }

    int batPosShaderVarID = -1;

    static float glideJitter;
    public static float GlideJitter => glideJitter;

    void Start()
    {
        if(Instance != null && Instance != this)
        {
            Debug.LogError("There are multiple bats in the scene");
            Destroy(this);
        }
        else
        {
            Instance = this;
        }

        pc = GetComponentInParent<PC_Movement>();
        animator = GetComponent<Animator>();
        boneRBs = GetComponentsInChildren<Rigidbody>();
        // Caching the property ID avoids looking the name up again in every Update.
        batPosShaderVarID = Shader.PropertyToID("_BatPosition");

        // Each subscription is undone in OnDestroy, so GameManager does not keep calling into a
        // destroyed bat.
        GameManager.Instance.OnOwled += PlayBeingEatenEffect;
        GameManager.Instance.OnCrashed += PlayCrashEffect;
        GameManager.Instance.OnStarved += PlayStarvedEffect;
        GameManager.Instance.OnSuccess += PlaySuccessEffect;
    }

    private void OnDestroy()
    {
        GameManager.Instance.OnOwled -= PlayBeingEatenEffect;
        GameManager.Instance.OnCrashed -= PlayCrashEffect;
        GameManager.Instance.OnStarved -= PlayStarvedEffect;
        GameManager.Instance.OnSuccess -= PlaySuccessEffect;
    }

    void Update()
    {
        // This runs before the running check, so shaders keep getting the bat's position in menus
        // and after death.
        Shader.SetGlobalVector(batPosShaderVarID, transform.position);

        if(!GameManager.IsRunning)
            return;

        // Input x is doubled and then capped at plus or minus leanAngle; for example, input.x 40
        // with leanAngle 60 gives 80, which is clamped to 60, so the roll target is -60 degrees.
        float clampx = Mathf.Clamp(pc.input.x * 2, -leanAngle, leanAngle);
        // LerpAngle at a rate of deltaTime*lerpTime eases the roll toward the target each frame
        // and handles the wrap between 0 and 360 in localEulerAngles.z.
        transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.localEulerAngles.z, -clampx, Time.deltaTime * lerpTime));

        // A Euler z between 5 and 355 means the bat is rolled more than 5 degrees either way.
        // Gliding needs CanGlide plus either that roll or a fall faster than 0.2 units per second.
        bool gliding = pc.CanGlide && (!(transform.localEulerAngles.z < 5f || transform.localEulerAngles.z > 355f) || pc.LinearVelocity.y < -0.2);
        // This is a binary factor: 1 turns BatGlideBone's wing noise fully on and 0 stops it.
        glideJitter = (gliding || pc.Brake) ? 1 : 0;

        animator.SetBool("Gliding", gliding);
        animator.SetBool("Brake", pc.Brake);
        animator.SetFloat("FlySpeed", pc.AnimSpeed);
    }

    public void PlayFlap()
    {
        // The integer Random.Range excludes its upper bound, so the index is valid for any
        // non-empty array.
        int idx = Random.Range(0, FlapSounds.Length);
        FlapSounds[idx].pitch = Random.Range(.8f, 1.2f);
        FlapSounds[idx].Play();
    }

    public void OnEatPrey()
    {
        eatParticles.Play();
        eatSound.Play();
        RumbleManager.Instance.Rumble(RumbleManager.RUMBLEPATTERN.Max_Short);
    }
    public void PlayCatchEffect()
    {
        animator.SetTrigger("CatchInsect");
    }

    public void PlayBeingEatenEffect(Owl owl)
    {
        animator.enabled = false;
        // Reparenting makes the bat follow the owl's transform from here on.
        transform.parent = owl.transform;
        eatenParticles.Play();
    }

    public void PlayCrashEffect()
    {
        eatenParticles.Play();
        Ragdoll();
        
        // The crash point is inserted into EchoRenderPipeline as a still sound with frequency 0
        // and amplitude 1.
        Sound crashSound = new Sound(transform.position, Vector3.zero, 0f, 1f);
        EchoRenderPipeline.InsertSound(ref crashSound);
    }

    public void PlayStarvedEffect()
    {
        Ragdoll();
    }

    public void PlaySuccessEffect()
    {
        confettiParticles.Play();
    }

    void Ragdoll()
    {
        animator.enabled = false;
        // GetComponentsInChildren also returns a Rigidbody on this object itself. Each body is
        // released from kinematic control and given the bat's forward speed, so the ragdoll keeps
        // the flight momentum.
        foreach(Rigidbody bone in boneRBs)
        {
            bone.isKinematic = false;
            bone.velocity = pc.CurrentSpeed * transform.forward;
            bone.WakeUp();
        }
        // The separately assigned root body gets the same release and velocity.
        rootRagdollRB.isKinematic = false;
        rootRagdollRB.WakeUp();
        rootRagdollRB.velocity = pc.CurrentSpeed * transform.forward;
    }
}
