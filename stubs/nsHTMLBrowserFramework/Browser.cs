// Stand-in for nsHTMLBrowserFramework, the link to the specification and component software. That
// software is a program with its own window and is not rebuilt: this plain stand-in keeps a plan
// document of positions (GAEB Item elements) per product and answers StlbBau's requests. It starts
// with no licensed product and no position to pick; only a test's own call fills either list.
using System.Collections.Generic;
using System.Xml;

namespace nsHTMLBrowserFramework
{
    public enum THTMLBrowserUIState { HTMLBrowserUIS_Ok, HTMLBrowserUIS_Cancel, HTMLBrowserUIS_Error }

    public class TProductBrowserUI
    {
        // The licensed products, GUID to Type ("TE" or "BT").
        public static readonly Dictionary<string, string> LicensedProducts = new Dictionary<string, string>();

        public string GetProductList(string type)
        {
            XmlDocument list = new XmlDocument();
            list.AppendChild(list.CreateElement("ProductList"));
            foreach (KeyValuePair<string, string> product in LicensedProducts)
                if (product.Value == type)
                {
                    XmlElement element = list.CreateElement("Product");
                    element.SetAttribute("GUID", product.Key);
                    element.SetAttribute("Type", product.Value);
                    list.DocumentElement.AppendChild(element);
                }
            return list.OuterXml;
        }
    }

    public class THTMLBrowserUI
    {
        // The positions that the user picks in the software's window at the next Edit, as Item elements.
        public static readonly List<string> PositionsToPick = new List<string>();

        readonly Dictionary<string, List<string>> _plans = new Dictionary<string, List<string>>();
        string _product;

        public void Connect(string guid)
        {
            _product = guid;
            if (!_plans.ContainsKey(guid)) _plans[guid] = new List<string>();
        }

        public void Disconnect()
        {
            _product = null;
        }

        public THTMLBrowserUIState ProcessXML(string request, string requestData, out string response, out string responseData)
        {
            responseData = null;
            if (_product == null) return Answer(THTMLBrowserUIState.HTMLBrowserUIS_Error, "1", null, null, out response);
            XmlDocument requestDocument = new XmlDocument();
            requestDocument.LoadXml(request);
            XmlElement command = (XmlElement)requestDocument.DocumentElement.FirstChild;
            List<string> plan = _plans[_product];
            switch (command.LocalName)
            {
                case "Clear":
                    plan.Clear();
                    break;
                case "GAEBIn":
                    XmlDocument gaeb = new XmlDocument();
                    try { gaeb.LoadXml(requestData); }
                    catch (XmlException e) { return Answer(THTMLBrowserUIState.HTMLBrowserUIS_Error, "2", "Message", e.Message, out response); }
                    plan.Clear();
                    foreach (XmlElement item in gaeb.GetElementsByTagName("Item")) plan.Add(item.OuterXml);
                    break;
                case "Edit":
                    if (PositionsToPick.Count == 0) return Answer(THTMLBrowserUIState.HTMLBrowserUIS_Cancel, "0", "UserAbort", "Yes", out response);
                    int picked = command.GetAttribute("OneItemOnly") == "Yes" ? 1 : PositionsToPick.Count;
                    plan.AddRange(PositionsToPick.GetRange(0, picked));
                    PositionsToPick.RemoveRange(0, picked);
                    break;
                case "GAEBOut":
                    responseData = "<GAEB><GAEBInfo><Version>" + command.GetAttribute("GAEBVersion") + "</Version></GAEBInfo><Award><BoQ><BoQBody>"
                        + string.Concat(plan) + "</BoQBody></BoQ></Award></GAEB>";
                    break;
                default:
                    return Answer(THTMLBrowserUIState.HTMLBrowserUIS_Error, "3", "Message", "Unknown request " + command.LocalName, out response);
            }
            return Answer(THTMLBrowserUIState.HTMLBrowserUIS_Ok, "0", null, null, out response);
        }

        static THTMLBrowserUIState Answer(THTMLBrowserUIState state, string status, string attribute, string value, out string response)
        {
            XmlElement answer = new XmlDocument().CreateElement("Response");
            answer.SetAttribute("Status", status);
            if (attribute != null) answer.SetAttribute(attribute, value);
            response = answer.OuterXml;
            return state;
        }
    }
}
