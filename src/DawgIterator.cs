/*
 * Walks a word graph, an array of DawgNode, for the current language. Index is the cursor, Next
 * follows one letter's edge from the node at Index, and IsEoW and Height describe the node
 * reached. The node array comes from the LanguageInfo held in language, so ChangeLanguage both
 * swaps the graph and resets the cursor to 0. Construction subscribes a weak handler to
 * LanguageInfo.LanguageChanged, and the finalizer removes it. To test a letter sequence, call
 * Reset, then Next once per letter; a false return means no path continues with that letter.
 */
using System.Collections;
using UnityEngine;

public class DawgIterator
{
    /// <summary>
    /// Cursor into the current language's node array, set to 0 by Reset. Direct writes are not
    /// checked, so the node property checks the range on each read.
    /// </summary>
    public int Index;

    private LanguageInfo language;
    /// <summary>
    /// Kept so the finalizer can remove the same delegate instance that was added; a newly built
    /// lambda would not match it.
    /// </summary>
    private readonly System.Action<LanguageInfo> languageChanged;

    public DawgIterator(Languages lang)
    {
        ChangeLanguage(lang);
        // Static subscription switches the iterator with the game language; it holds the iterator
        // only weakly, so a dropped iterator is collected and its finalizer unsubscribes.
        LanguageInfo.LanguageChanged += languageChanged = WeakHandler(this);
    }

    public DawgIterator(LanguageInfo lang)
    {
        ChangeLanguage(lang);
        LanguageInfo.LanguageChanged += languageChanged = WeakHandler(this);
    }

    /// <summary>
    /// The closure captures only a WeakReference, so the static event does not keep the iterator
    /// alive; once the iterator is collected, the handler does nothing.
    /// </summary>
    private static System.Action<LanguageInfo> WeakHandler(DawgIterator iterator)
    {
        var weak = new System.WeakReference<DawgIterator>(iterator);
        return lang =>
        {
            DawgIterator target;
            if (weak.TryGetTarget(out target))
                target.ChangeLanguage(lang);
        };
    }

    public Languages LanguageCode
    {
        get
        {
            return language.Code;
        }
    }

    /// <summary>
    /// Logs an error and returns null when Index is negative or past the end, or when the graph is
    /// null or empty. A null slot is logged but still returned.
    /// </summary>
    private DawgNode node
    {
        get
        {
            if (Index < 0 || dawg.IsNullOrEmpty() || Index >= dawg.Length)
            {
                Debug.LogError( "Index is out of range or DawgNode[] is null or empty");
                return null;
            }
            if (dawg[Index].IsNull())
            {
                Debug.LogErrorFormat( "dawg[{0}] is null", Index);
            }
            return dawg[Index];
        }
    }

    private DawgNode[] dawg
    {
        get
        {
            return language.Dawg;
        }
    }

    ~DawgIterator()
    {
        LanguageInfo.LanguageChanged -= languageChanged;
    }

    public void Reset()
    {
        Index = 0;
    }

    /// <summary>
    /// Out-of-range indices are ignored and Index stays unchanged; with 100 nodes, JumpTo(100)
    /// keeps the old cursor.
    /// </summary>
    public void JumpTo(int newIndex)
    {
        if (newIndex > -1 && newIndex < dawg.Length)
        {
            Index = newIndex;
        }
    }

    /// <summary>
    /// Maps the letter string to its edge label through the current language, then follows that
    /// edge.
    /// </summary>
    public bool Next(string c)
    {
        return Next(language.GetLetterIndex(c));
    }

    /// <summary>
    /// GetChild returns -1 when no edge exists. The cursor moves only on success, so a failed step
    /// leaves it on the last matched node.
    /// </summary>
    public bool Next(int c)
    {
        int next = node.GetChild(c);
        if (next == -1) return false;
        Index = next;
        return true;
    }

    public ICollection GetChildren()
    {
        return node.GetAllChildren();
    }

    public bool IsEoW
    {
        get
        {
            return node.IsEoW;
        }
    }

    /// <summary>
    /// Height 0 marks a node built without a children dictionary, so no further letter can follow
    /// it.
    /// </summary>
    public bool IsDeadEnd
    {
        get
        {
            return node.Height == 0;
        }
    }

    public int Height
    {
        get
        {
            return node.Height;
        }
    }

    /// <summary>
    /// Keeps the existing LanguageInfo when the codes match, but resets the cursor in both cases. A
    /// null argument is logged and leaves both language and Index untouched.
    /// </summary>
    public void ChangeLanguage(LanguageInfo lang)
    {
        if (lang.IsNull())
        {
            Debug.LogError( "languageInfo is null");
            return;
        }
        if (language.IsNull() || language.Code != lang.Code)
        {
            language = lang;
        }
        Reset();
    }

    public void ChangeLanguage(Languages lang)
    {
        ChangeLanguage(LanguageInfo.GetLanguageInfo(lang));
    }
}
