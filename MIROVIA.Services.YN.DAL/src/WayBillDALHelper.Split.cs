/*
 * Splits the selected box lines off a waybill into a newly inserted waybill, all inside one
 * database transaction. The parent header is read and copied with a follow-on number, the current
 * user and in-stock status, and its attached waybill files are copied too. For each selected line,
 * the original row is archived into T_SAL_WAYBILL_VB and reduced by the split quantity, with its
 * remaining weight, volume and amount recomputed. A matching new line holding the split share is
 * inserted under the new waybill. Emptied parent lines are then deleted, both headers' totals are
 * re-summed and the parent is marked with the new id. Names and statistics are refreshed after the
 * commit.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using System.Data;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 拆分运单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool SplitWaybill(V_WayBillModel v_WayBillModel, UserSession userSession)
        {
            // Divisor for the new line's volume, which is length × width × height × split quantity
            // divided by it; for example, 2 boxes of 50 × 40 × 30 give 120000 / 1000000 = 0.12.
            int v = 1000000;
            bool result = false;
            IDbTransaction transaction = null;
            // Both checks run before any connection is opened, so a null model or an empty line
            // list fails without touching the database.
            if (v_WayBillModel == null)
            {
                throw new Exception("请选择需要拆分的收货单。");
            }
            if (v_WayBillModel.VolumeCollection == null || v_WayBillModel.VolumeCollection.Count <= 0)
            {
                throw new Exception("请选择收货单需要拆分出去的明细信息");
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();

                    // Every read and write below passes this transaction; if any step throws,
                    // Commit is never reached and the connection is disposed with the work
                    // uncommitted.
                    transaction = connection.BeginTransaction();
                    string SQLSTR = string.Empty;
                    //：查询箱外单详细信息
                    SQLSTR = string.Format(@"select 
                        FCUSTOMERID CustomerId,FNUMBER Number,FEXPRESSNO ExpressNO,FMARKS Marks,FSTOCKID StockId,FCARGOSTOWAGEMODEID CargoStowageModeId
                        ,FSHIPPINGCHANNELID ShippingChannelId,FCNGOODSNATUREID CNGoodsNatureId,FIDNGOODSNATUREID IDNGoodsNatureId
                        ,FPACKAGINGTYPEID PackagingTypeId,FSALERID SalerId,FSTORAGELOCATION StorageLocation,FSTORAGEDATE StorageDate
                        ,FPORTID PortId,FCONTACTS Contacts,FTEL Tel,FPOSTCODE PostCode,FADDRESS Address,FREMARKS Remarks,FCOMPANYID CompanyId
                        ,FLINEID LineId,FSUPPLIER Supplier,FSPLITWAYBILLID SplitWaybillId
                       from T_SAL_WAYBILL where fid = {0}; ", v_WayBillModel.Id);
                    // The header is read back from the database by the caller's Id rather than
                    // taken from the caller's model; no row means the waybill does not exist.
                    WayBillModel wayBillModel = connection.QueryFirstOrDefault<WayBillModel>(SQLSTR, null, transaction);
                    if (wayBillModel == null)
                    {
                        throw new Exception("收货单未找到，请核查。");
                    }
                    // 收货单已拆分，不可重复拆分
                    if (wayBillModel.SplitWaybillId != null && wayBillModel.SplitWaybillId > 0)
                    {
                        throw new Exception("已拆分的收货单不可重复拆分。");
                    }
                    //主单收货单号
                    string ParentWaybillNo = wayBillModel.Number;
                    //新单收货单号
                    string[] Numberarr = wayBillModel.Number.Split('-');
                    // WaybillNo is the new waybill's number; SplitWaybillNo is an optional SET
                    // fragment appended to the parent's later update, filled only when the parent
                    // must be renamed.
                    string WaybillNo = "";
                    string SplitWaybillNo = "";
                    // A number that already contains a dash is treated as an earlier split, and
                    // its last segment is advanced by one letter. Convert.ToChar on a string
                    // throws unless the segment is exactly one character, so "W100-AB" fails here,
                    // while "W100-B" yields 'C'.
                    if (Numberarr.Length > 1)
                    {
                        Char Splitchar = Convert.ToChar((Convert.ToChar((Numberarr[Numberarr.Length - 1]))) + 1);
                        // "W100-Z" gives '[', which lies past 'Z', so follow-on numbers stop at Z.
                        if (Splitchar > 'Z' || Splitchar < 'A')
                        {
                            throw new Exception($"收货单{wayBillModel.Number}不可拆除");
                        }
                        // Dropping the last two characters removes "-X", which the one-character
                        // check above makes exact; "W100-B" becomes "W100-C". The parent keeps its
                        // own number in this branch.
                        WaybillNo = wayBillModel.Number.Substring(0, wayBillModel.Number.Length - 2) + "-" + Splitchar;
                    }
                    else
                    {
                        // An undashed number such as "W100" gives the new waybill "W100-B".
                        // Through this fragment, bound to @SplitNumber, the parent is renamed to
                        // "W100-A" in the later header update.
                        SplitWaybillNo = ",FNUMBER=@SplitNumber";
                        WaybillNo = wayBillModel.Number + "-B";
                    }
                    // The loaded parent model is reused as the new header. Only the number, dates,
                    // creator and status are overwritten, so the other selected columns are copied
                    // as they are. That includes SplitWaybillId, which the check above showed is
                    // null or not positive.
                    wayBillModel.Number = WaybillNo;
                    wayBillModel.ModifyDate = System.DateTime.Now.ToString();
                    wayBillModel.CreaterId = userSession.UserId;
                    wayBillModel.CreateDate = System.DateTime.Now.ToString();
                    wayBillModel.Status = WayBillStatus.Instock;
                    //将实体模型的属性字段拼接成insert需要的格式
                    SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBillModel);
                    // InsertField and InsertValue are built from the model's properties;
                    // SCOPE_IDENTITY returns the new header's id.
                    SQLSTR = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", formateModel.InsertField, formateModel.InsertValue
                                        );
                    // wayBillModel is also passed as Dapper's parameter object, so any @-named
                    // values in the insert list bind to its properties.
                    int WaybillId = connection.QueryFirstOrDefault<int>(SQLSTR, wayBillModel, transaction);
                    // All line and total work depends on a positive new id. Without one, this
                    // block is skipped, the transaction still commits and the method returns
                    // false.
                    if (WaybillId > 0)
                    {
                        //获取运单文件复制到拆分生成的单
                        SQLSTR = string.Format(@"insert T_BD_FILE (FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE)
                            select {0},FFORTABLE,FFILEURL,FTYPE  from T_BD_FILE where FTABLEDATAID=@WaybillId and FFORTABLE='T_SAL_WAYBILL' and FTYPE= 'WAYBILL'", WaybillId);
                        // Each copied file row is stamped with the new id formatted into the
                        // select. @WaybillId is bound to the parent's id, so only the parent's
                        // 'WAYBILL' files are copied.
                        connection.Execute(SQLSTR, new { WaybillId = v_WayBillModel.Id }, transaction);
                        // Comma-terminated lists of distinct goods names from the split lines,
                        // later written to the new header.
                        string EnGoodsNames = "";
                        string GoodsNames = "";
                        for (int i = 0; i < v_WayBillModel.VolumeCollection.Count; i++)
                        {
                            WayBillVolumeModel item = v_WayBillModel.VolumeCollection[i];
                            // Only the id, quantity and box number come from the stored row; the
                            // weight, volume, amount, price and dimensions used below come from
                            // the caller's item.
                            SQLSTR = $"select FId Id,FQTY QTY,FBOXNO BoxNo from T_SAL_WAYBILL_V where FId={item.PackagingId}";
                            WayBillVolumeModel orgWayBillVolumeModel = connection.QueryFirstOrDefault<WayBillVolumeModel>(SQLSTR, null, transaction);
                            if (orgWayBillVolumeModel == null)
                            {
                                throw new Exception($"收货单{ParentWaybillNo}的箱号{item.BoxNo}不存在");
                            }
                            //拆分明细的数量大于源单明细的数量时，直接抛出异常
                            if (orgWayBillVolumeModel.QTY < item.SplitQty)
                            {
                                // A split quantity equal to the stored quantity is allowed and
                                // takes the whole line; the emptied parent line is deleted after
                                // the loop.
                                throw new Exception($"新单明细的件数{item.SplitQty}不可大于原单明细的件数{orgWayBillVolumeModel.QTY}");
                            }
                            // Negative quantities skip the line. Zero is not skipped, so a zero
                            // split still archives the row and inserts a new line with quantity 0.
                            if (item.SplitQty < 0)
                            {
                                continue;
                            }
                            //需要拆分，则新增一笔箱外单
                            SQLSTR = string.Format(@"insert  T_SAL_WAYBILL_VB
                                            (
                                               FPACKAGINGID,FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FGOODSNAME,FGOODSENNAME
                                                ,FPCS,FPICTURE,FUNITWEIGHT,FREMARKS,FPRICE,FAMOUNT,FCNGOODSNATUREID,FIDNGOODSNATUREID,
                                                FTOTALQTY,FGOODSMODEL,FBOXNO
                                            ) 
                                            select FID,FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FGOODSNAME,FGOODSENNAME
                                                ,FPCS,FPICTURE,FUNITWEIGHT,FREMARKS,FPRICE,FAMOUNT,FCNGOODSNATUREID,FIDNGOODSNATUREID,
                                                FTOTALQTY,FGOODSMODEL,FBOXNO from T_SAL_WAYBILL_V where FID={0};", item.PackagingId
                            );
                            // The original row is copied unchanged into T_SAL_WAYBILL_VB with its
                            // own id as FPACKAGINGID, keeping its pre-split state before it is
                            // reduced below.
                            connection.Execute(SQLSTR, null, transaction);

                            string qty = "";//数量
                            item.BoxNo = orgWayBillVolumeModel.BoxNo;
                            decimal unitWeight = 0;
                            // rweight becomes the parent line's remaining weight, and unitWeight
                            // the per-piece weight also used for the new line. Both stay 0 when
                            // there is no unit weight and no positive weight.
                            decimal rweight = 0;
                            if (item.UnitWeight != null)
                            {
                                //如果有单件重量，则原单剩余重量=原单重量-单件重量*拆分件数

                                unitWeight = Math.Round(Convert.ToDecimal(item.UnitWeight), 2);
                                // Example: Weight 10, a UnitWeight of 2.004 rounded to 2.00 and
                                // SplitQty 3 leave 10 - 6 = 4.00.
                                rweight = Convert.ToDecimal(item.Weight - (unitWeight * item.SplitQty));
                                rweight = Math.Round(Convert.ToDecimal(rweight), 2);
                                //重量=新单的总重量-新单中拆出去的重量
                            }
                            else
                            {
                                //如果没有单件重量，则按原单件数比例计算单件重量
                                if (item.Weight > 0)
                                {
                                    //原单单件重量
                                    unitWeight = Math.Round(Convert.ToDecimal(item.Weight / item.QTY), 2);
                                    //拆分单重量
                                    decimal? splitWeight = unitWeight * item.SplitQty;
                                    //如果拆分单重量小于原单重量，则原单剩余重量为原单重量减去拆分单重量
                                    if (splitWeight < item.Weight)
                                    {
                                        // With Weight 10, QTY 3 and SplitQty 1, the per-piece
                                        // weight rounds to 3.33, so 6.67 remains and the new line
                                        // gets 3.33. If the split reaches or exceeds the weight,
                                        // rweight stays 0.
                                        rweight = Math.Round(Convert.ToDecimal(item.Weight - (unitWeight * item.SplitQty)), 2);
                                    }
                                }
                            }
                            decimal unitVolume = 0;
                            // PCS is forced to at least 1 because it serves as both a multiplier
                            // and a divisor in the amount calculation.
                            item.PCS = item.PCS > 0 ? item.PCS : 1;
                            decimal ramount = 0;
                            // 重新计算金额
                            if (item.Price != null)
                            {
                                //如果有金额单价，则原单剩余金额=原单金额-单价*每件数量*拆分件数
                                unitVolume = Math.Round(Convert.ToDecimal(item.Price), 2);
                                // Here unitVolume holds the rounded price, not a volume. Example:
                                // Price 1.5, PCS 2, SplitQty 3 and Amount 20 leave 20 - 9 = 11.00.
                                ramount = Math.Round(Convert.ToDecimal(item.Amount - unitVolume * item.PCS * item.SplitQty), 2);
                            }
                            else
                            {
                                //如果没有金额单价，则按原单件数比例计算
                                if (item.Amount > 0)
                                {
                                    //原单单件金额
                                    unitVolume = Math.Round(Convert.ToDecimal(item.Amount / (item.QTY * item.PCS)), 2);
                                    //拆分单金额
                                    decimal? splitAmount = item.PCS * unitVolume * item.SplitQty;
                                    //如果拆分单金额小于原单金额，则原单剩余金额为原单金额减去拆分单金额
                                    if (splitAmount < item.Amount)
                                    {
                                        // Without a price, the per-unit amount is Amount / (QTY ×
                                        // PCS) rounded to 2 places. Amount 100, QTY 3, PCS 1 and
                                        // SplitQty 1 give 33.33, leaving 66.67. A split that
                                        // reaches the whole amount leaves ramount at 0.
                                        ramount = Math.Round(Convert.ToDecimal(item.Amount - item.PCS * unitVolume * item.SplitQty), 2);
                                    }
                                }
                            }
                            // unitvolume holds the parent line's remaining volume, kept to 6
                            // decimal places, and stays 0 when neither volume source is positive.
                            decimal unitvolume = 0;
                            if (item.UnitVolume > 0)
                            {
                                //如果有单件体积，则原单剩余体积=原单体积-单件体积*拆分件数

                                unitvolume = Math.Round(Convert.ToDecimal(item.Volume - item.UnitVolume * item.SplitQty), 6);
                                // A negative remainder is clamped to 0; for example, Volume 1.0,
                                // UnitVolume 0.3 and SplitQty 4 give -0.2, which is stored as 0.
                                if (unitvolume <= 0)
                                {
                                    unitvolume = 0;
                                }
                            }
                            else if (item.Volume > 0)
                            {
                                //如果没有单件体积，则按原单件数比例计算原单剩余体积
                                unitvolume = Math.Round(Convert.ToDecimal(item.Volume - item.Volume / item.QTY * item.SplitQty), 6);
                            }
                            // The quantity is decremented from the stored value, while weight,
                            // volume and amount are overwritten with the remainders computed
                            // above.
                            SQLSTR = $"update T_SAL_WAYBILL_V set FQTY=FQTY-{item.SplitQty},FWeight={rweight},FVOLUME={unitvolume},FAMOUNT={ramount} {qty} where FID={item.PackagingId}";
                            connection.Execute(SQLSTR, null, transaction);

                            // The item's fields are recomputed here for the new line's row. A null
                            // price gives the new line an amount of 0.
                            item.Amount = Math.Round(Convert.ToDecimal(item.SplitQty * item.PCS * item.Price), 2);
                            // The new line's volume is recomputed from the item's dimensions and
                            // the divisor v rather than taken as a share of the parent's volume.
                            item.Volume = ((decimal?)(item.SplitQty) * item.Length * item.Width * item.Height) / v;
                            // unitWeight is either the rounded given unit weight or the
                            // proportional one from above, so the new line's weight matches what
                            // was subtracted from the parent.
                            item.Weight = unitWeight * item.SplitQty;

                            //新增 一个箱内单
                            SQLSTR = string.Format(@"insert  T_SAL_WAYBILL_V
                                            (
                                                FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FGOODSNAME,FGOODSENNAME
                                                ,FPCS,FPICTURE,FUNITWEIGHT,FREMARKS,FPRICE,FAMOUNT,FCNGOODSNATUREID,FIDNGOODSNATUREID,
                                                FTOTALQTY,FGOODSMODEL,FBOXNO
                                            )
                                            select {0},FLENGTH,FWIDTH,FHEIGHT,{1},{6},{2},FISFULLVOLUME
                                            ,FGOODSNAME,FGOODSENNAME,FPCS,FPICTURE,FUNITWEIGHT,FREMARKS,FPRICE,{3},FCNGOODSNATUREID
                                            ,FIDNGOODSNATUREID,FTOTALQTY,FGOODSMODEL,@BoxNo
                                            from T_SAL_WAYBILL_V where FID={5};SELECT SCOPE_IDENTITY();",
                                            WaybillId, item.Volume, item.SplitQty, item.Amount, item.BoxNo, item.PackagingId,item.Weight
                            );
                            // The new line copies the descriptive columns from the parent line but
                            // takes its waybill id, volume, weight, quantity and amount from the
                            // item. The box number is bound as @BoxNo, with null sent as an empty
                            // string, and SCOPE_IDENTITY returns the new line's id.
                            int newPackId = connection.QueryFirstOrDefault<int>(SQLSTR, new { BoxNo = item.BoxNo ?? "" }, transaction);

                            //更新箱内单的包装类型

                            if (newPackId > 0)
                            {
                                //更新箱内单的包装类型
                                SQLSTR = string.Format(@"insert T_SAL_WAYBILL_PACKAGINGTYPE (FPACKAGINGID,FPACKAGINGTYPEID)
                                        select {0}, FPACKAGINGTYPEID from T_SAL_WAYBILL_PACKAGINGTYPE where FPACKAGINGID={1}", newPackId, item.PackagingId);
                                // The new line inherits each packaging type row of the parent
                                // line.
                                connection.Execute(SQLSTR, null, transaction);
                            }

                            //更新运单的英文品名
                            var engName = "";
                            var Name = "";
                            if (!string.IsNullOrWhiteSpace(item.GoodsEnName))
                            {
                                if (item.GoodsEnName.Length > 100)
                                {
                                    engName = item.GoodsEnName.Substring(0, 100);
                                }
                                // A name is appended only if the list does not already contain it
                                // as a substring and the list, with its trailing comma, stays
                                // within 300 characters. Names that would overflow are dropped.
                                string strtemp = EnGoodsNames + item.GoodsEnName + ",";
                                if (!EnGoodsNames.Contains(item.GoodsEnName) && strtemp.Length <= 300)
                                {
                                    EnGoodsNames = strtemp;
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(item.GoodsName))
                            {
                                if (item.GoodsName.Length > 100)
                                {
                                    Name = item.GoodsName.Substring(0, 100);
                                }
                                string strtemp = GoodsNames + item.GoodsName + ",";
                                // Chinese names follow the same rules as the English ones.
                                if (!GoodsNames.Contains(item.GoodsName) && strtemp.Length <= 300)
                                {
                                    GoodsNames = strtemp;
                                }
                            }
                        }
                        //更新主单的总件数、总重量、总体积

                        SQLSTR = $@"
                                                delete T_SAL_WAYBILL_V where FWAYBILLID={v_WayBillModel.Id} and FQTY<=0;
                                            ";
                        // Lines moved entirely to the new waybill, with quantity 0 or below, are
                        // removed before the parent's totals are re-summed.
                        connection.Execute(SQLSTR, null, transaction);
                        //更新
                        SQLSTR = string.Format(@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FSPLITWAYBILLID=@WaybillId {0}
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", SplitWaybillNo);
                        // The parent's quantity, weight, volume and amount become sums over its
                        // remaining lines, and FSPLITWAYBILLID is set to the new id, which blocks
                        // a second split. For an undashed number, FNUMBER also becomes the parent
                        // number plus "-A".
                        connection.Execute(SQLSTR, new
                        {
                            v_WayBillModel.Id,
                            WaybillId,
                            SplitNumber = ParentWaybillNo + "-A"
                        }, transaction);

                        //更新主单英文品名、中文品名
                        string NameUpdateStr = "";
                        // The trailing comma is dropped, and each name column is set only when at
                        // least one name was collected.
                        if (!string.IsNullOrWhiteSpace(EnGoodsNames))
                        {
                            EnGoodsNames = EnGoodsNames.Substring(0, EnGoodsNames.Length - 1);
                            NameUpdateStr += ",FGoodsEnName=@GoodsEnName ";
                        }
                        if (!string.IsNullOrWhiteSpace(GoodsNames))
                        {
                            GoodsNames = GoodsNames.Substring(0, GoodsNames.Length - 1);
                            NameUpdateStr += ",FGoodsName=@GoodsName ";
                        }
                        //更新
                        SQLSTR = string.Format(@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        {0}
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", NameUpdateStr);
                        // The new waybill's totals are summed from its inserted lines in the same
                        // way, together with the collected names.
                        connection.Execute(SQLSTR, new { Id = WaybillId, GoodsEnName = EnGoodsNames, GoodsName = GoodsNames }, transaction);

                    }
                    // Goods names and statistics are refreshed only after the commit, for the
                    // parent id and then the new id. An exception from them still reaches the
                    // caller, although the split is already committed.
                    transaction.Commit();
                    UpdateWayBillGoodsName(Convert.ToInt64(v_WayBillModel.Id));
                    InsertWayBillStatistics(Convert.ToInt64(v_WayBillModel.Id));
                    UpdateWayBillStatistics(Convert.ToInt64(v_WayBillModel.Id));
                    InsertWayBillStatistics(Convert.ToInt64(WaybillId));
                    UpdateWayBillStatistics(Convert.ToInt64(WaybillId));

                    // The result is true only when a new waybill id was obtained; failures before
                    // the commit surface as exceptions rather than as false.
                    if (WaybillId > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
