/*
 * Exposes one public GameObject list under a custom Add Component menu path.
 */
using UnityEngine;
using System.Collections.Generic;


[AddComponentMenu(" Next-Prev GameObject/Next_Prev_GO_Active_True_List")]
public class Next_Prev_GO_Active_True_List : MonoBehaviour
{
    public List<GameObject> gameObjectsList;
}
