/*
 * Maps upload paths between their site-relative form and the disk under the application base
 * directory. GetFileSavePath prefixes "/UploadFile/" and creates the folder. GetHttpUrl turns such
 * a path into an https URL on the current request's host. MoveFile sets a file aside by moving it
 * into a mirror tree whose root name gains a "Delete" prefix.
 */
using System;
using System.IO;
using System.Web;

namespace BLL.OnlinePay
{
    public static class PathTools
    {

        /// <summary>
        /// 获取文件保存路径
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static (bool flag, string filePath, string fullPath) GetFileSavePath(string filePath)
        {
            try
            {
                string tmp_srcPath = @"/UploadFile/" + filePath;
                string tmp_fullSrc = AppDomain.CurrentDomain.BaseDirectory + tmp_srcPath;

                // CreateDirectory also builds any missing parent folders.
                if (!Directory.Exists(tmp_fullSrc))
                {
                    Directory.CreateDirectory(tmp_fullSrc);
                }
                return (true, tmp_srcPath, tmp_fullSrc);
            }
            catch (Exception e1)
            {
                // Errors are logged with the requested path and reported as (false, "", "")
                // instead of being thrown.
                Tools.WriteLog(e1.Message, "生成二维码失败【" + filePath + "】");
                return (false, "", "");
            }
        }

        /// <summary>
        /// Needs a live HttpContext.Current, and filePath should start with "/" because it follows
        /// the host directly.
        /// </summary>
        public static string GetHttpUrl(string filePath)
        {
            string url = "https://" + HttpContext.Current.Request.Url.Host + filePath;
            return url;
        }

        /// <summary>
        /// 删除整个
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool MoveFile(string filePath)
        {
            try
            {
                // Example: "/UploadFile/A/x.jpg" gives index 1, is cut to "UploadFile/A/x.jpg" and
                // moves to "DeleteUploadFile/A/x.jpg"; a path already starting with "UploadFile"
                // (index 0) is kept as is.
                var index = filePath.IndexOf("UploadFile");
                if (index > 0)
                {
                    filePath = filePath.Substring(index);
                }
                var nowFullPath = AppDomain.CurrentDomain.BaseDirectory + @"/" + filePath;
                // A missing source file returns false before any folder is created.
                if (!System.IO.File.Exists(nowFullPath))
                    return false;

                var newPath = "Delete" + filePath;
                var newFullPath = AppDomain.CurrentDomain.BaseDirectory + @"/" + newPath;

                var dirPath = Path.GetDirectoryName(newFullPath);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                File.Move(nowFullPath, newFullPath);


                return true;




            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
