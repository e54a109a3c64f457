/*
 * Imports forecast parcel records and maintains parcel rows in the delivery-express tables.
 * CheckForecastExpressData reads an uploaded spreadsheet from the configured import folder and
 * checks its template headers. It then resolves each row's customer and warehouse and returns one
 * BatchForecastExpressModel per row. BatchForecastExpress takes such a collection and, in one
 * transaction, claims existing unowned parcels or inserts new ones, returning notes for the rows
 * it skipped. ExpresssBatchRelateCustomer reassigns a set of parcels to one customer under a
 * transaction and logs it. The other methods recompute aggregate columns on a parcel from its
 * child tables, or copy a waybill's fee figures into an order object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;
using System.IO;
using MIROVIA.Services.YN.DAL;
namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 验证快递导入的数据，导入先判断一次
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importDataModel"></param>
        /// <returns></returns>
        public static List<BatchForecastExpressModel> CheckForecastExpressData(UserSession userSession, ImportDataModel importDataModel)
        {
            // Validation failures throw rather than being recorded per row, so one bad row aborts
            // the whole import and no partial list is returned.
            List<BatchForecastExpressModel> expressModelCollection = new List<BatchForecastExpressModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(importDataModel.FilePath))
                    throw new Exception("文件目录未找到!");
                string sImportFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The relative FilePath is appended with no separator inserted. If the folder
                // setting lacks a trailing separator, e.g. "imports" plus "a.xlsx" giving
                // "importsa.xlsx", the containment check below rejects the path.
                string sFilePath = $"{sImportFolder}{importDataModel.FilePath}";
                // The containment check runs before the existence check, so a FilePath with ".."
                // segments that resolves outside the folder gets the same not-found message as a
                // missing file.
                if (!IsWithinImportFolder(sImportFolder, sFilePath) || !File.Exists(sFilePath))
                    throw new Exception("上传文件没找到!");

                DataTable table = new DataTable();
                // The table is filled through the ref parameter; its column names are what the
                // template check below compares against.
                ExcelHeper.ReadExcelFile(sFilePath, ref table, "", 0);
                if (table == null || table.Rows.Count == 0)
                    throw new Exception("File content is empty!");
                //Access DataColumn
                List<string> requiredColumns = new List<string>();
                // The member-code column is required only when the request carries no positive
                // CustomerId; with a fixed customer, every row is attributed to that customer
                // instead.
                if (importDataModel.CustomerId == null || importDataModel.CustomerId <= 0)
                {
                    requiredColumns.Add("会员代码");
                }
                // Header texts must match whole, including their embedded line breaks and spaces,
                // because the comparison below is a full-string compare that ignores only letter
                // case.
                requiredColumns.Add("快递单号 Tracking no * \n本列单元格为文本格式");
                requiredColumns.Add("快递公司\n可选，建议填写");
                requiredColumns.Add("品名 Product description *\n建议简洁清晰，减少或不用广告词");
                requiredColumns.Add("物品价值(¥)\n本包裹申报价值");
                requiredColumns.Add("件数\n同一单号下");
                requiredColumns.Add("备注\n如有易碎、验货等特殊要求请填写");
                // All missing headers are collected so a single error can name every one of them.
                List<string> missColumns = new List<string>();

                //检查列
                List<string> columnNames = new List<string>();
                // Each required name is searched linearly across the columns; a match ends the
                // inner loop, and a name that is never matched is recorded as missing.
                foreach (string colName in requiredColumns)
                {
                    bool find = false;
                    foreach (DataColumn o in table.Columns)
                    {
                        columnNames.Add(o.ColumnName);
                        if (string.Compare(o.ColumnName, colName, true) == 0)
                        {
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                    {
                        missColumns.Add(colName);
                    }
                }
                if (missColumns.Count > 0)
                {
                    // Missing headers are joined with semicolons into one message, e.g. two
                    // missing columns produce "…{first};{second}".
                    throw new Exception(string.Format("模板错误，请检查 {0}", string.Join(";", missColumns)));
                }

                //是否导入仓库
                bool flagI = false;
                // The warehouse column is optional in the template. Its presence, checked once
                // here, decides how the warehouse of every row is resolved.
                if (table.Columns.Contains("仓库 *\n本列单元格为文本格式"))
                {
                    flagI = true;
                }

                //开始验证
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    string msg = "";
                    BatchForecastExpressModel expressModel = new BatchForecastExpressModel();

                    // customerId stays empty and CompanyId stays "0" when the member-code cell is
                    // blank; the check after this branch turns that case into an error.
                    string customerId = "";
                    string CompanyId = "0";

                    if (importDataModel.CustomerId == null || importDataModel.CustomerId <= 0)
                    {
                        string cusNo = Convert.ToString(row["会员代码"]);
                        if (!string.IsNullOrWhiteSpace(cusNo))
                        {
                            CustomerModel customer = new CustomerModel();
                            customer.Number = cusNo;
                            // The customer is looked up by its member number, and only the first
                            // match is used when several customers share the number.
                            List<CustomerModel> cusM = CustomerDALHelper.QueryCustomer(customer, null);
                            if (cusM.Count > 0)
                            {
                                customerId = Convert.ToString(cusM[0].Id);
                                CompanyId = cusM[0].Company;
                            }
                            else
                            {
                                throw new Exception($"第{i + 1}行的客户代码不存在，请检查！");
                            }
                        }
                    }
                    else
                    {
                        // With a fixed customer, the company comes from the session rather than
                        // from the customer's record.
                        customerId = importDataModel.CustomerId.ToString();
                        CompanyId = userSession.Company.ToString();
                    }

                    // Reached when a member-code cell is blank; a single blank cell aborts the
                    // whole import.
                    if (string.IsNullOrWhiteSpace(customerId))
                    {
                        throw new Exception("导入的数据必须有会员代码！");
                    }
                    string sWarehouse = "";
                    List<WarehouseModel> warehouseModels = new List<WarehouseModel>();

                    // The session's warehouse list is reloaded for every row. The filtering below
                    // reassigns warehouseModels, so a list shared across rows would carry one
                    // row's filtering into the next.
                    warehouseModels = WarehouseDALHelper.QueryWarehouse(new WarehouseModel(), userSession).ToList();
                    if (flagI)
                    {
                        sWarehouse = Convert.ToString(row["仓库 *\n本列单元格为文本格式"]);
                        // If the session sees no warehouses, the cell text is kept as the name and
                        // StockId stays unset.
                        if (warehouseModels != null && warehouseModels.Count > 0)
                        {
                            // Blank warehouse cell: the list is narrowed to warehouses whose
                            // NCompany names the row's company. Exactly one match is used; more
                            // than one throws; zero leaves StockId unset and the name empty.
                            if (string.IsNullOrWhiteSpace(sWarehouse))
                            {
                                // The company id must appear in NCompany as a whole token, so
                                // company "1" does not match a list holding "12".
                                warehouseModels = warehouseModels.Where(w => Regex.IsMatch(w.NCompany, $"(?<![0-9A-Za-z]){Regex.Escape(CompanyId)}(?![0-9A-Za-z])")).ToList();
                                // E.g. with company "1", NCompany values "1,5" and "3;1" both
                                // match, so two such warehouses raise the prompt to enter one.
                                if (warehouseModels != null && warehouseModels.Count > 1)
                                {
                                    throw new Exception("请输入仓库信息");
                                }
                                if (warehouseModels != null && warehouseModels.Count == 1)
                                {
                                    expressModel.StockId = warehouseModels[0].Id.ToString();
                                    sWarehouse = warehouseModels[0].Name;
                                }
                            }
                            else if (!string.IsNullOrWhiteSpace(sWarehouse))
                            {
                                // Named warehouse: the cell must equal a warehouse name exactly
                                // and case-sensitively. The session's whole list is searched
                                // regardless of company, and the first match wins.
                                WarehouseModel warehouse = warehouseModels.Where(w => w.Name == sWarehouse).FirstOrDefault();
                                if (warehouse == null)
                                {
                                    throw new Exception($"第{i + 1}行的仓库信息{ sWarehouse}未在系统内找到，请确认仓库名是否正确！");
                                }
                                expressModel.StockId = warehouse.Id.ToString();
                            }
                        }
                    }
                    else
                    {
                        // Without the warehouse column, the first warehouse returned for the
                        // session is used for every row; the list is indexed directly, so an empty
                        // list throws here.
                        expressModel.StockId = warehouseModels[0].Id.ToString();
                        sWarehouse = warehouseModels[0].Name;
                    }


                    // The tracking number and the product description are the only cells that must
                    // be non-blank; a blank one aborts the import.
                    string expressNO = Convert.ToString(row["快递单号 Tracking no * \n本列单元格为文本格式"]);
                    if (string.IsNullOrWhiteSpace(expressNO))
                    {
                        throw new Exception("导入的数据有单号为空！");
                    }

                    string expressCompany = Convert.ToString(row["快递公司\n可选，建议填写"]);
                    string goodsName = Convert.ToString(row["品名 Product description *\n建议简洁清晰，减少或不用广告词"]);
                    if (string.IsNullOrWhiteSpace(goodsName))
                    {
                        throw new Exception("导入的快递" + expressNO + "品名为空！");
                    }
                    string goodsValue = Convert.ToString(row["物品价值(¥)\n本包裹申报价值"]);
                    string pcs = Convert.ToString(row["件数\n同一单号下"]);
                    string reMarks = Convert.ToString(row["备注\n如有易碎、验货等特殊要求请填写"]);

                    expressModel.StockName = sWarehouse;
                    expressModel.ExpressNO = expressNO;
                    expressModel.ExpressCompany = (string.IsNullOrWhiteSpace(expressCompany) ? "" : expressCompany);
                    expressModel.Remarks = (string.IsNullOrWhiteSpace(reMarks) ? "" : reMarks);
                    expressModel.GoodsName = goodsName;
                    // Value and piece count default to 0 and 1 when blank; non-numeric text such
                    // as "abc" makes Convert throw and aborts the import.
                    expressModel.GoodsValue = (string.IsNullOrWhiteSpace(goodsValue) ? 0m : Convert.ToDecimal(goodsValue));
                    expressModel.PCS = (string.IsNullOrWhiteSpace(pcs) ? 1 : Convert.ToInt32(pcs));
                    // customerId here is always the text of a numeric id, taken from the customer
                    // record or from the request.
                    expressModel.CustomerId = Convert.ToInt32(customerId);
                    expressModel.msg = msg;

                    expressModelCollection.Add(expressModel);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return expressModelCollection;
        }
        private static bool IsWithinImportFolder(string importFolder, string filePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(importFolder) ? "." : importFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Each forecast row is handled inside one transaction. Blank tracking numbers are skipped,
        /// and the row's customer must exist and not be forbidden. The normalized number then
        /// decides between claiming an existing parcel and inserting a new one. Rows that cannot be
        /// applied come back as ExpressModel entries with a Remarks reason instead of failing the
        /// batch. Any exception leaves the transaction uncommitted.
        /// </summary>
        public static List<ExpressModel> BatchForecastExpress(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            List<ExpressModel> result = new List<ExpressModel>();
            IDbTransaction tr = null;
            try
            {
                // Only a null model or an empty collection is rejected up front; the customer
                // checks happen per row inside the transaction.
                if (batchExpressModel == null || (batchExpressModel.batchtExpressCollection == null || batchExpressModel.batchtExpressCollection.Count == 0))
                {
                    throw new Exception("传入参数不对，快递信息和客户信息不能够为空！");
                }
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed) cn.Open();
                    tr = cn.BeginTransaction();
                    string sqlStr = string.Empty;

                    //如果传过来的数据有客户这更新客户
                    foreach (BatchForecastExpressModel o in batchExpressModel.batchtExpressCollection)
                    {
                        // Blank numbers are skipped silently and do not appear in the returned
                        // list.
                        if (o.ExpressNO.Trim() == "")
                            continue;
                        // New parcels start in the waiting-for-stock status.
                        string status = ExpressStatus.Waitstock;
                        //检查快递是否存在并有没有客户
                        CustomerModel customerModel = new CustomerModel();
                        // Each row must carry its own CustomerId, and the batch-level CustomerId
                        // plays no part in this lookup. A missing, zero or forbidden customer
                        // throws and aborts the whole batch.
                        if (o.CustomerId != null && o.CustomerId > 0)
                        {
                            sqlStr = $"select FID as Id,FSALEERID as SaleerId,FNAME as Name,FCompany Company from T_BD_CUSTOMER where FID=@CustomerId and FFORBIDSTATUS=0;";
                            customerModel = cn.QueryFirstOrDefault<CustomerModel>(sqlStr, new { CustomerId = o.CustomerId }, transaction: tr);
                            if (customerModel == null)
                            {
                                throw new Exception($"客户{o.CustomerId}不存在，请检查！");
                            }
                        }
                        else
                        {
                            throw new Exception($"请选择预报客户！");
                        }
                        // The number is replaced by UpdateExpressNO's result before the lookup,
                        // and this replaced value is what is inserted and reported.
                        o.ExpressNO = UpdateExpressNO(o.ExpressNO, userSession);

                        sqlStr = $"select FID as Id,isnull(FCUSTOMERID,0) as CustomerId,FSTATUS Status ,FISORDER IsOrder from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO ;";
                        //主表
                        ExpressModel expressModel = cn.QueryFirstOrDefault<ExpressModel>(sqlStr, new { ExpressNO = o.ExpressNO.Trim().ToUpper() }, transaction: tr);
                        // showMsg is added to the result only when the row is skipped, so the
                        // returned list holds just the rejected parcels.
                        ExpressModel showMsg = new ExpressModel { ExpressNO = o.ExpressNO };
                        if (expressModel != null)
                        {
                            // A parcel that has been applied for shipment, or has finished
                            // packing, is reported and never updated.
                            if (expressModel.IsOrder == ExpressStatus.ApplyforShipment || expressModel.Status == ExpressStatus.FinishPacking)
                            {
                                showMsg.Remarks = $"快递{o.ExpressNO.Trim().ToUpper()}导入失败,已预报并下单，不可再更新";
                                result.Add(showMsg);
                                continue;
                            }
                            // A parcel that already has a positive owner is reported and left
                            // unchanged, even when that owner is the same customer.
                            if (expressModel.CustomerId != null && expressModel.CustomerId > 0)
                            {
                                showMsg.Remarks = $"快递{o.ExpressNO.Trim().ToUpper()}导入失败,已经有归属客户";
                                result.Add(showMsg);
                                continue;
                            }
                            else if (expressModel.CustomerId == null || expressModel.CustomerId == 0 || expressModel.CustomerId == batchExpressModel.CustomerId)
                            {
                                // The update claims the unowned parcel for the customer and marks
                                // it forecast. It overwrites goods, piece count, carrier and
                                // remarks, and leaves status and warehouse as they were.
                                sqlStr = $"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@CompanyId,FPCS=@PCS\r\n                                    ,FGOODSNAME=@GoodsName,FGOODSVALUE=@GoodsValue\r\n                                 ,FISFORECAST=1,FEXPRESSCOMPANY=@ExpressCompany,FREMARKS=@Remarks where FID=@Id;";
                                cn.Execute(sqlStr, new
                                {
                                    Id = expressModel.Id,
                                    CustomerId = o.CustomerId,
                                    ExpressCompany = o.ExpressCompany,
                                    Remarks = o.Remarks,
                                    CompanyId = customerModel.Company,
                                    PCS = (o.PCS == null ? 1 : o.PCS),
                                    GoodsName = (o.GoodsName ?? ""),
                                    GoodsValue = (o.GoodsValue ?? 0)
                                }, tr);
                            }
                        }
                        else
                        {
                            //新增快递包裹，归属客户
                            string stockColumn = "";
                            string stockValue = "";
                            // The stock column is added to the insert only when a warehouse id was
                            // resolved; otherwise it is left out of the statement entirely.
                            if (!string.IsNullOrWhiteSpace(o.StockId))
                            {
                                stockColumn = ",FStockId";
                                stockValue = ",@StockId";
                            }
                            // SCOPE_IDENTITY returns the identity created by this insert in the
                            // same batch, and it is read back as the new parcel id for the log
                            // entry.
                            sqlStr = $"insert T_SAL_DELIVERYEXPRESS(FCUSTOMERID,FEXPRESSNO,FSTATUS,FCREATERID,FEXPRESSTYPE,\r\n                                                                                        FISFORECAST,FEXPRESSCOMPANY,FREMARKS,FCOMPANYID,FPCS,FGOODSNAME,FGOODSVALUE {stockColumn})\r\n                                                                                        values(@CustomerId,@ExpressNO,@Status,@CreaterId,@ExpressType,@IsForecast,@ExpressCompany,@Remarks,\r\n                                                                                        @CompanyId,@PCS,@GoodsName,@GoodsValue {stockValue} );\r\n                                                                                        SELECT SCOPE_IDENTITY();";
                            int expId = cn.QueryFirstOrDefault<int>(sqlStr, new
                            {
                                ExpressNO = o.ExpressNO,
                                Status = status,
                                CreaterId = userSession.UserId,
                                CustomerId = o.CustomerId,
                                ExpressType = "小件货",
                                IsForecast = 1,
                                StockId = o.StockId,
                                ExpressCompany = o.ExpressCompany,
                                Remarks = (o.Remarks == null ? "" : o.Remarks),
                                CompanyId = customerModel.Company,
                                PCS = (o.PCS == null ? 1 : o.PCS),
                                #region    加货物名称
                                GoodsName = (o.GoodsName == null ? "" : o.GoodsName),
                                GoodsValue = (o.GoodsValue == null ? 0 : o.GoodsValue)
                                #endregion
                            }, tr);

                            // Only inserts are logged here; claiming an existing parcel writes no
                            // log entry.
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = expId,
                                TableName = DBTableName.DeliveryExpress,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Batch,
                                Contents = $"快递{o}预报"
                            }, null, null);
                        }
                    }
                    // The success log is written before Commit, so it is written even if Commit
                    // itself then throws.
                    logger.Info("快递批量预报成功！ " + JsonConvert.SerializeObject(batchExpressModel));

                    tr.Commit();
                }

            }
            catch (Exception ex)
            {
                // The failure log records the serialized exception together with the whole
                // submitted batch before rethrowing.
                logger.Error("快递批量预报失败！错误信息：" + JsonConvert.SerializeObject(ex) + ",提交数据： " + JsonConvert.SerializeObject(batchExpressModel));
                throw ex;
            }
            return result;
        }
        public static void UpdateExpressVolumeStatistics(long FID)
        {
            try
            {
                // Recomputes a parcel's quantity, volume and weight as sums over its rows in
                // T_SAL_DELIVERYEXPRESS_V, e.g. two rows with quantities 1 and 2 give FQTY 3. With
                // no child rows, the left join yields nulls: volume becomes 0 through isnull,
                // while quantity and weight become NULL.
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    var sqlStr = @"update  t1 set t1.FQTY=t2.QTY,t1.FVOLUME=isnull(t2.VOLUME,0),t1.FWEIGHT=t2.Weight from T_SAL_DELIVERYEXPRESS t1 left join 
                    (select a.FEXPRESSID ,sum(isnull(a.FQTY,0)) QTY ,sum(isnull(a.FVOLUME,0)) Volume,sum(isnull(a.FWEIGHT,0)) Weight from T_SAL_DELIVERYEXPRESS_V a where FEXPRESSID=@ID  group by FEXPRESSID) t2
                    on t1.FID=t2.FEXPRESSID  where t1.FID=@ID";
                    sqlConnection.Execute(sqlStr, new
                    {
                        ID = FID
                    });
                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 统计快递图片个数
        /// </summary>
        /// <param name="FID"></param>
        public static void UpdateExpressImageCountStatistics(long FID)
        {
            // Sets the image count to the number of rows in T_SAL_DELIVERYEXPRESS_I for the
            // parcel. A parcel with no images gets 0 because COUNT never yields NULL, and an
            // unknown FID updates nothing.
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    sqlConnection.Execute("update T_SAL_DELIVERYEXPRESS set FIMAGECOUNT=(select Count(1) from T_SAL_DELIVERYEXPRESS_I where FEXPRESSID=@ID) where FID=@ID", new
                    {
                        ID = FID
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 保存订单投保信息，
        /// </summary>
        /// <param name="ExpressNo"></param>
        /// <param name="CustomerId"></param>
        /// <param name="Company"></param>
        public static void InsertOrderInfo(string ExpressNo, string CustomerId, string Company)
        {
            // Loads one waybill with its fee row, matched by tracking number, customer and
            // company. Each fee is copied as text into a single Feecollection entry, and the
            // totals go into an OrderWeightInfo that is serialized to JSON.
            using (SqlConnection SqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (SqlConnection.State == ConnectionState.Closed) SqlConnection.Open();
                //获取运单基金和运费信息
                string sql = "select FCustomsClearanceFee CustomsClearanceFee,FDeliveryCharge DeliveryCharge,FExtrasAmount ExtrasAmount,FFumigationCost FumigationCost,FInsuranceCost InsuranceCost,FPackingCharge PackingCharge,FPayCharge PayCharge,FSpecialOperationFee SpecialOperationFee,FTax Tax,A.FID Id,B.FTotalAmount TotalAmount,FChargeVolume ChargeVolume,A.FShippingChannelId ShippingChannelId,FWeight Weight from T_SAL_WAYBILL A LEFT JOIN T_SAL_WAYBILL_FEE B ON A.FID=B.FWAYBILLID where A.FEXPRESSNO=@ExpressNo and A.FCUSTOMERID=@CustomerId and A.FCOMPANYID=@Company ";

                // Dapper binds the anonymous object's members by name to @ExpressNo, @CustomerId
                // and @Company; only the first matching waybill is read.
                WayBillModel wayBill = SqlConnection.QueryFirstOrDefault<WayBillModel>(sql, new { ExpressNo, CustomerId, Company });
                List<Feecollection> feecollection = new List<Feecollection>();
                Feecollection fee = new Feecollection();
                fee.CustomsClearanceFee = wayBill.CustomsClearanceFee.ToString();
                fee.DeliveryCharge = wayBill.DeliveryCharge.ToString();
                fee.ExtrasAmount = wayBill.ExtrasAmount.ToString();
                fee.FumigationCost = wayBill.FumigationCost.ToString();
                fee.InsuranceCost = wayBill.InsuranceCost.ToString();
                fee.PackingCharge = wayBill.PackingCharge.ToString();
                fee.PayCharge = wayBill.PayCharge.ToString();
                fee.SpecialOperationFee = wayBill.SpecialOperationFee.ToString();
                fee.Tax = wayBill.Tax.ToString();
                feecollection.Add(fee);

                OrderWeightInfo orderInfo = new OrderWeightInfo();
                orderInfo.orderid = wayBill.Id;
                orderInfo.amount = wayBill.TotalAmount.ToString();
                orderInfo.chargeweight = wayBill.ChargeVolume.ToString();
                orderInfo.feecollection = feecollection;
                orderInfo.shippingchannelid = wayBill.ShippingChannelId;
                orderInfo.weight = wayBill.Weight.ToString();
                string json = JsonConvert.SerializeObject(orderInfo);
            }


        }
        /// <summary>
        /// 快递批量关联客户
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchExpressModel"></param>
        public static bool ExpresssBatchRelateCustomer(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            // Assigns one customer to a set of parcels in one transaction; the parcels are chosen
            // either by an id list or by one tracking number. The customer is found by id, or by
            // CustomerNumber when no positive id is given. A parcel outside the in-stock and
            // waiting-for-stock statuses, or already applied for shipment, aborts the call with a
            // message that lists them.
            bool flag = false;
            IDbTransaction tr = null;
            try
            {
                string strWhereC = " FID=@CustomerId ";
                // A positive CustomerId takes priority; CustomerNumber is used only when the id is
                // missing or not positive.
                if (batchExpressModel == null || batchExpressModel.CustomerId == null || batchExpressModel.CustomerId <= 0)
                {
                    if (!string.IsNullOrWhiteSpace(batchExpressModel.CustomerNumber))
                    {
                        // The number may match either the id written as text or FNUMBER, e.g.
                        // "1024" finds the customer with FID 1024 or the one numbered "1024"; the
                        // first returned row wins.
                        strWhereC = "(CONVERT(varchar, FID)=@CustomerNumber or FNUMBER=@CustomerNumber)";
                    }
                    else
                    {
                        throw new Exception($"传入的参数不对，客户编码必填! ");
                    }
                }
                string strWhereO = " FID in @Ids ";
                // The id list takes priority over ExpressNo; the single number is used only when
                // the list is absent or empty.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count <= 0)
                {
                    if (!string.IsNullOrWhiteSpace(batchExpressModel.ExpressNo))
                    {
                        strWhereO = " FEXPRESSNO=@ExpressNo";
                    }
                    else
                    {
                        throw new Exception($"传入的参数不对，快递号必填! ");
                    }
                }
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed) cn.Open();
                    tr = cn.BeginTransaction();
                    // The where clause is always one of the two fixed strings chosen above; the
                    // caller's values reach the query only as parameters.
                    string sqlStr = $"select FID as Id,FSALEERID as SaleerId,FCompany Company,FNAME as Name from T_BD_CUSTOMER where {strWhereC} and FFORBIDSTATUS=0;";

                    // Both values are always supplied; only the one named in the chosen where
                    // clause affects the query.
                    CustomerModel customerModel = cn.QueryFirstOrDefault<CustomerModel>(sqlStr, new { CustomerId = batchExpressModel.CustomerId, CustomerNumber = batchExpressModel.CustomerNumber }, transaction: tr);
                    if (customerModel == null)
                    {
                        throw new Exception($"客户{batchExpressModel.CustomerId}不存在，请检查！");
                    }
                    sqlStr = $"select FID Id,FSTATUS Status,FISORDER IsOrder,FEXPRESSNO ExpressNO  from T_SAL_DELIVERYEXPRESS where {strWhereO};";
                    //主表
                    List<ExpressModel> expresses = cn.Query<ExpressModel>(sqlStr, new { Ids = batchExpressModel.ExpressCollection, ExpressNo = batchExpressModel.ExpressNo }, transaction: tr).ToList();
                    if (expresses == null || expresses.Count <= 0)
                    {
                        throw new Exception($"选择的快递包裹不存在，请检查！");
                    }
                    string instock = "";
                    string orderStr = "";

                    // Each parcel lands in at most one list; a status outside in-stock and
                    // waiting-for-stock takes precedence over the applied-for-shipment flag.
                    foreach (ExpressModel item in expresses)
                    {
                        if (item.Status != ExpressStatus.Instock && item.Status != ExpressStatus.Waitstock)
                        {
                            instock = instock + item.ExpressNO + ",";
                        }
                        else if (item.IsOrder == ExpressStatus.ApplyforShipment)
                        {
                            orderStr = orderStr + item.ExpressNO + ",";
                        }
                    }

                    string re = "";
                    if (!string.IsNullOrWhiteSpace(instock))
                    {
                        // Numbers are listed with a trailing comma, e.g. "A1,B2,", and both
                        // messages are combined into one exception.
                        re += $"快递单号{instock}已拣货不可修改客户信息。";
                    }
                    if (!string.IsNullOrWhiteSpace(orderStr))
                    {
                        re += $" 快递单号{orderStr}已下单不可修改客户信息。";
                    }
                    if (!string.IsNullOrWhiteSpace(re))
                    {
                        throw new Exception(re);
                    }
                    string ss = "";
                    // The update uses the same filter that selected the parcels, either the id
                    // list or the tracking number.
                    sqlStr = $"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(){ss}\r\n                                                        where {strWhereO}; ";
                    // effectRow counts the parcels actually changed by the update, which uses the
                    // same filter as the selection above.
                    int effectRow = cn.Execute(sqlStr, new
                    {
                        CustomerId = customerModel.Id,
                        Ids = batchExpressModel.ExpressCollection,
                        ExpressNo = batchExpressModel.ExpressNo,
                        Company = customerModel.Company,
                        ModifierId = userSession.UserId,
                    }, tr);
                    // The log is written only when at least one row changed and is keyed by the
                    // customer id, not by a parcel id; duplicate numbers are collapsed in its
                    // text.
                    if (effectRow > 0)
                    {
                        List<string> write = expresses.Select(e => e.ExpressNO).Distinct().ToList();

                        string content = $"快递{string.Join(",",write.ToArray())}关联客户，客户名称是{customerModel.Name}";
                        List<OperationLogModel> logs = new List<OperationLogModel>();
                        logs.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.RelateCustomer,
                            Contents = content,
                            JsonData = JsonConvert.SerializeObject(batchExpressModel),
                            Remarks = ""
                        });
                        //写关联日志
                        CommonDALHelper.WriteOperateLog(logs, cn, tr);
                    }
                    // flag becomes true only after the commit. Every failure reaches the caller as
                    // an exception, so the method never returns false.
                    tr.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
    }
}
