/*
 * Handles a cache description XML by adding the data files of each channel it lists. It looks for
 * a root element of the expected name, reads each ChannelName under Channels, and passes every
 * file in the same folder that starts with that name and ends in .mc or .mcx to the append action.
 * A file that is not such a description adds nothing.
 */
using System;
using System.IO;
using System.Xml;

namespace GARLEZO.Renders.Services.ExtFileHandlers
{
    class XmlExtFileHandler : IExtFileHandler
    {
        public void Handle(string file, AppendFile addFileAction)
        {
            var xml = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // while it loads.
            xml.XmlResolver = null;
            var dir = Path.GetDirectoryName(file);
            try
            {
                xml.Load(file);
                var root = xml.SelectSingleNode("/Autodesk_Cache_File");
                if (root != null)
                {
                    foreach (var item in root.SelectSingleNode("Channels").ChildNodes)
                    {
                        var channalName = (item as XmlElement).GetAttribute("ChannelName");
                        foreach (var item2 in Directory.GetFiles(dir, $"{channalName}*.mc"))
                        {
                            addFileAction(item2, null);
                        }
                        foreach (var item2 in Directory.GetFiles(dir, $"{channalName}*.mcx"))
                        {
                            addFileAction(item2, null);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
