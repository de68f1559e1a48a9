namespace GARLEZO.Renders.Services.App
{
    using GARLEZO.Basic.Services.App;
    using GARLEZO.Renders.WebItems.Profiles;
    using System;
    using System.Collections.Generic;
    using GARLEZO.Renders.Models.Tasks;

    /// <summary>
    /// App contract for the render client; AddTask takes a list of plugin task models.
    /// </summary>
    public interface IRenderApp : IApp<UserInfoModel>
    {
        Action<List<PluginAddTaskModel>> AddTask { get; set; }
    }
}
