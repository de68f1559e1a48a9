/*
 * Renders a table as a WPF control whose template supplies separate StackPanels for left-fixed,
 * middle and right-fixed headers and bodies, a background panel of row presenters, and a panel of
 * row-wide hit areas. ResetLayout empties every panel. It then builds a header for each visible
 * column and a body panel for every column through InitColumns, ColumnHandles and FillItems, and
 * adds rows through UpdateColumns, which appends one cell per visible column for each item. Large
 * lists are loaded row by row with short delays. Scrolling works by shifting panel margins from
 * ScrollVerOffset and ScrollHorOffset. Selection lives on the items through IDataTableItem and is
 * mirrored into SelectedItem, SelectedItems and SelectedIndex by MouseClick, while loadVersion
 * lets ResetLayout and Clear stop a row load that is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace GARLEZO.Basic.Views
{
    /// <summary>
    /// Lets DataTableColumn elements written as XAML content of this control go into the Columns
    /// list.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Columns")]
    public class DataTableView : Control
    {
        /// <summary>
        /// 当单列处理的元素数量大于该数值时,每列将以异步方式加载Item
        /// </summary>
        public static int CellMaxAsync { get; set; } = 800;

        /// <summary>
        /// Height of every row presenter, row hit area and cell. UpdateColumns also uses it to size
        /// spBackground and to count the rows built at once.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(DataTableView), new PropertyMetadata((double)30, OnDTVPropertyChanged));
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }


        /// <summary>
        /// Number of leading Columns entries placed in the fixed left panels. ColumnHandles ignores
        /// both fixed counts when their sum reaches Columns.Count.
        /// </summary>
        public static readonly DependencyProperty FixColumnLeftProperty = DependencyProperty.Register("FixColumnLeft", typeof(int), typeof(DataTableView), new PropertyMetadata(0, OnDTVPropertyChanged));
        public int FixColumnLeft
        {
            get { return (int)GetValue(FixColumnLeftProperty); }
            set { SetValue(FixColumnLeftProperty, value); }
        }

        /// <summary>
        /// Number of trailing Columns entries placed in the fixed right panels; ColumnHandles shows
        /// how the two counts split the list.
        /// </summary>
        public static readonly DependencyProperty FixColumnRightProperty = DependencyProperty.Register("FixColumnRight", typeof(int), typeof(DataTableView), new PropertyMetadata(0, OnDTVPropertyChanged));
        public int FixColumnRight
        {
            get { return (int)GetValue(FixColumnRightProperty); }
            set { SetValue(FixColumnRightProperty, value); }
        }

        /// <summary>
        /// Rows are built from this sequence; a change clears the existing rows and may rebuild
        /// them in OnItemSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataTableView), new PropertyMetadata(null, OnItemSourceChanged));
        /// <summary>
        /// Pixels scrolled down, applied as a negative top margin on every body panel. The wheel
        /// and resize handlers keep it between 0 and the overflow height, but the setter itself
        /// does not.
        /// </summary>
        public static readonly DependencyProperty ScrollVerOffsetProperty = DependencyProperty.Register("ScrollVerOffset", typeof(double), typeof(DataTableView), new PropertyMetadata((double)0, OnScrollVerOffsetChanged));
        public double ScrollVerOffset
        {
            get { return (double)GetValue(ScrollVerOffsetProperty); }
            set { SetValue(ScrollVerOffsetProperty, value); }
        }


        /// <summary>
        /// Pixels scrolled right; only the middle header and body panels move, so fixed columns
        /// stay in place.
        /// </summary>
        public static readonly DependencyProperty ScrollHorOffsetProperty = DependencyProperty.Register("ScrollHorOffset", typeof(double), typeof(DataTableView), new PropertyMetadata((double)0, OnScrollHorOffsetChanged));
        public double ScrollHorOffset
        {
            get { return (double)GetValue(ScrollHorOffsetProperty); }
            set { SetValue(ScrollHorOffsetProperty, value); }
        }

        /// <summary>
        /// ItemsSource
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            // Assigning null clears the local value, and any binding, instead of storing null, so
            // a lower-precedence value such as a style setter can apply again.
            set { if (value == null) { ClearValue(ItemsSourceProperty); } else { SetValue(ItemsSourceProperty, value); } }
        }

        /// <summary>
        /// Template for the per-row ContentPresenter in spBackground; when unset, the getter falls
        /// back to a shared empty template.
        /// </summary>
        public static readonly DependencyProperty RowBkTemplateProperty = DependencyProperty.Register("RowBkTemplate", typeof(DataTemplate), typeof(DataTableView), new PropertyMetadata(null));

        /// <summary>
        /// When true, the Loaded handler calls ResetLayout. When false, the caller must call
        /// ResetLayout, since no rows are built before InitColumns has run.
        /// </summary>
        public static readonly DependencyProperty AutoInitLayoutProperty = DependencyProperty.Register("AutoInitLayout", typeof(bool), typeof(DataTableView), new PropertyMetadata(true));

        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(DataTableView), new PropertyMetadata(SelectionMode.Single));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataTableView), new PropertyMetadata(null));
        /// <summary>
        /// -1 means no selection. MouseClick sets -2 while several rows are selected in Multiple
        /// mode, and OnSelectedIndexChanged pushes the new value to the items.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DataTableView), new PropertyMetadata(-1, OnSelectedIndexChanged));
        /// <summary>
        /// MouseClick usually replaces this with a new collection or null. Only Multiple mode adds
        /// to and removes from it in place.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList), typeof(DataTableView), new PropertyMetadata(null));
        public static readonly DependencyProperty HeaderStyleProperty = DependencyProperty.Register("HeaderStyle", typeof(Style), typeof(DataTableView), new PropertyMetadata(null));
        public static readonly DependencyProperty CellStyleProperty = DependencyProperty.Register("CellStyle", typeof(Style), typeof(DataTableView), new PropertyMetadata(null));
        public static readonly DependencyProperty FixShadeStyleProperty = DependencyProperty.Register("FixShadeStyle", typeof(Style), typeof(DataTableView), new PropertyMetadata(null));

        private bool setSelectedIndex;
        /// <summary>
        /// Setting this from code also marks the row whose RowIndex matches through
        /// OnSelectedIndexChanged, but leaves SelectedItem and SelectedItems as they were.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                setSelectedIndex = true;
                SetValue(SelectedIndexProperty, value);
                setSelectedIndex = false;
            }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            // Written only by MouseClick.
            private set { SetValue(SelectedItemProperty, value); }
        }

        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            private set { SetValue(SelectedItemsProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }



        public DataTemplate RowBkTemplate
        {
            // The fallback template is built once, stored in a static field and sealed. It is
            // therefore shared by every instance and has no visual tree.
            get
            {
                var value = (DataTemplate)GetValue(RowBkTemplateProperty);
                if (value == null)
                {
                    if (DefaultItemBackgroundTemplate == null)
                    {
                        DefaultItemBackgroundTemplate = new DataTemplate();
                        DefaultItemBackgroundTemplate.VisualTree = null;
                        DefaultItemBackgroundTemplate.Seal();
                    }
                    return DefaultItemBackgroundTemplate;
                }
                return value;
            }
            set { SetValue(RowBkTemplateProperty, value); }
        }

        public bool AutoInitLayout
        {
            get { return (bool)GetValue(AutoInitLayoutProperty); }
            set { SetValue(AutoInitLayoutProperty, value); }
        }

        public Style CellStyle
        {
            get { return (Style)GetValue(CellStyleProperty); }
            set { SetValue(CellStyleProperty, value); }
        }
        public Style HeaderStyle
        {
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }
        public Style FixShadeStyle
        {
            get { return (Style)GetValue(FixShadeStyleProperty); }
            set { SetValue(FixShadeStyleProperty, value); }
        }

        /// <summary>
        /// Shared change callback for ItemHeight and the fixed column counts. It does nothing, so
        /// changes to them reach existing rows and columns only through a later ResetLayout.
        /// </summary>
        private static void OnDTVPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        private static void OnItemSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as DataTableView;
            var newvalue = e.NewValue as IEnumerable;
            // spBackground stays null until the template is applied, so nothing is cleared before
            // then. Clear also bumps loadVersion, which stops a row load still running for the old
            // source.
            if (ctrl.spBackground != null)
            {
                ctrl.Clear();
            }
            // When ItemsSource is bound, rows are not built here until the Loaded/ResetLayout path
            // has built the columns. Direct assignment builds them at once.
            if ((BindingOperations.GetBindingExpressionBase(d, ItemsSourceProperty) == null || ctrl.isInitColumns) && newvalue != null)
            {
                // UpdateColumns returns without building rows while isInitColumns is false. Before
                // the first ResetLayout, rows therefore come from ResetLayout's own UpdateColumns
                // call.
                ctrl.UpdateColumns(newvalue);
            }
            OnDTVPropertyChanged(d, e);
        }
        private static void OnScrollVerOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as DataTableView;
            ctrl.OnScrollVerOffsetChangedImpl((double)e.NewValue);
        }
        /// <summary>
        /// Pulls every body panel up by the offset; the middle panel keeps its left margin, which
        /// holds the horizontal offset. For a value of 60, every top margin becomes -60, moving two
        /// rows of height 30 out of view.
        /// </summary>
        private void OnScrollVerOffsetChangedImpl(double value)
        {
            spBodyMiddle.Margin = new Thickness(spBodyMiddle.Margin.Left, -value, 0, 0);
            var nege = new Thickness(0, -value, 0, 0);
            spBodyFixLeft.Margin = nege;
            spBodyFixRight.Margin = nege;
            spBodyMiddelEmpty.Margin = nege;
            spBackground.Margin = nege;
        }

        /// <summary>
        /// The property system calls this only for a real change, so setting the current index
        /// again neither re-marks rows nor raises SelectionChanged.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                (d as DataTableView).OnSelectedIndexChangedImpl((int)e.NewValue);
            }
        }
        /// <summary>
        /// Raised with the clicked row item as sender, not this control, for every mouse press on a
        /// row.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> ItemMouseEvent;
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Last index reported by OnSelectionChanged. Starting at -100, a value SelectedIndex never
        /// takes in this code, makes the first report always count as a change.
        /// </summary>
        private int oldSelectedIndex = -100;
        /// <summary>
        /// A non-negative index marks the item whose RowIndex equals it and unmarks the rest, and
        /// -1 unmarks all. Other negatives such as -2 leave the marks alone, so a multiple
        /// selection survives. Items are cast to IDataTableItem here, so ItemsSource elements must
        /// implement it.
        /// </summary>
        private void OnSelectedIndexChangedImpl(int newValue)
        {
            if (newValue >= 0)
            {
                foreach (IDataTableItem item in (ItemsSource ?? Enumerable.Empty<IDataTableItem>()))
                {
                    item.IsLineSelected = item != null && item.RowIndex == newValue;
                }
            }
            else if (newValue == -1)
            {
                foreach (IDataTableItem tableItem in (ItemsSource ?? Enumerable.Empty<IDataTableItem>()))
                {
                    if (tableItem != null)
                    {
                        tableItem.IsLineSelected = false;
                    }
                }
            }
            // Reports the change here. When MouseClick then calls OnSelectionChanged again,
            // oldSelectedIndex already matches, so the event is not raised twice.
            OnSelectionChanged();
        }

        /// <summary>
        /// Moves only the middle header and body panels left by the offset and keeps the body's top
        /// margin, which holds the vertical offset. Fixed panels do not move.
        /// </summary>
        private static void OnScrollHorOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataTableView).spHeaderMiddle.Margin = new Thickness(-(double)e.NewValue, 0, 0, 0);
            (d as DataTableView).spBodyMiddle.Margin = new Thickness(-(double)e.NewValue, (d as DataTableView).spBodyMiddle.Margin.Top, 0, 0);
        }

        /// <summary>
        /// Set during a column-resize drag. The position follows the pointer's X in this control's
        /// coordinates, and the line is Visible only between drag start and drag end.
        /// </summary>
        internal static readonly DependencyProperty ThumbPositionProperty = DependencyProperty.Register("ThumbPosition", typeof(double), typeof(DataTableView), new PropertyMetadata((double)0));
        internal static readonly DependencyProperty ThumbLineVisibilityProperty = DependencyProperty.Register("ThumbLineVisibility", typeof(Visibility), typeof(DataTableView), new PropertyMetadata(Visibility.Collapsed));
        internal double ThumbPosition
        {
            get { return (double)GetValue(ThumbPositionProperty); }
            set { SetValue(ThumbPositionProperty, value); }
        }
        internal Visibility ThumbLineVisibility
        {
            get { return (Visibility)GetValue(ThumbLineVisibilityProperty); }
            set { SetValue(ThumbLineVisibilityProperty, value); }
        }

        /// <summary>
        /// List order is display order: the first FixColumnLeft entries and the last FixColumnRight
        /// entries go to the fixed panels. Edits here take effect after ResetLayout.
        /// </summary>
        public List<DataTableColumn> Columns { get; } = new List<DataTableColumn>();
        private StackPanel spHeaderFixLeft;
        private StackPanel spHeaderMiddle;
        private StackPanel spHeaderFixRight;
        /// <summary>
        /// Each body panel holds one child StackPanel per column in column order, and each child
        /// holds one cell per row. spBackground holds one presenter per row, and spBodyMiddelEmpty
        /// one row-wide hit area per IDataTableItem row.
        /// </summary>
        private StackPanel spBodyFixLeft;
        private StackPanel spBodyMiddle;
        private StackPanel spBodyMiddelEmpty;
        private StackPanel spBodyFixRight;
        private StackPanel spBackground;
        private DataTableFixShade leftFixShade;
        private DataTableFixShade rightFixShade;
        /// <summary>
        /// Visible body area. Its size is the viewport that scroll limits and the count of rows
        /// built at once are measured against.
        /// </summary>
        private Border bdBody;
        /// <summary>
        /// While true, ResetLayout returns at once. BeginChangeLayout sets it and
        /// CompleteChangeLayout clears it.
        /// </summary>
        private bool changeLayouts;
        /// <summary>
        /// Header element being resized; it is non-null only between DragStarted and DragCompleted.
        /// </summary>
        private FrameworkElement dragElement;

        public DataTableView()
        {
            DefaultStyleKey = typeof(DataTableView);
            // Setup runs in Loaded, so it repeats each time the control is loaded again.
            Loaded += DataTableView_Loaded;
        }
        private TControl TemplateFind<TControl>(string controlname) where TControl : DependencyObject
        {
            // Returns null when the named part is missing or is of another type.
            return GetTemplateChild(controlname) as TControl;
        }
        private void DataTableView_Loaded(object sender, RoutedEventArgs e)
        {
            if (Background == null)
            {
                // A transparent brush makes the whole control hit-testable, so wheel events also
                // arrive over empty areas; a null background would not be.
                Background = Brushes.Transparent;
            }

            // Removing before adding keeps a single subscription when Loaded fires more than once.
            this.MouseWheel -= DataTableView_MouseWheel;
            this.MouseWheel += DataTableView_MouseWheel;

            this.SizeChanged -= DataTableView_SizeChanged;
            this.SizeChanged += DataTableView_SizeChanged;

            if (this.AutoInitLayout)
            {
                ResetLayout();
            }
        }

        /// <summary>
        /// 初始化列
        /// </summary>
        private void InitColumns()
        {
            // isInitColumns stays false until every column has its header and body panel, and
            // UpdateColumns builds no rows while it is false.
            this.isInitColumns = false;
            ColumnHandles(
                 (c, i) => { FillItems(c, spHeaderFixLeft, spBodyFixLeft); },
                 (c, i) => { FillItems(c, spHeaderMiddle, spBodyMiddle); },
                 (c, i) => { FillItems(c, spHeaderFixRight, spBodyFixRight); });
            // Each visible column adds its header followed by a splitter. Removing the last child
            // drops the splitter after the rightmost header, taken from the right group or, if
            // that group has no headers, from the middle. The left group keeps its last splitter.
            if (spHeaderFixRight.Children.Count > 0)
            {
                spHeaderFixRight.Children.RemoveAt(spHeaderFixRight.Children.Count - 1);

            }
            else if (spHeaderMiddle.Children.Count > 0)
            {
                spHeaderMiddle.Children.RemoveAt(spHeaderMiddle.Children.Count - 1);
            }
            this.isInitColumns = true;
        }

        /// <summary>
        /// Logs the positions of null arguments, such as "1,4" when the second and fifth are null,
        /// and returns true. It returns false when all arguments are set.
        /// </summary>
        private bool CheckControlNull(params FrameworkElement[] eles)
        {
            var indexs = new List<int>();
            for (int i = 0; i < eles.Length; i++)
            {
                if (eles[i] == null)
                {
                    indexs.Add(i);
                }
            }
            if (indexs.Count > 0)
            {
                SolreRa.Shared.Recorder.Logger.Error.LogFastV("element has null:", string.Join(",", indexs));
                return true;
            }
            return false;
        }
        /// <summary>
        /// 按当前Columns进行构建DataTable
        /// 建议在以下条件发生后调用.
        /// 1.Columns构建完毕后；
        /// 2.旧Columns的宽度和隐藏状态有变化时；
        /// 3.固定列数量变化时；
        /// </summary>
        public async void ResetLayout()
        {
            // Returns while a BeginChangeLayout batch is open; CompleteChangeLayout calls this
            // again.
            if (changeLayouts)
            {
                return;
            }
            // While any template part is still null, this waits 50 ms between checks. On the 11th
            // wait, about 550 ms, it shows a message box and leaves the loop.
            var retries = 0;
            while (CheckControlNull(spHeaderFixLeft, spHeaderMiddle, spHeaderFixRight, spBodyFixLeft, spBodyMiddle, spBodyFixRight, spBackground, spBodyMiddelEmpty))
            {
                await Task.Delay(50);
                retries++;
                if (retries > 10)
                {
                    MessageBox.Show("出错，请收集日志回报");
                    break;
                }
            }
            // Bumping the version makes any row load still running from an earlier UpdateColumns
            // stop at its next check.
            loadVersion++;
            // Every panel is emptied, headers included, so columns and rows are rebuilt from
            // scratch.
            spHeaderFixLeft.Children.Clear();
            spHeaderMiddle.Children.Clear();
            spHeaderFixRight.Children.Clear();

            spBodyFixLeft.Children.Clear();
            spBodyMiddle.Children.Clear();
            spBodyFixRight.Children.Clear();
            spBackground.Children.Clear();
            spBodyMiddelEmpty.Children.Clear();

            InitColumns();
            UpdateColumns(ItemsSource);

            // After a short wait for layout, the horizontal offset is pulled back by the width of
            // the hit-area panel. When more than 20 px remain, it moves in 20 equal steps of 25 ms
            // each. For example, an offset of 300 and a width of 100 give a target of 200 and
            // steps of 10, and the final assignment sets exactly 200.
            await Task.Delay(50);
            if (spBodyMiddelEmpty.ActualWidth > 0 && ScrollHorOffset > 0)
            {
                var myOffset = this.ScrollHorOffset - spBodyMiddelEmpty.ActualWidth;
                if (myOffset < 0)
                {
                    myOffset = 0;
                }
                if (myOffset > 20)
                {
                    var oneOffset = myOffset / 20;
                    for (double i = ScrollHorOffset; i >= myOffset; i = i - oneOffset)
                    {
                        ScrollHorOffset = ScrollHorOffset - oneOffset;
                        await Task.Delay(25);
                    }
                }
                ScrollHorOffset = myOffset;
            }
        }
        /// <summary>
        /// Pair this with CompleteChangeLayout around several column or fixed-count edits, so the
        /// layout is rebuilt once at the end.
        /// </summary>
        public void BeginChangeLayout()
        {
            changeLayouts = true;
        }
        public void CompleteChangeLayout()
        {
            changeLayouts = false;
            ResetLayout();
        }
        /// <summary>
        /// Largest scroll offset for content of size c in a viewport of size b: c - b when the
        /// content overflows, else 0. For 900 px of rows in a 600 px body, it returns 300.
        /// </summary>
        internal static double CalcMaxnum(double c, double b)
        {
            if (c > b)
            {
                return c - b;
            }
            return 0;
        }


        /// <summary>
        /// Waits 200 ms before reading ActualWidth values, giving layout time to settle. It then
        /// lowers ScrollHorOffset so the middle headers cannot scroll past their end, and never
        /// raises it.
        /// </summary>
        private async void ResizeWidth()
        {
            await Task.Delay(200);
            var bodyW = bdBody.ActualWidth;

            double num = DataTableView.CalcMaxnum(this.spHeaderMiddle.ActualWidth, bodyW);

            if (this.ScrollHorOffset > num)
            {
                this.ScrollHorOffset = num;
            }
        }
        /// <summary>
        /// Lowers ScrollVerOffset to the overflow height of the row background. The limit is
        /// compared after rounding to two decimals, so tiny floating differences do not trigger a
        /// reset, but the unrounded value is assigned.
        /// </summary>
        private void ResizeHeight()
        {
            var bodyH = bdBody.ActualHeight;
            double num = DataTableView.CalcMaxnum(this.spBackground.ActualHeight, bodyH);
            if (this.ScrollVerOffset > Math.Round(num, 2))
            {
                this.ScrollVerOffset = num;
            }
        }
        /// <summary>
        /// Only growth needs clamping: a larger viewport lowers the largest valid offset, while
        /// shrinking never makes a valid offset invalid.
        /// </summary>
        private void DataTableView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > e.PreviousSize.Width)
            {
                ResizeWidth();
            }
            if (e.NewSize.Height > e.PreviousSize.Height)
            {
                ResizeHeight();
            }
        }

        /// <summary>
        /// Scrolls only when the rows overflow the body. A standard wheel notch with Delta 120
        /// moves 24 px, and scrolling down gives a negative Delta, which raises the offset. The
        /// result is then kept between 0 and CalcMaxnum.
        /// </summary>
        private void DataTableView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var rh = bdBody.ActualHeight;
            var bodyH = spBackground.ActualHeight;

            if (bodyH > rh)
            {
                this.ScrollVerOffset -= e.Delta / 5.0;
                if (this.ScrollVerOffset <= 0)
                {
                    this.ScrollVerOffset = 0;
                }
                var num = DataTableView.CalcMaxnum(bodyH, rh);
                if (this.ScrollVerOffset > num)
                {
                    this.ScrollVerOffset = num;
                }
            }

        }

        /// <summary>
        /// Looks up the named template parts; a missing name leaves its field null, which
        /// ResetLayout's retry loop waits on. FixShadeStyle is copied to the shades only here, so a
        /// later change needs the template applied again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            spHeaderFixLeft = TemplateFind<StackPanel>("spHeaderFixLeft");
            spHeaderMiddle = TemplateFind<StackPanel>("spHeaderMiddle");
            spHeaderFixRight = TemplateFind<StackPanel>("spHeaderFixRight");

            spBodyFixLeft = TemplateFind<StackPanel>("spBodyFixLeft");
            spBodyMiddle = TemplateFind<StackPanel>("spBodyMiddle");
            spBodyMiddelEmpty = TemplateFind<StackPanel>("spBodyMiddelEmpty");
            spBodyFixRight = TemplateFind<StackPanel>("spBodyFixRight");
            spBackground = TemplateFind<StackPanel>("spBackground");

            leftFixShade = TemplateFind<DataTableFixShade>("leftFixShade");
            rightFixShade = TemplateFind<DataTableFixShade>("rightFixShade");
            bdBody = TemplateFind<Border>("bdBody");

            if (FixShadeStyle != null)
            {
                leftFixShade.Style = FixShadeStyle;
                rightFixShade.Style = FixShadeStyle;
            }
        }



        /// <summary>
        /// 填充表格的标题和内容
        /// </summary>
        /// <param name="column">列</param>
        /// <param name="spHeader">标题容器</param>
        /// <param name="spBody">内容容器</param>
        private void FillItems(DataTableColumn column, StackPanel spHeader, StackPanel spBody)
        {
            column.Owner = this;

            // A hidden column still gets an empty body panel, so body panel positions keep
            // matching column positions for the index arithmetic in BuildDataTableItem. It gets no
            // header and no splitter.
            if (column.IsVisibility)
            {
                var h = column.BuildColumnHeader();
                if (h.Style == null)
                {
                    h.Style = HeaderStyle;
                }
                spHeader.Children.Add(h);
                // An 8 px splitter reaches 4 px into each neighbour through negative margins and
                // stays on top through its z-index. Tag holds the header it resizes.
                var t = new ThumbSplit
                {
                    Width = 8,
                    Margin = new Thickness(-4, 0, -4, 0),
                    Cursor = Cursors.Arrow,
                    Tag = h,
                    Column = column
                };
                Panel.SetZIndex(t, int.MaxValue);
                // Drag handlers are attached only when the column has room to change size. With
                // MaxWidth equal to MinWidth, the splitter stays inert with the arrow cursor.
                if (column.MaxWidth > column.MinWidth)
                {
                    t.DragDelta += T_DragDelta;
                    t.DragStarted += T_DragStarted;
                    t.DragCompleted += T_DragCompleted;
                    UpdateThumbCursor(t);
                }
                spHeader.Children.Add(t);
                //加入底部body
                var bdbinding = new StackPanel();
                Binding binding = new Binding();
                binding.Source = h;
                binding.Mode = BindingMode.OneWay;
                binding.Path = new PropertyPath("ActualWidth");
                bdbinding.SetBinding(StackPanel.WidthProperty, binding);
                spBody.Children.Add(bdbinding);
            }
            else
            {
                spBody.Children.Add(new StackPanel());
            }
        }
        private void UpdateThumbCursor(ThumbSplit t)
        {
            // A column narrower than 4 px counts as collapsed and gets the open cursor; any other
            // width gets the normal split cursor.
            if (t.Column.Width < 4)
            {
                t.Cursor = SplitCursors.SplitOpenCursor;
            }
            else
            {
                t.Cursor = SplitCursors.SplitCursor;
            }
        }
        /// <summary>
        /// Applies the clamped change that DragDelta accumulated to the header, copies the width to
        /// the column, and hides the guide line. It then re-clamps the horizontal offset, since the
        /// middle area may have narrowed.
        /// </summary>
        private void T_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var t = sender as ThumbSplit;

            dragElement.Width += changeWidth;
            t.Column.Width = dragElement.Width;
            dragElement = null;
            ThumbLineVisibility = Visibility.Collapsed;
            UpdateThumbCursor(t);
            ResizeWidth();
        }
        private void T_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            var t = sender as Thumb;

            dragElement = t.Tag as FrameworkElement;
            ThumbLineVisibility = Visibility.Visible;
            var screenP = t.PointToScreen(Mouse.GetPosition(t));
            ThumbPosition = position = (this.PointFromScreen(screenP).X) - 1;
            changeWidth = 0;
            startPoint = e.HorizontalOffset;
        }


        /// <summary>
        /// Clamped width change of the current drag, applied in DragCompleted.
        /// </summary>
        double changeWidth = 0;

        /// <summary>
        /// X of the guide line when the drag started, in this control's coordinates.
        /// </summary>
        double position = 0;


        /// <summary>
        /// Horizontal offset of the pointer within the thumb at drag start, added to every
        /// DragDelta change.
        /// </summary>
        double startPoint = 0;
        /// <summary>
        /// True once InitColumns has built all column panels; UpdateColumns and OnItemSourceChanged
        /// depend on it.
        /// </summary>
        private bool isInitColumns = false;
        /// <summary>
        /// Incremented by ResetLayout and Clear; an asynchronous row load captures it and stops
        /// once it differs.
        /// </summary>
        private int loadVersion;

        /// <summary>
        /// The header width changes only in DragCompleted, so the thumb stays in place and
        /// HorizontalChange is the total since drag start. changeWidth is therefore recomputed on
        /// each delta, not summed. For example, width 100, MaxWidth 150 and a change of 80 give a
        /// target of 180, which clamps to 150, so changeWidth becomes 50.
        /// </summary>
        private void T_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (dragElement == null)
            {
                return;
            }
            changeWidth = e.HorizontalChange + startPoint;
            if (double.IsNaN(dragElement.Width))
            {

                // An auto width (NaN) is pinned to the current ActualWidth so the clamped change
                // has a base to add to.
                dragElement.Width = dragElement.ActualWidth;
            }
            var newWidth = dragElement.Width + changeWidth;
            if (newWidth > dragElement.MaxWidth)
            {
                newWidth = dragElement.MaxWidth;
            }
            if (newWidth < dragElement.MinWidth)
            {
                newWidth = dragElement.MinWidth;
            }
            changeWidth = (newWidth - dragElement.Width);
            // The guide line sits at the start position plus the clamped change, shifted 4 px
            // left.
            ThumbPosition = (position + changeWidth - 4);
        }
        private delegate void ColumnHandler(DataTableColumn column, int index);
        /// <summary>
        /// Splits Columns into left, middle and right groups and calls the matching handler with
        /// each column and its index in Columns, the fixed groups first. For 6 columns with 1 left
        /// and 2 right, left gets index 0, right gets 4 and 5, and middle gets 1 to 3. When the
        /// fixed counts add up to Columns.Count or more, every column goes to the middle.
        /// </summary>
        private void ColumnHandles(ColumnHandler left, ColumnHandler mid, ColumnHandler right)
        {
            var middleStart = 0;
            var middleEnd = 0;
            //处理左右固定列
            if (FixColumnLeft + FixColumnRight < Columns.Count)
            {
                middleStart = FixColumnLeft;
                middleEnd = Columns.Count - FixColumnRight;
                for (int i = 0; i < FixColumnLeft; i++)
                {
                    left(Columns[i], i);
                }
                for (int i = middleEnd; i < Columns.Count; i++)
                {
                    right(Columns[i], i);
                }
            }
            else
            {
                middleEnd = Columns.Count;
            }
            //处理中间的列
            for (int i = middleStart; i < middleEnd; i++)
            {
                mid(Columns[i], i);
            }

        }
        /// <summary>
        /// 按当前Columns更新Items
        /// </summary>
        private async void UpdateColumns(IEnumerable source)
        {
            // Nothing is built until the columns exist; ResetLayout calls this again once they do.
            if (source == null || !isInitColumns)
            {
                return;
            }
            var list = source as IList;
            // The version captured here is checked before each later row is built.
            var version = loadVersion;
            // The row-by-row path needs an IList, more cells than CellMaxAsync, and more rows than
            // fit with ten to spare. For 200 rows, 5 columns, height 30 and a 600 px body: 1000 >
            // 800 and 190 * 30 > 600, so 600 / 30 + 2 = 22 rows are built at once.
            if (list != null && (list.Count * Columns.Count) > CellMaxAsync && ((list.Count - 10) * ItemHeight) > bdBody.ActualHeight)
            {
                var firstRowCount = (int)(bdBody.ActualHeight / ItemHeight) + 2;
                // spBackground gets its full final height up front, so scroll limits are correct
                // while rows are still arriving.
                spBackground.Height = list.Count * ItemHeight;
                for (int i = 0; i < firstRowCount; i++)
                {
                    // The entry condition makes Count exceed the body height divided by ItemHeight
                    // plus 10, so these first indices stay within the list.
                    BuildDataTableItem(list[i], i);
                }
                for (int i = firstRowCount; i < list.Count; i++)
                {
                    if (version != loadVersion)
                    {
                        return;
                    }
                    BuildDataTableItem(list[i], i);
                    // Yields to the dispatcher between rows so the UI stays responsive; with 3 ms
                    // per row, 1000 rows take a few seconds to finish. A reset or a new source
                    // during this loop stops it.
                    await Task.Delay(3);
                }
            }
            else
            {
                // NaN returns the background to automatic height, sized by its rows.
                spBackground.Height = double.NaN;
                int i = 0;
                foreach (var item in source)
                {
                    BuildDataTableItem(item, i);
                    i++;
                }
            }
        }
        /// <summary>
        /// Adds one row: a background presenter, a row-wide hit area for IDataTableItem rows, and
        /// one cell per visible column. Rows must arrive in index order, since each panel only
        /// appends.
        /// </summary>
        private void BuildDataTableItem(object item, int index)
        {
            var bk = new ContentPresenter { Content = item, Height = ItemHeight, ContentTemplate = RowBkTemplate, };

            var isDataTableItem = false;
            var dtItem = item as IDataTableItem;
            if (dtItem != null)
            {
                // RowIndex is the row's position in enumeration order, and the selection logic
                // compares against it.
                dtItem.RowIndex = index;
                isDataTableItem = true;
                var empty = new DataTableCell { Height = ItemHeight, DataContext = dtItem };
                empty.MouseEnter += OnDataTableItemMouseEnter;
                empty.MouseLeave += OnDataTableItemMouseLeave;
                empty.MouseDown += OnDataTableItemMouseDown;
                spBodyMiddelEmpty.Children.Add(empty);
            }
            spBackground.Children.Add(bk);
            // Each handler receives the column's index in Columns and subtracts the counts of the
            // earlier body groups to find its own panel. With 1 left and 3 middle panels, column 4
            // maps to right panel 4 - 1 - 3 = 0. This relies on FillItems adding a panel for every
            // column, hidden ones included.
            ColumnHandles(
                (c, i) => { AddItem(c, spBodyFixLeft.Children[i] as StackPanel, item, isDataTableItem); },
                (c, i) => { AddItem(c, spBodyMiddle.Children[i - spBodyFixLeft.Children.Count] as StackPanel, item, isDataTableItem); },
                (c, i) => { AddItem(c, spBodyFixRight.Children[i - spBodyFixLeft.Children.Count - spBodyMiddle.Children.Count] as StackPanel, item, isDataTableItem); });

        }
        private void OnDataTableItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseClick((sender as FrameworkElement).DataContext as IDataTableItem, e);
        }

        private void OnDataTableItemMouseEnter(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as IDataTableItem).IsMouseOver = true;
        }

        private void OnDataTableItemMouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as IDataTableItem).IsMouseOver = false;
        }

        /// <summary>
        /// A binding without a path binds the text to the row object itself; it is used when a
        /// column has no DisplayMemberBinding.
        /// </summary>
        private static Binding DefaultBinding = new Binding();
        private static DataTemplate DefaultItemBackgroundTemplate = null;

        /// <summary>
        /// Hidden columns get no cell, matching their empty body panel from FillItems.
        /// IDataTableItem rows get hover and click handlers on every cell, so clicking any cell
        /// selects its row.
        /// </summary>
        private void AddItem(DataTableColumn column, StackPanel stackPanel, object data, bool isDataTableItem)
        {
            if (!column.IsVisibility)
            {
                return;
            }
            var empty = new DataTableCell() { Height = ItemHeight, Column = column, Style = CellStyle };
            if (isDataTableItem)
            {
                empty.DataContext = data;
                empty.MouseEnter += OnDataTableItemMouseEnter;
                empty.MouseLeave += OnDataTableItemMouseLeave;
                empty.MouseDown += OnDataTableItemMouseDown;
            }

            stackPanel.Children.Add(empty);
            // A column's CellTemplate presents the row object; otherwise a vertically centred
            // TextBlock shows it through the column's DisplayMemberBinding or the default binding.
            if (column.CellTemplate != null)
            {
                var cp = new ContentPresenter { ContentTemplate = column.CellTemplate, Content = data };
                empty.Child = cp;
            }
            else
            {
                TextBlock cp = new TextBlock { DataContext = data, VerticalAlignment = VerticalAlignment.Center };
                cp.SetBinding(TextBlock.TextProperty, column.DisplayMemberBinding ?? DefaultBinding);
                empty.Child = cp;
            }

        }


        /// <summary>
        /// Empties each column's cells but keeps the column panels and their width bindings, so
        /// rows can be rebuilt without rebuilding the headers.
        /// </summary>
        private void ClearStackPanelChildren(StackPanel sp)
        {
            foreach (var item in sp.Children)
            {
                var spp = item as Panel;
                if (spp != null)
                {
                    spp.Children.Clear();
                }
            }
        }
        /// <summary>
        /// Removes every row but keeps the columns. It bumps loadVersion to stop a running load,
        /// empties the cell, hit-area and background panels, and scrolls back to the top.
        /// </summary>
        private void Clear()
        {
            loadVersion++;
            ClearStackPanelChildren(spBodyFixLeft);
            ClearStackPanelChildren(spBodyMiddle);
            ClearStackPanelChildren(spBodyFixRight);
            spBodyMiddelEmpty.Children.Clear();
            spBackground.Children.Clear();
            if (this.ScrollVerOffset != 0)
            {
                this.ScrollVerOffset = 0;
            }
        }

        /// <summary>
        /// ItemMouseEvent fires for every press on a row, before any selection logic. Selection
        /// changes only for a left press with the right button up, and each mode then sets the item
        /// marks and the selection properties together.
        /// </summary>
        internal void MouseClick(IDataTableItem sender, MouseButtonEventArgs e)
        {
            ItemMouseEvent?.Invoke(sender, e);

            if (e.LeftButton != MouseButtonState.Pressed || e.RightButton != MouseButtonState.Released)
            {
                return;
            }
            var isSelected = sender.IsLineSelected;
            var indexBefore = SelectedIndex;
            switch (SelectionMode)
            {
                // Single: unmark every row, then select the clicked row; with Ctrl held, toggle it
                // instead, so a selected row can be deselected.
                case SelectionMode.Single:
                    foreach (IDataTableItem tableItem in ItemsSource)
                    {
                        if (tableItem != null)
                        {
                            tableItem.IsLineSelected = false;
                        }
                    }
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        sender.IsLineSelected = !isSelected;
                    }
                    else
                    {
                        sender.IsLineSelected = true;
                    }
                    if (sender.IsLineSelected)
                    {
                        SelectedItem = sender;
                        SelectedItems = new ObservableCollection<object> { sender };
                        SelectedIndex = sender.RowIndex;
                    }
                    else
                    {
                        SelectedItem = null;
                        SelectedItems = null;
                        SelectedIndex = -1;
                    }
                    // Reported only when the clicked row's own state flipped, so clicking an
                    // already selected row without Ctrl raises nothing.
                    if (isSelected != sender.IsLineSelected)
                    {
                        OnSelectionChanged();
                    }
                    break;
                // Multiple: each click toggles its row. The first selected row sets SelectedItem
                // and SelectedIndex, and each further one clears SelectedItem and sets
                // SelectedIndex to -2. When removals leave one row, the row still marked restores
                // SelectedItem and SelectedIndex.
                case SelectionMode.Multiple:
                    sender.IsLineSelected = !isSelected;
                    if (sender.IsLineSelected)
                    {
                        if (SelectedItems == null)
                        {
                            SelectedItems = new ObservableCollection<object> { sender };
                            SelectedItem = sender;
                            SelectedIndex = sender.RowIndex;
                        }
                        else
                        {
                            SelectedItem = null;
                            SelectedItems.Add(sender);
                            SelectedIndex = -2;
                        }
                    }
                    else
                    {
                        if (SelectedItems != null)
                        {
                            SelectedItems.Remove(sender);
                            if (SelectedItems.Count == 0)
                            {
                                SelectedItems = null;
                                SelectedItem = null;
                                SelectedIndex = -1;
                            }
                            else if (SelectedItems.Count == 1)
                            {
                                foreach (IDataTableItem item in ItemsSource)
                                {
                                    if (item != null && item.IsLineSelected)
                                    {
                                        SelectedItem = item;
                                        SelectedIndex = item.RowIndex;
                                        break;
                                    }
                                }

                            }
                        }
                    }
                    // When the index stayed the same, for example a third row added while already
                    // at -2, the event is raised here because OnSelectionChanged would skip it.
                    if (SelectedIndex == indexBefore)
                    {
                        SelectionChanged?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        OnSelectionChanged();
                    }
                    break;
                case SelectionMode.Extended:
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // Shift extends from the anchor at SelectedIndex to the clicked row,
                        // inclusive, by enumeration position. Clicking the anchor itself clears
                        // the selection. SelectedIndex keeps the anchor, so the event is then
                        // raised directly.
                        if (SelectedIndex >= 0)
                        {
                            if (sender.RowIndex == SelectedIndex)
                            {
                                SelectedItem = null;
                                sender.IsLineSelected = false;
                                SelectedItems = null;
                                SelectedIndex = -1;
                            }
                            else
                            {
                                // For example, anchor 2 and clicked row 5 mark enumeration
                                // positions 2 to 5, put those four items in SelectedItems, and
                                // unmark every other row. SelectedItem and SelectedIndex keep
                                // their values.
                                var maxIdx = Math.Max(sender.RowIndex, SelectedIndex);
                                var minIdx = Math.Min(sender.RowIndex, SelectedIndex);
                                var idx = 0;
                                SelectedItems = new ObservableCollection<object>();
                                foreach (var item in ItemsSource)
                                {
                                    if (idx >= minIdx && idx <= maxIdx)
                                    {
                                        var iitem = item as IDataTableItem;
                                        if (iitem != null)
                                        {
                                            iitem.IsLineSelected = true;
                                        }
                                        SelectedItems.Add(item);
                                    }
                                    else
                                    {
                                        var iitem = item as IDataTableItem;
                                        if (iitem != null)
                                        {
                                            iitem.IsLineSelected = false;
                                        }
                                    }
                                    idx++;
                                }
                            }
                        }
                        else if (SelectedItems == null || SelectedItems.Count == 0)
                        {
                            sender.IsLineSelected = true;
                            SelectedItem = sender;
                            SelectedItems = new ObservableCollection<object> { sender };
                            SelectedIndex = sender.RowIndex;
                        }
                        if (SelectedIndex == indexBefore)
                        {
                            SelectionChanged?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            OnSelectionChanged();
                        }
                    }
                    else
                    {
                        // Without Shift, Extended behaves exactly like Single, Ctrl toggling
                        // included.
                        foreach (IDataTableItem tableItem in ItemsSource)
                        {
                            if (tableItem != null)
                            {
                                tableItem.IsLineSelected = false;
                            }
                        }
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            sender.IsLineSelected = !isSelected;
                        }
                        else
                        {
                            sender.IsLineSelected = true;
                        }
                        if (sender.IsLineSelected)
                        {
                            SelectedItem = sender;
                            SelectedItems = new ObservableCollection<object> { sender };
                            SelectedIndex = sender.RowIndex;
                        }
                        else
                        {
                            SelectedItem = null;
                            SelectedItems = null;
                            SelectedIndex = -1;
                        }
                        if (isSelected != sender.IsLineSelected)
                        {
                            OnSelectionChanged();
                        }
                    }
                    break;
                default:
                    break;
            }

        }

        private void OnSelectionChanged()
        {
            // The event fires here only when the index changes. Selections that keep the index,
            // such as further multiple additions at -2, raise it in MouseClick.
            if (SelectedIndex != oldSelectedIndex)
            {
                oldSelectedIndex = SelectedIndex;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }


    }
}
