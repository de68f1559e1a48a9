using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GARLEZO.Basic.Views
{
    /// <summary>
    /// A TextBox whose Cate decides what it accepts; in Password mode it shows dots and keeps the
    /// typed text, which GetPasswrod returns.
    /// </summary>
    public class TextBoxEx : TextBox
    {
        private const char PasswordChar = '●';
        private string password = "";
        private bool changing;

        public static readonly DependencyProperty CateProperty =
            DependencyProperty.Register("Cate", typeof(TextBoxExCate), typeof(TextBoxEx), new PropertyMetadata(TextBoxExCate.Normal));

        public TextBoxExCate Cate
        {
            get { return (TextBoxExCate)GetValue(CateProperty); }
            set { SetValue(CateProperty, value); }
        }

        public static readonly DependencyProperty PlaceHolderProperty =
            DependencyProperty.Register("PlaceHolder", typeof(string), typeof(TextBoxEx), new PropertyMetadata(null, (d, e) => ((TextBoxEx)d).ShowPlaceHolder()));

        /// <summary>
        /// Grey hint shown while the box is empty.
        /// </summary>
        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }

        private void ShowPlaceHolder()
        {
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(PlaceHolder))
            {
                Background = new VisualBrush(new TextBlock() { Text = PlaceHolder, Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) })
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                };
            }
            else
            {
                ClearValue(BackgroundProperty);
            }
        }

        /// <summary>
        /// The text the user typed: the password of a Password box, else its Text.
        /// </summary>
        public static string GetPasswrod(Control textBox)
        {
            return textBox is TextBoxEx ex && ex.Cate == TextBoxExCate.Password ? ex.password : (textBox as TextBox)?.Text;
        }

        public string GetPasswrod()
        {
            return GetPasswrod(this);
        }

        /// <summary>
        /// Puts a (remembered) password in the box.
        /// </summary>
        public void ChangePassword(string value)
        {
            password = value ?? "";
            changing = true;
            Text = Cate == TextBoxExCate.Password ? new string(PasswordChar, password.Length) : password;
            changing = false;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var text = e.Text ?? "";
            switch (Cate)
            {
                case TextBoxExCate.Integer:
                case TextBoxExCate.Phone:
                    e.Handled = !text.All(char.IsDigit);
                    break;
                case TextBoxExCate.Float:
                    e.Handled = !text.All(m => char.IsDigit(m) || m == '.');
                    break;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (Cate == TextBoxExCate.Password && !changing)
            {
                // Applies each change of the shown dots to the kept password, then shows dots only.
                var caret = CaretIndex;
                foreach (var change in e.Changes)
                {
                    var added = Text.Substring(change.Offset, change.AddedLength);
                    password = password.Remove(change.Offset, change.RemovedLength).Insert(change.Offset, added);
                }
                changing = true;
                Text = new string(PasswordChar, password.Length);
                CaretIndex = caret;
                changing = false;
            }
            ShowPlaceHolder();
            base.OnTextChanged(e);
        }
    }
}
