/*
 * Applies per-layer cull distances to the camera on this object, in edit mode as well as play
 * mode. The distances are shorter than the main camera's, for example Terrain at 1500 instead of
 * 2500.
 */
using UnityEngine;

[ExecuteAlways]
public class Rear_LayerCullDistance : MonoBehaviour
{
    [HideInInspector] public float[] Distances = new float[32];

    void OnEnable()
    {
        CameraLayerCullDistances();
    }

    private void Start()
    {
        CameraLayerCullDistances();
    }

    public void CameraLayerCullDistances()
    {
        // Layers not listed stay at 0, which means the far clip plane.
        Distances[6] = 100f; //MiddleGround
        Distances[8] = 1500f; //Terrain
        Distances[10] = 500f; //Buildings
        Distances[12] = 200f; //Cars
        Distances[13] = 100f; //Pedestrians
        Distances[14] = 50f; //TrafficLight
        Distances[15] = 100f; //Vegetation
        Distances[18] = 50f; //Light
        Distances[23] = 100f; //FirstPerson
        Distances[24] = 500f; //LOD1
        Distances[25] = 100f; //BigColliders
        Distances[26] = 200f; //GenericProp
        Distances[30] = 400f; //LOD2

        GetComponent<Camera>().layerCullDistances = Distances;

        // Distances are measured from the camera position, not along its view axis.
        GetComponent<Camera>().layerCullSpherical = true;
    }

    /// <summary>
    /// Sets all 32 entries back to 0, so every layer culls at the far plane.
    /// </summary>
    public void ResetDistances()
    {
        for (int i = 0; i < Distances.Length; i++)
        {
            Distances[i] = 0;
        }

        GetComponent<Camera>().layerCullDistances = Distances;
    }
}
