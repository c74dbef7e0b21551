/*
 * A static coroutine plays a respawn transition on the single Fadeout object. It shrinks the
 * object and darkens the background, fades in white, moves the player back to the level spawn
 * point and snaps the camera there, then grows back and fades out before releasing the player. All
 * timing uses real time, so a changed time scale does not slow it, and instance must be set by
 * Awake before it runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fadeout : MonoBehaviour
{
    public Image[] BGImages;
    public Image WhiteBG;
    public static Fadeout instance;

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(true);
    }

    public static IEnumerator AnimateFadeout()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        instance.gameObject.SetActive(true);
        const float fullDuration = 0.5f;
        float start = Time.realtimeSinceStartup;
        float curTime;
        do
        {
            // Mathf.Min clamps progress to exactly 1, which is the value the loop condition
            // compares against to stop.
            curTime = Mathf.Min((Time.realtimeSinceStartup - start) / fullDuration, 1);
            float smoothedTime = Essentials.Easing.OutQuart(curTime);
            float scale = 1 - (smoothedTime * 0.6f);
            instance.transform.localScale = new Vector3(scale, scale, 1);
            foreach (Image bg in instance.BGImages)
            {
                bg.color = new Color(0, 0, 0, smoothedTime);
            }
            yield return null;
        } while (curTime != 1);

        start = Time.realtimeSinceStartup;
        do
        {
            // This phase lasts 0.6 of fullDuration, which is 0.3 seconds.
            curTime = Mathf.Min((Time.realtimeSinceStartup - start) / (fullDuration*0.6f), 1);
            instance.WhiteBG.color = new Color(1, 1, 1, curTime);
            yield return null;
        } while (curTime != 1);

        // The reset happens while the screen is fully white, so the jump is hidden.
        PlayerScript.instance.velocity = Vector2.zero;
        PlayerScript.instance.transform.position = Level.instance.Spawnpoint.transform.position;
        CameraManager.instance.Teleport(PlayerScript.instance.transform.position);

        start = Time.realtimeSinceStartup;
        do
        {
            curTime = Mathf.Min((Time.realtimeSinceStartup - start) / fullDuration, 1);
            float smoothedTime = Essentials.Easing.InQuart(curTime);
            float scale = 0.4f + (smoothedTime * 0.6f);
            instance.transform.localScale = new Vector3(scale, scale, 1);
            foreach (Image bg in instance.BGImages)
            {
                bg.color = new Color(0, 0, 0, 1-smoothedTime);
                instance.WhiteBG.color = new Color(1,1,1,1-curTime);
            }

            yield return null;
        } while (curTime != 1);
        // The flags are cleared only after the last frame, so the player stays locked for the
        // whole transition.
        PlayerScript.instance.dying = false;
        PlayerScript.instance.lockup = false;
        PlayerScript.instance.animator.SetVisibleState(true);
        instance.gameObject.SetActive(false);
    }
}
