// The host's typed commands: click, type, toggle, tap, swipe, back, wait, show, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Turns one text line into one host command. It also plays out multi-frame input, one queued step
/// per frame, for the host loop to drive through BeforeFrame, Busy and QuitRequested.
/// </summary>
public class HostCommands
{
    /// <summary>
    /// Messages and the output of show go here, and it is flushed after each command.
    /// </summary>
    private readonly TextWriter output;
    /// <summary>
    /// Steps of a touch, hold or drag. BeforeFrame runs exactly one of them each frame, so the
    /// queue's length is the number of frames still to play.
    /// </summary>
    private readonly Queue<Action> perFrame = new Queue<Action>();
    /// <summary>
    /// Time.time at which a wait ends. Commands keep reporting Busy until then.
    /// </summary>
    private float waitUntil;

    public HostCommands(TextWriter output)
    {
        this.output = output;
    }

    public bool QuitRequested { get; private set; }

    /// <summary>True while a wait or a touch sequence is still running.</summary>
    public bool Busy
    {
        get { return this.perFrame.Count > 0 || Time.time < this.waitUntil; }
    }

    public void BeforeFrame()
    {
        // Touches are cleared before every frame, so a touch set by a step lasts only that frame
        // unless the next step sets another.
        Input.SetTouches(new Touch[0]);
        if (this.perFrame.Count > 0)
        {
            this.perFrame.Dequeue()();
        }
    }

    public void Execute(string line)
    {
        // The split keeps at most three words, and the third holds the rest of the line. For
        // example, "type NameField John Smith" gives "type", "NameField" and "John Smith".
        string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // A blank line or a line starting with # does nothing and writes no output.
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return;
        }
        try
        {
            switch (words[0])
            {
                case "click":
                    // Rest takes everything after the command, so an object name or label may
                    // contain spaces.
                    if (!EventSystem.Click(Find(Rest(line, 1))))
                    {
                        this.output.WriteLine("click: {0} took no click", Rest(line, 1));
                    }
                    break;
                case "type":
                    InputField field = Find(words[1]).GetComponent<InputField>();
                    // With no text given, the field is emptied. onEndEdit is then invoked by hand,
                    // as if the user had finished typing.
                    field.text = words.Length > 2 ? words[2] : string.Empty;
                    field.onEndEdit.Invoke(field.text);
                    break;
                case "toggle":
                    Toggle toggle = Find(Rest(line, 1)).GetComponent<Toggle>();
                    // The toggle is flipped, not set, so each toggle command reverses its state.
                    toggle.isOn = !toggle.isOn;
                    break;
                case "tap":
                    // Takes three frames: the press, a one-pixel move, and the release.
                    Vector2 at = GameScene.TileCenter(int.Parse(words[1]));
                    this.perFrame.Enqueue(() => Touch(TouchPhase.Began, at, Vector2.zero));
                    // A finger held still on a tap still jitters by a pixel.
                    this.perFrame.Enqueue(() => Touch(TouchPhase.Moved, at + new Vector2(1f, 0f), new Vector2(1f, 0f)));
                    this.perFrame.Enqueue(() => Touch(TouchPhase.Ended, at + new Vector2(1f, 0f), Vector2.zero));
                    break;
                case "swipe":
                    // The tile numbers are separated by spaces. A non-number makes int.Parse throw
                    // a FormatException, and an empty list makes Swipe throw an
                    // IndexOutOfRangeException. Both are reported below.
                    Swipe(Rest(line, 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());
                    break;
                case "hold":
                    // Holds for 1 second when no duration is given.
                    Hold(Find(words[1]), words.Length > 2 ? float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture) : 1f);
                    break;
                case "drag":
                    // Takes the two numbers after the object name, dx and dy, parsed with the
                    // invariant culture so that a dot is the decimal mark.
                    Drag(Find(words[1]), Rest(line, 2).Split(' ').Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
                    break;
                case "back":
                    Input.PressKey(KeyCode.Escape);
                    break;
                case "wait":
                    // Wait only sets an end time. Busy stays true until Time.time reaches it.
                    this.waitUntil = Time.time + float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    this.QuitRequested = true;
                    break;
                default:
                    this.output.WriteLine("unknown command: {0}", words[0]);
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
        {
            this.output.WriteLine("{0}: {1}", words[0], e.Message);
        }
        this.output.Flush();
    }

    private static string Rest(string line, int skip)
    {
        // A count of skip + 1 leaves the last piece holding the remainder of the line. For
        // example, Rest("click Main Menu", 1) gives "Main Menu", and it gives an empty string when
        // nothing follows the command.
        string[] words = line.Trim().Split(new[] { ' ' }, skip + 1, StringSplitOptions.RemoveEmptyEntries);
        return words.Length > skip ? words[skip] : string.Empty;
    }

    /// <summary>Presses the object, keeps it pressed for the given seconds, then releases it.</summary>
    private void Hold(GameObject target, float seconds)
    {
        // The press happens at once, not in a queued step.
        EventSystem.PointerDown(target);
        // Rounds up to whole frames, with at least one. For example, with a frame time of 0.25 s,
        // 1 second gives 4 frames: 3 empty steps, then the release.
        int frames = Math.Max(1, (int)Math.Ceiling(seconds / Program.FrameTime));
        for (int i = 1; i < frames; i++)
        {
            this.perFrame.Enqueue(() => { });
        }
        this.perFrame.Enqueue(() => EventSystem.PointerUp());
    }

    /// <summary>Presses the object, drags it by (dx, dy) in ten steps, then releases it.</summary>
    private void Drag(GameObject target, float[] by)
    {
        EventSystem.PointerDown(target);
        // Ten equal steps. For example, a drag of 100 and -50 moves by (10, -5) per frame.
        var step = new Vector2(by[0] / 10f, by[1] / 10f);
        for (int i = 0; i < 10; i++)
        {
            this.perFrame.Enqueue(() => EventSystem.Drag(step));
        }
        this.perFrame.Enqueue(() => EventSystem.PointerUp());
    }

    private void Swipe(int[] tiles)
    {
        // Tile centres are checked by TileCenter, so a tile off the grid fails before anything is
        // queued.
        Vector2 start = GameScene.TileCenter(tiles[0]);
        this.perFrame.Enqueue(() => Touch(TouchPhase.Began, start, Vector2.zero));
        Vector2 previous = start;
        foreach (int tile in tiles)
        {
            // A swiping finger moves some pixels a frame, on the first tile too.
            Vector2 from = previous, to = GameScene.TileCenter(tile) + new Vector2(10f, 10f);
            this.perFrame.Enqueue(() => Touch(TouchPhase.Moved, to, to - from));
            previous = to;
        }
        Vector2 end = previous;
        this.perFrame.Enqueue(() => Touch(TouchPhase.Ended, end, Vector2.zero));
    }

    private static void Touch(TouchPhase phase, Vector2 position, Vector2 delta)
    {
        var touch = new Touch();
        // Always the same single finger, with one tap.
        touch.fingerId = 0;
        touch.phase = phase;
        touch.position = position;
        touch.deltaPosition = delta;
        touch.tapCount = 1;
        Input.SetTouches(new[] { touch });
    }

    /// <summary>
    /// An active object by name or by path (a/b/c), those under the open panel first; else the
    /// clickable object whose label (its first line) reads so.
    /// </summary>
    public static GameObject Find(string nameOrPath)
    {
        // Searches every transform, including inactive and template ones. First then keeps only
        // objects active in the hierarchy, so the inactive prefabs never match.
        Transform found = First(Resources.FindObjectsOfTypeAll<Transform>().Where(t => Matches(t, nameOrPath)));
        if (found == null)
        {
            // Falls back to a text whose first line equals the name, then climbs to the nearest
            // ancestor, itself included, that handles pointer clicks.
            Transform label = First(Resources.FindObjectsOfTypeAll<Text>().Where(t => t.text != null && t.text.Split('\n')[0] == nameOrPath).Select(t => t.transform));
            for (Transform t = label; t != null && found == null; t = t.parent)
            {
                found = t.GetComponent<IPointerClickHandler>() != null ? t : null;
            }
        }
        // The search fails both when nothing matches and when a matching label has no clickable
        // ancestor.
        if (found == null)
        {
            throw new ArgumentException("no active object named " + nameOrPath);
        }
        return found.gameObject;
    }

    /// <summary>The first active one under the open panel, else the first active one.</summary>
    private static Transform First(IEnumerable<Transform> candidates)
    {
        Transform[] active = candidates.Where(t => t.gameObject.activeInHierarchy).ToArray();
        PanelScript panel = UIManager.topPanel;
        // Matches under the open panel come first, so an object name used on several panels
        // resolves to the one on screen.
        return active.FirstOrDefault(t => panel != null && Under(t, panel.transform)) ?? active.FirstOrDefault();
    }

    private static bool Under(Transform t, Transform root)
    {
        for (; t != null; t = t.parent)
        {
            if (t == root)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The path is compared from its last part upward. That means "a/b" matches any b whose parent
    /// is a, wherever that pair sits in the hierarchy.
    /// </summary>
    private static bool Matches(Transform t, string nameOrPath)
    {
        string[] parts = nameOrPath.Split('/');
        for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
        {
            if (t == null || t.name != parts[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>Prints the open panel and the texts, fields and toggles that are active under it.</summary>
    public void Show()
    {
        PanelScript panel = UIManager.topPanel;
        if (panel == null)
        {
            // With no panel open, this shows the object named MonitorUI if there is one.
            GameObject monitor = GameObject.Find("MonitorUI");
            this.output.WriteLine("panel: {0}", monitor != null ? monitor.name : "(none)");
            if (monitor != null)
            {
                ShowUnder(monitor.transform, monitor.transform);
            }
            return;
        }
        // An overlay panel also names the panel it covers.
        this.output.WriteLine("panel: {0}{1}", panel.name, panel.isOverlay && panel.Previous != null ? " (over " + panel.Previous.name + ")" : string.Empty);
        ShowUnder(panel.transform, panel.transform);
        NotificationManager notification = NotificationManager.Instance;
        Animator banner = notification == null ? null : notification.GetComponent<Animator>();
        // The banner is shown only while its Deploy flag is set. Its paths are taken from its
        // parent, so they start with the banner's own name.
        if (banner != null && banner.GetBool(Animator.StringToHash("Deploy")))
        {
            ShowUnder(notification.transform.parent, notification.transform);
        }
    }

    private void ShowUnder(Transform root, Transform t)
    {
        // Skipping an inactive object also skips its whole subtree.
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        Text text = t.GetComponent<Text>();
        // Texts inside an input field are skipped, because the field's value is printed on its own
        // line below.
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text) && t.GetComponentInParent<InputField>() == null)
        {
            // Newlines in a text are printed as " / " so that each entry stays on one line.
            this.output.WriteLine("  {0}: {1}", PathOf(root, t), text.text.Replace("\n", " / "));
        }
        InputField field = t.GetComponent<InputField>();
        if (field != null)
        {
            this.output.WriteLine("  {0} [field]: {1}", PathOf(root, t), field.text);
        }
        Toggle toggle = t.GetComponent<Toggle>();
        if (toggle != null)
        {
            this.output.WriteLine("  {0} [toggle]: {1}", PathOf(root, t), toggle.isOn ? "on" : "off");
        }
        Image image = t.GetComponent<Image>();
        // An image is listed only when its sprite has a texture, and is printed with that
        // texture's width and height.
        if (image != null && image.sprite != null && image.sprite.texture != null)
        {
            this.output.WriteLine("  {0} [image]: {1}x{2}", PathOf(root, t), image.sprite.texture.width, image.sprite.texture.height);
        }
        Button button = t.GetComponent<Button>();
        if (button != null)
        {
            this.output.WriteLine("  {0} [button]{1}", PathOf(root, t), button.interactable ? string.Empty : " (inactive)");
        }
        for (int i = 0; i < t.childCount; i++)
        {
            ShowUnder(root, t.GetChild(i));
        }
    }

    private static string PathOf(Transform root, Transform t)
    {
        string path = t.name;
        // The path is built from the object up to the root, with the root's own name left out.
        for (Transform p = t.parent; p != null && p != root; p = p.parent)
        {
            path = p.name + "/" + path;
        }
        return path;
    }
}
