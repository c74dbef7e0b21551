/*
 * Drives the game's scene frame by frame through Engine.Frame and checks the background, camera,
 * easing and colour helpers, player movement and death, and the message box. xUnit builds a new
 * class instance for each test, so each test gets its own Scene, and the player field is read only
 * after that scene exists because fields initialise in declaration order. Several tests move the
 * same player object and then assert on the camera, effects or fade that react to it. Parallel
 * runs are turned off because the engine, input and singleton instances are shared by every test.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// J1 to J6, each through the example's scene as the program joins it.
public class JobTests
{
    readonly Scene scene = new Scene();
    readonly PlayerScript player = PlayerScript.instance;

    /// <summary>
    /// Runs one frame before any test body, so the scene has updated once before the first
    /// assertion.
    /// </summary>
    public JobTests() => Engine.Frame();

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Frame();
    }

    /// <summary>
    /// Tests the condition before each frame and again at the end, so the result is what the caller
    /// asserts. It runs zero frames if the condition already holds, and returns false after most
    /// frames if the condition never becomes true.
    /// </summary>
    static bool FramesUntil(Func<bool> done, int most = 300)
    {
        for (int i = 0; i < most && !done(); i++)
            Engine.Frame();
        return done();
    }

    /// <summary>
    /// Sound indices follow the tests below: 0 plays on a jump, 1 on landing, 2 on dying and 3 on
    /// an emote.
    /// </summary>
    AudioSource Sound(int id) => player.GetComponent<MPSFX>().Sounds[id];
    /// <summary>
    /// Reads the scale of the player's first child: negative x means facing left, and y above or
    /// below 1 means stretched or squashed.
    /// </summary>
    Vector3 Body => player.transform.GetChild(0).localScale;

    [Fact]
    public void BackgroundFollowsTheAspectSpinsTheRaysAndPulsesWithTheBeat()
    {
        BGManager background = scene.background;
        // At 1920 by 1080 the aspect is about 1.778, so the sun's x is 5 × 0.778 + 2.5, about
        // 6.39.
        Assert.Equal(5 * (1920f / 1080 - 1) + 2.5f, background.Sun.localPosition.x, 3);
        scene.camera.pixelWidth = 1600;
        scene.camera.pixelHeight = 800;
        Engine.Frame();
        // A 1600 by 800 camera gives aspect 2, so x becomes 5 × 1 + 2.5 = 7.5.
        Assert.Equal(new Vector3(5 * (2 - 1) + 2.5f, 2.5f, 10), background.Sun.localPosition);
        Assert.Equal(background.Sun.position, background.Rays.position);

        float angle = background.Rays.eulerAngles.z;
        Engine.Frame(0.5f);
        // A half-second frame turns the rays back by half of RaySpinSpeed degrees, and adding 360
        // before the modulo keeps the expected angle in 0 to 360.
        Assert.Equal((angle - 0.5f * background.RaySpinSpeed + 360) % 360, background.Rays.eulerAngles.z, 2);

        // Samples the sun's scale over 60 frames; the pulse should stay between about 0.80 and
        // 0.85.
        var scales = Enumerable.Range(0, 60).Select(_ => { Engine.Frame(); return background.Sun.localScale.x; }).ToList();
        Assert.InRange(scales.Min(), 0.8f, 0.81f);
        Assert.InRange(scales.Max(), 0.84f, 0.85f);
    }

    [Fact]
    public void CameraFollowsThePlayerShakesAndTeleports()
    {
        Transform view = scene.camera.transform;
        player.transform.position = new Vector3(6, 0);
        Frames(300);
        // After 300 frames the camera has settled CamDistMax behind a target at x = 6, raised by
        // CamVertOffset.
        Assert.Equal(6 - CameraManager.instance.CamDistMax, view.position.x, 0.1f);
        Assert.Equal(CameraManager.instance.CamVertOffset, view.position.y, 0.1f);
        // The camera's x must be a whole number of 1/64 steps.
        Assert.Equal(Mathf.Round(view.position.x * 64), view.position.x * 64);

        player.transform.position = new Vector3(-3, 0);
        // Teleport skips the follow easing: one frame later the camera sits at the target plus (0,
        // 1.5, -10).
        CameraManager.instance.Teleport(player.transform.position);
        Engine.Frame();
        Assert.Equal(new Vector3(-3, 1.5f, -10), view.position);

        CameraManager.instance.ApplyShake(1);
        Engine.Frame();
        // A shake of strength 1 moves the camera 0.5 to 1.1 units off its rest point on the first
        // frame.
        Assert.InRange((view.position - new Vector3(-3, 1.5f, -10)).magnitude, 0.5f, 1.1f);
        var shakes = Enumerable.Range(0, 20).Select(_ => { Engine.Frame(); return view.position - new Vector3(-3, 1.5f, -10); }).ToList();
        Assert.True(shakes.Min(s => s.x) < 0 && shakes.Max(s => s.x) > 0 && shakes.Min(s => s.y) < 0 && shakes.Max(s => s.y) > 0); //around the centre
        Frames(40);
        Assert.Equal(new Vector3(-3, 1.5f, -10), view.position);
    }

    [Fact]
    public void EasingCurvesRunFromZeroToOneAndColoursCoverTheHueSectors()
    {
        // Every public static method of Easing is invoked with a single float and its result cast
        // to float, so any such method must have that signature. Each must give 0 at t = 0 and 1
        // at t = 1.
        foreach (MethodInfo curve in typeof(Essentials.Easing).GetMethods(BindingFlags.Public | BindingFlags.Static))
        {
            Assert.Equal(0, (float)curve.Invoke(null, new object[] { 0f }), 2);
            Assert.Equal(1, (float)curve.Invoke(null, new object[] { 1f }), 2);
        }
        // OutQuart(0.5) = 1 − 0.5⁴ = 0.9375.
        Assert.Equal(0.9375f, Essentials.Easing.OutQuart(0.5f), 4);
        Assert.True(Essentials.Easing.OutBack(0.7f) > 1);

        float[][] expected = { new[] { 1f, 0, 0 }, new[] { 1f, 1, 0 }, new[] { 0f, 1, 0 }, new[] { 0f, 1, 1 }, new[] { 0f, 0, 1 }, new[] { 1f, 0, 1 } };
        for (int sector = 0; sector < 6; sector++)
        {
            // Hues 0, 60, …, 300 at full saturation and value give red, yellow, green, cyan, blue
            // and magenta.
            Color color = Essentials.ColorFromHSV(sector * 60, 1, 1);
            Assert.Equal(expected[sector], new[] { color.r, color.g, color.b });
        }
        // Hue 30 lies halfway through the red-to-yellow sector, giving a green of 0.5.
        Assert.Equal(new Color(1, 0.5f, 0), Essentials.ColorFromHSV(30, 1, 1));
        // Zero saturation gives a grey equal to the value, and the fourth argument becomes alpha.
        Assert.Equal(new Color(0.4f, 0.4f, 0.4f, 0.5f), Essentials.ColorFromHSV(200, 0, 0.4f, 0.5f));
    }

    [Fact]
    public void PlayerWalksJumpsLandsAndEmotes()
    {
        Input.SetAxis("Horizontal", 1);
        Frames(30);
        // Thirty frames of full right input carry the player to x ≈ 2.5.
        Assert.Equal(2.5f, player.transform.position.x, 1);
        Assert.Equal(player.transform.position, CameraManager.instance.targetPosition);
        Input.SetAxis("Horizontal", -1);
        Engine.Frame();
        // One frame of left input is enough to flip the body's x scale.
        Assert.True(Body.x < 0);
        Input.SetAxis("Horizontal", 0);

        Input.PressButton("Jump");
        Engine.Frame();
        // A jump sets the airborne and jumped flags, plays sound 0 and stretches the body.
        Assert.True(player.Airborne && player.hasJumped && Sound(0).isPlaying);
        Assert.True(Body.y > 1);
        // Landing must happen within the default 300 frames and end at y = 0 with a squash.
        Assert.True(FramesUntil(() => !player.Airborne));
        Assert.Equal(0, player.transform.position.y);
        Assert.True(player.hasLanded && Sound(1).isPlaying);
        Assert.True(Body.y < 1);

        Input.PressButton("Emote");
        Engine.Frame();
        Assert.True(player.hasEmoted && Sound(3).isPlaying);
        Frames(60);
        // After the emote settles, the body is back to unit size, still facing left from the
        // earlier turn.
        Assert.Equal(new Vector3(-1, 1, 1), Body);
        Assert.True(player.hasJumped && player.hasLanded && player.hasEmoted); //nothing has sent them
    }

    [Fact]
    public void PlayerJumpsAndEmotesOnlyOnTheGroundAndNotWhileLockedUp()
    {
        player.lockup = true;
        Input.SetAxis("Horizontal", 1);
        Input.PressButton("Jump");
        // While locked up, held movement and a jump press do nothing for ten frames.
        Frames(10);
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.False(player.hasJumped);

        player.lockup = false;
        player.transform.position = new Vector3(8.5f, 0);
        // At x = 8.5 there is nothing under the player, so one frame leaves it airborne.
        Engine.Frame();
        Assert.True(player.Airborne);
        Input.PressButton("Jump");
        Input.PressButton("Emote");
        Engine.Frame();
        // Jump and emote presses are ignored in the air.
        Assert.False(player.hasJumped || player.hasEmoted);
        Assert.True(player.velocity.y < 0);
    }

    [Fact]
    public void FallingKillsThePlayerWhoComesBackAtTheSpawnPoint()
    {
        // At x = 20 the player falls until it dies.
        player.transform.position = new Vector3(20, 0);
        Assert.True(FramesUntil(() => player.dying));
        Assert.True(player.lockup);
        Assert.False(player.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(Sound(2).isPlaying);
        // Exactly one active object named DieEffect must exist, placed at the player's x and y.
        GameObject effect = Engine.objects.Single(o => o.name == "DieEffect" && o.activeInHierarchy);
        Assert.Equal((Vector2)player.transform.position, (Vector2)effect.transform.position);

        // These track the smallest fade scale and the highest white alpha seen during the death;
        // the starting values of 1 and 0 let the first sample replace them.
        float smallest = 1, whitest = 0;
        Assert.True(FramesUntil(() =>
        {
            smallest = Mathf.Min(smallest, Fadeout.instance.transform.localScale.x);
            whitest = Mathf.Max(whitest, Fadeout.instance.WhiteBG.color.a);
            return !player.dying;
        }));
        Assert.Equal(0.4f, smallest, 2);
        Assert.Equal(1, whitest);
        Assert.Equal(Level.instance.Spawnpoint.position, player.transform.position);
        Assert.Equal(Vector2.zero, player.velocity);
        // The respawn puts the camera straight at the spawn with the teleport offset, not partway
        // through a follow.
        Assert.Equal(new Vector3(0, 1.5f, -10), scene.camera.transform.position);
        Assert.False(player.lockup || Fadeout.instance.gameObject.activeSelf);
        Assert.True(player.transform.GetChild(0).gameObject.activeSelf);
        Frames(30);
        // The death effect is removed from Engine.objects within 30 frames after the respawn.
        Assert.DoesNotContain(effect, Engine.objects);
    }

    /// <summary>
    /// Shows the text at (3, 0) and records each new visible string once, skipping frames that
    /// change nothing. It stops when the full text is shown or after twice the frames typing should
    /// take; for example, 10 characters at 20 per second allow 2 × 60 × 10 / 20 = 60 frames.
    /// </summary>
    static string[] Typed(Messagebox box, string text)
    {
        box.Display(new Vector2(3, 0), text);
        var shown = new System.Collections.Generic.List<string>();
        for (int frame = 0; frame < 2 * 60 * text.Length / box.charPerSecond && box.dialogue.text != text; frame++)
        {
            Engine.Frame();
            if (shown.LastOrDefault() != box.dialogue.text)
                shown.Add(box.dialogue.text);
        }
        return shown.ToArray();
    }

    [Fact]
    public void MessageBoxTypesTagsWholeAndLineBreaksFreeThenFades()
    {
        Messagebox box = Messagebox.instance;
        // Markup tags appear whole together with a character, never one symbol at a time. In the
        // second text the line break arrives in the same step as the character after it.
        Assert.Equal(new[] { "", "<b>H", "<b>Hi", "<b>Hi</b>\n", "<b>Hi</b>\ny", "<b>Hi</b>\nyo", "<b>Hi</b>\nyou" }, Typed(box, "<b>Hi</b>\nyou"));
        Assert.Equal(new[] { "", "a", "a\nb", "a\nbc" }, Typed(box, "a\nbc"));

        Frames(30);
        // Thirty frames after display, the box sits at (3.05, 1.4) for a display point of (3, 0)
        // and is fully opaque.
        Assert.Equal(new Vector3(3.05f, 1.4f), box.transform.position);
        Assert.Equal(1, box.image.color.a, 3);
        // EndHover fades the box: the text alpha is about half after 15 frames, the image alpha is
        // 0 after 30, and the box has moved down to y = 0.9.
        box.EndHover();
        Frames(15);
        Assert.InRange(box.dialogue.color.a, 0.4f, 0.6f);
        Frames(15);
        Assert.Equal(0, box.image.color.a, 3);
        Assert.Equal(0.9f, box.transform.position.y, 3);
    }
}
