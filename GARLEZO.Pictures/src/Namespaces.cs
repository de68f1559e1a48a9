// Namespaces that files of this assembly import and that hold nothing yet.
namespace GARLEZO.Pictures.ManagerData { }
namespace GARLEZO.Pictures.Models.RenderInfos { }
namespace GARLEZO.Pictures.Models.RenderInfos.Downloads { }
namespace GARLEZO.Pictures.Models.RenderInfos.Downloads.Newest { }
namespace GARLEZO.Pictures.Views.Pages { }
