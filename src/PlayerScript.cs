/*
 * Moves the local player each frame: it takes horizontal speed and a jump or emote from input
 * unless locked, falls under gravity while airborne, lands on ground found by a short downward
 * ray, and dies below KillHeight. It then passes its state to the camera target and
 * PlayerAnimator, while Die locks input and Update returns early from then on.
 */
using UnityEngine;

public class PlayerScript : MonoBehaviour
{
    public static PlayerScript instance;
    public PlayerAnimator animator;
    public Vector2 velocity;
    public float Speed = 5, JumpSpeed = 11, Gravity = 30;
    public float GroundCheck = 0.5f, KillHeight = -10, DeathShake = 0.5f;
    public bool Airborne, dying, lockup;
    public bool hasJumped, hasLanded, hasEmoted; //kept until Multiplayer sends them.

    private void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (dying)
            return;

        bool jumped = false, landed = false, emoted = false;
        if (!lockup)
        {
            velocity.x = Input.GetAxis("Horizontal") * Speed;
            // Jump and Emote work only from the ground, and a Jump in the same frame wins over
            // Emote.
            if (!Airborne && Input.GetButtonDown("Jump"))
            {
                velocity.y = JumpSpeed;
                Airborne = jumped = hasJumped = true;
            }
            else if (!Airborne && Input.GetButtonDown("Emote"))
                emoted = hasEmoted = true;
        }

        if (Airborne)
            velocity.y -= Gravity * Time.deltaTime;
        transform.position += (Vector3)(velocity * Time.deltaTime);

        // The ray starts GroundCheck above the feet and reaches down to them; with the feet sunk
        // to y -0.1 after a fall step, it starts at 0.4, meets the first ground's top at distance
        // 0.4, and the player is set onto y 0.
        RaycastHit2D ground = Physics2D.Raycast((Vector2)transform.position + Vector2.up * GroundCheck, Vector2.down, GroundCheck);
        // Requiring velocity.y <= 0 lets a jump leave the ground: on the jump frame the ray still
        // hits, but the upward speed skips the snap.
        if (ground && velocity.y <= 0)
        {
            if (Airborne)
                landed = hasLanded = true;
            Airborne = false;
            velocity.y = 0;
            transform.position = ground.point;
        }
        else
            Airborne = true;

        if (transform.position.y < KillHeight)
        {
            Die();
            return;
        }

        CameraManager.instance.targetPosition = transform.position;
        animator.Render(Airborne, landed, velocity.y, emoted, velocity.x, false, jumped, null);
    }

    void Die()
    {
        dying = lockup = true;
        animator.SetVisibleState(false);
        GameObject effect = Instantiate(GameManager.instance.Effects[1]); //die effect
        effect.transform.position = transform.position;
        Destroy(effect, 2);
        GetComponent<MPSFX>().PlaySoundId(2); //die sound
        CameraManager.instance.ApplyShake(DeathShake);
        StartCoroutine(Fadeout.AnimateFadeout());
    }
}
