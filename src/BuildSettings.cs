/// <summary>
/// Lazily created single instance exposing a build type that the private constructor sets to
/// "release" and nothing outside can change.
/// </summary>
public class BuildSettings
{
    private static BuildSettings _instance;

    public static BuildSettings Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BuildSettings();
            }
            return _instance;
        }
    }

    public string BuildType { get; private set; }

    private BuildSettings()
    {
        BuildType = "release";
    }
}
