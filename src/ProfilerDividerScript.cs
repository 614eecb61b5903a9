/*
 * Splits localized clue texts into display lines that fit a UI width, and registers itself as the
 * API's cluesChopper in Start. SetupProfilerChopper clones targetTextContainer into an invisible
 * sizing text with a ContentSizeFitter. EntrySplitter builds each line word by word, measuring the
 * clone every time, and starts a new line on overflow or after a carriage return. DivideTarget
 * handles one character at once. DivideAllClues runs a coroutine over every character, the
 * multiplayer, special and epilogue clue sets, one character per frame. Both finish with CleanUp,
 * which destroys the sizer and hides the wrapper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Dollhouse;
using Dollhouse.Mapgen;

public class ProfilerDividerScript : MonoBehaviour
{
    DollhouseAPI _api;
    GameController _gc;

    [Header("Debug Variables")]
    public bool debugging;
    public List<ProfilerDebug> dividedList;

    [System.Serializable]
    public class ProfilerDebug {
        public string name;
        public List<string> lines;
    }

    [Header("Profiler Variables")]
    public GameObject targetUIWrapper;
    public RectTransform targetParent;
    public Text targetTextContainer;
    /// <summary>
    /// Invisible clone used only for measuring; SetupProfilerChopper creates it and CleanUp
    /// destroys it.
    /// </summary>
    Text targetTextSizer;
    ContentSizeFitter csf;

    IEnumerator divideAllIEnu;

    /// <summary>
    /// Width limit for one line; setup replaces it with the container's width, so 290 applies only
    /// when there is no container.
    /// </summary>
    float horizontalWidth = 290f;

    public void Start() {
        if (_api == null) {
            _api = Singleton<DollhouseAPI>.Instance;
        }
        if (_gc == null) {
            _gc = _api.gameManager;
        }

        _api.cluesChopper = this;

        if (divideAllIEnu != null) {
            StopCoroutine(divideAllIEnu);
            divideAllIEnu = null;
        }
    }

    void SetupProfilerChopper() {
        if (debugging) { dividedList = new List<ProfilerDebug>(); }

        if (targetTextContainer != null) {
            horizontalWidth = targetTextContainer.rectTransform.sizeDelta.x;

            if (targetTextSizer == null) {
                targetTextSizer = Instantiate(targetTextContainer);
                if (targetParent != null)
                    targetTextSizer.rectTransform.SetParent(targetParent);
                targetTextSizer.rectTransform.localScale = Vector3.one;
                // A clear colour keeps the measuring text invisible while it sits in the UI.
                targetTextSizer.color = Color.clear;
                targetTextSizer.text = string.Empty;

                targetTextSizer.gameObject.AddComponent(typeof(ContentSizeFitter));
                csf = targetTextSizer.GetComponent<ContentSizeFitter>();
                // Preferred-size horizontal fitting makes sizeDelta.x equal the text's own width,
                // which EntrySplitter compares against horizontalWidth.
                csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
        }

        // The wrapper is made active so the sizing text lies in an active hierarchy while it is
        // measured.
        if (targetUIWrapper != null && !targetUIWrapper.activeInHierarchy) {
            targetUIWrapper.SetActive(true);
        }
    }

    public void DivideTarget(KillableCharType character) {
        Debug.Log(">>> DIVIDE TARGET: " + character);

        if (divideAllIEnu != null) {
            StopCoroutine(divideAllIEnu);
            divideAllIEnu = null;
        }
        SetupProfilerChopper();

        CharacterClues clues = _api.charactersData.GetClues(character, true);
        if (clues != null) {
            clues.entries.Clear();

            // The localized string replaces entry only when it is non-empty; otherwise the
            // existing entry text is split.
            string localString = _api.local.GetStringValue(clues.localID, string.Empty);
            if (localString != null && localString.Length > 0) {
                clues.entry = localString;
            }

            clues.entries = EntrySplitter(clues.entry);
        }

        CleanUp();
    }

    public void DivideAllClues() {
        if (targetUIWrapper != null) {
            targetUIWrapper.SetActive(true);
        }

        if (divideAllIEnu != null) {
            StopCoroutine(divideAllIEnu);
        }

        divideAllIEnu = _DivideAllClues();
        StartCoroutine(divideAllIEnu);
    }

    IEnumerator _DivideAllClues() {
        SetupProfilerChopper();

        // Waits frame by frame until the localization service exists, because EntrySplitter needs
        // it.
        while (_api.local == null) {
            yield return new WaitForEndOfFrame();
        }

        if (_api && _api.local) {
            foreach (KillableCharType character in System.Enum.GetValues(typeof(KillableCharType))) {
                CharacterClues clu1 = _api.charactersData.GetClues(character, true);
                if (clu1 != null) {
                    clu1.entries.Clear();

                    string localString = _api.local.GetStringValue(clu1.localID, string.Empty);
                    if (localString != null && localString.Length > 0) {
                        clu1.entry = localString;
                    }

                    clu1.entries = EntrySplitter(clu1.entry);
                }

                CharacterClues clu2 = _api.charactersData.GetClues(character, true);
                if (clu2 != null && clu1 != null) {
                    clu2.entries = clu1.entries;

                }

                // Yields after each character to spread the measuring over frames.
                yield return new WaitForEndOfFrame();
            }

            CharacterClues mp_clues = _api.charactersData.mpClues;
            if (mp_clues != null) {
                mp_clues.entries.Clear();

                string localString = _api.local.GetStringValue(mp_clues.localID, string.Empty);
                if (localString != null && localString.Length > 0) {
                    mp_clues.entry = localString;
                }

                mp_clues.entries = EntrySplitter(mp_clues.entry);
            }

            foreach (SpecialKillableType specialKk in System.Enum.GetValues(typeof(SpecialKillableType))) {
                SpecialKillableCharacterContainer specialContainer = _api.charactersData.GetSpecialCharcterContainer(specialKk);
                specialContainer.clues.entries.Clear();

                string localString = _api.local.GetStringValue(specialContainer.clues.localID, string.Empty);
                if (localString != null && localString.Length > 0) {
                    specialContainer.clues.entry = localString;
                }

                specialContainer.clues.entries = EntrySplitter(specialContainer.clues.entry);
            }

            CharacterClues ep_clues = _api.charactersData.epilogueBurnedClues;
            if (ep_clues != null) {
                ep_clues.entries.Clear();

                string localString = _api.local.GetStringValue(ep_clues.localID, string.Empty);
                if (localString != null && localString.Length > 0) {
                    ep_clues.entry = localString;
                }

                ep_clues.entries = EntrySplitter(ep_clues.entry);
            }
        }

        CleanUp();

        // Cleared so a later DivideAllClues does not try to stop a finished coroutine.
        divideAllIEnu = null;
    }

    /// <summary>
    /// Example with width 100 and each word about 40 wide, input "aa bb cc": "aa" fits and the
    /// buffer becomes "aa "; "aa bb" is about 90 wide, so the buffer becomes "aa bb "; "aa bb cc"
    /// is about 140 wide, so "aa bb" is stored without its trailing space and the buffer becomes
    /// "cc ". The final line is added as "cc ", keeping its trailing space.
    /// </summary>
    public List<string> EntrySplitter(string input) {
        string totalString = input;
        List<string> results = new List<string>();
        string lineBuffer = string.Empty;
        string[] separatedWords = null;
        Vector2 sizeDelta;

        bool isCurrentLocalDoingSpaceless = _api.local.IsCurrentLanguageSpaceless();

        // Bare newlines become "\r\n", so splitting on '\n' leaves "\r" at the end of the word
        // before each break. For example, "one\ntwo" splits into "one\r" and "two", and the "\r"
        // forces a new line before "two". Text that already contains any "\r" is left as it is.
        if (!totalString.Contains("\r")) { totalString = totalString.Replace("\n", "\r\n"); }

        if (isCurrentLocalDoingSpaceless) {
            // Each character becomes its own token for languages without spaces. Newline and space
            // slots stay null, and a null token concatenates as an empty string, so those slots
            // add nothing.
            char[] chArr = totalString.ToCharArray();
            separatedWords = new string[chArr.Length];
            for (int i = 0; i < chArr.Length; i++) {
                if (chArr[i] != '\n' && chArr[i] != ' ') {
                    separatedWords[i] = chArr[i].ToString();
                }
            }
        } else {
            separatedWords = totalString.Split(' ', '\n');
        }

        if (targetTextSizer == null) {
            SetupProfilerChopper();
        }

        for (int i = 0; i < separatedWords.Length; i++) {
            targetTextSizer.text = (lineBuffer) + separatedWords[i];
            csf.SetLayoutHorizontal();

            sizeDelta = targetTextSizer.rectTransform.sizeDelta;

            // Flushes when adding the word overflows the width, or when the buffer ends a source
            // line with "\r".
            if (sizeDelta.x > horizontalWidth || lineBuffer.Contains("\r")) {
                if (lineBuffer.Trim().Length > 0) {
                    // The trailing space appended after each word is dropped for spaced languages;
                    // spaceless text has none to drop.
                    results.Add(lineBuffer.Substring(0, lineBuffer.Length - (isCurrentLocalDoingSpaceless ? 0 : 1)));
                } else {
                    // A buffer holding only whitespace such as "\r " comes from a blank source
                    // line. For example, "a\n\nb" yields "a\r\r" and then "b ", which keeps the
                    // empty line as an extra "\r".
                    if (results.Count > 0) {
                        results[results.Count - 1] += "\r";
                    }
                }
                lineBuffer = separatedWords[i] + (isCurrentLocalDoingSpaceless ? string.Empty : " ");
            } else {
                lineBuffer = (lineBuffer) + separatedWords[i] + (isCurrentLocalDoingSpaceless ? string.Empty : " ");
            }
        }
        if (lineBuffer.Trim().Length > 0) {
            results.Add(lineBuffer);
        }

        return results;
    }

    void CleanUp() {
        // Assumes the sizer exists, which every caller ensures through SetupProfilerChopper.
        Destroy(targetTextSizer.gameObject);
        targetTextSizer = null;
        csf = null;

        if (targetUIWrapper != null && targetUIWrapper.activeInHierarchy) {
            targetUIWrapper.SetActive(false);
        }
    }
}
