// Stand-in for the Unity engine (UnityEngine): coroutines and their yield instructions. A coroutine runs
// synchronously to its first yield; the player loop resumes it after Update (null, WaitForSeconds on the
// host's clock, a finished AsyncOperation), at the end of the frame (WaitForEndOfFrame), before Update
// (WaitForFixedUpdate), or as soon as the Coroutine it waits for ends. A yielded IEnumerator runs nested.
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

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>An operation that finishes later; subclasses say when it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        protected bool done;

        /// <summary>
        /// isDone only reads the protected done flag, and only a subclass can set it; this stub
        /// offers nothing else, while Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public virtual bool isDone
        {
            get { return this.done; }
        }

    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            Frame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Async,
            Routine
        }

        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Wait wait;
        internal int frame;
        internal float until;
        internal object instruction;
        internal bool finished;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine()
        {
        }
    }

    internal static class CoroutineRunner
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();
        private static bool inEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the the game object '{0}' is inactive!", owner.name);
                return null;
            }
            Coroutine coroutine = new Coroutine { owner = owner, methodName = methodName };
            coroutine.stack.Push(routine);
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.owner == owner && match(coroutine))
                {
                    coroutine.finished = true;
                    running.Remove(coroutine);
                }
            }
        }

        internal static void Clear()
        {
            running.Clear();
        }

        /// <summary>Advances the coroutine to its next yield and records what it waits for.</summary>
        private static void Step(Coroutine coroutine)
        {
            while (true)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, coroutine.owner);
                    Finish(coroutine);
                    return;
                }
                if (coroutine.finished)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine.stack.Pop();
                    if (coroutine.stack.Count == 0)
                    {
                        Finish(coroutine);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                coroutine.instruction = yielded;
                coroutine.frame = Time.frameCount;
                if (yielded is IEnumerator)
                {
                    coroutine.stack.Push((IEnumerator)yielded);
                    continue;
                }
                else if (yielded is WaitForSeconds)
                {
                    coroutine.wait = Coroutine.Wait.Seconds;
                    coroutine.until = Time.time + ((WaitForSeconds)yielded).seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    coroutine.wait = Coroutine.Wait.EndOfFrame;
                    coroutine.frame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                }
                else if (yielded is WaitForFixedUpdate)
                {
                    // Such a coroutine resumes once per frame, in the first phase EngineLoop.Frame
                    // runs, with no fixed timestep; in Unity it resumes after each FixedUpdate
                    // step, and there may be zero or several of those in one frame.
                    coroutine.wait = Coroutine.Wait.FixedUpdate;
                }
                else if (yielded is AsyncOperation)
                {
                    coroutine.wait = Coroutine.Wait.Async;
                }
                else if (yielded is Coroutine && !((Coroutine)yielded).finished)
                {
                    coroutine.wait = Coroutine.Wait.Routine;
                    ((Coroutine)yielded).waiters.Add(coroutine);
                }
                else
                {
                    coroutine.wait = Coroutine.Wait.Frame;
                }
                return;
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.finished = true;
            running.Remove(coroutine);
            foreach (Coroutine waiter in coroutine.waiters.ToArray())
            {
                if (!waiter.finished && waiter.wait == Coroutine.Wait.Routine && waiter.instruction == coroutine)
                {
                    waiter.wait = Coroutine.Wait.None;
                    Step(waiter);
                }
            }
            coroutine.waiters.Clear();
        }

        private static bool IsReady(Coroutine coroutine, Coroutine.Wait phase)
        {
            int frameNow = Time.frameCount;
            switch (coroutine.wait)
            {
                case Coroutine.Wait.Frame:
                    return phase == Coroutine.Wait.Frame && frameNow > coroutine.frame;
                case Coroutine.Wait.Seconds:
                    return phase == Coroutine.Wait.Frame && frameNow > coroutine.frame && Time.time >= coroutine.until;
                case Coroutine.Wait.Async:
                    return phase == Coroutine.Wait.Frame && frameNow > coroutine.frame && ((AsyncOperation)coroutine.instruction).isDone;
                case Coroutine.Wait.FixedUpdate:
                    return phase == Coroutine.Wait.FixedUpdate && frameNow > coroutine.frame;
                case Coroutine.Wait.EndOfFrame:
                    return phase == Coroutine.Wait.EndOfFrame && frameNow >= coroutine.frame;
                default:
                    return false;
            }
        }

        /// <summary>Resumes, in start order, the coroutines whose wait of this phase is over.</summary>
        internal static void Resume(Coroutine.Wait phase)
        {
            inEndOfFrame = phase == Coroutine.Wait.EndOfFrame;
            try
            {
                foreach (Coroutine coroutine in running.ToArray())
                {
                    if (coroutine.finished)
                    {
                        continue;
                    }
                    if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                    {
                        coroutine.finished = true;
                        running.Remove(coroutine);
                        continue;
                    }
                    bool ready;
                    try
                    {
                        ready = IsReady(coroutine, phase);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, coroutine.owner);
                        coroutine.finished = true;
                        running.Remove(coroutine);
                        continue;
                    }
                    if (ready)
                    {
                        coroutine.wait = Coroutine.Wait.None;
                        Step(coroutine);
                    }
                }
            }
            finally
            {
                inEndOfFrame = false;
            }
        }
    }
}
