using UnityEngine;

/// <summary>
/// Places this GameObject at the character's position mirrored along the local Z axis of the plane.
/// </summary>
public class ControlProbe : MonoBehaviour
{
    //Reference plane
    public Transform plane;
    //Player
    public Transform character;
    //Player local position
    public Vector3 playerLocalPos;

    void Start()
    {
        
    }

    void Update()
    {
        // Negating local Z mirrors the character across the plane's XY plane, e.g. local (1,2,3)
        // becomes (1,2,-3).
        playerLocalPos = plane.InverseTransformPoint(character.position);
        playerLocalPos = new Vector3(playerLocalPos.x, playerLocalPos.y, -playerLocalPos.z);
        transform.position = plane.TransformPoint(playerLocalPos);
    }
}
