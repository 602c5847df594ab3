/*
 * Plays rounds in DemoScene and checks scoring, how each round end is reached, saved and shown,
 * owls, the HUD and rumble, then the prototype controllers and sound helpers. Rounds start through
 * Play.Round or Play.Start and Player commands, while Engine.Run and Engine.Frame advance time
 * directly. The helpers end rounds by teleporting: Eat moves prey onto the Mouth object, and Crash
 * moves the bat onto foliage. Statistics are parsed back from save.json after each end, so they
 * reflect what was written rather than what is in memory. The mixer property yields NaN when the
 * parameter cannot be read, so a missing value fails every equality check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using M = GameManager.GameMode;
using S = GameManager.GAMESTATE;
using R = RumbleManager.RUMBLEPATTERN;

public class RoundTests
{
    static GameManager G => GameManager.Instance;
    static Transform Bat => GameObject.Find("Bat_Enhanced_Prefab").transform;
    static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
    /// <summary>
    /// Parses save.json anew on every read.
    /// </summary>
    static Statistics Saved => JsonUtility.FromJson<Statistics>(File.ReadAllText(Path.Combine(Play.DataPath, "save.json")));
    static float Mixer => Scenes.Mixer.GetFloat("MuteInEndscreen", out float v) ? v : float.NaN;
    static float Fill(string name) => Play.Find<Image>(name).fillAmount;

    static void Eat(Prey p)
    {
        // The prey is placed on the mouth and 0.05 s are run so the physics can register the bite.
        p.transform.position = GameObject.Find("Mouth").transform.position;
        Engine.Run(0.05f);
    }

    static void Crash()
    {
        // The first SphereCollider tagged foliage serves as the tree.
        Bat.position = All<SphereCollider>().First(c => c.CompareTag("foliage")).transform.position;
        Engine.Run(0.05f);
    }

    // Eats moths, beetles, then flies until the round ends; success comes exactly when 100 points are reached.
    static void Feed()
    {
        // The list is fixed before the first bite; the loop returns as soon as the round stops
        // running.
        foreach (Prey p in All<Moth>().Concat<Prey>(All<Beetle>()).Concat(All<Fly>()).ToList())
        {
            if (!GameManager.IsRunning) return;
            Eat(p);
            // Checked after every bite, so a success that comes one bite early or late fails here.
            Assert.Equal(G.GetAlreadyEaten() >= 100, G.State == S.SUCCESS);
        }
    }

    [Fact] // job 9: a crash ends the round and lights up as an echo; the end screen opens 2 real s later; the mouse unblocks its menu button
    public void CrashOpensEndScreenThenMenu()
    {
        Player p = Play.Round(M.ALL_YOU_CAN_EAT);
        Engine.Run(1.1f);
        Crash();
        Assert.Equal(S.CRASHED, G.State);
        // The crash adds an echo sound with frequency 0 and amplitude 1.
        Assert.Contains(EchoRenderPipeline.Sounds, w => w.frequency == 0 && w.amplitude == 1);
        // At 1.8 s after the crash the end screen is still closed; at 2.0 s it is open with its
        // cause label, and the mode's result text follows 0.1 s later.
        Assert.DoesNotContain("PlayAgainButton", p.Execute("wait 1.8"));
        string s = p.Execute("wait 0.2");
        Assert.Contains("buttons: PlayAgainButton, BackToMenuButton", s);
        Assert.Contains("CrashTextLabel: You flew into a tree", s);
        Assert.Contains("AllYouCanEatResult: ", p.Execute("wait 0.1"));
        p.Execute("MouseANY");
        p.Execute("click BackToMenuButton");
        // 1.2 s covers the fade into the menu scene.
        Assert.Contains("scene: MenuScene", p.Execute("wait 1.2"));
    }

    [Theory] // job 9: each end saves its cause in its mode's statistics; the end screen shows that mode's result and cause
    [InlineData(M.SPEEDRUN, "SUCCESS", "You did it!")]
    [InlineData(M.DO_NOT_STARVE, "STARVED", "Game over")]
    [InlineData(M.ALL_YOU_CAN_EAT, "CRASHED", "You flew into a tree")]
    [InlineData(M.SPEEDRUN, "OWLED", "An owl took you,Game over")]
    public void EachEndSavesItsCauseAndShowsIt(M mode, string cause, string texts)
    {
        Player p = Play.Round(mode);
        Engine.Run(1.1f);
        // Each branch ends the round its own way: feeding to 100, nearly empty calories plus one
        // frame, hitting foliage, or putting the bat on an owl.
        if (cause == "SUCCESS") Feed();
        if (cause == "STARVED") { G.calories = 0.01f; Engine.Frame(); }
        if (cause == "CRASHED") Crash();
        if (cause == "OWLED") { Bat.position = All<Owl>()[0].transform.position; Engine.Run(0.05f); }
        Assert.Equal(cause, G.State.ToString());
        Statistics st = Saved;
        // Index 0 is null so that (int)mode picks that mode's stats; this relies on
        // ALL_YOU_CAN_EAT, SPEEDRUN and DO_NOT_STARVE being 1, 2 and 3.
        var stats = new[] { null, st.allyoucaneatStats, st.speedrunStats, st.donotstarveStats };
        // Single also checks that no second result was written.
        Assert.Equal(cause, Assert.Single(stats[(int)mode].results).causeOfEnd);
        string s = p.Execute("wait 2.1");
        // Each of the four texts must appear exactly when it is listed for this case; OWLED lists
        // two of them.
        foreach (string t in new[] { "You did it!", "Game over", "You flew into a tree", "An owl took you" })
            Assert.Equal(texts.Split(',').Contains(t), s.Contains(t));
        string[] results = { null, "AllYouCanEatResult:", "SpeedrunResult:", "DoNotStarveResult:" };
        // Only the played mode's result label may appear.
        for (int m = 1; m < 4; m++) Assert.Equal(m == (int)mode, s.Contains(results[m]));
    }

    [Fact] // job 9: the end screen's buttons are blocked for 2 real s, play again then restarts; the volume fades to mute and back
    public void EndScreenBlocksButtonsAndFadesVolume()
    {
        Player p = Play.Round(M.ALL_YOU_CAN_EAT);
        Engine.Run(1.1f);
        Crash();
        // At 2 s the end screen has only just opened, so this click falls inside the block and
        // does nothing; the state is still CRASHED 1.2 s later.
        Engine.Run(2f);
        p.Execute("click PlayAgainButton");
        p.Execute("wait 0.5");
        // Meanwhile the mute parameter fades down: between -50 and -5 after 0.5 s, and -54.7 after
        // 1.2 s.
        Assert.InRange(Mixer, -50f, -5f);
        Assert.Contains("state: CRASHED", p.Execute("wait 0.7"));
        Assert.Equal(-54.7f, Mixer, 1);
        // 0.9 s more carries the second click past the block; it restarts, and 1.2 s later the new
        // round is waiting with the mute parameter back at 0.
        p.Execute("wait 0.9");
        p.Execute("click PlayAgainButton");
        Assert.Contains("state: WAITING", p.Execute("wait 1.2"));
        Assert.Equal(0, Mixer);
    }

    [Fact] // rule: speedrun points fly 1, beetle 2, moth 5; success at 100 and not before; calories capped at the maximum
    public void SpeedrunScoresAndSucceedsAtHundred()
    {
        Play.Round();
        Bat.position += Vector3.up * 4;
        Engine.Run(1.1f);
        Eat(All<Fly>()[0]);
        Eat(All<Beetle>()[0]);
        Eat(All<Moth>()[0]);
        // One fly, one beetle and one moth make 3 prey and 1 + 2 + 5 = 8 points.
        Assert.Equal((1L, 1L, 1L, 3L, 8L), (G.Flies, G.Bugs, G.Moths, G.Prey, G.GetAlreadyEaten()));
        // Calories stay at 100, their maximum, despite the food.
        Assert.Equal(100, G.calories);
        Feed();
        // Feed ends the round with exactly 100 points.
        Assert.Equal((S.SUCCESS, 100L), (G.State, G.GetAlreadyEaten()));
    }

    [Theory] // rule: SpeedAdd is 5 after nine minutes in the endless modes and 0 in a speedrun; calories drain 1/s only in do not starve
    [InlineData(M.ALL_YOU_CAN_EAT, 5f, false)]
    [InlineData(M.DO_NOT_STARVE, 5f, true)]
    [InlineData(M.SPEEDRUN, 0f, false)]
    public void SpeedBonusAndDrainByMode(M mode, float bonus, bool drains)
    {
        Play.Round(mode);
        Bat.position += Vector3.up * 4;
        Engine.Run(1.1f);
        // Do not starve drains 1 per second, so calories equal 100 minus the elapsed time; the
        // other modes stay at 100, within 0.03.
        Assert.InRange(G.calories - (drains ? 100 - G.GetElapsedTime() : 100), -0.03f, 0.03f);
        // Moving startTime back by 540 s makes the round nine minutes old without waiting.
        Play.Set(G, "startTime", Play.Get<float>(G, "startTime") - 540);
        Assert.Equal(bonus, G.SpeedAdd, 2);
        float z = Bat.position.z;
        Engine.Run(1);
        // Over 1 s the bat moves 15 plus the bonus: 20 in the endless modes, 15 in a speedrun.
        Assert.Equal(15 + bonus, Bat.position.z - z, 0);
    }

    [Fact] // rule: finished rounds leave fastest, slowest, played, highest score and each result with its cause
    public void FinishedRoundsKeepStatistics()
    {
        Play.Round(M.ALL_YOU_CAN_EAT);
        // The first round runs 3 s and the second 1.1 s, so the first is the slowest and, as
        // asserted below, scores more.
        Engine.Run(3f);
        Crash();
        var (t1, s1, f1) = (G.GetElapsedTime(), (int)G.GetAlreadyEaten(), (int)G.Flies);
        // The files are kept, so the second crash adds to the same statistics; a single Emit press
        // is enough to start this round.
        Play.Start("DemoScene", M.ALL_YOU_CAN_EAT, false).Execute("Emit 1");
        Engine.Run(1.1f);
        Crash();
        float t2 = G.GetElapsedTime();
        Assert.True(t2 < t1 && G.GetAlreadyEaten() < s1);
        var a = Saved.allyoucaneatStats;
        // Fastest comes from the second round, slowest and highest score from the first, and
        // results keep the rounds in play order.
        Assert.Equal((t2, t1, 2, s1), (a.fastest, a.slowest, a.played, a.highestScore));
        Assert.Equal((t1, s1, f1, "CRASHED"), (a.results[0].time, a.results[0].score, a.results[0].flies, a.results[0].causeOfEnd));
        Assert.Equal(2, a.results.Count);
        // The other two modes have no rounds recorded.
        Assert.Equal(0, Saved.speedrunStats.played + Saved.donotstarveStats.played);
    }

    [Fact] // job 10: owls chase a bat that flies too high, warn it (blink, sound, rumble) and take it
    public void OwlsTakeABatThatFliesTooHigh()
    {
        Player p = Play.Round();
        p.Execute("GamepadANY");
        // 25 units up is above the height limit that sets the owls off.
        Bat.position += Vector3.up * 25;
        BatOwlWarning w = BatBehaviour.Instance.owlWarning;
        Material mat = w.GetComponent<SkinnedMeshRenderer>().material;
        bool sound = false, rumble = false, blink = false;
        // Runs at most 300 frames, stopping once the owls have taken the bat; the three flags are
        // ORed because each signal may show only on some frames.
        for (int i = 0; i < 300 && GameManager.IsRunning; i++)
        {
            Engine.Frame();
            sound |= Play.Get<AudioSource>(w, "owlSound").isPlaying;
            rumble |= Gamepad.current.highFrequencyMotorSpeed > 0;
            blink |= mat.GetColor("_MainCol").r > 0.3f;
        }
        Assert.Equal(S.OWLED, G.State);
        Assert.True(sound && rumble && blink);
        Assert.Contains("TakenByOwlTextLabel: An owl took you", p.Execute("wait 2.1"));
    }

    [Fact] // rule: owls circle at their speed; the warning rises only above the height limit in a round and falls below it; owls chase only then
    public void OwlWarningAndChaseFollowTheHeightLimit()
    {
        // There is no echo press here, so the round waits while the bat is above the limit.
        Player p = Play.Start("DemoScene");
        BatOwlWarning w = BatBehaviour.Instance.owlWarning;
        Owl[] owls = All<Owl>();
        Bat.position += Vector3.up * 25;
        Engine.Run(1.1f);
        // Positions and targets are sampled after 1.1 s and compared 0.5 s later.
        Vector3[] at = owls.Select(o => o.transform.position).ToArray(), to = owls.Select(o => o.target).ToArray();
        Engine.Run(0.5f);
        for (int i = 0; i < 3; i++)
        {
            // In those 0.5 s each owl moves 16 to 22 units and each target exactly 20, while the
            // three targets stay 103.9 apart.
            Assert.InRange(Vector3.Distance(owls[i].transform.position, at[i]), 16f, 22f);
            Assert.Equal(20, Vector3.Distance(owls[i].target, to[i]), 0);
            Assert.Equal(103.9f, Vector3.Distance(owls[i].target, owls[(i + 1) % 3].target), 0);
        }
        // A waiting round gives no warning and no chase.
        Assert.Equal(0, w.currentWarnLevel);
        Assert.DoesNotContain(owls, o => o.overrideTarget);
        p.Execute("Emit 1");
        Engine.Run(1);
        // After the echo press and 1 s above the limit the warning is 0.3, and every owl chases
        // the bat's position.
        Assert.Equal(0.3f, w.currentWarnLevel, 1);
        Assert.All(owls, o => Assert.True(o.overrideTarget && Vector3.Distance(o.targetOverride, Bat.position) < 0.5f));
        Bat.position -= Vector3.up * 25;
        // Back below the limit the warning falls to between 0.1 and 0.2 after 0.05 s and to 0
        // after 0.15 s, and the chase ends.
        Engine.Run(0.05f);
        Assert.InRange(w.currentWarnLevel, 0.1f, 0.2f);
        Engine.Run(0.1f);
        Assert.Equal(0, w.currentWarnLevel);
        Assert.DoesNotContain(owls, o => o.overrideTarget);
    }

    [Fact] // job 14: the HUD counts prey and points, fills the score circle with its end caps and the echo charge bar
    public void HudCountsAndFills()
    {
        Player p = Play.Start("DemoScene");
        p.Execute("Emit 1");
        p.Execute("Emit 0");
        Bat.position += Vector3.up * 4;
        Engine.Run(1.1f);
        // With 0 points the score circle has no end cap.
        Assert.Null(GameObject.Find("ScoreCircleEnd"));
        Eat(All<Moth>()[0]);
        // This Emit press both returns the description and starts charging the echo.
        string s = p.Execute("Emit 1");
        foreach (string c in new[] { "PreyCounter: 1", "FlyCounter: 0", "MothCounter: 1", "ScoreCounter: 5", "ScoreTarget: 100" })
            Assert.Contains(c, s);
        // One moth is 5 of the 100 target, a fill of 0.05, and the end cap now shows.
        Assert.Equal(0.05f, Fill("ScoreCircle"), 3);
        Assert.NotNull(GameObject.Find("ScoreCircleEnd"));
        p.Execute("wait 0.5");
        // Held for 0.5 s, the charge bar reads between 0.24 and 0.3; releasing empties it.
        Assert.InRange(Fill("EchoChargeBar"), 0.24f, 0.3f);
        p.Execute("Emit 0");
        Assert.Equal(0, Fill("EchoChargeBar"));
    }

    [Theory] // job 14: a round shows only its own mode's part of the HUD and only while it runs
    [InlineData(M.SPEEDRUN)]
    [InlineData(M.DO_NOT_STARVE)]
    [InlineData(M.ALL_YOU_CAN_EAT)]
    public void HudShowsTheModesPart(M mode)
    {
        Player p = Play.Start("DemoScene", mode);
        Engine.Run(1.1f);
        // No echo press yet, so the round waits and neither counter shows.
        Assert.DoesNotContain("ScoreCounter", p.Describe());
        Assert.DoesNotContain("CaloriesCounter", p.Describe());
        p.Execute("Emit 1");
        string s = p.Execute("Emit 0");
        // Only a speedrun shows the score counter, and only do not starve shows calories.
        Assert.Equal(mode == M.SPEEDRUN, s.Contains("ScoreCounter: 0"));
        Assert.Equal(mode == M.DO_NOT_STARVE, s.Contains("CaloriesCounter: "));
        if (mode == M.DO_NOT_STARVE)
        {
            G.calories = 40;
            Engine.Frame();
            // 40 calories fill the calories circle to 0.4.
            Assert.Equal(0.4f, Fill("CaloriesCircle"), 2);
        }
        Crash();
        // After the crash both counters are gone.
        Assert.DoesNotContain("ScoreCounter", p.Describe());
        Assert.DoesNotContain("CaloriesCounter", p.Describe());
    }

    [Fact] // job 15: with a gamepad in use a crash rumbles at full strength, fading linearly to 0 over 1.5 s
    public void CrashRumblesWithGamepad()
    {
        Player p = Play.Round(M.ALL_YOU_CAN_EAT);
        p.Execute("GamepadANY");
        Engine.Run(1.1f);
        Crash();
        // The fade is linear over 1.5 s: 1 at the crash, 1 - 0.7 / 1.5, about 0.53, at 0.7 s, and
        // 0 at 1.5 s.
        Assert.InRange(Gamepad.current.lowFrequencyMotorSpeed, 0.95f, 1f);
        p.Execute("wait 0.7");
        Assert.InRange(Gamepad.current.highFrequencyMotorSpeed, 0.45f, 0.55f);
        Assert.Contains("gamepad motors: 0 0", p.Execute("wait 0.8"));
    }

    [Fact] // rule: rumble needs a gamepad in use; a weaker pattern does not cut a stronger one; the fade ends at 0 and stops
    public void RumblePriorityAndFade()
    {
        Play.Start();
        RumbleManager r = RumbleManager.Instance;
        Gamepad g = Gamepad.current;
        // Starts a pattern, runs one frame, then compares both motor speeds rounded to one
        // decimal.
        void Check(R pattern, float low, float high)
        {
            r.Rumble(pattern);
            Engine.Frame();
            Assert.Equal((low, high), (MathF.Round(g.lowFrequencyMotorSpeed, 1), MathF.Round(g.highFrequencyMotorSpeed, 1)));
        }
        // Without gamepad input no pattern rumbles.
        Check(R.High, 0, 0);
        InputSystem.SendAction("GamepadANY", 1f);
        Check(R.High, 0.7f, 0.7f);
        // Slight does not replace High, and High set again 0.3 s later stays at 0.7; Max_Short is
        // stronger and takes over.
        Check(R.Slight, 0.7f, 0.7f);
        Engine.Run(0.3f);
        Check(R.High, 0.7f, 0.7f);
        Check(R.Max_Short, 1, 1);
        // 0.4 s later the fade has reached 0 and stopped.
        Engine.Run(0.4f);
        Assert.Equal((0f, 0f), (g.lowFrequencyMotorSpeed, g.highFrequencyMotorSpeed));
        Check(R.Minimal, 0, 0.3f);
        // Keyboard input puts the gamepad out of use, so Max_Long stays silent.
        InputSystem.SendAction("KeyboardANY", 1f);
        Engine.Run(0.5f);
        Check(R.Max_Long, 0, 0);
    }

    /// <summary>
    /// Builds a bare object with a PlayerInput at the given x, for components that read input.
    /// </summary>
    static GameObject Obj(float x = 0)
    {
        var go = new GameObject("Proto");
        go.transform.position = new Vector3(x, 0, 0);
        go.AddComponent<PlayerInput>();
        return go;
    }

    static float Yaw(GameObject go) => go.transform.eulerAngles.y;

    [Fact] // job 19: BatPrototype, PC_Controls, Leaning and LookAround fly, turn, climb, lean, look and emit as their input says
    public void PrototypeControllersFly()
    {
        Play.Start();
        // Each controller gets an object of its own, so none moves another.
        GameObject bp = Obj(), pc = Obj(), le = Obj(), la = Obj();
        Animator bpa = bp.AddComponent<Animator>(), pca = pc.AddComponent<Animator>();
        bp.AddComponent<BatPrototype>();
        pc.AddComponent<PC_Controls>();
        le.AddComponent<Leaning>();
        la.AddComponent<SoundSource>();
        // EmitPoint becomes the first child before LookAround is added; the emitted sound is
        // checked against that child's position.
        new GameObject("EmitPoint").transform.parent = la.transform;
        la.AddComponent<LookAround>();
        Engine.Run(1);
        // After 1 s without input, both flying prototypes have moved 1 forward and LookAround 100.
        Assert.Equal((1f, 1f, 100f), (MathF.Round(bp.transform.position.z, 1), MathF.Round(pc.transform.position.z, 1), MathF.Round(la.transform.position.z)));
        InputSystem.SendAction("Accelerating", 1f);
        Engine.Run(2.1f);
        // 2.1 s of acceleration raises the flapping speed to 3, and 2.1 s of deceleration later
        // brings it back to 1.
        Assert.Equal((3f, 3f), ((float)bpa.parameters["FlappingSpeed"], (float)pca.parameters["FlappingSpeed"]));
        InputSystem.SendAction("Steering", new Vector2(1, 1));
        Engine.Run(0.9f);
        // Steering 1,1 for 0.9 s turns BatPrototype 90 degrees and climbs both flyers to 6.3;
        // PC_Controls rolls to 340 and Leaning to 354.6, and steering back leans to 24.6.
        Assert.Equal(90, Yaw(bp), 0);
        Assert.Equal(6.3f, bp.transform.position.y, 1);
        Assert.Equal(6.3f, pc.transform.position.y, 1);
        Assert.Equal(340, pc.transform.eulerAngles.z, 1);
        Assert.Equal(354.6f, le.transform.eulerAngles.z, 0);
        InputSystem.SendAction("Steering", new Vector2(-1, 0));
        Engine.Run(0.5f);
        Assert.Equal(24.6f, le.transform.eulerAngles.z, 0);
        InputSystem.SendAction("Steering", Vector2.zero);
        InputSystem.SendAction("Accelerating", 0f);
        InputSystem.SendAction("Decelerating", 1f);
        Engine.Run(2.1f);
        Assert.Equal((1f, 1f), ((float)bpa.parameters["FlappingSpeed"], (float)pca.parameters["FlappingSpeed"]));
        Assert.Equal(0, pc.transform.eulerAngles.z, 1);
        // Look input turns nothing until Debug is pressed; after that, 1920 turns the object 0.6
        // degrees.
        InputSystem.SendAction("LookAround", new Vector2(1920, 0));
        Assert.Equal(0, Yaw(la));
        InputSystem.SendAction("Debug", 1f);
        InputSystem.SendAction("LookAround", new Vector2(1920, 0));
        Assert.Equal(0.6f, Yaw(la), 2);
        // Emit adds a sound at the EmitPoint with amplitude 2 and frequency 0.5.
        InputSystem.SendAction("Emit", 1f);
        Sound e = EchoRenderPipeline.Sounds.Last();
        Assert.Equal((la.transform.GetChild(0).position, 2f, 0.5f), (e.position, e.amplitude, e.frequency));
    }

    static string Log(Action a)
    {
        // Routes console output and errors into one writer and restores both in finally, even if
        // the action throws.
        var w = new StringWriter();
        var (o, e) = (Console.Out, Console.Error);
        Console.SetOut(w);
        Console.SetError(w);
        try { a(); } finally { Console.SetOut(o); Console.SetError(e); }
        return w.ToString();
    }

    [Fact] // job 19: TestSoundSource (key 1, auto pulses), TestSoundAnalyzer, FlappingSound, AudioPlayerManager and NativeWinAlert
    public void PrototypeSoundsAndHelpers()
    {
        Play.Start();
        // The x positions 300, 301 and 302 tell which object each sound came from.
        GameObject key = Obj(300), auto = Obj(301), an = Obj(302);
        key.AddComponent<SoundSource>();
        key.AddComponent<TestSoundSource>();
        // The pulse fields are set while the object is inactive, before the component starts
        // running.
        auto.SetActive(false);
        auto.AddComponent<SoundSource>();
        var pulse = auto.AddComponent<TestSoundSource>();
        foreach (var (f, v) in new[] { ("auto", (object)true), ("minPulseFreq", 1f), ("maxPulseFreq", 1f) }) Play.Set(pulse, f, v);
        an.AddComponent<AudioSource>();
        an.AddComponent<SoundSource>();
        an.AddComponent<TestSoundAnalyzer>();
        var seen = new HashSet<(float, float)>();
        // Counts the sounds that are new since the previous call, per source; the pair of x and
        // emit time marks a sound as seen, because the list keeps sounds across frames. It looks
        // frames + 1 times and advances frames frames.
        int[] Emitted(int frames)
        {
            var fresh = new List<float>();
            for (int i = 0; i <= frames; i++)
            {
                foreach (Sound s in EchoRenderPipeline.Sounds)
                    if (seen.Add((s.position.x, s.emitTime))) fresh.Add(s.position.x);
                if (i < frames) Engine.Frame();
            }
            return new[] { 300f, 301f, 302f }.Select(x => fresh.Count(f => f == x)).ToArray();
        }
        auto.SetActive(true);
        Keyboard.current.digit1Key.Press();
        // The key press gives one sound, auto pulsing three in 150 frames and the analyzer one per
        // frame; with the pulse disabled and no new key press only the analyzer emits.
        Assert.Equal(new[] { 1, 3, 150 }, Emitted(150));
        pulse.enabled = false;
        Assert.Equal(new[] { 0, 0, 90 }, Emitted(90));

        var flap = new FlappingSound();
        Animator animator = an.AddComponent<Animator>();
        // OnStateEnter collects every AudioSource on the animator's object.
        flap.OnStateEnter(animator, default, 0);
        Assert.Equal(an.GetComponents<AudioSource>(), Play.Get<AudioSource[]>(flap, "FlapSounds"));
        string log = Log(() =>
        {
            flap.OnStateUpdate(animator, new AnimatorStateInfo { loop = true }, 0);
            flap.OnStateMove(animator, default, 0);
            flap.OnStateIK(animator, default, 0);
        });
        // Update and IK each write one line; OnStateMove writes nothing.
        Assert.Equal("On State Update \nOn Attack IK \n", log.Replace("\r", ""));

        // The native call fails in the test run and is logged as a DllNotFoundException instead of
        // being thrown.
        Assert.Contains("DllNotFoundException", Log(() => NativeWinAlert.Error("text", "caption")));

        AudioPlayerManager first = AudioPlayerManager.Instance;
        UnityEngine.SceneManagement.SceneManager.LoadScene("MenuScene");
        // Two frames let the scene load finish.
        Engine.Frame();
        Engine.Frame();
        // After the load exactly one manager remains, and it is the one from before.
        Assert.Equal(first, Assert.Single(All<AudioPlayerManager>()));
        Assert.Equal(first, AudioPlayerManager.Instance);
    }
}
