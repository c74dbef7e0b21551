/*
 * Shows a speech box above a position and types its text in at charPerSecond using real time. The
 * box fades and slides in while active and fades out after EndHover. hoverTimer drives the fade:
 * it grows while active and counts back down to zero afterward, and only its 0 to 0.5 range is
 * shown.
 */
using TMPro;
using UnityEngine;

public class Messagebox : MonoBehaviour
{
    public static Messagebox instance;
    public SpriteRenderer image;
    public TextMeshProUGUI dialogue;
    public int charPerSecond = 30;

    private Vector2 targetPosition = Vector2.zero;
    private string targetText = "";

    private bool active = false;

    private float hoverTimer = 0;

    private int textPos = 0;
    private float lastUpdate;

    private void Awake()
    {
        instance = this;
        dialogue.text = "";
    }

    public void Display(Vector2 pos, string text)
    {
        active = true;
        lastUpdate = Time.realtimeSinceStartup;
        targetPosition = pos; targetText = text; textPos = 0;
    }

    public void EndHover()
    {
        active = false;
        hoverTimer = 0.5f;
    }

    public static float InCubic(float t)
    {
        return t * t * t;
    }

    public static float OutCubic(float t)
    {
        return 1 - InCubic(1 - t);
    }

    void Update()
    {
        if(active)
        {
            hoverTimer += Time.deltaTime;
            if (textPos < targetText.Length)
            {
                // Example: at 30 characters per second with 0.05 s since the last step, floor(1.5)
                // gives 1 character. lastUpdate only moves when at least one character is shown,
                // so the leftover fraction of time is dropped.
                int framestep = (int)Mathf.Floor(charPerSecond * (Time.realtimeSinceStartup-lastUpdate));
                if (framestep > 0)
                {
                    lastUpdate = Time.realtimeSinceStartup;
                    for (int i = 0; i < framestep && textPos < targetText.Length; i++)
                    {
                        textPos++;
                        string c = targetText.Substring(textPos - 1, 1);
                        // A rich-text tag is revealed whole in one step, together with the
                        // character after its closing bracket, so a half-written tag is never
                        // displayed.
                        if (c == "<")
                        {
                            while (c != ">" && textPos < targetText.Length)
                            {
                                textPos++;
                                c = targetText.Substring(textPos - 1, 1);
                            }
                            if (textPos < targetText.Length)
                                textPos++;
                        }
                        else if(c == "\n")
                        {
                            // Line breaks do not use up the step's character budget.
                            framestep++;
                        }
                    }
                }
                dialogue.text = targetText.Substring(0,textPos);
            }
        }
        else
        {
            hoverTimer = Mathf.Clamp(hoverTimer - Time.deltaTime, 0, 0.5f);
        }
        

        float blendvar = Mathf.Clamp(hoverTimer, 0, 0.5f);

        // blendvar * 2 runs from 0 to 1; it slides the box up by as much as 0.5 units through
        // OutCubic and sets both alphas.
        transform.position = targetPosition + new Vector2(0.05f, 0.9f + 0.5f * OutCubic(blendvar*2));
        image.color = new Color(1, 1, 1, blendvar * 2);
        dialogue.color = new Color(0, 0, 0, blendvar * 2);
    }
}
