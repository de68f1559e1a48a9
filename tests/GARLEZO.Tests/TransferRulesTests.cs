using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using Xunit;

namespace GARLEZO.Tests
{
    public class TransferRulesTests
    {
        /// <summary>
        /// The name template the video client saves frames with (GARLEZO.Video.Lib.Services' DownloadMgr.MakeSavePath).
        /// </summary>
        const string VideoFrameTemplate = "<?IsGamma><RawFileName></IsGamma><?!IsGamma><TaskName>_<OutputName>_<ShowId><?Channel>[_<Channel>]</Channel>_<Index:D4></IsGamma><?SameFilenameCount>-<SameFilenameCount></SameFilenameCount><Ext>";

        class TaskModel : IRenderTaskVM
        {
            public long Id { get; set; }
            public string ShowId { get; set; }
            public string TaskName { get; set; }
            public long CreateTime { get; set; }
            public string OutputFilename { get; set; }
            public Dictionary<string, string> Properties { get; set; }
            public string Camera { get; set; }
            public string Layer { get; set; }
            public string Take { get; set; }
        }

        static readonly TaskModel Task = new TaskModel { Id = 7, ShowId = "A100", TaskName = "Hall", OutputFilename = "out", Camera = "Cam01" };

        [Fact]
        public void FrameNamesFollowTheVideoTemplate()
        {
            var same = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string path;

            Assert.Equal("Hall_out_A100_0012.png", DownloadTaskService.CalcFilenameFormat2(VideoFrameTemplate, true, "a/b/out0012.png", out path, 12, Task, same));
            Assert.Null(path);
            // A render element's channel sits between the output name and the frame number.
            Assert.Equal("Hall_out_A100[_Reflect]_0012.exr", DownloadTaskService.CalcFilenameFormat2(VideoFrameTemplate, true, "a/b/out_Reflect0012.exr", out path, 12, Task, same));
            // A second file that comes to the same name is counted.
            Assert.Equal("Hall_out_A100_0012-1.png", DownloadTaskService.CalcFilenameFormat2(VideoFrameTemplate, true, "a/c/out0012.png", out path, 12, Task, same));
            // Gamma files keep their own name, in a "gamma" folder.
            Assert.Equal("out0012.png", DownloadTaskService.CalcFilenameFormat2(VideoFrameTemplate, true, "a/b/gamma/out0012.png", out path, 12, Task, same));
            Assert.Equal("gamma", path);
            // Without renaming the server file's own name is kept.
            Assert.Equal("out0012.png", DownloadTaskService.CalcFilenameFormat2(VideoFrameTemplate, false, "a\\b\\out0012.png", out path, 12, Task, same));
        }

        [Fact]
        public void FolderTemplateTakesCleanedTaskValuesAndFormats()
        {
            var task = new TaskModel { ShowId = "B7", TaskName = "Lobby:1/2", CreateTime = new DateTime(2024, 3, 5, 10, 0, 0).GetServerTime() };
            string path;

            Assert.Equal("Lobby_1_2_B7_20240305", DownloadTaskService.CalcFilenameFormat2("<TaskName>_<ShowId>_<CreateTime:yyyyMMdd>", true, "", out path, 0, task, null));
            // A tag without its end marker is a broken template: no name.
            Assert.Null(DownloadTaskService.CalcFilenameFormat2("<TaskName_x", true, "out.png", out path, 0, task, null));
        }

        [Fact]
        public void ResultsCanBeDownloadedForFourteenDays()
        {
            Assert.True(DownloadTaskService.CheckTaskCanDownload(DateTime.Now.AddDays(-13).GetServerTime()));
            Assert.False(DownloadTaskService.CheckTaskCanDownload(DateTime.Now.AddDays(-15).GetServerTime()));
        }

        [Fact]
        public void UploadsGoFirstInTheDefaultOrder()
        {
            TransferItemBase.ChangeTransferOrderCate(0);
            var download = new DownloadFrame();
            var upload = new UploadTask();
            try
            {
                Assert.Equal(TransferOrderCategory.UploadFirst, TransferItemBase.TransferOrderCategory);
                Assert.True(new TransferBaseComparer().Compare(upload, download) < 0);
            }
            finally
            {
                TransferItemBase.RemoveThis(download);
                TransferItemBase.RemoveThis(upload);
            }
        }

        [Fact]
        public void DeletedTasksEndTheirTransfers()
        {
            long deleted = 900000000001, other = 900000000002;
            TransferProcessService.AddDeleteTaskId(deleted);

            Assert.False(TransferProcessService.CanNextDownload(new List<long> { deleted }));
            Assert.False(TransferProcessService.CanNextUpload(new List<long> { deleted }));
            // An upload with another live task's package goes on.
            Assert.True(TransferProcessService.CanNextUpload(new List<long> { deleted, other }));
            Assert.True(TransferProcessService.CanNextDownload(new List<long> { other }));
        }

        [Fact]
        public void AStopHoldsWhileTheTransfersOfThatTimeRemain()
        {
            long id = 900000000003;
            var download = new DownloadFrame { TaskIdList = new List<long> { id } };
            try
            {
                TransferProcessService.AddStopTaskId(new List<long> { id });
                Assert.True(TransferProcessService.TaskInPaused(id));
                Assert.False(TransferProcessService.CanNextDownload(new List<long> { id }));
            }
            finally
            {
                TransferItemBase.RemoveThis(download);
            }
            // Once they are gone, a new download of the task runs.
            Assert.False(TransferProcessService.TaskInPaused(id));
            Assert.True(TransferProcessService.CanNextDownload(new List<long> { id }));

            // A stop of a task without transfers holds nothing.
            TransferProcessService.AddStopTaskId(900000000004);
            Assert.False(TransferProcessService.TaskInPaused(900000000004));
        }

        [Fact]
        public void CustomAddressOfTheAdvancedSettingsTakesTheDataCentersPlace()
        {
            // As HighOptionalWnd saves them.
            IpLocker.Ip = "10.9.8.7";
            IpLocker.Port = "6553";
            try
            {
                Assert.Equal("http://10.9.8.7:6553/", new UploadTask2Item().GetIpHost(1, 0, true, true));
            }
            finally
            {
                IpLocker.Ip = null;
                IpLocker.Port = null;
            }
        }
    }
}
