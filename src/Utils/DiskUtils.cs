/*
 * Chooses a local drive for storage and reports it through ref parameters, returning 0 on success
 * or 4 after logging an exception and clearing drive.
 */
using System;
using System.IO;

namespace ElneTor.Utils
{
    public class DiskUtils
    {
        /// <summary>
        /// 获取硬盘中最大的可用空间
        /// </summary>
        /// <param name="drive"></param>
        /// <param name="freeSpace"></param>
        /// <returns></returns>
        public static int GetMaxFreeSpaceDisk(ref string drive, ref long freeSpace)
        {
            int nRet = 0;//return value
            DriveInfo[] drives = DriveInfo.GetDrives();
            freeSpace = 0;
            try
            {
                foreach (System.IO.DriveInfo info in drives)
                {
                    if (info.IsReady && info.AvailableFreeSpace > freeSpace)
                    {
                        freeSpace = info.AvailableFreeSpace;
                        drive = info.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("GetMaxFreeSpaceDisk发生异常: " + ex.Message, true);
                drive = string.Empty;
                nRet = 4; //可以自定义错误信息
            }

            return nRet;
        }

        /// <summary>
        /// Returns the second ready fixed drive in GetDrives order, e.g. D:\ when C:\ and D:\
        /// exist; with one fixed drive it returns that drive, with none drive is left unchanged.
        /// </summary>
        public static int GetSecondDiskPartition(ref string drive)
        {
            int nRet = 0;//return value
            DriveInfo[] drives = DriveInfo.GetDrives();
            bool bExist = false;

            try
            {
                foreach (System.IO.DriveInfo info in drives)
                {
                    if (info.IsReady && info.DriveType == DriveType.Fixed)
                    {
                        drive = info.Name;
                        if (bExist)
                        {
                            break;
                        }
                        // The flag flips after the first fixed drive, so the second one overwrites
                        // drive and then breaks the loop.
                        bExist = !bExist;
                    }
                }
            }
            catch (Exception ex)
            {
                InfoLog.write("GetMaxFreeSpaceDisk发生异常: " + ex.Message, true);
                drive = string.Empty;
                nRet = 4; //可以自定义错误信息
            }

            return nRet;
        }
    }
}
