/*
 * Logs the order in which coroutines yielding different values resume, next to the per-frame
 * Update, LateUpdate and FixedUpdate logs.
 */
using System.Collections;
using UnityEngine;

public class CoroutineTests : MonoBehaviour
{

    // Use this for initialization
    private void Start()
    {
        // test yield break
        // https://forum.unity3d.com/threads/c-yield-break-is-for-what.185045/
        // https://msdn.microsoft.com/en-us/library/9k7k7cf0.aspx

        StartCoroutine("YieldTrue");
        // Starting by string name lets StopCoroutine stop them by the same name.
        StartCoroutine("YieldFalse");
        StartCoroutine("YieldZero");
        StartCoroutine("YieldNull");
        StartCoroutine("YieldBreak");
        StartCoroutine("YieldWaitEndOfFrame");
        StartCoroutine("YieldWaitDeltaTime");
        StartCoroutine("YieldWaitForFixedUpdate");
    }

    private void Update()
    {
        Debug.Log("Update");
    }

    public void LateUpdate()
    {
        Debug.Log("LateUpdate");
    }

    public void FixedUpdate()
    {
        Debug.Log("FixedUpdate");
    }

    private IEnumerator YieldTrue()
    {
        // True, false and 0 are not wait instructions, so Unity resumes them on the next frame
        // like null.
        yield return true;

        Debug.Log("YieldTrue");
    }

    private IEnumerator YieldFalse()
    {
        yield return false;

        Debug.Log("YieldFalse");
    }

    private IEnumerator YieldZero()
    {
        yield return 0;

        Debug.Log("YieldZero");
    }

    private IEnumerator YieldNull()
    {
        yield return null;

        Debug.Log("YieldNull");
    }

    private IEnumerator YieldBreak()
    {
        // Ends at once and logs nothing, so it never shows in the output.
        yield break;
    }

    private IEnumerator YieldWaitEndOfFrame()
    {
        // Resumes after the frame has been rendered.
        yield return new WaitForEndOfFrame();

        Debug.Log("YieldWaitEndOfFrame");
    }

    private IEnumerator YieldWaitDeltaTime()
    {
        // Waits the last frame's scaled delta time, so roughly one frame, and never while the time
        // scale is 0.
        yield return new WaitForSeconds(Time.deltaTime);

        Debug.Log("YieldWaitDeltaTime");
    }

    private IEnumerator YieldWaitForFixedUpdate()
    {
        // Resumes right after the next physics step.
        yield return new WaitForFixedUpdate();

        Debug.Log("YieldWaitForFixedUpdate");
    }
}
