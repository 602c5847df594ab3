using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The Unity player's part: sets the render pipeline, sets up the scenes, loads MenuScene and runs
/// frames; typed commands become input, clicks and waits.
/// </summary>
public class Player
{
    string lookProcessor = nameof(MouseInputProcessor);

    public Player(string firstScene = "MenuScene")
    {
        Engine.renderPipeline = new EchoRenderPipeline();
        Scenes.Register();
        Engine.Start(firstScene);
        Engine.Frame();
    }

    public bool Quit => Engine.quitting;

    /// <summary>Carries out one command, runs a frame and returns what the screen shows.</summary>
    public string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float[] values = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
        string argument = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "wait":
                Engine.Run(values[0]);
                return Describe();
            case "click":
                Find<Button>(argument).onClick.Invoke();
                break;
            case "select":
                Find<Selectable>(argument).Select();
                break;
            case "slide":
                Find<Slider>(argument).value = values[1];
                break;
            case "hover":
                Find<HoverSelectPanel>(argument).PointerEnter(new BaseEventData(EventSystem.current));
                break;
            case "unhover":
                Find<HoverSelectPanel>(argument).PointerExit(new BaseEventData(EventSystem.current));
                break;
            case "focus":
                foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                    Engine.SendMessage(b.gameObject, "OnApplicationFocus", argument == "true");
                break;
            case "LookAround":
                InputSystem.SendAction(words[0], new Vector2(values[0], values[1]), lookProcessor);
                break;
            default:
                if (words[0] == "GamepadANY") lookProcessor = nameof(ControllerInputProcessor);
                if (words[0] == "MouseANY" || words[0] == "KeyboardANY") lookProcessor = nameof(MouseInputProcessor);
                InputSystem.SendAction(words[0], values.Length > 0 ? values[0] : 1f);
                break;
        }
        Engine.Frame();
        return Describe();
    }

    static T Find<T>(string name) where T : Component =>
        Shown<T>().FirstOrDefault(c => c.name == name) ?? throw new ArgumentException("nothing shown is called " + name);

    /// <summary>Active components that no transparent CanvasGroup above them hides.</summary>
    static T[] Shown<T>() where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().Where(c => !Hidden(c.transform)).ToArray();

    static bool Hidden(Transform t) =>
        t != null && (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.enabled && g.alpha == 0 || Hidden(t.parent));

    static string Names<T>(Func<T, bool> where = null) where T : Component =>
        string.Join(", ", Shown<T>().Where(where ?? (_ => true)).Select(c => c.name).Distinct());

    static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

    public string Describe()
    {
        var s = new StringBuilder();
        s.AppendLine("scene: " + Engine.activeScene);
        s.AppendLine("panels: " + Names<Transform>(t => t.name.EndsWith("Panel")));
        s.AppendLine("buttons: " + Names<Button>());
        string highlighted = Names<Transform>(t => t.name.EndsWith("Highlight"));
        if (highlighted.Length > 0) s.AppendLine("highlighted: " + highlighted);
        string sliders = string.Join(", ", Shown<Slider>().Select(sl => sl.name + " " + F(sl.value)));
        if (sliders.Length > 0) s.AppendLine("sliders: " + sliders);
        GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
        if (selected != null) s.AppendLine("selected: " + selected.name);
        Image overlay = Shown<Image>().FirstOrDefault(i => i.name == "FadeOverlay");
        if (overlay != null) s.AppendLine("fade overlay: " + F(overlay.color.a));
        string bars = string.Join(", ", Shown<Image>().Where(i => i.name.EndsWith("Circle") || i.name.EndsWith("Bar")).Select(i => i.name + " " + F(i.fillAmount)));
        if (bars.Length > 0) s.AppendLine("bars: " + bars);
        foreach (TextMeshProUGUI text in Shown<TextMeshProUGUI>())
            if (text.text.Length > 0) s.AppendLine("  " + text.name + ": " + text.text);

        GameManager gm = GameManager.Instance;
        if (gm != null)
        {
            s.AppendLine($"mode: {GameManager.Mode}, state: {gm.State}, points: {gm.GetAlreadyEaten()}, flies: {gm.Flies}, bugs: {gm.Bugs}, moths: {gm.Moths}, calories: {F(gm.calories)}, time: {F(gm.GetElapsedTime())}");
            s.AppendLine($"paused: {IngameMenu.IsPaused}, time scale: {F(Time.timeScale)}");
        }
        if (BatBehaviour.Instance != null)
            s.AppendLine($"bat: {BatBehaviour.Instance.transform.position}, owl warning: {F(BatBehaviour.Instance.owlWarning.currentWarnLevel)}");
        s.AppendLine($"gamepad motors: {F(Gamepad.current.lowFrequencyMotorSpeed)} {F(Gamepad.current.highFrequencyMotorSpeed)}");
        s.Append("echo waves: " + string.Join(", ", EchoRenderPipeline.Sounds.Select(w => "amplitude " + F(w.amplitude))));
        return s.ToString();
    }
}
