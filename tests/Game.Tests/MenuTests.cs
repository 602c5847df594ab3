/*
 * Drives the menu scene, the pause menu, the settings panel and the statistics screens through
 * Play.Start or Play.Round and a Player that takes text commands and returns a text description.
 * Each check reads that description line by line, alongside the saved JSON files, the audio mixer
 * and the live UI objects. By default Play.Start empties the data folder. Tests that pass
 * freshFiles: false keep settings.json and save.json from one start to the next, which is how
 * persistence is checked. Running starts a speedrun round and waits out its first 1.1 s before any
 * pause command is sent.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mode = GameManager.GameMode;

public class MenuTests
{
    /// <summary>
    /// Returns the first description line that begins with the key and a colon, trimmed, or null
    /// when there is none; tests assert null to show a line has gone, such as the fade overlay line
    /// once the fade is over.
    /// </summary>
    static string L(string s, string key) => s.Split('\n').FirstOrDefault(l => l.StartsWith(key + ":"))?.Trim();
    static string Path(string f) => System.IO.Path.Combine(Play.DataPath, f);
    /// <summary>
    /// Parses settings.json from disk on every call, so it sees what the game has saved, not what
    /// it holds in memory.
    /// </summary>
    static Settings Saved() => JsonUtility.FromJson<Settings>(File.ReadAllText(Path("settings.json")));
    /// <summary>
    /// Reads a named parameter of the shared audio mixer; the success flag of GetFloat is not
    /// checked.
    /// </summary>
    static float Mix(string n) { Scenes.Mixer.GetFloat(n, out float v); return v; }
    static string Text(string n) => Play.Find<TextMeshProUGUI>(n).text;
    /// <summary>
    /// Compares by the sum of the absolute x and y differences, which must stay under 0.01; the
    /// failure message shows both vectors.
    /// </summary>
    static void Near(Vector2 e, Vector2 a) => Assert.True(System.Math.Abs(e.x - a.x) + System.Math.Abs(e.y - a.y) < 0.01f, $"{e} != {a}");
    /// <summary>
    /// Lists in menu order, comma separated, the main menu items whose Highlight object exists; an
    /// empty string means nothing is lit.
    /// </summary>
    static string Lit() => string.Join(",", new[] { "Play", "HowToPlay", "Settings", "Quit" }.Where(n => GameObject.Find(n + "Highlight") != null));

    /// <summary>
    /// Starts a round with the echo press and waits 1.1 s, the time these tests give a fade or
    /// scene load, so the round is running before pause commands arrive.
    /// </summary>
    static Player Running(Mode mode = Mode.SPEEDRUN)
    {
        Player p = Play.Round(mode);
        p.Execute("wait 1.1");
        return p;
    }

    [Fact] // job 1: the menu fades in; settings.json is created with the defaults
    public void MenuFadesInAndCreatesSettings()
    {
        Player p = Play.Start();
        // Right after the start the overlay is fully opaque; halfway through, its alpha is near
        // 0.5, and after 1.1 s in all its line is gone from the description.
        Assert.Equal("fade overlay: 1", L(p.Describe(), "fade overlay"));
        p.Execute("wait 0.5");
        Assert.InRange(Play.Find<Image>("FadeOverlay").color.a, 0.4f, 0.6f);
        Assert.Null(L(p.Execute("wait 0.6"), "fade overlay"));
        // Both values come from the file written at this start, since the data folder was emptied
        // first.
        Assert.True(Saved().showFirstTimeTutorial);
        Assert.Equal(0.4f, Saved().sensitivity);
    }

    [Fact] // job 2: first play shows the tutorial, its finish clears and saves the flag, then modes and DemoScene
    public void PlayShowsTutorialOnceThenModesAndLoadsDemo()
    {
        Player p = Play.Start();
        string s = p.Execute("click PlayButton");
        // With no settings file the first-time flag is set, so Play opens the tutorial instead of
        // the mode panel.
        Assert.Equal("panels: TutorialPanel", L(s, "panels"));
        Assert.Equal("selected: TutorialNextButton", L(s, "selected"));
        p.Execute("click TutorialNextButton");
        s = p.Execute("click TutorialFinishButton");
        Assert.Equal("panels: PlayPanel", L(s, "panels"));
        Assert.Equal("selected: AllYouCanEatButton", L(s, "selected"));
        // The cleared flag is already on disk right after the finish button.
        Assert.False(Saved().showFirstTimeTutorial);
        s = p.Execute("click DoNotStarveButton");
        Assert.Equal(Mode.DO_NOT_STARVE, GameManager.Mode);
        // Choosing a mode sets GameManager.Mode at once, but the scene only changes after the 1.1
        // s fade.
        Assert.Equal("scene: MenuScene", L(s, "scene"));
        Assert.Equal("scene: DemoScene", L(p.Execute("wait 1.1"), "scene"));

        // Keeping the files keeps the cleared flag, so Play now goes straight to the mode panel.
        p = Play.Start(freshFiles: false);
        Assert.Equal("panels: PlayPanel", L(p.Execute("click PlayButton"), "panels"));
    }

    [Fact] // job 3: back button, gamepad selection (kept once made, cleared by the mouse), quit
    public void MainMenuBackGamepadAndQuit()
    {
        Player p = Play.Start();
        p.Execute("click SettingsButton");
        // Gamepad input selects the first button of the open panel, here its back button.
        Assert.Equal("selected: SettingsBackButton", L(p.Execute("GamepadANY"), "selected"));
        // MenuButton works as back: it returns to the main panel with the button that opened the
        // submenu selected; on the main panel it changes nothing.
        string s = p.Execute("MenuButton");
        Assert.Equal("panels: MainPanel", L(s, "panels"));
        Assert.Equal("selected: SettingsButton", L(s, "selected"));
        Assert.Equal("panels: MainPanel", L(p.Execute("MenuButton"), "panels"));
        Assert.Equal("selected: SettingsButton", L(p.Execute("GamepadANY"), "selected"));
        // Mouse input clears the selection, and the next gamepad input picks the first button
        // again rather than the one selected before.
        Assert.Null(L(p.Execute("MouseANY"), "selected"));
        Assert.Equal("selected: PlayButton", L(p.Execute("GamepadANY"), "selected"));
        Assert.False(p.Quit);
        p.Execute("click QuitButton");
        Assert.True(p.Quit);
    }

    [Fact] // job 11: pause, submenu back, unpause with the ramp, pause on focus loss, quit to the menu
    public void PauseMenuPausesRampsBackAndQuits()
    {
        Player p = Running();
        GameManager gm = GameManager.Instance;
        string s = p.Execute("MenuButton");
        // The newline after the 0 pins the time scale to exactly 0, so a value such as 0.5 would
        // not match.
        Assert.Contains("paused: True, time scale: 0\n", s);
        Assert.Equal("panels: PausePanel", L(s, "panels"));
        Assert.Equal("selected: ResumeButton", L(s, "selected"));
        // Pausing hides the HUD, lowers the end-screen mute parameter and frees the cursor.
        Assert.Null(GameObject.Find("HUD"));
        Assert.Equal(-36.18f, Mix("MuteInEndscreen"), 2);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // Elapsed round time must not grow while paused.
        float t = gm.GetElapsedTime();
        p.Execute("wait 1");
        Assert.Equal(t, gm.GetElapsedTime());

        Assert.Equal("panels: PauseSettingsPanel", L(p.Execute("click PauseSettingsButton"), "panels"));
        // From a pause submenu, MenuButton only steps back to the pause panel and the game stays
        // paused.
        s = p.Execute("MenuButton");
        Assert.Equal("panels: PausePanel", L(s, "panels"));
        Assert.Contains("paused: True", s);

        // On the pause panel MenuButton resumes: HUD, mute and cursor return at once, while the
        // time scale ramps from 0 to 1 over about a second, near 0.5 halfway.
        s = p.Execute("MenuButton");
        Assert.Contains("paused: False", s);
        Assert.NotNull(GameObject.Find("HUD"));
        Assert.Equal(0f, Mix("MuteInEndscreen"));
        Assert.False(Cursor.visible);
        p.Execute("wait 0.5");
        Assert.InRange(Time.timeScale, 0.4f, 0.6f);
        p.Execute("wait 0.6");
        Assert.Equal(1f, Time.timeScale);

        // Losing focus pauses a running round just as MenuButton does.
        Assert.Contains("paused: True", p.Execute("focus false"));
        p.Execute("click QuitToMenuButton");
        Assert.Equal("scene: MenuScene", L(p.Execute("wait 1.1"), "scene"));
        // Quitting to the menu puts the mute parameter back to 0.
        Assert.Equal(0f, Mix("MuteInEndscreen"));
    }

    [Fact] // job 11: restart from the pause menu gives a new waiting round with the volume back
    public void RestartReloadsTheRound()
    {
        Player p = Running();
        p.Execute("MenuButton");
        // Restart reloads DemoScene; 1.1 s later the new round is waiting, unpaused, with the mute
        // parameter at 0.
        p.Execute("click RestartButton");
        string s = p.Execute("wait 1.1");
        Assert.Equal("scene: DemoScene", L(s, "scene"));
        Assert.Equal(GameManager.GAMESTATE.WAITING, GameManager.Instance.State);
        Assert.Contains("paused: False", s);
        Assert.Equal(0f, Mix("MuteInEndscreen"));
    }

    [Fact] // job 12: sliders show the settings, changes apply at once and are saved when the panel closes
    public void SettingsPanelAppliesAndSavesOnClose()
    {
        Player p = Running();
        p.Execute("MenuButton");
        string s = p.Execute("click PauseSettingsButton");
        // The sliders show the defaults written at this start; inversion is a single slider, 0 or
        // 1.
        Assert.Equal("sliders: SensitivitySlider 0.4, ControllerSensitivitySlider 10, InvertVerticalSlider 0, VolumeSlider 1, MusicVolumeSlider 1", L(s, "sliders"));
        // A volume change reaches the mixer at once: 0.25 shows as -40 on MasterVolume.
        p.Execute("slide VolumeSlider 0.25");
        Assert.Equal(-40f, Mix("MasterVolume"), 3);
        p.Execute("slide SensitivitySlider 2");
        p.Execute("slide InvertVerticalSlider 1");
        p.Execute("slide ControllerSensitivitySlider 5");
        // Until the panel closes, the file still holds the old volume of 1.
        Assert.Equal(1f, Saved().volume);
        p.Execute("MenuButton");
        Settings st = Saved();
        // Closing the panel with MenuButton saves every change, and InvertVerticalSlider 1 sets
        // both invertYMouse and invertYController.
        Assert.Equal((0.25f, 2f, 5f, true, true), (st.volume, st.sensitivity, st.controllerSensitivity, st.invertYMouse, st.invertYController));

        // The second MenuButton resumes the game; the 1.1 s wait lets the time scale ramp back to
        // 1 before looking around.
        p.Execute("MenuButton");
        p.Execute("wait 1.1");
        var m = Object.FindObjectOfType<PC_Movement>();
        p.Execute("LookAround 1 1");
        // With mouse sensitivity 2 and inversion on, a look of 1,1 gives 960,-960; after gamepad
        // input the controller path with sensitivity 5 gives 0.5,-0.5, and both flip y.
        Near(new Vector2(960, -960), Play.Get<Vector2>(m, "input"));
        p.Execute("GamepadANY");
        p.Execute("LookAround 1 1");
        Near(new Vector2(0.5f, -0.5f), Play.Get<Vector2>(m, "input"));
    }

    [Fact] // job 13: a finished round lands in save.json and in its mode's high score text
    public void RoundEndSavesStatisticsAndShowsHighscore()
    {
        Player p = Running(Mode.DO_NOT_STARVE);
        // The mouth is disabled so nothing is eaten, and with calories at 0.01 the round starves
        // within 0.1 s.
        GameObject.Find("Mouth").SetActive(false);
        GameManager.Instance.calories = 0.01f;
        p.Execute("wait 0.1");
        // The result is already in save.json as soon as the round ends.
        var st = JsonUtility.FromJson<Statistics>(File.ReadAllText(Path("save.json"))).donotstarveStats;
        Assert.Equal(1, st.played);
        Assert.Equal("STARVED", st.results.Single().causeOfEnd);
        // After 2.1 s the end screen is open; mouse input makes its buttons clickable.
        p.Execute("wait 2.1");
        p.Execute("MouseANY");
        p.Execute("click BackToMenuButton");
        p.Execute("wait 1.1");
        // Only the mode that was played gets high score text; a mode with no rounds shows an empty
        // string.
        Assert.StartsWith("Do not starve: 1 games, 0% success, average 0:00.", Text("DoNotStarveHighscore"));
        Assert.Equal("", Text("SpeedrunHighscore"));
    }

    [Fact] // job 16: the hovered panel is highlighted before the selected one
    public void HoverHighlightsBeforeSelection()
    {
        Player p = Play.Start();
        // Nothing is lit until gamepad input selects Play; hovering lights Settings instead, and
        // unhovering falls back to the selection.
        Assert.Equal("", Lit());
        p.Execute("GamepadANY");
        Assert.Equal("Play", Lit());
        p.Execute("hover SettingsButton");
        Assert.Equal("Settings", Lit());
        p.Execute("unhover SettingsButton");
        Assert.Equal("Play", Lit());
    }

    [Fact] // rule: how to play from the main menu returns there and clears the first-time flag too
    public void HowToPlayFinishReturnsToMainMenu()
    {
        Player p = Play.Start();
        p.Execute("click HowToPlayButton");
        p.Execute("click TutorialNextButton");
        string s = p.Execute("click TutorialFinishButton");
        // From the main menu the tutorial returns to the main panel with Play selected, and it
        // clears the flag just as the first-play path does.
        Assert.Equal("panels: MainPanel", L(s, "panels"));
        Assert.Equal("selected: PlayButton", L(s, "selected"));
        Assert.False(Saved().showFirstTimeTutorial);
        Assert.Equal("panels: PlayPanel", L(p.Execute("click PlayButton"), "panels"));
    }

    [Theory] // rule: modes 1, 2, 3; another number leaves the mode
    [InlineData(1, Mode.ALL_YOU_CAN_EAT)]
    [InlineData(2, Mode.DO_NOT_STARVE)]
    [InlineData(3, Mode.SPEEDRUN)]
    [InlineData(7, Mode.NONE)]
    public void ModeSelector(int n, Mode expected)
    {
        // Starting with NONE rather than the default SPEEDRUN lets the 7 case show that the mode
        // is left unchanged.
        Play.Start(mode: Mode.NONE);
        Object.FindObjectOfType<PlayPanelModeSelector>().SetPlayMode(n);
        Assert.Equal(expected, GameManager.Mode);
    }

    [Fact] // rule: missing save.json and settings.json are written with defaults; saved values survive a new start
    public void PersistenceAndSettingsSurviveRestart()
    {
        Play.Start();
        // A fresh save.json stores 1e12 as the fastest speedrun time while there are no rounds.
        Assert.Equal(1e12f, JsonUtility.FromJson<Statistics>(File.ReadAllText(Path("save.json"))).speedrunStats.fastest);
        Assert.Empty(Persistence.Statistics.speedrunStats.results);
        Persistence.Statistics.allyoucaneatStats.highestScore = 42;
        Persistence.Save();
        // Only three fields are written; the others take their defaults on the next load.
        File.WriteAllText(Path("settings.json"), "{\"volume\":0.25,\"volumeMusic\":0,\"sensitivity\":2}");

        // The new start reads both files: volume 0.25 shows as -40 and music volume 0 as -80 on
        // the mixer.
        Play.Start(freshFiles: false);
        Assert.Equal(42, Persistence.Statistics.allyoucaneatStats.highestScore);
        Assert.Equal(2f, SettingsManager.currentSettings.sensitivity);
        Assert.Equal(-40f, Mix("MasterVolume"), 3);
        Assert.Equal(-80f, Mix("MusicVolume"), 3);
    }

    [Fact] // rule: the panel saves only after a change; it shows the loaded values; music volume goes to the mixer
    public void SettingsPanelSavesOnlyChanges()
    {
        Play.Start();
        // This spacing differs from what a save would write, so a byte-for-byte unchanged file
        // shows that no save happened.
        string json = "{ \"volume\": 0.5 }";
        File.WriteAllText(Path("settings.json"), json);
        Player p = Play.Start(freshFiles: false);
        Assert.Contains("VolumeSlider 0.5,", p.Execute("click SettingsButton"));
        p.Execute("click SettingsBackButton");
        Assert.Equal(json, File.ReadAllText(Path("settings.json")));
        p.Execute("click SettingsButton");
        // Music volume 0.25 shows as -40 on MusicVolume, the same value master volume gives.
        p.Execute("slide MusicVolumeSlider 0.25");
        Assert.Equal(-40f, Mix("MusicVolume"), 3);
        p.Execute("click SettingsBackButton");
        // After a change the file is rewritten, keeping the loaded volume 0.5 next to the new
        // music volume.
        Assert.Equal((0.5f, 0.25f), (Saved().volume, Saved().volumeMusic));
    }

    [Theory] // rule: FormatTime and FormatTimeAccurate: -1, minutes, hours
    [InlineData(-1f, "0:00", "0:00.000")]
    [InlineData(75.5f, "1:15", "1:15.500")]
    [InlineData(3725.25f, "1h 02", "1h 02:05.250")]
    public void FormatTimes(float sec, string plain, string accurate)
    {
        Assert.Equal(plain, HUDCounter.FormatTime(sec));
        Assert.Equal(accurate, HUDCounter.FormatTimeAccurate(sec));
    }

    [Theory] // rule: FormatFloat keeps fewer decimals as the value grows
    [InlineData(0.12345f, "0.1234")]
    [InlineData(1.23456f, "1.234")]
    [InlineData(12.345f, "12.34")]
    [InlineData(123.9f, "123")]
    public void FormatFloatDecimals(float f, string expected) => Assert.Equal(expected, HUDCounter.FormatFloat(f));

    /// <summary>
    /// Each result has one beetle and one moth, so its eaten count is its flies plus 2.
    /// </summary>
    static Statistics.GameResult R(string cause, float time, int score, int flies) =>
        new Statistics.GameResult { causeOfEnd = cause, time = time, score = score, flies = flies, beetles = 1, moths = 1 };

    [Fact] // rule: speedrun averages and success rate count only successes; other modes count all; no rounds, no text
    public void HighscoreAveragesFromSaveFile()
    {
        Play.Start();
        var st = new Statistics();
        // played says 3, but the text below counts only the two successes.
        st.speedrunStats = new Statistics.GamemodeStats { fastest = 5, slowest = 60, highestScore = 120, played = 3 };
        st.speedrunStats.results.AddRange(new[] { R("SUCCESS", 30, 100, 64), R("SUCCESS", 60, 120, 82), R("CRASHED", 5, 10, 10) });
        st.allyoucaneatStats = new Statistics.GamemodeStats { fastest = 60, slowest = 120, highestScore = 30, played = 2 };
        st.allyoucaneatStats.results.AddRange(new[] { R("CRASHED", 120, 30, 28), R("OWLED", 60, 10, 8) });
        File.WriteAllText(Path("save.json"), JsonUtility.ToJson(st));

        Play.Start(freshFiles: false);
        // Successes of 30 and 60 s average 0:45.000, scores 100 and 120 give 110, eaten 66 and 84
        // give 75, and 2 of 3 gives 66.66%; fastest, slowest and best come from the stored fields,
        // including the crashed 5 s round.
        Assert.Equal("Speedrun: 2 games, 66.66% success, average 0:45.000, score 110, eaten 75, fastest 0:05.000, slowest 1:00.000, best 120", Text("SpeedrunHighscore"));
        // All you can eat counts both rounds: 120 and 60 s average 1:30.000, scores 30 and 10 give
        // 20, eaten 30 and 10 give 20, and no success gives 0%.
        Assert.Equal("All you can eat: 2 games, 0% success, average 1:30.000, score 20, eaten 20, fastest 1:00.000, slowest 2:00.000, best 30", Text("AllYouCanEatHighscore"));
        Assert.Equal("", Text("DoNotStarveHighscore"));
    }

    [Fact] // rule: MenuButton and focus loss do nothing outside a running round; the back button never pauses
    public void PauseOnlyInRunningRound()
    {
        // Without an echo press the round is still waiting, so neither MenuButton nor focus loss
        // pauses it.
        Player p = Play.Start("DemoScene", Mode.DO_NOT_STARVE);
        p.Execute("wait 1.1");
        Assert.Contains("paused: False", p.Execute("MenuButton"));
        Assert.Contains("paused: False", p.Execute("focus false"));
        // The echo press starts the round; the back button never pauses it, though it does resume
        // a round paused by MenuButton.
        p.Execute("Emit 1");
        p.Execute("Emit 0");
        Assert.Contains("paused: False", p.Execute("MenuBackButton"));
        Assert.Contains("paused: True", p.Execute("MenuButton"));
        Assert.Contains("paused: False", p.Execute("MenuBackButton"));
        // Once the round has starved it is over, and pausing is refused again.
        GameManager.Instance.calories = 0.01f;
        p.Execute("wait 1.1");
        Assert.Equal(GameManager.GAMESTATE.STARVED, GameManager.Instance.State);
        Assert.Contains("paused: False", p.Execute("MenuButton"));
        Assert.Contains("paused: False", p.Execute("focus false"));
    }

    [Fact] // rule: processors use invert and sensitivity of their own device; the mouse one zeroes an infinite rate
    public void LookProcessors()
    {
        Player p = Running();
        Settings s = SettingsManager.currentSettings;
        (s.invertYMouse, s.invertYController, s.sensitivity, s.controllerSensitivity) = (false, true, 0.5f, 20f);
        // The mouse keeps y upright because invertYMouse is false, and the controller flips y
        // because invertYController is true; each scales by its own sensitivity.
        Near(new Vector2(3.75f, 7.5f), new MouseInputProcessor().Process(new Vector2(1, 2), null));
        Near(new Vector2(2f, -4f), new ControllerInputProcessor().Process(new Vector2(1, 2), null));
        p.Execute("MenuButton");
        // While paused the time scale is 0, and the mouse processor returns zero both for a real
        // move and for no move.
        Assert.Equal(Vector2.zero, new MouseInputProcessor().Process(new Vector2(1, 2), null));
        Assert.Equal(Vector2.zero, new MouseInputProcessor().Process(Vector2.zero, null));
        // The second MenuButton resumes, so the round is not left paused.
        p.Execute("MenuButton");
    }
}
