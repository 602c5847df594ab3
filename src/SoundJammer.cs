using UnityEngine;

/// <summary>
/// Holds up to MAX_JAMMERS jam areas in static arrays shared by all instances; each slot is
/// uploaded to shaders as the global "jammers" vector array.
/// </summary>
public class SoundJammer : MonoBehaviour {

    public const int MAX_JAMMERS = 4;

    static int jammersShaderVariableIDX = -1;

    /// <summary>
    /// Each entry packs position in xyz and radius in w; a free slot is Vector4.zero, so it reads
    /// as radius 0.
    /// </summary>
    static Vector4[] jammerEffects = new Vector4[MAX_JAMMERS];
    static SoundJammer[] jammerSources = new SoundJammer[MAX_JAMMERS];
    /// <summary>
    /// Round-robin index used only when every slot is taken, so the oldest overwritten slot cycles
    /// 0,1,2,3,0...
    /// </summary>
    static int nextJammerEffectIDX = 0;

    void Awake() {
        if (jammersShaderVariableIDX == -1) jammersShaderVariableIDX = Shader.PropertyToID("jammers");
    }

    private void OnDisable() {
        StopJamming();
    }

    //launched by devices that emit a static jam sound
    public void StartJamming(float radius) {
        // Reusing this instance's own slot first means calling again just moves or resizes the
        // area instead of taking a second slot.
        int entryIDX = System.Array.IndexOf(jammerSources, this); //get already set entry (if available)
        if (entryIDX == -1) entryIDX = System.Array.IndexOf(jammerSources, null); //get free entry
        // All slots full: evict whichever slot the round-robin index points at, even if its owner
        // is still jamming.
        if (entryIDX == -1) {
            entryIDX = nextJammerEffectIDX;
            nextJammerEffectIDX = (nextJammerEffectIDX + 1) % MAX_JAMMERS;
        } //use/overwrite one of the jammer sources already set

        //set jammerEffect
        jammerEffects[entryIDX] = new Vector4(transform.position.x, transform.position.y, transform.position.z, radius);
        jammerSources[entryIDX] = this;

        // The whole array is re-uploaded on every change, since shaders only see the global copy.
        Shader.SetGlobalVectorArray(jammersShaderVariableIDX, jammerEffects);
    }

    public void StopJamming() {
        //remove from previous jammerEffects if present
        int entryIDX = System.Array.IndexOf(jammerSources, this); //get already set entry (if available)
        // Nothing to remove when this instance holds no slot, for example after being evicted by
        // another jammer.
        if (entryIDX == -1) return;

        jammerEffects[entryIDX] = Vector4.zero;
        jammerSources[entryIDX] = null;

        Shader.SetGlobalVectorArray(jammersShaderVariableIDX, jammerEffects);
    }

}
