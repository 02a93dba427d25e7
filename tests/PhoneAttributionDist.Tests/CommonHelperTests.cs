/*
 * Runs xUnit tests against CommonHelper's single lookup, batch loading and export, against
 * CheckFileTypeHelper, and against Program.Main. Each test instance gets its own temporary
 * directory, which Dispose deletes together with everything written into it. Run connects the
 * helper's callbacks to msgList, loadOk and exportPath, sets the inputs and calls BatchLoadData.
 * Exported then reads back every file under the export path that the helper reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PhoneAttributionDist.Tests
{
    /// <summary>
    /// 各项功能的测试；同一个类中的测试依次执行，Main 的测试可安全替换控制台输出
    /// </summary>
    public class CommonHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty directory
        /// of its own.
        /// </summary>
        private readonly string tempDir = Directory.CreateTempSubdirectory().FullName;
        private readonly List<string> msgList = new List<string>();
        /// <summary>
        /// This stays null if loadResult is never invoked, so Assert.True and Assert.False also
        /// fail when no result is reported.
        /// </summary>
        private bool? loadOk;
        private string exportPath;

        public void Dispose() => Directory.Delete(tempDir, true);

        private string WriteTxt(string name, params string[] lines)
        {
            string path = Path.Combine(tempDir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private CommonHelper Run(OperationType opType, bool isMkDir, params string[] paths)
        {
            CommonHelper helper = new CommonHelper();
            // The callbacks must be set before BatchLoadData, because the tests see results only
            // through them; the isClear flag is ignored here.
            helper.UpdateInfo = (msg, isClear) => msgList.Add(msg);
            helper.loadResult = result => loadOk = result;
            helper.updatePath = path => exportPath = path;
            helper.OldDataPath = paths;
            helper.opType = opType;
            helper.isMkDir = isMkDir;
            // Keeping the output under tempDir lets Dispose remove it as well; the export path the
            // tests read is the one reported through updatePath.
            helper.ExportDir = Path.Combine(tempDir, "out");
            helper.BatchLoadData();
            return helper;
        }

        /// <summary>
        /// 导出目录下的文件（相对路径）及其各行
        /// </summary>
        private Dictionary<string, string[]> Exported() =>
            Directory.GetFiles(exportPath, "*", SearchOption.AllDirectories)
                .ToDictionary(f => Path.GetRelativePath(exportPath, f).Replace('\\', '/'), f => File.ReadAllLines(f).OrderBy(l => l).ToArray());

        [Fact]
        public void OneNumLookup_GivesProvinceCityCarrierAreaCode()
        {
            CommonHelper helper = new CommonHelper();
            Assert.Equal("北京--北京--移动--010", helper.OneNumLookup("13800138000"));
            Assert.Equal("上海--上海--电信虚拟运营商--021", helper.OneNumLookup("17000001234"));
            Assert.Equal("------", helper.OneNumLookup("abc"));
        }

        [Fact]
        public void BatchLoad_DropsRepeatsAcrossFilesAndReportsCounts()
        {
            // The third line repeats the first with trailing spaces. The expected "3 loaded, 2
            // kept" requires trimming before duplicates are dropped.
            string a = WriteTxt("a.txt", "13800138000", "18600001111", "13800138000  ");
            // 18600001111 already appeared in a.txt, so only 18920001234 counts here; 2 + 1 gives
            // the 3 exported lines.
            string b = WriteTxt("b.txt", "18600001111", "18920001234");
            Run(OperationType.dou, true, a, b);
            Assert.True(loadOk);
            Assert.Contains("【a.txt】共加载 3 条数据，成功加载 2 条数据。", msgList);
            Assert.Contains("【b.txt】共加载 2 条数据，成功加载 1 条数据。", msgList);
            Assert.Equal(3, Exported().Values.Sum(lines => lines.Length));
        }

        [Fact]
        public void Export_Dou_WritesProvinceFoldersWithCarrierFiles()
        {
            // The four numbers fall into Beijing mobile, Beijing unicom, Guangdong mobile and
            // Guangdong telecom, so each province-carrier file ends in the count 1.
            Run(OperationType.dou, true, WriteTxt("a.txt", "13800138000", "18600001111", "13912345678", "18920001234"));
            Dictionary<string, string[]> files = Exported();
            // Ordinal ordering keeps the expected key order independent of the current culture.
            Assert.Equal(new[] { "北京/北京-移动-1.txt", "北京/北京-联通-1.txt", "广东/广东-电信-1.txt", "广东/广东-移动-1.txt" }, files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "18920001234" }, files["广东/广东-电信-1.txt"]);
        }

        /// <summary>
        /// With isMkDir true, each province file sits in a folder named after the province; with
        /// false, the files sit directly in the export path.
        /// </summary>
        [Theory]
        [InlineData(true, "北京/北京-2.txt", "广东/广东-1.txt")]
        [InlineData(false, "北京-2.txt", "广东-1.txt")]
        public void Export_Pro_WritesOneFilePerProvince(bool isMkDir, string beijing, string guangdong)
        {
            // Two Beijing numbers give the suffix 2 and one Guangdong number gives the suffix 1.
            Run(OperationType.pro, isMkDir, WriteTxt("a.txt", "13800138000", "18600001111", "18920001234"));
            Dictionary<string, string[]> files = Exported();
            Assert.Equal(new[] { beijing, guangdong }, files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "13800138000", "18600001111" }, files[beijing]);
        }

        [Fact]
        public void Export_Att_GroupsByCarrierWithUnknownAndMalformedUnder格式错误()
        {
            // 19900000000 has seven digits but no matching prefix, and 138abc is not numeric; both
            // land in 格式错误, giving the count 2.
            Run(OperationType.att, true, WriteTxt("a.txt", "13800138000", "13912345678", "18600001111", "19900000000", "138abc"));
            Dictionary<string, string[]> files = Exported();
            Assert.Equal(new[] { "格式错误-2.txt", "移动-2.txt", "联通-1.txt" }, files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "138abc", "19900000000" }, files["格式错误-2.txt"]);
        }

        [Fact]
        public void BatchLoad_MissingFileReportsFailure()
        {
            // A path that does not exist must report false, end with an error message and never
            // call updatePath, so exportPath stays null.
            Run(OperationType.dou, true, Path.Combine(tempDir, "missing.txt"));
            Assert.False(loadOk);
            Assert.StartsWith("加载数据出错", msgList.Last());
            Assert.Null(exportPath);
        }

        [Fact]
        public void CheckFileType_GivesExtensionAndFirstTwoBytes()
        {
            string png = Path.Combine(tempDir, "a.png");
            // The expected "13780" is the first two bytes, 137 and 80, written in decimal and
            // joined.
            File.WriteAllBytes(png, new byte[] { 137, 80, 78, 71 });
            Assert.Equal(".png", CheckFileTypeHelper.CheckFileExpandedName(png));
            Assert.Equal("13780", CheckFileTypeHelper.CheckFileType(png));
        }

        [Fact]
        public void Main_ExportsTxtFilesAndNamesTheOthers()
        {
            string txt = WriteTxt("a.txt", "13800138000", "18600001111");
            string csv = WriteTxt("b.csv", "18920001234");
            string outDir = Path.Combine(tempDir, "out");
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Main's console output is captured here; the finally block restores the real writer
            // even if Main throws.
            Console.SetOut(output);
            int exitCode;
            try
            {
                // With "-flat" the export has no province folders. The csv is only reported, so
                // its number is never exported and the single subdirectory holds just 北京-2.txt.
                exitCode = Program.Main(new[] { "pro", "-flat", outDir, txt, csv });
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(0, exitCode);
            Assert.Contains("只支持txt文件：" + csv, output.ToString());
            string[] files = Directory.GetFiles(Directory.GetDirectories(outDir).Single());
            Assert.Equal("北京-2.txt", Path.GetFileName(files.Single()));
        }
    }
}
