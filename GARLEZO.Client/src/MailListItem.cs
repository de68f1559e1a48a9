/*
 * Holds a mail string together with a list of highlight strings.
 */
using System.Collections.Generic;

public class MailListItem
{
    public string Mail { get; set; }
    public List<string> HighLight { get; set; }
}
