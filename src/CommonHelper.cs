/*
 * Loads phone numbers from text files, drops duplicates, looks each one up in the phone.dat data
 * and writes them out grouped by Province, by CardType, or by both. BatchLoadData drives a run: it
 * reads every path in OldDataPath into OldDataHashSet through LoadOldData and reports per-file
 * counts. It then signals loadResult and calls DistPhoneNum, which looks up each number and picks
 * an export method from opType. The export methods group records with DistByProvince and
 * DistByAttribution and write each group with WriteToTxt. OldDataPath and UpdateInfo must be set
 * first, since several calls invoke UpdateInfo without a null check.
 */
using Phonedata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PhoneAttributionDist
{
    public class CommonHelper
    {
        /// <summary>
        /// Lookup source shared by OneNumLookup and DistPhoneNum, created together with the
        /// instance from the file name phone.dat.
        /// </summary>
        public PhoneData pd = new PhoneData("phone.dat");
        /// <summary>
        /// Replaced on every DistPhoneNum run and holds one record per distinct loaded number.
        /// </summary>
        public List<PhoneData.PhoneRecord> phoneRecordList = new List<PhoneData.PhoneRecord>();
        /// <summary>
        /// Root folder for exports; each run writes into a new subfolder named by the time it
        /// started.
        /// </summary>
        public string ExportDir = @"D:\归属地区分";
        /// <summary>
        /// Input files for BatchLoadData; if this is null, the foreach throws and the run ends with
        /// loadResult(false).
        /// </summary>
        public string[] OldDataPath;
        /// <summary>
        /// Trimmed lines from all input files, so a number repeated within one file or across files
        /// is kept once.
        /// </summary>
        public HashSet<string> OldDataHashSet = new HashSet<string>();

        /// <summary>
        /// When true, the province-based exports write each province into its own subfolder; the
        /// CardType-only export ignores it.
        /// </summary>
        public bool isMkDir = true;
        public OperationType opType=OperationType.dou;
        /// <summary>
        /// The second argument is true only in the call LoadOldData makes after finishing a file.
        /// </summary>
        public delegate void UpdateInfoHandler(string msg,bool isClear = false);
        public delegate void LoadResultHandler(bool loadResult);
        /// <summary>
        /// 处理结果事件
        /// </summary>
        public delegate void CompareResultHandler(bool compareResult,int count);
        public delegate void PathResultHandler(string path);

        public UpdateInfoHandler UpdateInfo;
        public LoadResultHandler loadResult;
        public CompareResultHandler compareResult;
        /// <summary>
        /// Receives the timestamped export folder before any file is written into it.
        /// </summary>
        public PathResultHandler updatePath;
        public void DefaultHashSet()
        {
            // Emptied at the start of each batch so numbers from an earlier run are neither
            // exported again nor counted as duplicates.
            OldDataHashSet.Clear();
        }
        public void InitializeOldDataPath()
        {
            if (OldDataPath!=null)
            {
                OldDataPath.Initialize();
            }
        }
        /// <summary>
        /// 单个号码查询
        /// </summary>
        /// <param name="phonenum"></param>
        /// <returns>省份--城市--运营商--区号</returns>
        public string OneNumLookup(string phonenum)
        {
            PhoneData.PhoneRecord phoneRecord = pd.Lookup(phonenum);
            return string.Format("{0}--{1}--{2}--{3}",phoneRecord.Province,phoneRecord.City,phoneRecord.CardType,phoneRecord.AreaZon);
        }
        /// <summary>
        /// 数据加载区分及导出
        /// </summary>
        public void BatchLoadData()
        {
            DefaultHashSet();
            List<string> msgList = new List<string>();
            try
            {
                foreach (string dataPath in OldDataPath)
                {
                    // loadcount is lines read and okcount is new distinct lines; a file with lines
                    // a, b, a gives 3 loaded and 2 added.
                    long loadcount = 0;
                    long okcount = 0;
                    // The instance lock is held while each file is read into the shared set.
                    lock(this) {
                        loadcount = LoadOldData(dataPath, ref okcount);
                        msgList.Add ("【"+ Path.GetFileName(dataPath)+"】共加载 " + loadcount.ToString() + " 条数据，成功加载 " + okcount.ToString() + " 条数据。");
                    }
                }
                // Summaries are sent only after every file has loaded, so they follow the per-file
                // progress messages.
                foreach (string item in msgList)
                {
                    UpdateInfo(item );
                }
                if (loadResult!=null)
                {
                    loadResult(true);
                }
                // Reached only when every file loaded; DistPhoneNum catches its own errors, so an
                // export failure does not reach the catch below after loadResult(true) was sent.
                DistPhoneNum();
            }
            catch(Exception ex)
            {
                // Any load error, such as a missing file, sends loadResult(false) and skips lookup
                // and export.
                if (loadResult != null)
                {
                    loadResult(false);
                }
                UpdateInfo ("加载数据出错:"+ex.Message);
                
            }
        }

        /// <summary>
        /// 加载已获取参照数据
        /// </summary>
        /// <param name="dataPath"></param>
        public  long LoadOldData(string dataPath,ref long count)
        {
            // A null or empty path reports an error and returns 0 without changing count.
            if (string.IsNullOrEmpty(dataPath))
            {
                UpdateInfo?.Invoke("运行出错");
                return 0;
            }
            long index = 0;

            using (TextReader tr = File.OpenText(dataPath))
            {
                try
                {
                    string data;
                    while ((data = tr.ReadLine())!=null)
                    {
                        if ((++index) % 10000 == 0)
                        {
                            UpdateInfo("加载第 " + index.ToString() + " 条数据…");
                        }
                        // Removing trailing whitespace, including a stray carriage return, lets
                        // "13800000000 " and "13800000000" count as one; leading spaces are kept,
                        // and a blank line adds an empty string once.
                        data = data.TrimEnd();
                        
                        // HashSet.Add returns false for a value already present, so count grows
                        // only for new numbers.
                        if (OldDataHashSet.Add(data)) { count++; }
                        
                    }

                    if (UpdateInfo != null)
                    {
                        UpdateInfo("", true);
                    }
                    // The returned total includes duplicate and blank lines.
                    return index;
                }
                catch (Exception ex){ throw ex; }
                finally
                {
                    tr.Close();
                    tr.Dispose();
                }
            }
            
        }


        /// <summary>
        /// 区分号段
        /// </summary>
        private void DistPhoneNum()
        {
            try
            {
                if (UpdateInfo!=null)
                {
                    UpdateInfo("开始识别...");
                }
                // A new list per run; records follow the set's enumeration order, which HashSet
                // does not define.
                phoneRecordList=new List<PhoneData.PhoneRecord>();
                foreach (var phonenum in OldDataHashSet)
                {
                    phoneRecordList.Add(pd.Lookup(phonenum));
                }
                if (UpdateInfo != null)
                {
                    UpdateInfo("全部识别完成...");
                }

                // The yyyyMMddHHmmss pattern gives a 14-digit folder name accurate to the second.
                string tempdt = DateTime.Now.ToString("yyyyMMddHHmmss");
                string newExportDir = Path.Combine(ExportDir, tempdt);
                if (updatePath!=null)
                {
                    updatePath(newExportDir);
                }
                // Any opType other than pro or att uses the combined Province and CardType split,
                // the same as dou.
                switch (opType)
                {
                    case OperationType.pro:
                        TrimPhoneNumPro(newExportDir, phoneRecordList);
                        break;
                    case OperationType.att:
                        TrimPhoneNumAtt(newExportDir, phoneRecordList);
                        break;
                    case OperationType.dou:
                        TrimPhoneNumDouble(newExportDir, phoneRecordList);
                        break;
                    default:
                        TrimPhoneNumDouble(newExportDir, phoneRecordList);
                        break;
                }


            }
            catch(Exception ex)
            {
                

                // Lookup and export errors end here and are reported, not rethrown, so
                // BatchLoadData does not see them.
                UpdateInfo?.Invoke("数据区分出错:"+ex.Message);
            }


        }
        /// <summary>
        /// 双重区分导出
        /// </summary>
        /// <param name="newExportDir"></param>
        /// <param name="phoneRecordList"></param>
        private void TrimPhoneNumDouble(string newExportDir, List<PhoneData.PhoneRecord> phoneRecordList)
        {
            try
            {

                string ExportFileName = string.Empty;
                string ExportFilePath = newExportDir;
                int ProCount = 0;
                int TotalDataCount = 0;
                List<string> ProTotalData = new List<string>();


                UpdateInfo?.Invoke("开始处理地区...");
                // Records are split by Province first, then each province is split again by
                // CardType.
                Dictionary<string, List<PhoneData.PhoneRecord>> ProDic = DistByProvince(phoneRecordList);
                Dictionary<string, List<PhoneData.PhoneRecord>> AttDic;
                UpdateInfo?.Invoke("开始处理运营商...");
                foreach (var provinceItem in ProDic)
                {
                    AttDic = DistByAttribution(provinceItem.Value);
                    // When isMkDir is false the path stays at the run folder, and the province
                    // prefix in each file name keeps the files apart.
                    if (isMkDir)
                    {
                        ExportFilePath = Path.Combine(newExportDir,provinceItem.Key);
                    }
                    foreach (var attItem in AttDic)
                    {
                        // A group of 120 records for province P and CardType C becomes
                        // "P-C-120.txt"; the number is the group size.
                        ExportFileName = provinceItem.Key + "-" + attItem.Key + "-" + attItem.Value.Count + ".txt";
                        ProTotalData = attItem.Value.Select(x => x.PhoneNum).ToList();
                        TotalDataCount = TotalDataCount + WriteToTxt(ExportFilePath, ExportFileName, ProTotalData, UpdateInfo);
                    }

                    // Counts provinces, not files written.
                    ProCount++;
                }
                UpdateInfo?.Invoke("");
                UpdateInfo?.Invoke("全部导出完成，共" + ProCount + "个地区," + TotalDataCount + "条数据,位于文件夹" + newExportDir);//处理成功，已导出！
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 归属地区分导出
        /// </summary>
        /// <param name="newExportDir"></param>
        /// <param name="phoneRecordList"></param>
        private void TrimPhoneNumPro(string newExportDir, List<PhoneData.PhoneRecord> phoneRecordList)
        {
            try
            {

                string ExportFileName = string.Empty;
                string ExportFilePath = newExportDir;
                int ProCount = 0;
                int TotalDataCount = 0;
                List<string> ProTotalData = new List<string>();

                UpdateInfo?.Invoke("开始处理地区...");//数据区分开始

                Dictionary<string, List<PhoneData.PhoneRecord>> proDic = DistByProvince(phoneRecordList);
                foreach (var item in proDic)
                {
                    if (isMkDir)
                    {
                        ExportFilePath = Path.Combine(newExportDir,item.Key);
                    }
                    // Named as province plus record count, for example "P-120.txt" for 120
                    // records.
                    ExportFileName = item.Key + "-" + item.Value.Count + ".txt";
                    ProTotalData = item.Value.Select(x => x.PhoneNum).ToList();
                    TotalDataCount = TotalDataCount + WriteToTxt(ExportFilePath, ExportFileName, ProTotalData, UpdateInfo);

                    ProCount++;
                }
                UpdateInfo?.Invoke("");
                UpdateInfo?.Invoke("全部导出完成，共" + ProCount + "个地区," + TotalDataCount + "条数据,位于文件夹" + newExportDir);//处理成功，已导出！
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 运营商区分导出
        /// </summary>
        /// <param name="newExportDir"></param>
        /// <param name="phoneRecordList"></param>
        private void TrimPhoneNumAtt(string newExportDir, List<PhoneData.PhoneRecord> phoneRecordList)
        {
            try
            {

                string ExportFileName = string.Empty;
                int AttCount = 0;
                int TotalDataCount = 0;
                List<string> AttTotalData = new List<string>();

                UpdateInfo?.Invoke("开始处理运营商...");



                Dictionary<string, List<PhoneData.PhoneRecord>> attDic = DistByAttribution(phoneRecordList);
                foreach (var item in attDic)
                {

                    ExportFileName = item.Key + "-" + item.Value.Count + ".txt";
                    AttTotalData = item.Value.Select(x => x.PhoneNum).ToList();
                    // Every file goes straight into the run folder, with no per-group subfolder.
                    TotalDataCount = TotalDataCount + WriteToTxt(newExportDir, ExportFileName, AttTotalData, UpdateInfo);
                    AttCount++;
                }
                UpdateInfo?.Invoke("");
                UpdateInfo?.Invoke("全部导出完成，共" + AttCount + "个运营商," + TotalDataCount + "条数据,位于文件夹" + newExportDir);//处理成功，已导出！
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 按运营商分区
        /// </summary>
        /// <param name="PhoneDataList"></param>
        /// <returns>运营商--号码记录列表</returns>
        public Dictionary<string, List<PhoneData.PhoneRecord>> DistByAttribution(List<PhoneData.PhoneRecord> PhoneDataList)
        {
            try
            {

                // Null and empty CardType values both map to the label "格式错误"; if both occur, or a
                // real CardType equals that label, ToDictionary throws on the duplicate key, which
                // is reported and rethrown.
                Dictionary<string, List<PhoneData.PhoneRecord>> attDic =
                    PhoneDataList.GroupBy(x => x.CardType).ToDictionary(t => (string.IsNullOrEmpty(t.Key)) ? "格式错误" : t.Key,
                    k => k.ToList()
                    );
                return attDic;

            }
            catch (Exception ex)
            {
                UpdateInfo?.Invoke("运营商处理出错:"+ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// 按地区分区
        /// </summary>
        /// <param name="PhoneDataList"></param>
        /// <returns></returns>
        public Dictionary<string, List<PhoneData.PhoneRecord>> DistByProvince(List<PhoneData.PhoneRecord> PhoneDataList)
        {
            try
            {
                // Same grouping by Province, with the same placeholder label and the same
                // duplicate-key exception.
                Dictionary<string, List<PhoneData.PhoneRecord>> proDic =
                    PhoneDataList.GroupBy(x => x.Province).ToDictionary(t => (string.IsNullOrEmpty(t.Key))? "格式错误":t.Key ,
                    k => k.ToList()
                    );
                return proDic;
            }
            catch (Exception ex)
            {
                UpdateInfo?.Invoke("地区处理出错:" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// 将数据导出到Txt
        /// </summary>
        /// <param name="NewExportDir"></param>
        /// <param name="FileName"></param>
        /// <param name="TxtDataList"></param>
        /// <param name="msgEvent"></param>
        public int WriteToTxt(string NewExportDir,
            string FileName,
            List<string> TxtDataList,
            UpdateInfoHandler msgEvent=null)
        {
            
            string NewPath = Path.Combine(NewExportDir,FileName);
            int count = 0;
            // CreateDirectory also creates any missing parent folders, such as the timestamp
            // folder above a province folder.
            if (!Directory.Exists(NewExportDir))
            {
                Directory.CreateDirectory(NewExportDir);
            }
            // File.CreateText replaces an existing file with the same name.
            using (TextWriter tw = File.CreateText(NewPath))
            {
                try
                {
                    if (msgEvent != null)
                    {
                        msgEvent("开始导出" + NewPath);
                    }

                    if (msgEvent != null)
                    {
                        msgEvent("");
                    }
                    foreach (var item in TxtDataList)
                    {
                        // count goes up before each write, so progress is reported at 10000, 20000
                        // and so on.
                        if ((++count) % 10000 == 0)
                        {
                            if (msgEvent != null)
                                msgEvent("正在导出 " + count.ToString() + " 条数据…");
                        }
                        tw.WriteLine(item);
                    }
                }
                catch (Exception ex)
                {

                    // Write errors are reported, not rethrown, so the caller still adds the
                    // returned count to its total.
                    if (msgEvent != null)
                        msgEvent("数据导出出错:" + ex.Message);
                }
                finally
                {
                    tw.Close();
                    tw.Dispose();
                }
            }
            // Returns how many items were reached in the loop, which callers add to their
            // TotalDataCount.
            return count;
        }
    }
}
