// Namespaces that files of this assembly import and that hold nothing yet.
namespace GARLEZO.Client.Common { }
namespace GARLEZO.Client.Extends { }
namespace GARLEZO.Client.Models.Users { }
namespace GARLEZO.Client.Properties { }
namespace GARLEZO.Client.Services.Extends { }
namespace GARLEZO.Client.Services.WebSockets.NetworkChange { }
namespace GARLEZO.Client.Services.WebSockets.Tasks { }
namespace GARLEZO.Client.Tools { }
namespace GARLEZO.Client.ViewHelps { }
namespace GARLEZO.Client.ViewModels.Wins.Loaders { }
namespace GARLEZO.Client.Views.App { }
namespace GARLEZO.Client.Views.Widgets { }
