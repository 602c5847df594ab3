/*
 * Draws GPU-instanced grass over the terrain heightmap each frame. Start sizes an append-counter
 * buffer from the compute kernel's thread group size and prepares the indirect draw arguments.
 * Render runs through EchoRenderPipeline.BeforeGBuffer while the component is enabled. It records
 * one command buffer that resets the counter, dispatches the kernel to fill instances, copies the
 * resulting count into the draw arguments and issues an indirect instanced draw. Render relies on
 * the buffers created in Start.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class Grass : MonoBehaviour {
    [Header("References")] [SerializeField]
    private MarchingCubesBasic terrain = null;

    [SerializeField] private Mesh grassMesh = null;

    [SerializeField] private Material grassMaterial = null;

    [SerializeField] private ComputeShader grassComputeShader = null;

    [Header("Settings")]
    [Tooltip("The size of the grass field in instances on an edge")]
    [SerializeField]
    [Min(1)] private int size = 8;

    [Tooltip("The tolerance to slopes. 0 is level, 1 is vertical")]
    [SerializeField]
    [Range(0, 1)] private float tolerance = 0.1f;

    private CommandBuffer cmdBuffer;

    /// <summary>
    /// Filled in Start from kernel 0 and used both for the dispatch sizes and for the instance
    /// buffer capacity.
    /// </summary>
    private readonly uint[] comShaderTGSize = new uint[3]; //threadgroup size of the main kernel
    private ComputeBuffer grassInstances;
    private ComputeBuffer indirectArgs;

    private int dispatchSizeX;
    private int dispatchSizeY;

    private void Start() {
        cmdBuffer = new CommandBuffer
            {name = "Grass"};

        //set up the command shader properties
        grassComputeShader.GetKernelThreadGroupSizes(0, out comShaderTGSize[0], out comShaderTGSize[1],
            out comShaderTGSize[2]);
        // Rounds up so the threads cover at least size cells per axis; e.g. size 8 with a group
        // size of 8 gives 1 group, and size 10 gives 2 groups (16 threads).
        dispatchSizeX = Mathf.CeilToInt(size / (float) comShaderTGSize[0]);
        dispatchSizeY = Mathf.CeilToInt(size / (float) comShaderTGSize[1]);

        // Capacity is the full padded thread grid (dispatchX*tgX by dispatchY*tgY), so every
        // thread can append once. Each element is 20 bytes, five 4-byte values.
        grassInstances = new ComputeBuffer(
            (int) (dispatchSizeX * comShaderTGSize[0] * dispatchSizeY * comShaderTGSize[1]), 5 * 4,
            ComputeBufferType.Counter);
        indirectArgs = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
        // The arguments are index count per instance, instance count, start index, base vertex and
        // start instance. The 4096 instance count is overwritten every frame by CopyCounterValue.
        var uintArr = new[] {grassMesh.GetIndexCount(0), 4096u, 0u, 0u, 0u};
        indirectArgs.SetData(uintArr);

        grassComputeShader.SetBuffer(0, "_grassInstances", grassInstances);
        // The buffer is also bound globally so the grass material's shaders can read the instances
        // the kernel wrote.
        Shader.SetGlobalBuffer("_grassInstances", grassInstances);
    }

    private void OnEnable() {
        EchoRenderPipeline.BeforeGBuffer += Render;
    }

    private void OnDisable() {
        EchoRenderPipeline.BeforeGBuffer -= Render;
    }

    private void OnDestroy() {
        // Removing a handler that is not subscribed does nothing, so repeating the removal after
        // OnDisable is harmless.
        EchoRenderPipeline.BeforeGBuffer -= Render;

        // Frees the GPU buffers and command buffer created in Start.
        grassInstances.Release();
        indirectArgs.Release();
        cmdBuffer.Release();
    }

    public void Render(ScriptableRenderContext context, Camera camera, ref EchoRenderPipeline.EchoRenderCache cache) {
        // Scales the multiplier per axis by 100, 50 and 100; e.g. a multiplier of (1, 1, 1) gives
        // (100, 50, 100).
        var terrainSize = Vector3.Scale(terrain.terrainOptions.terrainSizeMultiplier, new Vector3(100, 50, 100));

        cmdBuffer.SetComputeFloatParam(grassComputeShader, "_grassSlopeTolerance", tolerance);
        cmdBuffer.SetComputeIntParam(grassComputeShader, "_grassSizeTotal", size);
        cmdBuffer.SetComputeVectorParam(grassComputeShader, "_CameraPosition", camera.transform.position);
        cmdBuffer.SetComputeVectorParam(grassComputeShader, "_CameraForward", camera.transform.forward);
        cmdBuffer.SetComputeVectorParam(grassComputeShader, "_TerrainPosition", terrain.transform.position);
        cmdBuffer.SetComputeVectorParam(grassComputeShader, "_TerrainSize", terrainSize);
        cmdBuffer.SetComputeVectorParam(grassComputeShader, "_heightmapSize",
            new Vector4(terrain.HeightMap.width, terrain.HeightMap.height, 0, 0));
        cmdBuffer.SetComputeTextureParam(grassComputeShader, 0, "_heightmap", terrain.HeightMap);

        cmdBuffer.SetComputeVectorArrayParam(grassComputeShader, "_CameraCullingPlanes", cache.camFrustumPlanes);

        // The counter is zeroed before each dispatch; without this, appends from earlier frames
        // would keep accumulating.
        cmdBuffer.SetBufferCounterValue(grassInstances, 0);
        cmdBuffer.DispatchCompute(grassComputeShader, 0, dispatchSizeX, dispatchSizeY, 1);

        // The heightmap and terrain bounds are also set as globals for the shaders used by the
        // draw below.
        cmdBuffer.SetGlobalTexture("_heightmap", terrain.HeightMap);
        cmdBuffer.SetGlobalVector("_TerrainPosition", terrain.transform.position);
        cmdBuffer.SetGlobalVector("_TerrainSize", terrainSize);

        // Copies the appended count into byte offset 4, the instance-count slot, so the draw uses
        // exactly as many instances as the kernel produced this frame.
        cmdBuffer.CopyCounterValue(grassInstances, indirectArgs, 4);
        cmdBuffer.DrawMeshInstancedIndirect(grassMesh, 0, grassMaterial, 0, indirectArgs);

        context.ExecuteCommandBuffer(cmdBuffer);
        // Cleared after execution so the next Render records into an empty buffer instead of
        // replaying this frame's commands.
        cmdBuffer.Clear();
    }
}
