/*
 * Downloads the picture plugin archive, unpacks it with 7-Zip into 3ds Max install folders found
 * in the registry, and records the installed version in LocalStorage. There are two entry points.
 * The network-wide one checks the version first, installs into every detected Max and then records
 * the version. The single-software one cleans one target folder and installs only there. A write
 * probe under Scripts\Startup decides whether 7z runs normally or elevated through "runas". The
 * downloaded archive lives in a per-call GUID temp folder that a finally block always removes, and
 * the version is saved only after at least one extraction exits with code 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARLEZO.Basic;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Basic.Services.WebApis;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace GARLEZO
{
    /// <summary>
    /// 插件安装器
    /// 负责自动安装KX.Picture插件到3ds Max
    /// </summary>
    public static class PluginInstaller
    {
        /// <summary>
        /// 为单个软件下载并安装插件（用于更新驱动后补齐插件）
        /// </summary>
        /// <param name="upgradeModel">升级模型</param>
        /// <param name="targetSoftConfig">目标软件配置</param>
        /// <returns>安装结果</returns>
        public static async Task<PluginInstallResult> DownloadAndInstallPluginForSingleSoftware(
            UpgradeModel upgradeModel, 
            RenderSoftConfig targetSoftConfig)
        {
            // Steps run in a fixed order: download, locate 7z, check the target path, clear the
            // old plugin folder, probe write access, extract, then record the version. Every
            // failure is reported through the returned result rather than thrown, and Message is
            // set only on success while Error is set only on failure.
            var result = new PluginInstallResult();
            
            try
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 开始为 {targetSoftConfig.Name} 从网络下载插件...");
                
                // 下载插件
                var zipFile = await DownloadPlugin(upgradeModel);
                if (string.IsNullOrEmpty(zipFile))
                {
                    result.Success = false;
                    result.Error = "下载插件失败";
                    return result;
                }
                
                // The inner try exists so that the finally below deletes the temp folder on every
                // exit after a download, including the early returns for a missing 7z or a missing
                // target path.
                try
                {
                    // 解压插件到目标软件目录
                    var sevenZipPath = GetSevenZipPath();
                    if (!File.Exists(sevenZipPath))
                    {
                        result.Success = false;
                        result.Error = $"找不到7z.exe: {sevenZipPath}";
                        return result;
                    }
                    
                    // 检查目标路径是否存在
                    if (!Directory.Exists(targetSoftConfig.Path))
                    {
                        result.Success = false;
                        result.Error = $"软件路径不存在: {targetSoftConfig.Path}";
                        return result;
                    }
                    
                    // Old plugin files are removed before extraction so files dropped from the new
                    // archive do not linger. The permission probe that follows recreates any
                    // directories it tests, because HasWritePermission creates missing folders.
                    CleanupPluginDirectory(targetSoftConfig);
                    
                    // 检查是否有权限安装到Max的scripts目录
                    bool installSuccess;
                    // A true result means a test file could be written in every probed folder, so
                    // 7z runs without elevation. Otherwise it is launched with "runas" and the
                    // user sees an elevation prompt.
                    if (HasMaxPluginInstallPermission(targetSoftConfig))
                    {
                        installSuccess = InstallToMaxVersionWithNormalRights(targetSoftConfig, zipFile, sevenZipPath);
                    }
                    else
                    {
                        installSuccess = InstallToMaxVersionWithAdminRights(targetSoftConfig, zipFile, sevenZipPath);
                    }
                    
                    if (installSuccess)
                    {
                        result.Success = true;
                        result.Message = $"成功安装到 {targetSoftConfig.Name}";
                        
                        // 只有在成功安装后才更新插件版本信息
                        UpdatePluginVersionInfo(upgradeModel);
                    }
                    else
                    {
                        result.Success = false;
                        result.Error = $"安装到 {targetSoftConfig.Name} 失败";
                    }
                }
                finally
                {
                    CleanupTempFiles(zipFile);
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                result.Success = false;
                result.Error = $"网络请求失败: {ex.Message}";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Error = $"安装过程出错: {ex.Message}";
            }
            
            return result;
        }

        #region 清理功能

        /// <summary>
        /// 清理插件目录
        /// </summary>
        /// <param name="config">软件配置</param>
        private static void CleanupPluginDirectory(RenderSoftConfig config)
        {
            // Never throws: any failure is logged and installation continues over whatever files
            // remain.
            try
            {
                var pluginInstallDir = GetPluginInstallDir(config.Path, config.SoftType);
                // GetPluginInstallDir returns null for software types other than Max, Maya and
                // C4D, so those are skipped without touching the disk.
                if (string.IsNullOrEmpty(pluginInstallDir)) return;
                
                Console.WriteLine($"[GARLEZO.Picture Plugin] 清理插件目录: {pluginInstallDir}");
                
                if (Directory.Exists(pluginInstallDir))
                { 
                    try
                    {
                        Directory.Delete(pluginInstallDir, true);
                        Console.WriteLine($"[GARLEZO.Picture Plugin] 已清理插件目录: {pluginInstallDir}");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // 如果无法删除整个目录，尝试删除其中的文件和子目录
                        CleanupPluginFiles(pluginInstallDir);
                    }
                }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 清理插件目录失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 清理插件文件（当无法删除整个目录时）
        /// </summary>
        /// <param name="pluginDir">插件目录</param>
        private static void CleanupPluginFiles(string pluginDir)
        {
            try
            {
                // 删除子目录
                var subDirs = Directory.GetDirectories(pluginDir);
                // Subdirectories are removed first and files afterward. Each entry has its own
                // try, so one locked item does not stop the rest.
                foreach (var subDir in subDirs)
                {
                    try
                    {
                        Directory.Delete(subDir, true);
                    }
                    catch
                    {
                        // 忽略单个目录删除失败
                    }
                }
                
                // 删除文件
                var files = Directory.GetFiles(pluginDir);
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // 忽略单个文件删除失败
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 清理插件文件失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 获取插件安装目录
        /// </summary>
        /// <param name="softPath">软件路径</param>
        /// <param name="softType">软件类型</param>
        /// <returns>插件安装目录</returns>
        private static string GetPluginInstallDir(string softPath, RenderSoftType softType)
        {
            // For Max and C4D the folder is named by GetAppName under Scripts\Startup or plugins.
            // For Maya it is the shared bin\plug-ins folder itself, so cleanup for Maya clears
            // that whole folder.
            switch (softType)
            {
                case RenderSoftType.Max:
                    return Path.Combine(softPath, "Scripts", "Startup", GetAppName());
                case RenderSoftType.Maya:
                    return Path.Combine(softPath, "bin", "plug-ins");
                case RenderSoftType.C4D:
                    return Path.Combine(softPath, "plugins", GetAppName());
                default:
                    return null;
            }
        }

        #endregion

        #region 从服务器获取插件升级信息

        /// <summary>
        /// 从服务器获取插件升级信息
        /// </summary>
        /// <param name="appType">应用类型</param>
        /// <param name="pluginType">插件类型</param>
        /// <returns>升级模型，如果获取失败返回null</returns>
        public static async Task<UpgradeModel> GetPluginUpgradeInfoFromServer(int appType = 2, int pluginType = 3)
        {
            // The API item reports through three events. This completion source turns them into
            // one awaitable result, and TrySetResult means only the first event to fire decides
            // the outcome while later ones are ignored.
            var tcs = new TaskCompletionSource<UpgradeModel>();
            
            var apiItem = new GetPluginUpgradeItem(appType, pluginType);
            apiItem.Complated += (sender, e) =>
            {
                try
                {
                    // Any exception while reading the list, such as a null Data, is caught below
                    // and resolves the task to null.
                    if (e.ResultData.Data.Count > 0)
                    {
                        // Test-mode releases are dropped before choosing. If every entry was a
                        // test release the list ends up empty and FirstOrDefault yields null, the
                        // same as "no update".
                        e.ResultData.Data.RemoveAll(m => m.TestMode);
                        
                        // Sorting newest first (right compared with left) lets FirstOrDefault pick
                        // the highest remaining version.
                        e.ResultData.Data.Sort((l, r) => r.Version.CompareTo(l.Version));
                        
                        var upgradeModel = e.ResultData.Data.FirstOrDefault();
                        tcs.TrySetResult(upgradeModel);
                    }
                    else
                    {
                        tcs.TrySetResult(null);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[GARLEZO.Picture Plugin] 解析插件信息失败: {ex.Message}");
                    tcs.TrySetResult(null);
                }
            };
            
            apiItem.Errored += (sender, e) =>
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 获取插件信息失败: {e.RawData}");
                tcs.TrySetResult(null);
            };
            
            apiItem.Exception += (sender, e) =>
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 获取插件信息异常: {e.Exception.Message}");
                tcs.TrySetResult(null);
            };
            
            // The handlers are attached before Start so that a result raised during Start is not
            // missed.
            apiItem.Start();
            
            return await tcs.Task;
        }

        #endregion

        #region 插件安装功能

        /// <summary>
        /// 从网络下载并安装KX.Picture专用插件（使用KX插件系统）
        /// 检测所有已安装的Max版本，为每个版本安装插件
        /// </summary>
        /// <param name="upgradeModel">插件升级模型（UpgradeModel）</param>
        public static async Task DownloadAndInstallKXPicturePluginFromNetwork(UpgradeModel upgradeModel)
        {
            // Returns nothing. Every outcome, from "already current" to a failed download, is
            // reported only to the console.
            try
            {
                Console.WriteLine("[GARLEZO.Picture Plugin] 开始检查插件版本...");
                
                // 检查是否需要更新插件
                if (!ShouldUpdatePlugin(upgradeModel))
                {
                    return;
                }
                
                Console.WriteLine("[GARLEZO.Picture Plugin] 开始从网络下载KX.Picture专用插件...");
                
                // 检测所有Max版本
                var maxInstalls = GetMaxInstallations();
                if (maxInstalls.Count == 0)
                {
                    Console.WriteLine("[GARLEZO.Picture Plugin] 未检测到已安装的3ds Max");
                    return;
                }
                
                Console.WriteLine($"[GARLEZO.Picture Plugin] 检测到 {maxInstalls.Count} 个Max版本");
                
                var zipFile = await DownloadPlugin(upgradeModel);
                if (string.IsNullOrEmpty(zipFile))
                {
                    return;
                }
                
                try
                {
                    // Returns the count of Max installs whose 7z exited with code 0. Zero means
                    // the archive was not applied anywhere, so the version is not recorded.
                    var installSuccess = InstallToAllMaxVersions(maxInstalls, zipFile);
                    
                    if (installSuccess == 0)
                    {
                        Console.WriteLine("[GARLEZO.Picture Plugin] 所有Max版本都安装失败，不更新插件版本信息");
                        return;
                    }
                    
                    Console.WriteLine($"[GARLEZO.Picture Plugin] 成功安装到 {installSuccess} 个Max版本");
                    Console.WriteLine("[GARLEZO.Picture Plugin] Max配置已更新");
                    
                    // 只有在至少有一个Max版本安装成功后才更新插件版本信息
                    UpdatePluginVersionInfo(upgradeModel);
                    
                    Console.WriteLine("[GARLEZO.Picture Plugin] GARLEZO.Picture插件网络安装完成");
                }
                finally
                {
                    CleanupTempFiles(zipFile);
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 网络请求失败: {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 安装过程出错: {ex.Message}");
                Console.WriteLine($"[GARLEZO.Picture Plugin] 详细错误: {ex.ToString()}");
            }
        }

        /// <summary>
        /// 检查是否需要更新插件
        /// </summary>
        /// <param name="upgradeModel">升级模型</param>
        /// <returns>是否需要更新</returns>
        private static bool ShouldUpdatePlugin(UpgradeModel upgradeModel)
        {
            // The fallback key must match the PluginId fallback in UpdatePluginVersionInfo, so the
            // version saved after an install is the one read back here.
            var localInfo = LocalStorage.GetPluginUpgradeInfo(upgradeModel.Software ?? "kx.picture.plugin");
            if (localInfo != null)
            {
                var localVersion = localInfo.NewVersion;
                var serverVersion = upgradeModel.Version?.ToString();
                
                Console.WriteLine($"[GARLEZO.Picture Plugin] 本地版本: {localVersion}, 服务器版本: {serverVersion}");
                
                // An update is skipped only when both versions exist, both parse as
                // System.Version, and local is at least server. No stored info, an empty value or
                // an unparsable string all lead to an update.
                if (!string.IsNullOrEmpty(localVersion) && !string.IsNullOrEmpty(serverVersion))
                {
                    if (System.Version.TryParse(localVersion, out var localVer) && 
                        System.Version.TryParse(serverVersion, out var serverVer))
                    {
                        // Comparison is by numeric parts, not text. For example local "1.2.0"
                        // against server "1.10.0" compares minor 2 with 10, so an update happens,
                        // while a string comparison would have put "1.2.0" later.
                        if (localVer >= serverVer)
                        {
                            Console.WriteLine($"[GARLEZO.Picture Plugin] 本地版本 {localVersion} 已是最新，无需更新");
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// 获取所有已安装的Max版本
        /// </summary>
        /// <returns>Max安装列表</returns>
        private static List<RenderSoftConfig> GetMaxInstallations()
        {
            // Receives the scan's progress marker, which stays here and is not returned.
            string exLineNo = "";
            var farmSoftConfigs = GetRenderSoftConfigList(ref exLineNo);
            // Only Max entries are kept. GetRenderSoftConfigList reads only the 3dsmax registry
            // key, so this acts as a type guard.
            return farmSoftConfigs.Where(x => x.SoftType == RenderSoftType.Max).ToList();
        }
        
        /// <summary>
        /// 下载插件
        /// </summary>
        /// <param name="upgradeModel">升级模型</param>
        /// <returns>下载的文件路径，失败返回null</returns>
        private static async Task<string> DownloadPlugin(UpgradeModel upgradeModel)
        {
            // A GUID folder per call keeps concurrent or repeated downloads apart.
            // CleanupTempFiles deletes the zip's parent folder, which is this whole folder.
            var tempDir = Path.Combine(Path.GetTempPath(), "KXPicturePluginInstall_" + Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);
            var zipFile = Path.Combine(tempDir, "kx_picture_plugin.zip");
            
            // BuildDownloadUrl runs outside the try below, so a null File throws to the caller
            // instead of returning null.
            var downloadUrl = BuildDownloadUrl(upgradeModel.File);
            Console.WriteLine($"[GARLEZO.Picture Plugin] 下载URL: {downloadUrl}");
            
            try
            {
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    // The ten-minute timeout covers the whole request. GetAsync by default reads
                    // the full body before returning, so a slow large archive counts against it.
                    httpClient.Timeout = TimeSpan.FromMinutes(10);
                    
                    var response = await httpClient.GetAsync(downloadUrl);
                    // Non-success status codes throw here and land in the catch, which turns them
                    // into a null return.
                    response.EnsureSuccessStatusCode();
                    
                    using (var fs = new FileStream(zipFile, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(fs);
                    }
                }
                
                Console.WriteLine($"[GARLEZO.Picture Plugin] 下载完成: {zipFile}");
                return zipFile;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 下载失败: {ex.Message}");
                // Removes the partly written zip and its GUID folder, so a failed download leaves
                // nothing in the temp directory.
                CleanupTempFiles(zipFile);
                return null;
            }
        }
        
        /// <summary>
        /// 构建下载URL
        /// </summary>
        /// <param name="relativeUrl">相对URL</param>
        /// <returns>完整URL</returns>
        private static string BuildDownloadUrl(string relativeUrl)
        {
            // "http" matches both http and https, so absolute links are used unchanged.
            if (relativeUrl.StartsWith("http"))
            {
                return relativeUrl;
            }
            
            var baseUrl = ApiBasic.BuilderDefaultHost();
            
            // Exactly one slash joins base and path. For example base "B/" becomes "B", then
            // "f.zip" gives "B/f.zip" and "/f.zip" also gives "B/f.zip".
            if (baseUrl.EndsWith("/"))
                baseUrl = baseUrl.TrimEnd('/');
            
            if (relativeUrl.StartsWith("/"))
                return baseUrl + relativeUrl;
            else
                return baseUrl + "/" + relativeUrl;
        }
        
        /// <summary>
        /// 安装到所有Max版本
        /// </summary>
        /// <param name="maxInstalls">Max安装列表</param>
        /// <param name="zipFile">插件文件</param>
        /// <returns>成功安装的数量</returns>
        private static int InstallToAllMaxVersions(List<RenderSoftConfig> maxInstalls, string zipFile)
        {
            int successCount = 0;
            var sevenZipPath = GetSevenZipPath();
            
            if (!File.Exists(sevenZipPath))
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 错误: 找不到7z.exe: {sevenZipPath}");
                return 0;
            }
            
            // Two passes: the first records write access per install path, and the second installs
            // using one mode for the whole list.
            bool needAdminForSomePaths = false;
            var pathPermissions = new Dictionary<string, bool>();
            
            foreach (var maxInstall in maxInstalls)
            {
                if (!Directory.Exists(maxInstall.Path))
                {
                    Console.WriteLine($"[GARLEZO.Picture Plugin] 警告: Max路径不存在 {maxInstall.Path}");
                    // Missing paths still get an entry in the dictionary. Keys are paths, so two
                    // installs with the same path share one entry.
                    pathPermissions[maxInstall.Path] = false;
                    continue;
                }
                
                var hasPermission = HasMaxPluginInstallPermission(maxInstall);
                pathPermissions[maxInstall.Path] = hasPermission;
                
                if (!hasPermission)
                {
                    needAdminForSomePaths = true;
                }
                
                Console.WriteLine($"[GARLEZO.Picture Plugin] {maxInstall.Name} 权限检查: {(hasPermission ? "有权限" : "需要管理员权限")}");
            }
            
            // If even one path fails the probe, every install goes through elevated extraction,
            // and each one starts its own "runas" 7z process.
            if (needAdminForSomePaths)
            {
                Console.WriteLine("[GARLEZO.Picture Plugin] 检测到部分路径需要管理员权限，将统一申请管理员权限进行安装");
                
                foreach (var maxInstall in maxInstalls)
                {
                    if (pathPermissions.ContainsKey(maxInstall.Path))
                    {
                        if (InstallToMaxVersionWithAdminRights(maxInstall, zipFile, sevenZipPath))
                        {
                            successCount++;
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("[GARLEZO.Picture Plugin] 所有路径都有权限，使用普通权限进行安装");
                
                foreach (var maxInstall in maxInstalls)
                {
                    if (pathPermissions.ContainsKey(maxInstall.Path))
                    {
                        if (InstallToMaxVersionWithNormalRights(maxInstall, zipFile, sevenZipPath))
                        {
                            successCount++;
                        }
                    }
                }
            }
            
            return successCount;
        }
        
        /// <summary>
        /// 使用管理员权限安装到Max
        /// </summary>
        /// <param name="maxConfig">Max配置</param>
        /// <param name="zipFile">插件文件</param>
        /// <param name="sevenZipPath">7z路径</param>
        /// <returns>是否成功</returns>
        private static bool InstallToMaxVersionWithAdminRights(RenderSoftConfig maxConfig, string zipFile, string sevenZipPath)
        {
            // A result depends only on 7z's exit code. Elevated runs cannot capture output, so
            // Error is empty unless starting the process threw.
            Console.WriteLine($"[GARLEZO.Picture Plugin] 正在为 {maxConfig.Name} 安装插件 (管理员权限)");
            Console.WriteLine($"[GARLEZO.Picture Plugin] 安装路径: {maxConfig.Path}");
            
            var extractResult = ExtractWithAdminRights(sevenZipPath, zipFile, maxConfig.Path);
            
            if (extractResult.Success)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 成功安装到 {maxConfig.Name}");
                return true;
            }
            else
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 安装失败 {maxConfig.Name}");
                Console.WriteLine($"[GARLEZO.Picture Plugin] 错误详情: {extractResult.Error}");
                return false;
            }
        }
        
        /// <summary>
        /// 使用普通权限安装到Max
        /// </summary>
        /// <param name="maxConfig">Max配置</param>
        /// <param name="zipFile">插件文件</param>
        /// <param name="sevenZipPath">7z路径</param>
        /// <returns>是否成功</returns>
        private static bool InstallToMaxVersionWithNormalRights(RenderSoftConfig maxConfig, string zipFile, string sevenZipPath)
        {
            Console.WriteLine($"[GARLEZO.Picture Plugin] 正在为 {maxConfig.Name} 安装插件 (普通权限)");
            Console.WriteLine($"[GARLEZO.Picture Plugin] 安装路径: {maxConfig.Path}");
            
            // The extraction target is the Max root folder, so the folder layout inside the
            // archive decides where the plugin files land.
            var extractResult = ExtractWithNormalRights(sevenZipPath, zipFile, maxConfig.Path);
            
            if (extractResult.Success)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 成功安装到 {maxConfig.Name}");
                return true;
            }
            else
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 安装失败 {maxConfig.Name}");
                Console.WriteLine($"[GARLEZO.Picture Plugin] 错误详情: {extractResult.Error}");
                return false;
            }
        }
        
        /// <summary>
        /// 更新插件版本信息到LocalStorage
        /// </summary>
        /// <param name="upgradeModel">升级模型</param>
        private static void UpdatePluginVersionInfo(UpgradeModel upgradeModel)
        {
            try
            {
                // The PluginId and NewVersion fallbacks match those read in ShouldUpdatePlugin. A
                // null Version is stored as "1.0.0".
                var upgrade = new GARLEZO.Basic.Models.LocalStorage.UpgradeModel()
                {
                    UpdateType = GARLEZO.Basic.Models.LocalStorage.UpgradeType.Right,
                    PluginId = upgradeModel.Software ?? "kx.picture.plugin",
                    NewVersion = upgradeModel.Version?.ToString() ?? "1.0.0",
                    DownloadUrl = BuildDownloadUrl(upgradeModel.File),
                    Properties = new Dictionary<string, string>()
                };
                
                LocalStorage.SavePluginUpgrade(upgrade);
                Console.WriteLine($"[GARLEZO.Picture Plugin] 插件版本信息已更新到LocalStorage: {upgrade.NewVersion}");
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so an install already reported as successful
                // stays successful even if its version was not saved.
                Console.WriteLine($"[GARLEZO.Picture Plugin] 更新版本信息失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 清理临时文件
        /// </summary>
        /// <param name="zipFile">zip文件路径</param>
        private static void CleanupTempFiles(string zipFile)
        {
            try
            {
                // Null or empty input is ignored, because callers pass whatever DownloadPlugin
                // returned.
                if (!string.IsNullOrEmpty(zipFile))
                {
                    // The whole parent folder is deleted, not just the zip. That is the GUID
                    // folder made by DownloadPlugin.
                    var zipDir = Path.GetDirectoryName(zipFile);
                    if (Directory.Exists(zipDir))
                    {
                        Directory.Delete(zipDir, true);
                        Console.WriteLine("[GARLEZO.Picture Plugin] 临时文件已清理");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GARLEZO.Picture Plugin] 清理临时文件失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 检查当前进程是否以管理员权限运行
        /// </summary>
        /// <returns>是否有管理员权限</returns>
        public static bool IsRunningAsAdministrator()
        {
            try
            {
                using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                {
                    var principal = new System.Security.Principal.WindowsPrincipal(identity);
                    // Under UAC a non-elevated process of an administrator account normally
                    // reports false here, because the token in use lacks the Administrators role.
                    return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[权限检测] 检测管理员权限时出错: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 检查是否有写入目录的权限
        /// </summary>
        /// <param name="directoryPath">目录路径</param>
        /// <returns>是否有写入权限</returns>
        public static bool HasWritePermission(string directoryPath)
        {
            try
            {
                // The probe has side effects: a missing directory is created, and any failure to
                // create it counts as no permission.
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // A GUID file name avoids clobbering an existing file. The test file is written
                // and deleted immediately, so only a successful write-and-delete returns true.
                var testFilePath = Path.Combine(directoryPath, $"test_{Guid.NewGuid()}.tmp");
                File.WriteAllText(testFilePath, "权限测试");
                File.Delete(testFilePath);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                Console.WriteLine($"[权限检测] 无权限写入目录: {directoryPath}");
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[权限检测] 检测写入权限时出错: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 检查是否有Max插件安装的写入权限
        /// </summary>
        /// <param name="maxConfig">Max配置</param>
        /// <returns>是否有安装权限</returns>
        public static bool HasMaxPluginInstallPermission(RenderSoftConfig maxConfig)
        {
            try
            {
                var scriptsDir = Path.Combine(maxConfig.Path, "Scripts");
                var startupDir = Path.Combine(scriptsDir, "Startup");
                var targetDir = Path.Combine(startupDir, GetAppName());
                // Folders are probed from parent to child and the first failure returns false.
                // Because each probe creates its folder, a successful check leaves the whole
                // Startup tree in place.
                var pluginTypeDir = Path.Combine(targetDir, GetPluginType() ?? "Pictures");

                var directoriesToCheck = new[] { scriptsDir, startupDir, targetDir, pluginTypeDir };

                foreach (var dir in directoriesToCheck)
                {
                    if (!HasWritePermission(dir))
                    {
                        Console.WriteLine($"[权限检测] Max插件安装路径无写入权限: {dir}");
                        return false;
                    }
                }

                // Optimizers sits under the app folder, not under the Pictures folder, and is
                // probed separately after the main chain.
                var optimizersDir = Path.Combine(targetDir, "Optimizers");
                if (!HasWritePermission(optimizersDir))
                {
                    Console.WriteLine($"[权限检测] Optimizers目录无写入权限: {optimizersDir}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[权限检测] 检测Max插件安装权限时出错: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 以管理员权限执行7z解压
        /// </summary>
        /// <param name="sevenZipPath">7z.exe路径</param>
        /// <param name="zipFile">zip文件路径</param>
        /// <param name="extractPath">解压目标路径</param>
        /// <returns>解压结果</returns>
        public static ExtractResult ExtractWithAdminRights(string sevenZipPath, string zipFile, string extractPath)
        {
            try
            {
                var extractProcess = new System.Diagnostics.Process();
                extractProcess.StartInfo.CreateNoWindow = true;
                // The "runas" verb only works through the shell, so UseShellExecute must be true.
                // That in turn rules out redirecting output, which is why both redirects are off.
                extractProcess.StartInfo.UseShellExecute = true;
                extractProcess.StartInfo.FileName = sevenZipPath;
                // 7z "x" extracts with the archive's folder paths, "-o" (no space before the path)
                // sets the destination, and "-y" answers yes to every prompt, so existing files
                // are overwritten.
                extractProcess.StartInfo.Arguments = $"x \"{zipFile}\" -o\"{extractPath}\" -y";
                extractProcess.StartInfo.Verb = "runas";
                extractProcess.StartInfo.RedirectStandardOutput = false;
                extractProcess.StartInfo.RedirectStandardError = false;

                // If the user declines the elevation prompt, Start throws and the catch returns a
                // failed result carrying the exception message.
                extractProcess.Start();
                extractProcess.WaitForExit();

                return new ExtractResult
                {
                    Success = extractProcess.ExitCode == 0,
                    Output = "",
                    Error = ""
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[权限申请] 以管理员权限执行7z失败: {ex.Message}");
                return new ExtractResult { Success = false, Output = "", Error = ex.Message };
            }
        }

        public static ExtractResult ExtractWithNormalRights(string sevenZipPath, string zipFile, string extractPath)
        {
            try
            {
                var extractProcess = new System.Diagnostics.Process();
                extractProcess.StartInfo.CreateNoWindow = true;
                extractProcess.StartInfo.UseShellExecute = false;
                extractProcess.StartInfo.FileName = sevenZipPath;
                extractProcess.StartInfo.Arguments = $"x \"{zipFile}\" -o\"{extractPath}\" -y";
                extractProcess.StartInfo.RedirectStandardOutput = true;
                extractProcess.StartInfo.RedirectStandardError = true;

                extractProcess.Start();
                // Standard error is drained in the background while standard output is read here.
                // Reading one stream to the end first could stall if 7z fills the other pipe's
                // buffer.
                var errorTask = extractProcess.StandardError.ReadToEndAsync();
                var output = extractProcess.StandardOutput.ReadToEnd();
                var error = errorTask.Result;
                extractProcess.WaitForExit();

                return new ExtractResult
                {
                    Success = extractProcess.ExitCode == 0,
                    Output = output,
                    Error = error
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[解压操作] 普通权限执行7z失败: {ex.Message}");
                return new ExtractResult { Success = false, Output = "", Error = ex.Message };
            }
        }

        /// <summary>
        /// 解压结果
        /// </summary>
        public class ExtractResult
        {
            public bool Success { get; set; }
            public string Output { get; set; }
            /// <summary>
            /// Empty for elevated runs that started, and the exception message when the process
            /// could not be started.
            /// </summary>
            public string Error { get; set; }
        }

        #endregion

        #region 辅助方法

        private static string GetAppName()
        {
            var appNames = new Dictionary<string, string>();
            appNames["kx"] = "quavera";
            appNames["ysx"] = "seltelor";
            appNames["ym"] = "tortetro";
            // The key is the entry executable's file name up to its first dot, lowercased, so
            // "Kx.App.exe" gives "kx". A name with no dot makes Substring throw, and a key not in
            // the table throws KeyNotFoundException.
            var exeFileName = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);
            return appNames[exeFileName.Substring(0, exeFileName.IndexOf(".")).ToLower()];
        }

        private static string GetPluginType()
        {
            // Always the same folder name. HasMaxPluginInstallPermission appends it under the app
            // folder.
            return "Pictures";
        }

        /// <summary>
        /// 7z\7z.exe beside the program; where it is absent (off Windows), the 7z program that the
        /// setting GARLEZO_7Z names, by default Debian's /usr/bin/7z (p7zip-full).
        /// </summary>
        private static string GetSevenZipPath()
        {
            var sevenZipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z", "7z.exe");
            if (!File.Exists(sevenZipPath))
            {
                // The fallback is returned even if that file does not exist. Callers check
                // File.Exists themselves and stop when it is absent.
                sevenZipPath = Environment.GetEnvironmentVariable("GARLEZO_7Z");
                if (string.IsNullOrEmpty(sevenZipPath))
                {
                    sevenZipPath = "/usr/bin/7z";
                }
            }
            return sevenZipPath;
        }

        private static List<RenderSoftConfig> GetRenderSoftConfigList(ref string exLineNo)
        {
            var renderSoftConfigs = new List<RenderSoftConfig>();
            // The head and exLineNo pair act as a progress marker. On a crash the catch appends
            // the exception text to the last marker reached, and after a clean scan it is reset to
            // empty.
            var head = "grscl ";
            Console.WriteLine("loading render soft config list");
            exLineNo = "";

            try
            {
                var registryViews = new List<RegistryView>();
                // On 64-bit Windows both registry views are read, 64-bit first, so installs
                // registered under either view are found.
                if (Environment.Is64BitOperatingSystem)
                {
                    registryViews.Add(RegistryView.Registry64);
                    registryViews.Add(RegistryView.Registry32);
                }
                else
                {
                    registryViews.Add(RegistryView.Registry32);
                }

                Console.WriteLine("registry count = " + registryViews.Count);

                foreach (var registryView in registryViews)
                {
                    var autodeskKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView).OpenSubKey("SOFTWARE\\Autodesk");
                    if (autodeskKey != null)
                    {
                        // Sets both head and exLineNo to "max ". Later markers append numbers, for
                        // example "max " + 81 gives "max 81".
                        exLineNo = head = "max ";
                        var maxKey = autodeskKey.OpenSubKey("3dsmax");
                        if (maxKey != null)
                        {
                            foreach (var item in maxKey.GetSubKeyNames())
                            {
                                exLineNo = head + 4;
                                int version;
                                // Only the first two characters of each 3dsmax subkey name are
                                // read as the version. For example "14.0" gives 14 and "17.0"
                                // gives 17. A name shorter than two characters makes Substring
                                // throw, which ends the whole scan with the entries found so far.
                                if (int.TryParse(item.Substring(0, 2), out version))
                                {
                                    exLineNo = head + 5;
                                    // Subkeys at version 14 or below hold one more level of
                                    // subkeys, and each of those is read as an install. Above 14,
                                    // the version key itself holds the install values.
                                    if (version <= 14)
                                    {
                                        var meKey = maxKey.OpenSubKey(item);
                                        exLineNo = head + 81;
                                        foreach (var me in meKey.GetSubKeyNames())
                                        {
                                            exLineNo = head + 811;
                                            var config = GetMaxPlugin(meKey, me, version);
                                            exLineNo = head + 812;
                                            if (config != null)
                                            {
                                                exLineNo = head + 8121;
                                                // Id is the list count before adding, so Ids run 0,
                                                // 1, 2 in discovery order.
                                                config.Id = renderSoftConfigs.Count;
                                                renderSoftConfigs.Add(config);
                                                exLineNo = head + 8122;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        exLineNo = head + 82;
                                        var config = GetMaxPlugin(maxKey, item, version);
                                        exLineNo = head + 83;
                                        if (config != null)
                                        {
                                            config.Id = renderSoftConfigs.Count;
                                            exLineNo = head + 831;
                                            exLineNo = head + 832;
                                            renderSoftConfigs.Add(config);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                exLineNo = "";
            }
            catch (Exception ex)
            {
                exLineNo = exLineNo + "\n" + ex.ToString();
                Console.WriteLine(ex.ToString());
            }

            return renderSoftConfigs;
        }

        private static RenderSoftConfig GetMaxPlugin(RegistryKey meKey, string item, int version)
        {
            var sub = meKey.OpenSubKey(item);
            // A subkey counts as an install only when a value named exactly "Installdir" exists.
            // ProductName may be missing, which leaves Name null.
            if (sub.GetValueNames().Contains("Installdir"))
            {
                var path = sub.GetValue("Installdir") as string;
                var name = sub.GetValue("ProductName") as string;
                return new RenderSoftConfig
                {
                    Name = name,
                    Path = path,
                    SoftType = RenderSoftType.Max,
                    SoftVersion = version,
                };
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// 渲染软件配置
    /// </summary>
    public class RenderSoftConfig
    {
        /// <summary>
        /// Position of the entry in the list GetRenderSoftConfigList built, starting at 0.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int Status { get; set; }
        public string PluginFolder { get; set; }
        public double Version { get; set; }
        public RenderSoftType SoftType { get; set; }
        /// <summary>
        /// The two-digit number taken from the start of the 3dsmax registry subkey name.
        /// </summary>
        public int SoftVersion { get; set; }
    }
}
