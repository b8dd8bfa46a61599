/*
 * Exposes AutoCAD LISP functions that connect to one of two external products, selected by the
 * codes "TE" and "BT", through an nsHTMLBrowserFramework browser UI, and exchange ProcessXML
 * requests with it. GetProduct fetches a product list, and ConnectToProduct loads that list into a
 * per-product XmlDocument and connects to the GUID of its first Product element. The connection is
 * then reused by later calls for the same code. The position and cost-element functions chain
 * Clear or GAEBIn, then Edit, then GAEBOut requests over that connection. Each successful request
 * stores its response data in _StlbBauResult, and the GAEBOut data is returned to LISP as a
 * string, or an empty string on any failure. The connection, the interface type and the last
 * result live in instance fields shared by every call.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;
using nsHTMLBrowserFramework;
using System.Xml;

namespace EG_StlbBau
{
    public class StlbBau
    {
        /// <summary>
        /// LISP result-buffer type codes used to build the values handed back to the LISP caller.
        /// </summary>
        const int rbDOUBLE = (int)LispDataType.Double;
        const int rbINT = (int)LispDataType.Int16;
        const int rbSTRING = (int)LispDataType.Text;

        /// <summary>
        /// Response data of the most recent successful ProcessXML request; each public operation
        /// resets it first, so a failed step cannot return data left over from an earlier call.
        /// </summary>
        string _StlbBauResult = "";

        /// <summary>
        /// GUID and Type attribute of the product element last connected; ProcessXMLEdit reads the
        /// type to choose its request form.
        /// </summary>
        string _AktProductGUID = "";
        string _AktInterfaceType = "";

        TProductBrowserUI _ProductBrowser = new TProductBrowserUI();
        /// <summary>
        /// The single connection through which every ProcessXML request of this class is sent.
        /// </summary>
        THTMLBrowserUI _HTMLBrowserUI = new THTMLBrowserUI();
        /// <summary>
        /// Product lists kept by GetProductTE and GetProductBT so ConnectToProductEx can read their
        /// Product elements.
        /// </summary>
        XmlDocument _StlbBauProductDocument = new XmlDocument();
        XmlDocument _BauTeilProductDocument = new XmlDocument();
        /// <summary>
        /// Type attribute of the currently connected product, or empty when nothing is connected;
        /// ConnectToProduct compares the requested code with it to decide whether to reconnect.
        /// </summary>
        string _LastInterfaceType = "";

        public StlbBau()
        {
        }

		#region Initialisierung

		/// <summary>
		/// Adds 1 when the TE list holds a Product element and 2 when the BT list does, so each
		/// product maps to its own value, e.g. only BT gives 0 + 2 = 2 and both give 1 + 2 = 3; no
		/// connection is made.
		/// </summary>
		[LispFunction("StlbBau_IsInstalled")]
        public ResultBuffer StlbBau_Initialize(ResultBuffer theArgs)
        {
            int intResult = 0;

            string strProduct = GetProduct("TE");

            if (strProduct != "")
            {
                intResult = 1;
            }

            strProduct = GetProduct("BT");
            if (strProduct != "")
            {
                intResult += 2;
            }

            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbINT, intResult));

            return rb;


            // Funktion Initialisieren Rückgabe-Werte
            // Keine Lizenz 0
            // Nur eine Lizenz 1
            // Nur eine andere Lizenz 2
            // Beide Lizenzen 3
        }
        #endregion

        #region Produkt ermitteln

        /// <summary>
        /// Returns the raw product-list XML for TE, or an empty string when it contains no Product
        /// element, without connecting.
        /// </summary>
        [LispFunction("StlbBau_GetProductTE")]
        public ResultBuffer StlbBau_GetProductTE(ResultBuffer theArgs)
        {
            string strResult = GetProduct("TE");

            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbSTRING, strResult));

            return rb;

        }

        [LispFunction("StlbBau_GetProductBT")]
        public ResultBuffer StlbBau_GetProductBT(ResultBuffer theArgs)
        {
            string strResult = GetProduct("BT");

            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbSTRING, strResult));

            return rb;
        }

        #endregion

        #region Verbindungen

        /// <summary>
        /// Returns 1 when a TE product is connected, including when the matching connection already
        /// exists, and 0 when the list has no product.
        /// </summary>
        [LispFunction("StlbBau_ConnectToStlbBau")]
        public ResultBuffer StlbBau_ConnectToStlbBau(ResultBuffer theArgs)
        {
            int result = ConnectToProduct("TE");

            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbINT, result));

            return rb;
        }

        [LispFunction("StlbBau_ConnectToBauTeil")]
        public ResultBuffer StlbBau_ConnectToBauTeil(ResultBuffer theArgs)
        {
            int result = ConnectToProduct("BT");

            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbINT, result));

            return rb;
        }

        /// <summary>
        /// Always prints the closing message and returns 0, even when no connection exists.
        /// </summary>
        [LispFunction("StlbBau_Disconnect")]
        public ResultBuffer StlbBau_Disconnect(ResultBuffer theArgs)
        {
            Disconnect();
            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbINT, 0));
            return rb;
        }

        /// <summary>
        /// Returns the Type attribute of the connected product, or an empty string when none is
        /// connected.
        /// </summary>
        [LispFunction("StlbBau_GetActiveConnection")]
        public ResultBuffer StlbBau_GetActiveConnection(ResultBuffer theArgs)
        {
            string strResult = _LastInterfaceType;
            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbSTRING, strResult));
            return rb;
        }

        #endregion

        #region Allgemeine Funktionen

        /// <summary>
        /// Sends Clear over the current connection without connecting first; the response data it
        /// stores is discarded right after, so LISP always receives an empty string.
        /// </summary>
        [LispFunction("StlbBau_Clear")]
        public ResultBuffer StlbBau_Clear(ResultBuffer theArgs)
        {
            string strResult;

            ProcessXMLClear();

            _StlbBauResult = "";

            strResult = "";

            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbSTRING, strResult));
            return rb;
        }

        /// <summary>
        /// Connects to TE, optionally clears, lets the user edit positions and returns them as GAEB
        /// output; any failed step, including a failed connection, yields an empty string.
        /// </summary>
        [LispFunction("StlbBau_Positions_Create")]
        public ResultBuffer StlbBau_Positions_Create(ResultBuffer theArgs)
        {
            string strResult = "";
            bool selectSingle = false;

            _StlbBauResult = "";

            //Connect to Leistungsverzeichnis-Software
            int conResult = ConnectToProduct("TE");

            string doClearAll = "False";
            string isSelectSingle = "False";

            if (conResult == 1)
            {

                // The arguments are read by position: the first is a clear-all flag and the second
                // a select-single flag. Each counts as set only when its text is exactly "True"; a
                // nil or missing value counts as "False".
                if (theArgs != null)
                {
                    // A non-null argument list is read as having at least one element.
                    TypedValue arg0 = (TypedValue)theArgs.AsArray().GetValue(0);
                    if (arg0.Value == null)
                        doClearAll = "False";
                    else
                        doClearAll = arg0.Value.ToString();

                    // remove all positions from PlanDocument
                    if (doClearAll == "True")
                        ProcessXMLClear();

                    // The second argument is optional; without it only one flag is read and
                    // selection stays multiple.
                    if (theArgs.AsArray().Length > 1)
                    {
                        TypedValue arg1 = (TypedValue)theArgs.AsArray().GetValue(1);
                        if (arg1.Value == null)
                            isSelectSingle = "False";
                        else
                            isSelectSingle = arg1.Value.ToString();
                    }

                    if (isSelectSingle == "True")
                        selectSingle = true;
                }
                
                // -- YES -- Get position data from Leistungsverzeichnis-Software
                if (!ProcessXMLEdit(selectSingle))
                {
                    strResult = "";
                }
                else
                {
                    // -- NEU -- Process again the XML Data from Leistungsverzeichnis-Software to GAEB-Format
                    if (!ProcessXMLGAEBOut())
                    {
                        strResult = "";
                    }
                    // -- OK  -- GAEB-File content ready for interface dialog           
                    else
                    {
                        strResult = _StlbBauResult;
                    }

                }
            }
            
            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbSTRING, strResult));

            return rb;
        }

        /// <summary>
        /// Like Positions_Create, but the first argument is existing GAEB XML that is loaded with
        /// GAEBIn before editing instead of clearing; no data or nil data returns an empty string.
        /// </summary>
        [LispFunction("StlbBau_Positions_Edit")]
        public ResultBuffer StlbBau_Positions_Edit(ResultBuffer theArgs)
        {
            string strResult = "";
            bool selectSingle = false;

            _StlbBauResult = "";

            //Connect to Leistungsverzeichnis-Software
            int conResult = ConnectToProduct("TE");

            string xmlData = "";
            string isSelectSingle = "False";

            if (conResult == 1)
            {
                if (theArgs != null)
                {
                    TypedValue arg0 = (TypedValue)theArgs.AsArray().GetValue(0);
                    if (arg0.Value == null)
                        xmlData = "";
                    else
                        xmlData = arg0.Value.ToString();

                    if (theArgs.AsArray().Length > 1)
                    {
                        TypedValue arg1 = (TypedValue)theArgs.AsArray().GetValue(1);
                        if (arg1.Value == null)
                            isSelectSingle = "False";
                        else
                            isSelectSingle = arg1.Value.ToString();
                    }

                    if (isSelectSingle == "True")
                        selectSingle = true;

                }

                if (xmlData != "")
                {
                    // -- YES -- Send GAEB-XML-Data to interface tool
                    if (ProcessXMLGAEBIn(xmlData))
                    {
                        // -- YES -- Get position data from interface tool
                        if (!ProcessXMLEdit(selectSingle))
                        {
                            strResult = "";
                        }
                        else
                        {
                            // -- NEU -- Process again the XML Data from interface tool to GAEB-Format
                            if (!ProcessXMLGAEBOut())

                            {
                                strResult = "";
                            }
                            // -- OK  -- GAEB-File content ready for interface dialog           
                            else
                            {
                                strResult = _StlbBauResult;
                            }
                        }
                    }
                }
                else
                {
                    strResult = "";
                }
            }
            else
            {
                strResult = "";
            }
            
            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbSTRING, strResult));

            return rb;
        }

        /// <summary>
        /// Connects to BT, always clears, then runs a plain Edit and GAEBOut; this function takes
        /// no arguments.
        /// </summary>
        [LispFunction("StlbBau_Kostenelemente_Create")]
        public ResultBuffer StlbBau_Kostenelemente_Create(ResultBuffer theArgs)
        {
            string strResult = "";

            _StlbBauResult = "";

            // Connect to Bauteil-Software
            int conResult = ConnectToProduct("BT");
            // Only an established connection continues; otherwise the empty result is returned.
            if (conResult == 1)
            {

                // remove all positions from PlanDocument
                ProcessXMLClear();

                // -- YES -- Get position data from Bauteil-Software
                if (!ProcessXMLEdit(false))
                {
                    strResult = "";
                }
                else
                {
                    // -- NEU -- Process again the XML Data from Bauteil-Software to GAEB-Format
                    if (!ProcessXMLGAEBOut())
                    {
                        strResult = "";
                    }
                    // -- OK  -- GAEB-File content ready for interface dialog           
                    else
                    {
                        strResult = _StlbBauResult;
                    }

                }
            }
            
            ResultBuffer rb = new ResultBuffer(
                    new TypedValue(rbSTRING, strResult));


            return rb;
        }

        #endregion

		#region Meldung ausgeben

		/// <summary>
		/// Writes to the command line of the active document and refreshes the screen; it needs an
		/// open document, and returns its input unchanged.
		/// </summary>
		string AcadPrompt(string strLine)
        {
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(strLine);
            Application.UpdateScreen();
            
            return strLine;
        }
        #endregion

		#region Produkt holen

		/// <summary>
		/// Asks a fresh TProductBrowserUI for the list of the given code, parses it and returns the
		/// text only when at least one Product element exists anywhere in it; LoadXml throws on
		/// text that is not well-formed XML.
		/// </summary>
		string GetProduct(string strProduct)
        {
            TProductBrowserUI tmpProductBrowserUI = new TProductBrowserUI();
            XmlDocument xmlProducts = new XmlDocument();

            // get the product list
            string str = tmpProductBrowserUI.GetProductList(strProduct);

            xmlProducts.LoadXml(str);

            XmlNodeList nodeList = xmlProducts.SelectNodes("//Product");
            if (nodeList.Count == 0)
            {
                str = "";
            }

            return str;

        }

        /// <summary>
        /// Same as GetProduct("TE"), but also keeps the parsed list for ConnectToProduct.
        /// </summary>
        string GetProductTE()
        {
            string result = GetProduct("TE");

            if (result != "")
            {
                _StlbBauProductDocument.LoadXml(result);
            }

            return result;
        }

        /// <summary>
        /// Same as GetProduct("BT"), but also keeps the parsed list for ConnectToProduct.
        /// </summary>
        string GetProductBT()
        {
            string result = GetProduct("BT");

            if (result != "")
            {
                _BauTeilProductDocument.LoadXml(result);
            }

            return result;

        }
		#endregion

		#region Verbindung herstellen

		/// <summary>
		/// Any code other than "TE" is treated as BT. Trace: with "TE" connected, a "BT" request
		/// disconnects, loads the BT list and connects, returning 1; a second "BT" request returns
		/// 1 at once without contacting the product.
		/// </summary>
		int ConnectToProduct(string strProduct)
        {
            string strProductList = "";

            int result = 0;

            // Reuse depends on _LastInterfaceType, which holds the product's Type attribute, so a
            // connection is only reused when that attribute equals the requested code.
            if (strProduct != _LastInterfaceType)
            {
                // An existing connection is closed before switching, so only one product is
                // connected at a time.
                if (_LastInterfaceType != "")
                {
                    Disconnect();
                }

                if (strProduct == "TE")
                {
                    strProductList = GetProductTE();
                    if (strProductList != "")
                    {
                        result = ConnectToProductEx(_StlbBauProductDocument.SelectNodes("//Product"));
                    }
                }
                else
                {
                    strProductList = GetProductBT();
                    if (strProductList != "")
                    {
                        result = ConnectToProductEx(_BauTeilProductDocument.SelectNodes("//Product"));
                    }
                }
            }
            else
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Returns 0 for an empty list; otherwise connects to the first Product element and returns
        /// 1.
        /// </summary>
        int ConnectToProductEx(XmlNodeList oProductList)
        {
            int result = 0;

            if (oProductList.Count == 0)
            {
                result = 0;
            }
            else
            {
                // When the list has several products, only the first is used.
                XmlElement oProduct = (XmlElement)oProductList.Item(0);

                _AktProductGUID = oProduct.GetAttribute("GUID");
                _AktInterfaceType = oProduct.GetAttribute("Type");

                _HTMLBrowserUI.Connect(_AktProductGUID);

                // Recorded after Connect returns, so an exception from Connect leaves the previous
                // state in place.
                _LastInterfaceType = _AktInterfaceType;

                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Clears _LastInterfaceType so the next ConnectToProduct call connects again;
        /// _AktProductGUID and _AktInterfaceType keep their values.
        /// </summary>
        private int Disconnect()
        {
            AcadPrompt("\r\nIch beende zunächst eine bestehende Verbindung zum STLB-Bau ...\r\n");

            _HTMLBrowserUI.Disconnect();

            _LastInterfaceType = "";

            return 0;
        }
		#endregion

		#region ProcessXML: Clear

		/// <summary>
		/// Requests removal of all positions; the result is the Status check of the response.
		/// </summary>
		private bool ProcessXMLClear()
        {
            string strRequest;
            string strRequestData;
            string strResponse;
            string strResponseData;

            strRequest = "<Request xmlns=\"http://www.dbd.de/ProcessXML\"><Clear/></Request>";
            strRequestData = null;

            if (ProcessXML(strRequest, strRequestData, out strResponse, out strResponseData))
            {
                _StlbBauResult = strResponseData;
            }

            return CheckResponse(strResponse);
        }
        #endregion

        #region Generische ProcessXML Funktion

        /// <summary>
        /// Returns true only when the browser UI reports Ok and a non-empty response came back;
        /// Cancel and Error both fall through to false, and the out values are whatever the
        /// framework returned.
        /// </summary>
        private bool ProcessXML(string aRequest, string aRequestData, out string aResponse, out string aResponseData)
        {
            aResponse = null;
            aResponseData = null;

            nsHTMLBrowserFramework.THTMLBrowserUIState retState;

            // IHTMLBrowserUI der Verbindung _HTMLBrowserUI wird verwendet
            retState = _HTMLBrowserUI.ProcessXML(aRequest,aRequestData, out aResponse, out aResponseData);

            if (retState == nsHTMLBrowserFramework.THTMLBrowserUIState.HTMLBrowserUIS_Ok)
            {
                if ((aResponse != null) && (aResponse != string.Empty))
                {
                    return true;
                }
            }
            else if (retState == nsHTMLBrowserFramework.THTMLBrowserUIState.HTMLBrowserUIS_Cancel)
            {
            }
            else if (retState == nsHTMLBrowserFramework.THTMLBrowserUIState.HTMLBrowserUIS_Error)
            {
            }

            return false;

        }

        /// <summary>
        /// Success means the response root has Status "0" and no UserAbort attribute; a UserAbort
        /// value of any content counts as failure regardless of Status.
        /// </summary>
        private bool CheckResponse(string Response)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Response); //ResponseDocument CoTypes.BSTR
            XmlElement docRoot = doc.DocumentElement;
            // GetAttribute yields an empty string for a missing attribute, so a response without
            // Status fails the check.
            string str = docRoot.GetAttribute("Status");
            string message = docRoot.GetAttribute("Message");
            string attribute = docRoot.GetAttribute("UserAbort");

            //--- Standard TE-Response-Format
            if ((attribute == null) || (attribute.Length == 0))
            {
                if (str == "0")
                {
                    return true;
                }
                return false;
            }

            return false;

        }

        /// <summary>
        /// Asks the product to export its current positions as GAEB version 3.1; the exported text
        /// becomes _StlbBauResult.
        /// </summary>
        private bool ProcessXMLGAEBOut()
        {
            string strRequest;
            string strRequestData;
            string strResponse;
            string strResponseData;

            strRequest = "<Request xmlns=\"http://www.dbd.de/ProcessXML\"><GAEBOut GAEBVersion=\"3.1\"/></Request>";
            strRequestData = null;


            if (ProcessXML(strRequest, strRequestData, out strResponse, out strResponseData))
            {
                _StlbBauResult = strResponseData;
            }

            return CheckResponse(strResponse);

        }


        /// <summary>
        /// Sends cData as the request data of a GAEBIn request so the product loads those positions
        /// before editing.
        /// </summary>
        private bool ProcessXMLGAEBIn(string cData)
        {
            string strRequest;
            string strRequestData;
            string strResponse;
            string strResponseData;

            strRequest = "<Request xmlns=\"http://www.dbd.de/ProcessXML\"><GAEBIn/></Request>";
            strRequestData = cData;


            if (ProcessXML(strRequest, strRequestData, out strResponse, out strResponseData))
            {
                _StlbBauResult = strResponseData;
            }

            return CheckResponse(strResponse);

        }

        /// <summary>
        /// Opens the product's edit dialog; for a "TE" product the request also sets the shown
        /// options and OneItemOnly, e.g. isSingle true gives OneItemOnly="Yes".
        /// </summary>
        private bool ProcessXMLEdit(bool isSingle)
        {
            string strRequest;
            string strRequestData;
            string strResponse;
            string strResponseData;

            string strSelectSingle = "No";
            if (isSingle)
                strSelectSingle = "Yes";

            if (_AktInterfaceType == "TE")
            {
                strRequest = "<Request xmlns=\"http://www.dbd.de/ProcessXML\"><Edit ShortTextEdit=\"Yes\" RefRepItems=\"Yes\" SumSubItems=\"Yes\" OneItemOnly=\"" + strSelectSingle + "\"></Edit></Request>";
            }
            else
            {
                strRequest = "<Request xmlns=\"http://www.dbd.de/ProcessXML\"><Edit/></Request>";
            }
            strRequestData = null;

            // Unlike the other request helpers, the response status is only checked after a
            // successful exchange; a cancelled or failed exchange returns false directly.
            if (ProcessXML(strRequest, strRequestData, out strResponse, out strResponseData))
            {
                _StlbBauResult = strResponseData;

                return CheckResponse(strResponse);
            }

            return false;

        }

        #endregion

    }
}
