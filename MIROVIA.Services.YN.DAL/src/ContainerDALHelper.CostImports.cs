/*
 * Handles container operations on SQL Server through Dapper: undoing a finished loading, setting
 * actual declaration, clearance and delivery amounts from uploaded Excel sheets, setting a status
 * flag on containers, updating container rows, linking waybills to a container, copying
 * quantity/volume/weight into link rows, and exporting a container's waybill list to Excel. Most
 * methods open their own connection from ConfigHelper.GetDBConnectionValue, begin a transaction,
 * pass it to every statement and commit only at the end. If anything throws first, disposing the
 * connection discards the uncommitted work. The three import methods resolve the uploaded file
 * through GetImportFileFullPath and read it with ExcelHeper.ReadExcelFile into a DataTable whose
 * columns are looked up by header text. Failures are reported by throwing Exception with a
 * message, so most bool results are true whenever the method returns.
 */
using Dapper;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using System.Web;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System.IO;
using ThoughtWorks.QRCode.Codec;


namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 柜子的所有操作
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 拼接导入文件的完整路径，并确认其位于导入目录之内
        /// </summary>
        private static string GetImportFileFullPath(string relativePath)
        {
            // The import directory is read from configuration on every call; when the setting is
            // missing, the empty fallback makes the base resolve to the process's current
            // directory.
            string baseDir = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath) ?? "";
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator makes the prefix test compare whole directory names. Without
            // it, a base of D:\Import would also accept D:\Import2\a.xlsx.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            // The raw configured directory and the relative path are joined by plain
            // concatenation, so the separator between them has to come from one of the two.
            // GetFullPath then collapses any .. segments: base D:\Import\ with ..\a.xlsx becomes
            // D:\a.xlsx.
            string fullPath = Path.GetFullPath($"{baseDir}{relativePath}");
            // The comparison ignores case, as Windows paths do. A resolved path outside the base,
            // such as the .. example, throws instead of being returned.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("文件路径不合法!");
            }
            return fullPath;
        }

        #region 取消完成装柜

        /// <summary>
        /// Moves one container from finished back to loading inside a single transaction. In order,
        /// it changes the container status, rolls back waybill statuses, deletes the loading track
        /// node, recomputes the latest-track texts and writes an operation log. It returns true or
        /// throws.
        /// </summary>
        public static bool CancelLoading(UserSession userSession, string ContainerId, string Token)
        {
            bool isSuccess = false;

            IDbTransaction trans = null;

            // There is no catch here: if any step throws, disposing the connection drops the
            // uncommitted transaction, so none of the earlier updates persist.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                trans = conn.BeginTransaction();

                // The status filter doubles as the precondition: a container that exists but is
                // not finished yields no row and triggers the exception below. The row also
                // supplies the inside number used in the log text.
                List<ContainerModel> containerObj = conn.Query<ContainerModel>("select FId as Id,FINSIDENO AS InsideNO from T_SAL_CONTAINER " +
                    "where FID=@Id and FSTATUS=@Status", new { Id = ContainerId, Status = ContainerStatus.Finish }, trans).ToList();
                if (containerObj == null || containerObj.Count < 1)
                {
                    throw new Exception("柜子不是已完成装车状态，不可取消完成装车！");
                }

                // The finish operator and date are overwritten with the cancelling user and the
                // current time. The next statement moves only this container's waybills that are
                // at OutWarehouse back to Instock and clears their delivery date; waybills in any
                // other status keep it.
                conn.Execute("Update T_SAL_CONTAINER set FSTATUS=@Status, FFINISHOPERATOR=@UserID,FFINISHDATE=getdate() where FID=@Id", new { Status = ContainerStatus.Containing, Id = ContainerId, UserID = userSession.UserId }, trans);
                //运单状态都变为待入仓库（除已派送外）
                int count = conn.Execute(@"Update T_SAL_WAYBILL set FSTATUS=@Status, FMODIFIERID=@UserID,FMODIFYDATE=getdate(),FDELIVERYDATE=null  
                                        where  FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) and FSTATUS=@OutWarehouse ",
                                        new { Status = WayBillStatus.Instock, ContainerId = ContainerId, UserID = userSession.UserId, OutWarehouse= WayBillStatus.OutWarehouse
                                        }, trans);
                //删除打包装柜节点
                string sql = string.Format(@"delete T_SAL_CONTAINER_T where FCONTAINERID = @ContainerId and FTRACKID=(select FID from T_BD_SUPPORTINFO where FNUMBER='YCY'); ");
                // Only the node whose FTRACKID belongs to the support-info entry numbered YCY is
                // deleted. The container's other track nodes stay and feed the recomputation
                // below.
                int result = conn.Execute(sql, new
                {
                    ContainerId = ContainerId
                }, trans);
                //更新集装箱最新轨迹字段               
                sql = @"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null and a.FCONTAINERID=@ContainerId
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID =@ContainerId;";
                //更新柜内包裹最新轨迹字段
                sql = sql + @"update t1 set t1.FWAYBILLNEWTRACK = t2.track from T_SAL_WAYBILL t1 
                                    inner join T_SAL_CONTAINER_W t3 on t1.FID=t3.FWAYBILLID
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t3.FCONTAINERID = t2.FCONTAINERID where t3.FCONTAINERID =@ContainerId and t1.FSTATUS<>@SignFor;";
                // Both statements run as one batch. The container's FNEWTRACK, and
                // FWAYBILLNEWTRACK of its waybills not yet signed for, become "track
                // name,yyyy-mm-dd hh:mi:ss" of the newest remaining node, using CONVERT style 120.
                // If no dated node remains, the inner join finds nothing and both fields keep
                // their previous text.
                conn.Execute(sql, new { ContainerId = ContainerId, SignFor = WayBillStatus.SignFor }, trans);

                //写入操作日志
                List<OperationLogModel> operationLog = new List<OperationLogModel>();
                // The log stores the bill id as a number, while the method receives the container
                // id as a string.
                long? _ContainerId = Convert.ToInt64(ContainerId);

                // JsonData keeps the row read before the change (id and inside number) as JSON,
                // next to a readable message naming the inside number.
                operationLog.Add(new OperationLogModel() { UserId = userSession.UserId, BillId = _ContainerId, TableName = DBTableName.Container, OperateDate = DateTime.Now.ToString(), OperateType = "取消完成装柜", Contents = string.Format("柜子{0}取消完成装柜", containerObj[0].InsideNO), JsonData = JsonConvert.SerializeObject(containerObj), Remarks = "" });
                // The log is written on the same connection and transaction, so it is committed or
                // discarded together with the status changes.
                CommonDALHelper.WriteOperateLog(operationLog, conn, trans);
                trans.Commit();
                isSuccess = true;
            }

            return isSuccess;
        }

        #endregion

        #region 导入实际申报金额/单据

        /// <summary>
        /// 导入实际申报金额/单据
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        public static bool ImportActualDeclarAmount(ImportFilePath importFilePath)
        {
            bool isSuccess = false;

            try
            {
                // The path is required; an empty or whitespace value stops the import before any
                // file or database access.
                if (string.IsNullOrWhiteSpace(importFilePath.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                // The client-supplied path is treated as relative to the configured import
                // directory. Anything resolving outside that directory throws before the file is
                // touched.
                string filePath = GetImportFileFullPath(importFilePath.FilePath);

                //判断文件是否存在
                if (!File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }

                System.Data.DataTable dt = new System.Data.DataTable();
                // ReadExcelFile fills dt by reference. The check below rejects both a null table
                // and a sheet that yields no data rows.
                ExcelHeper.ReadExcelFile(filePath, ref dt);
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                //数据库事务，所有操作执行之前先获取事务
                System.Data.IDbTransaction trans = null;
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // One transaction spans every row, so a single failing update discards all
                    // earlier ones from the same file.
                    trans = conn.BeginTransaction();
                    #region 导入date到表体

                    string insert = "";

                    //必填验证
                    if (!dt.Columns.Contains("外部柜号"))
                    {
                        // Headers are matched by exact text, 外部柜号 for the external container
                        // number and 金额 for the amount. Both columns must exist even if some cells
                        // are blank.
                        throw new Exception("文件中必须要有【外部柜号】列!");
                    }
                    if (!dt.Columns.Contains("金额"))
                    {
                        throw new Exception("文件中必须要有【金额】列!");
                    }

                    // Every row is written: the header row is already the DataTable's column names.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];

                        //外部柜号
                        string externalNO = Convert.ToString(row["外部柜号"]).Trim();
                        //金额
                        string actualDeclarAmount = Convert.ToString(row["金额"]).Trim();
                   

                        //保存
                        insert = $@"update T_SAL_CONTAINER set FACTUALDECLARAMOUNT=@ActualDeclarAmount
                                                                    where FEXTERNALNO=@ExternalNO;";

                        // Each row updates every container whose FEXTERNALNO equals the trimmed
                        // cell. A number with no match changes nothing and raises no error, and a
                        // number repeated in the sheet ends with the amount from its last row. The
                        // amount is sent as a string, so any conversion to the column type happens
                        // in SQL Server, and a conversion error aborts the whole file.
                        conn.Execute(insert, new
                        {
                            ActualDeclarAmount = actualDeclarAmount,
                            ExternalNO = externalNO,
                        }, trans);

                    }

                    #endregion
                    // Commit only after the loop, so the sheet's amounts are applied together or
                    // not at all.
                    trans.Commit();
                    isSuccess = true;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        #endregion

        #region 导入实际清关金额/单据

        /// <summary>
        /// 导入实际清关金额/单据
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        public static bool ImportActualClearanceAmount(ImportFilePath importFilePath)
        {
            bool isSuccess = false;

            try
            {
                // Same path, existence and content checks as the declaration import; only the
                // target column differs.
                if (string.IsNullOrWhiteSpace(importFilePath.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                // Resolution is confined to the configured import directory by
                // GetImportFileFullPath.
                string filePath = GetImportFileFullPath(importFilePath.FilePath);

                //判断文件是否存在
                if (!File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }

                System.Data.DataTable dt = new System.Data.DataTable();
                ExcelHeper.ReadExcelFile(filePath, ref dt);
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                //数据库事务，所有操作执行之前先获取事务
                System.Data.IDbTransaction trans = null;
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // A single transaction covers the whole sheet here as well.
                    trans = conn.BeginTransaction();
                    #region 导入date到表体

                    string insert = "";

                    //必填验证
                    if (!dt.Columns.Contains("外部柜号"))
                    {
                        throw new Exception("文件中必须要有【外部柜号】列!");
                    }
                    // Both required headers are checked before any row is written, so a sheet
                    // missing a column changes nothing.
                    if (!dt.Columns.Contains("金额"))
                    {
                        throw new Exception("文件中必须要有【金额】列!");
                    }

                    // Every row is written: the header row is already the DataTable's column names.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];

                        //外部柜号
                        string externalNO = Convert.ToString(row["外部柜号"]).Trim();
                        //金额
                        string actualClearanceAmount = Convert.ToString(row["金额"]).Trim();


                        //保存
                        insert = $@"update T_SAL_CONTAINER set FACTUALCLEARANCEAMOUNT=@ActualClearanceAmount
                                                                    where FEXTERNALNO=@ExternalNO;";

                        // Writes FACTUALCLEARANCEAMOUNT, matched on the external container number.
                        // Unmatched numbers are skipped silently, and for a repeated number the
                        // last row wins.
                        conn.Execute(insert, new
                        {
                            ActualClearanceAmount = actualClearanceAmount,
                            ExternalNO = externalNO,
                        }, trans);

                    }

                    #endregion
                    // Reached only when every row's update succeeded.
                    trans.Commit();
                    isSuccess = true;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        #endregion

        #region 导入实际派送金额/单据

        /// <summary>
        /// 导入实际派送金额/单据
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <returns></returns>
        public static bool ImportActualDeliveryAmount(ImportFilePath importFilePath)
        {
            bool isSuccess = false;

            try
            {
                // Same flow as the two imports above, this time for the delivery amount.
                if (string.IsNullOrWhiteSpace(importFilePath.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }

                string filePath = GetImportFileFullPath(importFilePath.FilePath);

                //判断文件是否存在
                if (!File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }

                System.Data.DataTable dt = new System.Data.DataTable();
                ExcelHeper.ReadExcelFile(filePath, ref dt);
                // A missing or empty table is rejected before a connection is opened.
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                //数据库事务，所有操作执行之前先获取事务
                System.Data.IDbTransaction trans = null;
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    #region 导入date到表体

                    string insert = "";

                    //必填验证
                    if (!dt.Columns.Contains("外部柜号"))
                    {
                        throw new Exception("文件中必须要有【外部柜号】列!");
                    }
                    // The amount column uses the same 金额 header as the other two imports, so one
                    // sheet layout fits all three; which field is written depends only on the
                    // method called.
                    if (!dt.Columns.Contains("金额"))
                    {
                        throw new Exception("文件中必须要有【金额】列!");
                    }

                    // Every row is written: the header row is already the DataTable's column names.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];

                        //外部柜号
                        string externalNO = Convert.ToString(row["外部柜号"]).Trim();
                        //金额
                        string actualDeliveryAmount = Convert.ToString(row["金额"]).Trim();


                        //保存
                        insert = $@"update T_SAL_CONTAINER set FACTUALDELIVERYAMOUNT=@ActualDeliveryAmount
                                                                    where FEXTERNALNO=@ExternalNO;";

                        // Writes FACTUALDELIVERYAMOUNT for every container with that external
                        // number, under the same matching and last-row-wins rules.
                        conn.Execute(insert, new
                        {
                            ActualDeliveryAmount = actualDeliveryAmount,
                            ExternalNO = externalNO,
                        }, trans);

                    }

                    #endregion
                    // All rows of the delivery sheet commit together.
                    trans.Commit();
                    isSuccess = true;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        #endregion

        #region 柜子通过

        /// <summary>
        ///柜子通过
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="passedModel"></param>
        /// <returns>true 成功 false 失败</returns>
        public static bool PassedContainer(UserSession userSession, PassedModel passedModel)
        {
            bool isSuccess = false;

            try
            {
                // An id list is required; a null model or an empty list throws before the
                // connection is created.
                if (passedModel == null || passedModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                // PassedType is pasted into the SQL text as a column name instead of being bound,
                // so it must be a bare identifier: a letter or underscore followed by letters,
                // digits or underscores. For example, FPASSED is accepted, while "FA,FB" or "F-1"
                // throws. A well-formed name that is not a column still fails in SQL Server.
                if (!Regex.IsMatch(passedModel.PassedType ?? "", @"^[A-Za-z_][A-Za-z0-9_]*$")) throw new Exception("字段名不合法！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // All listed containers get the same Status value plus the modifier and modify
                    // time.
                    string update = $@"Update T_SAL_CONTAINER set {passedModel.PassedType}=@Status
                                                               
                                                                ,FMODIFIERID=@ModifierId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;";

                    // Dapper expands @Ids into one parameter per element. No transaction is used,
                    // and Dapper opens the closed connection for this single statement.
                    int count = conn.Execute(update, new { ModifierId = userSession.UserId, Ids = passedModel.IdCollection, Status = passedModel.Status });

                    // False means none of the ids matched a row; true means at least one did.
                    isSuccess = count > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        #endregion

        #region 修改柜子成本

        /// <summary>
        /// 修改柜子成本
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerCostCollection"></param>
        /// <returns>true 成功 false 失败</returns>
        public static bool UpdateContainerCost(UserSession userSession, ContainerCostCollectionModel containerCostCollection)
        {
            bool isSuccess = false;
            IDbTransaction trans = null;
            try
            {
                // A null model or an empty list is rejected before any connection is opened.
                if (containerCostCollection == null || containerCostCollection.ContainerCostCollection.Count == 0) throw new Exception("数据不允许为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // Each entry updates one container inside the shared transaction. An invalid
                    // Id later in the list throws and discards the rows already updated.
                    foreach (ContainerCostModel model in containerCostCollection.ContainerCostCollection)
                    {
                        if (model.Id == null || model.Id < 1)
                        {
                            throw new Exception("传入的数据Id不允许为空！");
                        }

                        // The object passed on carries the entry's Id plus the session user and
                        // the current time as modifier and modify date.
                        ContainerModel containerModel = new ContainerModel();
                        containerModel.Id = model.Id;

                        containerModel.ModifierId = userSession.UserId;
                        containerModel.ModifyDate = DateTime.Now.ToString();

                        // The SET and WHERE clause text come from GetSearchFormate for this
                        // object, and the same object supplies the parameter values in Execute.
                        SearchFormateModel sfModel = CommonFunctionHelper.GetSearchFormate(containerModel);

                        string sql = $@"Update T_SAL_CONTAINER set {sfModel.UpdateField}
                                                                where  {sfModel.PKField};";

                        conn.Execute(sql, containerModel, trans);

                    }
                    trans.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        #endregion

        #region 关联集装箱与运单

        /// <summary>
        /// 关联集装箱与运单
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool RelationContainerWaybill(ContainerModel containerModel, UserSession userSession)
        {
            #region 判断传入参数是否完整
            // All five header fields are checked before any database access, so a failed check
            // leaves the database untouched.
            if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
            {
                throw new Exception("缺少内部柜号");
            }
            if (string.IsNullOrWhiteSpace(containerModel.ExternalNO))
            {
                throw new Exception("缺少船公司柜号");
            }
            if (string.IsNullOrWhiteSpace(containerModel.TitleNO))
            {
                throw new Exception("缺少封号");
            }
            // The cabinet type must be a positive id; null or zero are both rejected.
            if (containerModel.CabinetTypeId == null || containerModel.CabinetTypeId <= 0)
            {
                throw new Exception("缺少柜子柜型");
            }
            if (string.IsNullOrWhiteSpace(containerModel.LoadingDate))
            {
                throw new Exception("缺少装柜日期");
            }
            #endregion

            IDbTransaction trans = null;
            SearchFormateModel sfModel = null;

            //采用一个事务，确保代码要么全执行要么会滚
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                #region 判断集装箱是否存在，不存在新建，存在则删除明细运单
                // The container is looked up by inside number, not by id, and only the first match
                // is used below.
                string sql = $"select FId as Id,FINSIDENO AS InsideNO,FSTATUS as Status from T_SAL_CONTAINER " +
                           "where FINSIDENO=@InsideNO";

                // This query runs before any transaction exists: trans is still null and the
                // connection is closed, so Dapper opens and closes it for this one call.
                List<ContainerModel> containers = conn.Query<ContainerModel>(sql, new { InsideNO = containerModel.InsideNO }, trans).ToList();
                if (containers.Count > 0)
                {
                    // A container already marked finished is locked against relinking;
                    // CancelLoading is the path back to the loading status.
                    if (containers[0].Status== ContainerStatus.Finish)
                    {
                        throw new Exception("柜子已完成装柜!不可修改");
                    }
                    // The connection is opened explicitly here because BeginTransaction needs an
                    // open connection.
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    trans = conn.BeginTransaction();
                    // For an existing container, all its previous waybill links are deleted and
                    // rebuilt from WayBillCollection below. The container's own header fields are
                    // not updated on this path.
                    conn.Execute("delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId", new { ContainerId = containers[0].Id }, trans);
                }
                else
                {
                    // For a new container, the INSERT column and value lists come from
                    // GetSearchFormate, and a null result is treated as an empty container.
                    sfModel = CommonFunctionHelper.GetSearchFormate(containerModel);
                    if (sfModel == null) throw new Exception("柜子内容不能为空！");
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    trans = conn.BeginTransaction();
                    string insert = $@"insert T_SAL_CONTAINER {sfModel.InsertField}
                                                                values {sfModel.InsertValue};";
                    int count = conn.Execute(insert, containerModel,trans);
                    if (count <= 0)
                    {
                        throw new Exception("创建柜子失败");
                    }

                }
                #endregion

                // Rereading by inside number inside the transaction returns the Id of either the
                // existing row or the one just inserted.
                var containerNew = conn.Query<ContainerModel>(sql, new { InsideNO = containerModel.InsideNO },trans).FirstOrDefault();

                #region 处理运单明细
                foreach (ContainerWaybillModel wayBill in containerModel.WayBillCollection)
                {
                    // Every link row points at that container Id.
                    wayBill.ContainerId = containerNew.Id;
                    #region 集装箱明细 运输方式 临时策略
                    wayBill.ShippingMethodId = null;
                    #endregion
                    // The incoming item's Id is the waybill id, so it is copied into WayBillId for
                    // the link. ShippingMethodId and Number are cleared before the insert field
                    // list is built.
                    wayBill.WayBillId = wayBill.Id;
                    wayBill.Number = null;
                    sfModel = CommonFunctionHelper.GetSearchFormate(wayBill);

                    string insertWayBill = $@"insert T_SAL_CONTAINER_W {sfModel.InsertField}
                                                                values {sfModel.InsertValue};";
                    // A failed link insert throws before Commit, so a new container row and any
                    // deleted old links are rolled back with it.
                    int count = conn.Execute(insertWayBill, wayBill,trans);
                    if (count <= 0)
                    {
                        throw new Exception("关联运单失败");
                    }
                }
                #endregion

                // An empty WayBillCollection still commits, leaving the container with no links.
                trans.Commit();
                return true;
           }
        }

        #endregion

        #region 坤甸集装箱体积状态维护

        /// <summary>
        /// Overwrites the quantity, volume and weight of every link row of one container with the
        /// totals of the linked waybill.
        /// </summary>
        public static bool CopyWayBillVolumeToContainer(UserSession userSession, ContainerModel containerModel)
        {
            bool isSuccess = false;
            IDbTransaction trans = null;
            try
            {
                // A null Id counts as 0 and is rejected like any id below 1.
                if ((containerModel.Id ?? 0) < 1)
                {
                    throw new Exception("传入的参数不对，柜子Id不允许为空！");
                }

                string sql = "";

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    sql = $@"select t1.FID from T_SAL_CONTAINER t1 
                                                where t1.FID = @Id  ";

                    // FID is read as a string; when there is no row the result is null and the
                    // method throws below.
                    var obj = conn.QueryFirstOrDefault<string>(sql, new { Id = containerModel.Id }, trans);

                    if (string.IsNullOrWhiteSpace(obj))
                    {
                        throw new Exception("柜子不存在。");
                    }

                    // Each link row gets three correlated subqueries on its waybill. If the
                    // waybill no longer exists, isnull turns each value into 0, so the row is
                    // zeroed rather than skipped.
                    sql = $@"update t1 set FQTY=isnull((select FQTY from  T_SAL_WAYBILL where FID=t1.FWAYBILLID),0),
                                        FVOLUME=isnull((select FVOLUME from  T_SAL_WAYBILL where FID=t1.FWAYBILLID),0),
                                        FWEIGHT=isnull((select FWEIGHT from  T_SAL_WAYBILL where FID=t1.FWAYBILLID),0)
                                        from T_SAL_CONTAINER_W t1  where FCONTAINERID = @Id;";
                    conn.Execute(sql, new { Id = containerModel.Id }, trans);
                    trans.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        #endregion

        #region 坤甸复制货物体积
        /// <summary>
        /// Like CopyWayBillVolumeToContainer, but the values come from the specific T_SAL_WAYBILL_V
        /// row that each link references through FVOLUMEID, not from the waybill totals.
        /// </summary>
        public static bool CopyWayBillVolumeToContainerVolume(UserSession userSession, ContainerModel containerModel)
        {
            bool isSuccess = false;
            IDbTransaction trans = null;
            try
            {
                if ((containerModel.Id ?? 0) < 1)
                {
                    throw new Exception("传入的参数不对，柜子Id不允许为空！");
                }

                string sql = "";

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    sql = $@"select t1.FID from T_SAL_CONTAINER t1 
                                                where t1.FID = @Id  ";

                    // The existence check runs inside the transaction; a missing container throws
                    // before any update.
                    var obj = conn.QueryFirstOrDefault<string>(sql, new { Id = containerModel.Id }, trans);

                    if (string.IsNullOrWhiteSpace(obj))
                    {
                        throw new Exception("柜子不存在。");
                    }

                    // The left join needs both the waybill id and the volume-row id to match. A
                    // link whose FVOLUMEID is empty or points elsewhere gets 0 in all three
                    // fields.
                    sql = $@"update t1 set FQTY=isnull(t2.FQTY,0),
                                        FVOLUME=isnull(t2.FVOLUME,0),
                                        FWEIGHT=isnull(t2.FWEIGHT,0)
                                        from T_SAL_CONTAINER_W t1 left join  T_SAL_WAYBILL_V t2 on t2.FWAYBILLID=t1.FWAYBILLID and t2.FId=t1.FVOLUMEID where FCONTAINERID = @Id;";
                    conn.Execute(sql, new { Id = containerModel.Id }, trans);
                    trans.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }
        #endregion

        #region 导出分批清单
        /// <summary>
        /// 导出清单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="ContainerModel"></param>
        /// <returns></returns>
        public static string ExportWaybillData(UserSession userSession, ContainerModel ContainerModel)
        {
            string retMsg = "";
            try
            {
                // Only one container is exported, and it must have a positive Id.
                if (ContainerModel == null|| ContainerModel.Id==null || ContainerModel.Id<=0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                   
                    List<ContainerSendModel> sendModels = new List<ContainerSendModel>();

                    #region 清空装柜清单目录内文件

                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // The folders are joined with a backslash. The workbook is written into the
                    // ExportPath subfolder, and the ExportWaybillData subfolder path is passed to
                    // the writer as a separate argument.
                    string fileDir = $@"{exportPath}\{ExportFilePath.ExportPath}";
                    string copyFIleDir =$@"{exportPath}\{ExportFilePath.ExportWaybillData}";

                    //清除文件目录中的过期数据，确保奔溃时文件可以后续清理掉
                    FileHelper.DeleteSpecialDirectoryData(fileDir, 5);
                    #endregion

                    string sql = "";

                    List<ExportWaybillModel> sendExportModel = new List<ExportWaybillModel>();
                    //柜子ID
                    sql = $@"select t2.FMARKS as Marks,t2.FTRACKNO as TrackNo,t2.FNUMBER as Number,t2.ExpressNo as ExpressNos,t2.FGoodsName as GoodsName,t3.FWEIGHT as Weight,t3.FLENGTH as Length,t3.FWIDTH as Width,
                                        t3.FHEIGHT as Height,t3.FQTY as QTY,t3.FVOLUME as Volume,t2.FWEIGHT as TotleWeight,t4.FLoadingDate as LoadingDate,t2.FREMARKS as Remarks
                                        from T_SAL_CONTAINER_W t1 left join T_SAL_CONTAINER t4 on t4.FID=t1.FCONTAINERID 
                                        left join (
                                           /*T_SAL_WayBill拼凑包裹单号*/
                                           Select t22.FID, t22.FNUMBER, t22.FMARKS,t22.FTRACKNO,t22.FGoodsName,t22.FWEIGHT,t22.FREMARKS
                                              , tbexp.ExpressNo as ExpressNo from T_SAL_WayBill t22 left join ( 
                                            select FWAYBILLID, val as ExpressNo from (
                                            select a.FWAYBILLID,val=
                                                stuff((select ','+b.FEXPRESSNO from (select a.FWAYBILLID,b.FEXPRESSNO from T_SAL_WAYBILL_E a inner join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID) b where a.FWAYBILLID=b.FWAYBILLID for xml path('')),1,1,'')
                                                from (select a.FWAYBILLID from T_SAL_WAYBILL_E a   ) a
                                            ) t
                                                group by FWAYBILLID ,val 
                                            ) as tbexp on t22.FID=tbexp.FWAYBILLID 

                                        )t2 on t1.FWAYBILLID=t2.FID left join  T_SAL_WAYBILL_V t3 on t3.FWAYBILLID=t2.FId 
                                        inner join (select min(FID) as FID  from T_SAL_WAYBILL_V  group by FWAYBILLID) t5 on t3.FID=t5.FID  
                                    where t4.FID =@Id ";
                    // Each returned row is one waybill linked to the container. Express numbers
                    // are concatenated with FOR XML PATH(''), which turns ",a" and ",b" into
                    // ",a,b", and STUFF then drops the first character, giving "a,b". Dimensions
                    // come from one T_SAL_WAYBILL_V row per waybill, the one with the smallest
                    // FID, through the inner join with t5. A waybill with no such row is dropped
                    // by that join. TotleWeight is the whole waybill's weight, while Weight is
                    // that single row's.
                    sendExportModel = conn.Query<ExportWaybillModel>(sql, new { Id= ContainerModel .Id}).ToList();
                    // An empty result throws, using the inside number supplied by the caller
                    // rather than one read from the database.
                    if (sendExportModel.Count <= 0)
                    {
                        throw new Exception($"请选择的柜子{ContainerModel.InsideNO}未找到运单信息！");
                    }

                    #region 导出excel并生成下载链接
                    //文件名
                    retMsg = $"{ExcelHeper.RemoveSpecialCharacter(ContainerModel.InsideNO)}_YD_{$"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx"}";

                    #region 验证是否是集豹公司
                    // The flag comes from NotStandardRequirementHelper and is passed to the Excel
                    // writer as its last argument.
                    bool isExpressNo = NotStandardRequirementHelper.isListDataIncludeExpressNO();
                    #endregion
                    // The workbook is written to fileDir under the name built above.
                    string exportResult = ExcelHeper.ExportWaybillData(userSession, copyFIleDir, $@"{fileDir}\{retMsg}", sendExportModel, isExpressNo );
                    #endregion

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retMsg;
        }
        #endregion

        #region 集豹展示运输服务商，清单的表格需要展示包裹快递单号
        /// <summary>
        /// Returns true only when a cached company server session exists and its CompanyName equals
        /// a fixed literal exactly; string.Equals here is ordinal and case-sensitive. No session
        /// gives false.
        /// </summary>
        public static bool isListDataIncludeExpressNO()
        {
            CompanyServerModel session = CommonCache.GetSessionCompanyServer();
            if(session != null)
            {
                if (session.CompanyName.Equals("dalsalix"))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
