// Stand-in for the Unity engine (UnityEngine): Animator and the legacy Animation (nothing moves). An Animator steps through
// its controller's states by their conditions and lengths; an Animation plays its clips over their length, sending their events.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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

    // The states of an animator controller asset; the first is the default state.
    public class RuntimeAnimatorController : Object
    {
        internal class State
        {
            internal int nameHash, tagHash;
            internal float length;
            internal string next;
            internal Dictionary<int, int> conditions = new Dictionary<int, int>();
        }

        internal List<State> states = new List<State>();

        // A state with its tag, its length in seconds, the state it goes on to when done (null: it stays)
        // and the parameters that lead to it, "Name" for a bool set true, "Name=3" for an int.
        public void AddState(string name, string tag, float length, string next, params string[] conditions)
        {
            State state = new State { nameHash = Animator.StringToHash(name), tagHash = Animator.StringToHash(tag), length = length, next = next };
            foreach (string condition in conditions)
            {
                string[] parts = condition.Split('=');
                state.conditions[Animator.StringToHash(parts[0])] = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            }
            states.Add(state);
        }

        internal State Find(int nameHash)
        {
            return states.Find(state => state.nameHash == nameHash);
        }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        RuntimeAnimatorController.State state;
        HashSet<RuntimeAnimatorController.State> held = new HashSet<RuntimeAnimatorController.State>();
        float stateStart, evaluated;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                Enter(value != null && value.states.Count > 0 ? value.states[0] : null, 0f);
            }
        }

        void Enter(RuntimeAnimatorController.State next, float normalizedTime)
        {
            state = next;
            if (next == null)
            {
                return;
            }
            current.stateNameHash = next.nameHash;
            current.stateTagHash = next.tagHash;
            stateStart = Time.time - normalizedTime * next.length;
        }

        void Evaluate()
        {
            if (controller == null || evaluated == Time.time && state != null)
            {
                return;
            }
            evaluated = Time.time;
            if (state == null && controller.states.Count > 0)
            {
                Enter(controller.states[0], 0f);
            }
            foreach (RuntimeAnimatorController.State candidate in controller.states)
            {
                bool holds = candidate.conditions.Count > 0;
                foreach (KeyValuePair<int, int> condition in candidate.conditions)
                {
                    holds &= (bools.ContainsKey(condition.Key) ? (GetBool(condition.Key) ? 1 : 0) : GetInteger(condition.Key)) == condition.Value;
                }
                if (holds && !held.Contains(candidate) && candidate != state)
                {
                    Enter(candidate, 0f);
                }
                if (holds) held.Add(candidate); else held.Remove(candidate);
            }
            if (state == null)
            {
                return;
            }
            current.stateTime = state.length > 0f ? (Time.time - stateStart) / state.length : 1f;
            if (current.stateTime >= 1f && state.next != null)
            {
                Enter(controller.Find(StringToHash(state.next)), 0f);
                current.stateTime = 0f;
            }
        }

        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        Dictionary<int, int> integers = new Dictionary<int, int>();
        Dictionary<int, float> floats = new Dictionary<int, float>();
        AnimatorStateInfo current;

        public AnimatorCullingMode cullingMode { get; set; }
        public bool logWarnings { get; set; }

        /// <summary>
        /// This is always 1 here, whereas Unity's Animator reports the number of layers in its
        /// controller.
        /// </summary>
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
            if (controller != null && controller.Find(stateNameHash) != null)
            {
                Enter(controller.Find(stateNameHash), normalizedTime);
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // States advance only when this is called, at most once per Time.time, rather than
            // every frame as in Unity.
            Evaluate();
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

    public class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    public class AnimationClip : Object
    {
        internal List<AnimationEvent> events = new List<AnimationEvent>();

        public float length { get; set; }

        public void AddEvent(AnimationEvent evt)
        {
            events.Add(evt);
            // Adding an event stretches the clip so that it reaches the event. In Unity, a clip's
            // length comes from its curves and AddEvent leaves it unchanged.
            length = Mathf.Max(length, evt.time);
        }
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

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        List<AnimationState> clipStates = new List<AnimationState>();
        string playing;
        float playingTime;

        List<AnimationState> states
        {
            get
            {
                if (clip != null && clipStates.Count == 0)
                {
                    clipStates.Add(new AnimationState { stateName = clip.name, clip = clip, length = clip.length });
                }
                return clipStates;
            }
        }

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
            playingTime = 0f;
            EngineHost.Animate(this);
            return true;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { stateName = newName, clip = clip, length = clip.length });
        }

        internal bool Advance()
        {
            if (destroyed || playing == null)
            {
                return false;
            }
            if (!isActiveAndEnabled)
            {
                return true;
            }
            AnimationState state = Find(playing);
            float from = playingTime;
            playingTime += Time.deltaTime;
            // Playback ends at the state's length whatever its wrapMode, whereas Unity loops or
            // ping-pongs a state set to Loop or PingPong.
            bool over = playingTime >= state.length;
            state.normalizedTime = state.length > 0f ? Mathf.Min(playingTime / state.length, 1f) : 1f;
            if (over)
            {
                playing = null;
            }
            foreach (AnimationEvent evt in state.clip == null ? new List<AnimationEvent>() : state.clip.events.ToList())
            {
                if (evt.time >= from && (evt.time < playingTime || over))
                {
                    gameObject.SendMessage(evt.functionName);
                }
            }
            return !over;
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

        /// <summary>
        /// Only each state's normalizedTime is reset, and a clip that is playing keeps its elapsed
        /// playingTime. Unity's Rewind restarts playing animations from their beginning.
        /// </summary>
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

    public static partial class EngineHost
    {
        static readonly List<Animation> animations = new List<Animation>();

        internal static void Animate(Animation animation)
        {
            if (!animations.Contains(animation))
            {
                animations.Add(animation);
            }
        }

        static void RunAnimations()
        {
            foreach (Animation animation in animations.ToArray())
            {
                if (!animation.Advance())
                {
                    animations.Remove(animation);
                }
            }
        }
    }
}
