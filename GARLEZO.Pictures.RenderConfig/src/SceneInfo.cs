using GARLEZO.Render.Shared.Models;
using GARLEZO.RenderConfig.Commons;
using GrossCalcerShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// The scene as the 3ds Max plugin describes it in "basics": section "main" (soft, plugin,
    /// width, height, maxWidth, maxHeight, maxFilePath, ...) and section "cama" ("&lt;key&gt;-name",
    /// "&lt;key&gt;-info" = "width*height*changed"). The choices sent back with "submit", and kept
    /// as the last config, have the same shape. MainWindow reads the plugin's scene into it and
    /// builds from it the tree that it submits and keeps.
    /// </summary>
    public class SceneInfo
    {
        public string Soft { get; set; }
        public string SoftVersion { get; set; }
        public string PluginShow { get; set; }
        public string PluginVersion { get; set; }
        public string MaxFilePath { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MaxWidth { get; set; }
        public int MaxHeight { get; set; }
        public RenderCate RenderCate { get; set; }

        /// <summary>
        /// Cameras by their "cama" key, in the order the plugin sent them.
        /// </summary>
        public Dictionary<string, CamVM> Cameras { get; set; } = new Dictionary<string, CamVM>();

        public static SceneInfo Read(ICacheTree tree)
        {
            var scene = new SceneInfo
            {
                Soft = tree.GetValue("main", "soft"),
                SoftVersion = tree.GetValue("main", "softVersion"),
                PluginShow = tree.GetValue("main", "pluginShow"),
                PluginVersion = tree.GetValue("main", "pluginVersion"),
                MaxFilePath = tree.GetValue("main", "maxFilePath"),
                Width = ToInt(tree.GetValue("main", "width")),
                Height = ToInt(tree.GetValue("main", "height")),
                MaxWidth = ToInt(tree.GetValue("main", "maxWidth")),
                MaxHeight = ToInt(tree.GetValue("main", "maxHeight")),
            };
            // The three renderers the plugin names; FS has no pixel price.
            switch ((tree.GetValue("main", "plugin") ?? "").ToLower())
            {
                case "vray":
                    scene.RenderCate = RenderCate.VR;
                    break;
                case "corona":
                    scene.RenderCate = RenderCate.CR;
                    break;
                default:
                    scene.RenderCate = RenderCate.FS;
                    break;
            }
            foreach (var cam in ReadCameras(tree))
            {
                scene.Cameras[cam.Key] = cam;
            }
            return scene;
        }

        static List<CamVM> ReadCameras(ICacheTree tree)
        {
            var list = new List<CamVM>();
            foreach (var nameKey in tree.GetKeyListRegex("cama", "-name$"))
            {
                var key = nameKey.Substring(0, nameKey.Length - "-name".Length);
                var info = (tree.GetValue("cama", key + "-info") ?? "").Split('*');
                list.Add(new CamVM
                {
                    Key = key,
                    Name = tree.GetValue("cama", nameKey),
                    Resolution = new Size(info.Length > 1 ? ToInt(info[0]) : 0, info.Length > 1 ? ToInt(info[1]) : 0),
                    IsChangedResolution = info.Length > 2 && info[2] == "1",
                    Note = tree.GetValue("cama", key + "-note") ?? "",
                });
            }
            return list;
        }

        static int ToInt(string text)
        {
            int.TryParse(text, out var value);
            return value;
        }

        /// <summary>
        /// The choices to submit: the main size, night mode and the selected cameras; a camera
        /// without its own resolution is sent at the main size.
        /// </summary>
        public CacheTree ToSubmitTree(int width, int height, bool nightMode, IEnumerable<CamVM> selected)
        {
            var tree = new CacheTree();
            tree.Add("main", "maxFilePath", MaxFilePath ?? "");
            tree.Add("main", "width", width.ToString());
            tree.Add("main", "height", height.ToString());
            tree.Add("main", "nightMode", nightMode ? "1" : "0");
            foreach (var cam in selected)
            {
                var size = cam.IsChangedResolution ? cam.Resolution : new Size(width, height);
                tree.Add("cama", cam.Key + "-name", cam.Name);
                tree.Add("cama", cam.Key + "-info", $"{(int)size.Width}*{(int)size.Height}*{(cam.IsChangedResolution ? 1 : 0)}");
                tree.Add("cama", cam.Key + "-note", cam.Note ?? "");
            }
            return tree;
        }

        /// <summary>
        /// Puts back the choices last submitted for the same scene file: the main size, and the
        /// resolution and note of each camera of the same name. Returns the keys of those cameras,
        /// to be selected; none when the last config was for another file.
        /// </summary>
        public List<string> Restore(ICacheTree last)
        {
            var selected = new List<string>();
            if (last == null || string.IsNullOrEmpty(MaxFilePath)
                || !string.Equals(last.GetValue("main", "maxFilePath"), MaxFilePath, StringComparison.OrdinalIgnoreCase))
                return selected;

            Width = ToInt(last.GetValue("main", "width"));
            Height = ToInt(last.GetValue("main", "height"));
            foreach (var lastCam in ReadCameras(last))
            {
                var cam = Cameras.Values.FirstOrDefault(m => m.Name == lastCam.Name);
                if (cam == null)
                    continue;
                cam.IsChangedResolution = lastCam.IsChangedResolution;
                if (lastCam.IsChangedResolution)
                    cam.Resolution = lastCam.Resolution;
                cam.Note = lastCam.Note;
                selected.Add(cam.Key);
            }
            return selected;
        }
    }
}
