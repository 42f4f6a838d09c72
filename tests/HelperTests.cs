/*
 * Exercises the scene helper components through the GameTest runner. Each test loads a scene with
 * a list of Run commands, changes objects directly or with more commands, then checks object state
 * or the log text that Run returns. The checks cover the projector shadow's distance cutoff, map
 * icons turning toward a tagged map camera, the minimap following the last Player root, the
 * mirrored reflection probe, the event system checker, the alpha click mask, per-layer cull
 * distances, the renderer bounds key combination and terrain texture sampling. Some tests read
 * static game state, such as MCM_SpawnPlayerCar.PlayerCar, that earlier Run steps set up.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class HelperTests : GameTest
{
    /// <summary>
    /// Compares vectors within a distance of 0.001, because rotated directions such as
    /// camera.rotation * Vector3.back carry float rounding that an exact Assert.Equal would reject.
    /// On failure the message shows both vectors.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");

    [Fact]
    public void TheProjectorShadowIsOnWithinItsDistanceFromTheCameraAndOffBeyond()
    {
        // The camera at z -150 still leaves the shadow on, and at -150.1 it is off, so the cutoff
        // at 150 is inclusive. Ten frames give the toggling update time to run after each move.
        Run("scene SRP3M_scene1Game", "move Main Camera 0 0 -150", "frames 10");
        Assert.True(Find("Projector Shadow").activeSelf);
        Run("move Main Camera 0 0 -150.1", "frames 10");
        Assert.False(Find("Projector Shadow").activeSelf);
    }

    [Fact]
    public void MapIconsFaceTheMapCameraOnceOneExists()
    {
        Run("scene SRP3M_scene1Game");
        // With the tag removed, a lookup by tag cannot find the map camera, so for that second the
        // icon keeps its untouched forward of Vector3.forward even though the camera has been
        // turned.
        Find("Map Camera").tag = "Untagged";
        Run("turn Map Camera 90 30 0", "wait 1");
        var icon = Find("Map Icon").transform;
        Assert.Equal(Vector3.forward, icon.forward);

        // Restoring the tag lets the icon find the camera again; the 0.6 s wait allows for the
        // icon picking the camera up only after a delay.
        Find("Map Camera").tag = "MapCamera";
        Run("wait 0.6");
        var camera = Find("Map Camera").transform;
        // By default the icon's forward is the camera's back and its up is the camera's up, so the
        // icon faces back toward the camera.
        AssertNear(camera.rotation * Vector3.back, icon.forward);
        AssertNear(camera.rotation * Vector3.up, icon.up);
        // reverseFace flips the icon's forward to the camera's own forward, and axis picks which
        // camera-relative direction becomes the icon's up. Once the camera is known, one frame is
        // enough to apply both.
        icon.GetComponent<CameraFacingMap>().reverseFace = true;
        icon.GetComponent<CameraFacingMap>().axis = CameraFacingMap.Axis.down;
        Run("frames 1");
        AssertNear(camera.forward, icon.forward);
        AssertNear(camera.rotation * Vector3.down, icon.up);
    }

    [Fact]
    public void EachFacingAxisGivesItsDirection()
    {
        var facing = new GameObject("Icon", typeof(CameraFacingMap)).GetComponent<CameraFacingMap>();
        var axes = new[] { CameraFacingMap.Axis.up, CameraFacingMap.Axis.down, CameraFacingMap.Axis.left, CameraFacingMap.Axis.right, CameraFacingMap.Axis.forward, CameraFacingMap.Axis.back };
        var expected = new[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
        // GetAxis maps each enum value to the unit vector of the same name; passing it as a method
        // group to Select checks all six cases, in order, with one assertion.
        Assert.Equal(expected, axes.Select(facing.GetAxis));
    }

    [Fact]
    public void TheMinimapFollowsThePlayerCarAtHeightAHundred()
    {
        // The half-second wait lets the player car spawn before it is moved. The minimap camera
        // copies the Player's x, z and yaw, but holds y at 100.
        Run("scene SRP3M_scene1Game", "wait 0.5", "move Player 12 3 -7", "turn Player 0 40 0", "frames 1");
        var minimap = Find("Minimap Camera").transform;
        AssertNear(new Vector3(12, 100, -7), minimap.position);
        Assert.Equal(40f, minimap.eulerAngles.y, 2);
    }

    [Fact]
    public void OfSeveralPlayerRootsTheLastIsFollowed()
    {
        Run("scene SRP3M_scene1Game");
        // Two more Player-tagged roots are added after load. The camera ending at x 5 shows that
        // the last one is followed, and the 0.15 s wait covers a delayed search for the target.
        new GameObject("First") { tag = "Player" };
        new GameObject("Last") { tag = "Player" }.transform.position = new Vector3(5, 0, 5);
        Run("wait 0.15");
        Assert.Equal(5f, Find("Minimap Camera").transform.position.x);
    }

    [Fact]
    public void TheProbeMirrorsTheCharacterAcrossThePlane()
    {
        // After the plane is moved and turned, the probe must sit at the camera's point with x
        // negated: (4, 2, 3) becomes (-4, 2, 3).
        Run("scene SRP3M_scene1Game", "move Probe Plane 0 1 0", "turn Probe Plane 0 90 0", "move Main Camera 4 2 3", "frames 1");
        AssertNear(new Vector3(-4, 2, 3), Find("Reflection Probe").transform.position);
    }

    [Fact]
    public void AnEventSystemIsAddedOnceWhenTheSceneHasNone()
    {
        Run("scene Lobby");
        // The checker must create exactly one event system, carrying a StandaloneInputModule;
        // Assert.Single fails on zero or on two.
        new GameObject("Checker", typeof(EventSystemChecker));
        Assert.NotNull(Assert.Single(Host.SceneObjects(), g => g.GetComponent<EventSystem>() != null).GetComponent<StandaloneInputModule>());
    }

    [Fact]
    public void AClickCountsOnlyWhereTheSpriteIsOpaque()
    {
        // Screen point 1210, 650 hits an opaque part of the button sprite and 1240, 650 a
        // transparent part. The log is matched for the two results in that order, with carriage
        // returns stripped so the match holds on either line ending.
        var log = Run("scene SRP3M_scene1Game", "clickmask 1210 650", "clickmask 1240 650");
        Assert.Contains("click counts\n> clickmask 1240 650\nclick passes through", log.Replace("\r", ""));
        // These two errors come from a second button whose texture is not readable; the mask
        // reports this during load.
        Assert.Contains("[error] Texture 'Locked Button Sprite' is not readable", log);
        Assert.Contains("[error] This script need an Image with a readbale Texture2D to work.", log);
    }

    [Fact]
    public void TheAlphaMustBeOverATenth()
    {
        Run("scene SRP3M_scene1Game");
        var texture = Find<Image>("Map Button").sprite.texture;
        var mask = Find<AlphaButtonClickMask>("Map Button");
        // Alpha 0.1 is rejected and 0.11 accepted, so the test needs alpha strictly above a tenth.
        // Each round rewrites the texture's 4x4 corner, on the premise that point 1230, 670
        // samples a pixel in that corner.
        foreach (var (alpha, counts) in new[] { (0.1f, false), (0.11f, true) })
        {
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    texture.SetPixel(x, y, new Color(1, 1, 1, alpha));
            Assert.Equal(counts, mask.IsRaycastLocationValid(new Vector2(1230, 670), null));
        }
    }

    [Fact]
    public void AButtonWithNoTextureLogsTheError()
    {
        Run("scene CarShowroom");
        var button = new GameObject("Button", typeof(RectTransform), typeof(Image));
        // A sprite built on a null texture leaves the mask with no Texture2D to read, so it logs
        // its error on the next frame.
        button.GetComponent<Image>().sprite = Sprite.Create(null, new Rect(0, 0, 4, 4), Vector2.zero);
        button.AddComponent<AlphaButtonClickMask>();
        Assert.Contains("need an Image with a readbale Texture2D", Run("frames 1"));
    }

    [Fact]
    public void LayerCullDistancesAreSetSphericalAndReset()
    {
        Run("scene SRP3M_scene1Game", "wait 0.5");
        var main = Find<Camera>("Main Camera");
        var rear = MCM_SpawnPlayerCar.PlayerCar.transform.Find("Rear View Camera").GetComponent<Camera>();
        // layerCullDistances holds one entry per layer, and an entry of 0 means that layer uses
        // the far clip plane. Layer 8 is cut at 2500 on the main camera and 1500 on the rear one.
        Assert.Equal((2500f, 1500f), (main.layerCullDistances[8], rear.layerCullDistances[8]));
        Assert.Equal(13, rear.layerCullDistances.Count(d => d > 0));
        Assert.True(main.layerCullSpherical && rear.layerCullSpherical);

        // The main camera's reset is run by name through the runner, while the rear one is called
        // directly because it lives on the spawned car. Afterwards every layer entry on both
        // cameras must be 0.
        Run("call MainCam_LayerCullDistance ResetDistances");
        rear.GetComponent<Rear_LayerCullDistance>().ResetDistances();
        Assert.All(main.layerCullDistances.Concat(rear.layerCullDistances), d => Assert.Equal(0f, d));
    }

    [Fact]
    public void RendererBoundsAreLoggedOnLeftCtrlShiftE()
    {
        Run("scene SRP3M_scene1Game", "wait 0.5", "move Player 10 0 20", "turn Player 0 90 0");
        // Ctrl with E logs nothing; Shift must be held as well.
        Assert.DoesNotContain("Renderer", Run("key E LeftControl"));
        var log = Run("key E LeftControl LeftShift");
        // The car at (10, 0, 20), turned 90 degrees, gives an axis-aligned box 4.4 by 1.4 by 1.8
        // centred at y 0.7. The minimum is the centre minus half the size: 10 - 2.2 = 7.8, 0.7 -
        // 0.7 = 0 and 20 - 0.9 = 19.1. The maximum is 12.2, 1.4 and 20.9.
        Assert.Contains("Renderer Center : (10.00, 0.70, 20.00)", log);
        Assert.Contains("Renderer Size : (4.40, 1.40, 1.80)", log);
        Assert.Contains("Renderer bound Minimum : (7.80, 0.00, 19.10)", log);
        Assert.Contains("Renderer bound Maximum : (12.20, 1.40, 20.90)", log);
    }

    [Fact]
    public void TheTerrainGivesTheMixAndMainTextureOfTheCellUnderAPoint()
    {
        // Before any scene is loaded there is no terrain, so the command says so and
        // GetMainTexture falls back to 0.
        Assert.Contains("no terrain", Run("terrain 0 0"));
        Assert.Equal(0, TerrainSurface.GetMainTexture(Vector3.zero));
        // Points at x -0.1 and x 0 read different cells, weighted 0.8/0.2 and 0.3/0.7, and the
        // main texture is the index of the larger weight. The point 500, 500 gives the same result
        // as 0, 0.
        Assert.Contains("mix 0.8, 0.2; main texture 0", Run("scene SRP3M_scene1Game", "terrain -0.1 0"));
        Assert.Contains("mix 0.3, 0.7; main texture 1", Run("terrain 0 0"));
        Assert.Contains("mix 0.3, 0.7; main texture 1", Run("terrain 500 500"));
    }

    [Fact]
    public void ATieKeepsTheLowerTexture()
    {
        Run("scene SRP3M_scene1Game");
        // Alphamap cell (3, 0) gets an even 0.5/0.5 split; the point (499, 0, -499) reads that
        // cell, and the tie resolves to index 0.
        Find<Terrain>("Terrain").terrainData.SetAlphamaps(3, 0, new float[,,] { { { 0.5f, 0.5f } } });
        Assert.Equal(0, TerrainSurface.GetMainTexture(new Vector3(499, 0, -499)));
    }
}
