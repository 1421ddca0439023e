using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines one after the other on an owner component: each enqueued action starts only
/// when the one before it has ended. The loop runs from StartLoop to StopLoop; while Paused it
/// starts nothing new.
/// </summary>
public class CoroutineQueue
{
    private readonly MonoBehaviour owner;
    private readonly Queue<IEnumerator> actions = new Queue<IEnumerator>();
    private Coroutine loop;
    private Coroutine current;
    private bool currentRunning;

    public CoroutineQueue(MonoBehaviour owner)
    {
        this.owner = owner;
    }

    public bool Paused { get; set; }

    public bool Started
    {
        get { return loop != null; }
    }

    public bool Empty
    {
        get { return actions.Count == 0; }
    }

    public void EnqueueAction(IEnumerator action)
    {
        actions.Enqueue(action);
    }

    /// <summary>
    /// Drops the actions not started yet.
    /// </summary>
    public void Clear()
    {
        actions.Clear();
    }

    public void StartLoop()
    {
        if (loop == null)
        {
            loop = owner.StartCoroutine(ProcessLoop());
        }
    }

    public void StopLoop()
    {
        if (loop != null)
        {
            owner.StopCoroutine(loop);
            loop = null;
        }
    }

    public void StopCurrentCoroutine()
    {
        if (current != null)
        {
            owner.StopCoroutine(current);
            current = null;
        }
        currentRunning = false;
    }

    private IEnumerator ProcessLoop()
    {
        while (true)
        {
            while (Paused || actions.Count == 0 || currentRunning)
            {
                yield return null;
            }
            currentRunning = true;
            Coroutine started = owner.StartCoroutine(Run(actions.Dequeue()));
            // An action without a yield has already ended here.
            if (currentRunning)
            {
                current = started;
            }
        }
    }

    private IEnumerator Run(IEnumerator action)
    {
        yield return action;
        current = null;
        currentRunning = false;
    }
}
