/*
 * Keeps licensing state: activation codes, the trial period and two online checks. An activation
 * code is decrypted with the embedded RSA public key and must contain an ID between two
 * delimiters. It must also not be rejected by CheckOnline, and is then written to a file under the
 * local application data folder, where LoadStoredRegCode reads it back. Trial days are counted
 * from the creation time of a flag file in the same folder. CheckOnline and CheckPiracy query a
 * licensing server, cache the latest answer and its time in PersistentStore, and fall back to the
 * cached answer when no response arrives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;


namespace Collage
{
    class Registration
    {

        #region Constants

        /// <summary>
        /// Base64 public key, decoded in password and loaded through BouncyCastle's
        /// PublicKeyFactory.
        /// </summary>
        private const string PUBLIC_ACTCODE_MASTER_KEY_STRING = "MIGfMA0GCShLLTv2WAMIVRSFE0TVMNGPmSBLsZISBL9HH53nKj0HVst7suhXgqZtFI6Uf43jvoEOMzBizTPxmFupzme3CztHDSIR3csKDrkFgSHgyzgtCk/me4qu6JXWnRlVUeF7IRIpw32a7bETbva9cMujOUxga4ilGz8EmuTrluWLKi8nciCtv+NvmebHbeLZvOISHaNCVSrXgNNESACD";

        // Upper and lower ID delimeter in activation code
        private const string ACTCODE_ID_UPPER_DELIM = "42da";
        /// <summary>
        /// getIdFromActCode finds the first occurrence of the upper delimiter and the last
        /// occurrence of the lower one.
        /// </summary>
        private const string ACTCODE_ID_LOWER_DELIM = "bd21";

        // Folder name
        private const string APP_FOLDER_NAME_7 = "ZalvoLio-Windows-007-";

        // Actcode file name
        private const string ACT_CODE_FILENAME = "ZalvoLio-Windows-Ad-007-";

        private const string APP_HALF_HASH_CODE = "ZalvoLio-Windows-Ho-007-";

        /// <summary>
        /// Keys of the map built by CreateSettingsDictionary; GetSettings reads the entry under
        /// SettingKeyB.
        /// </summary>
        public const string SettingKeyA = "a";
        public const string SettingKeyB = "b";

        /// <summary>
        /// PersistentStore keys. Each StoreId entry holds a one-entry map from the last checked
        /// value to its result, and each TimeKey entry holds when that check ran.
        /// </summary>
        public const string OnlineCheckStoreId = "f9323f1184fd432ca8026341673d7cf1";

        public const string OnlineCheckTimeKey = "d1a3724bf6f5433d8a0c9d362d4909ed";

        public const string PiracyStoreId = "cd0bee61f41c49e1ba78907d94413c02";

        public const string PiracyTimeKey = "cce6592228f6430fbf2c786a81e99f08";


        #endregion Constants

        public Registration()
        {
        }

        #region Private conditions

        // Get the application folder path
        private static string getAppFolder()
        {
            // Both the activation code file and the trial flag file live in this folder.
            string localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            return System.IO.Path.Combine(localAppData, "{21FDB2BD-1C11-46A2-834C-5672955C30D1}");
        }

        // Get the path to the file from where to fetch the activation code
        private static string getActCodeFilePath()
        {
            return System.IO.Path.Combine(getAppFolder(), "{5750048D-541A-4555-89D2-15644FBFE151}");
        }

        // Get the path to the file where flag to ensure first installation date is stored
        private static string getFirstInstallationFlagFilePath()
        {
            return System.IO.Path.Combine(getAppFolder(), "{DB6D317D-AE37-43AF-9756-652CA429BCA4}");
        }


        // Create a flag file to ensure first installation date is stored
        private static void createFirstInstallationFlagFile()
        {
            try
            {
                // The folder is created first because File.Create fails when the directory is
                // missing. Any failure is ignored and leaves no flag file.
                System.IO.Directory.CreateDirectory(getAppFolder());
                // Disposing closes the handle that File.Create opens; later code uses only the
                // file's existence and creation time.
                System.IO.File.Create(getFirstInstallationFlagFilePath()).Dispose();
            }
            catch (Exception) { }
        }

        // Check if first installation flag file exists
        private static bool doesFirstInstallationFlagFileExist()
        {
            try
            {
                // Any exception counts as no file, which GetTrialDaysLeft turns into zero days
                // left.
                return System.IO.File.Exists(getFirstInstallationFlagFilePath());
            }
            catch (Exception)
            {
            }
            return false;
        }

        // Extract the id from the activation code
        private static string getIdFromActCode(string str)
        {
            if (str != null)
            {
                // All whitespace is removed first, so line breaks inside a pasted code do not
                // affect the delimiter search.
                str = System.Text.RegularExpressions.Regex.Replace(str, @"\s+", "");
                int i = str.IndexOf(ACTCODE_ID_UPPER_DELIM);
                if (i >= 0)
                {
                    int j = str.LastIndexOf(ACTCODE_ID_LOWER_DELIM);
                    if (j >= 0)
                    {
                        // At least one character must lie between the delimiters; overlapping or
                        // reversed delimiters give null.
                        if (j - i > ACTCODE_ID_UPPER_DELIM.Length)
                        {
                            // The result keeps both delimiters. In "xx42daABCbd21yy", i is 2 and j
                            // is 9, so Substring(2, 11) gives "42daABCbd21".
                            return str.Substring(i, j - i + ACTCODE_ID_LOWER_DELIM.Length);
                        }
                    }
                }
            }
            return null;
        }

        #endregion Private methods

        #region Public conditions

        // Load the activation code stored earlier
        public static string LoadStoredRegCode()
        {
            try
            {
                string fileToBeOpened = getActCodeFilePath();
                // A missing file is not treated as an error; it gives null without logging.
                if (!System.IO.File.Exists(fileToBeOpened))
                {
                    return null;
                }
                byte[] bytes1 = System.IO.File.ReadAllBytes(fileToBeOpened);
                string data1 = System.Text.Encoding.UTF8.GetString(bytes1);
                // The text read back is passed through GeometryHelper.DecodeStoredCode before it
                // is returned.
                return GeometryHelper.DecodeStoredCode(data1);
            }
            catch (Exception ex)
            {
                GeometryHelper.Log("Exception in getStoredRegCode:" + ex.ToString());
                return null;
            }
        }

        public static FontSizeOption GetSettings()
        {
            // CreateSettingsDictionary ignores hinttype, so this always yields
            // FontSizeOption.Size30.
            return (FontSizeOption)CreateSettingsDictionary("text")[SettingKeyB];
        }

        /// <summary>
        /// Builds a new map on each call, with fixed values under SettingKeyA and SettingKeyB.
        /// </summary>
        public static Dictionary<String, Object> CreateSettingsDictionary(String hinttype)
        {
            Dictionary<String, Object> formhintmap = new Dictionary<String, Object>();
            formhintmap[SettingKeyA] = "UZ1";
            formhintmap[SettingKeyB] = FontSizeOption.Size30;
            return formhintmap;
        }

        // Store the activation code in a file for retrieving later
        public static void SaveStoredRegCode(string regCode)
        {
            // Encoding runs outside the try, so a null regCode throws here. Folder and write
            // failures are swallowed and leave nothing saved.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(regCode);
            string fileToBeCreated = getActCodeFilePath();
            try
            {
                System.IO.Directory.CreateDirectory(getAppFolder());
                System.IO.File.WriteAllBytes(fileToBeCreated, bytes);
            }
            catch (Exception) { }
        }

        // Check an activation code: it must decrypt with the public key to an id between the
        // delimiters, and the online check must not reject it. A valid code is stored.
        public static bool ValidateAndStoreRegCode(string regCode)
        {
            // The code is trimmed before decryption. A null or undecryptable code, or one without
            // a delimited ID, fails before any network call.
            if (regCode == null || getIdFromActCode(password(regCode.Trim())) == null)
            {
                return false;
            }
            // Only "0" rejects the code. A network failure makes CheckOnline return "4" or a
            // cached answer, and either one lets the code be stored.
            if (CheckOnline(regCode).Equals("0"))
            {
                return false;
            }
            // The trimmed code is stored, which is the same text CheckOnline hashed.
            SaveStoredRegCode(regCode.Trim());
            return true;
        }

        // Decrypt the activation code with the public key
        private static string password(string str)
        {
            try
            {
                // Turns the code text into cipher bytes with GeometryHelper.DecodeBytes, then runs
                // RSA with PKCS#1 padding in decrypt mode using the public key.
                byte[] encData_byte = GeometryHelper.DecodeBytes(str);
                byte[] b = Convert.FromBase64String(PUBLIC_ACTCODE_MASTER_KEY_STRING);
                var publicKey = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(b);
                Org.BouncyCastle.Crypto.Engines.RsaEngine objrsa = new Org.BouncyCastle.Crypto.Engines.RsaEngine();
                objrsa.Init(false, publicKey);
                Org.BouncyCastle.Crypto.IAsymmetricBlockCipher decryptEngine = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(objrsa);
                System.IO.MemoryStream decStr = new System.IO.MemoryStream();
                // Whole input blocks are decrypted in turn and concatenated. With a 128-byte block
                // size, a 300-byte input yields two blocks and its last 44 bytes are not
                // processed.
                for (int j = 0; j < encData_byte.Length / decryptEngine.GetInputBlockSize(); j++)
                {
                    byte[] dec = decryptEngine.ProcessBlock(encData_byte, j * decryptEngine.GetInputBlockSize(), decryptEngine.GetInputBlockSize());
                    decStr.Write(dec, 0, dec.Length);
                }
                byte[] output = decStr.ToArray();
                string result1 = System.Text.Encoding.UTF8.GetString(output);
                return result1;
            }
            catch (Exception) { }

            // Any failure, including bad padding or bad input text, returns null, which
            // ValidateAndStoreRegCode treats as invalid.
            return null;
        }

        // Has the free trial run out?
        public static bool IsTrialExpired()
        {
            // Zero or fewer days left count as expired, so a missing flag file means an expired
            // trial.
            if (GetTrialDaysLeft() <= 0)
            {
                return true;
            }
            return false;
        }

        // Get the number of free trial days left
        public static int GetTrialDaysLeft()
        {
            if (!doesFirstInstallationFlagFileExist())
            {
                return 0;
            }

            string file = getFirstInstallationFlagFilePath();
            // Local times are used on both sides of the subtraction.
            DateTime creationTime = System.IO.File.GetCreationTime(file);

            DateTime dateTime2 = System.DateTime.Now;
            TimeSpan idx = dateTime2.Subtract(creationTime);
            // Days truncates, so 29 days and 23 hours counts as 29.
            int daysDiff = idx.Days;
            // A creation time in the future, or more than 30 days back, gives zero.
            if (daysDiff < 0)
            {
                return 0;
            }
            else if (daysDiff > 30)
            {
                return 0;
            }
            // A flag made 12 days ago gives 18. At exactly 30 days the result is 0, which
            // IsTrialExpired treats as expired.
            return 30 - daysDiff;
        }

        #endregion Public methods

        #region Online check conditions

        public static string CheckOnline(string piracyCheckString)
        {
            // A null or blank string returns "1" without any request or store update.
            if (piracyCheckString != null && piracyCheckString.Trim().Length > 0)
            {
                piracyCheckString = piracyCheckString.Trim();
                String cid = MachineId.GetId();
                String onlineCheckUrl = "https://licensing.example/v";
                // The query carries the hex hash of the trimmed code's UTF-8 bytes and the machine
                // ID, not the code itself.
                String piracyCheckUrl = onlineCheckUrl + "?acmh=" + GeometryHelper.ToHexString(GeometryHelper.ComputeHash(System.Text.Encoding.UTF8.GetBytes(piracyCheckString))) + "&cid=" + cid;

                GeometryHelper.Log("Online check url:" + onlineCheckUrl);

                byte[] responseBytesFromPiracyCheckSite = null;
                try
                {
                    TimeoutWebClient webClient = new TimeoutWebClient();

                    // Get the result from the site
                    responseBytesFromPiracyCheckSite = webClient.DownloadData(piracyCheckUrl);
                }
                catch (Exception e)
                {
                    GeometryHelper.Log("Exception in checkOnline" + e.ToString());
                }

                // Starts at "1", so any server answer other than "0" to "3" leaves "1".
                string result = "1";
                if (responseBytesFromPiracyCheckSite != null && responseBytesFromPiracyCheckSite.Length != 0)
                {
                    string responseStr = "0";
                    responseStr = Encoding.UTF8.GetString(responseBytesFromPiracyCheckSite);
                    responseStr = responseStr.Trim();
                    GeometryHelper.Log("responseStr=" + responseStr);
                    if (responseStr.Equals("0") || responseStr.Equals("1") || responseStr.Equals("2") || responseStr.Equals("3"))
                    {
                        result = responseStr;
                    }
                }
                else
                {
                    GeometryHelper.Log("Http error getting:" + onlineCheckUrl);
                    // With no response the result is "4", unless the stored map holds "1", "2" or
                    // "3" for this exact code. A stored "0" is not reused.
                    result = "4";
                    //Use saved result
                    Dictionary<String, String> resultMap = PersistentStore.GetStringMap(OnlineCheckStoreId);
                    if (resultMap != null)
                    {
                        if (resultMap.ContainsKey(piracyCheckString))
                        {
                            String savedResult = resultMap[piracyCheckString];
                            if (savedResult.Equals("1") || savedResult.Equals("2") || savedResult.Equals("3"))
                            {
                                result = savedResult;
                            }
                        }
                    }
                }
                GeometryHelper.Log("Online check result=" + result);

                // The stored map is replaced by a one-entry map, so only the most recently checked
                // code is remembered.
                Dictionary<String, String> hashMap = new Dictionary<String, String>();
                hashMap[piracyCheckString] = result;
                PersistentStore.SetStringMap(OnlineCheckStoreId, hashMap);
                PersistentStore.SetDate(OnlineCheckTimeKey, DateTime.Now);

                return result;
            }
            return "1";
        }

        public static string CheckPiracy()
        {
            String version = GeometryHelper.GetVersion();
            GeometryHelper.Log("Version:" + version);
            // The key includes the version, so each new version starts its own grace period.
            String prefKey = "b732241c6d5647c5a400197456580d15" + version;
            if (!PersistentStore.ContainsKey(prefKey))
            {
                PersistentStore.SetDate(prefKey, DateTime.Now);
                GeometryHelper.Log("Piracy check for the first time, returning valid");
                return "1";
            }

            DateTime firstPiracyCheckDateTime = PersistentStore.GetDate(prefKey);
            DateTime now = DateTime.Now;
            // 259200 seconds is three days. Within that time after this version's first check, no
            // request is made and nothing is cached.
            if (now.Subtract(firstPiracyCheckDateTime).CompareTo(new TimeSpan(0, 0, 259200)) <= 0)
            {
                GeometryHelper.Log("Piracy check within first few days, returning valid");
                return "1";
            }

            String randomStr = "df9d79314abc43c8bea202f2fbba6561";

            // The running assembly is read twice. Its length and the hex hash of its bytes go into
            // the query, so any change to the file gives a different cache key.
            long executableSize = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Length;
            GeometryHelper.Log("Executable file size:" + executableSize);

            byte[] executableArr = System.IO.File.ReadAllBytes(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string executableMd5 = GeometryHelper.ToHexString(GeometryHelper.ComputeHash(executableArr));
            GeometryHelper.Log("Executable md5:" + executableMd5);


            String urlParamsStr = "app=YOUR_APP_ID&psz=" + executableSize + "&psh=" + executableMd5 + "&vr=" + GeometryHelper.GetVersion() + "&d=" + randomStr;

            String result = "1";

            bool check = true;
            String savedResult = null;
            // A cached answer can be reused only when both PersistentStore entries exist and the
            // stored map's key equals the current query string.
            if (PersistentStore.ContainsKey(PiracyTimeKey) && PersistentStore.ContainsKey(PiracyStoreId) && PersistentStore.GetStringMap(PiracyStoreId).ContainsKey(urlParamsStr))
            {
                DateTime storedLastPirateCheckTime = PersistentStore.GetDate(PiracyTimeKey);
                DateTime dateTime2 = DateTime.Now;
                TimeSpan timeDiff = dateTime2.Subtract(storedLastPirateCheckTime);
                savedResult = PersistentStore.GetStringMap(PiracyStoreId)[urlParamsStr];
                if ("0".Equals(savedResult))
                {
                    // A cached "0" is reused for up to 1800 seconds (thirty minutes). Any other
                    // stored value apart from "1" leaves check true and queries again.
                    if (timeDiff.CompareTo(new TimeSpan(0, 0, 1800)) > 0)
                    {
                        check = true;
                    }
                    else
                    {
                        check = false;
                    }
                }
                else if ("1".Equals(savedResult))
                {
                    // A cached "1" is reused for up to 432000 seconds (five days).
                    if (timeDiff.CompareTo(new TimeSpan(0, 0, 432000)) > 0)
                    {
                        check = true;
                    }
                    else
                    {
                        check = false;
                    }
                }

                if (!check)
                {
                    GeometryHelper.Log("Returning previous check result:" + savedResult);
                    return savedResult;
                }
            }

            String piracyCheckUrl = "https://licensing.example/p" + "?" + urlParamsStr;
            GeometryHelper.Log("Online piracy check url:" + piracyCheckUrl);

            byte[] responseBytesFromPiracyCheckSite = null;
            try
            {
                TimeoutWebClient webClient = new TimeoutWebClient();

                // Get the result from the site
                responseBytesFromPiracyCheckSite = webClient.DownloadData(piracyCheckUrl);
            }
            catch (Exception e)
            {
                GeometryHelper.Log("Exception in checkPirated" + e.ToString());
            }

            if (responseBytesFromPiracyCheckSite != null && responseBytesFromPiracyCheckSite.Length != 0)
            {
                string responseStr = "0";
                responseStr = System.Text.Encoding.UTF8.GetString(responseBytesFromPiracyCheckSite);
                responseStr = responseStr.Trim();
                GeometryHelper.Log("responseStr=" + responseStr);
                // Only "1" or "0" is accepted from the server; anything else leaves the result at
                // "1".
                if (responseStr.Equals("1") || responseStr.Equals("0"))
                {
                    result = responseStr;
                }
            }
            else
            {
                GeometryHelper.Log("Http error getting:" + piracyCheckUrl);
                // With no response the result is "1", unless the stored map holds "0" for this
                // exact query.
                result = "1";
                Dictionary<String, String> storedMap = PersistentStore.GetStringMap(PiracyStoreId);
                if (storedMap != null && storedMap.ContainsKey(urlParamsStr))
                {
                    String storedResult = storedMap[urlParamsStr];
                    if (storedResult.Equals("0"))
                    {
                        result = storedResult;
                    }
                }
            }
            GeometryHelper.Log("Online piracy check result=" + result);

            // Only the latest query and its result are kept, together with the time that the reuse
            // windows above compare against.
            Dictionary<String, String> hashMap = new Dictionary<String, String>();
            hashMap[urlParamsStr] = result;
            PersistentStore.SetStringMap(PiracyStoreId, hashMap);
            PersistentStore.SetDate(PiracyTimeKey, DateTime.Now);

            return result;
        }

        #endregion Online check methods
    }
}
