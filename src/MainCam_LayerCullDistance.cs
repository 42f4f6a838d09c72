/*
 * Sets per-layer cull distances on the camera in this object or its children, in edit mode as well
 * as play mode. Objects on each listed layer stop drawing past the given distance. Layers left at
 * 0 fall back to the camera's far clip plane.
 */
using UnityEngine;

[ExecuteAlways]
public class MainCam_LayerCullDistance : MonoBehaviour
{
    [HideInInspector] public float[] Distances = new float[32];
    private Camera main_Camera;

    void OnEnable()
    {
        if (main_Camera == null)
            main_Camera = GetComponentInChildren<Camera>();

        CameraLayerCullDistances();
    }

    public void CameraLayerCullDistances()
    {
        Distances[6] = 200f; //MiddleGround
        Distances[8] = 2500f; //Terrain
        Distances[10] = 1000f; //Buildings
        Distances[12] = 300f; //Cars
        Distances[13] = 200f; //Pedestrians
        Distances[14] = 150f; //TrafficLight
        Distances[15] = 200f; //Vegetation
        Distances[18] = 100f; //Light
        Distances[23] = 200f; //FirstPerson
        Distances[24] = 800f; //LOD1
        Distances[25] = 200f; //BigColliders
        Distances[26] = 300f; //GenericProp
        Distances[30] = 600f; //LOD2

        main_Camera.layerCullDistances = Distances;

        // Measures distance from the camera position rather than along its view axis, so turning
        // the camera does not make objects pop in or out.
        main_Camera.layerCullSpherical = true;
    }

    /// <summary>
    /// Zeroes all 32 entries, so every layer goes back to far-plane culling.
    /// </summary>
    public void ResetDistances()
    {
        for (int i = 0; i < Distances.Length; i++ )
        {
            Distances[i] = 0;
        }

        if (main_Camera == null)
            main_Camera = GetComponentInChildren<Camera>();

        main_Camera.layerCullDistances = Distances;
    }
}
