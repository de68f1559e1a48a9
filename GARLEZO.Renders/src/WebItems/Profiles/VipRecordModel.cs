/*
 * One VIP payment record row for the VIP record table call. Method, level and type are int codes,
 * and VipLevelCount is a string.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    public class VipRecordModel
    {
        public long Id { get; set; }
        public int Method { get; set; }
        public long Time { get; set; }
        public int Gross { get; set; }
        public int AppType { get; set; }

        public int VipLevel { get; set; }

        public int VipLevelType { get; set; }

        public string VipLevelCount { get; set; }
    }
}
