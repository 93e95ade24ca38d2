/*
 * Resolves folders under NortaRexData inside Squirrel's local app-data directory, as ConfigHelper
 * does for container.sqlite, and deletes files, swallowing failures unless asked to rethrow.
 */
using Squirrel;
using System;
using System.IO;

namespace Rhino.NortaRex.Services.Helper
{
    public class FileHelper
    {
        public static string GetDataDire(string dirName = "")
        {
            // An empty dirName adds nothing, so GetDataDire("") returns the NortaRexData folder
            // itself.
            var path = Path.Combine(UpdateManager.GetLocalAppDataDirectory(), "NortaRexData", dirName);

            return path;
        }


        /// <summary>
        /// 删除由path指定的文件，如果文件不存在则什么都不做
        /// </summary>
        /// <param name="path">文件的完整路径(绝对路径)</param>
        /// <param name="throwException">删除失败时是否抛出异常</param>
        public static void Delete(string path, bool throwException = false)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw ex;
                }
            }

        }
    }
}
