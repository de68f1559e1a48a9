// Stand-in for the rendering service (not the real service): the accounts' image captchas and SMS
// codes, kept in memory. No SMS is sent: a /stub/ route lets a test read the last code of a phone.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace RenderService
{
    public partial class Store
    {
        /// <summary>
        /// The client marks a captcha image expired after 110 s.
        /// </summary>
        public static readonly TimeSpan CaptchaLife = TimeSpan.FromSeconds(110);

        public static readonly TimeSpan SmsCodeLife = TimeSpan.FromMinutes(5);

        private readonly Dictionary<string, (string Answer, DateTime Until)> captchas = new Dictionary<string, (string, DateTime)>();
        private readonly Dictionary<string, (string Code, DateTime Until)> smsCodes = new Dictionary<string, (string, DateTime)>();

        /// <summary>
        /// A new captcha: its id, its answer (four digits) and the image that shows the answer.
        /// </summary>
        public (string Id, string Answer, byte[] Png) NewCaptcha()
        {
            var id = Guid.NewGuid().ToString("N");
            var answer = RandomNumberGenerator.GetInt32(10000).ToString("D4");
            lock (sync)
            {
                captchas[id] = (answer, DateTime.Now + CaptchaLife);
            }
            return (id, answer, CaptchaPng(answer));
        }

        /// <summary>
        /// The answer of a captcha that is still open, or null.
        /// </summary>
        public string CaptchaAnswer(string id)
        {
            lock (sync)
            {
                return id != null && captchas.TryGetValue(id, out var c) && c.Until > DateTime.Now ? c.Answer : null;
            }
        }

        /// <summary>
        /// Checks the answer to a captcha. A captcha is checked once: right or wrong, it is gone.
        /// </summary>
        public bool UseCaptcha(string id, string value)
        {
            lock (sync)
            {
                var answer = CaptchaAnswer(id);
                if (id != null)
                {
                    captchas.Remove(id);
                }
                return answer != null && string.Equals(answer, value?.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// "Sends" a new six-digit code to the phone; it replaces the phone's earlier code.
        /// </summary>
        public string SendSmsCode(string phone)
        {
            var code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            lock (sync)
            {
                smsCodes[phone] = (code, DateTime.Now + SmsCodeLife);
            }
            return code;
        }

        /// <summary>
        /// The last code sent to the phone while it can still be used, or null.
        /// </summary>
        public string LastSmsCode(string phone)
        {
            lock (sync)
            {
                return phone != null && smsCodes.TryGetValue(phone, out var c) && c.Until > DateTime.Now ? c.Code : null;
            }
        }

        /// <summary>
        /// Checks a code of the phone. The right code is used up; a wrong one leaves it as it is.
        /// </summary>
        public bool UseSmsCode(string phone, string code)
        {
            lock (sync)
            {
                if (code == null || LastSmsCode(phone) != code)
                {
                    return false;
                }
                smsCodes.Remove(phone);
                return true;
            }
        }

        /// <summary>
        /// Which of username, phone and email ("user", "phone", "email") another account already
        /// holds, or null.
        /// </summary>
        public string AccountTaken(string username, string phone, string email)
        {
            lock (sync)
            {
                if (users.Any(m => string.Equals(m.Username, username, StringComparison.OrdinalIgnoreCase)))
                {
                    return "user";
                }
                if (phone != null && users.Any(m => m.Phone == phone))
                {
                    return "phone";
                }
                if (!string.IsNullOrEmpty(email) && users.Any(m => string.Equals((string)m.Info["email"], email, StringComparison.OrdinalIgnoreCase)))
                {
                    return "email";
                }
                return null;
            }
        }

        public UserRecord FindUserByEmail(string email)
        {
            lock (sync)
            {
                return users.FirstOrDefault(m => string.Equals((string)m.Info["email"], email, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The registration form's rule for a user name: 6 to 32 letters (ASCII or common CJK),
        /// digits or '_', not starting with a digit.
        /// </summary>
        public static bool UsernameValid(string username)
        {
            return username != null && Regex.IsMatch(username, "^[A-Za-z_\u4e00-\u9fa5][A-Za-z0-9_\u4e00-\u9fa5]{5,31}$");
        }

        /// <summary>
        /// The password rule of the client's forms: 8 to 32 characters with an ASCII digit and an
        /// ASCII letter.
        /// </summary>
        public static bool PasswordValid(string password)
        {
            return password != null && password.Length >= 8 && password.Length <= 32 && Regex.IsMatch(password, "[0-9]") && Regex.IsMatch(password, "[a-zA-Z]");
        }

        public void SetPassword(UserRecord user, string password)
        {
            lock (sync)
            {
                user.Password = password;
            }
        }

        public void SetInfo(UserRecord user, string key, JsonNode value)
        {
            lock (sync)
            {
                user.Info[key] = value;
            }
        }

        // Digits 0-9 drawn on a 3x5 grid, row by row.
        private static readonly string[] Glyphs =
        {
            "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
            "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111",
        };

        /// <summary>
        /// A grey-scale PNG that shows the digits, black on white.
        /// </summary>
        private static byte[] CaptchaPng(string digits)
        {
            const int scale = 6, pad = 6;
            int width = digits.Length * 4 * scale - scale + 2 * pad, height = 5 * scale + 2 * pad;
            var raw = new byte[(width + 1) * height];
            Array.Fill(raw, (byte)255);
            for (int y = 0; y < height; y++)
            {
                raw[y * (width + 1)] = 0; // no filter
            }
            for (int i = 0; i < digits.Length; i++)
            {
                var glyph = Glyphs[digits[i] - '0'];
                for (int bit = 0; bit < glyph.Length; bit++)
                {
                    if (glyph[bit] != '1')
                    {
                        continue;
                    }
                    int left = pad + (i * 4 + bit % 3) * scale, top = pad + bit / 3 * scale;
                    for (int y = top; y < top + scale; y++)
                    {
                        Array.Fill(raw, (byte)0, y * (width + 1) + 1 + left, scale);
                    }
                }
            }
            return GreyPng(raw, width, height);
        }

        /// <summary>
        /// A grey-scale PNG of the rows of raw: each row its filter byte (0), then one byte a pixel.
        /// </summary>
        private static byte[] GreyPng(byte[] raw, int width, int height)
        {
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; // bit depth; colour type 0 (grey), default compression, filter and interlace
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
            {
                z.Write(raw);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", idat.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteInt(chunk, chunk.Length - 4, (int)~crc);
            png.Write(chunk);
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
