/*
 * Builds Excel account statements and per-waybill loading-detail workbooks, marks exported
 * waybills in T_SAL_WAYBILL, checks a waybill's fee total and saves a waybill's cost record. Each
 * statement export follows the same steps. It validates the customer and date range, loads rows
 * through a report query and looks up the company name in V_BD_PeersInfo. It then picks a template
 * under the configured export folder, prunes old files, writes the workbook, and only afterwards
 * calls ExportAccountStatementState to flag the rows. SetWayBillCost keeps its lookup, its insert
 * or update and its operation log on one connection and one transaction, so they commit together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        public static string ExportAccountStatement_XC(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Is returned only when no exception escapes, because the catch rethrows; a failed
            // export never yields an empty name.
            string exportFileName = "";
            try
            {
                // A customer is required because the company-name lookup below is keyed by
                // CustomerId.
                if ((v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId)))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }
                // This variant accepts only BegEndDate; the _MF variants also accept UnpackingDate
                // as the range.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> lstWayBillModel = new List<V_WayBillModel>();
                string begEndDate = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The separator includes the spaces, so hyphens inside each date are not
                    // split. An input "X - Y" gives the label "X至Y " with a trailing space. A
                    // value without " - " yields one element, and arrTime[1] then throws.
                    var arrTime = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    begEndDate += $"{ arrTime[0]}至{arrTime[1]} ";
                }
                accountStatementModel.BegEndDate = begEndDate;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The report rows come from QueryWayBillProfit using the same filter model;
                    // the call is not given sqlConnection.
                    lstWayBillModel = QueryWayBillProfit(userSession, v_WayBillModel); //获取报表数据
                    var sql = $@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // QueryFirstOrDefault<string> returns null when no row matches, so CompanyName
                    // can be null and the export still continues.
                    var company = sqlConnection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = company;
                    // An empty result aborts before any file is written or any waybill is flagged.
                    if (!(lstWayBillModel.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！");
                    }
                    //文件导出配置
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // Paths are joined with a backslash, Windows style, under the configured
                    // export root.
                    string path = $@"{filePath}\{ ExportFilePath.ExportPath}";
                    string templatePath = $@"{filePath}\{ ExportFilePath.AccountStatementTemplate}";
                    // Pruning runs before the new workbook is written, so the file created below
                    // is not among those removed.
                    FileHelper.DeleteSpecialDirectoryData(path, 5); //清除5天前数据
                    // The file-name prefix comes from the first row's customer name. A hyphen is
                    // appended unless one is already there: "ABC" becomes "ABC-", while "ABC-" is
                    // kept. An empty name gives LastOrDefault '\0', so it becomes "-".
                    string customerName = ExcelHeper.RemoveSpecialCharacter(lstWayBillModel[0].CustomerName);
                    if (customerName.LastOrDefault() != '-')
                    {
                        customerName = $"{customerName}-";
                    }
                    // The yyyyMMddHHmmss stamp has one-second resolution, so two exports for the
                    // same customer within one second produce the same name.
                    exportFileName = $"{customerName}请款账单_{ DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx" ; //生成文件名
                    accountStatementModel.v_WayBillModels = lstWayBillModel;
                    // Uses the XC-specific writer with the fixed AccountStatementTemplate; no
                    // customer-specific template is chosen here.
                    ExcelHeper.ExportAccountStatement_XC(userSession,templatePath, $@"{path}\{exportFileName}", accountStatementModel);
                    // Rows with a null Id contribute 0 to the list passed to the flag update.
                    var lstWayBillId = lstWayBillModel.Select(i => i.Id.GetValueOrDefault()).ToList();
                    // Flagging comes after the workbook is written, so a failure while writing
                    // leaves the waybills unflagged. The update uses its own connection and is not
                    // part of any transaction here.
                    ExportAccountStatementState(lstWayBillId); //更新已导出对账
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return exportFileName;
        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        public static string ExportAccountStatement_MF(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string exportFileName = "";
            try
            {
                if ((v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId)))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }
                List<V_WayBillModel> lstWayBillModel = new List<V_WayBillModel>();
                // Either BegEndDate or UnpackingDate is enough; the request is rejected only when
                // both are blank.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate) && string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                // Rows are fetched before the connection below is opened, through
                // QueryWayBillProfit_MF.
                lstWayBillModel = QueryWayBillProfit_MF(userSession, v_WayBillModel); //获取报表数据
                string begEndDate = "";
                // BegEndDate wins for the label; UnpackingDate is used only when BegEndDate is
                // blank. If both are set, the label shows only BegEndDate.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    var arrTime = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    begEndDate += $"{ arrTime[0]}至{arrTime[1]} ";
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    // The same " - " format rule applies as for BegEndDate; a value without the
                    // separator throws on arrTime[1].
                    var arrTime = v_WayBillModel.UnpackingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    begEndDate += $"{ arrTime[0]}至{arrTime[1]} ";
                }
                accountStatementModel.BegEndDate = begEndDate;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = $@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    var company = sqlConnection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = company;
                    if (!(lstWayBillModel.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！");
                    }
                    //文件导出配置
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string path = $@"{filePath}\{ExportFilePath.ExportPath}";
                    string templatePath = $@"{filePath}\{ExportFilePath.AccountStatementTemplate}";
                    // The alternate template is considered only when the login company matches one
                    // specific value. The customer's short name then has to match a second
                    // specific value; otherwise the default template stays.
                    if (userSession.LoginCompany == "闽菲")  //特定客户使用单独模板
                    {
                        // This lookup matches V_BD_Customer.Id against the same CustomerId used
                        // for the V_BD_PeersInfo query.
                        sql = $@"select ShortCompanyName from V_BD_Customer where Id=@CustomerId";
                        var shortCompanyName = sqlConnection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                        if (!string.IsNullOrWhiteSpace(shortCompanyName) && shortCompanyName == "菲速国际")
                        {
                            templatePath = $@"{filePath}\{ExportFilePath.AccountStatementTemplate_fs}";
                        }
                    }
                    FileHelper.DeleteSpecialDirectoryData(path, 5); //清除5天前数据
                    string customerName = ExcelHeper.RemoveSpecialCharacter(lstWayBillModel[0].CustomerName);
                    if (customerName.LastOrDefault() != '-')
                    {
                        customerName = $"{customerName}-";
                    }
                    // Unlike the XC name, no label sits between the prefix and the stamp, giving
                    // "ABC-<stamp>.xlsx".
                    exportFileName = $"{customerName}{ DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx"; //生成文件名
                    accountStatementModel.v_WayBillModels = lstWayBillModel;


                    // The row objects are the same ones held in lstWayBillModel, so overwriting
                    // Remarks here changes what the writer receives. Any Remarks the query
                    // returned is replaced by the assembled customer remark.
                    foreach (var wayBillModel in accountStatementModel.v_WayBillModels)
                    {
                        wayBillModel.Remarks = assembleCustRemarkToWayBillProfit(wayBillModel);
                    }

                    // Uses the shared ExportAccountStatement writer rather than the XC one, with
                    // the template chosen above.
                    ExcelHeper.ExportAccountStatement(userSession, templatePath, $@"{path}\{exportFileName}", accountStatementModel);
                    var lstWayBillId = lstWayBillModel.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(lstWayBillId); //更新已导出对账
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return exportFileName;
        }

        /// <summary>
        /// 导出对账单by柜号
        /// </summary>
        public static string ExportAccountStatementByContainer_MF(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string exportFileName = "";
            try
            {
                if ((v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId)))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }
                List<V_WayBillModel> lstWayBillModel = new List<V_WayBillModel>();
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate) && string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                // Rows come from QueryWayBillProfitByContainer_MF; validation and date-label rules
                // match ExportAccountStatement_MF.
                lstWayBillModel = QueryWayBillProfitByContainer_MF(userSession, v_WayBillModel); //获取报表数据
                string begEndDate = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    var arrTime = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    begEndDate += $"{ arrTime[0]}至{arrTime[1]} ";
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    var arrTime = v_WayBillModel.UnpackingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    begEndDate += $"{ arrTime[0]}至{arrTime[1]} ";
                }
                accountStatementModel.BegEndDate = begEndDate;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = $@"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    var company = sqlConnection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = company;
                    if (!(lstWayBillModel.Count > 0))
                    {
                        throw new Exception("没有查相关对账单！");
                    }
                    //文件导出配置
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string path = $@"{filePath}\{ExportFilePath.ExportPath}";
                    string templatePath = $@"{filePath}\{ExportFilePath.AccountStatementTemplate}";
                    // Unlike ExportAccountStatement_MF, the short-name template check here runs
                    // for every login company.
                    sql = $@"select ShortCompanyName from V_BD_Customer where Id=@CustomerId";
                    var shortCompanyName = sqlConnection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                    if (!string.IsNullOrWhiteSpace(shortCompanyName) && shortCompanyName == "菲速国际")
                    {
                        templatePath = $@"{filePath}\{ExportFilePath.AccountStatementTemplate_fs}";
                    }
                    FileHelper.DeleteSpecialDirectoryData(path, 5); //清除5天前数据
                    string customerName = ExcelHeper.RemoveSpecialCharacter(lstWayBillModel[0].CustomerName);
                    if (customerName.LastOrDefault() != '-')
                    {
                        customerName = $"{customerName}-";
                    }
                    // The name uses the first row's CustomerName as returned by the query, joined
                    // to the stamp by an underscore, e.g. "ABC_<stamp>.xlsx".
                    exportFileName = $"{lstWayBillModel[0].CustomerName}_{ DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx"; //生成文件名
                    accountStatementModel.v_WayBillModels = lstWayBillModel;

                    foreach (var wayBillModel in accountStatementModel.v_WayBillModels)
                    {
                        wayBillModel.Remarks = assembleCustRemarkToWayBillProfit(wayBillModel);
                    }

                    // Remarks were rewritten just above, so the workbook shows the assembled
                    // remark for each row.
                    ExcelHeper.ExportAccountStatement(userSession, templatePath, $@"{path}\{exportFileName}", accountStatementModel);
                    var lstWayBillId = lstWayBillModel.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(lstWayBillId); //更新已导出对账
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return exportFileName;
        }

        /// <summary>
        /// 导出装柜明细
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="reachWayBill"></param>
        public static string ExportReachWayBill(UserSession userSession, ReachWayBillModels reachWayBill)
        {
            string exportFileName = "";
            string exportFileNames = "";
            try
            {
                // A null request, null Ids or an empty Ids array is rejected before any connection
                // is opened.
                if (reachWayBill == null || reachWayBill.Ids==null || reachWayBill.Ids.Length==0)
                {
                    throw new Exception("请至少选择一个收货单！");
                }
                List<V_WayBillModel> lstWayBillModel = new List<V_WayBillModel>();
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //获取数据
                    var sql = $@"select sw.FID Id,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGoodsName GoodsName,sw.FSTATUS Status
                                                ,sw.FGOODSENNAME GoodsEnName,sw.FQTY QTY,sw.FAMOUNT Amount,sw.FVolume Volume
                                                ,sw.FWEIGHT Weight,sc.FInsideNO InsideNO,sws.FPackagingType PackagingType
                                                from T_SAL_WAYBILL sw 
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
                                                left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
                                         where sw.FID in @Ids ";
                    // Dapper expands "in @Ids" into one parameter per id. The left joins keep
                    // waybills that have no container or statistics row, with InsideNO or
                    // PackagingType left null. A waybill linked to several containers comes back
                    // once per container.
                    lstWayBillModel = sqlConnection.Query<V_WayBillModel>(sql, new { Ids = reachWayBill.Ids }).ToList();

                    // The export fails only when none of the ids match; ids that are missing are
                    // skipped silently and simply produce no file.
                    if (!(lstWayBillModel.Count > 0))
                    {
                        throw new Exception("选择的收货单不存在！");
                    }
                    //文件导出配置
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string path = $@"{filePath}\{ExportFilePath.ExportPath}";
                    string templatePath = $@"{filePath}\{ExportFilePath.ExportReachWayBillTemplate}";
                    FileHelper.DeleteSpecialDirectoryData(path, 5); //清除5天前数据
                    // One workbook is written per returned row, so a waybill returned once per
                    // container gets several workbooks. Rows that share a Number within the same
                    // second map to the same path.
                    foreach (var wayBillModel in lstWayBillModel)
                    {
                        exportFileName = $"{wayBillModel.Number}-{ DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx"; //生成文件名
                        // The returned list is comma-separated with a trailing comma; two rows
                        // give "A-<stamp>.xlsx,B-<stamp>.xlsx,".
                        exportFileNames += exportFileName+",";
                        ExcelHeper.ExportReachWayBill(userSession,templatePath, $@"{path}\{exportFileName}", wayBillModel);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns the joined list; exportFileName holds only the last name built.
            return exportFileNames;
        }

        /// <summary>
        /// 更新已导出对账
        /// </summary>
        public static bool ExportAccountStatementState(List<long> lstWaybillId)
        {
            // The result is true when at least one row was updated. Rows already flagged are set
            // again and still count, so re-exporting existing waybills also returns true.
            bool bl = false;
            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The update ignores the current FISEXPORT value and does not check any audit or
                // status column.
                var sql = $@"update  T_SAL_WAYBILL set FISEXPORT='是' where FID in @Ids";
                var result = sqlConnection.Execute(sql, new { Ids = lstWaybillId });
                bl = result > 0 ? true : false;
            }
            return bl;
        }


        /// <summary>
        /// 验算收货单总运费
        /// 总计=运费+税金+附加费+送货费+打单费+特殊操作费+换单费+熏蒸费+保险费+清关费-优惠费
        /// 参数：收货单
        /// </summary>
        /// <returns></returns>
        public static void CalculationTotalAmount(WayBillModel wayBillModel)
        {
            // Tolerance, in currency units, allowed between the recomputed and the submitted
            // total.
            int IntCen = 1;
            // Freight.Value throws InvalidOperationException when Freight is null, so freight is
            // mandatory. Only freight is rounded to 2 decimals; the other fees are used as given.
            decimal freightAmount = wayBillModel.Freight.Value;//运费
            freightAmount = Math.Round(freightAmount, 2);
            decimal totalAmount = 0;
            // Each missing fee counts as 0, so only the fees that are present affect the sum.
            var taxAmount = wayBillModel.Tax.HasValue? Convert.ToDecimal(wayBillModel.Tax): 0;//税金
            var extrasAmount = wayBillModel.ExtrasAmount.HasValue ? Convert.ToDecimal(wayBillModel.ExtrasAmount) : 0;//附加费
            var deliveryCharge = wayBillModel.DeliveryCharge.HasValue ? Convert.ToDecimal(wayBillModel.DeliveryCharge) : 0;//送货费
            var packingCharge = wayBillModel.PackingCharge.HasValue ? Convert.ToDecimal(wayBillModel.PackingCharge) : 0;//打单费
            var specialOperationFee = wayBillModel.SpecialOperationFee.HasValue?Convert.ToDecimal(wayBillModel.SpecialOperationFee):0;//特殊操作费
            var payCharge= wayBillModel.PayCharge.HasValue ? Convert.ToDecimal(wayBillModel.PayCharge) : 0;//换单费（放货费）
            var fumigationCost = wayBillModel.FumigationCost.HasValue ? Convert.ToDecimal(wayBillModel.FumigationCost) : 0;//熏蒸费
            var insuranceCost = wayBillModel.InsuranceCost.HasValue ? Convert.ToDecimal(wayBillModel.InsuranceCost) : 0;//保险费
            var customsClearanceFee = wayBillModel.CustomsClearanceFee.HasValue ? Convert.ToDecimal(wayBillModel.CustomsClearanceFee) : 0;//清关费
            var preferentialAmount= wayBillModel.PreferentialAmount.HasValue ? Convert.ToDecimal(wayBillModel.PreferentialAmount) : 0;//客户优惠费
            // The customer discount is the only term subtracted. Example: freight 100, tax 5,
            // delivery 10 and discount 3 give 112.
            totalAmount = freightAmount+taxAmount+extrasAmount
                + deliveryCharge + packingCharge + specialOperationFee
                + payCharge + fumigationCost+ insuranceCost+ customsClearanceFee
                - preferentialAmount;

            // This check comes after the sum, so a null Freight throws before a missing
            // TotalAmount is reported.
            if (wayBillModel.TotalAmount == null)
            {
                logger.Error("缺少参数：总运费!"+Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel));
                throw new Exception("缺少参数：总运费!");
            }

            // A difference of exactly 1 passes because the test is strictly greater than. With 112
            // computed, a submitted 113 is accepted and 113.01 is rejected. The method returns
            // nothing and reports a mismatch only by throwing.
            if (totalAmount - wayBillModel.TotalAmount > IntCen || wayBillModel.TotalAmount - totalAmount > IntCen)
            {
                logger.Error("总运费计算有误!" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel)+ ",验算的总运费："+ totalAmount);
                throw new Exception("总运费计算有误!");
            }
        }

        /// <summary>
        /// 更新/新增收货单的成本费用
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillCost"></param>
        /// <returns></returns>
        public static bool SetWayBillCost(UserSession userSession, WayBillCostModel wayBillCost)
        {

            // Becomes true once the commit succeeds, whether or not a row was actually inserted or
            // updated.
            bool bl = false;
            IDbTransaction idt = null;
            try
            {

            
            string operateType = "";
            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                    // A new SqlConnection starts closed, so it is opened here; BeginTransaction
                    // needs an open connection.
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    idt = sqlConnection.BeginTransaction();
                var sql = string.Format($@"select FID as Id,FAUDITSTATUS as AuditStatus from T_SAL_WAYBILL_C where FWAYBILLID=@WayBillId ;");
                // The existing cost row is read inside the transaction, keyed by WayBillId, to
                // choose between insert and update.
                var resModel = sqlConnection.QueryFirstOrDefault<WayBillCostModel>(sql, new { WayBillId = wayBillCost.WayBillId }, idt);
                //新增 
                if (resModel == null)
                {
                        // Creator and create date are set on the model before GetSearchFormate so
                        // they are part of what it formats.
                        wayBillCost.CreaterId = userSession.UserId;
                        wayBillCost.CreateDate = System.DateTime.Now.ToString();
                    SearchFormateModel insertM = CommonFunctionHelper.GetSearchFormate(wayBillCost);
                    if (insertM == null) throw new Exception("插入内容不能为空！");
                    sql = string.Format($@"insert T_SAL_WAYBILL_C {insertM.InsertField}
                                                                values {insertM.InsertValue};SELECT SCOPE_IDENTITY();");
                    // SCOPE_IDENTITY returns the new FID in the same batch; operateType is set
                    // only when it is positive.
                    var result = sqlConnection.QueryFirstOrDefault<int>(sql, wayBillCost, idt);
                    if (result > 0)
                    {
                        operateType = "设置成本费用";
                    }
                }
                //修改
                else
                {
                    // AuditStatus "1" blocks editing. "0" allows the update. Any other value,
                    // including null, changes nothing, yet the log is still written and the commit
                    // still happens.
                    if (resModel.AuditStatus != null && resModel.AuditStatus == "1")
                    {
                        throw new Exception(string.Format($@"收货单{wayBillCost.WayBillId}的成本费用已审核不可修改！请反审核后再修改！"));
                    }
                    if (resModel.AuditStatus != null && resModel.AuditStatus == "0")
                    {
                            // The existing row's Id is copied onto the model so that the PKField
                            // condition targets that row.
                            wayBillCost.Id = resModel.Id;
                            wayBillCost.ModifierId = userSession.UserId;
                            wayBillCost.ModifyDate = System.DateTime.Now.ToString();
                        SearchFormateModel updateM = CommonFunctionHelper.GetSearchFormate(wayBillCost);
                        if (updateM == null) throw new Exception("修改内容不能为空！");
                        sql = string.Format($@"Update T_SAL_WAYBILL_C set {updateM.UpdateField}
                                                                where  {updateM.PKField};");
                        // Parameters are bound from wayBillCost, so the update uses the values set
                        // above.
                        var result = sqlConnection.Execute(sql, wayBillCost, idt);
                        if (result > 0)
                        {
                            operateType = "修改成本费用";
                        }
                    }
                }
                    //记录日志
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = wayBillCost.WayBillId,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = System.DateTime.Now.ToString(),
                    OperateType = operateType,
                    Contents = $"收货单{wayBillCost.WayBillId}{operateType}成功",
                    JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillCost),
                }, sqlConnection, idt);
                    // The commit is reached only if every step above succeeded. An exception
                    // leaves the transaction uncommitted, and disposing the connection ends it
                    // without applying the changes.
                    idt.Commit();
                bl = true;
            }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bl;
        }
    }
}
