// Stand-in for Unity's rendering: nothing is drawn. Shaders, materials, meshes, textures, cameras,
// compute shaders and command buffers keep what they are given; each frame the engine calls the
// current render pipeline's Render with the enabled cameras.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => globals[nameID] = values.ToArray();
        public static void SetGlobalBuffer(string name, ComputeBuffer value) => globals[PropertyToID(name)] = value;
        internal static void SetGlobal(string name, object value) => globals[PropertyToID(name)] = value;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.black;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    /// <summary>A mesh without geometry: nothing reads its vertices.</summary>
    public class Mesh : Object
    {
        /// <summary>
        /// Always 0 in this stub, whereas Unity returns the submesh's actual index count.
        /// </summary>
        public uint GetIndexCount(int submesh) => 0;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => pixels = colors.ToArray();
    }

    public class Renderer : Component
    {
        Material instance;
        public Material material
        {
            get => instance ??= new Material();
            set => instance = value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        /// <summary>
        /// Read-only and tied to the fixed screen size here; Unity's Camera.aspect can also be set.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        public static Camera main => Engine.LiveComponents<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float h = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((pos.x / Screen.width * 2 - 1) * h * aspect, (pos.y / Screen.height * 2 - 1) * h, 1);
            return new Ray { origin = transform.position, direction = (transform.rotation * local).normalized };
        }
    }

    public enum ComputeBufferType { Counter, IndirectArguments }

    public class ComputeBuffer
    {
        readonly int count, stride;
        Array data;

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
            this.stride = stride;
        }

        public void SetData(Array data) => this.data = (Array)data.Clone();

        /// <summary>There is no GPU memory to free.</summary>
        public void Release() { }
    }

    /// <summary>The one kernel of a stand-in compute shader has 8x8x1 threads; nothing runs on it.</summary>
    public class ComputeShader : Object
    {
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            x = 8;
            y = 8;
            z = 1;
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => parameters[name] = buffer;
    }
}

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        internal Texture texture;
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier { texture = tex };
    }

    /// <summary>Records commands; ScriptableRenderContext.ExecuteCommandBuffer carries out what they set.</summary>
    public class CommandBuffer
    {
        readonly List<Action> commands = new List<Action>();
        public string name { get; set; }

        internal void Execute() => commands.ForEach(c => c());
        public void Clear() => commands.Clear();
        public void Release() => commands.Clear();

        public void SetComputeFloatParam(ComputeShader shader, string name, float val) => commands.Add(() => shader.parameters[name] = val);
        public void SetComputeIntParam(ComputeShader shader, string name, int val) => commands.Add(() => shader.parameters[name] = val);
        public void SetComputeVectorParam(ComputeShader shader, string name, Vector4 val) => commands.Add(() => shader.parameters[name] = val);
        public void SetComputeVectorArrayParam(ComputeShader shader, string name, Vector4[] values) => commands.Add(() => shader.parameters[name] = values);
        public void SetComputeTextureParam(ComputeShader shader, int kernelIndex, string name, RenderTargetIdentifier rt) => commands.Add(() => shader.parameters[name] = rt.texture);
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => commands.Add(() => Shader.SetGlobal(name, value.texture));
        public void SetGlobalVector(string name, Vector4 value) => commands.Add(() => Shader.SetGlobal(name, value));

        // The renderer is not rebuilt: dispatches, counters and draws do nothing.
        public void SetBufferCounterValue(ComputeBuffer buffer, uint counterValue) { }
        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
        public void CopyCounterValue(ComputeBuffer src, ComputeBuffer dst, uint dstOffsetBytes) { }
        public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, ComputeBuffer bufferWithArgs) { }
    }

    public struct ScriptableRenderContext
    {
        /// <summary>
        /// Runs the recorded commands at once; in Unity this only schedules them, and they run when
        /// the context is submitted.
        /// </summary>
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer) => commandBuffer.Execute();
    }

    public abstract class RenderPipeline
    {
        protected internal abstract void Render(ScriptableRenderContext context, Camera[] cameras);
    }
}
