namespace GARLEZO.Client.Services
{
    /// <summary>
    /// A login window that the loader windows can send back to its idle state when the user
    /// cancels loading.
    /// </summary>
    public interface ILoginWnd
    {
        void CancelLogin();
    }
}
