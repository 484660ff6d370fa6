using UnityEngine;

/// <summary>
/// Records the first microphone into a looping clip and reports how loud its latest samples are.
/// </summary>
public class AudioLoudnessDetector : MonoBehaviour
{
    public int sampleWindow = 64;

    private AudioClip microphoneClip;

    void Start()
    {
        // 첫 번째 마이크로 녹음 시작 (반복 녹음)
        microphoneClip = Microphone.Start(Microphone.devices[0], true, 20, AudioSettings.outputSampleRate);
    }

    /// <summary>
    /// Mean absolute value of the sampleWindow samples before the recording position; 0 while no
    /// full window has been recorded.
    /// </summary>
    public float GetLoudnessFromMicrophone()
    {
        int startPosition = Microphone.GetPosition(Microphone.devices[0]) - sampleWindow;
        if (microphoneClip == null || startPosition < 0)
        {
            return 0;
        }

        float[] waveData = new float[sampleWindow];
        microphoneClip.GetData(waveData, startPosition);

        float totalLoudness = 0;
        foreach (float sample in waveData)
        {
            totalLoudness += Mathf.Abs(sample);
        }
        return totalLoudness / sampleWindow;
    }
}
