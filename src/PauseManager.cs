/*
 * Toggles the pause popup with Escape unless the game is over, freezing time and pausing mixer
 * audio while it is open. It switches the popup between its default and settings panels and shows
 * the escape system's active device count. It relies on the MenuManager and MixerAudioController
 * instances.
 */
using TMPro;
using UnityEngine;

public class PauseManager : MonoBehaviour
{
    public GameObject pause;
    public bool isGameOver;
    public bool isPaused;

    public GameObject defaultObject;
    public GameObject settingObject;

    public EscapeSystem escapeSystem;
    public TMP_Text activeDevicesText;

    public static PauseManager instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("PauseManager already exist.");
            Destroy(this.gameObject);
        }
    }

    private void Start()
    {
        isGameOver = false;
    }

    void Update()
    {
        CheckPause();
    }

    public void CheckPause()
    {
        if (!isGameOver && Input.GetKeyDown(KeyCode.Escape))
        {
            if (!isPaused)
            {
                MenuManager.instance.LoadPopup(pause);
                // LoadPopup freezes time only for a popup named "Pause"; setting it here covers
                // any other name.
                Time.timeScale = 0;
                MixerAudioController.Instance.PauseAllInMixerGroup();
            }
            else if (isPaused)
            {
                MenuManager.instance.ClosePopup(pause);
                Time.timeScale = 1;
                MixerAudioController.Instance.ResumeAllInMixerGroup();
            }
            // Flipping the flag after either branch keeps isPaused matching the popup, and each
            // toggle returns to the default panel.
            ChangeState();
        }
    }

    public void ChangeContent(bool isDefault)
    {
        if (!isDefault)
        {
            defaultObject.SetActive(false);
            settingObject.SetActive(true);
        }
        else
        {
            defaultObject.SetActive(true);
            settingObject.SetActive(false);
        }
    }

    public void ChangeState()
    {
        isPaused = !isPaused;
        ChangeContent(true);
    }

    public void ResetPopup()
    {
        // Closing then loading reopens the popup on its default panel; for a popup named "Pause"
        // time ends up frozen, and isPaused is left unchanged.
        MenuManager.instance.ClosePopup(pause);
        MenuManager.instance.LoadPopup(pause);
        ChangeContent(true);
    }

    public void UpdateDevicesCount()
    {
        // 텍스트 업데이트
        int currentCount = escapeSystem.activeDevicesCount;
        // The total is fixed at three, so a count of 2 shows "2/3".
        activeDevicesText.text = currentCount.ToString() + "/3";
    }
}
