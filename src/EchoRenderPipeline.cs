// Stand-in for the echo renderer: the renderer itself is not rebuilt and draws nothing. It keeps the
// sound waves that would light up the scene until they fade, and before the GBuffer pass of each
// camera it hands the camera's frustum to the BeforeGBuffer listeners (Grass).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class EchoRenderPipeline : RenderPipeline
{
    public struct EchoRenderCache
    {
        /// <summary>
        /// The camera's six frustum planes: normal pointing inwards in xyz, distance in w.
        /// </summary>
        public Vector4[] camFrustumPlanes;
    }

    public delegate void RenderEvent(ScriptableRenderContext context, Camera camera, ref EchoRenderCache cache);
    public static event RenderEvent BeforeGBuffer;

    static readonly List<Sound> sounds = new List<Sound>();
    public static IReadOnlyList<Sound> Sounds => sounds;

    /// <summary>
    /// The wave joins those drawn; its emit time is stamped on the caller's value.
    /// </summary>
    public static void InsertSound(ref Sound sound)
    {
        sound.emitTime = Time.time;
        sounds.Add(sound);
    }

    protected override void Render(ScriptableRenderContext context, Camera[] cameras)
    {
        sounds.RemoveAll(s => s.HasFaded(Time.time));
        foreach (Camera camera in cameras)
        {
            var cache = new EchoRenderCache { camFrustumPlanes = FrustumPlanes(camera) };
            BeforeGBuffer?.Invoke(context, camera, ref cache);
        }
    }

    static Vector4[] FrustumPlanes(Camera camera)
    {
        Transform t = camera.transform;
        Vector3 forward = t.forward;
        Vector3 up = t.up;
        Vector3 right = Vector3.Cross(up, forward);
        float v = Mathf.Sin(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float h = v * camera.aspect;
        return new[]
        {
            Plane((right + forward * h).normalized, t.position),
            Plane((-right + forward * h).normalized, t.position),
            Plane((up + forward * v).normalized, t.position),
            Plane((-up + forward * v).normalized, t.position),
            Plane(forward, t.position + forward * camera.nearClipPlane),
            Plane(-forward, t.position + forward * camera.farClipPlane),
        };
    }

    static Vector4 Plane(Vector3 normal, Vector3 point)
    {
        return new Vector4(normal.x, normal.y, normal.z, -Vector3.Dot(normal, point));
    }
}
