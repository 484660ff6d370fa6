using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hovering turns the label black and leaving turns it white. Disabling restores white and clears
/// the EventSystem selection if this button still holds it.
/// </summary>
public class ButtonEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
{
    TMP_Text buttonText;
    bool isSelected;

    void Start()
    {
        // The button needs a child named exactly "Text (TMP)".
        buttonText = transform.Find("Text (TMP)").GetComponent<TMP_Text>();
        isSelected = false;
    }

    void OnDisable()
    {
        // Start may not have run yet when the button is shown and hidden in the same frame.
        if (buttonText != null) buttonText.color = Color.white;

        if (isSelected)
        {
            EventSystem.current.SetSelectedGameObject(null);
            isSelected = false; // 산택 상태 해제
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (buttonText != null)
        {
            buttonText.color = Color.black;
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (buttonText != null)
        {
            buttonText.color = Color.white;
            // Leaving with the pointer drops the flag, so OnDisable then leaves the selection
            // alone.
            isSelected = false; // 산택 상태 해제 (마우스가 나가면)
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true; // 선택 상태 설정 (마우스가 위에 있을 때)
    }
}
