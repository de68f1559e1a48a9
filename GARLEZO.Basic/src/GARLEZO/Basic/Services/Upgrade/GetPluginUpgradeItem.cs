using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Basic.Services.Upgrade
{
	/// <summary>
	/// 获取插件升级信息: the versions of the plugins of one kind for one client type.
	/// </summary>
	public class GetPluginUpgradeItem : ApiBasicItemResultData<List<UpgradeModel>>
	{
		public GetPluginUpgradeItem(int appType, int pluginType)
		{
			SetParamter("type", pluginType.ToString());
			SetParamter("apptype", appType.ToString());
			SetParamter("count", "20");
			// The plugin level the client stored at login lets the server filter as it does for
			// the client's own versions.
			var loginModel = LocalStorage.GetLoginModel();
			if (loginModel?.Properties != null && loginModel.Properties.ContainsKey("plugin_level"))
			{
				SetParamter("level", loginModel.Properties["plugin_level"]);
			}
			Url = "/api/v1/version/client/get";
		}
	}
}
