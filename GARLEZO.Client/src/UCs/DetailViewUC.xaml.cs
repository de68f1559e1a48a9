/*
 * Lays out title and content pairs in a grid with a chosen number of logical columns, filled row
 * by row. DetailView builds a new Grid from its DetailItemList when RefreshLayout is called, or on
 * each list change while AutoRefreshLayout is on. Each item draws itself into the cell the view
 * gives it. The attached ColumnSpan lets an item cover several logical columns, and
 * NoCalcTitleWidth keeps a title from widening its column.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace GARLEZO.Client.Views.UCs
{
	[ContentProperty(nameof(Items))]
	[DefaultProperty(nameof(Items))]
	public class DetailView : ContentControl
	{
		public static readonly DependencyProperty ColumnCountProperty = DependencyProperty.Register("ColumnCount", typeof(int), typeof(DetailView), new PropertyMetadata(1));
		public int ColumnCount
		{
			get { return (int)GetValue(ColumnCountProperty); }
			set { SetValue(ColumnCountProperty, value); }
		}

		/// <summary>
		/// Each add or remove rebuilds the whole grid, so adding five items builds it five times.
		/// Turning this off and calling RefreshLayout once avoids that.
		/// </summary>
		public static readonly DependencyProperty AutoRefreshLayoutProperty = DependencyProperty.Register("AutoRefreshLayout", typeof(bool), typeof(DetailView), new PropertyMetadata(true));
		public bool AutoRefreshLayout
		{
			get { return (bool)GetValue(AutoRefreshLayoutProperty); }
			set { SetValue(AutoRefreshLayoutProperty, value); }
		}
		
		public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(DetailItemList), typeof(DetailView), new PropertyMetadata(null));
		public DetailItemList Items
		{
			get { return (DetailItemList)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		public DetailView()
		{
			// Items exists before any XAML content is added, so each item declared in markup
			// raises CollectionChanged.
			Items = new DetailItemList();
			Items.CollectionChanged += Items_CollectionChanged;
		}
		//布局
		public void RefreshLayout()
		{
			// Each logical column becomes three grid columns: an Auto title, a star-sized content
			// column and a 20-pixel gap. The trailing gap is dropped, so ColumnCount 2 gives 5
			// grid columns.
			var grid = new Grid();
			//添加列
			for (int i = 0; i < ColumnCount; i++)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(0, GridUnitType.Auto)//标题
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					//内容
				});
				grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(20)//间隔
				});
			}
			grid.ColumnDefinitions.RemoveAt(grid.ColumnDefinitions.Count - 1);
			
			// columnOffset is the logical column where the next item starts; at 0 a new row is
			// added.
			int columnOffset = 0;
			foreach (var item in Items)
			{
				if (columnOffset == 0)
				{
					grid.RowDefinitions.Add(new RowDefinition());
				}
				// The span is clamped to 1..ColumnCount, and the title goes in grid column
				// columnOffset*3. With ColumnCount 2, a span-1 item at offset 0 uses columns 0 and
				// 1 and the next uses 3 and 4. The offset then reaches 2 and wraps to a new row.
				int columnSpan = GetColumnSpan(item);
				if (columnSpan < 1) columnSpan = 1;
				if (columnSpan > ColumnCount) columnSpan = ColumnCount;
				item.LayoutToGrid(grid, columnOffset * 3, grid.RowDefinitions.Count - 1, columnSpan);
				columnOffset += columnSpan;
				if (columnOffset >= ColumnCount) { columnOffset = 0; }
			}
			// The new grid replaces the previous content along with all its labels.
			Content = grid;
		}

		private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if(AutoRefreshLayout) RefreshLayout();
		}



		/// <summary>
		/// An item covers one logical column unless set otherwise.
		/// </summary>
		public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(DetailView), new PropertyMetadata(1));
		public static int GetColumnSpan(DependencyObject obj)
		{
			return (int)obj.GetValue(ColumnSpanProperty);
		}

		public static void SetColumnSpan(DependencyObject obj, int value)
		{
			obj.SetValue(ColumnSpanProperty, value);
		}

		public static readonly DependencyProperty NoCalcTitleWidthProperty = DependencyProperty.RegisterAttached("NoCalcTitleWidth", typeof(bool), typeof(DetailView), new PropertyMetadata(false));
		public static bool GetNoCalcTitleWidth(DependencyObject obj)
		{
			return (bool)obj.GetValue(NoCalcTitleWidthProperty);
		}

		public static void SetNoCalcTitleWidth(DependencyObject obj, bool value)
		{
			obj.SetValue(NoCalcTitleWidthProperty, value);
		}
	}

	public class DetailItemList : System.Collections.ObjectModel.ObservableCollection<DetailItem>
	{
		public DetailItemList() : base()
		{}
	}

	public class DetailItem:DependencyObject
	{
		/// <summary>
		/// Offset shifts both the title and the content right by that many pixels: the title gets a
		/// negative right margin and the content a left margin. At 0 the margins are left as they
		/// are.
		/// </summary>
		public double Offset
		{
			get;
			set;
		}
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DetailItem), new PropertyMetadata(""));
		public string Title
		{
			get{ return (string)GetValue(TitleProperty); }
			set{ SetValue(TitleProperty,value); }
		}

		public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility",typeof(Visibility), typeof(DetailItem), new PropertyMetadata(Visibility.Visible, OnVisibililtyChanged));
		public Visibility Visibility
		{
			get { return (Visibility)GetValue(VisibilityProperty); }
			set { SetValue(VisibilityProperty, value); }
		}

		static void OnVisibililtyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{

		}

		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(string), typeof(DetailItem), new PropertyMetadata(""));
		public string Content
		{
			get { return (string)GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		protected virtual void LayoutTitleToGrid(Grid grid,int column,int row)
		{
			var lb = new Label();
			lb.Content = Title;
			lb.Style = Application.Current.FindResource("TitleLabel") as Style;
			lb.HorizontalAlignment = HorizontalAlignment.Right;
			lb.VerticalAlignment = VerticalAlignment.Center;
			// A -1000 left margin makes the label's measured width count as nothing, so this title
			// does not widen the Auto column and spreads leftward instead.
			if (DetailView.GetNoCalcTitleWidth(this))
				lb.Margin = new Thickness(-1000,0,-Offset, 0);
			else if (Offset !=0)
				lb.Margin = new Thickness(0, 0, -Offset, 0);
			Grid.SetColumn(lb, column);
			Grid.SetRow(lb, row);

			grid.Children.Add(lb);

			// Visibility is copied when the label is built, so a later change shows only after the
			// next layout.
			lb.Visibility = Visibility;
		}
		
		protected virtual void LayoutContentToGrid(Grid grid, int column, int row, int columnSpan)
		{
			var lb = new Label();
			lb.Content = Content;
			lb.Style = Application.Current.FindResource("ContentLabel") as Style;
			lb.HorizontalAlignment = HorizontalAlignment.Left;
			lb.VerticalAlignment = VerticalAlignment.Center;
			if (Offset!=0)
				lb.Margin = new Thickness(Offset,0, 0,0);
			Grid.SetColumn(lb, column);
			Grid.SetRow(lb, row);
			if(columnSpan!=1)
				Grid.SetColumnSpan(lb, columnSpan * 3 - 2);
			grid.Children.Add(lb);

			lb.Visibility = Visibility;
		}

		/// <summary>
		/// The title goes in the given column and the content in the column after it.
		/// </summary>
		public virtual void LayoutToGrid(Grid grid, int column, int row, int columnSpan)
		{
			LayoutTitleToGrid(grid, column, row);
			LayoutContentToGrid(grid, column + 1, row, columnSpan);
		}
	}
	//线条
	public class DetailLineItem : DetailItem
	{
		public DetailLineItem() : base()
		{
			// RefreshLayout clamps 10000 to ColumnCount, so the offset always wraps after a line
			// and the next item starts a new row.
			DetailView.SetColumnSpan(this, 10000);
		}
		/// <summary>
		/// Draws no title or content, only a 1-pixel gray rule in its row that starts at column 0
		/// and spans every grid column.
		/// </summary>
		public override void LayoutToGrid(Grid grid, int column, int row, int columnSpan)
		{
			var rectangle = new System.Windows.Shapes.Rectangle
			{
				Height = 1,
				Opacity=0.4,
				Fill=System.Windows.Media.Brushes.Gray
			};
			grid.Children.Add(rectangle);
			Grid.SetRow(rectangle, row);
			Grid.SetColumnSpan(rectangle, grid.ColumnDefinitions.Count);
		}
	}

}
