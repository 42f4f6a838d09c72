using UnityEngine;

    /// <summary>
    /// Static helpers that read splat weights from Terrain.activeTerrain only; other terrains in
    /// the scene are never sampled.
    /// </summary>
    public class TerrainSurface : MonoBehaviour
    {
        // Method to get texture mix at specific world position
        public static float[] GetTextureMix(Vector3 worldPos)
        {
            Terrain t = Terrain.activeTerrain;

            if (t == null)
            {
                return null;
            }

            TerrainData terrainData = t.terrainData;
            Vector3 terrainPos = t.transform.position;

            if(terrainData == null)
            {
                return null;
            }

            // calculate which splat map cell the worldPos falls within (ignoring y) (splatmaps are referred to as alphamaps in Unity 3.x)
            int mapX = (int)(((worldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
            // Same mapping as mapX. With terrain at z 0, size 1000 and alphamap height 512, z 250
            // gives cell 128; the cast truncates.
            int mapZ = (int)(((worldPos.z - terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);
            // Points on the far edge or beyond the terrain read the nearest cell.
            mapX = Mathf.Clamp(mapX, 0, terrainData.alphamapWidth - 1);
            mapZ = Mathf.Clamp(mapZ, 0, terrainData.alphamapHeight - 1);



            // get the splat data for this cell as a 1x1xN 3d array (where N = number of textures)
            float[,,] splatmapData = terrainData.GetAlphamaps(mapX, mapZ, 1, 1);

            // extract the 3D array data to a 1D array:
            float[] cellMix = new float[splatmapData.GetUpperBound(2) + 1];

            for (int n = 0; n < cellMix.Length; n++)
                cellMix[n] = splatmapData[0, 0, n];

            return cellMix;
        }
    
    //Get the main texture of the terrain surface
    public static int GetMainTexture(Vector3 worldPos)
        {
            // returns the zero-based index of the most dominant texture
            // on the main terrain at this world position.
            float[] mix = GetTextureMix(worldPos);
        // Ties keep the lowest index because the test is strict, and 0 is also returned when there
        // is no terrain or every weight is zero.
        int maxMix = 0;
        float maxValue = 0;
            if (mix == null)
            {
                return maxMix;
            }
            for(int i = 0; i < mix.Length; i++)
            {
                if (mix[i] > maxValue)
                {
                    maxMix = i;
                    maxValue = mix[i];
                }
            }
            return maxMix;
        }
    }
