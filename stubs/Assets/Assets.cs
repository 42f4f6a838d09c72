// Stand-ins for the paid assets that the scripts use: Realistic Car Controller (the RCC_ classes),
// Amplify Color, Fast Shadow Receiver and Realistic Engine Sound. Called members only.
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class RCC_CarControllerV3 : MonoBehaviour
{
    public bool canControl;

    /// <summary>
    /// The player's car is the one tagged "Player".
    /// </summary>
    public bool IsPlayerCar => CompareTag("Player");
}

public class RCC_Camera : MonoBehaviour
{
    public enum CameraMode { TPS, FPS, TOP }

    public CameraMode cameraMode;
    public RCC_CarControllerV3 PlayerCar;

    public void SetPlayerCar(GameObject player) => PlayerCar = player.GetComponent<RCC_CarControllerV3>();
}

public class RCC_DashboardInputs : MonoBehaviour
{
    public RCC_CarControllerV3 rcc_CarControllerV3;
}

public class RCC_Skidmarks : MonoBehaviour { }

public class RCC_CustomizerExample : MonoBehaviour
{
    public RCC_CarControllerV3 rcc_CarControllerV3;
    public CanvasGroup RepairBtnCanvasGroup;
    public Dropdown engineSoundDropdown;

    /// <summary>
    /// The repair button shows while there is a car to repair.
    /// </summary>
    public void CheckUIs() => RepairBtnCanvasGroup.alpha = rcc_CarControllerV3 ? 1f : 0f;

    public void CloseAllMenus() => RCC_Customization.SetCustomizationMode(false);

    public void SetOptionsMenuMode(bool state) => RCC_Customization.SetOptionsMenuMode(state);
}

public static class RCC_Customization
{
    public static bool InCustomizeMode { get; private set; }
    public static bool InOptionsMenuMode { get; private set; }
    public static event Action OptionsMenuModeUpdate;
    public static event Action CustomizationModeUpdate;

    public static void SetCustomizationMode(bool state)
    {
        if (InCustomizeMode == state) return;
        InCustomizeMode = state;
        CustomizationModeUpdate?.Invoke();
    }

    public static void SetOptionsMenuMode(bool state)
    {
        if (InOptionsMenuMode == state) return;
        InOptionsMenuMode = state;
        OptionsMenuModeUpdate?.Invoke();
    }

    public static void SetCameraModeTPS()
    {
        var camera = Object.FindObjectOfType<RCC_Camera>();
        if (camera) camera.cameraMode = RCC_Camera.CameraMode.TPS;
    }

    /// <summary>
    /// Switches the speed unit between km/h and mph.
    /// </summary>
    public static void SetUnits() =>
        RCC_Settings.Instance.units = RCC_Settings.Instance.units == RCC_Settings.Units.KMH ? RCC_Settings.Units.MPH : RCC_Settings.Units.KMH;

    internal static void Reset()
    {
        (InCustomizeMode, InOptionsMenuMode, OptionsMenuModeUpdate, CustomizationModeUpdate) = (false, false, null, null);
        RCC_Settings.Instance = new RCC_Settings();
    }
}

public class RCC_Settings : ScriptableObject
{
    public enum BehaviorType { Simulator, Racing, SemiArcade, Drift, Fun, Custom }
    public enum Units { KMH, MPH }

    /// <summary>
    /// Here Instance is a plain new object with default values; Realistic Car Controller's Instance
    /// loads its settings asset from Resources.
    /// </summary>
    public static RCC_Settings Instance { get; internal set; } = new RCC_Settings();
    public BehaviorType behaviorType = BehaviorType.Simulator;
    public Units units;
}

/// <summary>
/// An empty component in this stub; Amplify Color's effect grades the camera's image with lookup
/// textures.
/// </summary>
public class AmplifyColorEffect : MonoBehaviour { }

namespace FastShadowReceiver
{
    public class MeshTreeBase : ScriptableObject { }
}

namespace SkrilStudio
{
    public class RealisticEngineSound : MonoBehaviour { }
}
