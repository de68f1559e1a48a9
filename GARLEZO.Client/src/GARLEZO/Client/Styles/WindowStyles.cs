/*
 * Window chrome handlers: closing, sandbox marking on load, and dragging the window from its
 * border. Dragging is skipped when the press lands inside an editable or scrollable element; these
 * elements are found once per window by FindChildren and cached in SMap until that window closes.
 * MouseDownInS holds the skip until the next mouse-up, whose handler removes itself.
 */
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Client.Styles
{
    public partial class WindowStyles : ResourceDictionary
    {
        /// <summary>
        /// True from a press inside an excluded element until the next mouse-up; while set, moves
        /// do not drag.
        /// </summary>
        private bool MouseDownInS = false;
        public static Dictionary<Window, List<FrameworkElement>> SMap = new Dictionary<Window, List<FrameworkElement>>();
        public void CloseBtn_Click(object sender, RoutedEventArgs args)
        {
            ((sender as Button).TemplatedParent as Window).Close();
        }
        public void KxWndLoaded(object sender, RoutedEventArgs e)
        {
            (sender as Window).AddCommands();
            // Sandbox windows get a cyan two-pixel border.
            if (Application.Current.GetApp().IsSandBox)
            {
                (sender as Window).BorderBrush = System.Windows.Media.Brushes.Cyan;
                (sender as Window).BorderThickness = new Thickness(2);
            }
        }
        public void WndDrogMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
            if (MouseDownInS) return;
                var wnd = (sender as Border).TemplatedParent as Window;
                List<FrameworkElement> unmoveeles = null;
                // The excluded list is built at the first drag attempt and reused afterwards.
                if (!SMap.ContainsKey(wnd))
                {
                    unmoveeles = new List<FrameworkElement>();
                    FindChildren(wnd.Content as UIElement, ref unmoveeles);
                    SMap[wnd] = unmoveeles;
                    wnd.Closed += (s, ex) =>
                    {
                        SMap.Remove(s as Window);
                    };
                }
                else
                {
                    unmoveeles = SMap[wnd];
                }
                foreach (var item in unmoveeles)
                {
                    var p = e.MouseDevice.GetPosition(item);
                    // Points on an element's edge or outside it do not count as inside.
                    if (p.X > 0 && p.X < item.ActualWidth && p.Y > 0 && p.Y < item.ActualHeight)
                    {
                        if (!MouseDownInS) { Mouse.AddPreviewMouseUpHandler(sender as DependencyObject, MouseButtonUpEventHandler); Console.WriteLine("AddHandler"); }
                        MouseDownInS = true;
                        Console.WriteLine(item.Name + "   " + item.GetType());
                        return;
                    }
                }
                // A double in wnd.Tag limits dragging to the band above that height; without one
                // the whole window drags. Example: Tag 40.0 drags at Y 25 but not at Y 60.
                double headerHeight = double.NaN;
                if(wnd.Tag!=null && wnd.Tag is double)
                {
                    headerHeight = (double)wnd.Tag;
                }
                if (double.IsNaN(headerHeight) || e.GetPosition(wnd).Y < headerHeight)
                {
                    wnd.DragMove();
                }
            }
        }

        private void MouseButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            Mouse.RemovePreviewMouseUpHandler(sender as DependencyObject, MouseButtonUpEventHandler);
            MouseDownInS = false;
            Console.WriteLine("RemoveHandler");
        }

        /// <summary>
        /// Walks Panel children and ContentControl content. TextBox, ListView, ScrollViewer and
        /// DataTableView are collected without descending into them, and any other element ends the
        /// walk for its branch.
        /// </summary>
        private void FindChildren(UIElement element, ref List<FrameworkElement> unmoveeles)
        {
            if (element == null)
                return;
            if (element is Panel)
            {
                foreach (UIElement item in (element as Panel).Children)
                {
                    FindChildren(item, ref unmoveeles);
                }
                return;
            }
            else
            {
                if (element is TextBox)
                {
                    unmoveeles.Add(element as TextBox);
                    return;
                }
                if (element is ListView)
                {
                    unmoveeles.Add(element as ListView);
                    return;
                }
                // ScrollViewer is checked before ContentControl so it is collected rather than
                // descended into.
                if (element is ScrollViewer)
                {
                    unmoveeles.Add(element as ScrollViewer);
                    return;
                }
                if (element is DataTableView)
                {
                    unmoveeles.Add(element as DataTableView);
                    return;
                }
                else if (element is ContentControl Content)
                {
                    FindChildren(Content.Content as UIElement, ref unmoveeles);
                    return;
                }
            }
        }
    }
}
