/*
 * One part of a log entry: a format string with its arguments and a Raw flag, with over-long text
 * cut down in the constructor.
 */
using SolreRa.Shared.Models;

namespace SolreRa.Shared.Recorder
{
    public class LogBodyModel
    {
        public string Content { get; set; }
        public string[] Args { get; set; }
        public bool Raw { get; set; }
        public LogBodyModel()
        {

        }
        public LogBodyModel(string content, params object[] args)
        {
            // Content over 5000 characters is cut so that, with the marker appended, it is exactly
            // 5000 long; 6000 characters in give 5000 out.
            if (content != null && content.Length > 5000)
            {
                var endOffset = 5000 - "...(已截断)".Length;
                Content = content.Substring(0, endOffset) + "...(已截断)";
            }
            else
                Content = content;
            Args = LoggerArgs.ChangeParams(args);
        }

        public LogBodyModel(bool isBodySift, string content, params object[] args) : this(content, args)
        {
            Raw = isBodySift;
        }
    }
}
