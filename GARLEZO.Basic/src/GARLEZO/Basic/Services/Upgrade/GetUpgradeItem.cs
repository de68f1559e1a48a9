/*
 * Builds the version-list request for one client category. It asks for up to 20 entries and adds
 * the stored login's level property when one is present. The completion handler later passes the
 * computed upgrade details to Callback.
 */
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Basic.Services.Upgrade
{
	/// <summary>
	/// 获取升级信息基础服务
	/// </summary>
	public class GetUpgradeItem : ApiBasicItemResultData<List<UpgradeModel>>
	{
		/// <summary>
		/// 是否忽略提示
		/// </summary>
		public bool IsNoTipIgnore
		{
			get;set;
		}

		/// <summary>
		/// 最新版本
		/// </summary>
		public static string LastVersion { get; set; }

		/// <summary>
		/// 构造函数
		/// </summary>
		public GetUpgradeItem(int cate)
		{
			SetParamter("type", cate.ToString());
			//获取多个版本列表
			SetParamter("count", "20");
			var loginModel = LocalStorage.GetLoginModel();
			if (loginModel != null && loginModel.Properties != null)
			{
				if (loginModel.Properties.ContainsKey("level"))
				{
					SetParamter("level", loginModel.Properties["level"]);
				}
			}
			Url = "/api/v1/version/client/get";
		}

		/// <summary>
		/// Receives, in order: must-upgrade, ignore bypass, version, logs, file, size and formatted
		/// time.
		/// </summary>
		public System.Action<bool, bool, string, string, string, string, string> Callback { get; set; }
	}
}
