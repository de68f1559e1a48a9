using Conditions.Run.Json.NET;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Renders.WebItems.Kx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GARLEZO.Renders.Services.Extends
{
    /// <summary>
    /// The adverts of the service (GetAdvertItem): which one a place shows, and drawing it.
    /// </summary>
    public static class AdvertEx
    {
        private static List<AdvertModel> adverts = new List<AdvertModel>();
        private static readonly HashSet<long> closedIds = new HashSet<long>();

        /// <summary>
        /// Loads the adverts, then hands each place the first advert that suits it, after the
        /// advert's ShowDelayTime (milliseconds).
        /// </summary>
        public static void StartAdvertService(this Application app, Dictionary<ShowPosition, Action<AdvertModel>> callbacks)
        {
            var item = new GetAdvertItem();
            item.Complated += (s, e) =>
            {
                var list = e.ResultData?.Data ?? new List<AdvertModel>();
                list.Sort(AdvertModelCom.Current);
                adverts = list;
                foreach (var callback in callbacks)
                {
                    var advert = app.GetAdvertModel(callback.Key);
                    if (advert != null)
                    {
                        Task.Delay(TimeSpan.FromMilliseconds(advert.ShowDelayTime)).ContinueWith(t => callback.Value(advert));
                    }
                }
            };
            item.Start();
        }

        /// <summary>
        /// The first enabled, unclosed advert of the place for this client whose condition the
        /// user meets; null when there is none.
        /// </summary>
        public static AdvertModel GetAdvertModel(this Application app, ShowPosition position)
        {
            var iapp = app.GetApp();
            var clientType = iapp?.GetClientType() ?? -1;
            var cs = new ConditionServiceJsonNet
            {
                VariableMap = new Dictionary<string, object> { { "user", iapp?.UserModel }, { "client", iapp?.ClientModel } }
            };
            lock (closedIds)
            {
                return adverts.FirstOrDefault(m =>
                {
                    if (!m.Enable || m.ShowPosition != position || closedIds.Contains(m.Id) || (m.AppType != -1 && m.AppType != clientType))
                    {
                        return false;
                    }
                    cs.Condition = m.ConditionModel;
                    return cs.CalcCodition();
                });
            }
        }

        /// <summary>
        /// Shows the advert's picture (NavigateUrl) in the panel; a click opens TargetUrl.
        /// </summary>
        public static async Task FillAdvertToPanel(this Application app, Panel panel, AdvertModel advert)
        {
            byte[] data;
            using (var client = new HttpClient())
            {
                data = await client.GetByteArrayAsync(advert.NavigateUrl);
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(data);
            bitmap.EndInit();
            var image = new Image() { Source = bitmap, Width = advert.Width, Height = advert.Height, ToolTip = advert.Title };
            if (!string.IsNullOrEmpty(advert.TargetUrl))
            {
                image.Cursor = System.Windows.Input.Cursors.Hand;
                image.MouseLeftButtonUp += (s, e) => WebSiteStart.Start(advert.TargetUrl, advert.Title);
            }
            panel.Children.Clear();
            panel.Children.Add(image);
        }

        /// <summary>
        /// The advert is not offered again while the client runs.
        /// </summary>
        public static void CloseAdvert(this Application app, long id)
        {
            lock (closedIds)
            {
                closedIds.Add(id);
            }
        }
    }
}
