/*
 * Picks a data-center line by speed test. Candidates on the caller's ISP are tested first, all in
 * parallel. Lines on other ISPs are tested only when that round finds no successful line at or
 * above the speed threshold. The faster successful result of the two rounds is returned. Each line
 * is tested by its own SpeedTestItem, and every per-line outcome is written to the log.
 */
using SolreRa.Shared;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;

namespace GARLEZO.Renders.WebItems.Servers
{
    /// <summary>
    /// 最优线路选择器 - 多线路测速管理
    /// </summary>
    internal class OptimalLineSelector
    {
        /// <summary>
        /// 默认最低速度阈值（MB/s）
        /// </summary>
        public const double DefaultMinSpeedThresholdMBps = 5.0;

        /// <summary>
        /// Threshold in MB/s. A same-ISP result at exactly this speed is accepted without testing
        /// other ISPs, because the check below is strictly less-than.
        /// </summary>
        private readonly double _minSpeedThreshold;
        private readonly int _testDataSizeBytes;

        /// <summary>
        /// 创建最优线路选择器
        /// </summary>
        /// <param name="minSpeedThreshold">最低速度阈值（MB/s），默认5.0</param>
        /// <param name="testDataSizeBytes">测速数据大小（字节），默认1MB</param>
        public OptimalLineSelector(
            double minSpeedThreshold = DefaultMinSpeedThresholdMBps,
            int testDataSizeBytes = SpeedTestItem.DefaultTestDataSizeBytes)
        {
            _minSpeedThreshold = minSpeedThreshold;
            _testDataSizeBytes = testDataSizeBytes;
        }

        /// <summary>
        /// 测试所有候选线路并选择最优线路
        /// </summary>
        /// <param name="dataCenterId">数据中心ID</param>
        /// <param name="candidates">候选线路列表</param>
        /// <param name="currentISP">当前ISP运营商</param>
        /// <returns>最优线路的测速结果</returns>
        public async Task<SpeedTestResultModel> SelectOptimalLineAsync(
            int dataCenterId,
            List<SpeedTestCandidateModel> candidates,
            ISPCate currentISP)
        {
            if (candidates == null || candidates.Count == 0)
            {
                return new SpeedTestResultModel
                {
                    IsSuccess = false,
                    ErrorMessage = "No candidate lines available"
                };
            }

            // 分离同一运营商 and 非同一运营商的线路
            var sameISPlines = candidates.Where(c => c.ISP == currentISP).ToList();
            // Each candidate lands in exactly one of the two lists, split on equality with
            // currentISP.
            var otherISPlines = candidates.Where(c => c.ISP != currentISP).ToList();

            // 第一步：测试同一运营商的线路
            SpeedTestResultModel bestResult = null;

            // With no same-ISP candidates, bestResult stays null, which forces the other-ISP round
            // below.
            if (sameISPlines.Count > 0)
            {
                bestResult = await TestLinesParallelAsync(sameISPlines, dataCenterId);
            }

            // 如果同一运营商中没有找到速度足够高的线路，继续尝试其他运营商
            if (bestResult == null || !bestResult.IsSuccess || bestResult.SpeedMBps < _minSpeedThreshold)
            {
                if (otherISPlines.Count > 0)
                {
                    var otherResult = await TestLinesParallelAsync(otherISPlines, dataCenterId);

                    // 比较结果，选择速度更快的
                    if (otherResult != null && otherResult.IsSuccess)
                    {
                        // A successful other-ISP result replaces the same-ISP one when it is
                        // strictly faster or when the first round had nothing. A same-ISP result
                        // below the threshold is kept if it is still the faster one.
                        if (bestResult == null || !bestResult.IsSuccess || otherResult.SpeedMBps > bestResult.SpeedMBps)
                        {
                            bestResult = otherResult;
                        }
                    }
                }
            }

            // 如果所有测速都失败，返回失败结果
            if (bestResult == null)
            {
                // Reached when the same-ISP round produced nothing and the other-ISP round either
                // produced nothing or had no candidates.
                return new SpeedTestResultModel
                {
                    IsSuccess = false,
                    ErrorMessage = "All speed tests failed"
                };
            }

            // Only a successful result gets here, since TestLinesParallelAsync returns either a
            // successful result or null. It can still be below the threshold when nothing faster
            // was found.
            return bestResult;
        }

        /// <summary>
        /// 并行测试多条线路
        /// </summary>
        private async Task<SpeedTestResultModel> TestLinesParallelAsync(
            List<SpeedTestCandidateModel> lines,
            int dataCenterId)
        {
            // Every test is started before any is awaited, so they run together and a round lasts
            // as long as its slowest line. WhenAll rethrows if any test throws.
            var testTasks = lines.Select(line => TestSingleLineAsync(line, dataCenterId)).ToList();
            var results = await Task.WhenAll(testTasks);

            // 输出每条测速线路日志
            foreach (var result in results)
            {
                // SpeedResult is created in the SpeedTestItem constructor, so no entry here is
                // null.
                if (result.IsSuccess)
                {
                    Logger.Info.LogFast("【线路测速】测速完成", new LoggerArgs(new object[] {
                        $"dc:{dataCenterId}",
                        $"ip:{result.IP}",
                        $"port:{result.Port}",
                        $"server:{result.ServerId}",
                        $"isp:{result.ISP}",
                        $"speed:{result.SpeedMBps:F2} MB/s",
                        $"latency:{result.LatencyMs}ms" }));
                }
                else
                {
                    Logger.Info.LogFast("【线路测速】测速失败", new LoggerArgs(new object[] {
                        $"dc:{dataCenterId}",
                        $"ip:{result.IP}",
                        $"port:{result.Port}",
                        $"server:{result.ServerId}",
                        $"isp:{result.ISP}",
                        $"error:{result.ErrorMessage}" }));
                }
            }

            // 选择速度最快的成功结果
            var bestResult = results
                .Where(r => r.IsSuccess)
                .OrderByDescending(r => r.SpeedMBps)
                .FirstOrDefault();

            // Returns null when no line in the batch succeeded. Equal speeds keep candidate order,
            // because OrderByDescending is stable.
            return bestResult;
        }

        /// <summary>
        /// 测试单条线路
        /// </summary>
        private async Task<SpeedTestResultModel> TestSingleLineAsync(
            SpeedTestCandidateModel line,
            int dataCenterId)
        {
            // Each line gets its own SpeedTestItem, so stopwatches and results are never shared
            // between parallel tests.
            var speedTest = new SpeedTestItem(
                line.IP,
                line.Port,
                dataCenterId,
                line.ISP,
                line.ServerId,
                _testDataSizeBytes);

            await speedTest.StartAsync();

            return speedTest.SpeedResult;
        }
    }
}
