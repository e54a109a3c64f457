/*
 * Calls one tracking method of an ASMX web service whose base address comes from the LineClearUrl
 * app setting. The request carries a fixed set of account parameters plus a document number. The
 * public queries offer three transports: form POST, query-string GET and SOAP. Each builds its
 * request through SetWebRequest, the parameter encoders and ReadXmlResponse. The SOAP path also
 * reads the service's target namespace from its WSDL, caches it per URL in _xmlNamespaces, and
 * returns the result wrapped in a <root> element, which GetXMLInformation turns into one Hashtable
 * per record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// WebServiceHelper。
/// </summary>
public class LineClearWebServiceHelper
{
    /// <summary>
    /// web services不带有命名空间的URL路径，调用的方法名称。
    /// </summary>
    static string sURL = MIROVIA.Services.YN.Library.ConfigHelper.GetConfigValue("LineClearUrl") + "/LineClear/services/Cust_WS_Ver2.asmx";
    /// <summary>
    /// This is the web method every public query calls. It forms the path for POST and GET and the
    /// element and SOAPAction names for SOAP. sURL is built once, when the class is first used.
    /// </summary>
    static string sMethodName = "ConsignmentTrackEvents_Details_New";
    /// <summary>
    /// Maps service URL to WSDL target namespace. It is filled on the first SOAP call, so later
    /// calls skip the WSDL fetch.
    /// </summary>
    private static Hashtable _xmlNamespaces = new Hashtable();//用于缓存Web服务的WSDL Namespace

    /// <summary>
    /// 添加外部系统带进来的参数
    /// </summary>
    /// <param name="DOCNO"></param>
    /// <returns></returns>
    private static Hashtable addHashtable(string DOCNO)
    {
        // Hashtable enumeration does not follow insertion order, so the order of parameters in the
        // query string or SOAP body is not fixed.
        Hashtable Pars = new Hashtable();
        Pars.Add("userName", "YOUR_USER_NAME");
        Pars.Add("password", "YOUR_PASSWORD");
        Pars.Add("clientId", "YOUR_CLIENT_ID");
        // DOCNO must not be null, because ParsToString calls ToString on each value and
        // ObjectToSoapXml calls GetType on it.
        Pars.Add("DOCNO", DOCNO);
        return Pars;
    }

    /// <summary>
    /// 调用不带有命名空间的WEB Services。使用POST。
    /// </summary>
    /// <param name="DOCNO">外部系统参数，客户单号综合发送号/运输单号/客户代码唯一参考编号</param>
    /// <returns>XmlDocument格式的返回值</returns>
    public static XmlDocument QueryPostWebService(string DOCNO)
    {
        Hashtable Pars = addHashtable(DOCNO);

        // The method name is appended to the .asmx path, and the body is the same name=value&...
        // text that the GET query uses.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL + "/" + sMethodName);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        SetWebRequest(request);
        byte[] data = EncodePars(Pars);
        WriteRequestData(request, data);
        // The raw response document is returned as it is, unlike the SOAP path, which unwraps it
        // into a <root> element.
        return ReadXmlResponse(request.GetResponse());
    }
    /// <summary>
    /// 调用不带有命名空间的WEB Services。使用GET。
    /// </summary>
    /// <param name="DOCNO">外部系统参数，客户单号综合发送号/运输单号/客户代码唯一参考编号</param>
    /// <returns>XmlDocument格式的返回值</returns>
    public static XmlDocument QueryGetWebService(string DOCNO)
    {
        Hashtable Pars = addHashtable(DOCNO);
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL + "/" + sMethodName + "?" + ParsToString(Pars));
        request.Method = "GET";
        request.ContentType = "application/x-www-form-urlencoded";
        SetWebRequest(request);
        return ReadXmlResponse(request.GetResponse());
    }
    /// <summary>
    /// 调用SOAP WEB SERVICES。
    /// </summary>
    /// <param name="DOCNO">外部系统参数，客户单号综合发送号/运输单号/客户代码唯一参考编号</param>
    /// <returns>XmlDocument格式的返回值</returns>
    public static XmlDocument QuerySoapWebService(string DOCNO)
    {
        Hashtable Pars = addHashtable(DOCNO);
        // A cached namespace avoids a second HTTP request for the WSDL.
        if (_xmlNamespaces.ContainsKey(sURL))
        {
        
            //读取缓存中Web服务的WSDL Namespace 
            return QuerySoapWebService(sURL, sMethodName, Pars, _xmlNamespaces[sURL].ToString());
        }
        else
        {
            //动态获取Web服务的WSDL Namespace 
            return QuerySoapWebService(sURL, sMethodName, Pars, GetNamespace(sURL));
        }
    }
    /// <summary>
    /// 调用SOAP WEB SERVICES。
    /// </summary>
    /// <param name="URL">WEB SERVICES的URL</param>
    /// <param name="MethodName">WEB SERVICES的方法名称</param>
    /// <param name="Pars">参数列表</param>
    /// <param name="XmlNs">WebService的命名空间</param>
    /// <returns>XmlDocument格式的返回值</returns>
    private static XmlDocument QuerySoapWebService(string URL, string MethodName, Hashtable Pars, string XmlNs)
    {
        // The namespace is stored before the call is sent, so it stays cached even if the call
        // fails.
        _xmlNamespaces[URL] = XmlNs;//加入缓存，下次不用再获取命名空间 
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
        request.Method = "POST";
        request.ContentType = "text/xml; charset=utf-8";
        // SOAPAction is the namespace and the method name joined by exactly one slash, inside
        // quotes. The slash is added only when the namespace does not already end with one.
        request.Headers.Add("SOAPAction", "\"" + XmlNs + (XmlNs.EndsWith("/") ? "" : "/") + MethodName + "\"");
        SetWebRequest(request);
        byte[] data = EncodeParsToSoap(Pars, XmlNs, MethodName);
        WriteRequestData(request, data);
        
        XmlDocument doc = new XmlDocument(), doc2 = new XmlDocument();
        doc = ReadXmlResponse(request.GetResponse());
        
        XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
        nsMgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
        string retXml = doc.SelectSingleNode("//soap:Body/*/*", nsMgr).InnerXml;
         doc2.LoadXml("<root>" + retXml + "</root>");
        AddDelaration(doc2);
        return doc2;
    }
    /// <summary>
    /// 动态获取WebService的名称空间。
    /// </summary>
    /// <param name="URL">WEB服务的URL</param>
    /// <returns>Namespace</returns>
    private static string GetNamespace(string URL)
    {
        // Loads the WSDL and returns the first targetNamespace attribute found anywhere in it.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL + "?WSDL");
        SetWebRequest(request);
        WebResponse response = request.GetResponse();
        StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(sr.ReadToEnd());
        sr.Close();
        return doc.SelectSingleNode("//@targetNamespace").Value;
    }
    /// <summary>
    /// 将HashTable键值对参数列表转换为Soap格式，以便Soap Post调用。
    /// </summary>
    private static byte[] EncodeParsToSoap(Hashtable Pars, string XmlNs, string MethodName)
    {
        XmlDocument soapReqDoc = new XmlDocument();
        soapReqDoc.LoadXml(
            @"<soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""></soap:Envelope>");
        AddDelaration(soapReqDoc);
        XmlElement soapBody = soapReqDoc.CreateElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");

        XmlElement soapMethod = soapReqDoc.CreateElement(MethodName);
        // The method element gets the service namespace through an xmlns attribute, and the
        // parameters are appended as child elements named by their keys.
        soapMethod.SetAttribute("xmlns", XmlNs);
        foreach (string k in Pars.Keys)
        {
            XmlElement soapPar = soapReqDoc.CreateElement(k);
            // Each value is serialised by XmlSerializer, and only the root's inner content is
            // kept. For example, the string "A1" serialises to a string element holding A1, and
            // only "A1" is used.
            soapPar.InnerXml = ObjectToSoapXml(Pars[k]);
            soapMethod.AppendChild(soapPar);
        }
        soapBody.AppendChild(soapMethod);
        soapReqDoc.DocumentElement.AppendChild(soapBody);
        return Encoding.UTF8.GetBytes(soapReqDoc.OuterXml);
    }
    /// <summary>
    /// 将Object类型的数据转换为Soap XML字符串。
    /// </summary>
    private static string ObjectToSoapXml(Object o)
    {
        XmlSerializer mySerializer = new XmlSerializer(o.GetType());
        MemoryStream ms = new MemoryStream();
        mySerializer.Serialize(ms, o);
        XmlDocument doc = new XmlDocument();

        doc.LoadXml(Encoding.UTF8.GetString(ms.ToArray()));
        if (doc.DocumentElement != null)
        {
            return doc.DocumentElement.InnerXml;
        }
        else
        {
            // This fallback applies only when the serialised text has no root element.
            return o.ToString();
        }
    }
    /// <summary>
    /// 为HttpWebRequest对象设置凭据和超时时间。
    /// </summary>
    private static void SetWebRequest(HttpWebRequest request)
    {
        request.Credentials = CredentialCache.DefaultCredentials;
        // Every request uses the process's default credentials and a 10000 ms (10 second) timeout.
        request.Timeout = 10000;
    }
    /// <summary>
    /// 将传入的二进制数据写入HttpWebRequest对象的Stream数据流。
    /// </summary>
    private static void WriteRequestData(HttpWebRequest request, byte[] data)
    {
        // ContentLength is set before GetRequestStream, because HttpWebRequest needs it before the
        // body is written.
        request.ContentLength = data.Length;
        Stream writer = request.GetRequestStream();
        writer.Write(data, 0, data.Length);
        writer.Close();
    }
    /// <summary>
    /// 将HashTable键值对参数列表转换为字节数组。
    /// </summary>
    private static byte[] EncodePars(Hashtable Pars)
    {
        return Encoding.UTF8.GetBytes(ParsToString(Pars));
    }
    /// <summary>
    /// 将HashTable键值对参数列表转换为字符串。
    /// </summary>
    private static string ParsToString(Hashtable Pars)
    {
        StringBuilder sb = new StringBuilder();
        foreach (string k in Pars.Keys)
        {
            if (sb.Length > 0)
            {
                sb.Append("&");
            }
            // Keys and values are URL-encoded and joined with "&". For example, DOCNO "AB 1"
            // becomes DOCNO=AB+1.
            sb.Append(HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(Pars[k].ToString()));
        }
        return sb.ToString();
    }
    /// <summary>
    /// 读取WEB服务响应结果的XML流。
    /// </summary>
    private static XmlDocument ReadXmlResponse(WebResponse response)
    {
        StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
        string retXml = sr.ReadToEnd();
        sr.Close();
        XmlDocument doc = new XmlDocument();
        // The whole body is read as UTF-8. Malformed XML throws XmlException to the caller.
        doc.LoadXml(retXml);
        return doc;
    }
    /// <summary>
    /// 为XML文档添加声明段。
    /// </summary>
    private static void AddDelaration(XmlDocument doc)
    {
        XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
        // Inserting before DocumentElement puts the declaration at the top, so it appears in the
        // document's OuterXml.
        doc.InsertBefore(decl, doc.DocumentElement);
    }

    /// <summary>
    /// 获取XML返回的有效数据Hashtable格式。
    /// </summary>
    /// <param name="myXmlDoc"></param>
    /// <returns></returns>
    public static List<Hashtable> GetXMLInformation(XmlDocument myXmlDoc)
    {
        List<Hashtable> obj = new List<Hashtable>();

        try
        {
          

            // Expects the <root> wrapper produced by the SOAP path. Each child of root that has
            // children becomes one Hashtable mapping child name to inner text. Attributes are only
            // written to the console and are not stored.
            System.Xml.XmlNode CargoTrackings = myXmlDoc.SelectSingleNode("root");
            string textCargoTrackings = CargoTrackings.InnerXml.ToString();
            string textCargoTrack = CargoTrackings.OuterXml.ToString();
            XmlNodeList CargoTrackList = CargoTrackings.ChildNodes;
            foreach (XmlNode CTChildNode in CargoTrackList)
            {
                // 获取属性和属性值 
                XmlAttributeCollection attributes = CTChildNode.Attributes;
                foreach (XmlAttribute attribute in attributes)
                {
                    string attributeName = attribute.Name;
                    string attributeValue = attribute.Value;
                    Console.WriteLine("{0} = {1}", attributeName, attributeValue);
                }
                if (CTChildNode.HasChildNodes)
                {
                    Hashtable o = new Hashtable();
                    for (int j = 0; j < CTChildNode.ChildNodes.Count; j++)
                    {
                        XmlNode CTNodeInChild = CTChildNode.ChildNodes[j];
                        // Hashtable.Add throws on a repeated child name within one record. The
                        // catch then ends processing, and only the records completed before that
                        // are returned.
                        o.Add(CTNodeInChild.Name, CTNodeInChild.InnerText);
                    }
                    obj.Add(o);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a missing <root>, is printed to the console, and the list
            // collected so far is returned.
            Console.WriteLine(ex.ToString());
        }
        return obj;
    }

}
