/*
 * Loads translations from XML TextAssets under Resources and serves localized strings and fonts by
 * entry id. StartLocalizationAPI runs the full sequence: CheckLocalizationCopy reads file paths
 * from the mapping asset, _ReadLanguagesAvailable scans those files for language elements to build
 * languageTable, and _SetupLocalization picks the active language and fills translationTable from
 * its files. languageTable must exist before _SetupLocalization, GetLanguages, SetCurrentLanguage
 * and similar methods run, or they hit a null dictionary. The chosen language is kept in
 * PlayerPrefs under "Language", and each load raises LanguageChangeEvent so listeners can redraw.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// One translated entry. Its id comes from the entry element's id attribute, and value and font
/// come from the trimmed text of its child elements; each stays empty when its child is absent.
/// </summary>
[System.Serializable]
public class LanguageEntryInfo
{
    public string id = string.Empty;
    public string value = string.Empty;
    public string font = string.Empty;
}

/// <summary>
/// Links the font id named in an entry's font text to a Font asset, matched by GetFont.
/// </summary>
[System.Serializable]
public class FontID
{
    public string id;
    public Font font;
}

[DisallowMultipleComponent]
public class LocalizationAPI : MonoBehaviour
{
    /// <summary>
    /// When set, GetStringValue and the text helper's startup write skip warnings about missing
    /// ids.
    /// </summary>
    [SerializeField] private bool ignoreWarning;
    public bool ignoreLocalizationWarnings { get { return ignoreWarning; } }

    private string localizationFolder = "Language Files";
    /// <summary>
    /// The folder and mapping file are relative to Resources for Resources.Load, while
    /// resourcesFolder is appended to Application.dataPath for direct disk access in
    /// SetupLocalizationMappingFile.
    /// </summary>
    private string resourcesFolder = "/Localization/Resources/";
    private string localizationMappingFile = "Files/localization_files";

    public FontID[] fontList;
    
    /// <summary>
    /// Lowercase language keys, compared exactly against GetCurrentLanguageKey by
    /// IsCurrentLanguageSpaceless.
    /// </summary>
    public string[] spacelessLanguages;

    /// <summary>
    /// When true, _SetupLocalization loads targetLanguageKey instead of the saved preference and
    /// does not write PlayerPrefs.
    /// </summary>
    public bool forceLanguage = false;
    public string targetLanguageKey;

    /// <summary>
    /// Inspector toggle: Update reloads the current language once, then clears the flag.
    /// </summary>
    public bool forceLanguageChangeDebug = false;

    /// <summary>
    /// Trimmed lines of the mapping file, one Resources path per XML file; blank lines stay as
    /// empty strings.
    /// </summary>
    private string[] languageFilesPath;

    /// <summary>
    /// Keyed by lowercased language id.
    /// </summary>
    private Dictionary<string, LanguageInfo> languageTable;
    /// <summary>
    /// Keyed by entry id exactly as written in the XML, so lookups are case sensitive.
    /// </summary>
    private Dictionary<string, LanguageEntryInfo> translationTable;

    private string defaultLanguage = "en";

    /// <summary>
    /// Raised after a language is loaded; the text helpers and UpdateCharactersData subscribe to
    /// it.
    /// </summary>
    public System.Action LanguageChangeEvent;
    /// <summary>
    /// Relays DollhouseAPI.ControlsUpdate to listeners of this component.
    /// </summary>
    public System.Action ControllerUpdateEvent;

    /// <summary>
    /// Registers this instance as DollhouseAPI.local. LocalizationTextHelper reads that in its own
    /// Start, so helpers that start before this one get a null reference.
    /// </summary>
    public void Start()
    {
        Singleton<DollhouseAPI>.Instance.ControlsUpdate += ControllerUpdate;
        LanguageChangeEvent += UpdateCharactersData;
        Singleton<DollhouseAPI>.Instance.local = this;
    }

    private void Update()
    {
        // This needs languageTable to exist already, because _SetupLocalization reads it.
        if (forceLanguageChangeDebug)
        {
            forceLanguageChangeDebug = false;
            _SetupLocalization();
        }
    }

    /// <summary>
    /// Order matters: the paths must be read before languages are scanned, and languages must be
    /// scanned before one can be chosen.
    /// </summary>
    public void StartLocalizationAPI()
    {
        Debug.Log("Starting Localization API");
        CheckLocalizationCopy();
        _ReadLanguagesAvailable();
        _SetupLocalization();
    }

    private void ControllerUpdate()
    {
        if (ControllerUpdateEvent != null)
        {
            ControllerUpdateEvent.Invoke();
        }
    }

    /// <summary>
    /// Debug helper that logs every entry of translationTable.
    /// </summary>
    private void DictionaryChecker()
    {
        if (translationTable != null)
        {
            string[] keys = new string[translationTable.Keys.Count];
            translationTable.Keys.CopyTo(keys, 0);
            Debug.Log("=====  Translation Table  =====");
            for (int i = 0; i < keys.Length; i++)
            {
                Debug.Log("New Entry");
                Debug.Log(">>> Key: " + translationTable[keys[i]].id);
                Debug.Log(">>> Font: " + translationTable[keys[i]].font);
                Debug.Log(">>> Value: " + translationTable[keys[i]].value);
            }
        }
        else
        {
            Debug.Log("Translation table missing");
        }
    }

    /// <summary>
    /// The public entry points re-read the mapping file first, so languageFilesPath matches the
    /// current asset.
    /// </summary>
    public void ReadLanguagesAvailable()
    {
        CheckLocalizationCopy();
        _ReadLanguagesAvailable();
    }

    /// <summary>
    /// Rebuilds languageTable from every listed file. A file may declare several languages and a
    /// language may span several files, so each path is added to every language it contains.
    /// Example: if a.xml holds en and fr and b.xml holds en, then en gets both paths and fr gets
    /// only a.xml.
    /// </summary>
    private void _ReadLanguagesAvailable()
    {
        if (languageTable == null)
        {
            languageTable = new Dictionary<string, LanguageInfo>();
        }
        else
        {
            languageTable.Clear();
        }

        foreach (string path in languageFilesPath)
        {
            // Skips blank lines from the mapping file.
            if (path.Length > 0)
            {
                // A missing asset, a language element without an id, or malformed XML throws here.
                // The catch logs once and the rest of that file is skipped, while languages
                // already recorded from it stay.
                try
                {
                    TextAsset xmlFile = Resources.Load<TextAsset>(path);
                    MemoryStream ms = new MemoryStream(xmlFile.bytes);
                    XmlReader reader = XmlReader.Create(ms);

                    while (reader.ReadToFollowing("language"))
                    {
                        string id = reader.GetAttribute("id").ToLower();

                        if (!languageTable.ContainsKey(id))
                        {
                            LanguageInfo info = new LanguageInfo();
                            info.id = id;
                            info.name = string.Empty;
                            info.filePaths = new List<string>();
                            languageTable.Add(id, info);
                        }

                        languageTable[id].filePaths.Add(path);

                        // The first non-empty display attribute seen for a language becomes its
                        // name; later files cannot replace it.
                        if (string.IsNullOrEmpty(languageTable[id].name))
                        {
                            string display = reader.GetAttribute("display");
                            if (display == null || display == string.Empty)
                            {
                                languageTable[id].name = string.Empty;
                            }
                            else
                            {
                                languageTable[id].name = display;
                            }
                        }
                    }

                    Resources.UnloadAsset(xmlFile);
                    ms.Close();
                    reader.Close();
                }
                catch
                {
                    Debug.Log("XML reader broke at _ReadLanguagesAvailable");
                }
            }
        }
    }

    public void SetupLocalization()
    {
        CheckLocalizationCopy();
        _SetupLocalization();
    }

    /// <summary>
    /// Chooses the language, then merges entries from every file listed for it into
    /// translationTable.
    /// </summary>
    private void _SetupLocalization()
    {
        string language = string.Empty;
        if (forceLanguage)
        {
            language = targetLanguageKey.ToLower();
        }
        else
        {
            // Example: a saved "FR" becomes "fr". If fr is not in languageTable, "en" is used and
            // written back, so the stored preference always names a known language.
            language = PlayerPrefs.GetString("Language", defaultLanguage).ToLower();
            if (!languageTable.ContainsKey(language))
            {
                language = defaultLanguage;
            }
            PlayerPrefs.SetString("Language", language);
        }

        // If the forced key is not in languageTable, or even the default is absent, nothing is
        // loaded and LanguageChangeEvent is not raised.
        if (languageTable.ContainsKey(language))
        {
            List<string> paths = languageTable[language].filePaths;

            // Entries are added or replaced by id and never removed. Ids missing from the new
            // language keep their earlier text, and later files override earlier ones for the same
            // id.
            if (translationTable == null)
            {
                translationTable = new Dictionary<string, LanguageEntryInfo>();
            }

            foreach (string path in paths)
            {
                try
                {
                    TextAsset xmlFile = Resources.Load<TextAsset>(path);
                    MemoryStream ms = new MemoryStream(xmlFile.bytes);
                    XmlReader reader = XmlReader.Create(ms);

                    // get remembers whether the last opened child element was value or font, so
                    // the following text node goes into the matching field.
                    string id, get = string.Empty;
                    while (reader.ReadToFollowing("language"))
                    {
                        id = reader.GetAttribute("id").ToLower();

                        // Files can hold other languages' blocks; only the block whose id matches
                        // is parsed.
                        if (!string.IsNullOrEmpty(id) && id == language)
                        {
                            // ReadSubtree limits reading to the contents of this language element.
                            XmlReader subreader = reader.ReadSubtree();

                            LanguageEntryInfo info = null;
                            while (subreader.Read())
                            {
                                switch (subreader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        switch (subreader.Name)
                                        {
                                            case "entry":
                                                info = new LanguageEntryInfo();
                                                info.id = subreader.GetAttribute("id");
                                                break;
                                            case "value":
                                            case "font":
                                                get = subreader.Name.ToLower();
                                                break;
                                        }
                                        break;
                                    // An entry is stored only when its closing tag is reached. An
                                    // entry with no id attribute makes ContainsKey throw on null,
                                    // which ends parsing of that file through the catch.
                                    case XmlNodeType.EndElement:
                                        if (subreader.Name == "entry" && info != null)
                                        {
                                            if (translationTable.ContainsKey(info.id))
                                            {
                                                translationTable[info.id] = info;
                                            }
                                            else
                                            {
                                                translationTable.Add(info.id, info);
                                            }
                                            info = null;
                                        }
                                        break;
                                    // Text is trimmed, so XML indentation around values does not
                                    // reach the UI.
                                    case XmlNodeType.Text:
                                        if (info != null)
                                        {
                                            switch (get)
                                            {
                                                case "value":
                                                    info.value = subreader.Value.Trim();
                                                    break;
                                                case "font":
                                                    info.font = subreader.Value.Trim();
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    Debug.Log("XML reader broke at _SetupLocalization");
                }
            }

            // Raised once per load, after all files for the language have been tried, even if some
            // of them failed.
            if (LanguageChangeEvent != null)
            {
                LanguageChangeEvent.Invoke();
            }
        }
    }

    /// <summary>
    /// Scans the folder on disk for .xml files and writes their Resources-relative paths, without
    /// extension, one per line, to the mapping text file that CheckLocalizationCopy reads. Example:
    /// menu.xml in that folder becomes the line "Language Files/menu".
    /// </summary>
    public void SetupLocalizationMappingFile()
    {
        if (Directory.Exists(Application.dataPath + resourcesFolder + localizationFolder))
        {
            string[] files = Directory.GetFiles(Application.dataPath + resourcesFolder + localizationFolder);

            string fileName;

            List<string> mapFiles = new List<string>();
            try
            {
                foreach (string file in files)
                {
                    if (Path.GetExtension(file) == ".xml")
                    {
                        fileName = Path.GetFileNameWithoutExtension(file);
                        mapFiles.Add(localizationFolder + "/" + fileName);
                    }
                }

                string[] mapFilesFinal = mapFiles.ToArray();
                File.WriteAllLines(Application.dataPath + resourcesFolder + localizationMappingFile + ".txt", mapFilesFinal);
                Debug.Log("Localization mapping file created with " + mapFilesFinal.Length + " lines.");
            }
            catch
            {
                Debug.Log("Setting up localization mapping file failed");
            }
        }
    }

    /// <summary>
    /// Loads the mapping asset and splits it into trimmed paths; Trim also strips any carriage
    /// return before each newline. If the asset is absent, mapFile is null and the text access
    /// throws.
    /// </summary>
    private void CheckLocalizationCopy()
    {
        TextAsset mapFile = Resources.Load<TextAsset>(localizationMappingFile);
        languageFilesPath = mapFile.text.Split('\n');

        for (int i = 0; i < languageFilesPath.Length; i++)
        {
            languageFilesPath[i] = languageFilesPath[i].Trim();
        }
        Resources.UnloadAsset(mapFile);
    }

    /// <summary>
    /// Returns display names in the dictionary's key order; a language without a display attribute
    /// yields an empty string.
    /// </summary>
    public string[] GetLanguages()
    {
        string[] output = new string[languageTable.Keys.Count];
        string[] keys = new string[languageTable.Keys.Count];
        languageTable.Keys.CopyTo(keys, 0);

        for (int i = 0; i < output.Length; i++)
        {
            output[i] = languageTable[keys[i]].name;
        }

        return output;
    }

    /// <summary>
    /// Expects a lowercase key, because languageTable keys are lowercased; an unknown key gives an
    /// empty string.
    /// </summary>
    public string GetLanguage(string key)
    {
        string output = string.Empty;

        if(languageTable.ContainsKey(key))
        {
            output = languageTable[key].name;
        }

        return output;
    }

    /// <summary>
    /// Reads the saved preference, which the forceLanguage path does not write, so with
    /// forceLanguage set this may not name the loaded language.
    /// </summary>
    public string GetCurrentLanguage()
    {
        return GetLanguage(PlayerPrefs.GetString("Language", defaultLanguage).ToLower());
    }

    public string GetCurrentLanguageKey()
    {
        return PlayerPrefs.GetString("Language", defaultLanguage).ToLower();
    }

    /// <summary>
    /// Maps a display name back to its id and applies it. If several languages share the name, the
    /// last in key order wins. With no match it falls back to the default id, and if that is absent
    /// too, the empty key makes SetCurrentLanguageWithKey do nothing.
    /// </summary>
    public void SetCurrentLanguage(string input)
    {
        string key = string.Empty;
        string[] keys = new string[languageTable.Keys.Count];
        languageTable.Keys.CopyTo(keys, 0);

        //See if we can find a match by name
        foreach(string str in keys)
        {
            if(languageTable[str].name == input)
            {
                key = languageTable[str].id;
            }
        }

        //If none found, default to english
        if(string.IsNullOrEmpty(key))
        {
            foreach (string str in keys)
            {
                if (languageTable[str].id == defaultLanguage)
                {
                    key = languageTable[str].id;
                }
            }
        }

        SetCurrentLanguageWithKey(key);
    }

    /// <summary>
    /// Only known ids are saved and loaded. The preference is saved before _SetupLocalization reads
    /// it back, unless forceLanguage overrides it.
    /// </summary>
    public void SetCurrentLanguageWithKey(string input)
    {
        if(languageTable.ContainsKey(input.ToLower()))
        {
            PlayerPrefs.SetString("Language", input.ToLower());
            _SetupLocalization();
        }
    }

    /// <summary>
    /// Compares against the saved key, so entries in spacelessLanguages must be lowercase ids like
    /// those in languageTable.
    /// </summary>
    public bool IsCurrentLanguageSpaceless()
    {
        if (spacelessLanguages != null)
        {
            string nameCheck = GetCurrentLanguageKey();
            for (int i = 0; i < spacelessLanguages.Length; i++)
            {
                if (spacelessLanguages[i] == nameCheck)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns defaultText when id is null, the table is not loaded yet, or the id is unknown; only
    /// the unknown-id case logs a warning.
    /// </summary>
    public string GetStringValue(string id, string defaultText = "")
    {
        string output = defaultText;
        if (id != null && translationTable != null)
        {
            if (translationTable.ContainsKey(id))
            {
                output = translationTable[id].value;
            }
            else
            {
                if (!ignoreWarning)
                {
                    Debug.LogWarning("Could not find translation string for id: " + id);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// filler replaces {0} in the translation. A translation with a higher placeholder index makes
    /// string.Format throw, and an unknown id yields an empty string.
    /// </summary>
    public string GetStringValueFormat(string id, string filler)
    {
        string get = GetStringValue(id, string.Empty);
        if (get == null)
        {
            get = string.Empty;
        }
        else
        {
            get = string.Format(get, filler);
        }
        return get;
    }

    /// <summary>
    /// Results line up with the input array; unknown ids give empty strings.
    /// </summary>
    public string[] GetStringValues(string[] id)
    {
        string[] output = new string[id.Length];
        for (int i = 0; i < id.Length; i++)
        {
            output[i] = GetStringValue(id[i], string.Empty);
        }

        return output;
    }

    /// <summary>
    /// Looks up the entry's font id in fontList. If several FontID items share that id, the last
    /// one wins, and null is returned when nothing matches.
    /// </summary>
    public Font GetFont(string id)
    {
        Font output = null;
        if (id != null  && translationTable != null)
        {
            if(translationTable.ContainsKey(id))
            {
                string fontID = translationTable[id].font;
                for (int i = 0; i < fontList.Length; i++)
                {
                    if (fontID == fontList[i].id)
                    {
                        output = fontList[i].font;
                    }
                }
            }
        }
        return output;
    }

    public Font[] GetFonts(string[] id)
    {
        Font[] fonts = new Font[id.Length];
        for (int i = 0; i < id.Length; i++)
        {
            fonts[i] = GetFont(id[i]);
        }
        return fonts;
    }

    /// <summary>
    /// Runs on each LanguageChangeEvent and asks the clue chopper, if present, to re-divide all
    /// clues.
    /// </summary>
    private void UpdateCharactersData()
    {
        DollhouseAPI api = Singleton<DollhouseAPI>.Instance;

        if (api.cluesChopper != null)
        {
            api.cluesChopper.DivideAllClues();
        }
    }
}
