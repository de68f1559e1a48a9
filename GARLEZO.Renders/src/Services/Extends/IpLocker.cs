namespace GARLEZO.Renders.Services.Extends
{
    using GARLEZO.Renders.Models.Optionals;

    public class IpLocker
    {
        public static string Ip { get; set; }

        public static string Port { get; set; }

        private static int lineSelector;
        /// <summary>
        /// Setting this also pushes the value, cast to LineCate, into ApiBasicItemChooseIpEx, so
        /// values 0 to 3 map onto the four LineCate members in declared order.
        /// </summary>
        public static int LineSelector
        {
            get => lineSelector;
            set
            {
                lineSelector = value;
                ApiBasicItemChooseIpEx.LineCate = (LineCate)lineSelector;
            }
        }
    }
}
