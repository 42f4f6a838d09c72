/// <summary>
/// The PlayerPrefs keys, each valued as its own name.
/// </summary>
public static class GamePrefs
{
    public const string Single_Multi_Pref = "Single_Multi_Pref";
    public const string RenderMirrorVisiblePref = "RenderMirrorVisiblePref";
    public const string GraphicsQualityLevelPref = "GraphicsQualityLevelPref";
    public const string Selected_Map_Pref = "Selected_Map_Pref";
    public const string Selected_Car_Pref = "Selected_Car_Pref";
    public const string CarBehaviorTypePref = "CarBehaviorTypePref";
    public const string EngineSoundsPref = "EngineSoundsPref";
}
