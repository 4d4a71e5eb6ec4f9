/*
 * Holds the application's settings and stores them as indented JSON in config.txt under the app's
 * data path. Start is the entry point: it loads the file into this instance, and if loading fails
 * it applies built-in defaults and writes them out at once, then logs the settings with the SMS
 * key masked. LoadFromFile copies each field from a freshly deserialized Config rather than
 * replacing the object, so anyone holding this instance sees the loaded values. SaveToFile
 * encrypts the key on a shallow copy, so the value in memory stays decrypted. The Json attributes
 * on the fields decide which values are written and which are filled with defaults when they are
 * missing.
 */
using CalriTia.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;


namespace CalriTia.Data
{
    public class Config
    {
        [JsonIgnore]
        private readonly App _app = App.Instance;

        /// <summary>
        /// Used for the SMS key by LoadDefault and whenever the file holds an empty key; as a const
        /// it is never serialized.
        /// </summary>
        private const string DefaultVodafoneKey = "YOUR_VODAFONE_KEY";
        /// <summary>
        /// Used when the file has no language; it is also the DefaultValue of UiLanguage.
        /// </summary>
        public const string DefaultUiLanguage = "system";

        // Основные настройки
        public string UpdateUrl { get; set; }

        /// <summary>
        /// Members marked DefaultValueHandling.Ignore are left out of the file when they equal
        /// their default, e.g. ScannerJpegQuality 90. IgnoreAndPopulate also reads a missing
        /// member back as its default.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<int> LastDocMonthList;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int LastDocYear;
        /// <summary>
        /// DefaultValue has no JsonProperty handling here, so UiLanguage is written like any other
        /// field; an empty value is repaired by LoadFromFile instead.
        /// </summary>
        [DefaultValue(DefaultUiLanguage)]
        public string UiLanguage;

        // Сеть
        public string NetworkUrl;
        public int NetworkTimeout;

        // Рассылка SMS
        public string VodafoneUser;
        /// <summary>
        /// The field holds the decrypted key in memory; when the encrypted copy written by
        /// SaveToFile is empty, it is left out of the file.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string VodafoneKey;

        // Последний использованный Сканер
        public string ScannerSerialPort;
        public int ScannerSerialSpeed;
        /// <summary>
        /// ScannerJpegQuality, ScannerGain, ScannerWhite and ScannerExposure all use
        /// IgnoreAndPopulate, so a file without them still loads the LoadDefault values 90, 1, 90
        /// and 7874.
        /// </summary>
        [DefaultValue(90)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public int ScannerJpegQuality;
        /// <summary>
        /// Plain Ignore is enough here, because a missing member already reads back as the int
        /// default 0.
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ScannerGamma;
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public int ScannerGain;
        [DefaultValue(90)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public int ScannerWhite;
        [DefaultValue(7874)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public int ScannerExposure;
        /// <summary>
        /// There is no DefaultValue, so false is written and read like any other bool; LoadDefault
        /// sets it to true.
        /// </summary>
        public bool ScannerLed;

        // Последние использованные в поиске параметры
        public string LastWorkerState;
        public string LastWorkerPassportFrom;
        /// <summary>
        /// Null dates are left out of the file by NullValueHandling.Ignore in SaveToFile and are
        /// logged as NULL.
        /// </summary>
        public DateTime? LastMailingDtFrom;
        public DateTime? LastMailingDtTo;
        /// <summary>
        /// An empty printer name is not written; when it is missing it reads back as null rather
        /// than empty, because Ignore does not populate.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LastPrinterName;

        
        [JsonIgnore]
        private const string CONFIG_FILE_NAME = "config.txt"; // Имя файла

        /// <summary>
        /// Always returns true, because a failed load is handled by writing defaults and not
        /// through the return value.
        /// </summary>
        public bool Start()
        {
            _app.Warn($"Config->start()");

            LastDocMonthList = new List<int>();

            // A missing, unreadable or URL-less file leads to defaults, which are saved at once so
            // the next start finds a usable file; this overwrites a file that had no NetworkUrl.
            if (!LoadFromFile())
            {
                LoadDefault();
                SaveToFile();
            }

            _app.Info($"Config->UiLanguage: {UiLanguage}");
            _app.Info($"Config->AppVersion: {_app.Version}");

            _app.Info($"Config->NetworkUrl: {NetworkUrl}");
            _app.Info($"Config->NetworkTimeout: {NetworkTimeout}");

            _app.Info($"Config->ScannerSerialPort: {ScannerSerialPort}");
            _app.Info($"Config->ScannerSerialSpeed: {ScannerSerialSpeed}");
            _app.Info($"Config->ScannerJpegQuality: {ScannerJpegQuality}");
            _app.Info($"Config->ScannerGamma: {ScannerGamma}");
            _app.Info($"Config->ScannerGain: {ScannerGain}");
            _app.Info($"Config->ScannerWhite: {ScannerWhite}");
            _app.Info($"Config->ScannerExposure: {ScannerExposure}");
            _app.Info($"Config->ScannerLed: {ScannerLed}");

            _app.Info($"Config->VodafoneUser: {VodafoneUser}");
            // The key itself is never logged: a non-empty key shows as *** and an empty one as
            // nothing.
            _app.Info($"Config->VodafoneKey: {(string.IsNullOrEmpty(VodafoneKey) ? "" : "***")}");

            _app.Info($"Config->LastWorkerState: {LastWorkerState}");
            _app.Info($"Config->LastWorkerPassportFrom: {LastWorkerPassportFrom}");
            _app.Info($"Config->LastMailingDtFrom: {(LastMailingDtFrom != null ? LastMailingDtFrom?.ToString(Utils.DateFormat) : "NULL")}");
            _app.Info($"Config->LastMailingDtTo: {(LastMailingDtTo != null ? LastMailingDtTo?.ToString(Utils.DateFormat) : "NULL")}");
            _app.Info($"Config->LastPrinterName: {LastPrinterName}");
            _app.Info($"Config->LastDocYear: {LastDocYear}");
            _app.Info($"Config->UpdateUrl: {UpdateUrl}");

            return true;

        }


        /// <summary>
        /// Returns true only when the file parses and has a non-empty NetworkUrl, which marks a
        /// usable file. A missing file, bad JSON or a null result (for example from an empty file)
        /// throws inside the try; the error is logged and false is returned.
        /// </summary>
        private bool LoadFromFile()
        {

            try
            {
                string json = File.ReadAllText(System.IO.Path.Combine(_app.DataPath, CONFIG_FILE_NAME), System.Text.Encoding.UTF8);

                // The temporary instance already has the IgnoreAndPopulate defaults for missing
                // scanner members before its fields are copied.
                var loaded = JsonConvert.DeserializeObject<Config>(json);

                if (!string.IsNullOrEmpty(loaded.NetworkUrl))
                {

                    bool needsSave = false;

                    // An empty or missing language is replaced by the "system" default, and the
                    // file is rewritten once loading finishes.
                    if (string.IsNullOrEmpty(loaded.UiLanguage))
                    {
                        UiLanguage = DefaultUiLanguage;
                        needsSave = true;
                    }
                    else
                    {
                        UiLanguage = loaded.UiLanguage;
                    }

                    NetworkUrl = loaded.NetworkUrl;
                    NetworkTimeout = loaded.NetworkTimeout;

                    ScannerSerialPort = loaded.ScannerSerialPort;
                    ScannerSerialSpeed = loaded.ScannerSerialSpeed;
                    ScannerJpegQuality = loaded.ScannerJpegQuality;
                    ScannerGamma = loaded.ScannerGamma;
                    ScannerGain = loaded.ScannerGain;
                    ScannerWhite = loaded.ScannerWhite;
                    ScannerExposure = loaded.ScannerExposure;
                    ScannerLed = loaded.ScannerLed;

                    VodafoneUser = loaded.VodafoneUser;
                    // The key is decrypted with the same password that SaveToFile encrypts with.
                    // An empty stored key is then replaced by the default constant and the file is
                    // rewritten, so the next load finds a non-empty encrypted key.
                    VodafoneKey = StringCipher.Decrypt(loaded.VodafoneKey, "YOUR_CRYPT_PASSWORD");
                    if (string.IsNullOrEmpty(loaded.VodafoneKey))
                    {
                        VodafoneKey = DefaultVodafoneKey;
                        needsSave = true;
                    }

                    LastWorkerState = loaded.LastWorkerState;
                    LastWorkerPassportFrom = loaded.LastWorkerPassportFrom;
                    LastMailingDtFrom = loaded.LastMailingDtFrom;
                    LastMailingDtTo = loaded.LastMailingDtTo;

                    LastPrinterName = loaded.LastPrinterName;

                    LastDocYear = loaded.LastDocYear;
                    LastDocMonthList = loaded.LastDocMonthList;

                    UpdateUrl = loaded.UpdateUrl;

                    // Saving waits until every field has been copied, so the rewritten file holds
                    // the full loaded state and not only the repaired values.
                    if(needsSave)
                    {
                        SaveToFile();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                _app.Error($"Config->LoadFromFile():" + ex.Message);
                return false;
            }

            // Reached when the file parsed but NetworkUrl was empty; Start then overwrites the
            // file with defaults.
            return false;
        }


        /// <summary>
        /// Writes this instance to config.txt and returns false, after logging, if the write fails.
        /// The directory is created first; a failure there is ignored, because the write then fails
        /// and is reported. Encryption and serialization run before the try, so their exceptions
        /// reach the caller.
        /// </summary>
        public bool SaveToFile()
        {

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Null strings and dates are dropped instead of being written as null.
            settings.NullValueHandling = NullValueHandling.Ignore;

            // MemberwiseClone gives a shallow copy, so replacing the key string on the copy leaves
            // this instance's key decrypted; the month list is shared but only read.
            Config copy = (Config)this.MemberwiseClone();

            copy.VodafoneKey = StringCipher.Encrypt(copy.VodafoneKey, "YOUR_CRYPT_PASSWORD");

            string json = JsonConvert.SerializeObject(copy, Newtonsoft.Json.Formatting.Indented, settings);

            try
            {

                try
                {
                    Directory.CreateDirectory(_app.DataPath);
                }
                catch { }

                File.WriteAllText(System.IO.Path.Combine(_app.DataPath, CONFIG_FILE_NAME), json, System.Text.Encoding.UTF8);

                return true;
            }
            catch (Exception ex)
            {
                _app.Error($"Config->SaveToFile():" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The scanner values match the DefaultValue attributes (90, 0, 1, 90, 7874), so a file
        /// saved from defaults leaves those members out and reads them back unchanged.
        /// </summary>
        private void LoadDefault()
        {
            _app.Warn($"Config->LoadDefault()");

            // Основные настройки
            UiLanguage = DefaultUiLanguage;

            // Сеть
            NetworkUrl = "https://staff-api-dev.example/api";
            UpdateUrl = "https://updates.example/app/staff/dev";
            NetworkTimeout = 30;

            // Рассылка SMS
            VodafoneUser = "380000000000";
            VodafoneKey = DefaultVodafoneKey;

            // Сканер
            ScannerSerialPort = "COM1";
            ScannerSerialSpeed = 115200;
            ScannerJpegQuality = 90;
            ScannerGamma = 0;
            ScannerGain = 1;
            ScannerWhite = 90;
            ScannerExposure = 7874;
            ScannerLed = true;
            LastPrinterName = String.Empty;
            LastDocYear = 0;
            LastDocMonthList = new List<int>();
        }
    }
}
