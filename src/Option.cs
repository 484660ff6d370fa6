/*
 * Runs the options panel. The sliders edit the current volume and mic sensitivity in OptionData's
 * static fields and refresh their labels. Save copies these to the saved values and applies them
 * to the mixer and the loudness calculator. Cancel restores the saved values, and Reset restores
 * volume 1 and a sensitivity slider of 0.5.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class Option : MonoBehaviour
{
    public Slider volumeSlider;
    public Slider sensitivitySlider;
    public AudioLoudnessDetector detector;
    public LoudnessCalculator calculator;

    public TMP_Text volumeText;
    public TMP_Text micSensitivityText;

    [SerializeField] private AudioMixer audioMixer;

    void Start()
    {
        SliderValueReset();
    }
    public void SetVolume()
    {
        OptionData.currentVolume = volumeSlider.value;
        // Shows volume as a whole percentage; a slider value of 0.734 displays "73".
        volumeText.text = Mathf.FloorToInt(volumeSlider.value * 100).ToString();
    }
    public void SetLoudnessSensibility()
    {
        // Maps the 0 to 1 slider onto the minimum to maximum range; with 1 and 100, a value of 0.5
        // gives 50.5, shown as "50".
        OptionData.currentloudnessSensibility = Mathf.Lerp(OptionData.minimumSensibility, OptionData.maximumSensibility, sensitivitySlider.value);

        micSensitivityText.text = Mathf.FloorToInt(OptionData.currentloudnessSensibility).ToString();
    }

    // Option 함수 - cancelBtn 용
    public void CancelOption()
    {
        volumeSlider.value = OptionData.lastVolume;
        SetVolume();
        // Turns a saved sensitivity back into a slider position; a saved 50 gives 49 / 99, about
        // 0.495.
        sensitivitySlider.value = (OptionData.lastloudnessSensibility - 1) / (OptionData.maximumSensibility - OptionData.minimumSensibility);
        SetLoudnessSensibility();
    }

    // Option 함수 - saveBtn 용
    public void SaveOption()
    {
        OptionData.lastVolume = OptionData.currentVolume;
        OptionData.currentloudnessSensibility = Mathf.Lerp(OptionData.minimumSensibility, OptionData.maximumSensibility, sensitivitySlider.value);
        OptionData.lastloudnessSensibility = OptionData.currentloudnessSensibility;

        // Converts linear volume to decibels: 1 gives 0 dB and 0.5 about -6 dB. A volume of 0 is
        // taken as 0.0001, -80 dB, since Log10(0) is negative infinity. "SFXMaster" must be an
        // exposed mixer parameter.
        audioMixer.SetFloat("SFXMaster", Mathf.Log10(Mathf.Max(OptionData.currentVolume, 0.0001f)) * 20);
        // Only Save passes values on to the mixer and the calculator; the other buttons change
        // OptionData and the labels alone.
        calculator.SetLoudnessSensibility(OptionData.currentloudnessSensibility);
    }

    // Option 함수 - resetBtn 용
    public void ResetOption()
    {
        volumeSlider.value = 1;
        // Reset overwrites the saved values too, so a later Cancel returns to these defaults
        // rather than to the earlier save.
        OptionData.lastVolume = volumeSlider.value;
        SetVolume();
        sensitivitySlider.value = 0.5f;
        OptionData.lastloudnessSensibility = Mathf.Lerp(OptionData.minimumSensibility, OptionData.maximumSensibility, sensitivitySlider.value);
        SetLoudnessSensibility();
    }

    public void SliderValueReset()
    {
        // A missing volume slider also skips setting the sensitivity slider.
        if (volumeSlider == null) { return; }
        volumeSlider.value = OptionData.currentVolume;
        if (sensitivitySlider == null) { return; }
        sensitivitySlider.value = (OptionData.lastloudnessSensibility - 1) / (OptionData.maximumSensibility - OptionData.minimumSensibility);

    }


}
