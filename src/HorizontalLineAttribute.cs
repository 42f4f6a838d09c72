using UnityEngine;

/// <summary>
/// Draws a line above a field in the inspector.
/// </summary>
public class HorizontalLineAttribute : PropertyAttribute
{
    public float Thickness = 2f;
    public float Padding = 10f;
}
