/*
 * Loads single-player map scenes and checks what their manager components do: car spawning and
 * respawning, key shortcuts, graphics quality levels, the rear mirror, the map view, engine
 * sounds, random colours, the map name and next-map loading. Tests mostly drive the game with
 * runner commands (key, select, call, wait, frames). They read back objects, CanvasGroup alphas,
 * saved prefs and printed UI text. Timing matters throughout, because spawning, messages and key
 * cooldowns are checked by waiting set times, so a changed delay in the game shows up as a failure
 * here.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapSceneTests : GameTest
{
    /// <summary>
    /// Reads the static spawned car on each access, so after a respawn it returns the new object.
    /// Unity's bool conversion lets Assert.False(Car) pass both before spawning and after the car
    /// is destroyed.
    /// </summary>
    static GameObject Car => MCM_SpawnPlayerCar.PlayerCar;
    /// <summary>
    /// Alpha of the named CanvasGroup; 1 means the group is shown and 0 hidden, as with the rear
    /// view group.
    /// </summary>
    static float Alpha(string name) => Find<CanvasGroup>(name).alpha;

    [Fact]
    public void StartingAMapLoadsThePrefabsAndSetsUpTheSinglePlayerScene()
    {
        // Volume is zeroed first to show the scene raises it back to 1 within about 1.3 s. Quality
        // pref 1 turns grass off and sets the mipmap limit to 2 from the start.
        AudioListener.volume = 0;
        Run("pref GraphicsQualityLevelPref 1", "scene SRP3M_scene2Game");
        Assert.Equal(new[] { "Car_01", "Car_02" }, LoadPlayerCars.PlayerCars.Select(c => c.name));
        Assert.Single(LoadPlayerCars.ChangableWheels);
        Assert.True(Find("BackToCarSelect").activeSelf);
        Assert.False(Find("ReturnToLobby").activeSelf);
        Assert.False(Find("SlowMotionButton").activeSelf);
        Assert.Equal(0, Alpha("Rear View Group"));
        Assert.False(Find("Detail Grass").activeSelf);
        Assert.Equal(2, QualitySettings.globalTextureMipmapLimit);

        // A customization panel switched on by hand is closed again within 0.3 s and the rear view
        // shown. The slow-motion button appears only after about 2.3 s.
        Find("CustomizationPanel").SetActive(true);
        Run("wait 0.3");
        Assert.False(Find("CustomizationPanel").activeSelf);
        Assert.Equal(1, Alpha("Rear View Group"));
        Run("wait 1");
        Assert.Equal(1, AudioListener.volume);
        Run("wait 1");
        Assert.True(Find("SlowMotionButton").activeSelf);
    }

    [Fact]
    public void CarPrefabsAreLoadedOnceForEveryMap()
    {
        // Loading a second map returns the very same array instance, so the car prefabs are loaded
        // once and kept.
        Run("scene SRP3M_scene1Game");
        var cars = LoadPlayerCars.PlayerCars;
        Run("scene SRP3M_scene2Game");
        Assert.Same(cars, LoadPlayerCars.PlayerCars);
    }

    [Fact]
    public void TheSelectedCarSpawnsAfterAFifthOfASecondBetweenTheStartPoints()
    {
        // Car pref 1 selects Car_02. Nothing exists at 0.1 s and the car does by 0.25 s, so the
        // spawn delay falls between them. The car appears in x 0..3 and z -4..0 at height 0.5,
        // with the camera, dashboard and controls wired to it.
        Run("pref Selected_Car_Pref 1", "scene SRP3M_scene1Game", "wait 0.1");
        Assert.False(Car);
        Run("wait 0.15");
        Assert.Equal("Car_02(Clone)", Car.name);
        Assert.Equal("Player", Car.tag);
        var p = Car.transform.position;
        Assert.InRange(p.x, 0, 3);
        Assert.InRange(p.z, -4, 0);
        Assert.Equal(0.5f, p.y);
        var controller = Car.GetComponent<RCC_CarControllerV3>();
        Assert.True(controller.canControl);
        Assert.Same(controller, Find<RCC_Camera>("RCC Camera").PlayerCar);
        Assert.Same(controller, Find<RCC_DashboardInputs>("Dashboard").rcc_CarControllerV3);
        Assert.Equal(1, Alpha("Repair Button"));
        Assert.True(Car.transform.Find("Rear View Camera").GetComponent<AmplifyColorEffect>().enabled);
    }

    [Fact]
    public void RMovesTheCarUpByItsUpVectorAtMostOnceASecondAndBSendsItBackToTheStart()
    {
        Run("scene SRP3M_scene1Game", "wait 1.5");
        var before = Car.transform.position;
        // R lifts the car 0.2 along its up vector. A second press within the same second must not
        // replace the car. A second later, B sends it back to the start area from wherever it is.
        Run("key R", "frames 3");
        Assert.Equal(before.y + 0.2f, Car.transform.position.y, 3);
        var moved = Car;
        Run("key R", "frames 3");
        Assert.Same(moved, Car);

        Run("wait 1", "move Player 20 5 20", "key B", "frames 3");
        Assert.InRange(Car.transform.position.x, 0, 3);
    }

    [Fact]
    public void AFlippedCarComesBackUprightHalfAUnitLower()
    {
        // Turned 180 degrees about z, the car is upside down. R rights it to up.y 1, keeps its 90
        // degree heading and sets it 0.5 lower than before.
        Run("scene SRP3M_scene1Game", "wait 1.5", "turn Player 0 90 180");
        var before = Car.transform.position;
        Run("key R", "frames 3");
        Assert.Equal(before.y - 0.5f, Car.transform.position.y, 3);
        Assert.Equal(1f, Car.transform.up.y, 3);
        Assert.Equal(90f, Car.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void ResettingInCustomizeModeClosesTheCustomizerFirst()
    {
        Run("scene SRP3M_scene1Game", "wait 1.5");
        // Customize mode and the option buttons are switched on directly; R must turn both off
        // before the reset.
        RCC_Customization.SetCustomizationMode(true);
        Find("OptionsButtons").SetActive(true);
        Run("key R", "frames 3");
        Assert.False(RCC_Customization.InCustomizeMode);
        Assert.False(Find("OptionsButtons").activeSelf);
    }

    [Fact]
    public void LeavingForTheShowroomLoadsIt()
    {
        // Six frames after the call, CarShowroom is active and the spawned car is gone.
        Run("scene SRP3M_scene1Game", "wait 0.5", "call MCM_SpawnPlayerCar Call_LoadLevel_CarShowroom", "frames 6");
        Assert.Equal("CarShowroom", Host.ActiveSceneName);
        Assert.False(Car);
    }

    [Theory]
    [InlineData(0, RCC_Settings.BehaviorType.Racing)]
    [InlineData(1, RCC_Settings.BehaviorType.Drift)]
    [InlineData(2, RCC_Settings.BehaviorType.SemiArcade)]
    public void TheChosenBehaviourIsSavedAndAppliedWithARespawn(int index, RCC_Settings.BehaviorType type)
    {
        // Selecting 3 first makes the second selection a real change. The index is saved, and
        // InitBehavior applies the matching type and respawns the car as a new object.
        Run("scene SRP3M_scene1Game", "wait 1.5", "select Behavior Dropdown 3", "select Behavior Dropdown " + index);
        Assert.Contains($"CarBehaviorTypePref = {index}", Run("prefs"));
        var car = Car;
        Run("call MCM_SpawnPlayerCar InitBehavior", "frames 3");
        Assert.Equal(type, RCC_Settings.Instance.behaviorType);
        Assert.NotSame(car, Car);
    }

    [Fact]
    public void ABehaviourIndexWithNoCaseChangesNothing()
    {
        // Index 4 matches no case, so the behaviour stays Simulator.
        Run("scene SRP3M_scene1Game", "wait 1.5", "select Behavior Dropdown 4", "call MCM_SpawnPlayerCar InitBehavior", "frames 3");
        Assert.Equal(RCC_Settings.BehaviorType.Simulator, RCC_Settings.Instance.behaviorType);
    }

    [Fact]
    public void QSwitchesToLowQualityWithAMessageForAboutASecond()
    {
        // Q switches to level 1 and shows a message. Level 1 turns off the grass, the LUT changer
        // and both colour effects, and sets solver iterations to 6, the mipmap limit to 2 and LOD
        // bias to 1.2; the dropdown shows 1.
        Run("scene SRP3M_scene1Game", "wait 0.5", "key Q", "frames 2");
        Assert.Contains("Game Messages: Changing graphics quality...", Run("print"));
        Assert.Contains("GraphicsQualityLevelPref = 1", Run("prefs"));
        Assert.False(Find("Detail Grass").activeSelf);
        Assert.False(Find("Change LUT Tex").activeSelf);
        Assert.False(Find<AmplifyColorEffect>("Main Camera").enabled);
        Assert.False(Car.transform.Find("Rear View Camera").GetComponent<AmplifyColorEffect>().enabled);
        Assert.Equal((6, 2, 1.2f), (Physics.defaultSolverIterations, QualitySettings.globalTextureMipmapLimit, QualitySettings.lodBias));
        Assert.Equal(1, Find<Dropdown>("Graphics Dropdown").value);
        // A second Q while the message is up is ignored, so the level stays 1.
        Run("key Q", "frames 2");
        Assert.Equal(1, GameManager.GraphicsQualityLevel);

        Run("wait 1");
        Assert.DoesNotContain("Game Messages", Run("print"));
        // Choosing level 0 restores the grass, 7 solver iterations, mipmap limit 0 and LOD bias
        // 1.5.
        Run("select Graphics Dropdown 0");
        Assert.True(Find("Detail Grass").activeSelf);
        Assert.Equal((7, 0, 1.5f), (Physics.defaultSolverIterations, QualitySettings.globalTextureMipmapLimit, QualitySettings.lodBias));
    }

    [Fact]
    public void QWorksWithoutTheOptionalGraphicsDropdown()
    {
        Run("scene SRP3M_scene1Game", "wait 0.5");
        // The private dropdown field is cleared, so Q must work without it. After 1.1 s a second Q
        // switches back to level 0.
        SetField(Find<GameManager>("Game Manager"), "_graphicsLevelDropdown", null);
        Run("key Q", "frames 2");
        Assert.False(Find("Detail Grass").activeSelf);
        Run("wait 1.1", "key Q", "frames 2");
        Assert.Equal(0, GameManager.GraphicsQualityLevel);
    }

    [Fact]
    public void AnotherQualityLevelIsStoredButAppliesNothing()
    {
        // Level 2 is saved, but the grass stays on, so this level applies none of the settings
        // tested for 0 and 1.
        Run("scene SRP3M_scene1Game", "select Graphics Dropdown 2");
        Assert.Equal(2, GameManager.GraphicsQualityLevel);
        Assert.Contains("GraphicsQualityLevelPref = 2", Run("prefs"));
        Assert.True(Find("Detail Grass").activeSelf);
    }

    /// <summary>
    /// Records GL.invertCulling while its camera renders, because outside rendering only the
    /// restored value can be read.
    /// </summary>
    class CullingProbe : MonoBehaviour
    {
        public bool invertedWhileRendering;
        void OnPreRender() => invertedWhileRendering = GL.invertCulling;
    }

    [Fact]
    public void MTogglesTheMirrorAndItsCameraAndSavesIt()
    {
        Run("scene SRP3M_scene1Game", "wait 0.5");
        var rear = Car.transform.Find("Rear View Camera");
        // A negative [0, 0] in the projection mirrors the rear image horizontally, which reverses
        // triangle winding. Culling is therefore inverted while this camera renders and is back to
        // normal afterwards.
        var probe = rear.gameObject.AddComponent<CullingProbe>();
        Run("frames 1");
        Assert.True(probe.invertedWhileRendering);
        Assert.False(GL.invertCulling);
        Assert.True(rear.GetComponent<Camera>().projectionMatrix[0, 0] < 0);

        // M hides the mirror group, disables its camera and saves 0; a second M brings both back.
        Run("key M");
        Assert.Equal(0, Alpha("Rear View Group"));
        Assert.False(rear.GetComponent<Camera>().enabled);
        Assert.Contains("RenderMirrorVisiblePref = 0", Run("prefs"));
        Run("key M");
        Assert.Equal(1, Alpha("Rear View Group"));
        Assert.True(rear.GetComponent<Camera>().enabled);
    }

    [Fact]
    public void TSwitchesToTheMapViewAndBackWithTheMirrorFromItsPref()
    {
        // After 2.5 s, T switches to the map camera and hides the UI, mirror and buttons. M in map
        // view saves nothing. T again restores the main view, and the mirror shows because its
        // pref was never set to 0.
        Run("scene SRP3M_scene1Game", "wait 2.5", "key T");
        Assert.True(Find<Camera>("Map Camera").enabled);
        Assert.False(Find<Camera>("Main Camera").enabled);
        Assert.False(Find("UI Root").activeSelf);
        Assert.False(Find("RearMirrorButton").activeSelf);
        Assert.False(Find("SlowMotionButton").activeSelf);
        Assert.Equal(0, Alpha("Rear View Group"));
        Run("key M");
        Assert.DoesNotContain("RenderMirrorVisiblePref", Run("prefs"));

        Run("key T");
        Assert.True(Find<Camera>("Main Camera").enabled);
        Assert.True(Find("UI Root").activeSelf);
        Assert.True(Find("SlowMotionButton").activeSelf);
        Assert.Equal(1, Alpha("Rear View Group"));
    }

    [Fact]
    public void OShowsAndHidesTheOptionButtonsButNotInMapView()
    {
        // O toggles the option buttons, with the dashboard shown, but does nothing in map view. U
        // sets speed units to MPH.
        Run("scene SRP3M_scene1Game", "wait 0.5", "key O");
        Assert.True(Find("OptionsButtons").activeSelf);
        Assert.True(Find("DashboardPanel").activeSelf);
        Run("key O");
        Assert.False(Find("OptionsButtons").activeSelf);

        Run("key T", "key O");
        Assert.False(Find("OptionsButtons").activeSelf);
        Run("key U");
        Assert.Equal(RCC_Settings.Units.MPH, RCC_Settings.Instance.units);
    }

    [Fact]
    public void RandomColoursStayInTheirRanges()
    {
        Run("scene SRP3M_scene1Game");
        // Every slider must end up in range: 0.4 to 0.8 for specular sliders and 0 to 1 for the
        // others.
        foreach (var call in new[] { "RandomColor_CarBody", "RandomSpecularColor_CarBody", "RandomFresnelColor_CarBody", "RandomColor_Wheels", "RandomSpecularColor_Wheels", "RandomGlowColor_Wheels" })
            Run("call GameManager " + call);
        foreach (var slider in Host.SceneObjects().Select(g => g.GetComponent<Slider>()).Where(s => s != null))
        {
            bool specular = slider.name.Contains("Specular");
            Assert.InRange(slider.value, specular ? 0.4f : 0f, specular ? 0.8f : 1f);
            Assert.NotEqual(0f, slider.value);
        }
    }

    [Fact]
    public void ReleasingF12WithTheRightModifiersClearsThePrefs()
    {
        // Right Ctrl and Shift alone leave the prefs untouched; adding Right Alt clears them all.
        Run("scene SRP3M_scene1Game", "key F12 RightControl RightShift");
        Assert.NotEmpty(Host.Prefs);
        Run("key F12 RightControl RightShift RightAlt");
        Assert.Empty(Host.Prefs);
    }

    [Fact]
    public void JShowsTheEngineForSixSecondsAndAgainSwitchesToTheNext()
    {
        // The first J only shows the current engine. J again within six seconds moves to i4
        // German, saves 4, sets the dropdown and activates only that child under Engine Sounds.
        // Once the message clears, J only shows the engine again.
        Run("scene SRP3M_scene1Game", "wait 0.5", "key J");
        Assert.Contains("Game Messages: V12 British", Run("print"));
        Run("key J", "frames 15");
        Assert.Contains("Game Messages: i4 German", Run("print"));
        Assert.Contains("EngineSoundsPref = 4", Run("prefs"));
        Assert.Equal(4, Find<Dropdown>("Engine Sound Dropdown").value);
        Assert.True(Car.transform.Find("Engine Sounds").Find("i4 German").gameObject.activeSelf);
        Assert.False(Car.transform.Find("Engine Sounds").Find("V12 British").gameObject.activeSelf);
        Run("wait 6.1");
        Assert.DoesNotContain("Game Messages", Run("print"));
        Run("key J");
        Assert.Contains("Game Messages: i4 German", Run("print"));
    }

    [Fact]
    public void EngineSoundsWrapAfterTheLast()
    {
        // Starting from pref 6, the second press passes the last sound and wraps to i6 German 02.
        Run("pref EngineSoundsPref 6", "scene SRP3M_scene1Game", "wait 0.5", "key J", "key J", "frames 15");
        Assert.Contains("Game Messages: i6 German 02", Run("print"));
    }

    [Fact]
    public void MapNameShowsTheNumberOfTheActiveMap()
    {
        // The map number comes from the digits at the end of the scene name, 12 or 3. A
        // CarShowroom object whose scene name ends in a letter logs the error.
        Assert.Contains("Map Name: Map 12", Run("scene SRP3M_scene12Game", "print"));
        Assert.Contains("Map Name: Map 3", Run("scene SRP3M_scene3Game", "print"));
        Run("scene CarShowroom");
        new GameObject("Map Name", typeof(TMP_Text), typeof(MapNameText));
        Assert.Contains("Last char is not an integer.", Run());
    }

    [Theory]
    [InlineData("SRP3M_scene1Game", "SRP3M_scene2Game")]
    [InlineData("SRP3M_scene12Game", "SRP3M_scene1Game")]
    public void NextMapLoadsTheFollowingMapAndWrapsAfterTheLast(string from, string to)
    {
        // The next map shows its loading progress, then loads the next number; from 12 it wraps to
        // 1.
        Assert.Contains("Loading: ", Run("scene " + from, "call LoadNextMap Call_Load_NextLevel_SinglePlayer", "frames 4", "print"));
        Run("wait 1");
        Assert.Equal(to, Host.ActiveSceneName);
    }

    [Fact]
    public void NextMapFromASceneWithNoNumberLoadsTheFirstMap()
    {
        Run("scene CarShowroom");
        // With no number in the scene name, the loader falls back to map 1. debugTxt is set before
        // the call so the loader has a text to write its progress to.
        var next = new GameObject("Next", typeof(LoadNextMap)).GetComponent<LoadNextMap>();
        SetField(next, "debugTxt", new GameObject("Debug", typeof(TMP_Text)).GetComponent<TMP_Text>());
        next.Call_Load_NextLevel_SinglePlayer();
        Run("wait 1");
        Assert.Equal("SRP3M_scene1Game", Host.ActiveSceneName);
    }

    [Fact]
    public void TheEditingCarIsHiddenInSinglePlayer()
    {
        // In single player the editing car is hidden.
        Run("scene SRP3M_scene1Game");
        Assert.False(Find("Car To Edit").activeSelf);
    }
}
