/*
 * Keeps one visual per remote player, keyed by the identifier string from the network, and stores
 * the latest received state under the same key in a second dictionary. WriteData and KillPlayer
 * are called as messages arrive. Update then eases each visual from where it was last drawn toward
 * the newest position over one network interval and drives its animator. AddClient and
 * RemoveClient each adjust ClientCount by one.
 */
using System.Collections.Generic;
using UnityEngine;

public class MPRenderer : MonoBehaviour
{
    public static MPRenderer instance;
    private static Dictionary<string, GameObject> clients = new Dictionary<string, GameObject>();
    private static Dictionary<string, MPData> clientData = new Dictionary<string, MPData>();

    public GameObject visual;
    public Transform visualOutput;
    public static int ClientCount = 0;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Dictionary.Add throws on an ident that is already present, and WriteData only calls this
    /// method for unknown idents.
    /// </summary>
    public static void AddClient(string ident, MPData dat)
    {
        Debug.Log("Connected client " + ident);
        GameObject vis = Instantiate(instance.visual, instance.visualOutput);
        vis.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Essentials.ColorFromHSV(Random.Range(0f, 360f), 0.71f, 0.8f);
        vis.name = ident;
        vis.transform.position = dat.position;
        clients.Add(ident, vis); //set up and initalize.
        
        dat.lastPosition = clients[ident].transform.position;
        dat.creationTime = Time.realtimeSinceStartup;
        clientData.Add(ident, dat);
        ClientCount++;
    }

    public static void RemoveClient(string ident)
    {
        // The ident must be registered, because the indexer throws for unknown keys.
        DestroyImmediate(clients[ident]);
        clients.Remove(ident);
        clientData.Remove(ident);
        ClientCount--;
    }

    public static void WriteData(string ident, MPData dat)
    {
        if (clients.ContainsKey(ident))
        {
            GameObject obj = clients[ident];
            obj.SetActive(true);
            
            // Interpolation restarts from the currently drawn position rather than the previous
            // network position, so a new message that arrives mid-move causes no jump.
            dat.lastPosition = obj.transform.position;
            dat.creationTime = Time.realtimeSinceStartup;
            clientData[ident] = dat;
        }
        else //register new client.
        {
            AddClient(ident, dat);
        }
    }

    public static void KillPlayer(string ident, float x, float y)
    {
        if (clients.ContainsKey(ident))
        {
            GameObject client = clients[ident];
            client.SetActive(false);
            GameObject effect = GameManager.instance.Effects[1]; //die effect
            Color clientColor = client.transform.GetChild(0).GetComponent<SpriteRenderer>().color;
            // The colour is set on the effect prefab's particle system before instantiating, so
            // the copy is tinted like the client.
            ParticleSystem.MainModule psm = effect.transform.GetChild(0).GetComponent<ParticleSystem>().main;
            psm.startColor = clientColor;

            GameObject effectInstance = Instantiate(effect);
            effectInstance.transform.position = new Vector2(x, y);
            client.GetComponent<MPSFX>().PlaySoundId(2); //die sound
            Destroy(effectInstance, 2);
        }
    }

    private void Update()
    {
        foreach (string ident in clients.Keys)
        {
            GameObject client = clients[ident];
            MPData dat = clientData[ident];

            // Example: with UpdateRate 15 the window is 1/15 s, so 0.033 s after a message the
            // visual is halfway, and Lerp clamps past 1. Moves of 5 units or more snap straight to
            // the target.
            if ((dat.position - dat.lastPosition).magnitude < 5) //small movements. neat.
            {
                client.transform.position = Vector3.Lerp(dat.lastPosition, dat.position, (Time.realtimeSinceStartup - dat.creationTime) / (1f / Multiplayer.UpdateRate));
            }
            else
            {
                client.transform.position = dat.position;
            }

            // Vertical velocity is only simulated locally between messages, using the local
            // player's Gravity, and is zero on the ground.
            dat.velocityY = dat.airborne ? (dat.velocityY) - PlayerScript.instance.Gravity * Time.deltaTime : 0;

            client.GetComponent<PlayerAnimator>().Render(dat.airborne, dat.landed, dat.velocityY, dat.emoted, ((dat.position - dat.lastPosition).normalized.x), true, dat.jumped, ident);
            dat.jumped = false; dat.emoted = false; dat.landed = false; //Clear stateful values.
            clientData[ident] = dat;
        }
    }
}
