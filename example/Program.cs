// The start: loads the scene and plays Unity's part, running frames at 60 a second in real time
// while pressing the keys a player would, and prints about once a second what the screen shows.
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        var scene = new Scene();
        // This frame gives each active script its Start before the Accept button's click listeners
        // run.
        Engine.Frame();
        scene.consent.Accept.onClick.Invoke();

        var clock = Stopwatch.StartNew();
        // 720 frames at 60 a second make twelve seconds of play, and the switch fires each
        // scripted input on its frame, so frame 90 is 1.5 s in.
        for (int frame = 1; frame <= 720; frame++)
        {
            switch (frame)
            {
                case 30: Messagebox.instance.Display(new Vector2(3, 0), "A <b>sign</b>.\nWalk right!"); break;
                case 60: Input.SetAxis("Horizontal", 1); break;
                // Pressed buttons are cleared at the end of Engine.Frame, so GetButtonDown reports
                // Jump in this frame's Updates only, while axes keep their value until set again.
                case 90: Input.PressButton("Jump"); break;
                case 150: Input.SetAxis("Horizontal", 0); break;
                case 175: Input.PressButton("Emote"); break;
                case 200: Messagebox.instance.EndHover(); break;
                case 240: Input.SetAxis("Horizontal", 1); break;
                case 360: Input.SetAxis("Horizontal", 0); break;
                case 500: Input.SetAxis("Horizontal", -0.5f); break;
                case 560: Input.SetAxis("Horizontal", 0); break;
            }
            Engine.Frame();
            if (frame % 60 == 0)
                Print(frame / 60, scene);
            // Frame 30 aims at 30 * 1000 / 60 = 500 ms, so at 420 ms elapsed it sleeps 80 ms; when
            // behind it goes on without sleeping and without skipping frames.
            int ahead = frame * 1000 / 60 - (int)clock.ElapsedMilliseconds;
            if (ahead > 0)
                Thread.Sleep(ahead);
        }
        Engine.Quit();
    }

    static void Print(int second, Scene scene)
    {
        PlayerScript player = PlayerScript.instance;
        // Dying is checked first, so a dying player who is also airborne shows as dying.
        string state = player.dying ? "dying" : player.Airborne ? "airborne" : "on the ground";
        Vector2 body = player.transform.GetChild(0).localScale;
        System.Console.WriteLine($"[{second,2}s] player {(Vector2)player.transform.position} {state}, body scale {body}, camera {scene.camera.transform.position}");
        System.Console.WriteLine($"      {Multiplayer.instance.dbg.text.Replace("\n", ", ")}");
        // Each child of the remote players transform is listed, and an inactive one is marked
        // dead.
        foreach (Transform remote in Enumerable.Range(0, scene.remotePlayers.childCount).Select(scene.remotePlayers.GetChild))
            System.Console.WriteLine($"      remote {remote.GetComponent<PlayerAnimator>().nameLabel.text} at {(Vector2)remote.position}{(remote.gameObject.activeSelf ? "" : " (dead)")}");
        TextMeshProUGUI dialogue = Messagebox.instance.dialogue;
        System.Console.WriteLine($"      message \"{dialogue.text.Replace("\n", "\\n")}\" alpha {dialogue.color.a:F2}, fade scale {Fadeout.instance.transform.localScale.x:F2}, sun scale {scene.background.Sun.localScale.x:F3}");
    }
}
