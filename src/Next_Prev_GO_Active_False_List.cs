/*
 * Holds four public, Inspector-editable lists with no logic; Space attributes only pad the
 * Inspector layout.
 */
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;

public class Next_Prev_GO_Active_False_List : MonoBehaviour
{
    [Space(10)]
    public List<Object> ChangableWheelsList;
    [Space(20)]
    public List<GameObject> brakesLeftList;
    [Space(10)]
    public List<GameObject> brakesRightList;

    public List<GameObject> gameObjectsList = new List<GameObject>();
}
