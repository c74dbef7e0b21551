/*
 * Groups a player's positions, creation time, vertical speed and movement flags.
 */
using UnityEngine;

public struct MPData
{
    public Vector2 position, lastPosition;
    public float creationTime;
    public float velocityY;
    public bool airborne, landed, emoted, jumped;
}
