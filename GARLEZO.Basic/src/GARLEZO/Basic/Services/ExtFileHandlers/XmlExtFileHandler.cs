/*
 * For an XML file with the expected cache root element, reports every .mc and .mcx file in the
 * same folder whose name starts with a ChannelName attribute listed under Channels.
 */
using System;
using System.IO;
using System.Xml;

namespace GARLEZO.Basic.Services.ExtFileHandlers
{
    class XmlExtFileHandler : IExtFileHandler
    {

        public void Handle(string file, AppendFile addFileAction)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string parentDir = Path.GetDirectoryName(file);

            // Any exception, such as bad XML, a missing Channels node or a non-element child, ends
            // the scan silently; files already reported stay recorded.
            try
            {
                doc.Load(file);

                var root = doc.SelectSingleNode("/Autodesk_Cache_File");

                if (root != null)
                {

                    foreach (var node in root.SelectSingleNode("Channels").ChildNodes)
                    {
                        var channelName = ((XmlElement)node).GetAttribute("ChannelName");
                        foreach (string currentFile in Directory.GetFiles(parentDir, channelName + "*.mc"))
                            addFileAction(currentFile);
                        foreach (string currentFile in Directory.GetFiles(parentDir, channelName + "*.mcx"))
                            addFileAction(currentFile);
                    }

                }

            }
            catch (Exception)
            {


            }


        }
    }
}
