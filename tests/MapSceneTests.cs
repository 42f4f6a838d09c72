using TMPro;
using UnityEngine;
using Xunit;

public class MapNameAndNextMapTests : GameTest
{
    [Fact]
    public void MapNameShowsTheNumberOfTheActiveMap()
    {
        Assert.Contains("Map Name: Map 12", Run("scene SRP3M_scene12Game", "print"));
        Assert.Contains("Map Name: Map 3", Run("scene SRP3M_scene3Game", "print"));

        Run("scene CarShowroom");
        var text = new GameObject("Map Name", typeof(TMP_Text), typeof(MapNameText)).GetComponent<TMP_Text>();
        Assert.Equal("", text.text);
    }

    [Theory]
    [InlineData("SRP3M_scene1Game", "SRP3M_scene2Game")]
    [InlineData("SRP3M_scene12Game", "SRP3M_scene1Game")]
    public void NextMapLoadsTheFollowingMapAndWrapsAfterTheLast(string from, string to)
    {
        string shown = Run("scene " + from, "call LoadNextMap Call_Load_NextLevel_SinglePlayer", "frames 4", "print");
        Assert.Contains("Loading: ", shown);
        Run("wait 1");
        Assert.Equal(to, Host.ActiveSceneName);
    }

    [Fact]
    public void NextMapFromASceneWithNoNumberLoadsTheFirstMap()
    {
        Run("scene CarShowroom");
        var next = new GameObject("Next", typeof(LoadNextMap)).GetComponent<LoadNextMap>();
        next.GetType().GetField("debugTxt", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(next, new GameObject("Debug", typeof(TMP_Text)).GetComponent<TMP_Text>());
        next.Call_Load_NextLevel_SinglePlayer();
        Run("wait 1");
        Assert.Equal("SRP3M_scene1Game", Host.ActiveSceneName);
    }
}
