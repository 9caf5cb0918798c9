// Stand-in for the Unity engine (UnityEngine): EngineHost, the player's side of the engine (frames, scenes, settings).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static string persistentDataPath = Path.Combine(Path.GetTempPath(), "persistent");
        static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Builds the named scene (scene name, additive) when a level is loaded.
        public static Action<string, bool> SceneBuilder;

        public static TextWriter Log = Console.Error;
        public static List<string> Errors = new List<string>();

        // Set by Application.Quit.
        public static bool QuitRequested;

        public static string PersistentDataPath
        {
            get { return persistentDataPath; }
            set
            {
                persistentDataPath = value;
                Directory.CreateDirectory(value);
                PlayerPrefs.Forget();
            }
        }

        public static string ResourcesPath
        {
            get { return resourcesPath; }
            set { resourcesPath = value; }
        }

        // The key counts as pressed (GetKey, GetKeyDown) during the next frame only.
        public static void PressKey(KeyCode key)
        {
            Input.Press(key);
        }

        // A tap of the mouse at that screen point: pressed during the next frame, released the one after.
        public static void Tap(Vector3 screenPosition)
        {
            Input.Tap(screenPosition);
        }

        // Runs one frame of the game.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (IsRunning(mb))
                {
                    Call(mb, MethodsOf(mb).FixedUpdate, null);
                }
            }
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (IsRunning(mb))
                {
                    Call(mb, MethodsOf(mb).Update, null);
                }
            }
            RunCoroutines(false);
            RunInvokes();
            RunAnimations();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (IsRunning(mb))
                {
                    Call(mb, MethodsOf(mb).LateUpdate, null);
                }
            }
            RunCoroutines(true);
            RunPendingDestroys();
            if (pendingLoads.Count > 0)
            {
                RunSceneLoads();
                RunPendingDestroys();
            }
            Input.EndFrame();
        }

        // Every live scene object (not prefabs), active or not.
        public static IEnumerable<GameObject> SceneObjects()
        {
            List<GameObject> live = new List<GameObject>(sceneObjects.Count);
            foreach (GameObject go in sceneObjects)
            {
                if (!go.destroyed)
                {
                    live.Add(go);
                }
            }
            return live;
        }

        // Forgets everything (objects, loads, coroutines, invokes, settings cache, errors, time) for a clean start.
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects)
            {
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
                go.destroyed = true;
            }
            sceneObjects.Clear();
            behaviours.Clear();
            heldBack.Clear();
            holdDepth = 0;
            pendingDestroy.Clear();
            pendingDestroySet.Clear();
            pendingLoads.Clear();
            coroutines.Clear();
            invokes.Clear();
            animations.Clear();
            Resources.Forget();
            PlayerPrefs.Forget();
            Input.Forget();
            lock (Errors)
            {
                Errors.Clear();
            }
            Time.Reset();
            Random.Reseed();
            Application.loadedLevelName = "";
            QuitRequested = false;
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                List<MonoBehaviour> waiting = new List<MonoBehaviour>();
                foreach (MonoBehaviour mb in behaviours)
                {
                    if (!mb.started && mb.enabledState && !mb.destroyed)
                    {
                        waiting.Add(mb);
                    }
                }
                if (waiting.Count == 0)
                {
                    return;
                }
                foreach (MonoBehaviour mb in waiting)
                {
                    if (mb.started || !mb.enabledState || mb.destroyed)
                    {
                        continue;
                    }
                    mb.started = true;
                    object result = Call(mb, MethodsOf(mb).Start, null);
                    System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
                    if (routine != null)
                    {
                        StartCoroutine(mb, routine, null);
                    }
                }
            }
        }

        static bool IsRunning(MonoBehaviour mb)
        {
            return mb.started && mb.enabledState && !mb.destroyed;
        }

        // Scene loads asked during a frame are carried out at its end.
        sealed class PendingLoad
        {
            public string name;
            public bool additive;
            public AsyncOperation operation;
        }

        static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();

        internal static AsyncOperation RequestLoad(string name, bool additive)
        {
            PendingLoad load = new PendingLoad();
            load.name = name;
            load.additive = additive;
            load.operation = new AsyncOperation();
            pendingLoads.Add(load);
            return load.operation;
        }

        // Loads asked while these run wait for the next frame.
        static void RunSceneLoads()
        {
            PendingLoad[] loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (PendingLoad load in loads)
            {
                LoadScene(load);
            }
        }

        static void LoadScene(PendingLoad load)
        {
            if (!load.additive)
            {
                foreach (GameObject go in SceneObjects())
                {
                    if (!go.destroyed && ReferenceEquals(go.transform.parentTransform, null) && !go.dontDestroyOnLoad)
                    {
                        DestroyNow(go);
                    }
                }
                Application.loadedLevelName = load.name;
            }
            holdDepth++;
            try
            {
                if (SceneBuilder != null)
                {
                    SceneBuilder(load.name, load.additive);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                holdDepth--;
            }
            FlushHeld();
            load.operation.isDone = true;
            if (!load.additive)
            {
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy)
                    {
                        Call(mb, MethodsOf(mb).OnLevelWasLoaded, 0);
                    }
                }
            }
        }

        // Sends OnApplicationQuit to every live script.
        internal static void SendQuit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.awoken)
                {
                    Call(mb, MethodsOf(mb).OnApplicationQuit, null);
                }
            }
        }
    }
}
