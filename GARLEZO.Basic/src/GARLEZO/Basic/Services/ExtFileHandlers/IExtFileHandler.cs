/*
 * Handlers expand one file into related files, passing each to a callback.
 */
namespace GARLEZO.Basic.Services.ExtFileHandlers
{

    interface IExtFileHandler
    {
        void Handle(string file, AppendFile addFileAction);
    }
}
