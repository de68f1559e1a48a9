/*
 * Adds to the inherited ID a mode, a machine limit and a list of flags.
 */
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Services.WebSockets
{
    public class TaskSwitchModel : TaskBasicModel
    {
        public int Mode { get; set; }
        public int MachineLimit { get; set; }
        public List<string> Flags { get; set; }
    }
}
