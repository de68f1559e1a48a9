/*
 * Builds a price table at load time from GrossCalcer.GetPriceList, with one grid row per entry.
 * Column 0 holds the pixel title, column 1 the VR value and column 2 the CR value. When the two
 * values are equal, the VR cell spans columns 1 and 2 and no CR cell is made. Every cell borrows
 * the brush of the border element.
 */
using GrossCalcerShared;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// NightPixelCalerWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NightPixelCalerWnd : Window
    {
        public NightPixelCalerWnd()
        {
            InitializeComponent();
            this.Loaded += NightPixelCalerWnd_Loaded;
        }

        private void NightPixelCalerWnd_Loaded(object sender, RoutedEventArgs e)
        {
            var priceDatas = GrossCalcer.GetPriceList();
            // Only the right and bottom edges are drawn, so neighbouring cells share one line
            // instead of doubling it.
            Thickness thickness = new Thickness(0, 0, 1, 1);
            // Row index for the current entry; it matches the number of RowDefinitions added so
            // far.
            int index = 0;
            foreach (var m in priceDatas)
            {

                // Auto height lets each row fit its labels.
                this.gridPriceTable.RowDefinitions.Add(new RowDefinition() { Height= GridLength.Auto });

                Label name = new Label();
                name.Content = m.PixelTitle;
                name.BorderBrush = this.border.BorderBrush;
                name.BorderThickness = thickness;
                name.Padding = new Thickness(20, 3, 2, 3);
                this.gridPriceTable.Children.Add(name);

                //VR单价
                Label vrlabel = new Label();
                vrlabel.Content = m.VR;
                vrlabel.BorderBrush = this.border.BorderBrush;
                vrlabel.BorderThickness = thickness;
                vrlabel.HorizontalContentAlignment = HorizontalAlignment.Center;
                this.gridPriceTable.Children.Add(vrlabel);
                Grid.SetColumn(vrlabel,1);
               
                Grid.SetRow( name,index);
                Grid.SetRow(vrlabel,index);

                // Equal VR and CR values merge into one cell across both price columns.
                if(m.VR == m.CR)
                {
                   
                    Grid.SetColumnSpan(vrlabel, 2);
                }
                else
                {
                    Label crlabel = new Label();
                    crlabel.Content = m.CR;
                    crlabel.BorderBrush = this.border.BorderBrush;
                    crlabel.BorderThickness = thickness;
                    crlabel.HorizontalContentAlignment = HorizontalAlignment.Center;
                    this.gridPriceTable.Children.Add(crlabel);
                    Grid.SetColumn(crlabel, 2);
                    Grid.SetRow(crlabel, index);

                }
                index++;
            }
        }
    }
}
