/*
 * Supplies the view model for one row of a render-task list, along with the WPF converters that
 * turn its state into button states, visibility and display text. TaskVM extends TaskVMBasic with
 * row, transfer, billing and suspension fields. It exposes several interfaces by forwarding to
 * base members, and it resolves a download folder by probing the task's output directory. The
 * converters read either a whole TaskVM or individually bound values, and map status codes, modes,
 * flags and timestamps to LanguageS text keys or fixed strings. Every ConvertBack shown here
 * throws NotImplementedException. The two suspension-tip converters share one type-to-message
 * table: one returns plain text and the other returns styled segments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Services;
using GARLEZO.Client.Services.Exams;
using GARLEZO.Picture.Lib.Models;
using GARLEZO.Picture.Lib.Services;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks;

namespace GARLEZO.Pictures.Views.UCs
{
   /// <summary>
   /// Chooses the stop button's tooltip from a bool, giving the stop-to-save text when the value is
   /// true.
   /// </summary>
   public class StopBtnTipConverter : IValueConverter
   {
      public object Convert(object value,Type targetType,object parameter,CultureInfo culture)
      {
         // The value is unboxed directly, so a null or non-bool binding value throws instead of
         // falling back to a default tip.
         if ((bool)value)
            return LanguageS.GetConstText("TaskList.LV_StopToSaveTip");
         else
            return LanguageS.GetConstText("TaskList.LV_StopTip");
      }

      public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture) => throw new System.NotImplementedException();
   }

   /// <summary>
   /// This takes five bound values in order: status, rendering count, downloadable flag, user stop
   /// value, and the sample (mini) flag. Fewer than five, or a non-int status, gives disabled.
   /// </summary>
   public class Status2PreviewImageBtnEnabledConverter : IMultiValueConverter
   {
      public object Convert(object[] values,Type targetType,object parameter,CultureInfo culture)
      {
         if (values == null || values.Length < 5)
            return false;
         int status;
         var statusValue = values[0];
         if (statusValue is int) //TaskStatus
            status = (int)statusValue;
         else
            return false;

         // The "as" casts turn a missing or wrongly typed value into null, and GetValueOrDefault
         // maps that to 0 or false; only the status slot is strictly type-checked.
         var renderingCount = (values[1] as int?).GetValueOrDefault();

         var isCanDownloaded = (values[2] as bool?).GetValueOrDefault();

         var userStopValue = (values[3] as int?).GetValueOrDefault();

         var isMini = (values[4] as bool?).GetValueOrDefault();

         // A sample task never enables this button, whatever its status or counts.
         if (isMini)
            return false;

         // Status 1 enables the button only when userStopValue is still 0 and renderingCount is
         // above 0. Status 2 always enables it.
         if (status == 1 && userStopValue == 0 && renderingCount > 0)
            return true;
         if (status == 2)
            return true;
         // Any other combination stays disabled, for example status 1 with renderingCount 0, or
         // status 1 with a nonzero userStopValue.
         return false;
      }

      public object[] ConvertBack(object value,Type[] targetTypes,object parameter,CultureInfo culture) => throw new System.NotImplementedException();
   }

   /// <summary>
   /// Shows an element only for a sample task in status 2. Setting t inverts the result, so the
   /// same converter can drive the paired element that must be hidden in exactly that case.
   /// </summary>
   public class MiniVisibilityConverter : IMultiValueConverter
   {
      //最小化窗口时，预览 按钮的可用和不可用效果是相反的
      public bool t { get; set; }

      public object Convert(object[] values,Type targetType,object parameter,CultureInfo culture)
      {
         var v = false;
         // Only the first bound value is used; anything that is not a TaskVM counts as not
         // matching, giving Collapsed, or Visible when t is true.
         TaskVM item = values != null && values.Length > 0 ? values[0] as TaskVM : null;
         if (item != null && item.IsMini && item.Status == 2)
            v = true;
         if (t)
            v = !v;

         return v ? Visibility.Visible : Visibility.Collapsed;
      }

      public object[] ConvertBack(object value,Type[] targetTypes,object parameter,CultureInfo culture) => throw new System.NotImplementedException();
   }

   /// <summary>
   /// Row view model for one task. It layers per-row UI state (mouse-over, selection, row index),
   /// transfer, billing and suspension fields on top of TaskVMBasic. Fields declared with a backing
   /// field are written through the base Set helper, while the plain auto-properties bypass it.
   /// </summary>
   class TaskVM : TaskVMBasic, ITaskVM, ITaskBasic, CanMouseOverVM, IDataTableItem, IRenderTaskVM
   {
      public void RefreshCreateTime()
      {
         // Passes the CreateTime name to RefreshProperty so anything bound to it can re-read the
         // value after it changes outside a setter.
         RefreshProperty(nameof(CreateTime));
      }

      public void RefreshFileList()
      {
         RefreshProperty(nameof(FileList));
      }

      /// <summary>
      /// Builds the per-task database path from the given folder, ShowId and ".db"; for example,
      /// ShowId "A1" under "D:\dl" gives "D:\dl\A1.db".
      /// </summary>
      public string GetDownloadDbConfig(string dir)
      {
         return Path.Combine(dir, this.ShowId + ".db");
      }

      /// <summary>
      /// Holds output folders that already passed the create-and-delete probe in DownloadDir. It is
      /// static, so every TaskVM shares it, and entries are only ever added.
      /// </summary>
      private static HashSet<string> HasAuthDir = new HashSet<string>();

      /// <summary>
      /// These explicit interface members forward straight to TaskVMBasic; the read-only ones
      /// expose no setter through the interface even where the base member has one.
      /// </summary>
      int ITaskVM.Server => base.Server;

      List<RenderOutputFileModel> ITaskVM.FileList => base.FileList;

      RenderOutputFileModel ITaskVM.OutputZipFile => base.OutputZipFile;

      string ITaskVM.TaskName => base.TaskName;

      string ITaskVM.OutputFilename => base.OutputFilename;

      Dictionary<string,string> ITaskVM.Properties { get => base.Properties; set => base.Properties = value; }

      bool ITaskVM.Is360Camera { get => base.Is360Camera; set => base.Is360Camera = value; }
      int ITaskVM.Mode { get => base.Mode; set => base.Mode = value; }

      Dictionary<string,string> IRenderTaskVM.Properties { get => base.Properties; set => base.Properties = value; }
      string IRenderTaskVM.OutputFilename => base.OutputFilename;
      /// <summary>
      /// Layer, Take and Camera are forwarded without "base.", so they resolve to whatever member
      /// of that name is visible from this class.
      /// </summary>
      string IRenderTaskVM.Layer
      {
         get => Layer;
         set => Layer = value;
      }

      string IRenderTaskVM.Take
      {
         get => Take;
         set => Take = value;
      }

      string IRenderTaskVM.TaskName => base.TaskName;
      long ITaskBasic.Owner => base.Owner;
      long ITaskBasic.CompanyId => base.CompanyId;
      int ITaskBasic.DataCenter => base.DataCenter;
      long ITaskBasic.CreateTime => base.CreateTime;

      string ITaskBasic.Camera
      {
         get => Camera;
         set => Camera = value;
      }

      string ITaskBasic.ShowId => base.ShowId;


      private double _ZippedProcessChanged;
      /// <summary>
      /// Zip progress percentage that RenderStatus2ShowTextConverter2 shows while the task is in
      /// the zipping preview state.
      /// </summary>
      public double ZippedProcessChanged
      {
         get => _ZippedProcessChanged;
         set => Set(ref _ZippedProcessChanged,value);
      }

      private bool _IsMouseOver;
      public bool IsMouseOver
      {
         get => _IsMouseOver;
         set => Set(ref _IsMouseOver,value);
      }

      private bool _IsLineSelected;

      public bool IsLineSelected
      {
         get => _IsLineSelected;
         set => Set(ref _IsLineSelected,value);
      }

      private int _RowIndex;

      public int RowIndex
      {
         get => _RowIndex;
         set => Set(ref _RowIndex,value);
      }
      private bool _IsMouseSelected;

      public bool IsMouseSelected
      {
         get => _IsMouseSelected;
         set => Set(ref _IsMouseSelected,value);
      }
      private long _RenderTimeSpan;

      public long RenderTimeSpan { get => _RenderTimeSpan; set => Set(ref _RenderTimeSpan,value); }
      private long _Gross;

      public long Gross { get => _Gross; set => Set(ref _Gross,value); }
      private bool _IsDownloaded;

      public bool IsDownloaded
      {
         get => _IsDownloaded;
         set => Set(ref _IsDownloaded,value);
      }

      /// <summary>
      /// Read together with IsDownloaded and NotOpenDired by the status converter to choose between
      /// the two downloaded-status texts.
      /// </summary>
      public bool DownloadFileNotChanged { get; set; }

      /// <summary>
      /// The results are being unpacked from their archive (DownloadMgr.ExtractingStatusChanged).
      /// </summary>
      public bool IsExtracting { get; set; }

      public double task96timecost { get; set; }

      private bool _NotOpenDired;

      public bool NotOpenDired
      {
         get => _NotOpenDired;
         set => Set(ref _NotOpenDired,value);
      }

      private bool _IsMini;

      /// <summary>
      /// Sample flag: it disables the preview button, drives MiniVisibilityConverter, and
      /// suppresses the mode 15 deadline texts in the status converter.
      /// </summary>
      public bool IsMini
      {
         get => _IsMini;
         set => Set(ref _IsMini,value);
      }

      public string SampleJobId { get; set; }
      public string RenderWidth { get; set; }
      public string RenderHeight { get; set; }

      private int _MachineLimit;

      public int MachineLimit
      {
         get => _MachineLimit;
         set => Set(ref _MachineLimit,value);
      }

      public int? VipLevel { get; set; }

      private int _RenderingCount;

      /// <summary>
      /// Whether this is zero or positive selects the status 1 suffix in the status converter and
      /// gates the preview button.
      /// </summary>
      public int RenderingCount
      {
         get => _RenderingCount;
         set => Set(ref _RenderingCount,value);
      }

      private bool _IsFreeMode;

      public bool IsFreeMode
      {
         get => _IsFreeMode;
         set => Set(ref _IsFreeMode,value);
      }

      public bool IsCanDownloaded { get; set; }
      private string _Model;

      public string Model
      {
         get => _Model;
         set => Set(ref _Model,value);
      }

      public string renderoutputfilename { get; set; }
      public string OwnerName { get; set; }
      public double DbrGross { get; set; }
      private int? _LightStatus;

      public int? LightStatus
      {
         get => _LightStatus;
         set => Set(ref _LightStatus,value);
      }

      public int? LightRate { get; set; }
      public long? LightJobGross { get; set; }
      public long? LightJobTimeTotal { get; set; }
      public long? LightJobTimeThreadTotal { get; set; }

      private double _OMoney;

      public double OMoney
      {
         get => _OMoney;
         set => Set(ref _OMoney,value);
      }

      public string FileNameFormat { get; set; }

      public int CreateDayIndex { get; set; }

       private long _VipMoney;
      public long VipMoney
      {
         get => _VipMoney;
         set => Set(ref _VipMoney,value);
      }

      public string RenderOutputDir { get; set; }
      public string FrameList { get; set; }
      public int FrameCount { get; set; }
      public int SoftVersion { get; set; }
      public string OutputDir { get; set; }
      //最大允许渲染时长
      public int tasktimeoutminutes { get; set; }

      public const string MidFileName = "001-kx-rendering-save.jpg";
      /// <summary>
      /// Resolves the folder downloads go to. A path already known to DownloadMgr wins. Otherwise
      /// the task's OutputDir is used if it exists, is not the C drive root, and passes a
      /// writability probe. If none of these succeeds, the configured default DownloadDir is
      /// returned.
      /// </summary>
      public string DownloadDir
      {
         get
         {
            string returnValue = null;
            if (DownloadMgr.HasDownloadDirPath(this,ref returnValue))
            {
               return returnValue;
            }

            // Directory.Exists returns false for a null or empty path, so tasks without an
            // OutputDir go straight to the configured default.
            if (Directory.Exists(OutputDir))
            {
               // A bare "C:\" is rejected in any letter case, because ToUpper normalizes it before
               // the comparison.
               if (OutputDir.ToUpper() != "C:\\")
               {
                  returnValue = OutputDir;
                  // Folders already in HasAuthDir skip the probe; returnValue stays OutputDir and
                  // is returned at the end.
                  if (!HasAuthDir.Contains(returnValue) && Directory.Exists(returnValue))
                  {
                     try
                     {
                        // Computes the subfolder name from the configured folder template, or from
                        // the built-in template when none is set, so the probe uses the name a
                        // real download would create.
                        var tValue = DownloadTaskService.CalcFilenameFormat2(Optional<PictureOptional>.Current.NormalOptional.DownloadOutputTemplate_Folder ?? "<TaskName><ShowId><?IsSandBox>_s</IsSandBox>",true,"",out var folderOut,0,this,new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase));
                        var tPath = Path.Combine(returnValue,tValue);
                        // Creating and then deleting this empty subfolder tests that the location
                        // is writable, and only success caches it. If the subfolder already
                        // exists, OutputDir is returned without being cached, so the next call
                        // checks again.
                        if (!Directory.Exists(tPath))
                        {
                           Directory.CreateDirectory(tPath);
                           Directory.Delete(tPath);
                           HasAuthDir.Add(returnValue);
                        }

                        return returnValue;
                     }
                     catch (IOException ex)
                     {
                        Logger.Error.LogRaw(ex.ToString());
                     }
                     catch (Exception ex)
                     {
                        Logger.Error.LogRaw(ex.ToString());
                     }
                     // After a logged failure returnValue is cleared so the default option is
                     // used; the folder is not cached, so later calls retry the probe.
                     returnValue = null;
                  }
               }
            }
            if (string.IsNullOrEmpty(returnValue))
               returnValue = Optional<PictureOptional>.Current.NormalOptional.DownloadDir;

            return returnValue;
         }
      }

      public string renderzipfile { get; set; }
      public string RenderName { get; set; }

      /// <summary>
      /// True only when RenderName equals "corona" exactly (ordinal, case-sensitive); a null
      /// RenderName gives false.
      /// </summary>
      public bool CanStopToSave
      {
         get
         {
            if (this.RenderName== "corona")
               return true;
            
            return false;
         }
      }
      public int ThreadCount
      {
         get;
         internal set;
      }

      /// <summary>
      /// ModelShowTextConverter reads value 1 for the free history-task text and value 2 for the
      /// first-free suffix.
      /// </summary>
      public int freemode { get; internal set; }

      public bool HistoryTask { get; internal set; }

      public bool IsLabel_Mian { get; set; }
      public bool IsLabel_FreeCoupon { get; set; }
      public bool IsLabel_Jian { get; set; }
      public bool IsLabel_144 { get; set; }

      private bool _IsLabel_ToMail;
      public bool IsLabel_ToMail
      {
         get => _IsLabel_ToMail;
         set => Set(ref _IsLabel_ToMail,value);
      }

      public List<string> Labels { get; set; }
      public bool IsHalf { get; set; }

      public bool CanCloneTask { get; set; }

      /// <summary>
      /// suspendtype and suspendreason are the two values bound, in that order, into the
      /// suspend-tip converters, where a non-empty reason takes priority.
      /// </summary>
      private int _suspendtype;

      public int suspendtype
      {
         get => _suspendtype;
         set => Set(ref _suspendtype,value);
      }
      private string _suspendreason;

      public string suspendreason
      {
         get => _suspendreason;
         set => Set(ref _suspendreason,value);
      }

      private int _changepoolsource;
      /// <summary>
      /// A positive value makes status 1 show the fixed re-render text before any other status 1
      /// check.
      /// </summary>
      public int changepoolsource
      {
         get => _changepoolsource;
         set => Set(ref _changepoolsource,value);
      }
   }

   /// <summary>
   /// Plain data holder with no logic: an opened flag and a file-name list.
   /// </summary>
   public class PictureDownloadedConfigModel
   {  

      public bool NotInClientOpenned { get; set; }
      public List<string> FileList { get; set; }
   }
   /// <summary>
   /// Builds the mode label for a row. A nonzero Mode selects a "TaskList.Mode" key, while Mode 0
   /// falls back to labels chosen by MachineLimit and freemode.
   /// </summary>
   class ModelShowTextConverter : GARLEZO.Basic.Converters.MConverterBasic<TaskVM, string>
   {
      public override string Convert(TaskVM data)
      {
         string returnValue = "";
         if (data.Mode != 0)
         {
            // The key is the mode number appended to the prefix; for example, Mode 3 reads
            // "TaskList.Mode3".
            returnValue = LanguageS.GetConstText("TaskList.Mode" + data.Mode);

            // Modes 5 and 6 created after OldTaskTime use a key with "1" appended; for example,
            // Mode 6 reads "TaskList.Mode61".
            if (data.Mode == 5 || data.Mode == 6)
            {
               if (data.CreateTime > OldTaskTime)
               {
                  returnValue = LanguageS.GetConstText("TaskList.Mode" + data.Mode + "1");
               }
            }

            // This label overrides everything chosen above, but the Mode 7 machine-limit suffix
            // below is still appended.
            if (data.IsLabel_144)
            {
               returnValue = LanguageS.GetConstText("TaskList.Mode32");
            }

            // For example, Mode 7 with MachineLimit 4 gives the mode text followed by "(4)"; a
            // limit of 1 adds nothing.
            if (data.Mode == 7 && data.MachineLimit != 1)
            {
               returnValue += "(" + data.MachineLimit + ")";
            }
         }
         else
         {
            // MachineLimit values other than those listed leave the label empty.
            switch (data.MachineLimit)
            {
               case 2:
               case 4:
               case 8:
               case 20:
               case 40:
                  returnValue = LanguageS.GetConstText("TaskList.OldModel" + data.MachineLimit);
                  break;
               case 1:
                  if(data.HistoryTask)
                  {
                     if(data.freemode==1)
                     {
                        returnValue = LanguageS.GetConstText("TaskList.OldModelFree");
                     }
                     else
                     {
                        returnValue = LanguageS.GetConstText("TaskList.OldModel1");
                     }
                  }
                  else
                  {
                     returnValue = LanguageS.GetConstText("TaskList.OldModel1New");
                  }
                  break;
            }
            // The suffix is appended even when the switch left the label empty, giving just the
            // parenthesized text.
            if(data.freemode==2)
            {
               returnValue += "(" + LanguageS.GetConstText("TaskList.OldModelFirstFree") + ")";
            }
         }
         return returnValue;
      }

      /// <summary>
      /// Computed once when the class is first used, in the same server-time units as CreateTime so
      /// the two can be compared directly.
      /// </summary>
      private static long OldTaskTime =
         DateTimeEx.GetServerTime(new DateTime(2024,01,01));
   }

   /// <summary>
   /// Enables cloning only when CanCloneTask is set, the task is under fourteen days old, and its
   /// status is not in the excluded set.
   /// </summary>
   class CloneTaskConverter : GARLEZO.Basic.Converters.MConverterBasic<TaskVM, bool>
   {
      private static TimeSpan FourteenDays = TimeSpan.FromDays(14);

      public override bool Convert(TaskVM data)
      {
         if (!data.CanCloneTask)
            return false;

         // The cutoff is converted through GetServerTime to match CreateTime's units; a task
         // created fifteen days ago gives false.
         if (data.CreateTime < DateTimeEx.GetServerTime(DateTime.Now - FourteenDays))
            return false;

         if (data.Status == 5 || data.Status == 6
                              || data.Status == 0 || data.Status == 7 || data.Status == 8)
            return false;

         return true;
      }
   }


   /// <summary>
   /// Produces the status text for a row by checking, in order: the waiting texts, transfer
   /// progress, user stop states, source zipping, extraction, and finally a key built from Status
   /// plus a suffix. The first match wins, so a task that is transferring never shows its status
   /// text.
   /// </summary>
   class RenderStatus2ShowTextConverter2 : GARLEZO.Basic.Converters.MConverterBasic<TaskVM, string>
   {
      private static TimeSpan ThreeMinutes = TimeSpan.FromMinutes(3);
      private static TimeSpan OneMinute = TimeSpan.FromMinutes(1);

      public override string Convert(TaskVM data)
      {
         if (data.Speed == TransferProcessService.ConstUploadWaitingText)
            return TransferProcessService.ConstUploadWaitingText;

         if (data.Speed == TransferProcessService.ConstDownloadWaitingText)
            return TransferProcessService.ConstDownloadWaitingText;

         // Download flags are checked before upload flags, so a TransferType carrying both shows
         // download progress; the Speed text is appended to the label.
         if (data.Speed != null && data.IsTransferingItem)
         {
            if (data.TransferType.HasFlag(TransferType.DownloadFile) || data.TransferType.HasFlag(TransferType.DownloadZip))
               return LanguageS.GetConstText("TaskList.StatusDnloadProc") + data.Speed;
            else if (data.TransferType.HasFlag(TransferType.UploadFile)
                     || data.TransferType.HasFlag(TransferType.UploadZip))
               return LanguageS.GetConstText("TaskList.StatusUploadProc") + data.Speed;
         }

         // UserStopped outranks StoppedSaveImage, and both outrank zipping, extracting and every
         // status-based text.
         if (data.UserStopped)
         {
            return LanguageS.GetConstText("TaskList.StatusUserStopped");
         }
         else if (data.StoppedSaveImage)
         {
            return LanguageS.GetConstText("TaskList.StatusUserStopToSave");
         }

         // A source-zip job for this task is tracked in DownloadZipService under "DZIP" followed
         // by the task Id.
         if (DownloadZipService.DownloadSetZipping.Contains("DZIP" + data.Id))
         {
            return "源文件压缩中";
         }

         if (data.IsExtracting)
         {
            return "成图解压中";
         }

         // returnValue is the suffix appended to the zero-padded status key at the end; for
         // example, status 1 with RenderingCount 3 gives "TaskList.Status014".
         string returnValue = "";
         switch (data.Status)
         {
            case 0:
               {
                  // The arranging and zipping preview states return early; any other nonzero
                  // preview status falls through to the upload and age checks.
                  var previewStatus = CreateTaskService.GetTaskPreviewStatus(data.Id);
                  if (previewStatus != 0)
                  {
                     if (previewStatus == TaskPreviewStatus.Arranging)
                        return "资产整理";

                     if (previewStatus == TaskPreviewStatus.Zipping)
                        return "压缩中 " + data.ZippedProcessChanged.ToString("0.##") + "%";
                  }

                  // The suffix is "2" while uploading or transferring. Otherwise age decides: a
                  // task created more than three minutes ago gets "3", and anything younger gets
                  // "1".
                  if (data.IsUploadStatus || data.IsTransferingItem)
                  {
                     returnValue = "2";
                  }
                  else
                  {
                     var createTime = DateTimeEx.GetDateTime(data.CreateTime);
                     if (DateTime.Now > createTime + ThreeMinutes)
                        returnValue = "3";
                     else if (DateTime.Now > createTime + OneMinute)
                        returnValue = "1";
                     else
                        returnValue = "1";
                  }
               }
               break;
            case 1:
               {

                  // Labels may be null; the null-conditional call and "?? false" then skip this
                  // check.
                  if (data.Labels?.Contains("task_speed_re_render") ?? false)
                     return "倍速重渲中";

                  if (data.changepoolsource > 0)
                     return "升内存重渲中";

                  // Any nonzero UserStopValue gives suffix "1" before the rendering count is
                  // considered.
                  if (data.UserStopValue != 0)
                  {
                     returnValue = "1";
                  }
                  else if (data.RenderingCount == 0)
                  {
                     // With nothing rendering, LightStatus 1 gives "2", Mode 7 gives "5", and Mode
                     // 15 gives "6" only before the deadline and only for non-sample tasks; every
                     // remaining case gets "3".
                     if (data.LightStatus == 1)
                     {
                        returnValue = "2";
                     }
                     else if (data.Mode == 7)
                     {
                        returnValue = "5";
                     }
                     else if (data.Mode == 15)
                     {
                        var now = DateTime.Now;

                        // The deadline is the start of the day after the creation date. A task
                        // created mid-afternoon shows "6" until midnight and "3" afterwards.
                        var deadline = DateTimeEx.GetDateTime(data.CreateTime).Date.AddDays(1);
                        if (now < deadline.AddHours(0) && !data.IsMini)
                        {
                            returnValue = "6";
                        }
                     }

                     if (string.IsNullOrEmpty(returnValue))
                        returnValue = "3";
                  }
                  else
                  {
                     returnValue = "4";
                  }
               }
               break;
            case 2:
               if (data.UserStopValue == 1)
               {
                  returnValue = "1";
               }
               else if (data.UserStopValue == 2)
               {
                  returnValue = "2";
               }
               else if (data.FileList == null)
               {
                  returnValue = "4";
               }
               else if (data.FileList.Count == 0)
               {
                  returnValue = "4";
               }
               else if (data.IsDownloaded)
               {
                  // The "5" text needs all three: created under fourteen days ago, files unchanged
                  // since download, and the folder not yet opened.
                  if (DateTime.Now - DateTimeEx.GetDateTime(data.CreateTime) < TimeSpan.FromDays(14) && data.DownloadFileNotChanged && data.NotOpenDired)
                  {
                     returnValue = "5";
                  }
                  else
                  {
                     // This popup is requested from inside the converter, so it runs every time
                     // this branch is evaluated for a row.
                     ExamService.PopupExam("questionnarie1");

                     returnValue = "6";
                  }
               }
               else
               {
                  returnValue = "3";
               }
               break;
            case 5:
               {
                  // Modes other than 7 get no suffix and show the plain "TaskList.Status05" text.
                  if (data.Mode != 7)
                  {
                     break;
                  }

                  returnValue = "1";
                  // A zero Priority stops here with suffix "1", giving "TaskList.Status051".
                  if (data.Priority == 0)
                     break;
                  // Priority bands: above 80 gives "0", 61 to 80 gives "1", 41 to 60 gives "2", 21
                  // to 40 gives "3", and any other nonzero value, including negatives, gives "4".
                  // For example, 70 gives "1".
                  var priority = "4";
                  if (data.Priority > 80)
                     priority = "0";
                  else if (data.Priority > 60)
                     priority = "1";
                  else if (data.Priority > 40)
                     priority = "2";
                  else if (data.Priority > 20)
                     priority = "3";

                  // This key uses the unpadded Status, so status 5 with suffix "1" reads
                  // "TaskList.Status51", followed by the priority text.
                  return
                     LanguageS.GetConstText("TaskList.Status" + data.Status + returnValue) +
                     LanguageS.GetConstText("TaskList.Priority" + priority);
               }
            case 3:
               returnValue = "";
               break;
            case 4:
                // Only an upload failure overrides the plain "TaskList.Status04" text.
                if(data.TransferType==TransferType.UploadFailure)
                {
                    return "上传失败";
                }
               break;
            case 6:
                if (data.TransferType == TransferType.UploadFailure)
                {
                    return "上传失败";
                }
                // Mode 15 uses the same next-day deadline as status 1: "2" before it, and "3"
                // after it or for a sample task; other modes get no suffix.
                if (data.Mode == 15)
                {
                    var time = DateTimeEx.GetDateTime(data.CreateTime).Date.AddDays(1);
                    var dateTime = time.AddHours(0);
                    if (DateTime.Now < dateTime && !data.IsMini)
                    {
                        returnValue = "2";
                    }
                    else
                    {
                        returnValue = "3";
                    }
                }
                break;
            case 11:
               return LanguageS.GetConstText("TaskList.StatusChannelRendering");
            // An unlisted status shows the unknown text followed by the number; for example,
            // status 12 appends "12".
            default:
               return LanguageS.GetConstText("TaskList.StatusUnknow") + data.Status;
            case 7:
            case 8:
            case 9:         
            case 10:         
               break;
         }


         // PadLeft makes single-digit statuses two characters: status 6 with suffix "3" reads
         // "TaskList.Status063", while status 10 reads "TaskList.Status10".
         return LanguageS.GetConstText("TaskList.Status" + data.Status.ToString().PadLeft(2,'0') + returnValue);
      }

   }

   /// <summary>
   /// Plain-text suspension tip built from two bound values: values[0] is the int suspendtype and
   /// values[1] is the suspendreason string.
   /// </summary>
   class SuspendTipConverter : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // 检查参数
         if (values == null || values.Length < 2)
            return "";

         // 获取 suspendreason (values[1])
         var suspendReason = values[1] as string;

         // 如果 suspendReason 不为空，直接返回
         if (suspendReason != null && !string.IsNullOrEmpty(suspendReason))
         {
            // 检查字符串是否包含"请重新提交"
            if (suspendReason.Contains("请重新提交"))
            {
               // ProcessTextWithRedSubmit returns its input as is, so both branches yield the
               // reason text itself.
               return ProcessTextWithRedSubmit(suspendReason);
            }
            return suspendReason;
         }

         // 从 int 类型获取 suspendtype (values[0])
         if (values[0] is int suspendType)
         {
            // 根据 suspendtype 返回对应的默认消息
            return GetSuspendTypeMessage(suspendType);
         }

         // Reached when the reason is empty and values[0] is not an int, for example null.
         return "";
      }

      private string ProcessTextWithRedSubmit(string text)
      {
         return text;
      }

      /// <summary>
      /// Types 0 to 2 and any unknown type map to an empty string; the others map to fixed texts.
      /// SuspendTipRichConverter holds the same table, so the two must change together to keep the
      /// plain and rich tips matching.
      /// </summary>
      private string GetSuspendTypeMessage(int suspendtype)
      {
         switch (suspendtype)
         {
            case 0: //正常
               return "";
            case 1: //用户操作
               return "";
            case 2: //资产错误
               return "";
            case 3: //渲染设置:分辨率过大异常
               return "任务分辨率过高，渲染出错，请降低分辨率后重新提交。\n如有疑问，可联系在线客服咨询。";
            case 4: //渲染设置:max版本不匹配
               return "任务所使用3ds Max版本不匹配，渲染出错，请联系客服咨询解决。";
            case 5: //渲染设置:地板插件板数量超出限制
               return "任务地板插件板数量超出限制，请调整地板插件修改器中最大板数量限制后重新提交。";
            case 6: //渲染设置:可能文件异常
               return "请检查文件是否存在异常的模型，材质或纹理路径后重新提交。如有疑问，可联系在线客服咨询。";
            case 7: //渲染设置:corona灯混数量过大
               return "请减少文件灯混数量后重新提交。如有疑问，可联系在线客服咨询。";
            case 8: //渲染设置:Corona/Arnold分辨率过大
               return "任务分辨率过高，渲染出错，请降低分辨率后重新提交。如有疑问，可联系在线客服咨询。";
            case 9:
               return "任务加载静态投射器出错，请修改模型参数或关闭置换开关后重新提交。";
            case 10:
               return "任务镜头出错，请修改此镜头中模型的置换参数或关闭置换开关后重新提交。 ";
            case 11: //渲染设置:相机名不存在
               return "任务相机名不存在，渲染出错，请添加相机名后重新提交。";
            case 12:
               return "上传完成时间超过次日2点";
            default:
               return "";
         }
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }

   /// <summary>
   /// Rich variant of the suspension tip: it returns a list of ContentExModel segments in which the
   /// phrase "请重新提交" is set apart with a color. It never returns null.
   /// </summary>
   class SuspendTipRichConverter : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // 检查参数
         if (values == null || values.Length < 2)
            return new List<ContentExModel>();

         // 获取 suspendreason (values[1])
         var suspendReason = values[1] as string;
         string messageText = "";

         // 如果 suspendReason 不为空，直接使用
         if (suspendReason != null && !string.IsNullOrEmpty(suspendReason))
         {
            messageText = suspendReason;
         }
         else
         {
            // 从 int 类型获取 suspendtype (values[0])
            if (values[0] is int suspendType)
            {
               // 根据 suspendtype 返回对应的默认消息
               messageText = GetSuspendTypeMessage(suspendType);
            }
         }

         // 如果消息为空，返回空列表
         if (string.IsNullOrEmpty(messageText))
         {
            return new List<ContentExModel>();
         }

         // 检查是否包含"请重新提交"
         if (messageText.Contains("请重新提交"))
         {
            // 返回包含红色部分的复杂 ContentExModel 集合
            return ProcessTextWithRedSubmit(messageText);
         }
         else
         {
            // 对于不包含"请重新提交"的情况，仍然使用 ContentExModel 包装
            return new List<ContentExModel>
            {
               new ContentExModel(messageText)
            };
         }
      }

      /// <summary>
      /// Splits around the first occurrence only, skipping empty leading or trailing parts; for
      /// example, "X请重新提交Y" gives "X", the colored phrase, then "Y".
      /// </summary>
      private List<ContentExModel> ProcessTextWithRedSubmit(string text)
      {
         var result = new List<ContentExModel>();

         // 使用简单的字符串查找方法
         var submitIndex = text.IndexOf("请重新提交");
         if (submitIndex >= 0)
         {
            // 添加"请重新提交"之前的文本（如果有）
            if (submitIndex > 0)
            {
               result.Add(new ContentExModel(text.Substring(0, submitIndex)));
            }

            // 添加红色部分
            result.Add(new ContentExModel("请重新提交", "#F00"));

            // 添加"请重新提交"之后的文本（如果有）
            var afterIndex = submitIndex + "请重新提交".Length;
            if (afterIndex < text.Length)
            {
               result.Add(new ContentExModel(text.Substring(afterIndex)));
            }
         }
         else
         {
            // 为不包含"请重新提交"的情况也使用 ContentExModel 包装
            result.Add(new ContentExModel(text)); 
         }

         return result;
      }

      /// <summary>
      /// Must stay identical to SuspendTipConverter's table so that the plain and rich tips show
      /// the same message for each type.
      /// </summary>
      private string GetSuspendTypeMessage(int suspendtype)
      {
         switch (suspendtype)
         {
            case 0: //正常
               return "";
            case 1: //用户操作
               return "";
            case 2: //资产错误
               return "";
            case 3: //渲染设置:分辨率过大异常
               return "任务分辨率过高，渲染出错，请降低分辨率后重新提交。\n如有疑问，可联系在线客服咨询。";
            case 4: //渲染设置:max版本不匹配
               return "任务所使用3ds Max版本不匹配，渲染出错，请联系客服咨询解决。";
            case 5: //渲染设置:地板插件板数量超出限制
               return "任务地板插件板数量超出限制，请调整地板插件修改器中最大板数量限制后重新提交。";
            case 6: //渲染设置:可能文件异常
               return "请检查文件是否存在异常的模型，材质或纹理路径后重新提交。如有疑问，可联系在线客服咨询。";
            case 7: //渲染设置:corona灯混数量过大
               return "请减少文件灯混数量后重新提交。如有疑问，可联系在线客服咨询。";
            case 8: //渲染设置:Corona/Arnold分辨率过大
               return "任务分辨率过高，渲染出错，请降低分辨率后重新提交。如有疑问，可联系在线客服咨询。";
            case 9:
               return "任务加载静态投射器出错，请修改模型参数或关闭置换开关后重新提交。";
            case 10:
               return "任务镜头出错，请修改此镜头中模型的置换参数或关闭置换开关后重新提交。 ";
            case 11: //渲染设置:相机名不存在
               return "任务相机名不存在，渲染出错，请添加相机名后重新提交。";
            case 12:
               return "上传完成时间超过次日2点";
            default:
               return "";
         }
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
