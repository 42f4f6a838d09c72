using UnityEngine;

/// <summary>
/// Sits on the UI canvas and holds the objects that GameManager shows and hides.
/// </summary>
public class UiCanvasFields : MonoBehaviour
{
    public GameObject SlowMotionButton;
    public GameObject BackToCarSelect;
    public GameObject ReturnToLobby;
    public GameObject CustomizationPanel;
    public GameObject OptionsPanel;
    public GameObject OptionsButtons;
    public GameObject DashboardPanel;
    public GameObject SettingsButtons;
    public GameObject ChangeCameraButton;
    public GameObject RearMirrorButton;
    public GameObject GearSettingsButton;
    public GameObject EngineSoundsButton;
}
