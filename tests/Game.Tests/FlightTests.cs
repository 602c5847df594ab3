using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameManager;

public class FlightTests
{
    /// <summary>
    /// These lookups search the live scene again on each use, so after a Play.Start they give the
    /// new scene's objects, not ones left from an earlier test.
    /// </summary>
    static PC_Movement Pc => Object.FindObjectOfType<PC_Movement>();
    static GameManager Gm => Instance;
    static MarchingCubesBasic Terrain => Object.FindObjectOfType<MarchingCubesBasic>();
    static T[] All<T>() where T : Component => Object.FindObjectsOfType<T>();
    /// <summary>
    /// Read at the moment of use, so reads in different frames may differ;
    /// BeetleFleesOnlyLoudCallsOnceReached keeps one value in a local to place both beetles from
    /// the same point.
    /// </summary>
    static Vector3 Emit => Play.Find<Transform>("EmitPoint").position;
    static bool Fleeing(Beetle b) => Play.Get<bool>(b, "takeFlight");
    static GameObject Jammer(Moth m) => Play.Get<GameObject>(m, "jammerObject");
    /// <summary>
    /// Each slot is a Vector4 whose xyz Near compares with a position and whose w holds the value
    /// given to StartJamming, as JammerSlots checks.
    /// </summary>
    static Vector4[] Slots() => (Vector4[])Global("jammers");
    /// <summary>
    /// The manager's per-type list of killed prey that Spawn takes back; indexing a type with no
    /// entry throws.
    /// </summary>
    static List<Prey> Pool(PreyType t) => Play.Get<Dictionary<PreyType, List<Prey>>>(PreySpawnManager.Instance, "typePooled")[t];
    static Transform[] Trees => All<Transform>().Where(t => t.CompareTag("foliage")).ToArray();
    /// <summary>
    /// Distance of the xyz part of v from p; w is ignored.
    /// </summary>
    static float Near(Vector4 v, Vector3 p) => (new Vector3(v.x, v.y, v.z) - p).magnitude;

    static object Global(string name) =>
        ((Dictionary<int, object>)typeof(Shader).GetField("globals", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
        .GetValueOrDefault(Shader.PropertyToID(name));

    // DemoScene at full time scale; the first echo press starts the round and charges.
    static Player Hold(GameMode mode = GameMode.SPEEDRUN)
    {
        Player p = Play.Start("DemoScene", mode);
        Engine.Run(1.1f);
        // The press is left held: tests fire the call with "Emit 0", and the charge keeps growing
        // until then, so the time before that release sets the amplitude.
        p.Execute("Emit 1");
        return p;
    }

    static void KillAllPrey()
    {
        // Leaves no prey to catch, so calories change only through flight; eating one would add
        // calories, 10 for the beetle in MouthEatsLivePrey.
        foreach (Prey x in All<Prey>()) PreySpawnManager.Instance.Kill(x);
    }

    [Fact] // job 4
    public void TerrainFromSeedWithTreesBelowTheBat()
    {
        Player p = Play.Start("DemoScene");
        Assert.Equal(256, Terrain.HeightMap.width);
        Assert.InRange(Terrain.getHeightEstimate(0, 0), -10f, 0.01f);
        Assert.Equal(80, Trees.Length);
        p.Execute("Emit 1");
        p.Execute("wait 1");
        Vector3 bat = Pc.transform.position;
        Assert.True(bat.y > Terrain.getHeightEstimate(bat.x, bat.z) && IsRunning);
    }

    [Fact] // rule: the same seed gives the same ground and trees, another seed others, and its own noise
    public void SeedDecidesGroundAndTrees()
    {
        Play.Start("DemoScene");
        MarchingCubesBasic scene = Terrain;
        (string, string) Gen(uint seed)
        {
            // A second terrain built from the scene's size and resolution options and the same
            // foliage options, so the seed is the only input that differs between calls.
            var t = new GameObject("T").AddComponent<MarchingCubesBasic>();
            t.transform.position = new Vector3(-100, 0, -100);
            TerrainOptions o = scene.terrainOptions;
            t.terrainOptions = new TerrainOptions { seed = seed, terrainSizeMultiplier = o.terrainSizeMultiplier, terrainResolution = o.terrainResolution, heightmapResolution = o.heightmapResolution };
            t.foliageOptions = scene.foliageOptions;
            Engine.Frame();
            // Sixty heights along a line from (-90, -60) in steps of (3, 2) up to (87, 58), plus
            // every child position; Skip(1) drops the terrain's own Transform, which
            // GetComponentsInChildren lists first.
            return (string.Join(";", Enumerable.Range(0, 60).Select(i => t.getHeightEstimate(i * 3 - 90, i * 2 - 60))),
                    string.Join(";", t.GetComponentsInChildren<Transform>().Skip(1).Select(x => x.position)));
        }
        var a = Gen(1234);
        var b = Gen(99);
        // A second build from seed 1234 must match the first exactly, while seed 99 must change
        // the heights and the tree positions each on their own.
        Assert.Equal(a, Gen(1234));
        Assert.NotEqual(a.Item1, b.Item1);
        Assert.NotEqual(a.Item2, b.Item2);
        Assert.NotEqual(SDF.DefaultSDF(0, 5, 0, 1234, Vector3.one), SDF.DefaultSDF(0, 5, 0, 99, Vector3.one));
    }

    [Fact] // rule: the highest ground of the centre square is at the terrain's start height; trees stand on the ground, outside the exclusion distance, under maxSpawnHeight; outside the box the edge's height
    public void GroundAndTreesKeepTheirLimits()
    {
        Play.Start("DemoScene");
        MarchingCubesBasic t = Terrain;
        FoliageLayer layer = t.foliageOptions.layers[0];
        float top = float.MinValue;
        // The four centre cells, 126 to 129, of the 256-cell map, sampled at cell centres over 200
        // units from -100: cell 126 lands at 126.5 / 256 × 200 − 100 ≈ −1.17 and cell 129 at ≈
        // 1.17.
        for (int i = 126; i < 130; i++)
            for (int j = 126; j < 130; j++)
                top = Mathf.Max(top, t.getHeightEstimate((i + 0.5f) / 256 * 200 - 100, (j + 0.5f) / 256 * 200 - 100));
        Assert.Equal(0f, top, 3);
        foreach (Transform tree in Trees)
        {
            Vector3 p = tree.position;
            // Each tree stands on the ground to 3 decimals, lies outside the exclusion circle
            // (squared distances avoid a root), and its top, counted from the terrain's own
            // height, stays under maxSpawnHeight with 0.001 of slack.
            Assert.Equal(t.getHeightEstimate(p.x, p.z), p.y, 3);
            Assert.True(p.x * p.x + p.z * p.z >= layer.exclusionDistance * layer.exclusionDistance);
            Assert.True(p.y - t.transform.position.y + layer.maxObjectHeight <= layer.maxSpawnHeight + 1e-3f);
        }
        // Taking x = -100 as the edge, the height 400 units further out must be the same.
        Assert.Equal(t.getHeightEstimate(-100, 7), t.getHeightEstimate(-500, 7));
    }

    [Fact] // job 5
    public void FlyingFastSlowAndLooking()
    {
        Player p = Hold();
        p.Execute("Emit 0");
        KillAllPrey();
        p.Execute("Fast 1");
        p.Execute("wait 1");
        // One second of fast flight must take the speed above 15 and burn calories; one second of
        // slow must then reach exactly 5 with gliding allowed.
        Assert.True(Pc.CurrentSpeed > 15 && Gm.calories < 100);
        p.Execute("Fast 0");
        p.Execute("Slow 1");
        p.Execute("wait 1");
        Assert.True(Pc.CurrentSpeed == 5 && Pc.CanGlide);
        p.Execute("MouseANY");
        p.Execute("LookAround 4 -2");
        p.Execute("wait 0.5");
        Vector3 e = Pc.transform.eulerAngles;
        Assert.InRange(e.y, 10, 90);
        Assert.InRange(e.x, 5, 60);
    }

    [Theory] // rule: look input follows the sensitivity and invert settings, mouse and controller apart
    [InlineData("MouseANY", false, true, 3.75f, 3.75f)]
    [InlineData("MouseANY", true, false, 3.75f, -3.75f)]
    [InlineData("GamepadANY", true, false, 0.5f, 0.5f)]
    [InlineData("GamepadANY", false, true, 0.5f, -0.5f)]
    public void LookFollowsSettings(string device, bool invertMouse, bool invertPad, float x, float y)
    {
        Player p = Hold();
        // With mouse sensitivity 0.5 an input of 1 must read as 3.75, and with controller
        // sensitivity 5 as 0.5. Only the active device's invert flag counts: row one keeps y at
        // 3.75 despite invertPad, and row three keeps 0.5 despite invertMouse.
        Settings s = SettingsManager.currentSettings;
        s.invertYMouse = invertMouse;
        s.invertYController = invertPad;
        s.sensitivity = 0.5f;
        s.controllerSensitivity = 5;
        p.Execute(device);
        p.Execute("LookAround 1 1");
        Assert.Equal(x, Pc.input.x, 3);
        Assert.Equal(y, Pc.input.y, 3);
    }

    [Fact] // rule: look is ignored before the round; the pitch is clamped to 90 degrees
    public void LookWaitsForRoundAndClampsPitch()
    {
        Player p = Play.Start("DemoScene");
        Engine.Run(1.1f);
        p.Execute("LookAround 5 5");
        Assert.Equal(Vector2.zero, Pc.input);
        p.Execute("Emit 1");
        // Once the round runs, an input of -20 held for a second must leave the private pitch at
        // exactly 90.
        p.Execute("LookAround 0 -20");
        p.Execute("wait 1");
        Assert.Equal(90f, Play.Get<Vector2>(Pc, "rotation").y);
    }

    [Fact] // rule: fast speeds up to 25 and burns 2 calories a second, at top speed too, never below 0; slow brakes to 5, then glides; released, back to 15
    public void SpeedModes()
    {
        Player p = Hold();
        p.Execute("Emit 0");
        KillAllPrey();
        p.Execute("Fast 1");
        // Three seconds at 2 a second burn 6, so the range expects 100 − 6 = 94 within a frame's
        // slack.
        p.Execute("wait 3");
        Assert.True(Pc.CurrentSpeed == 25 && Pc.CanGlide);
        Assert.InRange(Gm.calories, 93.8f, 94.1f);
        p.Execute("Fast 0");
        // Releasing fast at 25 starts braking at once with gliding off; pressing slow while still
        // braking keeps that state until the speed reaches 5.
        Assert.True(Pc.Brake && !Pc.CanGlide);
        p.Execute("wait 1");
        p.Execute("Slow 1");
        Assert.True(Pc.Brake && !Pc.CanGlide);
        p.Execute("wait 1");
        Assert.True(Pc.CurrentSpeed == 5 && !Pc.Brake && Pc.CanGlide);
        p.Execute("Slow 0");
        p.Execute("wait 3");
        Assert.Equal(15f, Pc.CurrentSpeed);
        // 0.01 left against a burn of 0.2 in 0.1 s: the result must clamp to exactly 0.
        Gm.calories = 0.01f;
        p.Execute("Fast 1");
        p.Execute("wait 0.1");
        Assert.Equal(0f, Gm.calories);
    }

    [Fact] // rule: turning leans the bat and jitters its wings; level flight keeps them still; braking jitters them
    public void LeanAndWingJitter()
    {
        Player p = Hold();
        p.Execute("Emit 0");
        Transform model = Play.Find<BatBehaviour>("BatModel").transform, wing = Play.Find<BatGlideBone>("WingLeft").transform;
        p.Execute("wait 0.2");
        Quaternion w = wing.localRotation;
        p.Execute("wait 0.2");
        Assert.True(BatBehaviour.GlideJitter == 0 && Quaternion.Angle(w, wing.localRotation) == 0);
        p.Execute("LookAround 10 0");
        p.Execute("wait 0.5");
        // Euler angles wrap to 0–360, so 300 to 345 is a roll of 15 to 60 degrees to the negative
        // side.
        Assert.InRange(model.localEulerAngles.z, 300, 345);
        Assert.True(BatBehaviour.GlideJitter == 1 && Quaternion.Angle(w, wing.localRotation) > 0.1f);
        p.Execute("LookAround 0 0");
        p.Execute("wait 2");
        Assert.Equal(0, BatBehaviour.GlideJitter);
        p.Execute("Slow 1");
        // There is no wait after Slow 1: braking must raise the jitter in the same step.
        Assert.Equal(1, BatBehaviour.GlideJitter);
    }

    [Fact] // job 6
    public void EchoChargesAndReachesRendererAndListeners()
    {
        Player p = Hold();
        var bar = Play.Find<UnityEngine.UI.Image>("EchoChargeBar");
        p.Execute("wait 0.5");
        Assert.InRange(bar.fillAmount, 0.22f, 0.3f);
        Sound heard = default;
        // OnWaveEmitted is static, so the listener is removed in finally; otherwise it would stay
        // attached for later tests whenever Execute throws.
        PC_Movement.SoundEvent listener = (ref Sound s) => heard = s;
        PC_Movement.OnWaveEmitted += listener;
        try { p.Execute("Emit 0"); }
        finally { PC_Movement.OnWaveEmitted -= listener; }
        Assert.InRange(heard.amplitude, 1.7f, 1.85f);
        // The same sound must also be in the pipeline's list with frequency 0.5 and the very
        // amplitude the listener got, and the bar must drop to 0.
        Assert.Contains(EchoRenderPipeline.Sounds, s => s.frequency == 0.5f && s.amplitude == heard.amplitude);
        Assert.Equal(0, bar.fillAmount);
    }

    [Fact] // rule: amplitude from 0.5 uncharged to 3 at full charge and no more; a wave loses 0.1 a unit, never below 0, travels 100 units a second and leaves the renderer once faded
    public void AmplitudeFromChargeAndWaveFalloff()
    {
        Player p = Hold();
        p.Execute("Emit 0");
        float Last() => EchoRenderPipeline.Sounds.LastOrDefault(s => s.frequency == 0.5f).amplitude;
        // Released right after Hold's press, with almost no charge: amplitude 0.5 to 0.6.
        Assert.InRange(Last(), 0.5f, 0.6f);
        p.Execute("Emit 1");
        p.Execute("wait 2");
        p.Execute("Emit 0");
        Assert.Equal(3f, Last());
        var wave = new Sound(Vector3.zero, Vector3.zero, 0.5f, 3f);
        // 3 − 0.1 × 10 = 2 at ten units; (40, 40, 40) is about 69.3 units away, where 3 − 6.93 is
        // negative and gives 0; ten units at 100 a second take 0.1 s.
        Assert.Equal(2f, wave.AmplitudeAt(new Vector3(0, 0, 10)), 4);
        Assert.Equal(0f, wave.AmplitudeAt(Vector3.one * 40));
        Assert.Equal(0.1f, wave.TimeToReach(new Vector3(0, 10, 0)), 4);
        p.Execute("wait 0.25");
        // A wave of 3 fades after 3 / 0.1 = 30 units, which take 0.3 s: still listed at 0.25 s,
        // gone at 0.35 s, where LastOrDefault yields a default Sound with amplitude 0.
        Assert.Equal(3f, Last());
        p.Execute("wait 0.1");
        Assert.Equal(0f, Last());
    }

    [Fact] // job 7
    public void PreySpawnWanderFleeAndJam()
    {
        Player p = Play.Start("DemoScene");
        Engine.Run(1.1f);
        // 30 flies, 20 beetles and 10 moths make 60 prey, each on its own populated spawn point.
        Assert.Equal((30, 20, 10), (All<Fly>().Length, All<Beetle>().Length, All<Moth>().Length));
        var points = All<Prey>().Select(x => Play.Get<PreySpawnPoint>(x, "spawnPoint")).ToList();
        Assert.Equal((60, 60), (points.Distinct().Count(), points.Count(x => x.populated)));
        var start = All<Fly>().ToDictionary(f => f, f => f.transform.position);
        p.Execute("Emit 1");
        p.Execute("wait 1.1");
        Fly[] flies = All<Fly>();
        // After 1.1 s the flies have moved between 0.3 and 3 units on average, yet none is more
        // than 4 from its spawn point.
        Assert.InRange(flies.Average(f => (f.transform.position - start[f]).magnitude), 0.3f, 3);
        Assert.All(flies, f => Assert.InRange((f.transform.position - Play.Get<PreySpawnPoint>(f, "spawnPoint").transform.position).magnitude, 0, 4));
        Beetle b = All<Beetle>()[0];
        Moth m = All<Moth>()[0];
        b.transform.position = Emit + new Vector3(1, 0, 0) * 3;
        m.transform.position = Emit + new Vector3(1, 0, 0) * -3;
        p.Execute("Emit 0");
        p.Execute("wait 0.2");
        Assert.True(Fleeing(b) && Jammer(m).activeInHierarchy);
        PreySpawnManager.Instance.Kill(b);
        PreySpawnManager.Instance.Kill(m);
        // Kill pools b and m, and Spawn takes them back, so the asserts below check the same
        // objects, now reset.
        PreySpawnManager.Instance.Spawn(PreyType.Bug);
        PreySpawnManager.Instance.Spawn(PreyType.Moth);
        Assert.False(Fleeing(b) || Jammer(m).activeInHierarchy);
        p.Execute("Emit 1");
        p.Execute("wait 1.1");
        // After a new charge the respawned moth must jam again.
        m.transform.position = Emit + new Vector3(1, 0, 0) * -3;
        p.Execute("Emit 0");
        p.Execute("wait 0.2");
        Assert.True(Jammer(m).activeInHierarchy);
    }

    [Fact] // rule: a beetle flees only at or above its threshold and once the wave has reached it; an uncharged call moves nobody
    public void BeetleFleesOnlyLoudCallsOnceReached()
    {
        Player p = Hold();
        Beetle[] b = All<Beetle>();
        b[0].transform.position = Emit + new Vector3(1, 0, 0);
        p.Execute("Emit 0");
        p.Execute("wait 0.2");
        Assert.False(Fleeing(b[0]));
        p.Execute("Emit 1");
        p.Execute("wait 1.1");
        Vector3 e = Emit;
        // Beetle 1 at 20 units on one side and beetle 2 at 20.5 on the other, both from one stored
        // emit point.
        b[1].transform.position = e + new Vector3(20, 0, 0);
        b[2].transform.position = e + new Vector3(-20.5f, 0, 0);
        p.Execute("Emit 0");
        // At 100 units a second the wave needs 0.2 s for 20 units, so nothing has happened at
        // release. By 0.3 s it has passed 20.5 units too, so beetle 2 stays calm only because 0.5
        // unit more costs 0.05 of amplitude and leaves it below the threshold.
        Assert.False(Fleeing(b[1]));
        p.Execute("wait 0.3");
        Assert.True(Fleeing(b[1]));
        Assert.False(Fleeing(b[2]));
    }

    [Fact] // rule: a jamming moth holds a "jammers" slot with its position and radius until the jam ends, 5 s, each further call adding 5 s
    public void MothJamsLongerForEachCall()
    {
        Player p = Hold();
        p.Execute("wait 1.1");
        Moth m = All<Moth>()[0];
        Vector3 at = Emit + new Vector3(1, 0, 0) * 2;
        m.transform.position = at;
        p.Execute("Emit 0");
        p.Execute("wait 0.1");
        Assert.Contains(Slots(), v => v.w == 5 && Near(v, at) < 0.5f);
        p.Execute("Emit 1");
        p.Execute("wait 1.1");
        m.transform.position = Emit + new Vector3(1, 0, 0) * 2;
        p.Execute("Emit 0");
        // The second call comes about 1.2 s after the first and extends the jam to about 10 s from
        // the first: still on at 7.2 s, off at 10.7 s, and the slot at the first position cleared.
        p.Execute("wait 6");
        Assert.True(Jammer(m).activeInHierarchy);
        p.Execute("wait 3.5");
        Assert.False(Jammer(m).activeInHierarchy);
        Assert.DoesNotContain(Slots(), v => Near(v, at) < 0.5f);
    }

    [Fact] // rule: SoundJammer reuses its own slot, takes a free one, overwrites round robin when all are full, clears its slot on stop
    public void JammerSlots()
    {
        Play.Start("DemoScene");
        Engine.Run(0.1f);
        // Five moths with their jammer objects switched on here, so that StartJamming can be
        // called directly.
        SoundJammer[] j = All<Moth>().Take(5).Select(m => { Jammer(m).SetActive(true); return Jammer(m).GetComponent<SoundJammer>(); }).ToArray();
        j[0].StartJamming(1);
        j[0].StartJamming(2);
        // A second StartJamming from the same jammer rewrites its own slot 0 with w 2 and leaves
        // slot 1 empty.
        Assert.True(Slots()[0].w == 2 && Near(Slots()[0], j[0].transform.position) == 0 && Slots()[1].w == 0);
        for (int i = 1; i < 4; i++) j[i].StartJamming(i + 2);
        int n = Play.Get<int>(typeof(SoundJammer), "nextJammerEffectIDX");
        j[4].StartJamming(9);
        // Jammers 1 to 3 fill slots 1 to 3, so all four slots are taken. The fifth overwrites slot
        // n, the round-robin index, and advances it: for n = 0 the slots read 9, 3, 4, 5 and the
        // index becomes 1.
        Assert.Equal(new[] { 2f, 3, 4, 5 }.Select((w, i) => i == n ? 9 : w), Slots().Select(v => v.w));
        Assert.Equal((n + 1) % 4, Play.Get<int>(typeof(SoundJammer), "nextJammerEffectIDX"));
        int k = (n + 1) % 4;
        j[n].StopJamming();
        j[k].StopJamming();
        // j[n] no longer owns slot n, so its stop leaves the 9 there, while j[k] still owns slot k
        // and clears it.
        Assert.True(Slots()[n].w == 9 && Slots()[k].w == 0);
    }

    [Fact] // rule: Kill frees the point and pools the prey once; Spawn takes the pool and a free point; a prey is not alive in the frame it spawns
    public void KillPoolsOnceAndSpawnReuses()
    {
        Play.Start("DemoScene");
        Engine.Run(0.1f);
        PreySpawnManager mgr = PreySpawnManager.Instance;
        Fly f = All<Fly>()[0];
        PreySpawnPoint point = Play.Get<PreySpawnPoint>(f, "spawnPoint");
        mgr.Kill(f);
        // A second Kill must not pool the fly twice; the pool must hold exactly this one fly.
        mgr.Kill(f);
        Assert.True(!f.gameObject.activeInHierarchy && !point.populated && f.transform.position.y == -100);
        Assert.Equal(new Prey[] { f }, Pool(PreyType.Fly));
        Assert.False(f.Eat());
        mgr.Spawn(PreyType.Fly);
        // The pool held only this fly, so Spawn brings back the same object, on a point no other
        // fly holds, and it becomes alive only after one more frame.
        Assert.True(f.gameObject.activeInHierarchy && Pool(PreyType.Fly).Count == 0 && !f.IsAlive());
        PreySpawnPoint q = Play.Get<PreySpawnPoint>(f, "spawnPoint");
        Assert.Single(All<Fly>(), x => Play.Get<PreySpawnPoint>(x, "spawnPoint") == q);
        Engine.Frame();
        Assert.True(f.IsAlive());
    }

    [Fact] // job 8
    public void MouthEatsLivePrey()
    {
        Player p = Hold();
        p.Execute("Emit 0");
        Gm.calories = 50;
        Beetle b = All<Beetle>()[0];
        b.transform.position = Play.Find<Transform>("Mouth").position;
        string s = p.Execute("wait 0.1");
        // A beetle at the mouth with calories at 50: the report must show 2 points, one bug and 50
        // + 10 = 60 calories, and the beetle must be inactive and back in the pool.
        Assert.Contains("points: 2, flies: 0, bugs: 1, moths: 0, calories: 60", s);
        Assert.Contains("BugCounter: 1", s);
        Assert.True(!b.gameObject.activeInHierarchy && Pool(PreyType.Bug).Contains(b));
    }

    [Theory] // rule: each kind gives its points and calories, capped at the maximum
    [InlineData(PreyType.Fly, 98f, 1, 100f)]
    [InlineData(PreyType.Moth, 50f, 5, 80f)]
    public void EachKindGivesItsPointsAndCalories(PreyType type, float calories, int points, float after)
    {
        Player p = Hold();
        p.Execute("Emit 0");
        // A fly eaten at 98 must stop at the cap of 100; a moth takes 50 to 80, so 30 calories,
        // and gives 5 points.
        Gm.calories = calories;
        All<Prey>().First(x => x.GetPreyType() == type && x.transform.position.z < 20).transform.position = Play.Find<Transform>("Mouth").position;
        p.Execute("wait 0.05");
        Assert.Equal((points, 1L, after), (Gm.GetAlreadyEaten(), Gm.Prey, Gm.calories));
    }

    [Fact] // job 17
    public void WhooshPassingCloseToTree()
    {
        Player p = Hold();
        p.Execute("Emit 0");
        AudioSource whoosh = Play.Find<AudioSource>("Whoosh");
        // The tree whose nearest neighbour is farthest away, so no other tree is close when the
        // bat is placed about 4.1 units from it.
        Transform tree = Trees.OrderBy(t => Trees.Where(o => o != t).Min(o => (o.position - t.position).magnitude)).Last();
        Pc.transform.position = tree.position + new Vector3(4, 0, -1);
        p.Execute("wait 0.1");
        Assert.True(whoosh.isPlaying && IsRunning);
    }

    [Fact] // rule: no whoosh before the round starts, nor for prey passing by
    public void NoWhooshBeforeRoundOrForPrey()
    {
        Player p = Play.Start("DemoScene");
        Engine.Run(1.1f);
        AudioSource whoosh = Play.Find<AudioSource>("Whoosh");
        // Before the round, 4 units from a tree must stay silent; after the bat returns to its
        // start and the round runs a second with Flies above 0, the whoosh must still be silent.
        Pc.transform.position = Trees[0].position + new Vector3(4, 0, 0);
        p.Execute("wait 0.1");
        Assert.False(whoosh.isPlaying);
        Pc.transform.position = Scenes.BatStart;
        p.Execute("Emit 1");
        p.Execute("wait 1");
        Assert.True(Gm.Flies > 0 && !whoosh.isPlaying);
    }

    [Fact] // job 18
    public void GrassDrawnEachFrameFromHeightMap()
    {
        Player p = Hold();
        p.Execute("Emit 0");
        // Assert.Same: the global holds the terrain's own height map object, not a copy.
        Assert.Same(Terrain.HeightMap, Global("_heightmap"));
        var shader = Play.Get<ComputeShader>(Play.Find<Grass>("Grass"), "grassComputeShader");
        p.Execute("wait 0.5");
        var parameters = Play.Get<Dictionary<string, object>>(shader, "parameters");
        // CommandBuffer.SetComputeVectorParam writes only when its buffer executes, so an exact
        // match after half a second shows the grass's buffer ran in a frame drawn from the current
        // main camera.
        Assert.Equal(0, Near((Vector4)parameters["_CameraPosition"], Camera.main.transform.position));
    }
}
