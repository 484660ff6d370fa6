/*
 * Turns raw microphone loudness into a gameplay value by multiplying it by a sensitivity that is
 * loaded from OptionData at start.
 */
using UnityEngine;

public class LoudnessCalculator : MonoBehaviour
{
    public float currentloudnessSensibility = 50f;
    public AudioLoudnessDetector detector;
    public float threshold = 0.01f;

    private void Start()
    {
        // Overrides the inspector value with the stored option.
        currentloudnessSensibility = OptionData.currentloudnessSensibility;
    }

    public void SetLoudnessSensibility(float t)
    {
        currentloudnessSensibility = t;
    }

    public float GetCalculatedLoudness()
    {
        float calculatedLoudness = detector.GetLoudnessFromMicrophone() * currentloudnessSensibility;
        // Anything below threshold returns 0.01. For example, 0.0001 × 50 = 0.005 becomes 0.01,
        // while 0.002 × 50 = 0.1 passes through unchanged.
        if (calculatedLoudness < threshold)
        {
            calculatedLoudness = 0.01f;
        }
        return calculatedLoudness;
    }
}
