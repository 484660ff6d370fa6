/*
 * Checks the title, loading and menu flow: the first-launch intro, the Start path through
 * LoadingScene, the loading footprints, popups and pause, option editing, and button label
 * colours. Tests that should skip the intro clear TitleManager.isFirst first. Label finds the TMP
 * text under a button so that its colour can be read. Type drives the UI by name with click,
 * point, leave and slide commands.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    static TMP_Text Label(string button) => GameObject.Find(button).transform.Find("Text (TMP)").GetComponent<TMP_Text>();

    [Fact]
    public void TitleShowsTheStartCanvasFirstThenFadesToTheTitle()
    {
        Load("TitleScene");
        // For about 2.9 s only the start canvas shows. The loop then waits, up to 10 s of game
        // time, for the title canvas, which must appear under full black; the black fades within 3
        // s.
        Wait(2.9f);
        Assert.NotNull(GameObject.Find("StartCanvas"));
        Assert.Null(GameObject.Find("TitleCanvas"));

        var black = GameObject.Find("BlackCanvas").GetComponent<Image>();
        while (GameObject.Find("TitleCanvas") == null && Time.time < 10) Host.Step();
        Assert.Null(GameObject.Find("StartCanvas"));
        Assert.True(black.color.a >= 1, "the canvases swap under full black");
        Wait(3f);
        Assert.True(black.color.a <= 0, "the black overlay fades back");

        // A second Load in the same run goes straight to the title, with no start or black canvas.
        Load("TitleScene");
        Assert.NotNull(GameObject.Find("TitleCanvas"));
        Assert.Null(GameObject.Find("StartCanvas"));
        Assert.Null(GameObject.Find("BlackCanvas"));
    }

    [Fact]
    public void StartGoesThroughTheLoadingScreenToTheGame()
    {
        TitleManager.isFirst = false;
        Load("TitleScene");
        // Time is stopped before the click to show that Start restores timeScale to 1.
        Time.timeScale = 0;
        Type("click Start");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);

        var text = One<LoadNextScene>().loadingText;
        Host.Step(3);
        // Three steps in, the text shows a multiple of ten from 10 to 80. Up to 20 more steps may
        // pass to reach 100/100, and only the step after that switches to GameScene.
        Assert.Matches(@"^Loading \([1-8]0/100\)$", text.text);
        for (int i = 0; i < 20 && text.text != "Loading (100/100)"; i++) Host.Step();
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
        Assert.Equal("Loading (100/100)", text.text);
        Host.Step();
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LoadingFootprintsFadeOutInTurnEverySevenTenths()
    {
        LoadNextScene.nextScene = "TitleScene";
        Host.LoadScene("LoadingScene");
        // Disabling the loader right after the scene loads keeps it from moving on, leaving the
        // footprints to animate.
        One<LoadNextScene>().enabled = false;
        var prints = One<LoadingFootPrints>().footPrints;
        Host.Step();
        // Footprints start fading in turn: the first at once, the second at 0.7 s; 2.1 s later the
        // turn has wrapped back to the first, whose animation has just restarted.
        Assert.True(prints[0].GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
        Assert.False(prints[1].GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
        Wait(0.7f);
        Assert.True(prints[1].GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
        Assert.False(prints[2].GetCurrentAnimatorStateInfo(0).IsName("FadeOut"));
        Wait(2.1f);
        Assert.True(prints[0].GetCurrentAnimatorStateInfo(0).normalizedTime < 0.1f, "the turn wraps to the first footprint");
    }

    [Fact]
    public void PopupsOpenAndCloseAndOnlyPauseStopsTime()
    {
        Load("GameScene");
        var pause = One<PauseManager>().pause;
        // Loading the pause popup sets timeScale to 0 and closing it restores 1, while the title's
        // options popup leaves time running.
        MenuManager.instance.LoadPopup(pause);
        Assert.True(pause.activeInHierarchy);
        Assert.Equal(0, Time.timeScale);
        MenuManager.instance.ClosePopup(pause);
        Assert.False(pause.activeInHierarchy);
        Assert.Equal(1, Time.timeScale);

        TitleManager.isFirst = false;
        Load("TitleScene");
        Type("click Options");
        Assert.NotNull(GameObject.Find("OptionsPopup"));
        Assert.Equal(1, Time.timeScale);
        Type("click Close");
        Assert.Null(GameObject.Find("OptionsPopup"));

        Assert.False(Commands.Run("click Exit"));
    }

    [Fact]
    public void OptionsEditSaveCancelAndReset()
    {
        TitleManager.isFirst = false;
        Load("TitleScene");
        var option = One<Option>();
        var calculator = One<LoudnessCalculator>();
        Type("click Options");
        Assert.Equal("100", option.volumeText.text);
        Assert.Equal("50", option.micSensitivityText.text);
        // Sliders clamp and labels truncate: 1.5 becomes 1, volume 0.756 shows 75, and sensitivity
        // 0, 0.5 and 1 show 1, 50 and 100.
        Type("slide Volume 1.5", "slide Sensitivity 1");
        Assert.Equal(1f, option.volumeSlider.value);
        Assert.Equal("100", option.micSensitivityText.text);
        Type("slide Volume 0.756", "slide Sensitivity 0.5");
        Assert.Equal("75", option.volumeText.text);
        Assert.Equal("50", option.micSensitivityText.text);

        // Save stores the volume, sets SFXMaster to 20·log10(0.756), about −2.43 dB, and gives the
        // calculator a sensitivity of 50.5 for the slider at 0.5.
        Type("click Save");
        Assert.Equal(0.756f, OptionData.lastVolume);
        Assert.True(Scenes.Mixer.GetFloat("SFXMaster", out float db));
        Assert.Equal(20 * Math.Log10(0.756), db, 3);
        Assert.Equal(50.5f, calculator.currentloudnessSensibility);

        // Sliding changes OptionData's current sensitivity at once, but Cancel puts back the saved
        // slider values.
        Type("slide Volume 0.2", "slide Sensitivity 0");
        Assert.Equal("1", option.micSensitivityText.text);
        Assert.Equal(1, OptionData.currentloudnessSensibility);
        Type("click Cancel");
        Assert.Equal(0.756f, option.volumeSlider.value);
        Assert.Equal("75", option.volumeText.text);
        Assert.Equal(0.5f, option.sensitivitySlider.value, 4);

        // Reset sets volume to 1 and sensitivity to 50.5, and stores 50.5 as the last sensitivity
        // too.
        Type("click Reset");
        Assert.Equal(1f, option.volumeSlider.value);
        Assert.Equal("100", option.volumeText.text);
        Assert.Equal(50.5f, OptionData.lastloudnessSensibility);
        Assert.Equal("50", option.micSensitivityText.text);
    }

    [Fact]
    public void ButtonLabelsFollowHoverAndSelectionAndDisablingClearsTheSelection()
    {
        TitleManager.isFirst = false;
        Load("TitleScene");
        // Hovering turns a label black, and leaving turns it white.
        Type("point Options");
        Assert.Equal(Color.black, Label("Options").color);
        Type("leave Options");
        Assert.Equal(Color.white, Label("Options").color);

        // Closing the popup must leave the EventSystem with no selection.
        Type("click Options", "click Save", "point Close", "click Close");
        Assert.Null(EventSystem.current.currentSelectedGameObject);

        Load("GameScene");
        Type("Escape", "wait 0.1", "click Settings", "wait 0.1");
        var back = GameObject.Find("Back");
        // Selecting Back by hand turns its label black; clicking Back turns the label white again
        // and clears the selection.
        EventSystem.current.SetSelectedGameObject(back);
        Assert.Equal(Color.black, Label("Back").color);
        Type("click Back");
        Assert.Equal(Color.white, back.transform.Find("Text (TMP)").GetComponent<TMP_Text>().color);
        Assert.Null(EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void EscapePausesTheGameAndItsSounds()
    {
        Load("GameScene");
        Wait(0.5f);
        // The minion's walk sound shows whether pausing stops audio and whether resuming restarts
        // it.
        var walk = GameObject.Find("Minion").GetComponent<AudioSource>();
        Assert.True(walk.isPlaying);
        // Two Escapes open and close the pause, leaving time at 1.
        Type("Escape", "Escape");
        Assert.Null(GameObject.Find("Pause"));
        Assert.Equal(1, Time.timeScale);

        Type("Escape");
        Assert.NotNull(GameObject.Find("Pause"));
        Assert.Equal(0, Time.timeScale);
        Assert.False(walk.isPlaying);
        Type("wait 0.1", "click Settings", "wait 0.1");
        Assert.NotNull(GameObject.Find("Pause/Settings"));
        Assert.Null(GameObject.Find("Pause/Default"));
        // Reset inside Settings goes back to the default pause page without resuming time.
        Type("click Reset");
        Assert.NotNull(GameObject.Find("Pause/Default"));
        Assert.Equal(0, Time.timeScale);

        Type("Escape");
        Assert.Null(GameObject.Find("Pause"));
        Assert.Equal(1, Time.timeScale);
        Assert.True(walk.isPlaying);

        // Finishing a device updates the pause menu's counter at once.
        UnityEngine.Object.FindObjectsOfType<Device>()[0].CompleteRepair();
        Assert.Equal("1/3", One<PauseManager>().activeDevicesText.text);

        // Once the game is over, Escape no longer opens the pause.
        PauseManager.instance.isGameOver = true;
        Type("Escape");
        Assert.Null(GameObject.Find("Pause"));
    }
}
