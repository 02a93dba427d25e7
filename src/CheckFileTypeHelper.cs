/*
 * Reads basic file facts for type checks: one method returns the extension of a path, and the
 * other opens the file read-only and returns the decimal values of its first two bytes joined into
 * one string.
 */
using System;
using System.IO;

namespace PhoneAttributionDist
{
    public static class CheckFileTypeHelper
    {
        /// <summary>
        /// 判断文件后缀名
        /// </summary>
        /// <param name="path">文件路径+文件名</param>
        /// <returns>文件扩展名</returns>
        public static string CheckFileExpandedName(string path)
        {
            return Path.GetExtension(path);
        }

        /// <summary>
        /// 检测文件类型
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns></returns>
        public static string CheckFileType(string path)
        {
            //以字节流读取文件开头的字节信息，文件被以只读的方式打开，并注意及时关闭应释放的资源
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            //以字符串形式保存文件前两字节的信息(实际是两数字)，如png文件，前两字节换成字符串应为“137”和“80”
            string str = " ";
            try
            {
                // Each byte becomes its decimal text with no separator, so bytes 255 and 216 give
                // "255216"; a file shorter than two bytes throws at end of stream, the message is
                // printed, and str keeps the initial single space or only the first byte's digits.
                str = br.ReadByte().ToString();
                str += br.ReadByte().ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            //注意释放资源
            br.Close();
            fs.Close();
            return str;
        }
    }
}
