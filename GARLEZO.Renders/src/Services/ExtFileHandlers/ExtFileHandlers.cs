namespace GARLEZO.Renders.Services.ExtFileHandlers
{
    /// <summary>
    /// Handles a file by appending entries through the given callback.
    /// </summary>
    interface IExtFileHandler
    {
        void Handle(string file, AppendFile addFileAction);
    }

    internal delegate bool AppendFile(string filename, string toname);
}
