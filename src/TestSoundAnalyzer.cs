/*
 * Each frame finds the loudest of 1024 spectrum bins from channel 0 of the AudioSource and emits a
 * sound at this position, with that bin divided by 1024 as the third argument and 1 as the fourth.
 */
using UnityEngine;

[AddComponentMenu("Sound/Test Spectrum Source", 10)]
public class TestSoundAnalyzer : MonoBehaviour
{
    private AudioSource audioComp;
    private SoundSource noiseSource;

    private float[] spectrumData;

    // Start is called before the first frame update
    void Start()
    {
        audioComp = GetComponent<AudioSource>();
        noiseSource = GetComponent<SoundSource>();

        spectrumData = new float[1024];
    }

    // Update is called once per frame
    void Update()
    {
        audioComp.GetSpectrumData(spectrumData, 0, FFTWindow.Triangle);

        int biggestfrequency = 0;
        float biggestvalue = 0;
        for (int i = 0; i < spectrumData.Length; i++)
        {
            // Strict > keeps the lowest of tied bins; silence leaves bin 0, giving 0, while bin
            // 256 gives 0.25.
            if (spectrumData[i] > biggestvalue)
            {
                biggestfrequency = i;
                biggestvalue = spectrumData[i];
            }
        }
        Sound s = new Sound(transform.position, Vector3.zero, (float)biggestfrequency / spectrumData.Length, 1);

        noiseSource.Emit(ref s);
    }
}
