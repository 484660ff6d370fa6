/*
 * Turns a pause-menu button's text black on hover or selection and white on pointer exit or
 * disable. On disable it clears the EventSystem selection if this button was selected, so a
 * reopened menu starts with nothing selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseButtonEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
{
    TMP_Text buttonText;
    bool isSelected;

    void Start()
    {
        buttonText = transform.Find("Text (TMP)").GetComponent<TMP_Text>();
        isSelected = false; // 선택 상태 초기화
    }

    void OnDisable()
    {
        buttonText.color = Color.white;

        if (isSelected)
        {
            EventSystem.current.SetSelectedGameObject(null); // 선택 해제
            isSelected = false; // 선택 상태 해제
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
            // Pointer exit keeps the selection flag, so disabling still clears the selection
            // afterwards.
            buttonText.color = Color.white;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (buttonText != null)
        {
            // Selection is recorded only once Start has found the text.
            isSelected = true;  // 선택 상태일 때
            buttonText.color = Color.black;
        }
    }
}
