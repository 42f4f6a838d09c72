/*
 * Runs the driving scene's top-level setup and on-screen controls. Awake reads saved preferences
 * for single or multiplayer mode, mirror visibility and graphics level, loads car and wheel
 * prefabs into static lists once, hides the map camera, and applies the graphics level. Update
 * turns key releases into toggles for the options buttons, graphics quality, map camera and rear
 * mirror, and most of these toggles are blocked while customization or the options menu is open.
 * Mirror visibility is a static flag, and each path that changes it ends in
 * Update_RearViewMirror_Rect. That method is also subscribed to car-spawn and customization events
 * while this component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    // Public variables
    public MCM_SpawnPlayerCar MCM_SpawnPlayerCar => mcm_SpawnPlayerCar;
    
    public RCC_CustomizerExample RCC_CustomizerExample => rcc_CustomizerExample;
    public RCC_Skidmarks rcc_Skidmarks;
    public Camera MainCamera => _mainCamera;

    /// <summary>
    /// The setter changes visibility for this session only and does not write PlayerPrefs, unlike
    /// ToggleRearMirror. It then refreshes the canvas alpha and raises the visibility event.
    /// </summary>
    public static bool RenderMirrorTex_Visible
    {
        get => m_renderMirrorTex_Visible;
        set
        {
            m_renderMirrorTex_Visible = value;
            Update_RearViewMirror_Rect();
        }
    }

    /// <summary>
    /// Level 0 is high and level 1 is low in ApplyQualityChanges. Any other value is still stored,
    /// but it changes no settings.
    /// </summary>
    public static int GraphicsQualityLevel { get; set; }

    public static string SingleMultiPref { get; set; }

    [HideInInspector]
    public Scene CurrentScene;
    
    /// <summary>
    /// Pushed into Application.targetFrameRate in Awake.
    /// </summary>
    public static int AppTargetFrameRate { get; private set; } = 60;

    /// <summary>
    /// Set while the map camera is showing. It keeps the options key and the mirror key from
    /// acting, and OnDisable resets it.
    /// </summary>
    public static bool MapCamViewActive { get; set; } = false;
    
    // Private variables
    private bool _isChangingQuality;

    // Static variables
    public static List<GameObject> InitialRootGameObjectsList { get; private set; } = new List<GameObject>();
    
    public static List<GameObject> ChangableWheels { get; private set; } = new List<GameObject>();

    // Serialized Fields
    // private
    
    [Space(10f)]
    [SerializeField] private List<GameObject> lowerQualityDisableGos;
    
    [HorizontalLine]
    [SerializeField] private MCM_SpawnPlayerCar mcm_SpawnPlayerCar;
    [SerializeField] private RCC_CustomizerExample rcc_CustomizerExample;

    [HorizontalLine]   
    [SerializeField] private Camera _mainCamera;
    
    // Amplify Color Effect
    private AmplifyColorEffect _mainCamACE;
    
    /// <summary>
    /// Swapped with _mainCamera by MapViewCamera. Awake disables it so play starts in the normal
    /// view.
    /// </summary>
    [SerializeField] private Camera mapCamera;

    [HorizontalLine]
    [SerializeField] private GameObject UiRoot;
    [SerializeField] private GameObject ChangeLUTTex;

    [Space(10f)]
    [SerializeField] private UiCanvasFields _uiCanvasFields;

    // Public

    [Space(10f)]
    public TMP_Text GameMessagesTxt;
    public TMP_Text DebugTxt;
    
    // MeshTreeBase
    [HorizontalLine]
    public FastShadowReceiver.MeshTreeBase meshTree;
    public Transform meshTransform;
    
    // customization
    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider CarBody_Color_R;
    public Slider CarBody_Color_G;
    public Slider CarBody_Color_B;

    [Space(10f)]
    public Slider CarBody_Metallic;
    public Slider CarBody_Smoothness;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider CarBody_Specular_R;
    public Slider CarBody_Specular_G;
    public Slider CarBody_Specular_B;

    [Space(10f)]
    public Slider CarBody_ReflGloss;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider CarBody_Fresnel_R;
    public Slider CarBody_Fresnel_G;
    public Slider CarBody_Fresnel_B;

    [Space(10f)]
    public Slider CarBody_FresnelPower;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider Wheels_Color_R;
    public Slider Wheels_Color_G;
    public Slider Wheels_Color_B;

    [Space(10f)]
    public Slider Wheels_Smoothness;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider Wheels_Specular_R;
    public Slider Wheels_Specular_G;
    public Slider Wheels_Specular_B;

    [Space(10f)]
    public Slider Specular_Smoothness;

    [HorizontalLine(Thickness = 1, Padding = 16f)]
    public Slider Glow_Color_R;
    public Slider Glow_Color_G;
    public Slider Glow_Color_B;

    [Space(10f)]
    public Slider Glow_Alpha;
    
    [HorizontalLine(Thickness = 1, Padding = 16f)]
    [SerializeField] private CanvasGroup _rearViewCanvasGroup;
    /// <summary>
    /// A static copy of the serialized group so that static methods can set the alpha. If the
    /// serialized field is empty, it is found by scanning the root objects.
    /// </summary>
    private static CanvasGroup RearViewCanvasGroup;
    
    [Space(4f)]

    public RawImage RearView_RawImage;
    private static bool m_renderMirrorTex_Visible;

    // game settings
    [Space(10f)]
    [SerializeField] private Dropdown _graphicsLevelDropdown;
    
    // Delegates
    public static event System.Action<bool> OnMirrorTexVisibilityChange;

    private void Awake()
    {
        CurrentScene = SceneManager.GetActiveScene();
        
        // Single player is assumed when no mode has been saved.
        SingleMultiPref = PlayerPrefs.GetString(GamePrefs.Single_Multi_Pref, GameProperties.SinglePlayer);

        Application.targetFrameRate = AppTargetFrameRate;

        _mainCamACE = _mainCamera.GetComponent<AmplifyColorEffect>();
        
        // Must run before Find_RearViewCanvasGroup below, which searches this list.
        InitialRootGameObjectsList = RootGameObjectsList();

        // These static lists outlive the scene, so a reload skips the Resources scan. Sorting by
        // name keeps the indices stable between loads.
        if (LoadPlayerCars.PlayerCars == null)
        {
            LoadPlayerCars.PlayerCars = Resources.LoadAll("PlayerCarPrefabs", typeof(GameObject))
                .OrderBy(go => go.name).Cast<GameObject>().ToList();
        }

        if (LoadPlayerCars.ChangableWheels == null)
        {
            LoadPlayerCars.ChangableWheels = Resources.LoadAll("ChangableWheels", typeof(GameObject))
                .OrderBy(go => go.name).Cast<GameObject>().ToList();
        }
        
        mapCamera.enabled = false;
        // Hidden here and shown again after two seconds, but only in single player.
        _uiCanvasFields.SlowMotionButton.SetActive(false);
        Get_RearViewCanvasGroup();

        if (!RearViewCanvasGroup)
        {
            Find_RearViewCanvasGroup();
        }
        // Starts hidden. The update just below shows the mirror only if the saved flag, which
        // defaults to visible, is on and a player car exists.
        RearViewCanvasGroup.alpha = 0f;

        m_renderMirrorTex_Visible = PlayerPrefs.GetInt(GamePrefs.RenderMirrorVisiblePref, 1) == 1;
        Update_RearViewMirror_Rect();

        if (SingleMultiPref == GameProperties.SinglePlayer)
        {
            _uiCanvasFields.BackToCarSelect.SetActive(true);
            _uiCanvasFields.ReturnToLobby.SetActive(false);
            
            Invoke(nameof(SlowMotionButton_SetActive_True), 2f);
        }
        else
        {
            _uiCanvasFields.BackToCarSelect.SetActive(false);
            _uiCanvasFields.ReturnToLobby.SetActive(true);
        }
        
        if (_graphicsLevelDropdown)
        {
            // The listener ignores the value it receives and reads the dropdown's value again.
            _graphicsLevelDropdown.onValueChanged.AddListener(call: a =>
            {
                GetGraphicsLevelFromDropdown();
            });
        }        
        
        // The default of 0 selects high quality.
        GraphicsQualityLevel = PlayerPrefs.GetInt(GamePrefs.GraphicsQualityLevelPref, 0);
        
        if (_graphicsLevelDropdown)
        {
            // This assignment comes after the listener is registered, so it can fire the listener.
            // The listener applies the same level through SetGraphicsQuality.
            _graphicsLevelDropdown.value = GraphicsQualityLevel;
        }

        SetGraphicsQuality(GraphicsQualityLevel);
    }
    
    private void OnEnable()
    {
        // Each subscription is removed in OnDisable, so the static events never call into a
        // disabled manager.
        MCM_SpawnPlayerCar.OnPlayerCarUpdate += Update_RearViewMirror_Rect;
        MCM_SpawnPlayerCar.OnResetCarFromCustomizationMode += OnResetCarFromCustomizationMode;
        
        RCC_Customization.OptionsMenuModeUpdate += Update_RearViewMirror_Rect;
        RCC_Customization.CustomizationModeUpdate += Update_RearViewMirror_Rect;
    }

    private void OnDisable()
    {
        MapCamViewActive = false;
        
        MCM_SpawnPlayerCar.OnPlayerCarUpdate -= Update_RearViewMirror_Rect;
        MCM_SpawnPlayerCar.OnResetCarFromCustomizationMode -= OnResetCarFromCustomizationMode;
        
        RCC_Customization.OptionsMenuModeUpdate -= Update_RearViewMirror_Rect;
        RCC_Customization.CustomizationModeUpdate -= Update_RearViewMirror_Rect;
    }

    private void Start()
    {
        // Panel states are set a quarter second after Start, and audio is set to full volume after
        // one second.
        Invoke(nameof(ManageMenusOnStart), 0.25f);
        Invoke(nameof(UnmuteAudioListener), 1f);
    }

    private void ManageMenusOnStart()
    {
        _uiCanvasFields.CustomizationPanel.SetGameObjectAndCanvasGroupState(false, 1f, true, true);
        _uiCanvasFields.OptionsPanel.SetGameObjectAndCanvasGroupState(false, 1f, true, true);
    }

    /// <summary>
    /// Builds a new list on each call, holding only the roots of the active scene.
    /// </summary>
    public static List<GameObject> RootGameObjectsList()
    {
        List<GameObject> rootGsList = new List<GameObject>();

        rootGsList.AddRange(SceneManager.GetActiveScene().GetRootGameObjects());

        return rootGsList;
    }

    void UnmuteAudioListener()
    {
        AudioListener.volume = 1f;
    }
    
    public void RandomColor_CarBody()
    {
        CarBody_Color_R.value = Random.Range(0f, 1f);
        CarBody_Color_G.value = Random.Range(0f, 1f);
        CarBody_Color_B.value = Random.Range(0f, 1f);
    }

    public void RandomSpecularColor_CarBody()
    {
        // Specular channels are drawn from 0.4 to 0.8, a narrower range than the 0 to 1 used for
        // the colour sliders.
        CarBody_Specular_R.value = Random.Range(0.4f, 0.8f);
        CarBody_Specular_G.value = Random.Range(0.4f, 0.8f);
        CarBody_Specular_B.value = Random.Range(0.4f, 0.8f);
    }

    public void RandomFresnelColor_CarBody()
    {
        CarBody_Fresnel_R.value = Random.Range(0f, 1f);
        CarBody_Fresnel_G.value = Random.Range(0f, 1f);
        CarBody_Fresnel_B.value = Random.Range(0f, 1f);
    }

    public void RandomColor_Wheels()
    {
        Wheels_Color_R.value = Random.Range(0f, 1f);
        Wheels_Color_G.value = Random.Range(0f, 1f);
        Wheels_Color_B.value = Random.Range(0f, 1f);
    }

    public void RandomSpecularColor_Wheels()
    {
        Wheels_Specular_R.value = Random.Range(0.4f, 0.8f);
        Wheels_Specular_G.value = Random.Range(0.4f, 0.8f);
        Wheels_Specular_B.value = Random.Range(0.4f, 0.8f);
    }

    public void RandomGlowColor_Wheels()
    {
        Glow_Color_R.value = Random.Range(0f, 1f);
        Glow_Color_G.value = Random.Range(0f, 1f);
        Glow_Color_B.value = Random.Range(0f, 1f);
    }

    /// <summary>
    /// Applies the settings first, then records the level and saves it so Awake can restore it next
    /// time.
    /// </summary>
    public void SetGraphicsQuality(int level)
    {
        ApplyQualityChanges(level);
        GraphicsQualityLevel = level;
        PlayerPrefs.SetInt(GamePrefs.GraphicsQualityLevelPref, level);
    }

    private void GetGraphicsLevelFromDropdown()
    {
        SetGraphicsQuality(_graphicsLevelDropdown.value);
    }

    /// <summary>
    /// Flips between the two levels: 0 becomes 1 (low), and any other value becomes 0 (high). The
    /// first yield lets the message appear for one frame before the heavier change runs.
    /// </summary>
    private IEnumerator ChangeGraphicsQuality()
    {        
        _isChangingQuality = true;
        GameMessagesTxt.text = "Changing graphics quality...";
        yield return null;

        if (GraphicsQualityLevel == 0)
        {
            GraphicsQualityLevel = 1;
            // Setting the dropdown keeps it in step with the level. Doing so can also fire its
            // listener, which applies the same level.
            if (_graphicsLevelDropdown) _graphicsLevelDropdown.value = 1;
            SetGraphicsQuality(level: 1);
        }
        else
        {
            GraphicsQualityLevel = 0;
            if (_graphicsLevelDropdown) _graphicsLevelDropdown.value = 0;
            SetGraphicsQuality(level: 0);
        }

        yield return new WaitForSeconds(1f);
        
        ClearGameMessagesTxt();
    }

    /// <summary>
    /// Levels other than 0 and 1 match no case and leave every setting as it was.
    /// </summary>
    private void ApplyQualityChanges(int level)
    {        
        switch (level)
        {
            case 0: //High
                _mainCamACE.enabled = true;
                ChangeLUTTex.SetActive(true);
                Enable_ACE_HDR_ForRearViewCamera(true);

                Physics.defaultSolverIterations = 7;
                // A mipmap limit of 2 drops two mip levels, so a 2048-pixel texture is sampled at
                // 512 pixels on low quality.
                QualitySettings.globalTextureMipmapLimit = 0;
                // A higher LOD bias keeps detailed models out to longer distances. Low quality
                // uses 1.2 instead of 1.5.
                QualitySettings.lodBias = 1.5f;

                foreach (var go in lowerQualityDisableGos)
                {
                    go.SetActive(true);
                }
                break;
            
            case 1: // Low
                _mainCamACE.enabled = false;
                ChangeLUTTex.SetActive(false);
                Enable_ACE_HDR_ForRearViewCamera(false);

                Physics.defaultSolverIterations = 6;
                QualitySettings.globalTextureMipmapLimit = 2;
                QualitySettings.lodBias = 1.2f;

                foreach (var go in lowerQualityDisableGos)
                {
                    go.SetActive(false);
                }
                break;
        }
    }

    private void Enable_ACE_HDR_ForRearViewCamera(bool enable)
    {
        // The rear-view camera belongs to the spawned car, so there is nothing to change until a
        // car exists.
        if (!MCM_SpawnPlayerCar.PlayerCar) return;
        mcm_SpawnPlayerCar.RearViewCamera.GetComponent<AmplifyColorEffect>().enabled = enable;
    }

    private void ClearGameMessagesTxt()
    {
        GameMessagesTxt.text = string.Empty;
        _isChangingQuality = false;
    }
    
    /// <summary>
    /// Opening the options buttons first closes every customizer menu and the customization and
    /// options panels, and shows the dashboard. Pressing again only hides the buttons.
    /// </summary>
    public void Show_Hide_OptionsButtons()
    {
        if (!_uiCanvasFields.OptionsButtons.activeSelf)
        {
            rcc_CustomizerExample.CloseAllMenus();
            
            _uiCanvasFields.OptionsButtons.SetActive(true);
            _uiCanvasFields.CustomizationPanel.SetActive(false);
            
            _uiCanvasFields.DashboardPanel.SetActive(true);
            _uiCanvasFields.OptionsPanel.SetActive(false);
        }
        else if (_uiCanvasFields.OptionsButtons.activeSelf)
        {
            _uiCanvasFields.OptionsButtons.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the UI back into driving mode: every menu and panel is closed, and the dashboard and
    /// settings buttons are shown.
    /// </summary>
    private void OnResetCarFromCustomizationMode()
    {
        rcc_CustomizerExample.CloseAllMenus();
        _uiCanvasFields.CustomizationPanel.SetActive(false);
        _uiCanvasFields.OptionsPanel.SetActive(false);
        _uiCanvasFields.OptionsButtons.SetActive(false);
        _uiCanvasFields.DashboardPanel.SetActive(true);
        _uiCanvasFields.SettingsButtons.SetActive(true);
    }

    /// <summary>
    /// Flips the flag and saves it, so the choice survives restarts and map-view exits.
    /// </summary>
    public void ToggleRearMirror()
    {
        if (m_renderMirrorTex_Visible)
        {
            m_renderMirrorTex_Visible = false;
            PlayerPrefs.SetInt(GamePrefs.RenderMirrorVisiblePref, 0);
        }
        else if (!m_renderMirrorTex_Visible)
        {
            m_renderMirrorTex_Visible = true;
            PlayerPrefs.SetInt(GamePrefs.RenderMirrorVisiblePref, 1);
        }

        Update_RearViewMirror_Rect();
    }

    /// <summary>
    /// Entering map view swaps cameras, hides the main UI and driving buttons, and hides the mirror
    /// without changing the saved preference. Leaving map view restores the mirror from that saved
    /// preference.
    /// </summary>
    public void MapViewCamera()
    {
        if (!mapCamera.enabled)
        {
            mapCamera.enabled = true;
            MapCamViewActive = true;
            _mainCamera.enabled = false;
            UiRoot.SetActive(false);

            _uiCanvasFields.ChangeCameraButton.SetActive(false);
            _uiCanvasFields.RearMirrorButton.SetActive(false);
            _uiCanvasFields.GearSettingsButton.SetActive(false);
            _uiCanvasFields.EngineSoundsButton.SetActive(false);
            _uiCanvasFields.SlowMotionButton.SetActive(false);
            
            _uiCanvasFields.OptionsButtons.SetActive(false);
            
            m_renderMirrorTex_Visible = false;
        }
        else if (mapCamera.enabled)
        {
            mapCamera.enabled = false;
            MapCamViewActive = false;
            _mainCamera.enabled = true;
            UiRoot.SetActive(true);

            _uiCanvasFields.ChangeCameraButton.SetActive(true);
            _uiCanvasFields.RearMirrorButton.SetActive(true);
            _uiCanvasFields.GearSettingsButton.SetActive(true);
            _uiCanvasFields.EngineSoundsButton.SetActive(true);
            // The slow-motion button exists only in single player, matching Awake.
            if (SingleMultiPref == GameProperties.SinglePlayer)
            {
                _uiCanvasFields.SlowMotionButton.SetActive(true);
            }
            
            m_renderMirrorTex_Visible = PlayerPrefs.GetInt(GamePrefs.RenderMirrorVisiblePref, 1) == 1;
        }
        
        Update_RearViewMirror_Rect();
    }

    void Update()
    {
        // Each check uses GetKeyUp, so an action fires once, on the frame the key is released.
        if (Input.GetKeyUp(KeyCode.U))
        {
            RCC_Customization.SetUnits();
        }

        // Options
        if (Input.GetKeyUp(KeyCode.O) && !MapCamViewActive && !RCC_Customization.InCustomizeMode &&
            !RCC_Customization.InOptionsMenuMode)
        {
            Show_Hide_OptionsButtons();
        }

        // Graphics Quality
        if (Input.GetKeyUp(KeyCode.Q) && !_isChangingQuality)
        {
            StartCoroutine(ChangeGraphicsQuality());
        }

        // Map Camera
        if (Input.GetKeyUp(KeyCode.T) && !RCC_Customization.InCustomizeMode &&
            !RCC_Customization.InOptionsMenuMode)
        {
            MapViewCamera();
        }

        // Rear View
        if (Input.GetKeyUp(KeyCode.M) && !MapCamViewActive && !RCC_Customization.InCustomizeMode &&
            !RCC_Customization.InOptionsMenuMode)
        {
            ToggleRearMirror();
        }

        // Wipes every saved preference when F12 is released while right Control, right Shift and
        // right Alt are all held.
        if (Input.GetKey(KeyCode.RightControl) && Input.GetKey(KeyCode.RightShift) && Input.GetKey(KeyCode.RightAlt))
        {
            if (Input.GetKeyUp(KeyCode.F12))
            {
                PlayerPrefs.DeleteAll();
                Debug.Log("prefs cleared");
            }
        }
    }

    private static void Find_RearViewCanvasGroup()
    {            
        // If several roots have a RearViewCanvas, the last one found wins. If none do, the group
        // stays unset.
        foreach (var go in InitialRootGameObjectsList)
        {
            if (go.TryGetComponent(out RearViewCanvas rearViewCanvas))
            {
                RearViewCanvasGroup = rearViewCanvas.transform.Find("Rear View Group").GetComponent<CanvasGroup>();
            }
        }
    }
    
    private void Get_RearViewCanvasGroup()
    {
        RearViewCanvasGroup = _rearViewCanvasGroup;
    }
    
    /// <summary>
    /// Static so that event handlers and the property setter can call it. The mirror shows only
    /// when the flag is on and a player car exists, so with no car it stays hidden even if the flag
    /// is on.
    /// </summary>
    public static void Update_RearViewMirror_Rect()
    {
        if (!RearViewCanvasGroup)
        {
            Find_RearViewCanvasGroup();
        }

        if (m_renderMirrorTex_Visible && MCM_SpawnPlayerCar.PlayerCar)
        {
            RearViewCanvasGroup.alpha = 1f;
            OnMirrorTexVisibilityChange?.Invoke(true);
        }
        else
        {
            RearViewCanvasGroup.alpha = 0f;
            OnMirrorTexVisibilityChange?.Invoke(false);
        }
    }

    private void SlowMotionButton_SetActive_True()
    {
        _uiCanvasFields.SlowMotionButton.SetActive(true);
    }

    /// <summary>
    /// This is the same key combination Update checks. It acts only when called on the frame F12 is
    /// released.
    /// </summary>
    public static void PlayerPrefsDeleteAll()
    {
        if (Input.GetKey(KeyCode.RightControl) && Input.GetKey(KeyCode.RightShift) && Input.GetKey(KeyCode.RightAlt))
        {
            if (Input.GetKeyUp(KeyCode.F12))
            {
                PlayerPrefs.DeleteAll();
                Debug.Log("prefs cleared...");
            }
        }
    }
}
