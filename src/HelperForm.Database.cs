/*
 * Stores the helper's settings, tasks, progress, pending status reports, uploaded multipart parts
 * and resource bags in a SQLite file. OpenOrCreateDb must run first, because it creates the tables
 * and default rows that the other methods read and update. Most methods open their own connection
 * through OpenDb, run parameterized commands through Execute and AddParameters, and close it
 * again. The public methods catch failures and report them as false, 4 or errMsg instead of
 * throwing. A task spans T_TaskInfo and T_TaskExecuteInfo joined on l_TaskId, and ReadTaskInfo
 * turns such a joined row into a TaskInfo. Some methods serialize access with lockDbOperation; the
 * others leave that to the caller.
 */
namespace ElneTor
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.Security;
    using System.Text;
    using System.Windows.Forms;
    using ElneTor.Entities;
    using ElneTor.Utils;

    public partial class HelperForm : Form
    {
        #region 数据库
        /// <summary>
        /// 数据库结构,第一次启动时建立
        /// </summary>
        private const string DbSchema = @"
create table T_HelperConfig(l_ConfigName text primary key, l_ConfigValue text);
create table T_TaskStatus(l_StatusId integer primary key, l_StatusName text);
create table T_TaskObject(l_Id integer primary key autoincrement, l_TaskString text, l_TaskUniqueId text,
    l_UploadOrDownload integer, l_CallBackParams text, l_UserInfoCrypted text, l_CreateTime text);
create table T_TaskInfo(l_TaskId integer primary key autoincrement, l_TaskString text, l_TaskUniqueId text,
    l_UploadOrDownload integer, l_TaskFileId text, l_TaskFileName text, l_LocalFile text, l_RemoteFile text,
    l_ConfirmTaskFileInfo text, l_ConfirmStatusInfo text, l_CookieInfo text, l_SftpInfoUrl text, l_OssInfoUrl text,
    l_OssServer text, l_OssCloudOrFtp integer, l_UploadType text, l_Type text, l_BasePath text,
    l_FinishTransherationAtOnce text, l_FileFilter text, l_UserInfoCrypted text, l_CallBackParams text, l_CreateTime text);
create table T_TaskExecuteInfo(l_TaskId integer primary key, l_StatusId integer, l_UDCount integer, l_UDTotal integer,
    l_SecTransfered integer, l_UpdateTime text);
create table T_TaskStatusInfo(l_Id integer primary key autoincrement, l_StatusUrl text, l_CookieInfo text, l_Content text, l_Method text);
create table T_OssUploadInfo(l_TaskId integer, l_PartNumber integer, l_ETag text, l_UploadId text, primary key(l_TaskId, l_PartNumber));
create table T_BagExecuteInfo(l_TaskId integer primary key, l_BagCount integer);
create table T_BagInfo(l_TaskId integer, l_SavePath text, l_ResIdChar text, l_FileId text, l_Title text, l_ResFormat text,
    l_PaperType text, l_DownPath text, l_FileLength text, l_DealMark text, primary key(l_TaskId, l_SavePath));
insert into T_TaskStatus values(1, '未开始上传');
insert into T_TaskStatus values(2, '正在执行');
insert into T_TaskStatus values(3, '正在暂停');
insert into T_TaskStatus values(4, '已暂停');
insert into T_TaskStatus values(5, '已完成');
insert into T_TaskStatus values(6, '已删除');
insert into T_HelperConfig values('MaxDownloadConcurrency', '3');
insert into T_HelperConfig values('MaxUploadConcurrency', '3');
insert into T_HelperConfig values('DownloadFileSavePath', '');
insert into T_HelperConfig values('ExitOrMinisize', 'false');
insert into T_HelperConfig values('NeverConfirm', 'false');
insert into T_HelperConfig values('RetryInterval', '5');
insert into T_HelperConfig values('RetryMaxTimes', '3');
insert into T_HelperConfig values('UseFtpOrSftp', 'true');
insert into T_HelperConfig values('UdpPort', '17810');
insert into T_HelperConfig values('AutoUpdate', 'false');
insert into T_HelperConfig values('UpdateServer', '');
insert into T_HelperConfig values('UpdatePort', '');
insert into T_HelperConfig values('UpdatePath', '');
insert into T_HelperConfig values('UpdateGuid', '');
insert into T_HelperConfig values('UpdateAreaGuid', '');
insert into T_HelperConfig values('UseHttps', 'false');
insert into T_HelperConfig values('UrlAppend', '');";

        /// <summary>
        /// Lists the 21 T_TaskInfo columns other than l_TaskId and l_CreateTime, in the exact order
        /// of the values list in SyncTaskInfo; adding or moving a column here needs the same change
        /// there.
        /// </summary>
        private const string TaskColumns = @"l_TaskString, l_TaskUniqueId, l_UploadOrDownload, l_TaskFileId, l_TaskFileName,
    l_LocalFile, l_RemoteFile, l_ConfirmTaskFileInfo, l_ConfirmStatusInfo, l_CookieInfo, l_SftpInfoUrl, l_OssInfoUrl,
    l_OssServer, l_OssCloudOrFtp, l_UploadType, l_Type, l_BasePath, l_FinishTransherationAtOnce, l_FileFilter,
    l_UserInfoCrypted, l_CallBackParams";

        /// <summary>
        /// Opens a fresh connection on every call; each caller disposes it with using, so no
        /// connection is shared between methods.
        /// </summary>
        private static SQLiteConnection OpenDb(string dbPath)
        {
            SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source={0}", dbPath));
            conn.Open();
            return conn;
        }

        private static void AddParameters(SQLiteCommand cmd, params object[] nameValues)
        {
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            }
        }

        /// <summary>
        /// Returns the affected row count, which the update methods compare with 1 to tell whether
        /// a matching row existed.
        /// </summary>
        private static int Execute(SQLiteConnection conn, string sql, params object[] nameValues)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                AddParameters(cmd, nameValues);
                return cmd.ExecuteNonQuery();
            }
        }

        private static string ReadString(SQLiteDataReader reader, string column)
        {
            object value = reader[column];
            // SQL NULL becomes null, so callers that need text must apply ?? themselves.
            return value == DBNull.Value ? null : Convert.ToString(value);
        }

        private static long ReadLong(SQLiteDataReader reader, string column)
        {
            object value = reader[column];
            // SQL NULL becomes 0; for the flag columns that reads as false, and for l_StatusId as
            // an id outside 1 to 6.
            return value == DBNull.Value ? 0 : Convert.ToInt64(value);
        }

        /// <summary>
        /// 打开数据库,不存在时建立数据库、表和默认配置
        /// </summary>
        public bool OpenOrCreateDb(string dbPath, ref string errMsg)
        {
            try
            {
                // An existing file is taken as a ready database; its tables and rows are not
                // checked.
                if (File.Exists(dbPath))
                {
                    return true;
                }
                // GetFullPath resolves a relative dbPath first, so a bare file name still yields
                // its folder; CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbPath)));
                using (SQLiteConnection conn = OpenDb(dbPath))
                using (SQLiteTransaction tran = conn.BeginTransaction())
                {
                    // All of DbSchema runs as one command inside one transaction, so a failing
                    // statement leaves none of the tables or default rows committed. The status
                    // rows 1 to 6 match the HelperConfig status ids, and the config rows match its
                    // field defaults.
                    Execute(conn, DbSchema);
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 读取T_HelperConfig到config
        /// </summary>
        public bool ReadHelperConfig(string dbPath, HelperConfig config, ref string errMsg)
        {
            try
            {
                using (SQLiteConnection conn = OpenDb(dbPath))
                using (SQLiteCommand cmd = new SQLiteCommand("select l_ConfigName, l_ConfigValue from T_HelperConfig", conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL value reads as empty text, which the Convert cases reject with
                        // FormatException; the catch then returns false, and settings from earlier
                        // rows stay applied.
                        string value = ReadString(reader, "l_ConfigValue") ?? string.Empty;
                        // Names not listed are ignored. Convert.ToBoolean accepts "true" or
                        // "false" in any letter case. Example: the row ('UdpPort', '17810') sets
                        // UdpPort to 17810.
                        switch (ReadString(reader, "l_ConfigName"))
                        {
                            case "MaxDownloadConcurrency": config.MaxDownloadConcurrency = Convert.ToInt32(value); break;
                            case "MaxUploadConcurrency": config.MaxUploadConcurrency = Convert.ToInt32(value); break;
                            case "DownloadFileSavePath": config.DownloadFileSavePath = value; break;
                            case "ExitOrMinisize": config.ExitOrMinisize = Convert.ToBoolean(value); break;
                            case "NeverConfirm": config.NeverConfirm = Convert.ToBoolean(value); break;
                            case "RetryInterval": config.RetryInterval = Convert.ToInt32(value); break;
                            case "RetryMaxTimes": config.RetryMaxTimes = Convert.ToInt32(value); break;
                            case "UseFtpOrSftp": config.UseFtpOrSftp = Convert.ToBoolean(value); break;
                            case "UdpPort": config.UdpPort = Convert.ToInt32(value); break;
                            case "AutoUpdate": config.Update.AutoUpdate = Convert.ToBoolean(value); break;
                            case "UpdateServer": config.Update.UpdateServer = value; break;
                            case "UpdatePort": config.Update.UpdatePort = value; break;
                            case "UpdatePath": config.Update.UpdatePath = value; break;
                            case "UpdateGuid": config.Update.UpdateGuid = value; break;
                            case "UpdateAreaGuid": config.Update.UpdateAreaGuid = value; break;
                            case "UseHttps": config.Update.UseHttps = Convert.ToBoolean(value); break;
                            case "UrlAppend": config.Update.UrlAppend = value; break;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        public bool UpdateHelperConfig(string dbPath, string name, string value, ref string errMsg)
        {
            try
            {
                using (SQLiteConnection conn = OpenDb(dbPath))
                {
                    // Only updates an existing row; an unknown name changes nothing and returns
                    // false with errMsg untouched.
                    return Execute(conn, "update T_HelperConfig set l_ConfigValue=@value where l_ConfigName=@name", "@value", value, "@name", name) == 1;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 读取状态名到状态ID
        /// </summary>
        public bool ReadTaskStatus(string dbPath, HelperConfig config, ref string errMsg)
        {
            try
            {
                using (SQLiteConnection conn = OpenDb(dbPath))
                using (SQLiteCommand cmd = new SQLiteCommand("select l_StatusId, l_StatusName from T_TaskStatus", conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // The map is cleared only after the query has started, so a failure to open or
                    // query keeps the old map; a duplicated name keeps the last id read.
                    config.TaskStatus.Clear();
                    while (reader.Read())
                    {
                        config.TaskStatus[ReadString(reader, "l_StatusName")] = (int)ReadLong(reader, "l_StatusId");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Expects a row that carries both T_TaskInfo and T_TaskExecuteInfo columns, as the joined
        /// queries return; a missing column makes the reader indexer throw. Flag columns count as
        /// true only when they hold 1. With select *, the join yields two l_TaskId columns, and the
        /// join condition makes them equal. ObjectInfo, Queueing and StatusDiscription keep their
        /// defaults.
        /// </summary>
        private static TaskInfo ReadTaskInfo(SQLiteDataReader reader)
        {
            TaskInfo info = new TaskInfo();
            info.TaskFileUniqueId = (int)ReadLong(reader, "l_TaskId");
            info.TaskString = ReadString(reader, "l_TaskString");
            info.TaskUniqueId = ReadString(reader, "l_TaskUniqueId");
            info.UploadOrDownload = ReadLong(reader, "l_UploadOrDownload") == 1;
            info.TaskFileId = ReadString(reader, "l_TaskFileId");
            info.TaskFileName = ReadString(reader, "l_TaskFileName");
            info.LocalFile = ReadString(reader, "l_LocalFile");
            info.RemoteFile = ReadString(reader, "l_RemoteFile");
            info.ConfirmTaskFileInfo = ReadString(reader, "l_ConfirmTaskFileInfo");
            info.ConfirmStatusInfo = ReadString(reader, "l_ConfirmStatusInfo");
            info.CookieInfo = ReadString(reader, "l_CookieInfo");
            info.SftpInfoUrl = ReadString(reader, "l_SftpInfoUrl");
            info.OssInfoUrl = ReadString(reader, "l_OssInfoUrl");
            info.OssServer = ReadString(reader, "l_OssServer");
            info.OssCloudOrFtp = ReadLong(reader, "l_OssCloudOrFtp") == 1;
            info.UploadType = ReadString(reader, "l_UploadType");
            info.Type = ReadString(reader, "l_Type");
            info.BasePath = ReadString(reader, "l_BasePath");
            info.FinishTransferAtOnce = ReadString(reader, "l_FinishTransherationAtOnce");
            info.FileFilter = ReadString(reader, "l_FileFilter");
            info.UserInfoCrypted = ReadString(reader, "l_UserInfoCrypted");
            info.CallBackParams = ReadString(reader, "l_CallBackParams");
            info.StatusId = (int)ReadLong(reader, "l_StatusId");
            info.UDCount = (ulong)ReadLong(reader, "l_UDCount");
            info.UDTotal = (ulong)ReadLong(reader, "l_UDTotal");
            info.SecTransfered = ReadLong(reader, "l_SecTransfered") == 1;
            return info;
        }

        /// <summary>
        /// 读取未删除的任务
        /// </summary>
        public bool ReadTaskInfos(string dbPath, ref List<TaskInfo> tasks, ref string errMsg)
        {
            try
            {
                // The inner join drops tasks that have no T_TaskExecuteInfo row, and ordering by
                // l_TaskId returns tasks in insertion order.
                using (SQLiteConnection conn = OpenDb(dbPath))
                using (SQLiteCommand cmd = new SQLiteCommand("select * from T_TaskInfo join T_TaskExecuteInfo on T_TaskInfo.l_TaskId = T_TaskExecuteInfo.l_TaskId where l_StatusId != @deleted order by T_TaskInfo.l_TaskId", conn))
                {
                    // Tasks whose status is TaskDeletedStatusId (6) are skipped.
                    AddParameters(cmd, "@deleted", HelperConfig.TaskDeletedStatusId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows are appended to the list passed in, which is not cleared first.
                            tasks.Add(ReadTaskInfo(reader));
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 以给定的sql查询已有的任务,有则返回第一条
        /// </summary>
        public bool QueryRepeatedTask(string dbPath, string sql, ref TaskInfo info, ref string errMsg)
        {
            try
            {
                // The sql text runs as given, with no parameters, and must select the joined
                // columns that ReadTaskInfo reads.
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(dbPath))
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first row is used. With no row, info becomes null and the
                        // method still returns true, so false means only that the query failed.
                        info = reader.Read() ? ReadTaskInfo(reader) : null;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 记下收到的任务指令
        /// </summary>
        public bool UpdateTaskObject(string dbPath, TaskInfo task, ref string errMsg)
        {
            try
            {
                using (SQLiteConnection conn = OpenDb(dbPath))
                {
                    // Each call inserts a new row, so the same instruction received twice is
                    // stored twice; the "s" format writes a sortable yyyy-MM-ddTHH:mm:ss time.
                    Execute(conn, "insert into T_TaskObject(l_TaskString, l_TaskUniqueId, l_UploadOrDownload, l_CallBackParams, l_UserInfoCrypted, l_CreateTime) values(@string, @unique, @upload, @params, @user, @time)",
                        "@string", task.TaskString, "@unique", task.TaskUniqueId, "@upload", task.UploadOrDownload ? 1 : 0,
                        "@params", task.CallBackParams, "@user", task.UserInfoCrypted, "@time", DateTime.Now.ToString("s"));
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 新任务写入T_TaskInfo和T_TaskExecuteInfo,TaskFileUniqueId取得新的任务ID
        /// </summary>
        public bool SyncTaskInfo(string connectionString, ref TaskInfo task, ref string errMsg)
        {
            try
            {
                // Unlike the other methods, this one takes a whole connection string instead of a
                // path, and it does not take lockDbOperation.
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        Execute(conn, "insert into T_TaskInfo(" + TaskColumns + ", l_CreateTime) values(@TaskString, @TaskUniqueId, @UploadOrDownload, @TaskFileId, @TaskFileName, @LocalFile, @RemoteFile, @ConfirmTaskFileInfo, @ConfirmStatusInfo, @CookieInfo, @SftpInfoUrl, @OssInfoUrl, @OssServer, @OssCloudOrFtp, @UploadType, @Type, @BasePath, @FinishTransferAtOnce, @FileFilter, @UserInfoCrypted, @CallBackParams, @CreateTime)",
                            "@TaskString", task.TaskString, "@TaskUniqueId", task.TaskUniqueId, "@UploadOrDownload", task.UploadOrDownload ? 1 : 0,
                            "@TaskFileId", task.TaskFileId, "@TaskFileName", task.TaskFileName, "@LocalFile", task.LocalFile, "@RemoteFile", task.RemoteFile,
                            "@ConfirmTaskFileInfo", task.ConfirmTaskFileInfo, "@ConfirmStatusInfo", task.ConfirmStatusInfo, "@CookieInfo", task.CookieInfo,
                            "@SftpInfoUrl", task.SftpInfoUrl, "@OssInfoUrl", task.OssInfoUrl, "@OssServer", task.OssServer, "@OssCloudOrFtp", task.OssCloudOrFtp ? 1 : 0,
                            "@UploadType", task.UploadType, "@Type", task.Type, "@BasePath", task.BasePath,
                            "@FinishTransferAtOnce", task.FinishTransferAtOnce, "@FileFilter", task.FileFilter,
                            "@UserInfoCrypted", task.UserInfoCrypted, "@CallBackParams", task.CallBackParams, "@CreateTime", DateTime.Now.ToString("s"));
                        // The new id is read right after the first insert and becomes the key of
                        // the T_TaskExecuteInfo row, which ties the two tables together; it
                        // reaches the caller's task through the ref parameter.
                        task.TaskFileUniqueId = (int)conn.LastInsertRowId;
                        Execute(conn, "insert into T_TaskExecuteInfo(l_TaskId, l_StatusId, l_UDCount, l_UDTotal, l_SecTransfered, l_UpdateTime) values(@id, @status, @count, @total, @sec, @time)",
                            "@id", task.TaskFileUniqueId, "@status", task.StatusId, "@count", (long)task.UDCount, "@total", (long)task.UDTotal,
                            "@sec", task.SecTransfered ? 1 : 0, "@time", DateTime.Now.ToString("s"));
                        // Both inserts commit together, and on a failure neither is kept; only a
                        // true result means the id in TaskFileUniqueId is stored.
                        tran.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存任务的状态和进度(工作线程回调用,自行加锁)
        /// </summary>
        public bool UpdateTaskInfo(TaskInfo info)
        {
            string errMsg = string.Empty;
            // Holds lockDbOperation around the overload below, which takes no lock of its own, and
            // writes to DbPath.
            lock (lockDbOperation)
            {
                // A false result is logged; when no execute row matched, errMsg is still empty in
                // that log line.
                if (!UpdateTaskInfo(DbPath, info, ref errMsg))
                {
                    InfoLog.write("更新任务信息异常: " + errMsg, true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 保存任务的状态、进度和服务器文件ID
        /// </summary>
        public bool UpdateTaskInfo(string dbPath, TaskInfo info, ref string errMsg)
        {
            try
            {
                using (SQLiteConnection conn = OpenDb(dbPath))
                {
                    // The two updates are separate statements with no transaction, and the row
                    // count of the first one is ignored.
                    Execute(conn, "update T_TaskInfo set l_TaskFileId=@fileId, l_UserInfoCrypted=@user where l_TaskId=@id",
                        "@fileId", info.TaskFileId, "@user", info.UserInfoCrypted, "@id", info.TaskFileUniqueId);
                    // The result is true only if exactly one T_TaskExecuteInfo row has l_TaskId
                    // equal to TaskFileUniqueId; e.g. 7 updates the row with l_TaskId 7.
                    return Execute(conn, "update T_TaskExecuteInfo set l_StatusId=@status, l_UDCount=@count, l_UDTotal=@total, l_SecTransfered=@sec, l_UpdateTime=@time where l_TaskId=@id",
                        "@status", info.StatusId, "@count", (long)info.UDCount, "@total", (long)info.UDTotal,
                        "@sec", info.SecTransfered ? 1 : 0, "@time", DateTime.Now.ToString("s"), "@id", info.TaskFileUniqueId) == 1;
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存任务的文件路径; updateExecuteInfo时也保存状态和进度
        /// </summary>
        public bool UpdateTaskFileInfo(string dbPath, TaskInfo info, ref string errMsg, bool updateExecuteInfo)
        {
            try
            {
                // The lock covers both the path update and the optional progress update. A C# lock
                // can be re-entered by the same thread, so calling this while already holding
                // lockDbOperation does not block.
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(dbPath))
                    {
                        Execute(conn, "update T_TaskInfo set l_TaskFileName=@name, l_LocalFile=@local, l_RemoteFile=@remote where l_TaskId=@id",
                            "@name", info.TaskFileName, "@local", info.LocalFile, "@remote", info.RemoteFile, "@id", info.TaskFileUniqueId);
                    }
                    // With updateExecuteInfo false, the method returns true without checking
                    // whether the path update found a row; otherwise it returns the result of the
                    // progress update.
                    return !updateExecuteInfo || UpdateTaskInfo(dbPath, info, ref errMsg);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存(delete为false)或删除(delete为true)一条待重新上报的状态
        /// </summary>
        public bool UpdateTaskStatus(TaskStatusInfo info, string dbPath, out string errMsg, bool delete)
        {
            // errMsg is set first because an out parameter must be assigned on every path.
            errMsg = string.Empty;
            try
            {
                using (SQLiteConnection conn = OpenDb(dbPath))
                {
                    if (delete)
                    {
                        // Deletes only the oldest row with the same url and content, so a status
                        // queued twice needs two deletes. Cookie and method are not compared, and
                        // a null url or content matches nothing, since SQL NULL never equals NULL.
                        Execute(conn, "delete from T_TaskStatusInfo where l_Id = (select min(l_Id) from T_TaskStatusInfo where l_StatusUrl=@url and l_Content=@content)",
                            "@url", info.StatusUrl, "@content", info.Content);
                    }
                    else
                    {
                        Execute(conn, "insert into T_TaskStatusInfo(l_StatusUrl, l_CookieInfo, l_Content, l_Method) values(@url, @cookie, @content, @method)",
                            "@url", info.StatusUrl, "@cookie", info.CookieInfo, "@content", info.Content, "@method", info.Method);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 读取上次没有上报成功的状态
        /// </summary>
        public bool ReadTaskStatusInfos(string dbPath, List<TaskStatusInfo> infos, ref string errMsg)
        {
            try
            {
                using (SQLiteConnection conn = OpenDb(dbPath))
                using (SQLiteCommand cmd = new SQLiteCommand("select * from T_TaskStatusInfo order by l_Id", conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        infos.Add(new TaskStatusInfo()
                        {
                            StatusUrl = ReadString(reader, "l_StatusUrl"),
                            CookieInfo = ReadString(reader, "l_CookieInfo"),
                            Content = ReadString(reader, "l_Content"),
                            Method = ReadString(reader, "l_Method"),
                            InfoCommited = true
                        });
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 已上传的分片: 最大分片号、分片的CompleteMultipartUpload xml和uploadId; 没有时返回false
        /// </summary>
        public bool GetMaxOssUploadPartNumber(int taskId, ref int partNumber, ref string partXml, ref string uploadId)
        {
            try
            {
                // The wrapper element is written even when no part is found, which gives an empty
                // CompleteMultipartUpload element.
                StringBuilder xml = new StringBuilder("<CompleteMultipartUpload>");
                bool found = false;
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(DbPath))
                    using (SQLiteCommand cmd = new SQLiteCommand("select l_PartNumber, l_ETag, l_UploadId from T_OssUploadInfo where l_TaskId=@id order by l_PartNumber", conn))
                    {
                        AddParameters(cmd, "@id", taskId);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                found = true;
                                partNumber = (int)ReadLong(reader, "l_PartNumber");
                                uploadId = ReadString(reader, "l_UploadId");
                                // SecurityElement.Escape turns quotes, ampersands and angle
                                // brackets in the ETag into XML entities; e.g. a double quote
                                // becomes &quot;.
                                xml.AppendFormat("<Part><PartNumber>{0}</PartNumber><ETag>{1}</ETag></Part>", partNumber, SecurityElement.Escape(ReadString(reader, "l_ETag")));
                            }
                        }
                    }
                }
                partXml = xml.Append("</CompleteMultipartUpload>").ToString();
                // When nothing is found, partNumber and uploadId keep the caller's values; on an
                // exception, partXml is not assigned either.
                return found;
            }
            catch (Exception ex)
            {
                InfoLog.write("读取已上传分片异常: " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// 记下一个上传成功的分片
        /// </summary>
        public bool ProcUpdateOssUploadInfo(int taskId, int partNumber, string eTag, string uploadId)
        {
            try
            {
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(DbPath))
                    {
                        // The (l_TaskId, l_PartNumber) key makes insert or replace overwrite a
                        // part that is uploaded again, so each part keeps one ETag.
                        Execute(conn, "insert or replace into T_OssUploadInfo(l_TaskId, l_PartNumber, l_ETag, l_UploadId) values(@id, @part, @etag, @upload)",
                            "@id", taskId, "@part", partNumber, "@etag", eTag, "@upload", uploadId);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                InfoLog.write("保存上传分片异常: " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// 读取任务的资源包,0为成功
        /// </summary>
        public int SelectResourceBagInfos(string dbPath, string taskId, ref List<Bag> bags, ref string errMsg)
        {
            try
            {
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(dbPath))
                    using (SQLiteCommand cmd = new SQLiteCommand("select * from T_BagInfo where l_TaskId=@id", conn))
                    {
                        // taskId arrives as text; a non-numeric value throws FormatException, and
                        // the method then returns 4.
                        AddParameters(cmd, "@id", Convert.ToInt64(taskId));
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Matching rows are appended to the caller's list without clearing
                                // it.
                                bags.Add(new Bag()
                                {
                                    save_path = ReadString(reader, "l_SavePath"),
                                    res_id_char = ReadString(reader, "l_ResIdChar"),
                                    file_id = ReadString(reader, "l_FileId"),
                                    title = ReadString(reader, "l_Title"),
                                    res_format = ReadString(reader, "l_ResFormat"),
                                    paper_type = ReadString(reader, "l_PaperType"),
                                    down_path = ReadString(reader, "l_DownPath"),
                                    fileLength = ReadString(reader, "l_FileLength"),
                                    dealMark = ReadString(reader, "l_DealMark")
                                });
                            }
                        }
                    }
                }
                // 0 means success and 4 means any failure, with the message in errMsg.
                return 0;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return 4;
            }
        }

        /// <summary>
        /// 记下任务的资源包个数
        /// </summary>
        public bool SyncBagExecuteInfo(string dbPath, string taskId, string count, ref string errMsg)
        {
            try
            {
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(dbPath))
                    {
                        // One row per task: insert or replace overwrites an earlier count, and
                        // both strings must parse as integers.
                        Execute(conn, "insert or replace into T_BagExecuteInfo(l_TaskId, l_BagCount) values(@id, @count)",
                            "@id", Convert.ToInt64(taskId), "@count", Convert.ToInt64(count));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 记下任务的一个资源包
        /// </summary>
        public bool SyncBagInfo(string dbPath, Bag bag, string taskId, ref string errMsg)
        {
            try
            {
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(dbPath))
                    {
                        // Rows are keyed by task and save path, so a bag whose save_path is
                        // already stored for the task replaces that row.
                        Execute(conn, "insert or replace into T_BagInfo(l_TaskId, l_SavePath, l_ResIdChar, l_FileId, l_Title, l_ResFormat, l_PaperType, l_DownPath, l_FileLength, l_DealMark) values(@id, @save, @res, @file, @title, @format, @paper, @down, @length, @mark)",
                            "@id", Convert.ToInt64(taskId), "@save", bag.save_path, "@res", bag.res_id_char, "@file", bag.file_id, "@title", bag.title,
                            "@format", bag.res_format, "@paper", bag.paper_type, "@down", bag.down_path, "@length", bag.fileLength, "@mark", bag.dealMark);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 标记资源包已下载完成
        /// </summary>
        private int ProcUpdateBagTotalInfo(int taskId, Bag bag, string fileLength, bool updateTotal)
        {
            try
            {
                // The in-memory bag is marked before the database write, so it shows dealMark "1"
                // even when the write below fails.
                bag.dealMark = "1";
                bag.fileLength = fileLength;
                lock (lockDbOperation)
                {
                    using (SQLiteConnection conn = OpenDb(DbPath))
                    {
                        Execute(conn, "update T_BagInfo set l_DealMark=@mark, l_FileLength=@length where l_TaskId=@id and l_SavePath=@save",
                            "@mark", bag.dealMark, "@length", fileLength, "@id", taskId, "@save", bag.save_path);
                        // Recounts all T_BagInfo rows of the task, marked or not; e.g. 3 stored
                        // bags set l_BagCount to 3. Nothing changes if the task has no
                        // T_BagExecuteInfo row.
                        if (updateTotal)
                        {
                            Execute(conn, "update T_BagExecuteInfo set l_BagCount=(select count(*) from T_BagInfo where l_TaskId=@id) where l_TaskId=@id",
                                "@id", taskId);
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                InfoLog.write("标记资源包完成异常: " + ex.Message, true);
                // Returns 0 or 4 like SelectResourceBagInfos, but logs the failure instead of
                // filling an errMsg.
                return 4;
            }
        }
        #endregion
    }
}
