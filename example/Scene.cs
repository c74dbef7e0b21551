// The game's scene, as Unity would load it: its objects built inactive, their fields wired as in the editor, then activated.
// Missing art is left blank: sprites, images and sounds are empty components.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    public readonly Camera camera;
    public readonly BGManager background;
    public readonly MPConsent consent;
    public readonly Transform remotePlayers;

    public Scene()
    {
        // Resets Engine's objects, coroutines, timers, clock and input, so earlier objects get no
        // more frames and time starts at 0.
        Engine.Clear();
        var prefabs = Root("Prefabs"); //stays inactive: what Unity keeps as prefab assets.

        var cameraObject = Root("Main Camera");
        cameraObject.transform.position = new Vector3(0, 1.5f, -10);
        camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<CameraManager>();
        background = cameraObject.AddComponent<BGManager>();
        background.Music = cameraObject.AddComponent<AudioSource>();
        background.Rays = Child("Rays", cameraObject).transform;
        background.Sun = Child("Sun", cameraObject).transform;
        background.SunFace = Child("Face", background.Sun.gameObject).transform;

        var level = Root("Level");
        level.AddComponent<Level>().Spawnpoint = Child("Spawnpoint", level).transform;
        // The first box spans x -4 to 8 with its top at y 0, and the second spans x -9 to -5 with
        // its top at y 2; PlayerScript's ground ray sets the player down on these tops.
        Ground(level, new Vector2(2, -0.5f), new Vector2(12, 1));
        Ground(level, new Vector2(-7, 1.5f), new Vector2(4, 1));

        var player = PlayerShape(Root("Player"));
        // Added after PlayerShape so GetComponent finds the animator; its Awake waits for
        // SetActive below because the root is inactive.
        player.AddComponent<PlayerScript>().animator = player.GetComponent<PlayerAnimator>();

        var gameManager = Root("GameManager");
        // DieEffect and Effect sit under the inactive Prefabs root, so they never Awake or update
        // there; a copy made by Instantiate without a parent keeps their own active flag, which is
        // true, and so is live.
        var dieEffect = Child("DieEffect", prefabs);
        Child("Particles", dieEffect).AddComponent<ParticleSystem>();
        // PlayerScript.Die instantiates Effects[1], which is dieEffect in this order.
        gameManager.AddComponent<GameManager>().Effects = new[] { Child("Effect", prefabs), dieEffect };

        var mpRenderer = Root("MPRenderer").AddComponent<MPRenderer>();
        // Built like the local player but under Prefabs, so it stays inactive; its Name label
        // becomes child 1, after Body.
        mpRenderer.visual = PlayerShape(Child("Visual", prefabs));
        mpRenderer.visual.GetComponent<PlayerAnimator>().nameLabel = Child("Name", mpRenderer.visual).AddComponent<TextMeshProUGUI>();
        remotePlayers = mpRenderer.visualOutput = Child("Remote players", mpRenderer.gameObject).transform;

        var status = Root("Multiplayer status").AddComponent<TextMeshProUGUI>();
        status.gameObject.AddComponent<Multiplayer>().dbg = status;

        consent = Root("MPConsent").AddComponent<MPConsent>();
        consent.MPDebug = status;
        consent.Info = Child("Info", consent.gameObject).AddComponent<TextMeshProUGUI>();
        consent.Accept = Child("Accept", consent.gameObject).AddComponent<Button>();
        consent.Deny = Child("Deny", consent.gameObject).AddComponent<Button>();

        var fadeout = Root("Fadeout").AddComponent<Fadeout>();
        fadeout.BGImages = new[] { Child("Left", fadeout.gameObject).AddComponent<Image>(), Child("Right", fadeout.gameObject).AddComponent<Image>() };
        fadeout.WhiteBG = Child("White", fadeout.gameObject).AddComponent<Image>();
        // All three images start with alpha 0, fully transparent.
        foreach (Image image in new[] { fadeout.BGImages[0], fadeout.BGImages[1], fadeout.WhiteBG })
            image.color = new Color(0, 0, 0, 0);

        var messagebox = Root("Messagebox").AddComponent<Messagebox>();
        messagebox.image = messagebox.gameObject.AddComponent<SpriteRenderer>();
        messagebox.dialogue = Child("Dialogue", messagebox.gameObject).AddComponent<TextMeshProUGUI>();

        // The listed roots are activated only after all wiring, so each script's Awake, sent by
        // SetActive, already sees its fields, as in a loaded scene.
        foreach (GameObject root in new[] { cameraObject, level, player, gameManager, mpRenderer.gameObject, consent.gameObject, fadeout.gameObject, messagebox.gameObject })
            root.SetActive(true);
        // AudioSource.time counts from this call's realtime, which is 0 after Clear.
        background.Music.Play();
    }

    /// <summary>
    /// Inactive, so scripts added to it get Awake only once it is switched on.
    /// </summary>
    static GameObject Root(string name)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return root;
    }

    /// <summary>
    /// Keeps its own active flag true and sits at the parent's position until moved.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    static void Ground(GameObject level, Vector2 center, Vector2 size)
    {
        var box = Child("Ground", level);
        // Set after parenting, so the world position is turned into an offset from Level.
        box.transform.position = center;
        box.AddComponent<BoxCollider2D>().size = size;
    }

    // A player's root: the body sprite as child 0, its animator and its four sounds (jump, land, die, emote).
    static GameObject PlayerShape(GameObject root)
    {
        Child("Body", root).AddComponent<SpriteRenderer>();
        root.AddComponent<PlayerAnimator>();
        // PlaySoundId indexes this array: Render plays 0, 1 and 3, and Die plays 2.
        root.AddComponent<MPSFX>().Sounds = new[] { root.AddComponent<AudioSource>(), root.AddComponent<AudioSource>(), root.AddComponent<AudioSource>(), root.AddComponent<AudioSource>() };
        return root;
    }
}
