using UnityEngine;

/// <summary>
/// Static fields, so option values persist across scene loads within one run.
/// </summary>
public class OptionData : MonoBehaviour
{
    // options값들 -- set함수가 실행될 때는 currentValue에 저장, cancel이나 save 버튼을 누르면 lastValue에 저장
    // 볼륨
    public static float currentVolume = 1;
    public static float lastVolume = 1;

    // 마이크 민감도
    public static float minimumSensibility = 1; // 최소 민감도
    /// <summary>
    /// Bounds of the sensitivity mapping. Option's inverse mapping depends on the minimum being 1.
    /// </summary>
    public static float maximumSensibility = 100; // 최대 민감도
    public static float currentloudnessSensibility = 50; // 지금 설정해놓은 음성 인식 민감도
    public static float lastloudnessSensibility = 50;  // 이전에 저장해놨던 음성 인식 민감도
    public static float threshold = 0.1f;
}
