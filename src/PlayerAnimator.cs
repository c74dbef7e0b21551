/*
 * Animates a player's body, child 0, on each Render call: it plays jump, land and emote sounds,
 * turns the body toward the last nonzero direction, stretches it with vertical speed while
 * airborne, and squashes it after a landing or emote, easing back over SquashDuration seconds.
 */
using TMPro;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    public TextMeshProUGUI nameLabel;
    public float StretchPerSpeed = 0.02f, MaxStretch = 0.3f;
    public float SquashAmount = 0.3f, SquashDuration = 0.3f;
    float facing = 1;
    float squashTime = 1;

    public void SetVisibleState(bool visible)
    {
        transform.GetChild(0).gameObject.SetActive(visible);
    }

    public void Render(bool airborne, bool landed, float velocityY, bool emoted, float direction, bool remote, bool jumped, string ident)
    {
        MPSFX sfx = GetComponent<MPSFX>();
        if (jumped)
            sfx.PlaySoundId(0);
        if (landed)
            sfx.PlaySoundId(1);
        if (emoted)
            sfx.PlaySoundId(3);
        if (landed || emoted)
            squashTime = 0;

        if (direction != 0)
            facing = Mathf.Sign(direction);
        squashTime = Mathf.Min(squashTime + Time.deltaTime / SquashDuration, 1);
        float stretch = airborne ? Mathf.Min(Mathf.Abs(velocityY) * StretchPerSpeed, MaxStretch) : 0;
        float height = 1 + stretch - SquashAmount * (1 - Essentials.Easing.OutBack(squashTime));
        // Width is facing over height, which keeps the area near 1: with no squash left, falling
        // at 11 units a second gives stretch 0.22, height 1.22 and width 0.82, negative when
        // facing left.
        transform.GetChild(0).localScale = new Vector3(facing / height, height, 1);

        if (remote && Multiplayer.clientNames.TryGetValue(ident, out string playerName))
            nameLabel.text = playerName;
    }
}
