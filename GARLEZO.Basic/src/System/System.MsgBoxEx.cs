/*
 * Shows messages, notifications and toasts through static delegates that must be assigned before
 * use; these extensions only build a MsgBoxModel and invoke the matching delegate. ShowMsgWait
 * runs the display on a thread-pool task and then polls a shared CanReference<bool> every 10 ms,
 * so its task finishes only once a button handler sets that flag. The default waiting overloads
 * supply one localized OK handler that sets the flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GARLEZO.Basic;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Shared.Models.Commons;

namespace System
{
    public static class MsgBoxEx
    {
        /// <summary>
        /// Takes the toast text and the delay in milliseconds exactly as the caller passed them.
        /// </summary>
        public static Action<string, long>? ToastShowAction;

        public static Action<MsgBoxModel>? NotifyShowAction;
        public static Action<MsgBoxModel>? MsgShowAction;


        public static void ShowNotify(this object @this, string title, string content, BoxCategory cate = BoxCategory.Text, List<MsgHandler>? handlers = null, int defaultHandlerIndex = 0, long delay = -1, string? uniqueId = null)
        {
            // The null-forgiving invoke throws if NotifyShowAction is unset, whereas toasts and
            // message boxes are skipped silently.
            NotifyShowAction!.Invoke(new MsgBoxModel()
            {
                Sender = @this,
                Title = title,
                Content = content,
                Cate = cate,
                DefaultHandler = defaultHandlerIndex,
                Delay = TimeSpan.FromMilliseconds(delay),
                HandlerList = handlers,
                UniqueId = uniqueId
            });
        }



        public static void ShowToast(this object @this, string msg, long delay = -1)
        {
            ToastShowAction?.Invoke(msg, delay);
        }


        public static void ShowMsg(this object @this, string msg, string? title = null, List<MsgHandler>? handlers = null, int defaultHandlerIndex = 0, string? important = null, List<ContentExModel>? contentex = null
            , Action<MsgBoxModel>? callback = null)
        {
            // The important text is appended to the extra content, and a "\n" entry is added
            // before it only when a caller list already existed. The caller's list is modified in
            // place.
            if (!string.IsNullOrEmpty(important))
            {
                if (contentex == null)
                {
                    contentex = new List<ContentExModel>();
                }
                else
                {
                    contentex.Add(new ContentExModel("\n", null));
                }

                contentex.Add(new ContentExModel(important, "Brush_ThemeNormal"));
            }
            var m = new MsgBoxModel()
            {
                Sender = @this,
                Content = msg,
                DefaultHandler = defaultHandlerIndex,
                Delay = TimeSpan.Zero,
                HandlerList = handlers,
                Title = title,
                ContentEx = contentex,
            };
            // The callback gets the finished model before it is shown, so it can still change any
            // field.
            callback?.Invoke(m);
            MsgBoxDoShow(m);
        }
        public static async Task ShowMsgWait(this object @this, TimeSpan delay, string msg, string? title = null)
        {
            var isComplated = new CanReference<bool>(false);
            // The lone OK handler sets the flag that ShowMsgWaitImpl polls, so the task ends when
            // the user presses it.
            await ShowMsgWaitImpl(@this, title, msg, delay, new List<MsgHandler>() { new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), () => { isComplated.Value = true; }) }, isComplated);
        }


        /// <summary>
        /// With caller-supplied handlers, some handler must set isCompleted or the returned task
        /// never completes.
        /// </summary>
        public static async Task ShowMsgWait(this object @this, int delayMS, string msg, string title, List<MsgHandler> handlers, CanReference<bool> isCompleted)
        {
            await ShowMsgWaitImpl(@this, title, msg, TimeSpan.FromMilliseconds(delayMS), handlers, isCompleted);
        }
        public static async Task ShowMsgWait(this object @this, TimeSpan delay, string msg, string title, List<MsgHandler> handlers, CanReference<bool> isCompleted)
        {
            await ShowMsgWaitImpl(@this, title, msg, delay, handlers, isCompleted);
        }

        public static async Task ShowMsgWait(this object @this, int delayMS, string msg, string? title = null)
        {
            var isComplated = new CanReference<bool>(false);
            await ShowMsgWaitImpl(@this, title, msg, TimeSpan.FromMilliseconds(delayMS), new List<MsgHandler>() { new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), () => { isComplated.Value = true; }) }, isComplated);
        }
        public static void ShowMsgModel(this object @this, MsgBoxModel msg)
        {
            // A sender already set on the model is kept; only a missing one is filled with this
            // object.
            if (msg.Sender == null)
            {
                msg.Sender = @this;
            }
            MsgBoxDoShow(msg);
        }


        static async Task ShowMsgWaitImpl(object sender, string? title, string msg, TimeSpan delay, List<MsgHandler> handlers, CanReference<bool> isCompleted)
        {
            // The model is shown from a thread-pool thread, so MsgShowAction runs off the caller's
            // thread and the wait does not block it.
            await Task.Run(() =>
            {
                MsgBoxDoShow(new MsgBoxModel()
                {
                    Sender = sender,
                    Title = title,
                    Content = msg,
                    Delay = delay,
                    HandlerList = handlers
                });
                // Polls the shared flag every 10 ms; if nothing is displayed because MsgShowAction
                // is null, no handler runs and the loop keeps waiting.
                while (!isCompleted)
                {
                    Thread.Sleep(10);
                }
            });
        }



        static void MsgBoxDoShow(MsgBoxModel mbm)
        {
            if (MsgShowAction != null)
            {
                MsgShowAction(mbm);
            }
        }

    }
}
