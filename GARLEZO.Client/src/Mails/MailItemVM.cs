using GARLEZO.Basic.ViewModels;
using GARLEZO.Basic.Views;

namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// One row of the mail list. StatusValue is the mail's status (0 waits for a reply, 1 is
    /// closed) and Status its text; both change when the mail is closed while listed.
    /// </summary>
    public class MailItemVM : CanSelectedVM, IDataTableItem
    {
        private string status;
        private int statusValue;
        private bool isMouseOver;
        private bool isLineSelected;
        private int rowIndex;

        public long Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Creation time stamp of the mail.
        /// </summary>
        public long Time { get; set; }

        public string Status
        {
            get { return status; }
            set { Set(ref status, value); }
        }

        public int StatusValue
        {
            get { return statusValue; }
            set { Set(ref statusValue, value); }
        }

        public bool IsMouseOver
        {
            get { return isMouseOver; }
            set { Set(ref isMouseOver, value); }
        }

        public bool IsLineSelected
        {
            get { return isLineSelected; }
            set { Set(ref isLineSelected, value); }
        }

        public int RowIndex
        {
            get { return rowIndex; }
            set { Set(ref rowIndex, value); }
        }
    }
}
