using UnityEngine;

/// <summary>
/// Marks the rear-view canvas root, whose child "Rear View Group" holds the CanvasGroup.
/// </summary>
public class RearViewCanvas : MonoBehaviour
{
}
