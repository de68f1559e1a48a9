using SolreRa.Shared.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// Maps text to numbers: 32-bit keys in the first map and 16-bit keys in the second. New
    /// mappings are appended to this process's dictionary file.
    /// </summary>
    public class LogConfigModel : LogConfigBasicModel<string, uint, string, ushort>
    {
        #region interface

        bool inited = false;
        int logIndex;
        System.Threading.Mutex CurrentMutex;
        static LogConfigModel _current;

        /// <summary>
        /// Created the first time it is used, with SolreRaConst.LogFileName and LogPath, so both
        /// must be set before Default is first read.
        /// </summary>
        public static LogConfigModel Default { get { if (_current == null) _current = new LogConfigModel(SolreRaConst.LogFileName); return _current; } }
        public LogConfigModel(string filename, string path = null)
        {
            LogPath = Environment.ExpandEnvironmentVariables(SolreRaConst.LogPath);
            this.LogName = Environment.ExpandEnvironmentVariables(filename);
        }

        #endregion

        #region 将输入的文本映射为数字

        uint lastMapKey;
        ushort lastShortMapKey;

        Dictionary<string, uint> newTextMap1 = new Dictionary<string, uint>();
        Dictionary<string, ushort> newTextMap2 = new Dictionary<string, ushort>();
        /// <summary>
        /// The fixed table is checked first, so built-in texts never get a runtime key.
        /// </summary>
        public override uint GetValue1(string key)
        {
            if (SolreRaConst.PrivateDicText2Num.ContainsKey(key))
                return (ushort)SolreRaConst.PrivateDicText2Num[key];
            if (_1Map.ContainsKey(key))
            {
                return _1Map[key];
            }
            else
            {
                // Post-increment: the key returned is the current value, and lastMapKey moves on
                // to the next free one.
                var num = lastMapKey++;
                lock (newTextMap1)
                {
                   // Recorded separately so that UpdateDictionary writes only the mappings that
                   // have not been saved yet.
                   newTextMap1[key] = num;
                }
                _1Map[key] = num;
                return num;
            }
        }

        /// <summary>
        /// Runs only once per instance. It claims a process-wide named mutex for this log path and
        /// index, so each running process gets its own index.
        /// </summary>
        public override void Refresh()
        {
            if (inited)
                return;
            logIndex = 0;
            var totalpath = (LogPath + "/" + LogName).Replace("\\", "/");
            while (true)
            {
                // initiallyOwned is true and the mutex stays referenced, so the name stays taken
                // while this process runs. A second process moves on to the next index.
                CurrentMutex = new System.Threading.Mutex(true, totalpath + logIndex.ToString(), out bool createNew);
                if (createNew)
                    break;
                logIndex++;
            }

            // The first process keeps the plain name. Later ones get "-K1", "-K2", … so they never
            // write to each other's files.
            if (logIndex != 0)
                LogName = LogName + SolreRaConst.LogOtherProcessFileNamePlus + logIndex.ToString();
            inited = true;
            // Runtime keys start at 128, above the fixed table. Loading the files raises them to
            // the highest stored key, and the increment below moves past that key.
            lastMapKey = SolreRaConst.LastKeyDefault;
            lastShortMapKey = SolreRaConst.LastKeyDefault;
            int exceptionTime = 0;
            while (true)
            {
                try
                {
                    base.Refresh();
                    lastMapKey++;
                    lastShortMapKey++;
                    break;
                }
                catch (Exception e)
                {
                    // Unreadable dictionary data: the dictionary and log files are moved into a
                    // timestamped "ebak" folder and the load is tried again.
                    if (exceptionTime > 3)
                    {
                        e.ToString();
                    }
                    //backup... 
                    int index = 1;
                    var bakPath = Path.Combine(LogPath, "ebak", DateTime.Now.ToString("yy-MM-dd HHmmss.fff"));
                    Directory.CreateDirectory(bakPath);

                    var str = string.Format(LogNameFormat, LogName, index);
                    while (File.Exists(Path.Combine(LogPath, str)))
                    {
                        File.Move(Path.Combine(LogPath, str), Path.Combine(bakPath, str));
                        index++;
                        str = string.Format(LogNameFormat, LogName, index);
                    }
                    str = LogName + ".kdic";
                    File.Move(Path.Combine(LogPath, str), Path.Combine(bakPath, str));
                    var paths = Directory.GetFiles(LogPath, LogName + "*." + SolreRaConst.LogFileExt);
                    foreach (var item in paths)
                    {
                        File.Move(item, Path.Combine(bakPath, Path.GetFileName(item)));
                    }
                    exceptionTime++;
                }
            }

        }

        /// <summary>
        /// Same rules as GetValue1, but the keys are 16-bit.
        /// </summary>
        public override ushort GetValue2(string key)
        {
            if (SolreRaConst.PrivateDicText2Num.ContainsKey(key))
                return (ushort)SolreRaConst.PrivateDicText2Num[key];
            if (_2Map.ContainsKey(key))
            {
                return _2Map[key];
            }
            else
            {
                var num = lastShortMapKey++;
                lock (newTextMap2)
                {
                newTextMap2[key] = num;
                }
                _2Map[key] = num;
                return num;
            }
        }

        /// <summary>
        /// Records of type 'S' go into the 16-bit map. Every other type goes into the 32-bit map.
        /// </summary>
        protected override void UpdateMap(uint num, string text, char type)
        {
            if (type == 'S')
            {
                MapTryAdd(_2Map, text, (ushort)num, ref lastShortMapKey);
                return;
            }
            MapTryAdd(_1Map, text, num, ref lastMapKey);
        }
        /// <summary>
        /// The first mapping seen for a text is kept. `last` tracks the highest key read so new
        /// keys do not reuse it.
        /// </summary>
        private void MapTryAdd<TValue>(Dictionary<string, TValue> map, string text, TValue newValue, ref TValue last)
            where TValue : IComparable
        {
            if (!map.ContainsKey(text))
            {
                map.Add(text, newValue);
            }
            if (last.CompareTo(newValue) < 0)
            {
                last = newValue;
            }
        }

        #endregion

        byte[] bufCache = new byte[8];

        /// <summary>
        /// Appends the unsaved mappings to "{name}.kdic" and then clears them.
        /// </summary>
        public void UpdateDictionary()
        {
            if (newTextMap1.Count > 0 || newTextMap2.Count > 0)
            {
                var fileName = Path.Combine(LogPath, LogName + "." + SolreRaConst.LogDictionaryExt);
                if (!Directory.Exists(LogPath))
                {
                    Directory.CreateDirectory(LogPath);
                }
                while (true)
                {
                    bool ok = false;
                    using (var stream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        // Once the file reaches 1 MiB it is renamed to the next free
                        // "{name}-N.kdic" and the write is tried again on a new file. Refresh
                        // reads the files in that same order.
                        if (stream.Length < 1024 * 1024 * 1)
                        {
                            ok = true;
                            lock (newTextMap1)
                                foreach (var item in newTextMap1)
                                {
                                    stream.WriteByte((byte)'B');
                                    stream.WriteUIntEx(item.Value, bufCache);
                                    stream.WriteTextEx(item.Key);
                                }
                            lock (newTextMap2)
                                foreach (var item in newTextMap2)
                                {
                                    stream.WriteByte((byte)'S');
                                    stream.WriteUIntEx(item.Value, bufCache);
                                    stream.WriteTextEx(item.Key);
                                }
                        }
                    }
                    if (ok)
                        break;

                    int index = 1;
                    while (File.Exists(Path.Combine(LogPath, string.Format(LogNameFormat, LogName, index))))
                    {
                        index++;
                    }
                    File.Move(fileName, Path.Combine(LogPath, string.Format(LogNameFormat, LogName, index)));
                }
            }
            // Cleared even when nothing was written, so the next call starts empty.
            lock (newTextMap1)
                newTextMap1.Clear();
            lock (newTextMap2)
                newTextMap2.Clear();
        }
    }
}
