using UnityEngine;

//source of sound, no matter the type
//sound will propagate when emitted

[AddComponentMenu("Sound/Sound Source", 1)]
public class SoundSource : MonoBehaviour {
    /// <summary>
    /// Hands the sound to the render pipeline by reference, so the pipeline can change the caller's
    /// value.
    /// </summary>
    public void Emit(ref Sound sound) {
        EchoRenderPipeline.InsertSound(ref sound);
    }
}
