/*
 * Reads an uploaded Excel sheet of invoice lines for waybills, checks each row against the
 * database and returns the lines without writing them. The returned BatchWaybillDeclare has the
 * shape BatchAddWaybillInvoice takes. That method deletes existing detail rows for the waybills
 * listed in lstWayBillId, then inserts every line in one transaction. WayBillReceiving adds one
 * volume row to a waybill, optionally with packaging type links. It then recomputes the waybill's
 * quantity, weight, volume and amount totals from all its volume rows, and afterwards refreshes
 * the goods name, the operation log and the statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Model;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using model = MIROVIA.Services.YN.Model;
namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {


        #region 收货单导入发票
        /// <summary>
        /// 收货单导入发票
        /// </summary>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        public static model.BatchWaybillDeclare ImportWayBillInvoice(ImportWayBillModel importWayBill)
        {
            // The result starts empty; its two lists are assigned only when they gain entries, so
            // a caller may see them unset rather than empty.
            model.BatchWaybillDeclare batchWaybill = new model.BatchWaybillDeclare();
            try
            {
                if(string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                // FilePath is appended directly to the configured root, so it must already carry
                // any separator the root lacks.
                string importRoot = Convert.ToString(ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath));
                string uploadPath = $"{importRoot}{importWayBill.FilePath}";
                // Both the resolved-location check and the existence check must pass, so a path
                // like "..\x" that climbs out of the import root is reported as a missing file.
                if(!IsInsideFolder(importRoot, uploadPath) || !System.IO.File.Exists(uploadPath))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable fileData = new DataTable();
                // ReadExcelFile fills the table by reference; the first row's cells are expected
                // to become the column names checked below.
                ExcelHeper.ReadExcelFile(uploadPath, ref fileData);
                if (fileData == null || fileData.Rows.Count == 0) throw new Exception("文件内容为空!");

                //判断无效列
                List<string> listHeader = new List<string>();

                // These eight headers are the columns the row loop reads by name; a missing one
                // would otherwise fail there with a less specific column error.
                listHeader.Add("收货单号");
                listHeader.Add("中文品名");
                listHeader.Add("英文品名");
                listHeader.Add("外包装件数");
                listHeader.Add("件数");
                listHeader.Add("单价");
                listHeader.Add("币别");
                listHeader.Add("汇率");

                //检查读取的excel是否有该列
                List<string> listErrorItemName = new List<string>();
                // Header matching ignores case, and every missing header is collected so that a
                // single exception names them all, joined with ";".
                foreach (string item in listHeader)
                {
                    bool HaveflagExcelHeader = false;
                    foreach (System.Data.DataColumn col in fileData.Columns)// 循环判断 存excel读取的表头列与模板读取的列是否对应
                    {
                        if (string.Compare(col.ColumnName, item, true) == 0)
                        {
                            HaveflagExcelHeader = true;
                            break;
                        }
                    }
                    //没找到
                    if (HaveflagExcelHeader == false)
                    {
                        listErrorItemName.Add(item);


                    }
                }

                if (listErrorItemName.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", listErrorItemName)));
                }

                IDbTransaction tran = null;
                // This transaction only wraps the reads below, so all lookups for one import share
                // a single connection; nothing in this method inserts or updates.
                using (var sqlCon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlCon.State == ConnectionState.Closed) sqlCon.Open();
                    tran = sqlCon.BeginTransaction();
                    string strSql = "";

                    List<long> listLong = new List<long>();
                    List<model.WayBillDeclareModel> listDeclare = new List<model.WayBillDeclareModel>();

                    //循环进行单据的验证并组装实体
                    for (int i = 0; i < fileData.Rows.Count; i++)
                    {
                        var result = fileData.Rows[i];
                        model.WayBillDeclareModel declare = new model.WayBillDeclareModel();

                        string waybillId = Convert.ToString(result["收货单号"]).Trim();
                        string qty = Convert.ToString(result["件数"]).Trim();
                        string outqty = Convert.ToString(result["外包装件数"]).Trim();
                        string price = Convert.ToString(result["单价"]).Trim();
                        string currencyName = Convert.ToString(result["币别"]).Trim();
                        string rate = Convert.ToString(result["汇率"]).Trim();
                        string cName = Convert.ToString(result["中文品名"]).Trim();
                        string eName = Convert.ToString(result["英文品名"]).Trim();

                        // The amount is computed as quantity times price, rounded to two decimals
                        // as text; for example qty "3" and price "2.5" give "7.50", later stored
                        // as 7.50m.
                        string amount = (double.Parse(qty) * double.Parse(price)).ToString("0.00");

                        // A row must have all eight fields non-blank; there is no partial import
                        // of a row.
                        if (string.IsNullOrWhiteSpace(waybillId) || string.IsNullOrWhiteSpace(qty)
                            || string.IsNullOrWhiteSpace(price) || string.IsNullOrWhiteSpace(eName) ||
                            string.IsNullOrWhiteSpace(outqty) || string.IsNullOrWhiteSpace(currencyName) ||
                            string.IsNullOrWhiteSpace(cName) || string.IsNullOrWhiteSpace(rate))
                        {
                            throw new Exception("数据有缺失，不可导入。请核查！");
                        }


                        //判断收货单是否存在
                        strSql = $"select FID from T_SAL_WAYBILL where FID=@Id";
                        // A waybill number with no matching row yields the default 0, which the
                        // check below treats as not found.
                        var hasWayBillId = sqlCon.QueryFirstOrDefault<long>(strSql, new { Id = waybillId }, tran);
                        if (hasWayBillId <= 0)
                        {
                            throw new Exception($"收货单号{waybillId}不存在,请检查！");
                        }

                        //整理出已存在发票信息的收货单
                        if (!listLong.Contains(Convert.ToInt32(waybillId)))
                        {
                            strSql = $@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, 
                                                FCURRENCYID as CurrencyId,b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,
                                                FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;";
                            List<model.WayBillDeclareModel> lstDeclare = sqlCon.Query<model.WayBillDeclareModel>(
                                strSql, new
                                {
                                    Id = waybillId
                                }, tran, true).ToList();
                            if (lstDeclare.Count > 0)
                            {
                                //已存在
                                listLong.Add(Convert.ToInt32(waybillId));
                            }
                        }

                        //组装导入数据
                        declare.WayBillId = Convert.ToInt32(waybillId);
                        // Quantity and outer package count must be whole numbers here, even though
                        // the amount above was computed with doubles.
                        declare.QTY = Convert.ToInt32(qty);
                        declare.OutQTY = Convert.ToInt32(outqty);
                        declare.Price = decimal.Parse(price);


                        // The currency text in the sheet must match a currency name exactly; its
                        // Id is stored, not the name.
                        strSql = $"select FID from T_BD_CURRENCY where FNAME=@Name";

                        var currencyId = sqlCon.QueryFirstOrDefault<long?>(strSql, new { Name = currencyName }, tran);
                        // A null result means no currency has that name; a non-positive Id is
                        // rejected the same way.
                        if (currencyId == null || currencyId <= 0)
                        {
                            throw new Exception($"导入的币别{currencyName}，系统暂未支持");
                        }

                        declare.CurrencyId = currencyId;

                        declare.DeclareName = cName;
                        declare.DeclareEnName = eName;
                        declare.ExchangeRate = Convert.ToDecimal(rate);
                        declare.Amount = Convert.ToDecimal(amount);

                        listDeclare.Add(declare);
                    }

                    // Nothing was changed, so the commit only closes the read transaction before
                    // the collected results are handed back.
                    tran.Commit();
                    if (listLong.Count > 0)
                    {
                        batchWaybill.lstWayBillId = listLong;
                    }
                    if (listDeclare.Count > 0)
                    {
                        batchWaybill.DeclareCollection = listDeclare;
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return batchWaybill;
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests whether the file path lies under the
        /// folder; an empty folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops sibling folders from matching; for root "C:\imports",
            // "C:\imports2\a.xlsx" does not start with "C:\imports\" and is rejected.
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(path);
            // The prefix test ignores case, matching the case-insensitive paths of Windows file
            // systems.
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 批量添加收货单发票信息
        /// </summary>
        /// <param name="batchWaybillDeclare"></param>
        /// <returns></returns>
        public static bool BatchAddWaybillInvoice(model.BatchWaybillDeclare batchWaybillDeclare)
        {
            // True is returned only after the commit; any failure surfaces as an exception instead
            // of false.
            bool flag = false;
            try
            {

                // An empty batch is refused, so the delete below never runs without a matching
                // insert.
                if(batchWaybillDeclare.DeclareCollection==null||
                    !(batchWaybillDeclare.DeclareCollection.Count>0))
                {
                    throw new Exception("发票信息不允许为空！");
                }


                using (var sqlCon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlCon.State == ConnectionState.Closed) sqlCon.Open();
                    IDbTransaction tran = sqlCon.BeginTransaction();
                    string strSql = "";
                    // Only waybills flagged during import as already having invoice lines are
                    // cleared, so for those waybills the import replaces the old lines instead of
                    // adding to them.
                    if (batchWaybillDeclare.lstWayBillId != null && batchWaybillDeclare.lstWayBillId.Count > 0)
                    {
                        //按传入的Id批量删除
                        strSql = $"delete T_SAL_WAYBILL_D where FWAYBILLID in @Ids";
                        // Dapper expands the Ids list into an IN clause with one parameter per Id.
                        sqlCon.Execute(strSql, new { Ids = batchWaybillDeclare.lstWayBillId }, tran);
                    }

                    //批量添加
                    sqlCon.Execute($@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY)
                                                              values(@WayBillId,@DeclareName,@QTY,@Price,@Amount,@CurrencyId,@ExchangeRate,@DeclareEnName,@OutQTY);"
                        , batchWaybillDeclare.DeclareCollection, tran);
                    // Delete and inserts commit together, so a failed insert leaves the old lines
                    // in place.
                    tran.Commit();
                    flag = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
        #endregion

        #region 收货单收货
        /// <summary>
        /// 收货单收货
        /// </summary>
        /// <param name="wayBillVolumeModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool WayBillReceiving(WayBillVolumeModel wayBillVolumeModel
            , UserSession userSession)
        {
            // Set to true only at the end; errors are rethrown rather than reported through this
            // flag.
            bool flag = false;
            IDbTransaction tran = null;

            try
            {
                if (wayBillVolumeModel == null)
                {
                    throw new Exception($"传入的参数不可为空 ");
                }

                // WayBillId is nullable, so null, zero and negative Ids are all refused before any
                // database work.
                if (wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId <= 0)
                {
                    throw new Exception($"收货单号不可为空 ");
                }


                //处理包装类型的IDs
                List<string> lstPackgingTypeIds = new List<string>();
                // The comma-separated packaging type Ids are kept aside for the link table, and
                // each entry must convert to an integer later.
                if (!string.IsNullOrWhiteSpace(wayBillVolumeModel.PackagingType))
                {
                    lstPackgingTypeIds = wayBillVolumeModel.PackagingType.Split(',').ToList();
                    //实体绑定的时候绑定了该字符属性，当前不需进行处理，防止兼容其它使用实体绑定查询因属性不存在报错
                    wayBillVolumeModel.PackagingType = null;
                }


                //按体积进行重新计算
                if (string.IsNullOrWhiteSpace(wayBillVolumeModel.IsFullVolume)
                        || ((!string.IsNullOrWhiteSpace(wayBillVolumeModel.IsFullVolume)
                        && wayBillVolumeModel.IsFullVolume == "0")))
                {
                    //长宽高
                    decimal l, w, h;
                    // Length, Width and Height must all be set on this path, because Value on an
                    // empty nullable throws.
                    l = wayBillVolumeModel.Length.Value;

                    w = wayBillVolumeModel.Width.Value;

                    h = wayBillVolumeModel.Height.Value;



                    // A missing or non-positive quantity becomes 1, so the volume and weight below
                    // always scale by at least one package.
                    if (wayBillVolumeModel.QTY == null || wayBillVolumeModel.QTY <= 0)
                    {
                        //如果数量为空默认为1
                        wayBillVolumeModel.QTY = 1;
                    }

                    //单位转化（厘米转化为米）
                    wayBillVolumeModel.Volume = (l / 100) * (w / 100) * (h / 100) * wayBillVolumeModel.QTY;


                    // When a unit weight is given, Weight is left as sent.
                    if(wayBillVolumeModel.UnitWeight != null&& wayBillVolumeModel.UnitWeight > 0)
                    {
                        //传了单重则下面自动覆盖
                    }
                    else if(wayBillVolumeModel.Weight!=null&& wayBillVolumeModel.Weight>0)
                    {
                        //适配抛入新的系统使用总重的情况,按材积计算，计算出整个重量给到总重属性
                        wayBillVolumeModel.UnitWeight = wayBillVolumeModel.Weight;
                        // Weight is treated as the weight of one package here; for example Weight
                        // 10 and QTY 3 give UnitWeight 10 and Weight 30.
                        wayBillVolumeModel.Weight = wayBillVolumeModel.Weight * wayBillVolumeModel.QTY;
                    }

                    
                }

                // The insert column and value lists are built from the model, so they must be
                // built after the volume and weight changes above.
                var model = CommonFunctionHelper.GetSearchFormate(wayBillVolumeModel);

                using (var sqlCon = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlCon.State == ConnectionState.Closed) sqlCon.Open();
                    tran = sqlCon.BeginTransaction();
                    string strSql = "";


                    //判断是否存在
                    strSql = $@"select t1.FStatus as Status ,FNumber Number from T_SAL_WAYBILL t1 
                                                where t1.FID = @Id ";
                    var wayBill = sqlCon.QueryFirstOrDefault<dynamic>(strSql, new
                    {
                        Id = wayBillVolumeModel.WayBillId
                    }, tran);

                    string status = wayBill?.Status;
                    string number = wayBill?.Number;

                    // A waybill that does not exist, or whose status is the out-of-warehouse
                    // value, cannot receive more volume rows.
                    if (string.IsNullOrWhiteSpace(status) || status == WayBillStatus.OutWarehouse)
                    {
                        throw new Exception($"收货单{number}不存在或收货单{WayBillStatus.OutWarehouse}。");
                    }

                
                    strSql = $@"insert T_SAL_WAYBILL_V {model.InsertField}
                                                                values {model.InsertValue};SELECT SCOPE_IDENTITY();";


                    // SCOPE_IDENTITY returns the new volume row's Id within this scope, and that
                    // Id becomes the packaging link key.
                    int VId = sqlCon.QueryFirstOrDefault<int>(strSql, wayBillVolumeModel, tran);

                    List<object> listPackagingTypeParam = new List<object>();

                    //针对包装类型的处理
                    if (lstPackgingTypeIds != null && lstPackgingTypeIds.Count > 0)
                    {
                        foreach (var typeId in lstPackgingTypeIds)
                        {
                            // Each packaging type becomes one link row to the new volume row; a
                            // non-numeric Id throws and rolls back the whole receipt.
                            listPackagingTypeParam.Add(new
                            {
                                PackagingId = VId,
                                PackagingTypeId = Convert.ToInt32(typeId)
                            });
                        }


                        // Dapper runs this insert once for each entry in the parameter list.
                        strSql = $@"insert T_SAL_WAYBILL_PACKAGINGTYPE(FPACKAGINGID,FPACKAGINGTYPEID) 
                                                        values(@PackagingId,@PackagingTypeId);";
                        //批量添加
                        int excuteFlag = sqlCon.Execute(strSql, listPackagingTypeParam, tran);
                    }


                    //修改收货单的总体积和总重量
                    sqlCon.Execute($@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id"
                        , new
                        {
                            Id = wayBillVolumeModel.WayBillId

                        }, tran);



                    // The volume row, its packaging links and the new totals are committed as one
                    // unit.
                    tran.Commit();


                    // The goods name, log and statistics steps run after the commit, so if they
                    // fail the received volume is still saved but the exception still reaches the
                    // caller.
                    UpdateWayBillGoodsName(Convert.ToInt64(wayBillVolumeModel.WayBillId));

                    #region 添加操作日志

                    // The log stores the full request model as JSON; PackagingType was cleared
                    // earlier, so the type Ids do not appear in it.
                    List<model.OperationLogModel> operationLog = new List<model.OperationLogModel>();
                    operationLog.Add(new model.OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(wayBillVolumeModel.WayBillId),
                        TableName = Model.DBTableName.WAYBILL,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "收货单增加材积信息",
                        Contents = $"收货单{wayBillVolumeModel.WayBillId}增加体积重量",
                        JsonData = JsonConvert.SerializeObject(wayBillVolumeModel),
                        Remarks = ""

                    });

                    CommonDALHelper.WriteOperateLog(operationLog, sqlCon, tran);

                    #endregion

                    // Statistics are inserted first and then updated, so the update presumably
                    // operates on the statistics row the insert provides.
                    InsertWayBillStatistics(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    UpdateWayBillStatistics(Convert.ToInt64(wayBillVolumeModel.WayBillId));//增加运出发票价值的更新

                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return flag;


        }
        #endregion
    }
}
