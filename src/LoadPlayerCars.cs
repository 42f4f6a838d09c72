using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The car and wheel prefabs; null until GameManager.Awake loads them, then kept across scenes.
/// </summary>
public static class LoadPlayerCars
{
    public static List<GameObject> PlayerCars;
    public static List<GameObject> ChangableWheels;
}
