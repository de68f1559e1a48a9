using System.Collections.Generic;
using System.IO;

namespace SolreRa.Shared.Models
{
    /// <summary>
    /// Base class for a pair of text maps that are filled from dictionary files. Subclasses decide
    /// which map each record goes into.
    /// </summary>
    public abstract class LogConfigBasicModel<TKey1, TValue1, TKey2, TValue2>
    {
        protected Dictionary<TKey1, TValue1> _1Map;
        protected Dictionary<TKey2, TValue2> _2Map;
        public string LogPath { get; set; }
        public string LogName { get; set; }
        protected const string LogNameFormat = "{0}-{1}.kdic";
        public LogConfigBasicModel()
        {
            _1Map = new Dictionary<TKey1, TValue1>();
            _2Map = new Dictionary<TKey2, TValue2>();
        }
        public abstract TValue1 GetValue1(TKey1 key);
        public abstract TValue2 GetValue2(TKey2 key);

        /// <summary>
        /// Each record is: one type byte, a variable-length number, then length-prefixed UTF-8
        /// text. The loop runs until the end of the file.
        /// </summary>
        private void HandleStream(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                while (stream.Position < stream.Length)
                {
                    var sign = (char)stream.ReadByte();
                    uint num = (uint)stream.ReadUIntEx();
                    var text = stream.ReadTextEx();
                    UpdateMap(num, text, sign);
                }
            }
        }

        protected abstract void UpdateMap(uint num, string text, char type);
        /// <summary>
        /// Loads the rolled files "{name}-1.kdic", "{name}-2.kdic", … in order and stops at the
        /// first missing index. It then loads the current "{name}.kdic" last, so the newest records
        /// are processed after the older ones.
        /// </summary>
        public virtual void Refresh()
        {
            _1Map.Clear();
            _2Map.Clear();
            int index = 1;
            while (true)
            {
                var filename = Path.Combine(LogPath, string.Format(LogNameFormat, LogName, index));
                if (!File.Exists(filename))
                    break;
                index++;
                HandleStream(filename);
            }
            var currentFilename = Path.Combine(LogPath, LogName + "." + SolreRaConst.LogDictionaryExt);
            if (File.Exists(currentFilename))
            {
                HandleStream(currentFilename);
            }
        }
    }
    internal static class FileReadEx
    {
        /// <summary>
        /// Reads the number format described in LoggerOutput. Each leading 1 bit of the first byte
        /// means one more byte follows, and those bits are cleared before the value is assembled.
        /// </summary>
        public static ulong ReadUIntEx(this FileStream stream)
        {
            var fir = (byte)stream.ReadByte();
            int index = 0;
            for (; fir.BitGet(7 - index); index++)
            {
                fir.BitSet(7 - index, false);
            }
            if (index == 0)
                return fir;
            ulong res = fir;
            for (int i = 0; i < index; i++)
            {
                res <<= 8;
                res += (ulong)stream.ReadByte();
            }
            return res;
        }

        /// <summary>
        /// The length prefix is a byte count, not a character count, because the text is UTF-8.
        /// </summary>
        public static string ReadTextEx(this FileStream stream)
        {
            var num = stream.ReadUIntEx();
            byte[] bytes = new byte[num];
            stream.Read(bytes, 0, (int)num);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}
