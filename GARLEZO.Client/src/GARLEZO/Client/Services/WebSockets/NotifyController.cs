/*
 * Handles actions the server pushes over the WebSocket, each routed by the name in its
 * ActionAttribute, and republishes them as static events or direct UI calls, returning Success or
 * Error to the caller. Only the two mail-window actions marshal onto the UI dispatcher; the other
 * events are raised on the calling thread, so their subscribers must marshal UI work themselves.
 * Level changes arrive as one LevelChangedModel whose computed Type picks which of four events
 * fires.
 */
using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Client.Views.Mails;
using GARLEZO.Client.Views.UCs;
using System;
using System.Windows;

namespace GARLEZO.Client.Services.WebSockets
{
    public class NotifyController : ControllerBasic
    {
        /// <summary>
        /// Values of LevelChangedModel.Type that select the level event in UserLevelChanged.
        /// </summary>
        public const int TypePLeve = 1;
        public const int TypePLeve2 = 2;
        public const int TypeVLeve = 3;
        public const int TypeVLeve2 = 4;

        public static event EventHandler<long>
         PictureBalanceChanged,
         VideoBalanceChanged,
         Render96TimeChanged;
        public static event EventHandler<QuotaChangedModel>
              PictureQuotaChanged,
               VideoQuotaChanged;

        public static event EventHandler<IPLevelChanged>
         PictureLevelChanged;
        public static event EventHandler<IPLevel2Changed>
         PictureLevel2Changed;
        public static event EventHandler<IVLevelChanged>
         VideoLevelChanged;
        public static event EventHandler<IVLevel2Changed>
         VideoLevel2Changed;

        public static event EventHandler<VpsModel>
        VpsChanged;

        public static event EventHandler<MailMsgArriveModel>
           MailMsgArriveChanged;
        public static event EventHandler<MailArriveModel>
          NewMailArrived;
        public static event EventHandler<long>
       MailClosed;

        [ActionAttribute("user.mail.close")]
        public object MailClose(IdModel idModel)
        {
            // Dispatcher.Invoke blocks until the handlers finish on the UI thread, so Success is
            // returned only after they ran.
            Application.Current.Dispatcher.Invoke(() => {
                MailClosed?.Invoke(this, idModel.Id);
            });

            return Success();
        }

        [ActionAttribute("user.mail")]
        public object Mail(MailArriveModel mailArrive)
        {
            Application.Current.Dispatcher.Invoke(() => {
                NewMailArrived?.Invoke(this, mailArrive);
                // Opens or selects the mail window for the new mail, passing its id and title.
                MailMsgWnd.SelectedWnd(mailArrive.Id,mailArrive.Title, 0);
            });
           
            return Success();
        }

        [ActionAttribute("user.mail.msg")]
        public object MailMsgArrive(MailMsgArriveModel mailArrive)
        {
            // Unlike the other mail actions, this raises its event on the calling thread.
            MailMsgArriveChanged?.Invoke(this, mailArrive);
            return Success();
        }



        [ActionAttribute("user.quota")]
        public object UserQuotaChanged(QuotaChangedModel change)
        {
            // Each event fires only if its quota is present, so one message can raise both;
            // handlers receive the whole model, not just the changed value.
            if (change.PictureQuota.HasValue)
            {
                PictureQuotaChanged?.Invoke(this, change);
            }

            if (change.VideoQuota.HasValue)
            {
                VideoQuotaChanged?.Invoke(this, change);
            }
            return Success();
        }

        [ActionAttribute("user.vps")]
        public object VpsModelChanged(VpsModel model)
        {
            VpsChanged?.Invoke(this, model);

            return Success();
        }

        [ActionAttribute("user.balance")]
        public object UserBlanceChanged(BlanceChangedModel blanceChanged)
        {
            if (blanceChanged.BalancePicture.HasValue)
            {
                PictureBalanceChanged?.Invoke(this, blanceChanged.BalancePicture.Value);
            }

            if (blanceChanged.BalanceVideo.HasValue)
            {
                VideoBalanceChanged?.Invoke(this, blanceChanged.BalanceVideo.Value);
            }

            return Success();

        }
        [ActionAttribute("user.render.96.time")]
        public object UserRender96TimeChanged(Render96TimeModel model)
        {

            // A missing Render96Time still raises the event, with 0 from GetValueOrDefault.
            Render96TimeChanged?.Invoke(this, model.Render96Time.GetValueOrDefault());
            return Success();

        }

        [ActionAttribute("task.32thread.count")]
        public object TaskMode1Count(Mode1CountChangedModel model)
        {
            // The count from action "task.32thread.count" goes straight to the title bar, with no
            // event in between.
            TitleBar.RefreshMode1Count( model.Count);

            return Success();

        }



        [ActionAttribute("user.level")]
        public object UserLevelChanged(LevelChangedModel levelChanged)
        {

            // Type is computed from IsOldLevel and AppType, and the same model object is passed to
            // whichever interface event matches.
            switch(levelChanged.Type)
            {
                case TypePLeve:
                    PictureLevelChanged?.Invoke(this, levelChanged);

                    break;
                case TypePLeve2:
                    PictureLevel2Changed?.Invoke(this, levelChanged);
                    break;
                case TypeVLeve:
                    VideoLevelChanged?.Invoke(this, levelChanged);
                    break;
                case TypeVLeve2:
                    VideoLevel2Changed?.Invoke(this, levelChanged);
                    break;
                default:
                    return Error("unkown level change from type");
            }
            return Success();

        }
    }

    public class VpsModel
    {
        public bool VpsEnabled { get; set; }
        public int VpsMachines { get; set; }
        public long VpsBeginTime { get; set; }
        public long VpsEndTime { get; set; }
    }
    public class Mode1CountChangedModel
    {
        public int Count { get; set; }
    }


    public class MailArriveModel : IdModel
    {
        public string Title { get; set; }
    }

    public class MailMsgArriveModel : IdModel
    {
        public string Content { get; set; }
        public int Type { get; set; }
    }

    public class QuotaChangedModel
    {
        public long? PictureQuota { get; set; }
        public long? VideoQuota { get; set; }

        public long? ParentPictureBalance { get; set; }
        public long? ParentVideoBalance { get; set; }

    }



    public class BlanceChangedModel
    {
        public long? BalancePicture { get; set; }
        public long? BalanceVideo { get; set; }
    }

    public class Render96TimeModel
    {
        public long? Render96Time { get; set; }
    }

    /// <summary>
    /// Carries both picture and video level fields so one instance can serve all four level
    /// interfaces.
    /// </summary>
    public  class LevelChangedModel: IPLevel2Changed,IPLevelChanged,IVLevel2Changed,IVLevelChanged
    {

        /// <summary>
        /// IsOldLevel selects the old or new level pair, and AppType 0 means video while any other
        /// value means picture; for example, IsOldLevel true with AppType 0 gives TypeVLeve (3),
        /// and IsOldLevel false with AppType 2 gives TypePLeve2 (2).
        /// </summary>
        public int Type {
            get {
                if(IsOldLevel)
                {
                    if(AppType==0)
                        return NotifyController.TypeVLeve;
                    else
                        return NotifyController.TypePLeve;
                }
                else
                {
                    if (AppType == 0)
                        return NotifyController.TypeVLeve2;
                    else
                        return NotifyController.TypePLeve2;
                }
             
            }

        }
        public int AppType { get; set; }
        public bool IsOldLevel { get; set; }
            public int PictureLevel2 { get; set; }
        public int PictureLevel2Type { get; set; }
        public long PictureLevel2BeginTime { get; set; }
        public long PictureLevel2EndTime { get; set; }
        public int PictureLevel { get; set; }
        public int PictureLevelUpgradeDiff { get; set; }
        public int VideoLevel2 { get; set; }
        public int VideoLevel2Type { get; set; }
        public long VideoLevel2BeginTime { get; set; }
        public long VideoLevel2EndTime { get; set; }
        public int VideoLevel { get; set; }
        public int VideoLevelUpgradeDiff { get; set; }
    }
}
