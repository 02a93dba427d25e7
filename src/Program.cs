/*
 * Either prints a lookup result for each argument as a phone number, or, when the first argument
 * names an OperationType, loads the listed txt files and exports them to a directory.
 * CommonHelper's callbacks are wired to the console and capture the load result before
 * BatchLoadData runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhoneAttributionDist
{
    /// <summary>
    /// 控制台入口
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 号码查询，或按 pro|att|dou 加载txt文件并区分导出
        /// </summary>
        /// <param name="args">号码列表，或 区分方式 [-flat] 导出目录 文件列表</param>
        /// <returns>0 成功，1 出错</returns>
        public static int Main(string[] args)
        {
            // Export mode only when the first argument exactly matches an OperationType name;
            // otherwise every argument is treated as a number.
            bool isExport = args.Length > 0 && Enum.GetNames(typeof(OperationType)).Contains(args[0]);
            // "-flat" moves the directory to index 2, e.g. "pro -flat out a.txt" gives out; it
            // also turns off isMkDir.
            int dirIndex = isExport && args.Length > 1 && args[1] == "-flat" ? 2 : 1;
            // Files may be empty: "pro out" passes.
            if (args.Length == 0 || (isExport && args.Length <= dirIndex))
            {
                Console.WriteLine("号码查询：PhoneAttributionDist 号码 [号码...]");
                Console.WriteLine("区分导出：PhoneAttributionDist pro|att|dou [-flat] 导出目录 文件 [文件...]");
                return 1;
            }
            bool loadOk = false;
            CommonHelper helper = new CommonHelper();
            helper.UpdateInfo = (msg, isClear) => { if (!isClear) Console.WriteLine(msg); };
            // Exit code depends on this callback; if it never fires, the result is 1.
            helper.loadResult = result => loadOk = result;
            helper.updatePath = path => Console.WriteLine("导出位置：" + path);
            if (!isExport)
            {
                foreach (string phonenum in args)
                {
                    Console.WriteLine(phonenum + " " + helper.OneNumLookup(phonenum));
                }
                return 0;
            }
            helper.opType = Enum.Parse<OperationType>(args[0]);
            helper.isMkDir = dirIndex == 1;
            helper.ExportDir = args[dirIndex];
            List<string> pathList = new List<string>();
            foreach (string path in args.Skip(dirIndex + 1))
            {
                // Skipped non-txt files do not affect the exit code.
                if (CheckFileTypeHelper.CheckFileExpandedName(path) == ".txt")
                {
                    pathList.Add(path);
                }
                else
                {
                    helper.UpdateInfo("只支持txt文件：" + path);
                }
            }
            helper.OldDataPath = pathList.ToArray();
            helper.BatchLoadData();
            return loadOk ? 0 : 1;
        }
    }
}
