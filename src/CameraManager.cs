/*
 * Moves the main camera toward targetPosition in LateUpdate, lagging inside a horizontal dead
 * zone, following vertically with CamVertOffset, adding decaying shake and snapping the result to
 * a 1/64-unit grid. truePosition holds the unshaken, unsnapped position between frames, and
 * Teleport resets it so no lerp runs after a jump.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public static CameraManager instance;
    [Min(1)] public float CamDistMax = 1;
    public float CamVertOffset = 1.5f;
    public float CamSpeed = 3;
    float CurrentShake = 0;
    public float ShakeDecay = 10;
    public Vector3 truePosition;
    public Vector3 targetPosition;

    private void Awake()
    {
        instance = this;
        truePosition = Camera.main.transform.position;
    }

    public void Teleport(Vector2 to)
    {
        Camera.main.transform.position = (Vector3)to + new Vector3(0, CamVertOffset, -10);
        truePosition = Camera.main.transform.position;
        targetPosition = to;
    }

    public void ApplyShake(float intensity)
    {
        CurrentShake += intensity;
    }

    void LateUpdate()
    {
        Transform cam = Camera.main.transform;
        Vector3 target = truePosition;

        float xDist = targetPosition.x-target.x;
        float yDist = targetPosition.y-(target.y-CamVertOffset);
        // Any vertical gap, however small, also recomputes x, which puts the camera exactly
        // CamDistMax beside the target on the side it came from.
        if (Mathf.Abs(xDist) > CamDistMax||Mathf.Abs(yDist)>0)
        {
            target = new Vector3(targetPosition.x + (xDist < 0 ? CamDistMax : -CamDistMax), targetPosition.y + CamVertOffset, -10);
        }

        float dist = (truePosition - target).magnitude;

        // The factor grows with distance: at a frame time of 0.016, CamSpeed 3 and a distance of
        // 2, 9.6% of the gap closes this frame.
        truePosition = Vector3.Lerp(truePosition, target, Time.deltaTime * CamSpeed*dist);
        target = truePosition + (Vector3)new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)).normalized * CurrentShake;

        float pixelToUnit = 64;

        Vector3 targetSnapped = new Vector3(
            Mathf.Round(target.x * pixelToUnit)/pixelToUnit,
            Mathf.Round(target.y * pixelToUnit)/pixelToUnit,
            Mathf.Round(target.z * pixelToUnit)/pixelToUnit);

        cam.position = targetSnapped;
        CurrentShake *= Mathf.Exp(-ShakeDecay * Time.deltaTime);
    }
}
