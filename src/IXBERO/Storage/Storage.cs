using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace IXBERO.Storage
{
    /// <summary>
    /// Keeps the storage dictionaries as JSON text, one file per lifecycle in a folder under
    /// Application.persistentDataPath. Whole numbers read back as long and the others as double,
    /// whatever number type was saved.
    /// </summary>
    public static class Storage
    {
        private const string FolderName = "Storage";
        private const string FileExtension = ".json";
        private const string TempExtension = ".tmp";

        // IOException.HResult of a full disk: a Windows error code wrapped in an HRESULT, or the
        // errno ENOSPC on Unix.
        private const int Win32HResultMask = unchecked((int)0xFFFF0000);
        private const int Win32HResult = unchecked((int)0x80070000);
        private const int ErrorHandleDiskFull = 39;
        private const int ErrorDiskFull = 112;
        private const int Enospc = 28;

        private static readonly UTF8Encoding FileEncoding = new UTF8Encoding(false);

        /// <summary>
        /// The problem met by the last Save; None once a save succeeds.
        /// </summary>
        public static StorageWarning StorageWarning { get; private set; }

        /// <summary>
        /// True for what storage can hold: null, bool, numbers, strings, and List&lt;object&gt; or
        /// Dictionary&lt;string, object&gt; whose contents are storable too.
        /// </summary>
        public static bool VerifyType(object value)
        {
            if (value == null || value is bool || value is string || IsNumber(value))
            {
                return true;
            }

            var list = value as List<object>;
            if (list != null)
            {
                foreach (object item in list)
                {
                    if (!VerifyType(item))
                    {
                        return false;
                    }
                }
                return true;
            }

            var dict = value as Dictionary<string, object>;
            if (dict != null)
            {
                foreach (KeyValuePair<string, object> pair in dict)
                {
                    if (!VerifyType(pair.Value))
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads JSON text written by DictToString; null when the text is not a JSON object.
        /// </summary>
        public static Dictionary<string, object> StringToDict(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    // Strings stay strings: dates are not guessed from their text.
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    return FromToken(JToken.ReadFrom(reader)) as Dictionary<string, object>;
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("[Storage] Could not read stored data: " + e.Message);
                return null;
            }
        }

        public static string DictToString(Dictionary<string, object> dict)
        {
            // NaN and the infinities are written as bare symbols so they read back as numbers.
            var settings = new JsonSerializerSettings { FloatFormatHandling = FloatFormatHandling.Symbol };
            return JsonConvert.SerializeObject(dict, settings);
        }

        /// <summary>
        /// The dictionary saved for the lifecycle, or a new empty one when nothing was saved or the
        /// file cannot be read.
        /// </summary>
        public static Dictionary<string, object> Load(StorageLifecycle lifecycle)
        {
            string path = FilePath(lifecycle);
            Dictionary<string, object> dict = null;

            try
            {
                if (File.Exists(path))
                {
                    dict = StringToDict(File.ReadAllText(path, FileEncoding));
                    if (dict == null)
                    {
                        Debug.LogErrorFormat("[Storage] {0} holds no stored data; starting empty.", path);
                    }
                }
            }
            catch (IOException e)
            {
                Debug.LogErrorFormat("[Storage] Could not read {0}: {1}", path, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Debug.LogErrorFormat("[Storage] Could not read {0}: {1}", path, e.Message);
            }

            return dict ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Writes the dictionary for the lifecycle, creating the folder when absent. The text goes
        /// to a temporary file first, so a failed write leaves the previous save whole. Failures are
        /// logged and reported through StorageWarning.
        /// </summary>
        public static void Save(StorageLifecycle lifecycle, Dictionary<string, object> dict)
        {
            string folder = FolderPath();
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogErrorFormat("[Storage] Could not create {0}: {1}", folder, e.Message);
                StorageWarning = IsDiskFull(e) ? StorageWarning.DiskFull : StorageWarning.CreateDirectoryUnauthorizedException;
                return;
            }

            string path = FilePath(lifecycle);
            string tempPath = path + TempExtension;
            try
            {
                File.WriteAllText(tempPath, DictToString(dict), FileEncoding);
                if (File.Exists(path))
                {
                    File.Replace(tempPath, path, null);
                }
                else
                {
                    File.Move(tempPath, path);
                }
                StorageWarning = StorageWarning.None;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogErrorFormat("[Storage] Could not write {0}: {1}", path, e.Message);
                StorageWarning = IsDiskFull(e) ? StorageWarning.DiskFull : StorageWarning.WriteFailed;
                DeleteQuietly(tempPath);
            }
        }

        internal static bool IsNumber(object value)
        {
            return value is int || value is long || value is float || value is double
                || value is short || value is byte || value is sbyte || value is ushort
                || value is uint || value is ulong || value is decimal;
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dict[property.Name] = FromToken(property.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(FromToken(item));
                    }
                    return list;
                case JTokenType.Integer:
                    // Whole numbers beyond the range of long come as BigInteger; they keep their
                    // size as a double.
                    object integer = ((JValue)token).Value;
                    return integer is BigInteger ? (object)(double)(BigInteger)integer : Convert.ToInt64(integer);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value);
                case JTokenType.String:
                case JTokenType.Boolean:
                    return ((JValue)token).Value;
                case JTokenType.Null:
                    return null;
                default:
                    throw new JsonReaderException("Unexpected " + token.Type + " in stored data.");
            }
        }

        private static bool IsDiskFull(Exception e)
        {
            if (!(e is IOException))
            {
                return false;
            }
            int result = e.HResult;
            if ((result & Win32HResultMask) == Win32HResult)
            {
                int code = result & 0xFFFF;
                return code == ErrorDiskFull || code == ErrorHandleDiskFull;
            }
            return result == Enospc;
        }

        private static void DeleteQuietly(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static string FolderPath()
        {
            return Path.Combine(Application.persistentDataPath, FolderName);
        }

        private static string FilePath(StorageLifecycle lifecycle)
        {
            return Path.Combine(FolderPath(), lifecycle + FileExtension);
        }
    }
}
