/*
 * Exposes the effect prefabs through a static instance set in Awake.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public GameObject[] Effects;
    private void Awake()
    {
        instance = this;
    }
}
