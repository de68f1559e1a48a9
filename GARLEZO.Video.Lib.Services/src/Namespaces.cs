// Namespaces that files of this assembly import and that hold nothing yet.
namespace GARLEZO.Video.Lib.Models { }
