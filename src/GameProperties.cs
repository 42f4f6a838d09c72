using System.Collections.Generic;
using System.Linq;

public static class GameProperties
{
    /// <summary>
    /// The values of the mode pref.
    /// </summary>
    public const string SinglePlayer = "SinglePlayer";
    public const string MultiPlayer = "MultiPlayer";

    /// <summary>
    /// The lobby scene's name, which also names the Photon lobby.
    /// </summary>
    public const string Lobby_Scene_Name = "Lobby";
    public const string CarShowroom_Scene_Name = "CarShowroom";

    /// <summary>
    /// The map scenes' keys, numbered from 1.
    /// </summary>
    public static readonly List<string> AllMapScenesList = Enumerable.Range(1, 12).Select(n => $"SRP3M_scene{n}Game").ToList();

    /// <summary>
    /// The Resources path of each car, in the order of LoadPlayerCars.PlayerCars (sorted by name), so
    /// one index gives the same car in both modes.
    /// </summary>
    public static readonly List<string> PlayerCars = new List<string> { "PlayerCarPrefabs/Car_01", "PlayerCarPrefabs/Car_02" };
}
