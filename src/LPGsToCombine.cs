/*
 * Exposes one public GameObject list for the Inspector; the class has no logic.
 */
using System.Collections.Generic;
using UnityEngine;


public class LPGsToCombine : MonoBehaviour
{
    public List<GameObject> LPGsToSelAndCombine;
}
