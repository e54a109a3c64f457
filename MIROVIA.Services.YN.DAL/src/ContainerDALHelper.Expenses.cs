/*
 * Stores and removes per-container fee rows in T_SAL_CONTAINER_FEE, builds Excel exports for one
 * container, and lists waybill volume rows that still have quantity left to load. The three fee
 * methods share one pattern: validate the model, open a connection, start a transaction, run a
 * duplicate or existence check and then the write inside it, log, and commit. Every failure is
 * rethrown, so these methods either return true or throw. The export methods load the container
 * with its waybill lines, clear the temporary export folder, hand the data to ExcelHeper and
 * return only the generated file name. The two query methods derive remaining quantity, weight and
 * volume per waybill volume row by subtracting the sums already recorded in T_SAL_CONTAINER_W.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.Container;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 柜子访问数据库
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 添加柜子费用
        /// </summary>
        /// <param name="containerExpense">柜子费用实体</param>
        /// <returns>操作结果</returns>
        public static bool AddContainerExpense(ContainerExpenseModel containerExpense)
        {
            // isSucceed only becomes true after Commit, and every exception is rethrown, so the
            // method never returns false.
            bool isSucceed = false;
            IDbTransaction tran = null;
            try
            {
                if (containerExpense == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                // ContainerId is nullable, so both null and non-positive values are rejected
                // before any database work.
                if (containerExpense.ContainerId == null || containerExpense.ContainerId <= 0)
                {
                    throw new Exception(string.Format("柜子不可为空 "));
                }
                SearchFormateModel sfm = new SearchFormateModel();
                // GetSearchFormate derives the column list and value list used by the insert
                // below. The same model is then passed as Dapper's parameter object, so its
                // property values fill those parameters.
                sfm = CommonFunctionHelper.GetSearchFormate(containerExpense);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    // The duplicate check and the insert share this transaction. There is no
                    // explicit Rollback in the catch; if anything throws before Commit, closing
                    // the connection on dispose rolls the pending transaction back.
                    tran = conn.BeginTransaction();

                    string strSql = "";
                    //判断是否有重复费用信息
                    strSql = string.Format(@"select t1.FID from T_SAL_CONTAINER_FEE t1 
                                                where t1.FContainerId = @ContainerId and FFEETYPEID=@FeeTypeId");
                    // Only one fee row per fee type per container is allowed. For example, if
                    // container 7 already has a row with FeeTypeId 3, adding another type-3 fee
                    // for container 7 throws here and nothing is inserted.
                    string id = conn.QueryFirstOrDefault<string>(strSql, new { ContainerId = containerExpense.ContainerId, FeeTypeId = containerExpense.FeeTypeId }, tran);
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        throw new Exception("请不要添加相同费用类型的数据");
                    }

                    strSql = string.Format(@"insert T_SAL_CONTAINER_FEE {0}
                                                                values {1};", sfm.InsertField, sfm.InsertValue);
                    // cnt is not checked; success is judged only by the absence of an exception.
                    int cnt = conn.Execute(strSql, containerExpense, tran);


                    logger.Info("柜子添加费用信息，参数：" + StringUtils.JsonToString(containerExpense));

                    tran.Commit();
                    isSucceed = true;
                }
            }
            catch (Exception ex)
            {
                // The model and the serialized exception are logged, then the exception is
                // rethrown so the caller still sees the failure.
                logger.Error("柜子修改费用信息，参数：" + StringUtils.JsonToString(containerExpense) + "，错误信息：" + StringUtils.JsonToString(ex));
                throw ex;
            }

            return isSucceed;
        }

        /// <summary>
        /// 修改柜子费用
        /// </summary>
        /// <param name="containerExpense">柜子费用实体</param>
        /// <returns>操作结果</returns>
        public static bool ModifyContainerExpense(ContainerExpenseModel containerExpense)
        {
            bool isSucceed = false;
            IDbTransaction tran = null;
            try
            {
                // An update needs the primary key, so a null or non-positive Id is rejected.
                // ContainerId is not validated here, although the duplicate query below uses it.
                if (containerExpense == null || containerExpense.Id == null || containerExpense.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                SearchFormateModel sfm = new SearchFormateModel();
                // Supplies the SET list and the primary-key WHERE clause for the update; the whole
                // model is bound as parameters.
                sfm = CommonFunctionHelper.GetSearchFormate(containerExpense);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    tran = conn.BeginTransaction();

                    string strSql = "";
                    //判断是否有重复费用信息
                    strSql = string.Format(@"select t1.FID from T_SAL_CONTAINER_FEE t1 
                                                where t1.FContainerId = @ContainerId and FFEETYPEID=@FeeTypeId and FId<>@Id");
                    // Applies the same uniqueness rule as on insert, but excludes the row being
                    // edited with FId<>@Id. Saving a fee with its own unchanged type passes.
                    // Switching it to a type that another row of the same container already holds
                    // throws.
                    string id = conn.QueryFirstOrDefault<string>(strSql,
                        new { Id = containerExpense.Id, ContainerId = containerExpense.ContainerId, FeeTypeId = containerExpense.FeeTypeId }, tran);
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        throw new Exception("已有相同费用类型的数据");
                    }

                    strSql = string.Format(@"update T_SAL_CONTAINER_FEE set {0}
                                                                where {1};", sfm.UpdateField, sfm.PKField);
                    // The update runs in the same transaction as the check, so both take effect
                    // together at Commit.
                    int cnt = conn.Execute(strSql, containerExpense, tran);


                    logger.Info("柜子修改费用信息，参数：" + StringUtils.JsonToString(containerExpense));

                    tran.Commit();
                    isSucceed = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("柜子修改费用信息，参数：" + StringUtils.JsonToString(containerExpense) + "，错误信息：" + StringUtils.JsonToString(ex));
                throw ex;
            }

            return isSucceed;
        }

        /// <summary>
        /// 删除柜子费用
        /// </summary>
        /// <param name="userSession">当前登录用户</param>
        /// <param name="containerExpense">柜子费用实体</param>
        /// <returns>操作结果</returns>
        public static bool DeleteContainerExpense(UserSession userSession, ContainerExpenseModel containerExpense)
        {
            bool isSucceed = false;
            IDbTransaction tran = null;
            try
            {
                // Both the fee Id and its ContainerId must be positive, because the delete below
                // matches on both values.
                if (containerExpense == null || containerExpense.Id == null || containerExpense.Id < 1 || containerExpense.ContainerId == null || containerExpense.ContainerId < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }

                string strSql = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    tran = conn.BeginTransaction();

                    strSql = string.Format(@"select t1.FID from T_SAL_CONTAINER t1 
                                                where t1.FID = @Id  ");
                    // Confirms that the container itself exists; a missing container aborts before
                    // anything is deleted.
                    string id = conn.QueryFirstOrDefault<string>(strSql, new { Id = containerExpense.ContainerId }, tran);

                    if (string.IsNullOrWhiteSpace(id))
                    {
                        throw new Exception("柜子不存在。");
                    }

                    strSql = string.Format(@"delete T_SAL_CONTAINER_FEE  where FID = @Id and FContainerId=@ContainerId;");
                    // The delete matches on both FID and FContainerId, so a fee Id paired with the
                    // wrong container deletes zero rows. cnt is not checked, so that case still
                    // commits and returns true.
                    int cnt = conn.Execute(strSql, new { Id = containerExpense.Id, ContainerId = containerExpense.ContainerId }, tran);

                    logger.Info("柜子删除费用信息，参数：" + StringUtils.JsonToString(containerExpense));

                    #region 写操作日志
                    // The log entry is tied to the container through BillId and the container
                    // table name, not to the fee row, and stores the full model as JSON. In
                    // Contents, {1} is the ContainerId and {0} is the fee Id.
                    OperationLogModel operationLogModel = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = containerExpense.ContainerId,
                        TableName = DBTableName.Container,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除柜子费用明细",
                        Contents = string.Format("柜子{1}费用明细{0}已删除", containerExpense.Id, containerExpense.ContainerId),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(containerExpense),
                    };
                   CommonDALHelper.WriteOperateLog(operationLogModel, conn);
                    #endregion

                    // Commit is reached only after both the delete and the log write have
                    // returned.
                    tran.Commit();
                    isSucceed = true;
                }


            }
            catch (Exception ex)
            {
                logger.Error("柜子删除费用信息，参数：" + StringUtils.JsonToString(containerExpense) + "，错误信息：" + StringUtils.JsonToString(ex));
                throw ex;
            }

            return isSucceed;
        }

        /// <summary>
        /// 根据选择的柜子，导出装柜位置
        /// </summary>
        /// <param name="userSession">当前用户</param>
        /// <param name="containerModel">柜子信息</param>
        public static string ExportLoadingPosition(UserSession userSession, ContainerModel containerModel)
        {
            // Only the file name is returned, not the full path. The file itself is written under
            // the ExportPath subfolder of the configured export root, and the caller must look for
            // it there.
            string fileName = "";
            try
            {
                // Exactly one container is exported per call; a null or non-positive Id is
                // rejected.
                if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> dataCollection = new List<ContainerSendModel>();
                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // Both paths sit under the configured export root. tempPath receives the
                    // generated files, and templatePath is the workbook template that ExcelHeper
                    // fills.
                    string tempPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                    string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportLoadingPosition);
                    // Old files are cleared from the temporary folder before a new one is written;
                    // 5 is passed through to FileHelper as given.
                    FileHelper.DeleteSpecialDirectoryData(tempPath, 5);
                    string strResult = "";

                    long ProcessBillId = containerModel.Id.GetValueOrDefault();
                    // QueryContainerDetail looks the container up by its Id rendered as a string
                    // and returns it together with its WayBillCollection.
                    V_ContainerModel v_Container = ContainerDALHelper.QueryContainerDetail(ProcessBillId.ToString());
                    if (v_Container == null)
                    {
                        throw new Exception(string.Format("未找到所选择柜子{0}的信息！", containerModel.InsideNO));
                    }
                    // A container with no waybill lines cannot be exported. The error message uses
                    // the caller-supplied InsideNO, not the value read from the database.
                    if (v_Container.WayBillCollection == null || v_Container.WayBillCollection.Count <= 0)
                    {
                        throw new Exception(string.Format("请选择的柜子{0}未找到运单信息！", containerModel.InsideNO));
                    }


                    // The name combines the container's InsideNO with special characters removed,
                    // a fixed label, and a yyyyMMddHHmmss timestamp. Two exports of the same
                    // container within the same second therefore get the same name.
                    fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO) + "_装柜位置_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    // The flag is read from NotStandardRequirementHelper and forwarded unchanged,
                    // so that helper decides whether express numbers are included.
                    bool isListDataIncludeExpressNO = NotStandardRequirementHelper.isListDataIncludeExpressNO();
                    strResult = ExcelHeper.ExportLoadingPosition(userSession, templatePath, string.Format(@"{0}\{1}", tempPath, fileName), v_Container, isListDataIncludeExpressNO);

                }
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown without being logged.
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 根据选择的柜子，导出派送表
        /// </summary>
        /// <param name="userSession">当前用户</param>
        /// <param name="containerModel">柜子信息</param>
        public static string ExportDeliveryForm(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";

            string strCondition = " 1=1 ";
            V_ContainerModel v_Container = new V_ContainerModel();
            try
            {
                // Applies the same single-container check as the other exports.
                if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // The header is read directly from T_SAL_Container. CONVERT style 23 renders
                    // the dates as yyyy-mm-dd text, so the model receives strings rather than date
                    // values.
                    strSql = string.Format(@"select FID Id, CONVERT(nvarchar,t1.FLOADINGDATE,23) LoadingDate,FInsideNO InsideNO,FQTY QTY
                                    ,t1.FEXTERNALNO ExternalNO,FTITLENO TitleNO,Convert(nvarchar,t1.FESTIMATEDARRIVALDATE,23) EstimatedArrivalDate
                                    ,CONVERT(nvarchar,t1.FETDDATE,23) ETDDate from T_SAL_Container t1 
                                         where t1.FID=@Id ", strCondition);
                    // The connection is never opened explicitly; Dapper opens a closed connection
                    // for the call and closes it afterwards.
                    v_Container = conn.QueryFirstOrDefault<V_ContainerModel>(strSql, new { Id = containerModel.Id });
                    if (v_Container == null)
                    {
                        throw new Exception("没有查到相关柜子！");
                    }

                    // Lines come from the container-waybill link table, with waybill details
                    // left-joined. Quantity, volume, weight, box number, loading position and
                    // sequence belong to each link row. Volume and weight are rounded to 3
                    // decimals and amount to 2.
                    strSql = string.Format(@"select scw.FId Id,sw.FID WaybillId ,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGOODSNAME GoodsName,sw.FGOODSENNAME GoodsEnName
                                            ,scw.FQTY QTY,convert(decimal(18,3), scw.FVOLUME) Volume,convert(decimal(18,3),scw.FWEIGHT) Weight,convert(decimal(18,2), sw.FAMOUNT) Amount 
                                            ,sw.FREMARKS Remarks,sw.FADDRESS Address,sw.FTEL Tel
                                            ,Convert(nvarchar,sw.FStorageDate,23) as StorageDate ,sw.FSUPPLIER Supplier,sw.FEXPRESSNO ExpressNo
                                           ,scw.FBOXNO BoxNo,scw.FLOADINGPOSITION LoadingPosition,scw.FSEQ Seq
                                           ,Convert(nvarchar, sw.FSTORAGEDATE,23) as StorageDate
                                            from T_SAL_Container_W scw left join T_SAL_WAYBILL sw on sw.FId=scw.FWAYBILLID
                                            where scw.FCONTAINERID=@Id ");
                    // The lines are bound to the Id read back from the database. The query is
                    // buffered, so the list is fully read before the connection closes.
                    v_Container.WayBillCollection =
                        conn.Query<V_WayBillModel>(strSql, new { Id = v_Container.Id }, null, true).ToList();

                    // At least one pre-loaded line is required; a container with nothing loaded
                    // cannot produce a delivery form.
                    if (v_Container.WayBillCollection == null || v_Container.WayBillCollection.Count <= 0)
                    {
                        throw new Exception("柜子还未有装柜信息，请预装柜后再来导出");
                    }

                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string tempPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                    string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportDeliveryForm);
                    FileHelper.DeleteSpecialDirectoryData(tempPath, 5);

                    // Unlike the other two exports, this name carries no container number, only
                    // the label and the timestamp.
                    fileName = "派送表_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    // The writer's return value is not kept; the returned file name is how the
                    // caller finds the file in tempPath.
                    ExcelHeper.ExportDeliveryForm(userSession, templatePath, string.Format(@"{0}\{1}", tempPath, fileName), v_Container);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 根据选择的柜子，导出出仓单
        /// </summary>
        /// <param name="userSession">当前用户</param>
        /// <param name="containerModel">柜子信息</param>
        public static string ExportReceiptForm(UserSession userSession, ContainerModel containerModel)
        {
            // Follows the same steps as ExportLoadingPosition, using the same template path and
            // the same ExcelHeper call; only the label in the file name differs.
            string fileName = "";
            try
            {
                if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> dataCollection = new List<ContainerSendModel>();
                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string tempPath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportPath);
                    string templatePath = string.Format(@"{0}\{1}", exportPath, ExportFilePath.ExportLoadingPosition);
                    FileHelper.DeleteSpecialDirectoryData(tempPath, 5);
                    string strResult = "";

                    long ProcessBillId = containerModel.Id.GetValueOrDefault();
                    V_ContainerModel v_Container = ContainerDALHelper.QueryContainerDetail(ProcessBillId.ToString());
                    if (v_Container == null)
                    {
                        throw new Exception(string.Format("未找到所选择柜子{0}的信息！", containerModel.InsideNO));
                    }
                    if (v_Container.WayBillCollection == null || v_Container.WayBillCollection.Count <= 0)
                    {
                        throw new Exception(string.Format("请选择的柜子{0}未找到运单信息！", containerModel.InsideNO));
                    }


                    // The "_柜报表_" label keeps this file's name distinct from a loading-position
                    // export of the same container.
                    fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO) + "_柜报表_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    bool isListDataIncludeExpressNO = NotStandardRequirementHelper.isListDataIncludeExpressNO();
                    strResult = ExcelHeper.ExportLoadingPosition(userSession, templatePath, string.Format(@"{0}\{1}", tempPath, fileName), v_Container, isListDataIncludeExpressNO);

                }
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown without being logged.
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 通过查询条件获取待装柜的运单列表
        /// </summary>
        /// <param name="v_WayBillModel">运单查询条件</param>
        /// <param name="userSession">当前用户</param>
        /// <returns>待装柜的运单列表</returns>
        public static List<V_WayBillModel> QueryWaitShipWayBillVolume(V_WayBillModel v_WayBillModel, UserSession userSession = null)
        {
            // In normal mode the list holds the matching rows. In count mode it holds a single
            // model that carries SQL text instead.
            List<V_WayBillModel> result = new List<V_WayBillModel>();
            try
            {
                string strMarks = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BatchMarks))
                {
                    // Batch marks arrive one per line. Newlines become commas, so "A\nB" becomes
                    // "A,B", which is later turned into Marks in ('A','B').
                    strMarks = v_WayBillModel.BatchMarks.Replace('\n', ',');
                    // BatchMarks and, below, Status are cleared before the model reaches
                    // GetSearchFormate. They are applied further down as IN lists built from the
                    // saved copies.
                    v_WayBillModel.BatchMarks = null;
                }

                string strStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    strStatus = v_WayBillModel.Status;
                    v_WayBillModel.Status = null;
                }

                //获取查询的条件
                SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                string strWhere = " 1=1 ";
                // When the model carries a primary key, only the Id filter is used and QueryField
                // is ignored.
                if (!string.IsNullOrWhiteSpace(sfm.PKField))
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sfm.QueryField))
                    strWhere += " and a." + sfm.QueryField;

                //添加时间的查询条件
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The date range is one string split on " - ", so "X - Y" yields X as the
                    // start and Y as the end. A value without that separator leaves no second
                    // element, and indexing [1] throws.
                    string[] begEndDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Day-based DATEDIFF makes the range inclusive by whole day: CreateDate must
                    // fall on or after the start day and on or before the end day, whatever the
                    // time. Single quotes are doubled because both values are placed into the SQL
                    // text.
                    strWhere += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", begEndDate[0].Replace("'", "''"), begEndDate[1].Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Keywords are wrapped as %keywords% before the model is passed as Dapper's
                    // parameter object below. The helper appends its keyword condition to strWhere
                    // through ref.
                    v_WayBillModel.Keywords = string.Format(@"%{0}%", v_WayBillModel.Keywords);
                    string expendKeyWordSQL = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref strWhere);
                }

                if (!string.IsNullOrWhiteSpace(strStatus))
                {
                    // A comma-separated status becomes a quoted IN list, so "A,B" gives Status in
                    // ('A','B').
                    strWhere += string.Format(" and Status in ('{0}') ", strStatus.Replace("'", "''").Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(strMarks))
                {
                    strWhere += string.Format(" and Marks in ('{0}') ", strMarks.Replace("'", "''").Replace(",", "','"));
                }

                //添加国家的查询条件
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // AllCountry, and AllCompany below, are inserted as given, so each must
                    // already be a comma-separated list of ids.
                    strWhere += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }
                //添加公司的查询条件
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    strWhere += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }
                //默认流程状态的查询条件
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref strWhere);

                List<SupportInfoModel> ShippingMethodIds = CommonCache.GetSupportInfoByNumber("YSFS");
                // Only entries flagged IsDefault "1" restrict the shipping method, and a null Id
                // becomes 0. If no entry is flagged, no shipping-method filter is added.
                List<long> ShippingMethodId = ShippingMethodIds.Where(i => i.IsDefault == "1").Select(i => i.Id.GetValueOrDefault()).ToList();
                if (ShippingMethodId.Count > 0)
                {
                    strWhere += string.Format(" and a.ShippingMethodId in ({0}) ", string.Join<long>(",", ShippingMethodId.ToArray()));
                }

                // In count mode nothing is executed. The count SQL, with FormNO as the FormNumber
                // literal, is stored in the platform property of a new model and returned for the
                // caller to run.
                if (v_WayBillModel.platform == "count")
                {
                    V_WayBillModel countModel = new V_WayBillModel();
                    // Counts rows that still have quantity or volume left, plus rows with none
                    // left that have no link rows (IsEstimated empty). IsEstimated is '已预装柜'
                    // whenever the grouped subquery has a row for that waybill and volume, and
                    // becomes NULL through the left join otherwise.
                    countModel.platform =
                        string.Format(
                            @"select '{1}' as FormNumber, count(1) as CountStatus from V_SAL_WayBill a  left join T_SAL_WAYBILL_V v on v.FWAYBILLId=a.Id 
                                                    left join (select FPAYMENTSTATUS as PaymentStatus,FWAYBILLID,FCUstomerId from  T_SAL_WAYBILL_FEE) e on e.FWAYBILLID=a.Id and e.FCUstomerId<1000000 
                                                    left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on a.Id=d.FWAYBILLID and d.FVOLUMEID=v.FID  where  ((v.FQTY - (isnull(d.cQty, 0)) > 0 or v.FVolume - (isnull(d.cVolume, 0)) > 0) or 
                                                    (isnull(d.IsEstimated,'')='' and (v.FQTY - (isnull(d.cQty, 0)) <= 0 or v.FVolume - (isnull(d.cVolume, 0)) <= 0) ))
                                                    
                                                    and  {0} ", strWhere, v_WayBillModel.FormNO);
                    result.Add(countModel);
                    return result;
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string strSql = "";
                        // Remaining amounts equal the volume row's totals minus what
                        // T_SAL_CONTAINER_W already holds for the same waybill and volume. For
                        // example, FQTY 10 with 4 already loaded gives QTY 6. Rows with no
                        // remaining quantity, or whose FREMARKS is '已装柜', are excluded. Results
                        // sort by CreateDate, then Marks descending, then Id descending.
                        strSql = string.Format(@"select a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,v.FVolume as TotalVolume,v.FQty as TotalQty,v.FID as VolumeId,
                                                    (v.FQTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(v.FWeight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(v.FVolume-(isnull(d.cVolume,0)))) as Volume
                                                    ,CombineNO,CustomerId,v.FGoodsName GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate,STOCKNAME,STOCKID
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,a.FeeId,e.PaymentStatus
                                                    from V_SAL_WayBill a left join T_SAL_WAYBILL_V v on v.FWAYBILLId=a.Id 
									 left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id  
                                                      left join (select FPAYMENTSTATUS as PaymentStatus,FWAYBILLID,FCUstomerId from  T_SAL_WAYBILL_FEE) e on e.FWAYBILLID=a.Id and e.FCUstomerId<1000000  
                                                    left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on a.Id=d.FWAYBILLID and d.FVOLUMEID=v.FID  where   (v.FQTY - (isnull(d.cQty, 0)) > 0 ) and isnull(v.FREMARKs,'')<>'已装柜'
                                                    
                                                    and {0}  order by CreateDate ,Marks desc, a.Id desc;", strWhere);

                        // The model supplies parameters such as @Id and the keyword pattern. The
                        // query is buffered, so the list is complete before the connection is
                        // disposed.
                        result = conn.Query<V_WayBillModel>(strSql, v_WayBillModel, null, true).ToList();
                        // The generated SQL is logged at Info level on every list query.
                        logger.Info(strSql);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据所选择的柜子计划装柜信息
        /// </summary>
        /// <returns>柜子计划装柜信息</returns>
        public static List<V_WayBillModel> QueryWaitLoadingWayBillVolume(List<string> IdCollection, List<string> VolumeIdCollection)
        {
            // Remaining quantity, weight and volume are computed as in the list query of
            // QueryWaitShipWayBillVolume, but rows that are already fully loaded are not filtered
            // out.
            List<V_WayBillModel> result = new List<V_WayBillModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // The two lists filter independently: a row is returned when its waybill Id is
                    // in IdCollection and its volume FID is in VolumeIdCollection. Volume rows
                    // join only to their own waybill, and the two lists are not paired by
                    // position. GoodsName_V takes the volume row's goods name, or empty when it is
                    // null.
                    strSql = string.Format(@"select Id,Number,CustomerNumber,CustomerName,PortId,v.FID as VolumeId,
                                                     (v.FQTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(v.FWeight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(v.FVolume-(isnull(d.cVolume,0)))) as Volume
                                                    ,isnull(v.FGoodsName,'') GoodsName_V,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,GoodsNatureName,Status,Remarks
                                                    ,GoodsNatureId,IsCombine,Postcode,Address,Tel,Marks,Consignees,PackedDate,a.TrackNo
                                                    from V_SAL_WayBill a  left join T_SAL_WAYBILL_V v on v.FWAYBILLId=a.Id 
                                                    left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on a.Id=d.FWAYBILLID and d.FVOLUMEID=v.FID
                                                                where Id in @Ids and v.FID in @VolumeIds ;");
                    // Dapper expands each list into one parameter per element for the IN clauses,
                    // and an empty list matches no rows.
                    result =
conn.Query<V_WayBillModel>(strSql, new { Ids = IdCollection, VolumeIds = VolumeIdCollection }, null, true).ToList();
                }

            }
            catch (Exception ex)
            {
                // Exceptions are rethrown without being logged.
                throw ex;
            }
            return result;
        }
    }
}
