using GARLEZO.Basic.Services.Optional;

namespace GARLEZO.Picture.Lib.Models
{
    /// <summary>
    /// Settings of the picture client (kept in its config.json): where and how the results of
    /// tasks are downloaded and what is done when a task finishes.
    /// </summary>
    public class PictureOptional : Optional<PictureOptional>
    {
        public PictureNormalOptionalItem NormalOptional
        {
            get => GetParamters<PictureNormalOptionalItem>();
            set => SetParamters(value);
        }
    }

    public class PictureNormalOptionalItem : OptionalItem<PictureNormalOptionalItem>
    {
        /// <summary>
        /// Folder the results are downloaded into; none until the user picks one.
        /// </summary>
        [OptionalProperty("Normal")]
        public string DownloadDir
        {
            get => GetParamters<string>();
            set => SetParamters<string>(value);
        }

        /// <summary>
        /// Name template of a downloaded file (DownloadTaskService.CalcFilenameFormat2); used when
        /// DownloadChangeFileName is on.
        /// </summary>
        [OptionalProperty("Normal", Default = "<RawFileName><?SameFilenameCount>-<SameFilenameCount></SameFilenameCount><Ext>")]
        public string DownloadOutputTemplate
        {
            get => GetParamters<string>();
            set => SetParamters<string>(value);
        }

        /// <summary>
        /// Name template of the folder of a task's results under DownloadDir.
        /// </summary>
        [OptionalProperty("Normal", Default = "<TaskName><ShowId><?IsSandBox>_s</IsSandBox>")]
        public string DownloadOutputTemplate_Folder
        {
            get => GetParamters<string>();
            set => SetParamters<string>(value);
        }

        /// <summary>
        /// Off: files keep the names they have on the service.
        /// </summary>
        [OptionalProperty("Normal", Default = false)]
        public bool DownloadChangeFileName
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        /// <summary>
        /// Which outputs a download takes: 0 all files, 1 all files with the first one as the main
        /// image, 2 only the first (main) image.
        /// </summary>
        [OptionalProperty("Normal", Default = 0)]
        public int DownloadCate
        {
            get => GetParamters<int>();
            set => SetParamters<int>(value);
        }

        [OptionalProperty("Normal", Default = 0)]
        public int DownloadEngine
        {
            get => GetParamters<int>();
            set => SetParamters<int>(value);
        }

        /// <summary>
        /// Download a task's results as soon as it has finished rendering.
        /// </summary>
        [OptionalProperty("Normal", Default = true)]
        public bool IsAutoDownload
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = true)]
        public bool IsRenderComplatedDoNotify
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }
    }
}
