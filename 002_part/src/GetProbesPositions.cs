using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// This class has no members, so adding it to an object changes nothing.
/// </summary>
public class GetProbesPositions : MonoBehaviour
{
    
}
