/*
 * Adds to the inherited ID a status, a job id, a zip file name and size, and a list of flags.
 */
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Services.WebSockets
{
    public class NotifyTaskStatusModel : TaskBasicModel
    {
        public int Status { get; set; }
        public string JobId { get; set; }
        public string renderzipfile { get; set; }
        public long renderzipfilesize { get; set; }
        public List<string> Flags { get; set; }
    }
}
