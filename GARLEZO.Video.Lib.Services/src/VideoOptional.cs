/*
 * Holds the video application's settings. VideoOptional exposes a NormalOptionalItem group, and
 * every value is read and written through the base class's GetParamters/SetParamters storage
 * rather than through backing fields. Each setting carries an OptionalProperty attribute that
 * names the "Normal" group and, for most settings, a default value. VideoOptional also listens to
 * its own PropertyChanged event. When ZipCacheDir changes, it copies the new value into
 * CreateTaskService.ZipFileCacheDir, which keeps the task service's cache directory in step with
 * the stored setting.
 */
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Renders.Services.Tasks;

namespace GARLEZO.Video.Lib.Services
{
    public class VideoOptional : Optional<VideoOptional>
    {
        /// <summary>
        /// Exposes the Normal settings group. Both accessors go through the base storage, so this
        /// class declares no field for the group.
        /// </summary>
        public NormalOptionalItem NormalOptionalItem
        {
            get => GetParamters<NormalOptionalItem>();
            set => SetParamters(value);
        }

        public VideoOptional()
        {
            // Removing the handler before adding it keeps the subscription to a single one.
            // Removing a delegate that is not attached does nothing on a C# event, so this line is
            // harmless on first construction.
            PropertyChanged -= PictureOptional_PropertyChanged;
            PropertyChanged += PictureOptional_PropertyChanged;
        }

        /// <summary>
        /// Filters change notifications by EventType and PropertyName, and compares both as exact,
        /// case-sensitive strings. Changes from any other group or to any other property are
        /// ignored.
        /// </summary>
        private void PictureOptional_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.EventType == "Normal")
            {
                // nameof yields the plain string "ZipCacheDir", so this check keeps matching if
                // the property in NormalOptionalItem is renamed.
                if (e.PropertyName == nameof(NormalOptionalItem.ZipCacheDir))
                {
                    // The cast throws InvalidCastException if the new value is an object that is
                    // not a string. A null value passes the cast and sets the cache directory to
                    // null.
                    CreateTaskService.ZipFileCacheDir = (string)e.PropertyNewValue;
                }
            }
        }
    }

    /// <summary>
    /// Every property here is tagged with the group string "Normal", which is the same string the
    /// VideoOptional handler filters on. The attribute's Default is the value declared for that
    /// setting.
    /// </summary>
    public class NormalOptionalItem : OptionalItem<NormalOptionalItem>
    {
        [OptionalProperty("Normal", Default = false)]
        public bool IsAutoStartup
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = true)]
        public bool IsAutoCommitTask
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = true)]
        public bool IsIgnoreWarningCommitTask
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = false)]
        public bool IsDefaultRender3Frame
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = false)]
        public bool IsDefaultRender3FrameAutoCommit
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = true)]
        public bool IsUsingDownload
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        /// <summary>
        /// Unlike ZipCacheDir, which declares an empty string, this setting gives no Default in its
        /// attribute.
        /// </summary>
        [OptionalProperty("Normal")]
        public string DownloadDir
        {
            get => GetParamters<string>();
            set => SetParamters<string>(value);
        }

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

        [OptionalProperty("Normal", Default = true)]
        public bool IsDownloadComplatedDoNotify
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = 0)]
        public int Line
        {
            get => GetParamters<int>();
            set => SetParamters<int>(value);
        }

        [OptionalProperty("Normal", Default = "")]
        public string ZipCacheDir
        {
            get => GetParamters<string>();
            set => SetParamters<string>(value);
        }

        [OptionalProperty("Normal", Default = true)]
        public bool? Used7Zip
        {
            get => GetParamters<bool>();
            set => SetParamters<bool?>(value);
        }

        [OptionalProperty("Normal", Default = 0)]
        public int SevenZipThread
        {
            get => GetParamters<int>();
            set => SetParamters<int>(value);
        }

        [OptionalProperty("Normal", Default = 0)]
        public int DataCenterSelected
        {
            get => GetParamters<int>();
            set => SetParamters<int>(value);
        }

        [OptionalProperty("Normal", Default = false)]
        public bool IsRechangeName
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = 0)]
        public int TransferCate
        {
            get => GetParamters<int>();
            set => SetParamters<int>(value);
        }

        [OptionalProperty("Normal", Default = 0)]
        public int TransferOrderCate
        {
            get => GetParamters<int>();
            set => SetParamters<int>(value);
        }

        [OptionalProperty("Normal", Default = false)]
        public bool DownloadBlockHash
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }

        [OptionalProperty("Normal", Default = false)]
        public bool UploadBlockHash
        {
            get => GetParamters<bool>();
            set => SetParamters<bool>(value);
        }
    }
}
