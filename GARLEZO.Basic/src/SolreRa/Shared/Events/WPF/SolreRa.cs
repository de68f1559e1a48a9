/*
 * Logs user actions in a WPF window without per-control code. The Add* extension methods register
 * window-level handlers for routed events that bubble up from child controls, and
 * BuildEventHandler builds each handler around a small per-control callback. Attached properties
 * steer the output: NoLog silences a control, Name supplies a display name, and Data adds extra
 * content. For each matching event the handler resolves a name, lets the callback describe the
 * change, appends data, source control and window, and sends the parts as one entry to the
 * "Events" recorder.
 */
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Primitives = System.Windows.Controls.Primitives;

namespace SolreRa.Shared.Events.WPF
{
    /// <summary>
    /// 通过附加属性来记录日志
    /// </summary>
    public static class SolreRa
    {
        /// <summary>
        /// Shown when no attached Name, x:Name or string Content or Header names the control.
        /// </summary>
        const string noname = "[noname]";

        public static bool GetNoLog(DependencyObject obj)
        {
            return (bool)obj.GetValue(NoLogProperty);
        }
        public static void SetNoLog(DependencyObject obj, bool value)
        {
            obj.SetValue(NoLogProperty, value);
        }
        /// <summary>
        /// Checked only on the event's original source and not inherited, so setting it on a
        /// container does not silence its children.
        /// </summary>
        public static readonly DependencyProperty NoLogProperty = DependencyProperty.RegisterAttached("NoLog", typeof(bool), typeof(SolreRa), new PropertyMetadata(false));

        public static string GetName(DependencyObject obj)
        {
            return (string)obj.GetValue(NameProperty);
        }
        public static void SetName(DependencyObject obj, string value)
        {
            obj.SetValue(NameProperty, value);
        }
        /// <summary>
        /// Preferred over x:Name, with an empty string counting as unset; when set on the window it
        /// also names the window.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(SolreRa), new PropertyMetadata(null));

        public static object GetData(DependencyObject obj)
        {
            return obj.GetValue(DataProperty);
        }
        public static void SetData(DependencyObject obj, object value)
        {
            obj.SetValue(DataProperty, value);
        }
        /// <summary>
        /// An ILoggerData value is shown through ToShowLogData, a string as it is, and anything
        /// else through ToString.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.RegisterAttached("Data", typeof(object), typeof(SolreRa), new PropertyMetadata(null));

        /// <summary>
        /// Fetched on every access; after the first call the registry returns the same "Events"
        /// recorder.
        /// </summary>
        static IRecorder Events => LoggerRecorder.GetRecorder(true, "Events");

        #region 开始进行各种事件的监听
        /// <summary>
        /// 添加常见事件
        /// </summary>
        /// <param name="wnd"></param>
        public static void AddCanSystemEvents(this Window wnd)
        {
            // Each call adds every handler again, so calling it twice on one window logs each
            // action twice.
            AddButtonClickEvents(wnd);
            AddItemsSelectionChangedEvents(wnd);
            AddRadioOrCheckBoxCheckedChanged(wnd);
            AddTextBoxChanged(wnd);
            //添加对MenuItem的响应
            AddMenuItemClickEvents(wnd);

        }

        /// <summary>
        /// Shared by Checked and Unchecked; IsChecked is logged after the change, so it reads true
        /// or false respectively.
        /// </summary>
        private static void CanCheckedChanged<TElement>(string name, List<LogBodyModel> logs, TElement cb) where TElement : Primitives.ToggleButton
        {
            if (name == null)
            {
                if (cb.Content is string s)
                {
                    name = s;
                }
            }
            logs.Add(new LogBodyModel("{0}[{1}] changed {2}", cb.GetType().Name, name ?? noname, cb.IsChecked));
        }

        public static void AddRadioOrCheckBoxCheckedChanged(this Window wnd)
        {
            // The Indeterminate event is not subscribed, so entering the third state of a
            // three-state box goes unlogged.
            wnd.AddHandler(Primitives.ToggleButton.CheckedEvent, new RoutedEventHandler(BuildEventHandler<RoutedEventArgs, Primitives.ToggleButton>(CanCheckedChanged).Invoke));
            wnd.AddHandler(Primitives.ToggleButton.UncheckedEvent, new RoutedEventHandler(BuildEventHandler<RoutedEventArgs, Primitives.ToggleButton>(CanCheckedChanged).Invoke));
        }

        public static void AddMenuItemClickEvents(this Window wnd)
        {
            // A non-string Header leaves the placeholder.
            wnd.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(
                BuildEventHandler<RoutedEventArgs, MenuItem>((name, logs, mi) =>
                {
                    if (name == null && mi.Header is string)
                    {
                        name = mi.Header as string;
                    }

                    logs.Add(new LogBodyModel("{0}[{1}] clicked", mi.GetType().Name, name ?? noname));
                }
                ).Invoke
                ));
        }

        public static void AddTextBoxChanged(this Window wnd)
        {
            // Fires on every focus loss, whether or not the text changed, and logs the whole
            // current text as a raw part.
            wnd.AddHandler(TextBox.LostFocusEvent, new RoutedEventHandler(
                BuildEventHandler<RoutedEventArgs, TextBox>((name, logs, txt) =>
                {

                    logs.Add(new LogBodyModel("{0}[{1}] textchanged:", txt.GetType().Name, name ?? noname));
                    logs.Add(new LogBodyModel(true, txt.Text));
                }
                ).Invoke
                ));
        }

        public static void AddButtonClickEvents(this Window wnd)
        {
            // ButtonBase clicks also come from toggles, but the Button filter drops CheckBox,
            // RadioButton and RepeatButton sources.
            wnd.AddHandler(Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(
                BuildEventHandler<RoutedEventArgs, Button>((name, logs, btn) =>
                {
                    if (name == null)
                    {
                        if (btn.Content is string s)
                        {
                            name = s;
                        }
                    }
                    logs.Add(new LogBodyModel("{0}[{1}] clicked", btn.GetType().Name, name ?? noname));
                }
                ).Invoke
                ));
        }
        public static void AddItemsSelectionChangedEvents(this Window wnd)
        {
            wnd.AddHandler(Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler(
                BuildEventHandler<SelectionChangedEventArgs, Primitives.Selector>((name, logs, items) =>
                {
                    name = name ?? noname;
                    // Other selectors, such as ComboBox, log SelectedIndex, which is -1 when
                    // nothing is selected.
                    if (items is ListBox lb)
                    {
                        switch (lb.SelectionMode)
                        {
                            case SelectionMode.Single:
                                logs.Add(new LogBodyModel("{0}[{1}] selection changed {2}", items.GetType().Name, name, lb.SelectedIndex));
                                break;
                            case SelectionMode.Multiple:
                            case SelectionMode.Extended:
                                logs.Add(new LogBodyModel("{0}[{1}] selection changed {2}", items.GetType().Name, name, ":"));
                                List<string> sels = new List<string>();
                                // Indices come from scanning Items against SelectedItems: with A
                                // and C of A, B, C selected the raw part is "[0,2]", and an empty
                                // selection gives "[]".
                                for (int i = 0; i < lb.Items.Count; i++)
                                {
                                    if (lb.SelectedItems.Contains(lb.Items[i]))
                                    {
                                        sels.Add(i.ToString());
                                    }
                                }
                                logs.Add(new LogBodyModel(true, "[" + string.Join(",", sels) + "]"));
                                break;
                        }
                    }
                    else
                        logs.Add(new LogBodyModel("{0}[{1}] selection changed {2}", items.GetType().Name, name, items.SelectedIndex));
                }
                ).Invoke
                ));
        }



        /// <summary>
        /// 将按钮，选项框改变等常见的操作，生成记录
        /// </summary>
        /// <typeparam name="TEventArgs"></typeparam>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static Action<object, TEventArgs> BuildEventHandler<TEventArgs, TElement>(Action<string, List<LogBodyModel>, TElement> callback) where TEventArgs : RoutedEventArgs
            where TElement : FrameworkElement
        {
            // The caller adapts this delegate through Invoke; it acts only when the original
            // source is a TElement that is not marked NoLog.
            return (sender, e) =>
            {
                if (e.OriginalSource is TElement element && !GetNoLog(element))
                {
                    List<LogBodyModel> logs = new List<LogBodyModel>();

                    string name = GetName(element);
                    // Names are tried in this order: attached Name, then x:Name, then the
                    // callback's Content or Header fallback, then the placeholder. A button with
                    // x:Name okBtn and Content OK therefore shows okBtn.
                    if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(element.Name))
                    {
                        name = element.Name;
                    }

                    // The callback's description is added first, so the data, source and window
                    // parts always follow it.
                    callback(name, logs, element);
                    {
                        var datav = GetData(e.OriginalSource as DependencyObject);
                        if (datav != null)
                        {
                            logs.Add(new LogBodyModel("data: "));
                            if (datav is ILoggerData f)
                            {
                                logs.Add(new LogBodyModel(true, f.ToShowLogData()));
                            }
                            else if (datav is string str)
                            {
                                logs.Add(new LogBodyModel(true, str));
                            }
                            else
                            {
                                logs.Add(new LogBodyModel(true, datav.ToString()));
                            }
                        }
                    }

                    // Source differs from OriginalSource when routing has retargeted the event to
                    // an enclosing element, such as a templated control; that element's type is
                    // then noted.
                    if (e.Source != e.OriginalSource)
                        logs.Add(new LogBodyModel("in control {0}", e.Source.GetType().Name));



                    // sender is the window that holds the handler; with an attached Name it shows
                    // as Type[name], otherwise only the type.
                    if (sender is Window wnd)
                    {
                        name = GetName(wnd);
                        if (string.IsNullOrEmpty(name))
                        {
                            logs.Add(new LogBodyModel("in window {0}", wnd.GetType().Name));
                        }
                        else
                            logs.Add(new LogBodyModel("in window {1}[{0}]", name, wnd.GetType().Name));
                    }

                    Events.LogModelListV(logs);
                }

            };
        }
        #endregion
    }
}
