/*
 * Publishes the level's spawn point through a static instance set in Awake.
 */
using UnityEngine;

public class Level : MonoBehaviour
{
    public static Level instance;
    public Transform Spawnpoint;
    private void Awake()
    {
        instance = this;
    }
}
