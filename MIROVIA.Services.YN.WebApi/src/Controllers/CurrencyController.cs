/*
 * Handles generic save, delete, query and Excel-import requests against SQL tables, all driven by
 * one posted conditions object. Every action first calls turnConditions, which parses the request
 * body (or a given string) into Conditions, requires a Token, records both session checks, and
 * then uses the sbcs识别参数 key to fill in the table or joined subquery, select list, sort and where
 * text. turnWhere builds that where text by fitting each posted, non-blank value into the SQL
 * templates that name its field. The actions splice these strings into SQL run through SqlHelper
 * and wrap the outcome in a Response. Import also saves the uploaded workbook with GetUploadFile,
 * trims it with DeleteColum, adds fixed columns with Recombination, checks duplicates and
 * references, and then batch-writes the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Results;
using System.Web.UI;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// Each action checks the token again after turnConditions has already run both checks. A
    /// failed check returns code 1, while the missing-token exception from turnConditions ends in
    /// each action's catch block.
    /// </summary>
    public class CurrencyController : ApiController
    {

        /// <summary>
        /// Used as the reply by Delete, GetDataList and Import. MakeData and GetPageList declare a
        /// local r that hides this field.
        /// </summary>
        Response r = new Response();
        /// <summary>
        /// 通用保存方法：可新增，可编辑
        /// 在turnConditions中按识别参数设 qtyj其它语句 可执行其它语句
        /// 在MakeData方法中可修改传入的数据，做其它操作
        /// </summary>
        /// <returns></returns> 
        [HttpPost]
        public Response MakeData()
        {
            string errorData = "序列化参数异常";
            // Local reply that hides the field. If the executed SQL affects no rows, it is
            // returned with its default values rather than a failure message.
            Response r = new Response();
            try
            {
                UserSession us = new UserSession();

                // An empty string makes turnConditions read and URL-decode the raw request body
                // itself.
                var conds = turnConditions("");

                // The external check runs only when the client-session check fails, because &&
                // stops at the first true negation. Either one passing admits the request.
                if (!CommonFunctionHelper.ValidSession(conds.Token, out us) && !CommonFunctionHelper.ExternalValidSession(conds.Token, out us))
                {
                    r.code = 1;
                    r.msg = "身份识别错误，请重新登录！";
                    return r;
                }
                // The submitted rows are serialized back to JSON so Transformation.ToTable can
                // build a DataTable from them. A blank result or an empty object "{}" is refused
                // before any SQL is built.
                string dataJson = Transformation.ToJson(conds.tjdsz提交的数组);
                if (string.IsNullOrWhiteSpace(dataJson) || dataJson == "{}")
                {
                    return r = r.ReturnMsg("提交的是空信息");
                }
                DataTable dt = Transformation.ToTable(dataJson);
                // Column whitelist: if the list is present, a single submitted column outside it
                // rejects the whole request. A null or empty list lets every column through.
                if (conds.yxczdzd允许操作的字段 != null && conds.yxczdzd允许操作的字段.Length > 0)
                {
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (!conds.yxczdzd允许操作的字段.Contains(dc.ColumnName))
                        {
                            return r = r.ReturnMsg("该字段不能修改！");
                        }
                    }
                }
                // The table name set here is the target of the statements generated on the next
                // line. It comes from turnConditions, either fixed by a case or taken from the
                // request.
                dt.TableName = conds.bm表名;
                var ids = "";
                // Builds one batch of insert-or-update statements and reports the affected ids
                // through the out parameter. The ids are copied onto conds and returned in the
                // success reply.
                var sql = SqlHelper.TurnBatchInserOrUpdateSql(dt, out ids);
                conds.ids = ids;
                // turnConditions sets qtyj其它语句 to null before its switch. Extra statements are
                // therefore appended to this batch only when a case there assigns them, and they
                // run in the same ExecuteSQL call.
                if (!string.IsNullOrWhiteSpace(conds.qtyj其它语句))
                {
                    sql += conds.qtyj其它语句;
                }
                int i = SqlHelper.ExecuteSQL(sql);
                // The success reply carries the ids and the affected-row count i.
                if (i > 0)
                {
                    r = r.ReturnMsg("保存成功", ids, i);
                }

            }
            catch (Exception)
            {
                // Any exception, including the token error thrown by turnConditions, is reduced to
                // this generic message.
                r = r.ReturnMsg("保存失败");
            }
            return r;
        }
        /// <summary>
        /// 通用删除方法
        /// 在删除方法之前可使用传过来的conds参数对提交的ids进行修改，做其它操作
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Response Delete()
        {
            string errorData = "序列化参数异常";
            try
            {
                UserSession us = new UserSession();
                // Reads the body the same way MakeData does. The ids and table name both come from
                // the parsed conditions.
                var conds = turnConditions();
                if (!CommonFunctionHelper.ValidSession(conds.Token, out us) && !CommonFunctionHelper.ExternalValidSession(conds.Token, out us))
                {
                    r.code = 1;
                    r.msg = "身份识别错误，请重新登录！";
                    return r;
                }
                // An ids value that is blank or exactly "0" is refused before any SQL is built.
                if (conds.ids == "0" || string.IsNullOrWhiteSpace(conds.ids))
                {
                    return r.ReturnMsg("没有提交ids或ids为0");
                }
                // TurnDeleteData turns the id list and table name into the delete statement. Its
                // exact shape depends on SqlHelper.
                var sql = SqlHelper.TurnDeleteData(conds.ids, conds.bm表名);
                int i = SqlHelper.ExecuteSQL(sql);
                if (i > 0)
                {
                    // No data is returned, only the deleted-row count.
                    r = r.ReturnMsg("删除成功", null, i);

                }
            }
            catch (Exception)
            {
                // Errors, including a missing token, become this fixed failure message on the
                // shared field.
                r = r.ReturnMsg("删除失败");
            }
            return r;
        }

        /// <summary>
        /// 通用获取带分页的数据方法
        /// </summary>
        /// <returns></returns>        
        [HttpPost]
        public Response GetPageList()
        {
            // Local reply that hides the field, so a failure here leaves the field unchanged.
            Response r = new Response();

            string errorData = "序列化参数异常";
            try
            {
                UserSession us = new UserSession();
                var conds = turnConditions();
                if (!CommonFunctionHelper.ValidSession(conds.Token, out us) && !CommonFunctionHelper.ExternalValidSession(conds.Token, out us))
                {
                    r.code = 1;
                    r.msg = "身份识别错误，请重新登录！";
                    return r;
                }

                // Paging with row_number: the inner query numbers every filtered row in sidx
                // order, and the outer query keeps the top limit rows past the offset. For
                // example, page 3 with limit 10 gives rownumber > 20 and top 10, which is rows 21
                // to 30. withTable is placed in front of the whole statement.
                string sql = conds.withTable + "select top  " + conds.limit;
                sql = sql + " * from ";
                sql = sql + "(";
                sql = sql + "select row_number() over(order by " + conds.sidx + ") as rownumber,";
                // fhdtj返回的条件 is expected to begin with " and ...", because it follows "where 1=1".
                // SelectField and bm表名 may be joins or subqueries that turnConditions supplied.
                sql += conds.SelectField + "  from " + conds.bm表名 + " where 1=1" + conds.fhdtj返回的条件;
                sql = sql + ") t ";
                sql = sql + "where rownumber>" + ((conds.page - 1) * conds.limit) + " ;";
                // A second statement in the same batch counts the same filtered rows without
                // paging. Its result is Tables[1] and becomes the total, while Tables[0] holds the
                // page.
                sql += "SELECT count(1) FROM " + conds.bm表名 + " where 1=1" + conds.fhdtj返回的条件 + ";";
                DataSet ds = SqlHelper.Query(sql);
                DataTable dt = ds.Tables[0];
                int total = Transformation.ToInt(ds.Tables[1].Rows[0][0]);
                // The round trip through JSON turns the DataTable into a plain object that the
                // reply can serialize.
                object data = Transformation.ToObject<object>(Transformation.ToJson(dt));
                r = r.ReturnMsg("查询成功", data, total); 
            }
            catch (Exception e)
            {
                // Unlike the other actions, the full exception text is sent back in msg, with code
                // 1.
                r.msg = e.ToString();
                r.code = 1;
            }
            return r;
        }
        /// <summary>
        /// 通用获取不带分页的数据方法
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Response GetDataList()
        {
            string errorData = "序列化参数异常";
            try
            {
                UserSession us = new UserSession();
                var conds = turnConditions();
                if (!CommonFunctionHelper.ValidSession(conds.Token, out us) && !CommonFunctionHelper.ExternalValidSession(conds.Token, out us))
                {
                    r.code = 1;
                    r.msg = "身份识别错误，请重新登录！";
                    return r;
                }
                // Uses the same condition text as GetPageList, without row numbering.
                string condition = conds.fhdtj返回的条件;
                // SimpleSearch receives the table, condition, select list, sort and group-by
                // field, and returns every matching row.
                DataTable dt = SqlHelper.SimpleSearch(conds.bm表名, condition, conds.SelectField, conds.sidx, conds.GrouByField);
                // The total is the number of rows returned, because no separate count is run.
                int total = dt.Rows.Count;
                object data = Transformation.ToObject<object>(Transformation.ToJson(dt));
                r = r.ReturnMsg("查询成功", data, total);
                return r;
            }
            catch (Exception)
            {
                // Failures give a fixed message and null data on the shared field.
                r = r.ReturnMsg("查询进入异常", null);
                return r;
            }
        }
        /// <summary>
        /// 通用Excel导入方法
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Response Import(string parameter)
        {            
            UserSession us = new UserSession();
            try
            {
                // The parameter arrives URL-encoded and is decoded here. Passing it to
                // turnConditions keeps the request body unread, because that body carries the
                // uploaded file. If the decoded text is empty, turnConditions falls back to
                // reading the body.
                parameter = Transformation.ToUrlDecode(parameter);
                var conds = turnConditions(parameter);
                if(!CommonFunctionHelper.ValidSession(conds.Token, out us) && !CommonFunctionHelper.ExternalValidSession(conds.Token, out us))
                {
                    r.code = 1;
                    r.msg = "身份识别错误，请重新登录！";
                    return r;
                }
                // sql is rebuilt for each row further down. findsql opens a bracketed group with
                // "fid=0", so each reference value can be appended as " or ...".
                var sql = " 1=1 ";
                var ids = "";
                var findsql = " and ( fid=0";
                var invalue = "";
                int count = 0;
                // Saves the first uploaded file to disk and returns its full path, whose extension
                // chooses the reader below.
                string filepath = GetUploadFile();
                DataTable retuDatatable = null;
                // A .xls file is read from its first sheet, first row and first column, and the
                // header count limits the columns read. A .xlsx file is read with the row, column,
                // fixed-value and copy settings the import case put on conds. Any other extension
                // leaves the table null, and the next call then throws into the catch block.
                if (filepath.EndsWith(".xls"))
                {
                    retuDatatable = ExcelHelper.ImportDataTableFromExcel(filepath, 0, 0, conds.drbt导入表头.Count());
                }
                else if (filepath.EndsWith(".xlsx"))
                {
                    retuDatatable = ExcelHelper.ReadExcelFileAll(filepath, conds.rowIndex, conds.columIndex, conds.setFixedValue, conds.copyField);
                }
                // Drops sheet columns whose header is not in drbt导入表头. Recombination then appends
                // the FDONOTYPE and FSTATUS columns for the known import keys.
                retuDatatable = DeleteColum(retuDatatable, conds);
                retuDatatable = Recombination(retuDatatable, conds);
                // Columns are renamed by position: column i takes drblzd导入表列字段[i]. The kept sheet
                // columns must therefore appear in the same order as the mapping, with the two
                // appended columns filling its last two entries. For the GT import, the column
                // headed 柜号 becomes FCONTAINERNO.
                for (int i = 0; i < retuDatatable.Columns.Count; i++)
                {
                    retuDatatable.Columns[i].ColumnName = conds.drblzd导入表列字段[i];
                }
                //判定Excel内有无重复
                if (conds.cczd查重字段 != null)
                {
                    for (var i = 0; i < retuDatatable.Rows.Count; i++)
                    {
                        string judgeRepeat = "( 1=1 ";
                        for (int j = 0; j < conds.cczd查重字段.Length; j++)
                        {
                            // Cell values go into the DataTable.Select filter inside single
                            // quotes, so the comparison is a string comparison on the in-memory
                            // rows.
                            judgeRepeat += " and " + conds.cczd查重字段[j] + " = '" + retuDatatable.Rows[i][conds.cczd查重字段[j]??""] + "'";
                        }
                        judgeRepeat += ")";
                        int count1 = retuDatatable.Select(judgeRepeat).Count();
                        if(count1 > 1)
                        {
                            conds.xxzd消息字段 += (i+1) + "，";
                        }
                    }
                    // A non-empty message at this point aborts the import with code 1, before
                    // anything is written.
                    if(!string.IsNullOrWhiteSpace(conds.xxzd消息字段))
                    {
                        r.code = 1;
                        r.msg = "Excel数据重复行数："+conds.xxzd消息字段;
                        return r;
                    }

                }

                // The table name is the write target that TurnBatchInserOrUpdateSql reads.
                retuDatatable.TableName = conds.bm表名;
                if (retuDatatable.Rows.Count > 0)
                {
                    for (int i = 0; i < retuDatatable.Rows.Count; i++)
                    {
                        // Deletes schs删除行数 rows, counting the setting down by one per row. When
                        // the count reaches zero, AcceptChanges commits the deletions and the loop
                        // stops. A count of zero on entry deletes nothing.
                        if (conds.schs删除行数 == 0)
                        {
                            retuDatatable.AcceptChanges();
                            break;
                        }
                        retuDatatable.Rows[i].Delete();
                        conds.schs删除行数 -= 1;
                    }

                    // Reference check, run only when a lookup table is named. Every non-blank 查重字段
                    // value is ORed into findsql against the lookup column, and count records how
                    // many values were added.
                    if (!string.IsNullOrWhiteSpace(conds.ycxbm要查询的表名))
                    {
                        // The table and column names are passed through CheckName before they are
                        // spliced into the lookup SQL.
                        SqlHelper.CheckName(conds.ycxbm要查询的表名);
                        SqlHelper.CheckName(conds.ycxbl要查询的表列);
                        for (int i = 0; i < retuDatatable.Rows.Count; i++)
                        {
                            for (var j = 0; j < conds.cczd查重字段.Length; j++)
                            {
                                invalue = retuDatatable.Rows[i][conds.cczd查重字段[j]??""].ToString();
                                if (invalue == "")
                                {
                                    continue;
                                }
                                // Single quotes inside the value are doubled so it stays a single
                                // SQL string literal.
                                findsql += " or " + conds.ycxbl要查询的表列 + "='" + invalue.Replace("'", "''") + "'";
                                count += 1;
                            }
                        }
                        findsql += " )";
                        DataTable dt = SqlHelper.SimpleSearch(conds.ycxbm要查询的表名, findsql, "FID", " FID desc", "");
                        // Fewer FID rows returned than values queried means some values were not
                        // found. For example, three values with two matches produce the "部分…不存在"
                        // reply, with xxzd消息字段 as the label.
                        if (dt.Rows.Count < count)
                        {
                            r.code = 1;
                            r.msg = "部分" + conds.xxzd消息字段 + "不存在";
                            return r;
                        }
                    }
                    // The FID column is added empty. A row that matches an existing record on
                    // every 查重字段 gets that record's FID, so the batch helper receives it with an
                    // id, while unmatched rows keep an empty FID.
                    retuDatatable.Columns.Add(new DataColumn("FID", typeof(string)));
                    if (conds.cczd查重字段 != null &&  conds.cczd查重字段.Length>0)
                    {
                        // The whole target table is loaded once, newest FID first. Each sheet row
                        // is then matched in memory, and sqlrows[0] is the highest FID among the
                        // matches.
                        DataTable dt = SqlHelper.SimpleSearch(conds.bm表名, "", "*", " FID desc", "");
                        foreach (DataRow dr in retuDatatable.Rows)
                        {
                            sql = " 1=1 ";
                            for (var i = 0; i < conds.cczd查重字段.Count(); i++)
                            {
                                sql += " and " + conds.cczd查重字段[i] + "='" + dr[conds.cczd查重字段[i]??""] + "'";
                            }
                            var sqlrows = dt.Select(sql);
                            if (sqlrows.Length > 0)
                            {
                                dr["FID"] = sqlrows[0]["FID"];
                            }
                        }
                    }
                    // Generates and runs the insert-or-update batch for all rows that remain. The
                    // ids from the helper are returned in both the success and the failure reply.
                    var sqlinsert = SqlHelper.TurnBatchInserOrUpdateSql(retuDatatable, out ids);
                    int rows = SqlHelper.ExecuteSQL(sqlinsert);
                
                   
                    // The reply depends only on whether any row was affected. Both messages carry
                    // the ids and the row count.
                    if (rows > 0)
                    {
                        r = r.ReturnMsg("全部导入成功", ids, rows);
                    }
                    else
                    {
                        r = r.ReturnMsg("导入失败", ids, rows);
                    }
                }
                // The saved upload is removed once the table work completes, including when the
                // sheet produced no data rows.
                System.IO.File.Delete(filepath);
            }
            catch (Exception e)
            {
                r.code = 1;
                // Import reports the full exception text with code 1, as GetPageList does.
                r.msg = e.ToString();
            }
            return r;
        }
        /// <summary>
        /// Saves the first file of the current request into the folder given by the ExportFilePath
        /// setting. The file is named from the current time to the second plus the original
        /// extension, and the full path is returned for Import to read and later delete.
        /// </summary>
        public string GetUploadFile()
        {
            var context = HttpContext.Current;

            // Sets the current HTTP response's content type to plain text.
            context.Response.ContentType = "text/plain";

            string strUpLoadFileName = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath) + "\\";

            HttpPostedFile file = context.Request.Files[0]; //上传            



            // Takes the text after the last dot as the extension, so "list.v2.xlsx" gives "xlsx".
            // A name without any dot is used whole.
            string Filename = file.FileName.Split('.').Last();

            string DateName = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Builds the path as folder, backslash, timestamp in yyyyMMddHHmmss form, a dot, then
            // the extension.
            string path = strUpLoadFileName + DateName + "." + Filename;



            file.SaveAs(path);
            return path;
        }
        /// <summary>
        /// 把传过来的requestbody赋值成条件对象，再在该方法中修改该对象
        /// </summary>
        /// <param name="requestbody"></param>
        /// <returns></returns>
        public Conditions turnConditions(string requestbody="")
        {
            // An empty argument means the request body is read synchronously through .Result and
            // URL-decoded. Import passes its own decoded parameter instead.
            if (requestbody == "")
            {
                requestbody = HttpContext.Current.Server.UrlDecode(Request.Content.ReadAsStringAsync().Result);
            }
            
            // A body that fails to parse, or lacks a Token, throws here, so each action stops in
            // its catch block before any SQL runs.
            var conds = Transformation.ToObject<Conditions>(requestbody);
            if (conds == null || string.IsNullOrWhiteSpace(conds.Token))
            {
                throw new Exception("身份Token未传入，请重新登录！");
            }
            // URL decoding turns a "+" into a space, so both "+" and space are rewritten as "%2B".
            // This keeps the token in one encoded form before the session lookups.
            conds.Token = conds.Token.Replace("+", "%2B").Replace(" ", "%2B");
            UserSession us = new UserSession();

            // Both checks always run here, and us keeps whatever the external check assigned
            // through its out parameter. That session supplies the UserId formatted into several
            // cases below.
            conds.IsClient = CommonFunctionHelper.ValidSession(conds.Token, out us);
            conds.IsServer = CommonFunctionHelper.ExternalValidSession(conds.Token, out us);
            conds.userSession = us;
            // Any statements sent in the request body are discarded. Only a case in this switch
            // could set them for MakeData.
            conds.qtyj其它语句 = null;


            // Each known key fixes the table source and, in most cases, the select list, sort or
            // where text. An unknown key keeps the values posted by the client.
            switch (conds.sbcs识别参数)
            {
                case "查询我的页面":
                    conds.bm表名 = "";
                    break;
                case "好线鹿客户端的订单查询":
                    // Order query over waybills joined with fees, channel and express images,
                    // exposed as the derived table "main".
                    conds.bm表名 = @"(select a.FID,a.FNUMBER,a.FMARKS,a.FGOODSNAME,a.FQTY,a.FWEIGHT,a.FVOLUME,a.FAddress,a.FSTATUS,a.FREMARKS,a.FSTORAGEDATE,FPORTID,a.FCUSTOMERID,a.FTRACKNO,a.FPAYMENTMETHOD
,b.FCHARGEVOLUME,b.FTOTALAMOUNT,b.FPaymentStatus
,c.FNAME ShippingChannelName,FTIMELINESS,
e.FEXPRESSNO,
f.FIMAGEURI
from T_SAL_WAYBILL a 
left join  T_SAL_WAYBILL_FEE b on a.FID=b.FWAYBILLID
left join T_BD_SHIPPINGCHANNEL c on c.FID=a.FShippingChannelId
left join T_SAL_WAYBILL_E d on d.FWAYBILLID=a.FID 
left join T_SAL_DELIVERYEXPRESS e  on e.FID=d.FEXPRESSID 
left join T_SAL_DELIVERYEXPRESS_I f  on e.FID=f.FEXPRESSID
) main
";
                    // Appends to any condition already posted, rather than replacing it.
                    conds.fhdtj返回的条件 += turnWhere(new string[] {
                        " and FNUMBER like '%{0}%'",
                        " and FPaymentStatus in('{0}')",
                        " and FSTATUS in('{0}')",
                        " and FCUSTOMERID='{0}'"
                    }, conds.qttjz前台提交值);
                    // Every comma in the whole condition becomes "','", so a posted status "A,B"
                    // inside in('{0}') turns into in('A','B'). Commas in like values are split the
                    // same way.
                    conds.fhdtj返回的条件 = conds.fhdtj返回的条件.Replace(",", "','");
                    break;
                case "查询图片":
                    conds.bm表名 = "T_BD_FILE";
                    // Replaces the posted condition, so only the three file filters apply.
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                    {
                        " and FFORTABLE='{0}'" ,
                        " and FTYPE='{0}'" , 
                        " and FTABLEDATAID='{0}'"
                    }, conds.qttjz前台提交值);
                    break;
                case "获取所有线路流水":
                    // Per-line totals: weight, volume and carton count come from the waybill when
                    // the cabinet row's type is ENT and from the cabinet row otherwise. A second
                    // subquery counts rows still in status '已安排线路'.
                    conds.bm表名 = @"T_SAL_CABINETLINE a left join T_BD_SUPPORTINFO b on a.FDRIVERID=b.FID 
left join (select FCABINETLINEID,sum(FWEIGHT) FWEIGHT,sum(FCBM) FCBM,sum(FCTN) FCTN from  
(select t0.FCABINETLINEID,case when t0.FDONOTYPE='ENT' then t1.FWEIGHT else t0.FWEIGHTA end  FWEIGHT,case when t0.FDONOTYPE='ENT' then t1.FVolume 
else t0.FCBM end FCBM,case when t0.FDONOTYPE='ENT' then t1.FQTY else t0.FCTN end  FCTN from T_SAL_CABINETWAYBILL t0 left join T_SAL_WAYBILL t1  
on t0.FDONO=convert(varchar(60),t1.FID) ) chil group by FCABINETLINEID ) c on a.FID=c.FCABINETLINEID
left join (select FCABINETLINEID,count(FSTATUS) UndeliveredCTN  from  T_SAL_CABINETWAYBILL where FSTATUS='已安排线路' group by FCABINETLINEID) d on d.FCABINETLINEID=a.FID";
                    conds.SelectField = "a.FID,a.FNUMBER,a.FAREA,b.FNAME FDRIVERNAME,c.FCABINETLINEID,c.FCBM,c.FCTN,c.FWEIGHT ,isnull(d.UndeliveredCTN,0) UndeliveredCTN";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                   {
                        " and a.FNUMBER like '%{0}%'",
                        " and a.FDRIVERID ='{0}'" , 
                   }, conds.qttjz前台提交值);
                    // For PDA callers, lines with no outstanding cartons are hidden and an order
                    // by is added to the condition.
                    if (conds.type == "PDA")
                    {
                        conds.fhdtj返回的条件 += "and isnull(d.UndeliveredCTN, 0)>0 order by a.FID desc";
                    }
                    break;
                case "装箱单":
                    conds.bm表名 = "T_SAL_CABINETWAYBILL";
                    break;
                case "装箱单列表":
                    // Packing-list view joining line, route, driver, sign-for image count and
                    // waybill. The case expressions in SelectField take the waybill's quantity,
                    // volume, weight and address fields for ENT rows.
                    conds.bm表名 = @" T_SAL_CABINETWAYBILL a left join T_SAL_CABINETLINE b on a.FCABINETLINEID=b.fid left join T_BD_SUPPORTINFO c on b.FLINEID=c.FID left join T_BD_SUPPORTINFO d on b.FDRIVERID=d.FID left join ( select count(1) TPGS,FTABLEDATAID from T_BD_FILE  where FFORTABLE='T_SAL_CABINETWAYBILL' and FTYPE='SignFor' group by FTABLEDATAID  ) e on a.FID=e.FTABLEDATAID left join T_SAL_WAYBILL h  on a.FDONO=convert(varchar(60),h.FID)";
                    conds.SelectField = @"a.*,b.FNUMBER XLLS,b.FAREA,b.FDRIVERID SJID,b.FLINEID XLID,c.FNAME XL,d.FNAME SJ,e.TPGS
                                      ,case when a.FDONOTYPE='ENT' then h.FQTY else a.FCTN end [CTN]
                                      ,case when a.FDONOTYPE='ENT' then h.FVolume else a.FCBM end [CBM]
                                      ,case when a.FDONOTYPE='ENT' then h.FWeight else a.FWEIGHTA end [WEIGHTA]
                                      ,case when a.FDONOTYPE='ENT' then h.FAddress else a.FADDRESS end [ADDRESS]
                                      ,case when a.FDONOTYPE='ENT' then h.FSTATE else a.FSTATE end [STATE]
                                      ,case when a.FDONOTYPE='ENT' then h.FPOSTCODE else a.FPOSTCODE end [POSTCODE]
                                      ,case when a.FDONOTYPE='ENT' then h.FTel else a.FPHONE end [PHONE]
                                    ";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                   {
                        " and a.FMARKNO like '%{0}%'",
                        " and a.FDONO like'%{0}%'" , 
                        " and (a.FADDRESS like '%{0}%' or h.FAddress  like '%{0}%')",
                        " and (a.FPOSTCODE like '%{0}%' or h.FPOSTCODE like '%{0}%')",
                        " and a.FSTATUS='{0}'",
                        " and b.FLINEID = '{0}'",
                        " and b.FDRIVERID = '{0}'",
                        " and b.FNUMBER = '{0}'",
                        " and a.FCABINETLINEID = '{0}'",
                        " and (a.FSTATE like'%{0}%' or  h.FSTATE like'%{0}%')"
                   }, conds.qttjz前台提交值);
                    break;
                case "导入GT装箱单":
                    // GT import settings: sheet headers to keep, the target column for each by
                    // position, and FDONO as the duplicate key.
                    conds.bm表名 = "T_SAL_CABINETWAYBILL";
                    conds.drbt导入表头 = new string[] {
                        "柜号","唛头","件数","重量","立方","姓名","电话","地址","邮编","所属订单"
                        , "FDONOTYPE", "FSTATUS"
                    };
                    conds.drblzd导入表列字段 = new string[] {
                        "FCONTAINERNO","FMARKNO","FCTN","FWEIGHTA","FCBM","FCONSIGNEE","FPHONE","FADDRESS","FPOSTCODE","FDONO"
                        , "FDONOTYPE", "FSTATUS"
                    };
                    conds.cczd查重字段 = new string[] { 
                        "FDONO"
                    };
                    break;
                case "导入LWYXHE装箱单":
                    // LWYXHE import settings. rowIndex, copyField and setFixedValue are passed
                    // unchanged to ExcelHelper.ReadExcelFileAll for .xlsx files, and FMARKNO is
                    // the duplicate key.
                    conds.bm表名 = "T_SAL_CABINETWAYBILL";
                    conds.drbt导入表头 = new string[] {
                        "MARKING","WEIGHTS","方数","CTN","姓名","物品名称","地址","电话号码" ,"FCONTAINERNO" ,"FDONO"
                        , "FDONOTYPE", "FSTATUS"
                    };
                    conds.drblzd导入表列字段 = new string[]
                    {
                        "FMARKNO",
                        "FWEIGHTA",
                        "FCBM",
                        "FCTN",
                        "FCONSIGNEE",
                        "FGOODSNAME",
                        "FADDRESS",
                        "FPHONE",
                        "FCONTAINERNO",
                        "FDONO"
                        , "FDONOTYPE", "FSTATUS"
                    };
                    conds.copyField = "MARKING,FDONO&";
                    conds.rowIndex = 5;
                    conds.cczd查重字段 = new string[]
                    {
                        "FMARKNO"
                    };
                    conds.setFixedValue = "FCONTAINERNO,2,3&";
                    break;
                case "拼团订单列表":
                    string temp = "";
                    string tempselectfield = "";
                    // Only H5 callers get the extra join on child waybills of the current user,
                    // with a positive fee total, and its five extra columns. For other callers
                    // both strings stay empty.
                    if(conds.type == "H5")
                    {
                        temp = string.Format( @"left join (select h1.FCOMBINENO, h1.FVOLUME ZZTJ,h1.FWEIGHT ZZZL,j.FExpressBill ZKDSL,h1.FCUSTOMERID chilFCUSTOMERID,k.FTOTALAMOUNT ChildTOTALAMOUNT from T_SAL_WAYBILL h1 left join T_SAL_WAYBILL_STATISTICS j on h1.FID=j.FWAYBILLID 
                        left join T_SAL_WAYBILL_FEE k on h1.FID=k.FWAYBILLID
                        where h1.FCUSTOMERID='{0}' and  k.FTOTALAMOUNT>0) h
                        on a.FWAYBILLID=h.FCOMBINENO 
                                    
                                    ", us.UserId);
                        tempselectfield = ",h.ZZTJ,h.ZZZL,h.ZKDSL,h.chilFCUSTOMERID,h.ChildTOTALAMOUNT";

                    }
                    // Group-buying list as derived table "main". The payment status counts a mix
                    // of paid and unpaid child waybills as '部分付款', a single paid one as '已付款', and
                    // anything else as '待付款'.
                    conds.bm表名 = @" (
select 
a.*,
b.FNAME TZ,b.FCURRENCYID,
b1.FNAME BB,
b2.FDOMAINNAME,
c.FSTATUS ZT,c.FVOLUME ZTJ,c.FWEIGHT ZZL,c.FNUMBER TDDH, c.FSALERID XSYID,c.FPORTID MDDID,
d.FCONTAINERID_MAX GH,d.FExpressBill KDSL,
e.PTRS,
isnull(f.FKZT,'待付款') FKZT,ISNULL(f.TOTALAMOUNT,0) TOTALAMOUNT,
t4.FNAME XSQDM,t4.FTIMELINESS WLSX,t4.FMAILLIMIT WLJG,
g.SFYCT
"+ tempselectfield +@"
,isnull(j.FSTATUS,'') KDZT--只要有待入库的快递单号，那么该团数据就标记为待入库，反之为空
from T_SAL_GROUPBUYING a 
left join T_BD_CUSTOMER b  on a.FCUSTOMERID=b.FID  
left join T_BD_CURRENCY b1 on b.FCURRENCYID=b1.FID 
left join T_BD_COMPANY  b2 on b.FCOMPANY=b2.FID
left join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID
left join T_BD_SHIPPINGCHANNEL t4 on t4.FID=a.FSHIPPINGCHANNELID
left join T_SAL_WAYBILL_STATISTICS d on c.FID=d.FWAYBILLID
left join (select count(1) PTRS,FGROUPID from T_SAL_GROUPCUSTOMER group by FGROUPID) e on a.FID=e.FGROUPID  

left join 
(select FCOMBINENO ZYD,sum(FTOTALAMOUNT) TOTALAMOUNT,case when count(FCOMBINENO)>1 then '部分付款' when count(FCOMBINENO)=1 and max(FPaymentStatus)='已付款' then '已付款' else '待付款' end FKZT  from (
select FCOMBINENO,FPaymentStatus,sum(ISNULL(FTOTALAMOUNT,0)) FTOTALAMOUNT from T_SAL_WAYBILL tb1 left join T_SAL_WAYBILL_FEE tb2 on tb1.FID=tb2.FWAYBILLID  where tb1.FCOMBINENO is not null and tb1.FCOMBINENO <>''  and FPaymentStatus in('待付款','已付款','待更新运费')  group by FCOMBINENO,FPaymentStatus  ) child 
group by FCOMBINENO ) f on f.ZYD=c.FID --ZYD是子运单的父级ID 
left join (select count(1) SFYCT,FCOMBINENO,FCUSTOMERID from T_SAL_WAYBILL where FCOMBINENO<>'' and FCOMBINENO is not null group by FCOMBINENO,FCUSTOMERID ) g on c.FCOMBINENO=g.FCOMBINENO and a.FCUSTOMERID=g.FCUSTOMERID
"+ temp +@"
left join (select j2.FCOMBINENO FID,max(j1.FSTATUS) FSTATUS from T_SAL_WAYBILL_E j0 
left join  T_SAL_DELIVERYEXPRESS  j1 on j0.FEXPRESSID=j1.FID 
left join T_SAL_WAYBILL j2 on j2.FID=j0.FWAYBILLID 
where j1.FSTATUS='待入库'   group by j2.FCOMBINENO) j on j.FID=c.FID
) main

 ";
                    // Appends to the posted condition. The ZT/FKZT template uses in('{0}'), but
                    // this case does not expand commas.
                    conds.fhdtj返回的条件 += turnWhere(new string[]
                    {
                        " and FID = '{0}'",
                        " and (ZT in ('{0}') or FKZT in('{0}'))",
                        " and SFJT = '{0}'" ,
                        " and ( TDDH like '%{0}%' or FGROUPNUMBER like '%{0}%' or  FWAYBILLID in(select c.FCOMBINENO from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FID=b.FEXPRESSID left join T_SAL_WAYBILL c on b.FWAYBILLID=c.FID where a.Fexpressno like '%{0}%') )",
                        " and FOPENINGTIME>'{0}'",
                        " and FOPENINGTIME<'{0}'" ,
                        " and XSYID='{0}'",
                        " and MDDID ='{0}' ",
                        " and FGROUPNUMBER like '%{0}%'",
                        " and (chilFCUSTOMERID='{0}' or FCUSTOMERID='{0}' )"
                   }, conds.qttjz前台提交值);
                    break;
                case "拼团订单详情":
                    conds.SelectField = @" 
t0.FCONTACT,t0.FADDR ,t0.FTEL,t0.FPOSTCODE,t0.FPORTID,t0.FCUSTOMERID,t0.FWAYBILLID FJID,t0.FGROUPNUMBER,t0.FID,
(select isnull(TRY_CAST(Code as float),0) from V_BD_SupportInfo where id = t0.FPORTID) Tax,
t02.FID KHID, t02.FNAME ZYDKHM,t02.FNUMBER ZYDKHDM,
t1.FNAME TZ,t1.FCURRENCYID,t1.FNUMBER FYDKHDM,
t2.FNAME BB,
t3.FNAME GJ,
t4.FNAME XSQDM,t4.FTIMELINESS WLSX,FMAILLIMIT WLJG,
t5.FShippingChannelId,t5.FNUMBER TDDH,t5.FSTATUS FJZT,isnull(t5.FVOLUME,0) FJZTJ ,isnull(t5.FWEIGHT,0) FJZZL,t5.FActualDeclaredValue FJHZ,
t6.FID ZID ,isnull(t6.FNUMBER,'') ZYDH,t6.FSTATUS ZT,isnull(t6.FVOLUME,0) ZTJ ,isnull(t6.FWEIGHT,0) ZZL,isnull(t6.FActualDeclaredValue,0) HZ,isnull(t6.FPACKAGENO, '') FPACKAGENO,t6.FCUSTOMERID ZYDKHID,--运单上的汇总信息
isnull(t61.FExpressBill,0) ExpressBill, 
t7.FWAYBILLID KDYDID,
t8.FEXPRESSNO,t8.FSTATUS KDZT,t8.FGOODSNAME ,t8.FGOODSVALUE ,t8.FID KDID,t8.FCUSTOMERID KDKHID,t8.FSHELFNO HJH,
--isnull(t9.FLENGTH,0) FLENGTH,isnull(t9.FQTY,0) FQTY,isnull(t9.FVOLUME,0) FVOLUME,isnull(t9.FWEIGHT,0) FWEIGHT,isnull(t9.FWIDTH,0) FWIDTH,isnull(t9.FHEIGHT,0) FHEIGHT,--包裹的信息
t10.FPAYMENTSTATUS ZYDFKZT,isnull(t10.FCHARGEVOLUME,0) FCHARGEVOLUME,isnull(t10.FUNITPRICE,0) FUNITPRICE,isnull(t10.FFreight,0) FFreight,isnull(t10.FTax,0) FTax,isnull(t10.FPackingCharge,0) FPackingCharge,isnull(t10.FTOTALAMOUNT,0) FTOTALAMOUNT,t10.FID FEEID,
isnull(t51.FExpressBill,0) FJExpressBill, 
isnull(t12.FKZT,'待付款') FKZT,ISNULL(t12.TOTALAMOUNT,0)  SYBGJEHZ";

                    conds.bm表名 = @" T_SAL_GROUPBUYING t0 
left join T_SAL_GROUPCUSTOMER t01 on t01.FGROUPID=t0.FID
left join T_BD_CUSTOMER t02  on t01.FCUSTOMERID=t02.FID  
left join T_BD_CUSTOMER t1  on t0.FCUSTOMERID=t1.FID  
left join T_BD_CURRENCY t2 on t1.FCURRENCYID=t2.FID 
left join T_BD_SUPPORTINFO t3 on t3.FID=t0.FPORTID
left join T_BD_SHIPPINGCHANNEL t4 on t4.FID=t0.FSHIPPINGCHANNELID
left join T_SAL_WAYBILL t5 on t0.FWAYBILLID=t5.FID--父级运单
left join T_SAL_WAYBILL_STATISTICS t51 on t5.FID=t51.FWAYBILLID
left join T_SAL_WAYBILL t6 on t0.FWAYBILLID=t6.FCOMBINENO   and t6.FCUSTOMERID=t01.FCUSTOMERID   --子级运单
left join T_SAL_WAYBILL_STATISTICS t61 on t6.FID=t61.FWAYBILLID
left join T_SAL_WAYBILL_E t7 on t6.FID=t7.FWAYBILLID 
left join T_SAL_DELIVERYEXPRESS t8 on t8.FID=t7.FEXPRESSID 
--left join T_SAL_DELIVERYEXPRESS_V t9 on t8.FID=t9.FEXPRESSID
left join T_SAL_WAYBILL_FEE t10 on t10.FWAYBILLID=t6.FID  
left join (select FCOMBINENO ZYD,sum(FTOTALAMOUNT) TOTALAMOUNT,case when count(FCOMBINENO)>1 then '部分付款' when count(FCOMBINENO)=1 and max(FPaymentStatus)='已付款' then '已付款' else '待付款' end FKZT  from (
select FCOMBINENO,FPaymentStatus,sum(ISNULL(FTOTALAMOUNT,0)) FTOTALAMOUNT from T_SAL_WAYBILL tb1 left join T_SAL_WAYBILL_FEE tb2 on tb1.FID=tb2.FWAYBILLID  where tb1.FCOMBINENO is not null and tb1.FCOMBINENO <>''  and FPaymentStatus in('待付款','已付款','待更新运费')  group by FCOMBINENO,FPaymentStatus  ) child 
group by FCOMBINENO ) t12 on t12.ZYD=t0.FWAYBILLID ";
                    // The posted values are serialized first. turnWhere then uses the string as
                    // JSON directly, because its type name is String.
                    string data = Transformation.ToJson(conds.qttjz前台提交值);
                    // The templates use t0/t5 aliases from the join above, so posted field names
                    // must match them exactly to be picked.
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                   {
                        " and t0.FID= '{0}'",
                        " and t0.FCUSTOMERID='{0}'" ,
                        " and t5.FSTATUS in('{0}')" ,
                        " and (t0.FGROUPNUMBER like '%{0}%' or t5.FNUMBER like '%{0}%')",
                        " and t0.FID in(select FGROUPID from T_SAL_GROUPCUSTOMER gr where gr.FCUSTOMERID='{0}') "
                   }, data);
                    break;
                case "SHOPPING":
                    // Shopping orders joined with cart totals per order and customer, product,
                    // waybill and customer. SelectField adds per-creator counts for each order
                    // status.
                    conds.bm表名 = @" 订单表 a left join (select 订单表外键,max(商品Id) 商品Id,sum(数量) 数量,客户Id,sum(商品快递费) 商品快递费 from 购物车信息 group by 订单表外键,客户Id) b on a.FGUID=b.订单表外键 left join 商品信息 c on c.商品Id=b.商品Id left join T_SAL_WAYBILL d on a.运单id=d.fid left join T_BD_CUSTOMER e on b.客户Id=e.FID ";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                   {
                        " and a.FID = '{0}'",
                        " and a.状态 = '{0}'",
                        " and a.创建人 = '{0}'",
                        " and a.订单号 like '%{0}%'",
                        " and a.下单时间>'{0}'" ,
                        " and a.下单时间<'{0}'" ,
                         " and a.FGUID in(select 订单表GUID from T_SAL_DELIVERYEXPRESS kdb where FEXPRESSNO like '%{0}%'  )" ,
                   }, conds.qttjz前台提交值);
                    conds.SelectField = @" a.*,c.商铺名称,c.商品链接,d.FTRACKNO 国际单号,d.FNUMBER 运单号,e.FNAME 客户名称,c.商品Id, c.商品图片链接,c.商品名称,b.商品快递费,b.数量,case when a.状态='补差价' then a.补差价+a.总费用 else 0 end 补差价后总费用,e.FNUMBER 客户代码";
                    conds.SelectField += @",(select count(1)  from 订单表 f  where f.创建人=a.创建人 ) 全部";
                    conds.SelectField += @",(select count(1)  from 订单表 f  where 状态='补差价' and f.创建人=a.创建人 ) 补差价行数";
                    conds.SelectField += @",(select count(1)  from 订单表 f  where 状态='采购中' and f.创建人=a.创建人 ) 采购中";
                    conds.SelectField += @",(select count(1)  from 订单表 f  where 状态='待审核' and f.创建人=a.创建人 ) 待审核";
                    conds.SelectField += @",(select count(1)  from 订单表 f  where 状态='已完成' and f.创建人=a.创建人 ) 已完成";
                    break;
                case "查询团信息":
                    conds.bm表名 = " T_SAL_WAYBILL ";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                   {
                        " and FSTATUS = '{0}'",
                        " and FID='{0}'" ,
                   }, conds.qttjz前台提交值);
                    break;
                case "Express":
                    conds.bm表名 = " T_SAL_DELIVERYEXPRESS ";
                    break;
                case "GetShopCat":
                    // Cart lines with product and customer names. A constant 'false' checked
                    // column is added for the client.
                    conds.bm表名 = @"购物车信息 a left join 商品信息 b on a.商品id=b.商品id left join T_BD_CUSTOMER c on a.客户Id=c.FID";
                    conds.SelectField = "a.*,b.商品名称,'false' checked,b.店铺Id,b.商铺名称,c.FNAME 客户名称 ";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                   {
                        " and a.客户Id= '{0}'",
                        " and a.订单表外键 is {0} ", //转译符的个数多了是有问题的，因为{0} is null的意思
                        " and b.商铺名称 like '%{0}%'",
                   }, conds.qttjz前台提交值);
                    break;
                case "ShopCat":
                    conds.bm表名 = "购物车信息";
                    break;
                case "Order":
                    conds.bm表名 = "订单表";
                    // The only filter is an equality on Fid.
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                    {
                        " and Fid = '{0}'" ,
                   }, conds.qttjz前台提交值);
                    break;
                case "详情页查订单信息":
                    // Order detail with one row per cart line, currency and customer, sorted by
                    // order id.
                    conds.bm表名 = " 订单表 a left join 购物车信息 b on a.FGUID=b.订单表外键 left join 商品信息 c on c.商品Id=b.商品Id left join T_SAL_WAYBILL d on a.运单id=d.fid left join T_BD_CUSTOMER e on b.客户Id=e.FID left join T_BD_CURRENCY f on e.FCURRENCYID=f.fid";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                    {
                        " and a.FID = '{0}'",
                        " and a.状态 = '{0}'",
                        " and a.创建人 = '{0}'",
                   }, conds.qttjz前台提交值);
                    conds.SelectField = " a.*,c.商铺名称,c.商品链接,d.FTRACKNO 国际单号,d.FNUMBER 运单号,e.FNAME 客户名称,c.商品Id, c.商品图片链接,c.商品名称,b.商品快递费,b.数量,b.商品单价,b.商品规格,f.FNUMBER 币别,e.FNUMBER 客户代码,e.FID 客户ID";
                    conds.sidx = " a.fid ";
                    break;
                case "代购详情页查询快递单":
                    // Express parcels for an order GUID, with their waybill and a count of parcel
                    // images that have a URI.
                    conds.bm表名 = @"  T_SAL_DELIVERYEXPRESS c left join T_SAL_WAYBILL_E d on c.fid=d.FEXPRESSID left join T_SAL_WAYBILL e on d.FWAYBILLID=e.FID ";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                  {
                        " and c.订单表GUID = '{0}'",
                  }, conds.qttjz前台提交值);
                    conds.SelectField = "c.FID, c.FSTATUS 快递状态,c.FEXPRESSNO 快递单号,e.FNUMBER 运单号,E.FID 运单ID,(select count(1) from T_SAL_DELIVERYEXPRESS_I f where  c.fid=f.FEXPRESSID and f.FIMAGEURI is not null) 快递图片个数";
                    conds.sidx = " c.fid ";
                    break;
                case "获取材料类别列表":
                    // Enabled support-info rows only (ForbidStatus=0), renamed so Id becomes FID.
                    conds.bm表名 = @" (select Id FID,Number,Name,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus,ForbidderName,EName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,CompanyId,CompanyName,IsDefault,Code from V_BD_SupportInfo   where ForbidStatus=0   ) main";
                    conds.fhdtj返回的条件 = turnWhere(new string[]
                    {
                        @" and Name like '%{0}%'" ,
                        " and SupporInfoTypeNumber='{0}'",
                        " and SupporInfoTypeNumber in({0})",
                   }, conds.qttjz前台提交值);
                    break;
                case "PC客户端角标":
                    // A derived table with a single row holding four waybill counts for the
                    // current user, one per status. No sort field is set.
                    conds.bm表名 = string.Format(@"(select 
(select count(1) from T_SAL_WAYBILL a
where a.FSTATUS='{0}' and a.FCUSTOMERID={1}) YQS--已签收
,(

		select count(1) sl from T_SAL_WAYBILL a
			where a.FSTATUS='{2}'  and a.FCUSTOMERID={3}

) YSH --装柜 
,(

		select count(1) sl from T_SAL_WAYBILL a
			where a.FSTATUS='{4}' and a.FCUSTOMERID={5}
		
) YCY--派送 
,(
		select count(1) sl from T_SAL_WAYBILL a
			where a.FSTATUS='{6}'  and a.FCUSTOMERID={7}
) YDK--到达 
) mian
", WayBillStatus.SignFor,us.UserId,
WayBillStatus.Instock ,us.UserId,
WayBillStatus.OutWarehouse,us.UserId,
WayBillStatus.Arrived,us.UserId);
                    conds.sidx = "";
                    break;
                case "客户查询货物":
                    // Goods view limited to four waybill statuses and the current customer, with
                    // images joined into one comma-separated Picture string through FOR XML PATH.
                    conds.bm表名 = string.Format(@"(select sw.FID Id,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGoodsName GoodsName,sw.FSTATUS Status
                                                ,sw.FGOODSENNAME GoodsEnName,sw.FQTY QTY,sw.FAMOUNT Amount,sw.FVolume Volume
                                                ,sw.FWEIGHT Weight,Convert(nvarchar,sw.FStorageDate,20)  StorageDate,sw.FSupplier Supplier
                                                ,sw.FREMARKS Remarks,f.Picture Picture,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId
                                                ,sw.FADDRESS Address,sw.FCONTACTS Contacts,sw.FTEL Tel,sw.FPOSTCODE PostCode
							    ,sw.FSTORAGELOCATION StorageLocation,sw.FEXPRESSNO ExpressNO,sw.FLINEID LineId
                                                ,sw.FCustomerId CustomerId ,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber
                                              ,sw.FSALERID SalerId,bs.FNAME SalerName,sw.FSHIPPINGCHANNELID ShippingChannelId
                                               ,bss.FNAME ShippingChannelName,bss.FENAME ShippingChannelEName,sw.FSPLITWAYBILLID SplitWaybillId 
                                        
                                            ,sw.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName,sws.FPackagingType PackagingType
                                            ,sws.FIDNGOODSNATURE IDNGoodsNatureNumber,CONVERT(nvarchar,sc.FLOADINGDATE,23) as LoadingDate,sws. FCNGOODSNATURE CNGoodsNatureNumber
                                            ,scw.FLOADINGPOSITION LoadingPosition,sc.FInsideNO InsideNO,Convert(nvarchar,sw.FSIGNFORDATE,20) SignForDate
                                            ,sw.FENDSTOCKLOCATION EndStockLocation,Convert(nvarchar,sw.FARRIVALENDSTOCKDATE,20) ArrivalEndStockDate, sw.FENDSTOCKID EndStockId
                                            ,sw.FWAYBILLNEWTRACK WaybillNewTrack,sw.FInvoiceNo InvoiceNo
                                            --,'INV-' + isnull(sw.FMARKS,'')+'-'+isnull(sc.FInsideNO,'')+'-'+FORMAT(sw.FStorageDate,'MMMyyyy','en-Us')+'-'+isnull(bcp.FSHORTNAME,'') InvoiceNo
                                                from T_SAL_WAYBILL sw left join (select t3.FTABLEDATAID,  STUFF((select ',' + f.FFILEURL from  T_BD_FILE f 
                                                where f.FTABLEDATAID=t3.FTABLEDATAID and FFORTABLE='T_SAL_WAYBILL' and FTYPE='WAYBILL' for xml path('')),1,1,'') as Picture
                                                from T_BD_FILE t3 group by t3.FTABLEDATAID) f on f.FTABLEDATAID=sw.FID
                                                 left join T_BD_CUSTOMER bc on bc.FID=sw.FCustomerId
                                                left join T_BD_STAFF bs on bs.FID=sw.FSalerId
                                                left join T_BD_SUPPORTINFO bss on bss.FId=sw.FSHIPPINGCHANNELID
                                                left join T_BD_LOADINGCHANNELS hwpz on sw.FCARGOSTOWAGEMODEID=hwpz.FID --货物配载方式 231009
                                                left join T_SAL_WAYBILL_STATISTICS sws on sws.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                                                left join T_SAL_CONTAINER sc on sc.FId=scw.FCONTAINERID
                                                left join T_BD_COMPANY bcp on sw.FCOMPANYID=bcp.FID
                                            where sw.FSTATUS in ('{0}','{1}','{2}','{3}') and sw.FCUSTOMERID={4}
                                            )main "
                                            , WayBillStatus.Instock,WayBillStatus.OutWarehouse,WayBillStatus.Arrived,WayBillStatus.SignFor,us.UserId);
                    conds.fhdtj返回的条件 += turnWhere(new string[]
                    {
                        " and (main.InsideNO like '%{0}%' or main.Number like '%{0}%')",
                        " and (main.Number like '%{0}%' or main.Marks like '%{0}%' or main.ExpressNO like '%{0}%')",
                        " and main.StorageDate<'{0}'",
                        " and main.StorageDate>'{0}'",
                        " and main.Status in('{0}')",
                        " and main.ShippingChannelId = '{0}'"
                   }, conds.qttjz前台提交值);
                    // Same comma expansion as the order query, so the posted Status list fits the
                    // in('{0}') template.
                    conds.fhdtj返回的条件 = conds.fhdtj返回的条件.Replace(",", "','");
                    conds.sidx = " Id desc";
                    break;
            }
            return conds;

        }

        /// <summary>
        /// 把返回的条件转为where后的and条件
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="webPostValue"></param>
        /// <returns></returns>
        public String turnWhere(String[] fields, Object webPostValue)
        {
            // A null posted value yields only blank padding, which leaves the where text empty.
            string where = "  ";
            if (webPostValue == null)
            {
                return where;
            }
            // Objects are serialized to JSON, while a string is taken to be JSON already and used
            // as-is.
            string dataJson = Transformation.ToJson(webPostValue);
            if (webPostValue.GetType().Name == "String")
            {
                dataJson = webPostValue.ToString();
            }
            // Only the first row of the parsed table is read. Each column name is a field name and
            // its cell the filter value.
            DataTable dt = Transformation.ToTable(dataJson);
            DataRow dr = dt.Rows[0];
            foreach (DataColumn dc in dt.Columns)
            {
                // Values are trimmed and their single quotes doubled. Blank values add no clause.
                string columnValue = dr[dc.ColumnName ?? ""].ToString().Trim().Replace("'", "''");
                if (string.IsNullOrWhiteSpace(columnValue))
                {
                    continue;
                }
                // Every template is tried against every non-blank column, so a name that fits
                // several templates adds each of them. For example, {"FNUMBER":"A1","FSTATUS":""}
                // with the order-query templates gives only " and FNUMBER like '%A1%'".
                for (int i = 0; i < fields.Count(); i++)
                {
                    // The name must stand whole and be the column compared with the value: "FID" takes
                    // " and FID = '{0}'", but not a template that only mentions a.FID or ShippingChannelId.
                    if (Regex.IsMatch(fields[i], @"(?<!\w)" + Regex.Escape(dc.ColumnName) + @"\s*(=|<|>|like|in|is)?\s*\(?\s*'?%?\{0\}"))
                    {
                        where += string.Format(fields[i], columnValue);
                    }
                }
            }
            // Clauses come out in column order, then template order, each starting with " and ".
            return where;
        }
        /// <summary>
        /// 删除Excel多余的列
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public DataTable DeleteColum(DataTable dataTable,Conditions c)
        {
            //筛选出不需要的字段
            List<DataColumn> xx = new List<DataColumn>();
            // Unwanted columns are collected first and removed afterwards, because changing
            // Columns inside the foreach would throw. Header matching is exact and case-sensitive.
            foreach (DataColumn dc in dataTable.Columns)
            {
                if (!c.drbt导入表头.Contains(dc.ColumnName))
                {
                    xx.Add(dc);
                }
            }
            //遍历
            xx.ForEach(col => dataTable.Columns.Remove(col));
            return dataTable;
        }

        /// <summary>
        /// 对Excel数据进行重组
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public DataTable Recombination(DataTable dataTable, Conditions c)
        {
            // Only the two import keys change the table. Any other key returns it unchanged.
            switch (c.sbcs识别参数)
            {
                case "导入GT装箱单":
                    // The two columns are appended after the kept sheet columns, so they line up
                    // with the last two entries of drblzd导入表列字段.
                    dataTable.Columns.Add(new DataColumn("FDONOTYPE", typeof(string)));
                    dataTable.Columns.Add(new DataColumn("FSTATUS", typeof(string)));
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        // Every row gets the same document type and the initial status '已预报'.
                        dataTable.Rows[i]["FDONOTYPE"] = "GT";
                        dataTable.Rows[i]["FSTATUS"] = "已预报";
                    }
                    break;
                case "导入LWYXHE装箱单":
                    //添加单别和单状态
                    dataTable.Columns.Add(new DataColumn("FDONOTYPE", typeof(string)));
                    dataTable.Columns.Add(new DataColumn("FSTATUS", typeof(string)));

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataTable.Rows[i]["FDONOTYPE"] = "LWYXHE";
                        dataTable.Rows[i]["FSTATUS"] = "已预报";
                    }
                    break;
            }
            return dataTable;
        }
    }
}
