/*
 * Numeric entry control made of a text box and up/down buttons around the Value dependency
 * property. PreviewKeyDown filters keystrokes, and UpdateValue parses the text back into Value,
 * clamping it to MinValue/MaxValue. UpdateValue runs on lost focus, before each button step, and
 * on every edit when TextChangedUpdateValue is set. Each Value change rewrites the text through
 * RefreshTextBoxText and raises ValueChanged. The changetext flag stops that rewrite from
 * re-entering UpdateValue. Every instance is kept in a static list, so CheckValueValid can
 * re-clamp all loaded boxes at once.
 */
using GARLEZO.RenderConfig.Commons.Services;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.RenderConfig.Commons
{
	/// <summary>
	/// IntTextBox.xaml 的交互逻辑
	/// </summary>
	public partial class IntTextBox : UserControl
	{

		public bool HasChangeButtonGroup
		{
			get; set;
		} = true;

		public bool TextChangedUpdateValue
		{
			get; set;
		}

		public string ToStringFormat
		{
			get;set;
		}
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(double), typeof(IntTextBox), new PropertyMetadata((double)0, OnIntValueChanged));
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public event EventHandler ValueChanged;

		public bool ValueIsFloat
		{
			get; set;
		}

		/// <summary>
		/// Amount added or subtracted by each up/down click.
		/// </summary>
		public double OffsetValue { get; set; } = 1;

		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(double?), typeof(IntTextBox), new PropertyMetadata(null, OnMaxMinValueChanged));

		public double? MaxValue
		{
			get { return (double?)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		/// <summary>
		/// Maximum digits after the decimal point that the key filter lets through; 0 or less
		/// disables the limit.
		/// </summary>
		public int FloatSize
		{
			get; set;
		} = 3;
		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register("MinValue", typeof(double?), typeof(IntTextBox), new PropertyMetadata(null, OnMaxMinValueChanged));

		public double? MinValue
		{
			get { return (double?)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		private static void OnMaxMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _this = (IntTextBox)d;
			_this.UpdateMaxMinValue();
		}

		public bool IncoludeMaxValue
		{
			get; set;
		}

		public bool IncoludeMinValue
		{
			get; set;
		} = true;

		/// <summary>
		/// The getter formats floats with "0.###" (1.23456 gives "1.235") and otherwise truncates
		/// (3.9 gives "3"). The setter falls back to MinValue, or 0, on unparsable input.
		/// </summary>
		public string Text
		{
			get
			{
				if (ValueIsFloat)
				{
					return Value.ToString("0.###");
				}
				else
					return ((long)Value).ToString();
			}
			set
			{
				if (ValueIsFloat)
				{
					if (double.TryParse(value, out double d))
					{
						Value = d;
					}
					else
					{
						Value = MinValue ?? 0;
					}
				}
				else
				{
					if (long.TryParse(value, out long i))
					{
						Value = i;
					}
					else
					{
						Value = MinValue ?? 0;
					}
				}
			}
		}

		/// <summary>
		/// Holds every instance ever constructed; CheckValueValid uses it when called without
		/// arguments.
		/// </summary>
		static List<IntTextBox> allintlist = new List<IntTextBox>();

		public IntTextBox()
		{
			allintlist.Add(this);
			// The style dictionary is assigned before InitializeComponent, so the XAML resolves
			// its resources against it.
			if (CommonFunctions.IsKxPictureApp)
			{
				this.Resources = new ResourceDictionary() { Source = new Uri("/Themes/RenderConfigStyles.xaml", UriKind.RelativeOrAbsolute) };
			}
			InitializeComponent();
			this.Loaded += IntTextBox_Loaded;
		}

		/// <summary>
		/// WPF calls this only when the stored value actually changes, which is why UpdateValue
		/// refreshes the text itself when the parsed value equals Value.
		/// </summary>
		private static void OnIntValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var _this = (IntTextBox)d;

			var newv = (double)e.NewValue;
			_this.RefreshTextBoxText(newv);
			_this.ValueChanged?.Invoke(_this, EventArgs.Empty);
		}

		private void RefreshTextBoxText(double newvalue)
		{
			string text = null;
			if (ToStringFormat != null)
			{
				text = newvalue.ToString(ToStringFormat);
			}
			else
				text = newvalue.ToString();
			// Marks the change as programmatic so txtValue_TextChanged does not parse the text
			// back again.
			changetext = true;
			txtValue.Text = text;
			txtValue.CaretIndex = text.Length;
			changetext = false;
		}
		private void IntTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			if (HasChangeButtonGroup)
			{
				btnUP.Visibility = btnDN.Visibility = Visibility.Visible;
			}
			else
			{
				btnUP.Visibility = btnDN.Visibility = Visibility.Collapsed;
			}
		}

		private void txtValue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Delete ||
				e.Key == System.Windows.Input.Key.Back ||
				e.Key == System.Windows.Input.Key.Left ||
				e.Key == System.Windows.Input.Key.Right ||
				e.Key == System.Windows.Input.Key.Home ||
				e.Key == System.Windows.Input.Key.End ||
				e.Key == System.Windows.Input.Key.Tab

				)
			{
				return;
			}

			int dotIndex = txtValue.Text.IndexOf(".");
			// Blocks further typing after the dot once FloatSize decimals exist. For FloatSize 3
			// and "1.234" with the caret at the end, 5 - 1 - 1 = 3, so the key is handled; a digit
			// then returns with Handled already set.
			if (ValueIsFloat && dotIndex != -1 && FloatSize > 0 && txtValue.Text.Length - dotIndex - 1 >= FloatSize &&
				txtValue.CaretIndex > dotIndex && txtValue.SelectionLength == 0)
			{
				e.Handled = true;
			}

			if (e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9 ||
				e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9)
			{
				return;
			}
			// A period is allowed only for float values and only while the text has no dot yet.
			if (ValueIsFloat && !txtValue.Text.Contains("."))
			{
				if (e.Key == System.Windows.Input.Key.OemPeriod ||
					  e.Key == System.Windows.Input.Key.Decimal)
					return;
			}

			// Every other key is swallowed, including a minus sign.
			e.Handled = true;
		}

		bool changetext = false;
		private void UpdateValue(bool? focusd)
		{
			//focusd: true 失去焦点
			//focusd: false 按键
			//focusd: null text更改
			// While typing, "1." and "1.0" stay as typed so that "1.05" can still be entered.
			if (!focusd.HasValue && (txtValue.Text.EndsWith(".") || txtValue.Text.Contains(".") && txtValue.Text.EndsWith("0")))
				return;
			// Empty text is left alone only before a button step, which then works from the
			// current Value; on lost focus or an edit, empty text fails to parse and resets the
			// value.
			if (txtValue.Text == "" && !(focusd ?? true))
				return;
			if (double.TryParse(txtValue.Text, out double v))
			{
				// Clamps the parsed number; with MaxValue 100, "250" becomes 100.
				if (MaxValue != null && v > MaxValue)
				{
					v = MaxValue.Value;
				}
				if (MinValue != null && v < MinValue)
				{
					v = MinValue.Value;
				}
				// If the clamped number equals Value, no change callback fires, so the text is
				// rewritten directly; "05" with Value 5 becomes "5".
				if (v != Value)
				{
					Value = v;
				}
				else
					RefreshTextBoxText(v);
			}
			else
			{
				// Unparsable text resets to MinValue, or 1 when there is no minimum.
				Value = MinValue ?? 1;
				RefreshTextBoxText(Value);
			}
		}

		private void UpdateMaxMinValue()
		{
			// Before load nothing is clamped, so limits set in XAML do not alter Value early;
			// CheckValueValid can apply them later.
			if (!IsLoaded)
			{
				return ;
			}
			if (MaxValue != null && Value > MaxValue)
			{
				Value = MaxValue.Value;
			}
			if (MinValue != null && Value < MinValue)
			{
				Value = MinValue.Value;
			}
		}

		private void txtValue_LostFocus(object sender, RoutedEventArgs e)
		{
			UpdateValue(true);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			UpdateValue(false);
			// Commits typed text first, then steps without passing the maximum; with MaxValue 10,
			// Value 9.5 and OffsetValue 1, the result is 10.
			if (MaxValue != null && Value + OffsetValue >= MaxValue)
			{
				Value = MaxValue.Value;
				return;
			}
			else
				Value += OffsetValue;
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			UpdateValue(false);
			// Mirror of the up step: with MinValue 0, Value 0.5 and OffsetValue 1, the result is
			// 0.
			if (MinValue != null && Value - OffsetValue <= MinValue)
			{
				Value = MinValue.Value;
				return;
			}
			else
				Value -= OffsetValue;
		}
		bool eventchanged = false;
		/// <summary>
		/// Clamps before assigning, even before load; with MaxValue 5, ChangeValue(8) sets 5.
		/// </summary>
		public void ChangeValue(double value)
		{
			eventchanged = true;
			if (MaxValue != null && value > MaxValue)
			{
				Value = MaxValue.Value;
			}
			else if (MinValue != null && value < MinValue)
			{
				Value = MinValue.Value;
			}
			else
				Value = value;
			eventchanged = false;
		}

		private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (TextChangedUpdateValue && !changetext)
			{
				UpdateValue(null);
			}
		}

		public static void CheckValueValid(params IntTextBox[] boxes)
		{
			// A null or empty argument list means every instance created; only loaded boxes are
			// re-clamped.
			if (boxes == null || boxes.Length == 0)
			{
				boxes = allintlist.ToArray();
			}
			foreach (var item in boxes)
			{
				if (item.IsLoaded)
				{
					item.UpdateMaxMinValue();
				}
			}
		}
	}
}
