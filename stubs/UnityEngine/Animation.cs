// Stand-in for the Unity engine (UnityEngine): Animator and the legacy Animation (state only, nothing moves).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public struct AnimatorStateInfo
    {
        internal int stateNameHash;
        internal int stateTagHash;
        internal float stateTime;

        public int nameHash { get { return stateNameHash; } }
        public int tagHash { get { return stateTagHash; } }
        public float normalizedTime { get { return stateTime; } }
    }

    public class Animator : Behaviour
    {
        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        Dictionary<int, int> integers = new Dictionary<int, int>();
        Dictionary<int, float> floats = new Dictionary<int, float>();
        AnimatorStateInfo current;

        public AnimatorCullingMode cullingMode { get; set; }
        public bool logWarnings { get; set; }

        public int layerCount
        {
            get { return 1; }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        public void SetBool(int id, bool value) { bools[id] = value; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }
        public void SetInteger(int id, int value) { integers[id] = value; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public int GetInteger(int id) { int v; return integers.TryGetValue(id, out v) ? v : 0; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, 0f);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            current.stateNameHash = stateNameHash;
            current.stateTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return current;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1
    }

    public class AnimationClip : Object
    {
    }

    public class AnimationState
    {
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float normalizedTime { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length { get; internal set; }
        internal string stateName;
        internal AnimationClip clip;
    }

    // Holds no clips of its own (no asset data exists), so nothing ever plays.
    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();
        string playing;

        public bool isPlaying
        {
            get { return playing != null; }
        }

        public bool Play()
        {
            return states.Count > 0 && Play(states[0].stateName);
        }

        public bool Play(string animationName)
        {
            if (Find(animationName) == null)
            {
                return false;
            }
            playing = animationName;
            return true;
        }

        public void Stop()
        {
            playing = null;
        }

        public void Stop(string animationName)
        {
            if (playing == animationName)
            {
                playing = null;
            }
        }

        public void Rewind()
        {
            foreach (AnimationState state in states)
            {
                state.normalizedTime = 0f;
            }
        }

        public bool IsPlaying(string animationName)
        {
            return playing == animationName;
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public AnimationClip GetClip(string animationName)
        {
            AnimationState state = Find(animationName);
            return state == null ? null : state.clip;
        }

        AnimationState Find(string animationName)
        {
            foreach (AnimationState state in states)
            {
                if (state.stateName == animationName)
                {
                    return state;
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToArray().GetEnumerator();
        }
    }
}
