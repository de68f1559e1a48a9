using Net.Codecrete.QrCodeGenerator;

namespace GARLEZO.Client.Views
{
    public static class QrCodeEx
    {
        /// <summary>
        /// The dark modules as path markup (M, h, v, z), with border modules of margin on each side.
        /// </summary>
        public static string ToXamlPathData(this QrCode qrCode, int border)
        {
            return qrCode.ToGraphicsPath(border);
        }
    }
}
