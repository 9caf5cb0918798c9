// Stand-in for the Unity engine (UnityEngine): Application, Screen and SystemInfo (a desktop player).
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Russian = 30,
        Spanish = 34
    }

    public static class Application
    {
        static RuntimePlatform runtimePlatform = RuntimePlatform.LinuxPlayer;
        static SystemLanguage language = SystemLanguage.English;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return runtimePlatform; }
            set { runtimePlatform = value; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return language; }
            set { language = value; }
        }

        public static string persistentDataPath
        {
            get { return EngineHost.PersistentDataPath; }
        }

        public static string loadedLevelName { get; internal set; } = "";

        // Kept only: frames run at the host's pace.
        public static int targetFrameRate { get; set; } = -1;

        public static void LoadLevel(string name)
        {
            EngineHost.RequestLoad(name, false);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return EngineHost.RequestLoad(levelName, false);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return EngineHost.RequestLoad(levelName, true);
        }

        public static void OpenURL(string url)
        {
            // This only logs the address, whereas Unity opens it in the system's browser.
            Debug.Log("OpenURL " + url);
        }

        public static void Quit()
        {
            if (EngineHost.QuitRequested)
            {
                return;
            }
            EngineHost.QuitRequested = true;
            EngineHost.SendQuit();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1280 by 720 at 96 dpi, where Unity reports the real screen.
        /// </summary>
        public static int width
        {
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }

        public static float dpi
        {
            get { return 96f; }
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are fixed values, whereas Unity reads the device. Only the OS, processor type and
        /// processor count here come from the running machine.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static string deviceModel { get { return "Desktop"; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static string graphicsDeviceVersion { get { return "None"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int maxTextureSize { get { return 4096; } }
    }
}
