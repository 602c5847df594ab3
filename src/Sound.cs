using UnityEngine;

/// <summary>
/// A sound wave: it spreads from where it was emitted at SPEED units a second and loses ATTENUATION
/// of its amplitude for each unit it travels, so a call of amplitude 3 still carries above 1 for 20
/// units and one of 0.5 never does.
/// </summary>
public struct Sound
{
    public const float SPEED = 100f;
    public const float ATTENUATION = 0.1f;

    public Vector3 position;
    public Vector3 velocity;
    public float frequency;
    public float amplitude;
    /// <summary>
    /// Stamped by EchoRenderPipeline.InsertSound when the wave enters the renderer.
    /// </summary>
    public float emitTime;

    public Sound(Vector3 position, Vector3 velocity, float frequency, float amplitude)
    {
        this.position = position;
        this.velocity = velocity;
        this.frequency = frequency;
        this.amplitude = amplitude;
        emitTime = Time.time;
    }

    /// <summary>
    /// The amplitude left when the wave reaches the point; never below 0.
    /// </summary>
    public float AmplitudeAt(Vector3 point)
    {
        return Mathf.Max(amplitude - Vector3.Distance(position, point) * ATTENUATION, 0f);
    }

    /// <summary>
    /// Seconds the wave takes to travel from its origin to the point.
    /// </summary>
    public float TimeToReach(Vector3 point)
    {
        return Vector3.Distance(position, point) / SPEED;
    }

    /// <summary>
    /// A wave has faded to nothing once it has travelled as far as its amplitude carries.
    /// </summary>
    public bool HasFaded(float time)
    {
        return (time - emitTime) * SPEED * ATTENUATION >= amplitude;
    }
}
