/*
 * Records click-tracking points in memory. The public Add methods turn their arguments into
 * strings and pass a numeric handle to PushHandle. PushHandle keeps the point only if its handle
 * is in SavedHandleList, then appends it with a server-time stamp to the static EmbeddedCached
 * list.
 */
using Newtonsoft.Json.Linq;
using GARLEZO.Basic.Services.Extends;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.Services
{
    /// <summary>
    /// 记录用户埋点的点击情况
    /// </summary>
    public class EmbeddedService
    {
        /// <summary>
        /// 渲染下载
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="index"></param>
        public static void AddFrameDownloadPoint(long taskid, int index)
        {
            PushHandle(1005, taskid.ToString(), index.ToString());
        }
        public static void AddDownloadCatePoint(int downloadCate, bool init)
        {
            PushHandle(1006, downloadCate.ToString(), init ? "init" : "change");
        }

        /// <summary>
        /// 需要持久化的埋点
        /// </summary>
        static List<int> SavedHandleList = new List<int>()
        {
            /// 新增下载渲染图埋点
            1005,
            /// 新增修改下载目录事件埋点
            1006
        };

        /// <summary>
        /// Shared by all callers for the life of the process; entries are only ever appended here.
        /// </summary>
        static List<EmbeddedPointSavedModel> EmbeddedCached = new List<EmbeddedPointSavedModel>();

        static void PushHandle(int handle, string data, string dataex)
        {
            // Handles outside SavedHandleList are dropped silently; both handles that the Add
            // methods use are listed.
            if (!SavedHandleList.Contains(handle))
            {
                return;
            }

            EmbeddedCached.Add(new EmbeddedPointSavedModel()
            {
                Handle = handle,
                Data = data,
                DataEx = dataex,
                Time = DateTime.Now.GetServerTime()
            });
        }
    }

    /// <summary>
    /// 需要持久化的埋点
    /// </summary>
    class EmbeddedPointSavedModel
    {
        public int Handle { get; set; }
        public long Time { get; set; }
        public string Data { get; set; }
        public string DataEx { get; set; }
    }
}
