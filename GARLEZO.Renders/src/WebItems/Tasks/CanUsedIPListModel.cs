/*
 * Request body that GetCanUsedIPListItem sends: candidate interfaces, an action code, a file size
 * and an ISP code.
 */
using GARLEZO.Renders.Models.Networks;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class CanUsedIPListModel
    {
        public List<string> Interfaces { get; set; }
        public int Action { get; set; }
        public long Filesize { get; set; }
        public int ISP { get; set; }
    }
}
