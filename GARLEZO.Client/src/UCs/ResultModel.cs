/*
 * Simple pair of a string key and a numeric id.
 */
namespace GARLEZO.Client.Views.UCs
{
    public class ResultModel
    {
        public string Key { get; set; }
        public long Id { get; set; }
    }
}
