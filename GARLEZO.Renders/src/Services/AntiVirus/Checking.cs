using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GARLEZO.Renders.Services.AntiVirus
{
    /// <summary>
    /// 检查病毒
    /// </summary>
    public class Checking
    {
        /// <summary>
        /// Set by Stop from another thread. The scan loops check it between files and between lines
        /// and stop early, returning what has been found so far.
        /// </summary>
        public static bool IsToStop { get; private set; }

        /// <summary>
        /// 处理多纬度数据
        /// </summary>
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(IEnumerable<IEnumerable<T>> sequences)
        {
            // Seeding with one empty sequence makes each step extend every partial tuple by one
            // item. For example, {a,b} × {1,2} gives a1, a2, b1, b2. Any empty inner list makes
            // the whole product empty, and an empty outer list gives one empty tuple.
            IEnumerable<IEnumerable<T>> emptyProduct = new[] { Enumerable.Empty<T>() };
            return sequences.Aggregate(emptyProduct,
                              (accumulator, sequence) =>
                              from accseq in accumulator
                              from item in sequence
                              select accseq.Concat(new[] { item }));
        }
        /// <summary>
        /// 检查
        /// </summary>
        /// <returns></returns>
        public static async Task<Dictionary<VirusType, List<string>>> Do(Action<string> handleFileCallBack)
        {
            // Clears any earlier Stop, so each call starts a fresh scan.
            IsToStop = false;
            return await Task.Run(() =>
            {
                string cFilePath = "";
                try
                {
                    // Waits five seconds before the scan starts.
                    System.Threading.Thread.Sleep(5000);
                    // Each of these environment variables holds one or more 3ds Max install
                    // folders separated by ';'. Because the Format below has no separator after
                    // {0}, each folder is expected to end with a backslash.
                    string[] maxEvns = new[] {
                        "ADSK_3DSMAX_x64_2012",
                        "ADSK_3DSMAX_x64_2013",
                        "ADSK_3DSMAX_x64_2014",
                        "ADSK_3DSMAX_x64_2015",
                        "ADSK_3DSMAX_x64_2016",
                        "ADSK_3DSMAX_x64_2017",
                        "ADSK_3DSMAX_x64_2018",
                    };
                    List<string> maxPaths = new List<string>();

                    foreach (var evn in maxEvns)
                    {
                        var val = Environment.GetEnvironmentVariable(evn);
                        if (!string.IsNullOrEmpty(val))
                        {
                            maxPaths.AddRange(val.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }

                    var attackedList = new List<DModel>();
                    // Builds the candidate file paths from user profile × version folder ×
                    // language × extension. That is 7 × 2 × 3 = 42 paths per profile. The
                    // USERPROFILE value is assumed to be set; a null value would throw here and
                    // the whole method would return null.
                    attackedList.Add(new DModel
                    {
                        Format = @"{0}\AppData\Local\Autodesk\3dsMax\{1}\{2}\scripts\startup\vrdematcleanbeta.{3}",
                        Params = new List<List<string>> {
                        Environment.GetEnvironmentVariable("USERPROFILE").Split(new[]{ ';'},StringSplitOptions.RemoveEmptyEntries).ToList(),
                        new List<string> { "2012 - 64bit", "2013 - 64bit", "2014 - 64bit", "2015 - 64bit", "2016 - 64bit", "2017 - 64bit", "2018 - 64bit" },
                        new List<string> { "enu", "chs" },
                        new List<string> { "ms","mse","msex" } }
                    }); ;
                    var dangerList = new Dictionary<VirusType, List<string>>();


                    List<string> attaced = new List<string>();
                    var sChar = 0;
                    // A trailing dot count that goes from 0 to 3 and back on each callback, used
                    // as a progress animation.
                    var sChs = new[] { "", ".", "..", "..." };

                    foreach (var item in attackedList)
                    {
                        foreach (var proItem in CartesianProduct(item.Params))
                        {
                            if (IsToStop)
                            {
                                break;
                            }

                            cFilePath = string.Format(item.Format, proItem.ToArray());
                            handleFileCallBack.Invoke(LanguageS.GetConstText("AntiVirus.UserDir") + sChs[(sChar++) % 4]);
                            // A failure checking one path only skips that path, and the scan
                            // continues.
                            try
                            {
                                if (File.Exists(cFilePath))
                                {
                                    attaced.Add(cFilePath);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                    if (attaced.Count > 0)
                    {
                        // Known file paths that were found go under Fixed. Script files found by
                        // the content search below go under Virused. A key is only added when it
                        // has at least one entry.
                        dangerList[VirusType.Fixed] = attaced;
                    }

                    if (!IsToStop)
                    {
                        var maxStarts = new DModel
                        {
                            Format = @"{0}scripts\Startup",
                            Params = new List<List<string>>() { maxPaths }
                        };
                        var malitins = new List<string>();
                        foreach (var proItem in CartesianProduct(maxStarts.Params))
                        {
                            if (IsToStop)
                            {
                                break;
                            }
                            var filepath = string.Format(maxStarts.Format, proItem.ToArray());
                            if (Directory.Exists(filepath))
                            {
                                //遍历ms 脚本
                                foreach (var f in Directory.GetFiles(filepath, "*.ms"))
                                {
                                    if (IsToStop)
                                    {
                                        break;
                                    }
                                    handleFileCallBack.Invoke(f);
                                    // Files are read line by line. The first line that contains
                                    // the assignment, with any of the three spacing forms, marks
                                    // the file, and the rest of that file is not read.
                                    using (var re = new StreamReader(f))
                                    {
                                        while (!re.EndOfStream)
                                        {
                                            if (IsToStop)
                                            {
                                                break;
                                            }
                                            var line = re.ReadLine();
                                            if (line.Contains(@"CRP_AScript=""") ||
                                                line.Contains(@"CRP_AScript =""") ||
                                                line.Contains(@"CRP_AScript = """))
                                            {
                                                malitins.Add(f);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (malitins.Count > 0)
                        {
                            dangerList[VirusType.Virused] = malitins;
                        }

                    }
                    return dangerList;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged with the path last built by the first loop, and
                    // the method returns null instead of a dictionary, so callers must handle
                    // null.
                    Logger.Error.Log(ex.ToString() + "CurrentFile:" + cFilePath);
                    return null;
                }

            });

        }

        public static void Stop()
        {
            IsToStop = true;
        }

        private class DModel
        {
            public string Format { get; set; }
            public List<List<string>> Params { get; set; }
        }
    }
}
