using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace Evrivik.RCTM.L10N
{
    /// <summary>
    /// The game's texts in the current language, read from the string table
    /// Resources/Localization/&lt;language&gt;.json (an object of key: text), and the number formats
    /// the game shows. A key missing from the table gives the key itself.
    /// </summary>
    public class Localization
    {
        public enum Language
        {
            English,
            French,
            Italian,
            German,
            Spanish,
            PortugueseBR,
            Dutch,
            Russian,
        }

        private const string TABLE_FOLDER = "Localization/";

        private static Localization instance;

        public static Localization Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Localization();
                }
                return instance;
            }
        }

        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private bool isLoaded;

        /// <summary>
        /// True while the language's table is being read.
        /// </summary>
        public bool isLoadingLanguage;

        public Language CurrentLanguage { get; private set; }

        private static readonly CultureInfo numberCulture = CultureInfo.InvariantCulture;

        private Localization()
        {
            CurrentLanguage = Language.English;
        }

        /// <summary>
        /// Reads the current language's table. Only English ships, so that is the language.
        /// </summary>
        public void Initialize()
        {
            LoadLanguage(Language.English);
        }

        private void LoadLanguage(Language language)
        {
            isLoadingLanguage = true;
            strings.Clear();
            string tableName = language == Language.English ? "en" : language.ToString();
            TextAsset table = UnityEngine.Resources.Load<TextAsset>(TABLE_FOLDER + tableName);
            if (table != null && !string.IsNullOrEmpty(table.text))
            {
                Dictionary<string, string> read = JsonSerializer.Deserialize<Dictionary<string, string>>(table.text);
                foreach (KeyValuePair<string, string> pair in read)
                {
                    strings[pair.Key] = pair.Value;
                }
            }
            else
            {
                Debug.LogWarning("Localization: no string table for " + language);
            }
            CurrentLanguage = language;
            isLoaded = true;
            isLoadingLanguage = false;
        }

        public string GetLocalizedString(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            if (!isLoaded)
            {
                Initialize();
            }
            string text;
            return strings.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// An amount of coins or tickets, with thousands separators.
        /// </summary>
        public string StringFormatGameCurrency(int value)
        {
            return value.ToString("N0", numberCulture);
        }

        public string StringFormatGameCurrency(float value)
        {
            return StringFormatGameCurrency(Mathf.RoundToInt(value));
        }

        /// <summary>
        /// A price in money, with its currency sign.
        /// </summary>
        public string StringFormatGameCurrencyWithSign(float value)
        {
            return "$" + value.ToString("0.00", numberCulture);
        }

        /// <summary>
        /// A percentage given from 0 to 100.
        /// </summary>
        public string StringFormatPercentage(float value)
        {
            return Mathf.RoundToInt(value).ToString(numberCulture) + "%";
        }

        public string StringFormatIntPercentage(int value)
        {
            return value.ToString(numberCulture) + "%";
        }

        /// <summary>
        /// The park's value. Shortened, large values read as thousands (K) or millions (M) with
        /// one decimal; otherwise the whole number with thousands separators.
        /// </summary>
        public string StringFormatParkValue(float value, bool shortened = true)
        {
            if (shortened && Mathf.Abs(value) >= 1000000f)
            {
                return (value / 1000000f).ToString("0.#", numberCulture) + "M";
            }
            if (shortened && Mathf.Abs(value) >= 10000f)
            {
                return (value / 1000f).ToString("0.#", numberCulture) + "K";
            }
            return Mathf.RoundToInt(value).ToString("N0", numberCulture);
        }
    }
}
