/*
 * Dialog that takes one .max file, either by clicking to browse or by drag-and-drop, and reads its
 * document summary property set on a background thread. It then offers up to three lower target
 * versions to choose from. GotoParseFile drives the flow: ParseDocInfo returns property groups,
 * the fourth property of the first group supplies a version string, and GetVersion fills the combo
 * box and returns the display text. dropShow.DropStatus is the shared state: it is FileLoading
 * while parsing, Complated after a good parse and Waiting otherwise. When DialogResult is true,
 * TaskName, FromVersion and ToVersion hold the choice.
 */
using GARLEZO.Basic;
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Languages;
using Microsoft.Win32;
using OpenMcdf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace GARLEZO.Client.Views.Wnds
{
    // https://docs.microsoft.com/en-us/dotnet/desktop/winforms/advanced/how-to-read-document-properties-in-a-word-document?view=netframeworkdesktop-4.8

    /// <summary>
    /// VersionChangeCommitWnd.xaml 的交互逻辑
    /// </summary>
    public partial class VersionChangeCommitWnd : Window
    {
        /// <summary>版本下拉框可以下的版本数量</summary>
        private const int CanCount = 3;

        /// <summary>最大版本号</summary>
        private int lastVersion;

        /// <summary>任务名称</summary>
        public string TaskName { get; set; }

        /// <summary>原始版本</summary>
        public int FromVersion { get; set; }

        /// <summary>目标版本</summary>
        public int ToVersion { get; set; }

        /// <summary>当前文件</summary>
        public string CurrentFilename { get; private set; }

        public VersionChangeCommitWnd()
        {
            InitializeComponent();
            this.Closing += VersionChangeCommitWnd_Closing;
        }

        /// <summary>
        /// Closing while DropStatus is anything but Waiting is cancelled and a confirmation is
        /// shown instead.
        /// </summary>
        private void VersionChangeCommitWnd_Closing(object sender, CancelEventArgs e)
        {
            if (dropShow.DropStatus == UCs.DropStatus.Waiting) return;
            e.Cancel = true;
            MsgBoxEx.ShowMsg(this,  "是否取消转换？", "提示", new List<MsgHandler>()
            {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), async () => {
                    // Setting Waiting before calling Close again lets the second Closing pass
                    // straight through rather than prompting again.
                    dropShow.DropStatus = UCs.DropStatus.Waiting;
                    txtVersion.Text = txtRenderName.Text = string.Empty;
                    await Task.Delay(100);
                    this.Close();
                }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"))
            });
        }

        private void StackPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Title = $"选择要转换的MAX文件",
                Filter = $"MAX工程文件|*.max",
            };
            if (ofd.ShowDialog().GetValueOrDefault())
            {
                this.GotoParseFile(ofd.FileName);
            }
        }

        /// <summary>
        /// Only a drop that GetDragFileName accepts (status 0) starts a parse; rejected drops were
        /// already reported in PreviewDragEnter.
        /// </summary>
        private void RenderFile_Drop(object sender, DragEventArgs e)
        {
            var filename = GetDragFileName(e, out int status);
            if (status == 0)
            {
                this.GotoParseFile(filename);
            }
        }

        /// <summary>
        /// async void, so it returns at the first await; the UI stays responsive while ParseDocInfo
        /// runs on the thread pool.
        /// </summary>
        private async void GotoParseFile(string filename)
        {
            this.dropShow.DropStatus = UCs.DropStatus.FileLoading;

            // Recorded before parsing so that a later selection can overwrite it; the check after
            // the await compares against this value.
            this.CurrentFilename = filename;

            MaxInfoModel maxInfo;
            try
            {
                maxInfo = await Task.Run(() =>
                {
                    return ParseDocInfo(filename);
                });
            }
            catch (Exception)
            {
                // Any exception from parsing becomes an empty group list, which the check below
                // reports as a parse failure.
                maxInfo = new MaxInfoModel() { PropertyGroupList = new List<PropGroupModel>() };
            }

            // If another file was chosen while this one was parsing, this result is stale and is
            // dropped silently.
            if (this.CurrentFilename == filename)
            {
                // The version string is the fourth property of the first group, so fewer than four
                // properties counts as a failure.
                if (maxInfo.PropertyGroupList.Count == 0 || maxInfo.PropertyGroupList[0].Properties.Count < 4)
                {
                    this.tipStatus.Text = "解析失败";
                    this.dropShow.DropStatus = UCs.DropStatus.Waiting;
                    this.ShowError();
                    return;
                }

                string versionText = maxInfo.PropertyGroupList[0].Properties[3];

                this.txtRenderName.Text = Path.GetFileName(filename);


                // Only the last five characters are passed on as the version number.
                this.txtVersion.Text = GetVersion(versionText.Substring(versionText.Length - 5, 5), out int version);
                // Updated after GetVersion, so inside GetVersion lastVersion still holds the
                // previous file's version.
                this.lastVersion = version;

                // GetVersion returns 0 for unparsable text and for versions of 14 or lower; both
                // cases leave the dialog waiting.
                if (version != 0)
                {
                    this.dropShow.DropStatus = UCs.DropStatus.Complated;
                    this.FromVersion = version;
                }
                else
                {
                    this.tipStatus.Text = "目标版本过低";
                    this.dropShow.DropStatus = UCs.DropStatus.Waiting;
                    this.ShowError();
                }
            }
        }

        /// <summary>
        /// The IsLoaded guard skips selection events raised while the window is still being built.
        /// </summary>
        private void comOutputVersion_SelectionChanged(object sender, EventArgs e)
        {
            if (this.IsLoaded)
            {
                if (this.comOutputVersion.SelectedIndex == -1)
                {
                    this.btnCommit.IsEnabled = false;
                }
                else
                {
                    this.btnCommit.IsEnabled = true;
                    // Tag holds the boxed int added in GetVersion, so the cast yields the raw
                    // version number, not the display text.
                    this.ToVersion = (int)(this.comOutputVersion.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag;
                }
            }
        }

        /// <summary>
        /// Parses v, rebuilds the target list and returns display text; version is the truncated
        /// number or 0 when v is below the accepted range or unparsable.
        /// </summary>
        private string GetVersion(string v, out int version)
        {
            if (double.TryParse(v, out double dVersion))
            {
                if (dVersion > 14)
                {
                    // Reloading a file with the same version keeps the existing items and the
                    // current selection.
                    if (this.lastVersion != dVersion)
                    {
                        this.comOutputVersion.Items.Clear();
                        // Lists the versions below the source. For 22 it adds 21, 20 and 19, then
                        // stops at 18 because 18 < 22 - 3; for 15 only 14 is added.
                        for (int i = (int)dVersion - 1; i >= 14; i--)
                        {
                            if (i < dVersion - CanCount)
                            {
                                break;
                            }
                            this.comOutputVersion.Items.Add(new System.Windows.Controls.ComboBoxItem()
                            {
                                Content = VersionFormat(i, i.ToString("F2")),
                                Tag = i,

                            });
                        }
                    }
                    version = (int)dVersion;
                }
                else
                {
                    this.comOutputVersion.Items.Clear();
                    version = 0;
                }
                // Reached even when version is 0, so low versions still show a formatted label.
                return VersionFormat((int)dVersion, v);
            }
            else
            {
                this.comOutputVersion.Items.Clear();
                version = 0;
                return $"解析失败-{v}";
            }
        }

        /// <summary>
        /// Maps a version number to a year label: 22 with "22.00" gives "2020[22.00]".
        /// </summary>
        public static string VersionFormat(int version, string vshow)
        {
            return $"{version - 14 + 2012}[{vshow.Trim()}]";
        }

        /// <summary>
        /// Reports a bad drag while it is still hovering; status 1 means not exactly one file,
        /// status 2 means not a .max file.
        /// </summary>
        private void RenderFile_PreviewDragEnter(object sender, DragEventArgs e)
        {
            GetDragFileName(e, out int status);

            if (status == 1)
            {
                this.tipStatus.Text = "必须单个文件";
            }
            else if (status == 2)
            {
                this.tipStatus.Text = "必须MAX文件";
            }

            if (status != 0)
            {
                this.ShowError();
            }
        }

        /// <summary>
        /// Shows the tip fully opaque for 500 ms, then fades it out over 500 ms.
        /// </summary>
        private async void ShowError()
        {
            this.tipStatus.Opacity = 1;
            await Task.Delay(500);
            DoubleAnimation fadeOut = new DoubleAnimation();
            fadeOut.To = 0D;
            fadeOut.Duration = TimeSpan.FromMilliseconds(500);
            fadeOut.Completed += DoubleAnimation_Completed;
            this.tipStatus.BeginAnimation(OpacityProperty, fadeOut);
        }

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            // Removing the animation matters because a held animation value would override later
            // direct Opacity assignments, such as the 1 set at the start of ShowError.
            this.tipStatus.BeginAnimation(OpacityProperty, null);
            this.tipStatus.Opacity = 0;
        }

        /// <summary>
        /// Returns the path and status 0 only for exactly one dropped file whose extension is .max
        /// in any letter case.
        /// </summary>
        private string GetDragFileName(DragEventArgs e, out int status)
        {
            var filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filenames == null || filenames.Length > 1 || filenames.Length == 0)
            {
                status = 1;
                return null;
            }
            var filename = filenames[0];
            if (Path.GetExtension(filename).ToLower() != ".max")
            {
                status = 2;
                return null;
            }
            status = 0;
            return filename;
        }

        private void btnCommit_Click(object sender, RoutedEventArgs e)
        {
            // Setting Waiting first lets the Closing handler allow the close without prompting.
            this.dropShow.DropStatus = UCs.DropStatus.Waiting;
            this.TaskName = this.txtRenderName.Text;
            this.DialogResult = true;
        }

        /// <summary>
        /// Reads the DocumentSummaryInformation stream of the compound file into named groups, each
        /// holding its share of the property names in order.
        /// </summary>
        private MaxInfoModel ParseDocInfo(string file)
        {
            MaxInfoModel info = new MaxInfoModel()
            {
                PropertyGroupList = new List<PropGroupModel>(),
            };

            Dictionary<int, string> names = new Dictionary<int, string>();

            var doc = new OpenMcdf.CompoundFile(file);

            // If the stream is absent, the group list stays empty and the caller reports a
            // failure.
            var fileDsi = doc.RootStorage.TryGetStream("\u0005DocumentSummaryInformation");
            if (fileDsi != null)
            {
                // 定义每个流的结构
                var data = fileDsi.GetData();
                // The Int32 at byte 44 is the base that every later offset is added to, and the
                // one at 64 marks the end of the name bytes.
                var rsOffset = BitConverter.ToInt32(data, 44);
                var tsOffset = BitConverter.ToInt32(data, 64);
                // After the count come eight-byte entries, each an id followed by an offset
                // relative to rsOffset.
                var rsCount = BitConverter.ToInt32(data, rsOffset + 4);

                Dictionary<int, int> idOffsetPairs = new Dictionary<int, int>();

                for (int i = 0; i < rsCount; i++)
                {
                    int id = BitConverter.ToInt32(data, rsOffset + 8 + 8 * i);
                    int off = BitConverter.ToInt32(data, rsOffset + 8 + 8 * i + 4);
                    idOffsetPairs.Add(id, off);
                }

                // 1: 类型信息流
                idOffsetPairs.TryGetValue(1, out int codePageID);
                // Entry id 1 locates a UInt16 code page; every name is decoded with it. A missing
                // id leaves the offset at 0.
                var encoding = System.Text.Encoding.GetEncoding(BitConverter.ToUInt16(data, rsOffset + codePageID + 4));

                // 12: 节信息
                idOffsetPairs.TryGetValue(12, out int dicID);
                // An id with no entry yields offset 0, giving zero items and a start position of
                // 0.
                int dicCount = dicID > 0 ? BitConverter.ToInt32(data, rsOffset + dicID + 4) : 0;
                int dicLen = dicID > 0 ? rsOffset + dicID + 8 : 0;

                // 13: 属性信息
                idOffsetPairs.TryGetValue(13, out int propID);
                int propCount = propID > 0 ? BitConverter.ToInt32(data, rsOffset + propID + 4) : 0;

                int propLen = propID > 0 ? rsOffset + propID + 8 : 0;

                try
                {
                    var byteNames = data.Skip(dicLen).Take(data.Length - dicLen).ToArray();
                    int pointer = 0;
                    // Each group record is two skipped Int16 values, a padded name, two more
                    // skipped Int16 values and a property count.
                    for (int i = 0; i < dicCount / 2; i++)
                    {
                        BitConverter.ToInt16(byteNames, pointer);
                        pointer += 2;
                        BitConverter.ToInt16(byteNames, pointer);
                        pointer += 2;
                        int len = BitConverter.ToInt32(byteNames, pointer);
                        // Lengths are rounded up to a multiple of four: 5 becomes 8, while 8 stays
                        // 8.
                        if (len % 4 != 0)
                        {
                            len += 4 - len % 4;
                        }
                        pointer += 4;
                        var name = encoding.GetString(byteNames, pointer, len).TrimEnd('\0');
                        pointer += len;
                        BitConverter.ToInt16(byteNames, pointer);
                        pointer += 2;
                        BitConverter.ToInt16(byteNames, pointer);
                        pointer += 2;
                        // The number of consecutive names from the names dictionary that this
                        // group will own.
                        var count = BitConverter.ToInt32(byteNames, pointer);
                        pointer += 4;
                        info.PropertyGroupList.Add(new PropGroupModel
                        {
                            Name = name,
                            PropCount = count,
                            Properties = new List<string>(),
                        });
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }

                try
                {
                    // Name records run from propLen up to tsOffset, each a length padded to four
                    // bytes followed by the text.
                    var propTypeAndNameBytes = data.Skip(propLen).Take(tsOffset - propLen).ToArray();

                    int pointer = 0;
                    for (int i = 0; i < propCount; i++)
                    {
                        int propLen2 = BitConverter.ToInt32(propTypeAndNameBytes, pointer);
                        if (propLen2 % 4 != 0)
                        {
                            propLen2 += 4 - propLen2 % 4;
                        }
                        pointer += 4;
                        string name = encoding.GetString(propTypeAndNameBytes, pointer, propLen2).TrimEnd('\0');
                        pointer += propLen2;
                        names.Add(i, name);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    // A failure while reading names clears every group, so the caller reports a
                    // failure instead of showing partial data.
                    info.PropertyGroupList.Clear();
                }
            }

            doc.Close();


            var lastCount = 0;
            foreach (var piece in info.PropertyGroupList)
            {
                // Groups take names consecutively. With counts 2 and 3, the first gets names 0–1
                // and the second gets 2–4. An index out of range throws, which GotoParseFile turns
                // into a failure.
                for (int i = lastCount; i < lastCount + piece.PropCount; i++)
                {
                    piece.Properties.Add(names.Values.ToArray()[i]);
                }
                lastCount += piece.PropCount;
            }

            return info;
        }
    }
}
