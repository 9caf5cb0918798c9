// Stand-in for the Unity engine (UnityEngine): coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Only isDone is kept here; Unity's AsyncOperation also offers progress, priority and
    /// allowSceneActivation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine,
            Operation
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;
        internal Wait wait;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine awaited;
        internal object operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }
    }

    public static partial class EngineHost
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static bool inEndOfFrame;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName, object value, bool hasValue)
        {
            IEnumerator routine = CallByName(owner, methodName, value, hasValue) as IEnumerator;
            if (routine == null)
            {
                return null;
            }
            return StartCoroutine(owner, routine, methodName);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (ReferenceEquals(co.owner, owner) && co.methodName == methodName)
                {
                    StopCoroutine(co);
                }
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (ReferenceEquals(co.owner, owner) && ReferenceEquals(co.routine, routine))
                {
                    StopCoroutine(co);
                }
            }
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null)
            {
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            if (coroutines.Count == 0)
            {
                return;
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (ReferenceEquals(co.owner, owner))
                {
                    StopCoroutine(co);
                }
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    more = false;
                }
                if (co.done)
                {
                    return;
                }
                if (!more)
                {
                    Finish(co);
                    return;
                }
                object yielded = co.routine.Current;
                co.resumeFrame = Time.frameCount + 1;
                co.awaited = null;
                co.operation = null;
                if (yielded is WaitForSeconds)
                {
                    co.wait = Coroutine.Wait.Seconds;
                    co.resumeTime = Time.time + ((WaitForSeconds)yielded).seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    co.wait = Coroutine.Wait.EndOfFrame;
                    co.resumeFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                }
                else if (yielded is Coroutine || yielded is IEnumerator)
                {
                    Coroutine inner = yielded as Coroutine;
                    if (inner == null)
                    {
                        inner = new Coroutine(co.owner, (IEnumerator)yielded, null);
                        coroutines.Add(inner);
                        Step(inner);
                    }
                    if (inner.done)
                    {
                        continue;
                    }
                    co.wait = Coroutine.Wait.Routine;
                    co.awaited = inner;
                }
                else if (yielded is AsyncOperation || yielded is WWW)
                {
                    co.wait = Coroutine.Wait.Operation;
                    co.operation = yielded;
                }
                else
                {
                    co.wait = Coroutine.Wait.NextFrame;
                }
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            foreach (Coroutine waiting in coroutines.ToArray())
            {
                if (!waiting.done && waiting.wait == Coroutine.Wait.Routine && ReferenceEquals(waiting.awaited, co))
                {
                    Step(waiting);
                }
            }
        }

        static bool IsReady(Coroutine co, bool endOfFrame)
        {
            if (co.wait == Coroutine.Wait.EndOfFrame)
            {
                return endOfFrame && Time.frameCount >= co.resumeFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            switch (co.wait)
            {
                case Coroutine.Wait.Seconds:
                    return Time.frameCount >= co.resumeFrame && Time.time >= co.resumeTime;
                case Coroutine.Wait.Routine:
                    return co.awaited.done;
                case Coroutine.Wait.Operation:
                    AsyncOperation op = co.operation as AsyncOperation;
                    return op != null ? op.isDone : ((WWW)co.operation).isDone;
                default:
                    return Time.frameCount >= co.resumeFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    StopCoroutine(co);
                    continue;
                }
                if (IsReady(co, endOfFrame))
                {
                    Step(co);
                }
            }
            inEndOfFrame = false;
        }

        sealed class PendingInvoke
        {
            public MonoBehaviour owner;
            public string methodName;
            public float time;
            public int frame;
        }

        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
        {
            PendingInvoke invoke = new PendingInvoke();
            invoke.owner = owner;
            invoke.methodName = methodName;
            invoke.time = Time.time + delay;
            invoke.frame = Time.frameCount;
            invokes.Add(invoke);
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke invoke in invokes.ToArray())
            {
                if (Time.time < invoke.time || Time.frameCount <= invoke.frame)
                {
                    continue;
                }
                invokes.Remove(invoke);
                if (!invoke.owner.destroyed)
                {
                    CallByName(invoke.owner, invoke.methodName, null, false);
                }
            }
        }
    }
}
