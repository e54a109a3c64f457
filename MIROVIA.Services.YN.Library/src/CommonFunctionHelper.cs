/*
 * Reflection helpers turn a model object into SQL fragment strings, and token checks turn a token
 * string into a session object. GetSearchFormate and GetSearchFormateF walk the model's runtime
 * properties and skip a fixed set of request-only names. They call JudgePKFiled on each property's
 * attribute data to decide whether it is the key column or a data column, and only properties
 * judged to have a value add to the fragments. The three session validators share the same steps:
 * ZQUrlDecode, then EncryDecryHelper.DESDecrypt, then JSON deserialisation. They differ in the key
 * used, the target type and whether the login age is checked, and each of them turns any exception
 * into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;

using System.Collections;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public static class CommonFunctionHelper
    {
        /// <summary>
        /// 判断实体类的属性是否为主键
        /// </summary>
        /// <param name="arryAttribute"></param>
        /// <returns></returns>
        public static bool JudgePKFiled(IList<CustomAttributeData> arryAttribute)
        {
            bool result = false;
            // A property with no attribute data is never a key.
            if (arryAttribute == null || arryAttribute.Count == 0)
                return result;
            // Every attribute is scanned for a named argument called PKField, matched ignoring
            // case. If several are found, the last one wins, and its value is cast to bool, so a
            // non-bool value throws.
            foreach (CustomAttributeData attrData in arryAttribute)
            {
                IList<CustomAttributeNamedArgument> caaList = attrData.NamedArguments;
                if (caaList == null || caaList.Count == 0)
                {
                    continue;
                }
                foreach (CustomAttributeNamedArgument caa in caaList)
                {
                    string KeyName = caa.MemberName;
                    if (string.Compare(KeyName, "PKField", true) == 0)
                    {
                        result = (bool)caa.TypedValue.Value;
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// 获取查询对象的相关参数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Model"></param>
        /// <returns></returns>
        public static SearchFormateModel GetSearchFormate<T>(T Model)
        {
            SearchFormateModel sFmodel = new SearchFormateModel();
            string FieldIn = "";
            string FieldUpdate = "";
            Type t = Model.GetType();
            bool IsHaveValue = false;
            string PKField = "";
            string QueryValue = "";
            string QueryField = "";
            foreach (PropertyInfo propInfo in t.GetRuntimeProperties())
            {
                // Request and paging properties such as Token, page and limit are never mapped to
                // columns. The first six names are matched ignoring case, and the rest only with
                // exact case.
                if (string.Compare(propInfo.Name, "Token", true) == 0 || string.Compare(propInfo.Name, "Keywords", true) == 0 || string.Compare(propInfo.Name, "page", true) == 0 || string.Compare(propInfo.Name, "limit", true) == 0 || string.Compare(propInfo.Name, "FormNO", true) == 0 || string.Compare(propInfo.Name, "BegEndDate", true) == 0 || propInfo.Name == "aid" || propInfo.Name == "AppSecretKey" || propInfo.Name == "Ticket" || propInfo.Name == "Randstr" || propInfo.Name == "UserIP" || propInfo.Name == "platform" || propInfo.Name == "ExpressNoFindWillWay")
                    continue;
                IsHaveValue = false;
                string PropType = propInfo.PropertyType.Name;
                object ovalue = propInfo.GetValue(Model);
                IList<CustomAttributeData> arryAttribute = propInfo.GetCustomAttributesData();//获取自定义属性
                bool IsPKField = JudgePKFiled(arryAttribute);


                // Only int, long, decimal, double, string and Nullable<T> properties can count as
                // having a value. For Nullable<T>, the type name "Nullable`1" matches
                // typeof(Nullable<>).Name. A non-nullable int or decimal is boxed and so always
                // counts, even at 0. A nullable or string property counts only when it is not
                // null. Properties of any other type, such as bool, Guid or enums, are left out.
                if (PropType.Equals(typeof(int).Name) || PropType.Equals(typeof(long).Name) || PropType.Equals(typeof(decimal).Name) || PropType.Equals(typeof(double).Name) || PropType.Equals(typeof(string).Name) || PropType.Equals(typeof(Nullable<>).Name))
                {
                    if (ovalue != null)
                    {
                        IsHaveValue = true;
                    }
                }
                //处理日期类型为空的问题
                if (PropType.Equals(typeof(DateTime).Name))
                {
                    // A DateTime counts only when it is later than DateTime.MinValue, so an unset
                    // default date is left out.
                    if (Convert.ToDateTime(ovalue) > DateTime.MinValue)
                    {
                        IsHaveValue = true;
                    }
                }
                if (IsHaveValue)
                {
                    // Only one key property is kept: a later key property replaces PKField rather
                    // than being appended to it.
                    if (IsPKField)
                    {
                        PKField = string.Format("F{1}=@{0},", propInfo.Name, propInfo.Name);
                    }
                    else
                    {
                        // For a non-key property Name, the fragments grow by "FName,",
                        // "FName=@Name,", "@Name," and "Name=@Name and ". Column names carry an F
                        // prefix, parameter names do not, and in this method the query condition
                        // uses the bare name.
                        FieldIn = FieldIn + string.Format("F{0},", propInfo.Name);
                        FieldUpdate = FieldUpdate + string.Format("F{1}=@{0},", propInfo.Name, propInfo.Name);
                        QueryValue = QueryValue + string.Format("@{0},", propInfo.Name);
                        QueryField = QueryField + string.Format("{1}=@{0} and ", propInfo.Name, propInfo.Name);
                    }
                }
            }
            // Trailing separators are trimmed here. Each comma list loses one character, while the
            // query list loses four, which removes "and " but keeps the space before it. With Name
            // and Qty set and key Id, the results are InsertField "(FName,FQty)", InsertValue
            // "(@Name,@Qty)", UpdateField "FName=@Name,FQty=@Qty", PKField "(FId=@Id)" and
            // QueryField "Name=@Name and Qty=@Qty ".
            if (!string.IsNullOrEmpty(FieldIn))
            {
                FieldIn = string.Format("({0})", FieldIn.Substring(0, FieldIn.Length - 1));
            }
            if (!string.IsNullOrEmpty(FieldUpdate))
            {
                FieldUpdate = string.Format("{0}", FieldUpdate.Substring(0, FieldUpdate.Length - 1));
            }
            if (!string.IsNullOrEmpty(PKField))
            {
                PKField = string.Format("({0})", PKField.Substring(0, PKField.Length - 1));
            }
            if (!string.IsNullOrEmpty(QueryValue))
            {
                QueryValue = string.Format("({0})", QueryValue.Substring(0, QueryValue.Length - 1));
            }
            if (!string.IsNullOrEmpty(QueryField))
            {
                QueryField = string.Format("{0}", QueryField.Substring(0, QueryField.Length - 4));
            }
            // When no property qualifies, every fragment stays an empty string.
            sFmodel.InsertField = FieldIn;
            sFmodel.InsertValue = QueryValue;
            sFmodel.UpdateField = FieldUpdate;
            sFmodel.PKField = PKField;
            sFmodel.QueryField = QueryField;
            return sFmodel;
        }

        /// <summary>
        /// 获取查询对象的相关参数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Model"></param>
        /// <returns></returns>
        public static SearchFormateModel GetSearchFormateF<T>(T Model)
        {
            // Same property walk, filters and output shape as GetSearchFormate; the only
            // difference is the form of the query conditions.
            SearchFormateModel sFmodel = new SearchFormateModel();
            string FieldIn = "";
            string FieldUpdate = "";
            Type t = Model.GetType();
            bool IsHaveValue = false;
            string PKField = "";
            string QueryValue = "";
            string QueryField = "";
            foreach (PropertyInfo propInfo in t.GetRuntimeProperties())
            {
                if (string.Compare(propInfo.Name, "Token", true) == 0 || string.Compare(propInfo.Name, "Keywords", true) == 0 || string.Compare(propInfo.Name, "page", true) == 0 || string.Compare(propInfo.Name, "limit", true) == 0 || string.Compare(propInfo.Name, "FormNO", true) == 0 || string.Compare(propInfo.Name, "BegEndDate", true) == 0 || propInfo.Name == "aid" || propInfo.Name == "AppSecretKey" || propInfo.Name == "Ticket" || propInfo.Name == "Randstr" || propInfo.Name == "UserIP" || propInfo.Name == "platform" || propInfo.Name == "ExpressNoFindWillWay")
                    continue;
                IsHaveValue = false;
                string PropType = propInfo.PropertyType.Name;
                object ovalue = propInfo.GetValue(Model);
                IList<CustomAttributeData> arryAttribute = propInfo.GetCustomAttributesData();//获取自定义属性
                bool IsPKField = JudgePKFiled(arryAttribute);


                if (PropType.Equals(typeof(int).Name) || PropType.Equals(typeof(long).Name) || PropType.Equals(typeof(decimal).Name) || PropType.Equals(typeof(double).Name) || PropType.Equals(typeof(string).Name) || PropType.Equals(typeof(Nullable<>).Name))
                {
                    if (ovalue != null)
                    {
                        IsHaveValue = true;
                    }
                }
                //处理日期类型为空的问题
                if (PropType.Equals(typeof(DateTime).Name))
                {
                    if (Convert.ToDateTime(ovalue) > DateTime.MinValue)
                    {
                        IsHaveValue = true;
                    }
                }
                if (IsHaveValue)
                {
                    if (IsPKField)
                    {
                        PKField = string.Format("F{1}=@{0},", propInfo.Name, propInfo.Name);
                    }
                    else
                    {
                        FieldIn = FieldIn + string.Format("F{0},", propInfo.Name);
                        FieldUpdate = FieldUpdate + string.Format("F{1}=@{0},", propInfo.Name, propInfo.Name);
                        QueryValue = QueryValue + string.Format("@{0},", propInfo.Name);
                        // Unlike GetSearchFormate, the query condition uses the F-prefixed column,
                        // so Name adds "FName=@Name and ".
                        QueryField = QueryField + string.Format("F{1}=@{0} and ", propInfo.Name, propInfo.Name);
                    }
                }
            }
            if (!string.IsNullOrEmpty(FieldIn))
            {
                FieldIn = string.Format("({0})", FieldIn.Substring(0, FieldIn.Length - 1));
            }
            if (!string.IsNullOrEmpty(FieldUpdate))
            {
                FieldUpdate = string.Format("{0}", FieldUpdate.Substring(0, FieldUpdate.Length - 1));
            }
            if (!string.IsNullOrEmpty(PKField))
            {
                PKField = string.Format("({0})", PKField.Substring(0, PKField.Length - 1));
            }
            if (!string.IsNullOrEmpty(QueryValue))
            {
                QueryValue = string.Format("({0})", QueryValue.Substring(0, QueryValue.Length - 1));
            }
            if (!string.IsNullOrEmpty(QueryField))
            {
                QueryField = string.Format("{0}", QueryField.Substring(0, QueryField.Length - 4));
            }
            sFmodel.InsertField = FieldIn;
            sFmodel.InsertValue = QueryValue;
            sFmodel.UpdateField = FieldUpdate;
            sFmodel.PKField = PKField;
            sFmodel.QueryField = QueryField;
            return sFmodel;
        }

        /// <summary>
        /// 获取错误信息
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionMessage(this Exception ex)
        {
            // The result joins the outer message, the message of the first inner exception and the
            // outer stack trace, with no separators between them. Deeper inner exceptions are not
            // read.
            string strErrorMessage = string.Empty;
            strErrorMessage = ex.Message;
            //获取内部异常
            if (ex.InnerException != null)
            {
                strErrorMessage += ex.InnerException.Message;
            }
            strErrorMessage += ex.StackTrace;
            return strErrorMessage;
        }

        /// <summary>
        /// Url解码
        /// </summary>
        /// <param name="originalValue"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        private static string ZQUrlDecode(string originalValue, Encoding encoding)
        {
            // With no encoding given, the method guesses one. It uppercases the value, decodes it,
            // re-encodes it as UTF-8 and compares the two ignoring case, choosing UTF-8 if they
            // match and GB2312 otherwise. Every caller in this class passes UTF-8, so the guess
            // never runs from them.
            if (encoding == null)
            {
                string decodeUTF8Value = HttpUtility.UrlDecode(originalValue.ToUpper(), Encoding.UTF8);
                string encodeUTF8Value = HttpUtility.UrlEncode(decodeUTF8Value, Encoding.UTF8).ToUpper();
                if (string.Compare(decodeUTF8Value, encodeUTF8Value, true) == 0)
                    encoding = Encoding.UTF8;
                else
                    encoding = Encoding.GetEncoding("gb2312");
            }
            return HttpUtility.UrlDecode(originalValue, encoding);
        }

        /// <summary>
        /// 判断token有效性
        /// </summary>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static bool ValidSession(string Token, out UserSession userSession)
        {
            bool bValid = false;
            userSession = null;
            try
            {
                // The token is URL-decoded, then DES-decrypted with LoginContextEncryKey.Key, then
                // read as JSON. A token that cannot be decrypted gives an empty string, which
                // Json.NET turns into null, so the method returns false.
                Token = ZQUrlDecode(Token, Encoding.UTF8);
                string strSession = EncryDecryHelper.DESDecrypt(Token, LoginContextEncryKey.Key);
                userSession = JsonConvert.DeserializeObject<UserSession>(strSession);
                if (userSession != null)
                {
                    TimeSpan loginSpan = DateTime.Now.Subtract(userSession.LoginDate);
                    // A session is valid if it is at most 24 hours old, or if its login day
                    // matches today's. The second test compares only DateTime.Day, the
                    // day-of-month number, not the month or year.
                    if (loginSpan.TotalHours <= 24 || userSession.LoginDate.Day.Equals(DateTime.Now.Day))
                    {
                        bValid = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Any exception during decoding, decrypting or deserialising leaves bValid false.
            return bValid;
        }

        /// <summary>
        /// 外部判断token有效性
        /// </summary>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static bool ExternalValidSession(string Token, out UserSession userSession)
        {
            bool bValid = false;
            userSession = null;
            try
            {
                Token = ZQUrlDecode(Token, Encoding.UTF8);
                // This check decrypts with LoginContextEncryKey.ExternalKey and applies no age
                // check. Any token that decrypts and deserialises to a non-null session is
                // accepted.
                string strSession = EncryDecryHelper.DESDecrypt(Token, LoginContextEncryKey.ExternalKey);
                userSession = JsonConvert.DeserializeObject<UserSession>(strSession);
                if (userSession != null)
                {
                    bValid = true;
                }
            }
            catch (Exception ex)
            {
            }
            return bValid;
        }

        /// <summary>
        /// 判断InterfaceUserSession有效性
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="interfaceUserSession"></param>
        /// <returns></returns>
        public static bool ValidInterfaceSession(string Token, ref InterfaceUserSession interfaceUserSession)
        {
            // The session is passed by ref. If deserialisation throws, the caller's object is left
            // unchanged. A token that decrypts to nothing instead sets the session to null. This
            // method uses the same Key as ValidSession and has no age check.
            bool bValid = false;
            try
            {
                Token = ZQUrlDecode(Token, Encoding.UTF8);
                string strSession = EncryDecryHelper.DESDecrypt(Token, LoginContextEncryKey.Key);
                interfaceUserSession = JsonConvert.DeserializeObject<InterfaceUserSession>(strSession);
                if (interfaceUserSession != null)
                {
                    bValid = true;
                }
            }
            catch (Exception ex)
            {
            }
            return bValid;
        }
    }
}
