/*
 * Holds per-language word data: letter scores, cumulative letter frequencies, the alphabet split
 * into vowels and consonants, and a DAWG of nodes. Instances are created on demand and cached per
 * language, and the constructor starts an asynchronous text-asset load. The arrays stay null until
 * ParseFromString runs, so lookups and random draws depend on that callback having finished.
 * SetCurrent switches the language in use and raises LanguageChanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

[Serializable]
public class LanguageInfo
{
    public Languages Code;
    public static event Action<LanguageInfo> LanguageChanged;
    private int[] letterScores = null;

    private float[] letterCumulativeRanges = null;

    private string[] alphabet = null;

    private string[] vowels = null;

    private string[] consonants = null;

    private string[] nonRareConsonants = null;

    private string[] rareConsonants = null;

    public DawgNode[] Dawg = null;

    /// <summary>
    /// Static cache keyed by language. GetLanguageInfo returns the same instance every time, so the
    /// constructor, and with it the load, runs once per language.
    /// </summary>
    private static Dictionary<Languages, LanguageInfo> languages = new Dictionary<Languages, LanguageInfo>(2);

    private static LanguageInfo currentlyInUse = null;

    private LanguageInfo(Languages lang)
    {
        this.Code = lang;
        DownloadManager.Instance.LoadTextAssetAsync( this.Code.Stringify(),
                                               ParseFromString,
                                               OnErrorParsingFromString);
    }

    /// <summary>
    /// On first read this falls back to the default language from SettingsManager. The setter
    /// ignores null.
    /// </summary>
    public static LanguageInfo CurrentlyInUse
    {
        get
        {
            if (currentlyInUse == null)
            {
                currentlyInUse = GetLanguageInfo(SettingsManager.Instance.DefaultLanguage);
            }
            return currentlyInUse;
        }
        protected set
        {
            if (value != null)
            {
                currentlyInUse = value;
            }
        }
    }

    public static LanguageInfo GetLanguageInfo(Languages lang)
    {
        if (lang.Equals(Languages.Undefined))
        {
            Debug.LogError("Cannot get Undefined language");
            return null;
        }
        if (!languages.ContainsKey(lang))
        {
            languages.Add(lang, new LanguageInfo(lang));

        }
        return languages[lang];

    }

    /// <summary>
    /// Scores share their indexes with the alphabet line. A letter not in the alphabet logs an
    /// error and scores 0.
    /// </summary>
    public int GetLetterScore(string letter)
    {
        int index = GetLetterIndex(letter);
        if (index < 0)
        {
            Debug.LogErrorFormat("Wrong letter {0} or wrong index {1}", letter, index);
            return 0;
        }
        else
        {
            return letterScores[index];
        }

    }

    public int GetLetterIndex(string letter)
    {
        return Array.IndexOf(alphabet, letter);
    }

    private void ParseFromString(TextAsset textasset)
    {
        string text = textasset.text;
        // Both newline characters split the text and empty entries are dropped, so CRLF endings
        // and blank lines do not shift the fixed header lines read below.
        string[] lines = text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        Dawg = new DawgNode[lines.Length];
        string[] edges = null;
        // The first six lines are headers in a fixed order: scores, cumulative frequency ranges,
        // alphabet, vowels, non-rare consonants and rare consonants. The first three are matched
        // to each other by index.
        letterScores = Array.ConvertAll(lines[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
        letterCumulativeRanges = Array.ConvertAll(lines[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), float.Parse);
        alphabet = lines[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        vowels = lines[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        nonRareConsonants = lines[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        rareConsonants = lines[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        consonants = Utils.ArraysUnion(rareConsonants, nonRareConsonants);

        if (alphabet.Length != letterScores.Length || alphabet.Length != letterCumulativeRanges.Length)
        {
            Debug.LogErrorFormat("Something is wrong ls={0}\nalpha={1}\nfreq={2}",letterScores.Stringify(),alphabet.Stringify(),letterCumulativeRanges.Stringify());
        }

        // start at 6 to skip headers
        for (int i = 6; i < lines.Length; i++)
        {

            string[] values = lines[i].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Each node line holds a word-end flag, where any nonzero value counts as true, then a
            // child count, then an edges field split on whitespace.
            bool isWordEnd = int.Parse(values[0]) == 0 ? false : true;
            int numberOfChildren = int.Parse(values[1]);
            // Nodes without children reuse the child list left over from the previous line,
            // because edges is never reset.
            if (numberOfChildren > 0)
                edges = values[2].Split();
            Dawg[i - 6] = new DawgNode(numberOfChildren, isWordEnd, edges);
        }
    }

    private void OnErrorParsingFromString(string error)
    {
        Debug.LogErrorFormat("error loading {0} language file from Resources folder: {1}", Code.Stringify(), error);
    }

    public bool IsVowel(string c)
    {
        if (Array.IndexOf(vowels, c) > -1)
        {
            return true;
        }
        return false;
    }

    public bool IsRareConsonant(string c)
    {
        if (Array.IndexOf(rareConsonants, c) > -1)
        {
            return true;
        }
        return false;
    }

    public bool IsConsonant(string c)
    {
        if (Array.IndexOf(consonants, c) > -1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Vowels and consonants are drawn uniformly. Only GetRandomLetter uses the frequency weights.
    /// </summary>
    public string GetVowel()
    {
        return vowels[UnityEngine.Random.Range(0, vowels.Length)];
    }
    public string GetConsonant()
    {
        return consonants[UnityEngine.Random.Range(0, consonants.Length)];
    }

    public string GetNonRareConsonant()
    {
        return nonRareConsonants[UnityEngine.Random.Range(0, nonRareConsonants.Length)];
    }

    public string GetRandomLetter()
    {
        return alphabet[RandomWeightedIndex(letterCumulativeRanges)];

    }
    /// <summary>
    /// Picks an index with probability proportional to the gap between consecutive cumulative
    /// values, which must be ascending. For example, with 0.2, 0.5, 1.0 a draw of 0.3 is not found,
    /// BinarySearch returns the complement of 1, and ~index gives 1. A draw of 0.1 gives 0.
    /// </summary>
    private static int RandomWeightedIndex(float[] array)
    {
        if (array.IsNullOrEmpty())
        {
            Debug.LogError("array is null or empty");
            return -1;
        }

        float randomWeight = UnityEngine.Random.Range(0, array[array.Length - 1]);
        int index = Array.BinarySearch(array, randomWeight);

        // https://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
        if (index >= 0)
        {
            return index;
        }
        else
        {
            return ~index;
        }

    }

    /// <summary>
    /// Listeners of LanguageChanged receive the new current language after it has been set.
    /// </summary>
    internal static void SetCurrent(Languages lang)
    {
        if (lang.Equals(Languages.Undefined))
        {
            Debug.LogError("Can't set language to Undefined");
            return;
        }

        CurrentlyInUse = GetLanguageInfo(lang);
        if (LanguageChanged != null)
            LanguageChanged(CurrentlyInUse);
    }

}
