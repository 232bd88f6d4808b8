/*
 * Loads the text table for the current language from a JSON resource and answers lookups by ID
 * through static methods that use a single registered instance. Awake registers that instance, and
 * Start picks the language from Steam when the Steam API is initialized. Each language change
 * reloads synchronously from Resources. When Patchable reports that the language file is not
 * vanilla, a coroutine then replaces the table with the patched copy. Registered callbacks run
 * after each load, so listeners can be called twice for one change. The static methods need a live
 * LocalisationSystem.
 */
using UnityEngine;
using ExtensionMethods;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;
using UnityEngine.UI;
using Patchable;
using Steamworks;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine.Profiling;

public class LocalisationSystem : MonoBehaviour
{
    private LocalisationDB m_localisationDB = null;

    private Language m_currentLanguage = Language.EnglishUK;

    private static LocalisationSystem m_localisationSystem = null;

    /// <summary>
    /// Compares IDs with == and hashes by their integer value; LocalisationDB hands it to its
    /// dictionary.
    /// </summary>
    public class LocalisationIDEqualityComparer : IEqualityComparer<LocalisationID>
    {
        private static LocalisationIDEqualityComparer defaultInstance;
        public static LocalisationIDEqualityComparer Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new LocalisationIDEqualityComparer();
                }
                return defaultInstance;
            }
        }
        public bool Equals(LocalisationID x, LocalisationID y)
        {
            return x == y;
        }

        public int GetHashCode(LocalisationID obj)
        {
            return (int)obj;
        }
    }

    public class LocalisationDB
    {
        /// <summary>
        /// Json.NET fills this public field by name. With default settings it adds into the
        /// existing dictionary, which keeps the comparer above.
        /// </summary>
        public Dictionary<LocalisationID, string> m_localisedTextDB = new Dictionary<LocalisationID, string>(LocalisationIDEqualityComparer.Default);
    }

    public static bool LocalisationsLoaded
    {
        get
        {
            // False before Awake, after OnDestroy, and whenever the last synchronous load failed,
            // since LoadLocalisationDB clears the table before trying.
            return m_localisationSystem != null && m_localisationSystem.m_localisationDB != null;
        }
    }

    void Awake()
    {
        // A second instance is reported but still takes over the static reference, so the last one
        // to wake wins.
        if (m_localisationSystem != null)
        {
            Debug.LogError("More than one LocalisationSystem exists. Why would you do this?", this);
        }

        m_localisationSystem = this;
    }

    // Use this for initialization
    void Start() {
        // Does nothing without Steam. The table then stays unloaded, and GetText returns the
        // not-found marker until SetCurrentLanguage is called.
        SetSystemLanguage();
        Patchable.System.OnPatchablesUpdated += new Action(OnPatchablesUpdated);
    }

    void OnPatchablesUpdated()
    {
        if (!Patchable.File.IsVanillaVersion("Localisation/" + m_currentLanguage.ToString() + ".json"))
        {
            StartCoroutine(LoadAndPatchLocalisationDB());
        }
    }

    private void OnDestroy()
    {
        m_localisationSystem = null;
        // Removing a new Action works because delegates compare equal by target and method.
        Patchable.System.OnPatchablesUpdated -= new Action(OnPatchablesUpdated);
    }

    /// <summary>
    /// A missing asset throws on textAsset.text and is logged as a warning, which leaves the table
    /// null. IOExceptions are dropped without any log. The callbacks run whether or not loading
    /// succeeded.
    /// </summary>
    private void LoadLocalisationDB() {
        m_localisationDB = null;

        try {
            TextAsset textAsset = (UnityEngine.TextAsset)Resources.Load("Localisation/" + m_currentLanguage.ToString(), typeof(TextAsset));

            using (StringReader file = new StringReader(textAsset.text))
            {
                JsonSerializer serializer = new JsonSerializer();
                m_localisationDB = (LocalisationDB)serializer.Deserialize(file, typeof(LocalisationDB));
            }

            if (!Patchable.File.IsVanillaVersion("Localisation/" + m_currentLanguage.ToString() + ".json"))
            {
                // The vanilla table is usable at once; the patched one replaces it when the
                // coroutine finishes.
                StartCoroutine(LoadAndPatchLocalisationDB());
            }
        }
        catch (System.IO.IOException) {}
        catch (System.Exception ex)
        {
            Debug.LogWarning(string.Format("LoadLocalisationDB failed loading.\n{0}", ex.ToString()));
        }

        if (m_languageChangedCallbacks != null)
        {
            m_languageChangedCallbacks();
        }
    }

    /// <summary>
    /// If deserializing fails, the previous table is kept and the callbacks still run. If the
    /// contents are empty, nothing changes and no callback runs.
    /// </summary>
    IEnumerator LoadAndPatchLocalisationDB()
    {
        var readAllText = this.StartCoroutine<string>(Patchable.File.ReadAllText(string.Format("Localisation/{0}.json", m_currentLanguage)));
        yield return readAllText.coroutine;
        string fileContents = readAllText.Value;

        if (!string.IsNullOrEmpty(fileContents))
        {
            using (StringReader file = new StringReader(fileContents))
            {
                JsonSerializer serializer = new JsonSerializer();
                try
                {
                    m_localisationDB = (LocalisationDB)serializer.Deserialize(file, typeof(LocalisationDB));
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("Failed to deserialize localisation database");
                    Debug.LogException(ex);
                }

                if (m_languageChangedCallbacks != null)
                {
                    m_languageChangedCallbacks();
                }
            }
        }
    }

    private string GetLocalisedText(LocalisationID localisationID)
    {
        string ret;
        // An ID missing from the table, or mapped to an empty string, gives the not-found marker.
        // Only EMPTY_STRING may map to an empty string.
        if (LocalisationSystem.LocalisationsLoaded && m_localisationDB.m_localisedTextDB.TryGetValue(localisationID, out ret) && (string.IsNullOrEmpty(ret) == false || localisationID == LocalisationID.EMPTY_STRING))
        {
            return ret;
        }
        else
        {
            return "LOCALISED_TEXT_NOT_FOUND";
        }
    }

    public static string GetText(LocalisationID localisationID)
    {
        // Throws a NullReferenceException if no LocalisationSystem instance is registered.
        return m_localisationSystem.GetLocalisedText(localisationID);
    }

    public static string GetLocalizedNumeralString(float number) {
        // "N" adds group separators and uses the current thread culture's default decimal digits,
        // not the game language. For example, 1234.5 becomes "1,234.50" under en-US.
        return number.ToString("N");
    }

    public static void SetUIText(Text textItem, LocalisationID localisationID, int SpacePadding = 0, bool convertToTitleCase = false)
    {
        // Pads both sides equally: SpacePadding 2 with "Play" gives "  Play  ". Zero or a negative
        // value adds nothing, and title casing happens before the padding.
        string Spaces = string.Empty;

        for (int i = 0; i < SpacePadding; i++)
        {
            Spaces += " ";
        }

        if (convertToTitleCase) {
            textItem.text = Spaces + ConvertToTitleCase(GetText(localisationID)) + Spaces;
        }
        else {
            textItem.text = Spaces + GetText(localisationID) + Spaces;
        }
    }

    private void SetCurrentLanguage(SystemLanguage systemLanguage)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.OnScreenLog, "SetCurrentLanguage(SystemLanguage.{0})", systemLanguage);

        // Every language without an assigning case, including those with empty cases, falls back
        // to EnglishUK.
        Language language = Language.EnglishUK;
        switch (systemLanguage)
        {
            case SystemLanguage.Afrikaans: { break; }
            case SystemLanguage.Arabic: { break; }
            case SystemLanguage.Basque: { break; }
            case SystemLanguage.Belarusian: { break; }
            case SystemLanguage.Bulgarian: { break; }
            case SystemLanguage.Chinese: { break; }
            case SystemLanguage.Czech: { break; }
            case SystemLanguage.Hungarian: { break; }
            case SystemLanguage.Icelandic: { break; }
            case SystemLanguage.Indonesian: { break; }
            case SystemLanguage.Japanese: { break; }
            case SystemLanguage.Korean: { break; }
            case SystemLanguage.Lithuanian: { break; }
            case SystemLanguage.Latvian: { break; }
            case SystemLanguage.Romanian: { break; }
            case SystemLanguage.Faroese: { break; }
            case SystemLanguage.SerboCroatian: { break; }
            case SystemLanguage.Slovak: { break; }
            case SystemLanguage.Unknown: { break; }
            case SystemLanguage.Ukrainian: { break; }
            case SystemLanguage.Vietnamese: { break; }
            case SystemLanguage.ChineseSimplified: { break; }
            case SystemLanguage.ChineseTraditional: { break; }
            case SystemLanguage.Catalan: { break; }
            case SystemLanguage.Estonian: { break; }
            case SystemLanguage.Greek: { break; }
            case SystemLanguage.Thai: { break; }
            case SystemLanguage.Turkish: { break; }
            case SystemLanguage.Hebrew: { break; }
            case SystemLanguage.Slovenian: { break;}
            case SystemLanguage.German: { language = Language.German; break; }
            case SystemLanguage.Danish: { language = Language.Danish; break; }
            case SystemLanguage.English: { language = Language.EnglishUK; break; }
            case SystemLanguage.Finnish: { language = Language.Finnish; break; }
            case SystemLanguage.French: { language = Language.French; break; }
            case SystemLanguage.Italian: { language = Language.Italian; break; }
            case SystemLanguage.Norwegian: { language = Language.Norwegian; break; }
            case SystemLanguage.Polish: { language = Language.Polish; break; }
            case SystemLanguage.Portuguese: { language = Language.Portuguese; break; }
            case SystemLanguage.Russian: { language = Language.Russian; break; }
            case SystemLanguage.Spanish: { language = Language.Spanish; break; }
            case SystemLanguage.Swedish: { language = Language.Swedish; break; }
            case SystemLanguage.Dutch: { language = Language.Dutch; break; }
            default: { break; }
        }

        SetCurrentLanguage(language);
    }

    public void SetCurrentLanguage(string steamLanguage)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.OnScreenLog, "SetCurrentLanguage({0})", steamLanguage);

        // Names are matched exactly and case-sensitively. Any other name selects EnglishUS, while
        // "english" selects EnglishUK.
        Language language = Language.EnglishUS;

        if (steamLanguage == "brazilian") { language = Language.PortugueseBrazil; }
        else if (steamLanguage == "danish") { language = Language.Danish; }
        else if (steamLanguage == "dutch") { language = Language.Dutch; }
        else if (steamLanguage == "english") { language = Language.EnglishUK; }
        else if (steamLanguage == "finnish") { language = Language.Finnish; }
        else if (steamLanguage == "french") { language = Language.French; }
        else if (steamLanguage == "german") { language = Language.German; }
        else if (steamLanguage == "italian") { language = Language.Italian; }
        else if (steamLanguage == "norwegian") { language = Language.Norwegian; }
        else if (steamLanguage == "polish") { language = Language.Polish; }
        else if (steamLanguage == "portuguese") { language = Language.Portuguese; }
        else if (steamLanguage == "russian") { language = Language.Russian; }
        else if (steamLanguage == "spanish") { language = Language.Spanish; }
        else if (steamLanguage == "swedish") { language = Language.Swedish; }

        SetCurrentLanguage(language);
    }

    private static string GetCurrentLanguageCultureCode()
    {
        // In this class the culture only feeds ConvertToTitleCase; unlisted languages use en-US.
        switch (GetCurrentLanguage())
        {
            case Language.Danish: { return "da-DK"; }
            case Language.German: { return "de-DE"; }
            case Language.EnglishUK: { return "en-GB"; }
            case Language.EnglishUS: { return "en-US"; }
            case Language.SpanishLatinAmerica: { return "es-MX"; }
            case Language.Spanish: { return "es-ES"; }
            case Language.FrenchCanada: { return "fr-CA"; }
            case Language.French: { return "fr-FR"; }
            case Language.Italian: { return "it-IT"; }
            case Language.Dutch: { return "nl-NL"; }
            case Language.Norwegian: { return "nn-NO"; }
            case Language.Polish: { return "pl-PL"; }
            case Language.PortugueseBrazil: { return "pt-BR"; }
            case Language.Portuguese: { return "pt-PT"; }
            case Language.Russian: { return "ru-RU"; }
            case Language.Finnish: { return "fi-FI"; }
            case Language.Swedish: { return "sv-SE"; }
            default: { return "en-US"; }
        }
    }

    public static void SetCurrentLanguage(Language language)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.OnScreenLog, "SetCurrentLanguage(Language.{0})", language);

        // Reloads synchronously and fires the callbacks before returning; any patched table
        // arrives later.
        m_localisationSystem.m_currentLanguage = language;
        m_localisationSystem.LoadLocalisationDB();
    }

    public static Language GetCurrentLanguage() { return m_localisationSystem.m_currentLanguage; }

    public delegate void LanguageChangedCallback();

    public static void AddLanguageChangedCallback(LanguageChangedCallback callback) {
        m_languageChangedCallbacks += callback;
    }

    public static void RemoveLanguageChangedCallback(LanguageChangedCallback callback) {
        m_languageChangedCallbacks -= callback;   
    }
    /// <summary>
    /// Static, so subscriptions outlive the instance until they are removed.
    /// </summary>
    static LanguageChangedCallback m_languageChangedCallbacks;

    // Sets the current language to the Steam game language
    internal static void SetSystemLanguage()
    {
        // SteamApps.GetCurrentGameLanguage returns Steam's lowercase language name, which the
        // string overload maps to a Language.
        if (m_localisationSystem != null && SteamManager.Initialized)
        {
            m_localisationSystem.SetCurrentLanguage(SteamApps.GetCurrentGameLanguage());
        }
    }

    public static string ConvertToTitleCase(string FixableText)
    {
        string CorrectedText = FixableText;
        // Passing false for useUserOverride takes the culture's default settings rather than the
        // user's customised ones. Lowering first matters because ToTitleCase leaves all-capital
        // words unchanged: "NEW GAME" becomes "new game" and then "New Game".
        TextInfo textInfo = new CultureInfo(GetCurrentLanguageCultureCode(), false).TextInfo;
        CorrectedText = textInfo.ToLower(CorrectedText); // if you're going from another language you may have weird capitilise properties that needs to be lowered
        CorrectedText = textInfo.ToTitleCase(CorrectedText);
        return CorrectedText;
    }
}
