/*
 * Answers licensing queries from a simulator host. It reads the machine's hardware id through a
 * WMI helper, asks a remote SOAP endpoint for the serial number or for a full authorization check,
 * and turns each answer into an XML reply for the caller. checkSim is the main path: it parses the
 * caller's request, builds the SOAP request and runs it through an XSLT template, sends it, then
 * reads the answer fields. It stores those fields in LocalCache and CloudServicesCache and builds
 * a reply shaped for either the launcher or the simulator. When the server cannot be reached,
 * readFromCache rebuilds a reply from the last stored check and its granted offline days. The
 * constructors load the endpoint, timeout and data directory that the server calls rely on, and
 * each call overwrites the shared Stopwatch and serialNumber fields; cambioFecha and
 * SetSystemTimeZone adjust the machine's date, time sync and time zone by running system tools.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;
using SMKCOM;

namespace BraveRio.Net
{ /// <summary>
  /// ///////////////////////////////////////////////
  /// /////////  Cerberus Service /////////////////
  /// /////////////////		NET		///////////////////////
  /// 
  /// Revisions:
  /// 
  /// 07/10/2016	-	Version Inicial
  /// </summary>
    public class Cerberus
    {
        /// <summary>
        /// Helpers are created with the instance; wmi holds the hardware data that every reply and
        /// cache write reads, and checkSim changes its hwid fields in place.
        /// </summary>
        private LOG log = new LOG();    //Logs
        public sfmConfig config = new sfmConfig();    //Configuration
        private WMI wmi = new WMI();    //WMI Helper
        /// <summary>
        /// Source tag passed with every log entry written by this class.
        /// </summary>
        private string logLoc = "BraveRio";

        /// <summary>
        /// Shared by getSerialNumber, checkSim and readFromCache; each overwrites it, so it holds
        /// whatever the latest call read from the cache or received from the server.
        /// </summary>
        private string serialNumber;
        private string endPoint;
        private string dataDir;
        private string operChar;
        private string xsltPath;
        /// <summary>
        /// Stays "0" here and is only used as part of the CRC input in checkSim.
        /// </summary>
        private string swActivated = "0";
        /// <summary>
        /// Fixed suffix appended to the CRC input before hashing; a stored CRC can only be matched
        /// by hashing the same fields with this same string.
        /// </summary>
        private const string pass = "CHANGE_ME";
        /// <summary>
        /// Read from the "timeout" setting and passed unchanged to every SOAP call.
        /// </summary>
        private int connTimeout;
        /// <summary>
        /// Reused by both server calls; Reset before Start makes each logged elapsed time cover
        /// only its own request.
        /// </summary>
        private Stopwatch stopW = new Stopwatch();
        
        /// <summary>
        /// Carga la configuración
        /// </summary>
        public void loadConfig()
        {

            //Se obtienen la configuración global del proceso
            this.endPoint = config.getConfig("endPoint");
            // The XSLT path below is built by appending a backslash and the file name to this
            // directory.
            this.dataDir = config.getConfig("dataDir");
            // Convert.ToInt32 throws a FormatException for non-numeric text and returns 0 for a
            // null setting; because this runs inside both constructors, a bad value makes
            // construction fail.
            this.connTimeout = Convert.ToInt32(config.getConfig("timeout")); 
            // Names the SOAP operation sent by checkSim and, upper-cased as CHECKSIMNET4_RESPONSE,
            // the root element of its error replies.
            this.operChar = "checkSimNET4";
            this.xsltPath = this.dataDir + "\\checkSimNET4.xsl";
        }

        /// <summary>
        /// Constructor con parámetros
        /// </summary>
        public Cerberus(string fakeHWID)
        {

            //Se carga la configuración del proceso
            loadConfig();

            //Se carga la clase WMI/Licencia
            wmi.Load();

            //Si se usa un HWID fake se carga un objeto WMI con el nuevo HWID implementado
            if (fakeHWID != "false")
            {
                // The string "false" means no override; any other value, even an empty one,
                // replaces the hwid loaded by wmi.Load(), and an empty override makes getHWID
                // report the id as not available.
                log.Info(logLoc,"Se quiere usar un HWID fake: " + fakeHWID);
                this.wmi.hwid = fakeHWID;
                log.Info(logLoc,"HWID Fake establecido");
            }

        }

        /// <summary>
        /// Constructor sin parámetros
        /// </summary>
        public Cerberus()
        {

            //Se carga la configuración del proceso
            loadConfig();

            //Se carga la clase WMI/Licencia
            wmi.Load();
        }

        /// <summary>
        /// Devuelve un objeto en formato XML con los datos del HWID actual del sistema
        /// </summary>
        /// <returns></returns>
        public String getHWID()
        {
            var response = "";

            try
            {
                log.Info(logLoc, "Comenzando proceso de getHWID");

                //Se obtiene el HWID actual del sistema
                int notAvailable;
                string hardwareID, hwidSFM = "";

                // notAvailable is 1 when the WMI hwid is empty and 0 otherwise; it is sent as "1"
                // or "0" even when a cached or UNKNOWN id is returned.
                if (this.wmi.hwid == "")
                {
                    notAvailable = 1;
                }
                else
                {
                    notAvailable = 0;
                }

                // When no server-issued id is known in memory, the one stored by an earlier
                // checkSim is tried; both "" and "false" count as absent, and a found value is
                // copied into wmi.hwidSFM so later calls on this instance skip the cache.
                if(wmi.hwidSFM == "UNKNOWN")
                {
                    LocalCache localC = new LocalCache();
                    hwidSFM = localC.selectElements("hwidSFM");

                    if(hwidSFM != "" && hwidSFM != "false")
                    {
                        wmi.hwidSFM = hwidSFM;
                        hardwareID = wmi.hwidSFM;
                    }
                    else
                    {
                        hardwareID = "UNKNOWN";
                    }
                }
                else
                {
                   // With hwidSFM already known, the reply carries wmi.hwid; after a successful
                   // checkSim the two are equal, since checkSim copies hwidSFM into hwid.
                   hardwareID = wmi.hwid;
                }

                log.Info(logLoc, "Construyendo respuesta de getHWID");


                response = SoapBuilder.buildHWID(hardwareID, notAvailable.ToString());

                log.Data(logLoc, "Respuesta: " + response);
                
            }
            catch(Exception ex)
            {
                log.Error(logLoc, "Error al dar respuesta de getHWID:" + ex.Message);
                // Any exception above yields this fixed reply with hwid UNKNOWN and return code
                // 100, so callers get XML rather than an exception.
                response = ("<?xml version=\"1.0\" encoding=\"utf-8\"?><GET_HWID_RESPONSE>" + 
                    "<HWID>UNKNOWN</HWID><RETURN_CODE>100</RETURN_CODE></GET_HWID_RESPONSE>");
            }

            return response;
        }

        /// <summary>
        /// Devuelve un objeto en formato XML con los datos del Monitor Serial Number
        /// </summary>
        /// <returns></returns>
        public String getSerialNumber()
        {
            var response = "";

            try
            {
                log.Info(logLoc, "Comenzando proceso de getSerialNumber");

                // The cached serial number is preferred; the server is asked only when the cache
                // returns "false", so an empty cached value is still returned with code 0.
                LocalCache localCache = new LocalCache();
                this.serialNumber = localCache.selectElements("serialNumber");
               
                log.Info(logLoc,"Obteniendo Serial Number de la base de datos local: " + serialNumber);

                if(this.serialNumber != "false")
                {
                    response = SoapBuilder.buildGetSerialNumberResponse(wmi.hwid, serialNumber, 0);
                }
                else
                {
                    // Without a hardware id there is nothing to ask the server about, so the reply
                    // carries empty values and code -1 and no request is sent.
                    if(wmi.hwid == "")
                    {
                        response = SoapBuilder.buildGetSerialNumberResponse("", "", -1);
                    }
                    else
                    {
                        var soapRequest = SoapBuilder.buildGetSerialNumber(wmi.hwid);

                        try
                        {
                            log.Info(logLoc, "Preparando para consultar con el servidor");

                            log.Info(logLoc, "Request para el servidor: " + soapRequest);

                            this.stopW.Reset();
                            this.stopW.Start();

                            // Blocking call bounded by connTimeout; it throws on connection or
                            // timeout failure, which the catch below turns into code 8.
                            var soapResponse = SOAP.performSOAPOperation(soapRequest, "getSerialNumber", this.endPoint, this.connTimeout);

                            this.stopW.Stop();

                            log.Info(logLoc, "Respuesta del servidor: " + soapResponse);

                            log.Info(logLoc, "Tiempo de respuesta del servidor: " + stopW.Elapsed);

                            // The serial number is the "return" element of the answer; it is kept
                            // in the serialNumber field but not written to the local cache by this
                            // method.
                            this.serialNumber = SMKCOM.XML.getElement(soapResponse, "return");

                            response = SoapBuilder.buildGetSerialNumberResponse(wmi.hwid, serialNumber, 0);
                        }
                        catch (Exception ex)
                        {
                            log.Error(logLoc, "Error al conectar con el servidor: " + ex.Message);

                            // A failed server step returns the current hwid with an empty serial
                            // and code 8.
                            if (!File.Exists(@"Data\Cerberus\localCache.db"))
                            {
                                response = SoapBuilder.buildGetSerialNumberResponse(wmi.hwid, "", 8);
                            }
                            else
                            {
                                response = SoapBuilder.buildGetSerialNumberResponse(wmi.hwid, "", 8);
                            }

                        }
                    }
                }

            }
            catch(Exception ex)
            {
                log.Error(logLoc, "Error al ejecutar getSerialNumber: " + ex.Message);
                // Outer fallback for failures outside the server step, such as a cache read error:
                // serial UNKNOWN, the current hwid and code 101.
                response = ("<?xml version=\"1.0\" encoding=\"utf-8\"?><GET_SERIAL_NUMBER_RESPONSE>" + 
                    "<SERIAL_NUMBER>UNKNOWN</SERIAL_NUMBER><HWID>" + wmi.hwid + "</HWID><RETURN_CODE>101</RETURN_CODE></GET_SERIAL_NUMBER_RESPONSE>");
            }

            // Logged once for every path, fallbacks included.
            log.Data(logLoc, "Respuesta: " + response);

            return response;
        }
        
        /// <summary>
        /// Handles one check request from the launcher or the simulator. A failed send is answered
        /// from readFromCache, while failures in parsing, caching or building the reply are only
        /// logged, so a failed build returns an empty string. Malformed request XML is not caught
        /// and reaches the caller.
        /// </summary>
        public string checkSim(string request)
        {
            //Response body
            var response = "";

            log.Info(logLoc, "Request recibido -> " + request);

            log.Info(logLoc, "HWID de la CPU: " + wmi.hwid);

            string date = string.Empty;
            string time = string.Empty;
            string checkSimSoapResponse = string.Empty;
            string craftedRequest = string.Empty;

            // True for launcher requests, false for simulator requests; it picks the request
            // overload, which answer fields are read and which reply is built.
            bool truck;

            //General Parameters
            var download = "false";
            // These defaults reach the cache and the reply for any field that is not read, either
            // because a parse step threw or because the field is read only in the launcher branch.
            var testMode = "";
            var swVersion = "";
            var version_id = "";
            var update = "false";
            var authorized = "false";
            var batch = "";
            var remoteCommandInterval = "";
            var batchInterval = "";

            //SVN Parameters
            var svn_sim_url = "";
            var svn_sim_revision = "";
            var svn_sim_username = "";
            var svn_sim_password = "";

            var svn_ext_url = "";
            var svn_ext_revision = "";
            var svn_ext_username = "";
            var svn_ext_password = "";

            //Simulator Parameters
            var rmtdsk = "false";
            var rmtdsk_mode = "passive";
            var dealerCode = "false";
            var guest_allowed = "false";
            var guest_name = "";
            var restart_when_ready = "false";
            var requires_user_authorization = "false";
            var force_installation = "false";
            var delete_conflicts = "false";
            var close = "false";
            var mute = "false";
            var software_types = "";
            var config_parameters = "";
            var agxlicense = "";
            var guest_formative_plan = "";

            //Se comprueba si es Truck o PC
            XmlDocument doc = new XmlDocument();
            // Loading the request makes malformed XML throw here, before any server call; the
            // parsed document is not read afterwards, since fields are taken from the raw string.
            doc.LoadXml(request);

            //Seleccionamos los elementos del XML
            string truckbranch = SMKCOM.XML.getElement(request, "BRANCH");

            //Se comprueba si es Truck o PC
            if (truckbranch == "false")
            {
                // A request with no BRANCH element comes from the simulator; any BRANCH value
                // marks the launcher, and that value is forwarded in the server request.
                truck = false;
                log.Info(logLoc,"CheckSim siendo ejecutado por SIMULADOR");
            }
            else
            {
                truck = true;
                log.Info(logLoc,"CheckSim siendo ejecutado por LAUNCHER");
            }

            // These three values go into the server request and, after the reply is built, into
            // CloudServicesCache.
            string softwareType = SMKCOM.XML.getElement(request, "SOFTWARE_TYPE");
            log.Info(logLoc, "-> SoftwareType: " + softwareType);
            string softwareVersion = SMKCOM.XML.getElement(request, "SOFTWARE_VERSION");
            log.Info(logLoc, "-> SoftwareVersion: " + softwareVersion);
            string softwareVersionInternal = SMKCOM.XML.getElement(request, "INTERNAL_VERSION");
            log.Info(logLoc, "-> InternalVersion: " + softwareVersionInternal);
            string downloadedVersion = "";

            // Launcher requests also carry the branch and the downloaded version, so they use the
            // longer buildCheckSim overload; both branches then apply the same XSLT template.
            if (truck)
            {
                //Se canvia la petición según la llamada sea desde el simulador
                //o del actualizador
                downloadedVersion = SMKCOM.XML.getChildElement(request, "DOWNLOADED_VERSION", "DOWNLOADED_ELEMENT", "L");
                // The downloaded version is read as child DOWNLOADED_ELEMENT entries of
                // DOWNLOADED_VERSION in mode "L".
                log.Info(logLoc, "-> DownloadedVersion: " + downloadedVersion);

                //Se construye el request
                craftedRequest = SoapBuilder.buildCheckSim(wmi,
                                    softwareVersion,
                                    softwareType,
                                    truckbranch,
                                    softwareVersionInternal,
                                    downloadedVersion);

                //Se carga la plantilla XSlt y se procesa con el XML creado
                if (!File.Exists(this.xsltPath))
                {
                    // A missing template returns code 31 at once, with no server call and no cache
                    // write; the message includes the path that was looked for.
                    response = "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + this.operChar.ToUpper() + "_RESPONSE><RETURN_CODE>31</RETURN_CODE>" +
                    "<RETURN_MESSAGE>No se encontró el archivo: " + xsltPath + "</RETURN_MESSAGE></" + this.operChar.ToUpper() + "_RESPONSE>";

                    return response;
                }

                // Applies the XSLT template to the crafted XML to produce the final SOAP body in
                // utf-8.
                craftedRequest = XML.buildSOAPMessage(craftedRequest, this.xsltPath, "utf-8");
            }
            else
            {
                DateTime dateTime = DateTime.Now;

                //Se construye el request
                craftedRequest = SoapBuilder.buildCheckSim(wmi,
                                    softwareVersion,
                                    softwareType,
                                    softwareVersionInternal);

                //Se carga la plantilla XSlt y se procesa con el XML creado
                if (!File.Exists(this.xsltPath))
                {
                    response = "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + this.operChar.ToUpper() + "_RESPONSE><RETURN_CODE>31</RETURN_CODE>" +
                    "<RETURN_MESSAGE>No se encontró el archivo: " + xsltPath + "</RETURN_MESSAGE></" + this.operChar.ToUpper() + "_RESPONSE>";

                    return response;
                }

                craftedRequest = XML.buildSOAPMessage(craftedRequest, this.xsltPath, "utf-8");
            }

            //Se imprime SOAP Request en log por DEBUG
            log.Info(logLoc, "SoapRequest: " + craftedRequest);

            try
            {  
                log.Info(logLoc, "Enviando petición al servidor...");

                this.stopW.Reset();
                this.stopW.Start();

                // The same endpoint and timeout as getSerialNumber, under the checkSimNET4
                // operation name.
                checkSimSoapResponse = SOAP.performSOAPOperation(craftedRequest,
                    this.operChar,
                    this.endPoint,
                    this.connTimeout);

                this.stopW.Stop();

                // Only the literal text AGX_LICENSE_PLACEHOLDER is replaced, and only in the
                // logged copy; the answer itself is passed on unchanged.
                log.Info(logLoc, "Respuesta del servidor: " + checkSimSoapResponse.Replace("AGX_LICENSE_PLACEHOLDER", "###AGXLicense###"));

                log.Info(logLoc, "Tiempo respuesta servidor: " + stopW.Elapsed);
                
            }
            catch (Exception ex)
            {
                log.Error(logLoc, "Error al intentar conectar con el servidor: " + ex.Message);
                log.Info(logLoc, "Comenzando proceso para respuesta en offline");
                // Any send failure, including a timeout, is answered from the last stored check;
                // no cache is written in that case.
                return this.readFromCache();
            }            

            // Starting at -1 means that, if the first parse step throws, the reply reports -1 and
            // authorized stays "false".
            int returnCode = -1;
            int grDays = 0;
            int authType2 = 0;
            int guestSessionTime = 0, guestFreePracticeState = 0, guestAlcoholTestState = 0;
            int sendTelemetryType2 = -1;

            try
            {
                // Convert.ToInt16 throws on non-numeric text, for example "false" for a missing
                // element, which abandons the rest of this block; every field read later keeps its
                // default.
                returnCode = Convert.ToInt16(SMKCOM.XML.getElement(checkSimSoapResponse, "return_code"));
                log.Info(logLoc, "ReturnCode: " + returnCode);
                swVersion = SMKCOM.XML.getElement(checkSimSoapResponse, "return_message");
                log.Info(logLoc, "ReturnMessage: " + swVersion);
                grDays = Convert.ToInt16(SMKCOM.XML.getElement(checkSimSoapResponse, "grantedDays"));
                log.Info(logLoc, "GrantedDays: " + grDays);

                // authType2 is still 0 here; it is set from authentication_type only in the
                // launcher branch below.
                log.Info(logLoc, "Authentication Type: " + authType2);

                serialNumber = SMKCOM.XML.getElement(checkSimSoapResponse, "serialNumber");
                log.Info(logLoc, "Serial Number: " + serialNumber);

                remoteCommandInterval = SMKCOM.XML.getElement(checkSimSoapResponse, "remoteCommandInterval");
                batchInterval = SMKCOM.XML.getElement(checkSimSoapResponse, "batchInterval");
                agxlicense = SMKCOM.XML.getElement(checkSimSoapResponse, "AGXLicense");

                // "false" marks a missing element; the interval then falls back to "10".
                if (remoteCommandInterval == "false")
                {
                    remoteCommandInterval = "10";
                }

                // Only return code 0 authorizes; any other code leaves authorized as "false".
                if (returnCode == 0)
                {
                    authorized = "true";
                }

                // The server-issued id replaces the local hwid for the rest of this instance, and
                // the SHA-256 hash is recomputed from it; the cache and reply below carry this new
                // value.
                wmi.hwidSFM = XML.getElement(checkSimSoapResponse, "hwidSFM");
                wmi.hwid = wmi.hwidSFM;

                wmi.hwidHASH = SMKCOM.UTIL.sha256(this.wmi.hwid);

                guest_allowed = XML.getElement(checkSimSoapResponse, "guest_allowed");
                guest_name = XML.getElement(checkSimSoapResponse, "guest_name");
                // Guest values are read with getInteger and narrowed to Int16; a value outside the
                // Int16 range throws and ends the block.
                guestSessionTime = Convert.ToInt16(XML.getInteger(checkSimSoapResponse, "guest_session_time"));
                guestFreePracticeState = Convert.ToInt16(XML.getInteger(checkSimSoapResponse, "guest_free_practice_state"));
                guestAlcoholTestState = Convert.ToInt16(XML.getInteger(checkSimSoapResponse, "guest_alcohol_test_state"));
                rmtdsk = XML.getElement(checkSimSoapResponse, "rmtdsk");
                rmtdsk_mode = XML.getElement(checkSimSoapResponse, "rmtdsk_mode");
                dealerCode = XML.getElement(checkSimSoapResponse, "dealerCode");
                // A non-numeric sendTelemetryType throws here, so the launcher fields, date and
                // time below are skipped.
                sendTelemetryType2 = Convert.ToInt16(XML.getElement(checkSimSoapResponse, "sendTelemetryType"));

                // Launcher-only fields: the download, update, close and mute flags, install
                // options, the SVN repository data, software types and config parameters;
                // simulator requests therefore cache and send these as their defaults.
                if (truck)
                {

                    download = SMKCOM.XML.getElement(checkSimSoapResponse, "download");

                    log.Info(logLoc, "Download: " + download);

                    update = SMKCOM.XML.getElement(checkSimSoapResponse, "update");

                    log.Info(logLoc, "Update: " + update);

                    close = XML.getElement(checkSimSoapResponse, "close");

                    log.Info(logLoc, "Close: " + close);

                    mute = XML.getElement(checkSimSoapResponse, "mute");

                    log.Info(logLoc, "Mute: " + mute);

                    requires_user_authorization = XML.getElement(checkSimSoapResponse, "requires_user_authorization");

                    log.Info(logLoc, "Requires User Auth: " + requires_user_authorization);

                    restart_when_ready = XML.getElement(checkSimSoapResponse, "restart_when_ready");

                    log.Info(logLoc, "Restart When Ready: " + restart_when_ready);

                    delete_conflicts = XML.getElement(checkSimSoapResponse, "delete_conflicts");

                    log.Info(logLoc, "Delete Conflicts: " + delete_conflicts);

                    force_installation = XML.getElement(checkSimSoapResponse, "force_installation");

                    log.Info(logLoc, "Force Installation: " + force_installation);

                    // A non-numeric authentication_type throws and skips the remaining launcher
                    // fields.
                    authType2 = Convert.ToInt16(XML.getElement(checkSimSoapResponse, "authentication_type"));

                    version_id = XML.getElement(checkSimSoapResponse, "required_version_id");

                    log.Info(logLoc, "Required Verision ID: " + version_id);

                    testMode = XML.getElement(checkSimSoapResponse, "testMode");

                    batch = XML.getElement(checkSimSoapResponse, "batch");

                    log.Info(logLoc, "Batch: " + batch);

                    //Se procesan los datos para SVN
                    svn_sim_url = XML.getElement(checkSimSoapResponse, "svn_sim_url");

                    log.Info(logLoc, "SVN URL: " + svn_sim_url);

                    // Revisions are read with getInteger but kept as strings, which is how the
                    // reply builder takes them.
                    svn_sim_revision = XML.getInteger(checkSimSoapResponse, "svn_sim_revision");

                    log.Info(logLoc, "SVN Rev: " + svn_sim_revision);

                    svn_sim_username = XML.getElement(checkSimSoapResponse, "svn_sim_username");
                    svn_sim_password = XML.getElement(checkSimSoapResponse, "svn_sim_password");

                    svn_ext_url = XML.getElement(checkSimSoapResponse, "svn_ext_url");
                    svn_ext_revision = XML.getInteger(checkSimSoapResponse, "svn_ext_revision");
                    svn_ext_username = XML.getElement(checkSimSoapResponse, "svn_ext_username");
                    svn_ext_password = XML.getElement(checkSimSoapResponse, "svn_ext_password");

                    // software_types is read with an empty child name and config_parameters as
                    // "parameter" children, both in mode "S"; readFromCache later unescapes these
                    // cached fragments.
                    software_types = XML.getChildElement(checkSimSoapResponse, "software_types", "", "S");
                    config_parameters = XML.getChildElement(checkSimSoapResponse, "config_parameters", "parameter", "S");

                    //Se determina la FinalBatch
                    if(softwareType == "1")
                    {
                        //Es Truck

                        //Se copia el archivo de Truck a final batch
                        try
                        {
                            // softwareType "1" selects FinalBatchTruck.bat and any other value
                            // FinalBatchPI.bat; the chosen file overwrites
                            // Application\FinalBatch.bat under the current working directory, so
                            // the result depends on where the process started, and a copy failure
                            // is only logged.
                            File.Copy(Directory.GetCurrentDirectory() + "\\Application\\FinalBatchTruck.bat", 
                                Directory.GetCurrentDirectory() + "\\Application\\FinalBatch.bat", 
                                true);
                        }
                        catch (Exception e)
                        {
                            log.Error(logLoc,"Error al copiar el archivo FinalBatch del camión: " + e.Message);
                        }

                    }
                    else
                    {
                        //Es ActivePilot

                        //Se copia el archivo FinalBatchPI a FinalBatch
                        try
                        {
                            File.Copy(Directory.GetCurrentDirectory() + "\\Application\\FinalBatchPI.bat",
                                Directory.GetCurrentDirectory() + "\\Application\\FinalBatch.bat",
                                true);
                        }
                        catch (Exception e)
                        {
                            log.Error(logLoc,"Error al copiar el archivo FinalBatch generico: " + e.Message);
                        }
          
                    }
                }

                //Se capturan la fecha y hora de respuesta del servidor
                date = XML.getElement(checkSimSoapResponse, "date");
                time = XML.getElement(checkSimSoapResponse, "time");

            }
            catch (Exception ex)
            {
                // A parse failure is logged only; the method still caches whatever was read so far
                // and builds a reply from it.
                log.Error(logLoc, "Se ha producido un error al parsear el XML: " + ex.Message);
            }

            try
            {
                log.Info(logLoc, "Comenzando proceso de actualización de licencia local");

                //Data XML file
                LocalCache localCache = new LocalCache();

                // Local time in a fixed format; readFromCache parses it back with
                // Convert.ToDateTime to count days offline, and the same string is part of the CRC
                // input.
                string lastUpdate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                //Creamos un CRC con la licencia, para que el SIM sepa que la licencia le ha llegado al SFM correctamente
                string crcString = wmi.hwid + lastUpdate + swActivated + pass;

                //Escribimos los datos en el XML de datos locales
                localCache.insertElement("hwid", wmi.hwid);
                // Together with the CRC, the cache records the hardware details, the server answer
                // and a SHA-256 of hwid + lastCheck + swActivated + pass; hwidNew and hwidSFM hold
                // the same server id, which getHWID reads back.
                localCache.insertElement("simip", wmi.cpuIP);
                localCache.insertElement("video", wmi.GFX);
                localCache.insertElement("cpu", wmi.CPU);
                localCache.insertElement("disk", wmi.SSD);
                localCache.insertElement("biosSN", wmi.BiosSN);
                localCache.insertElement("osSN", wmi.OSSN);
                localCache.insertElement("fabCPU", wmi.CPU_Manufacturer);
                localCache.insertElement("modelCPU", wmi.CPU_Model);
                localCache.insertElement("userRegOS", wmi.OSUser);
                localCache.insertElement("versionOS", wmi.OSVersion);
                localCache.insertElement("ultDateOS", wmi.OSBootTime);
                localCache.insertElement("hwidNew", wmi.hwidSFM);
                localCache.insertElement("hwidSFM", wmi.hwidSFM);
                localCache.insertElement("serialNumber", serialNumber);
                localCache.insertElement("update", update.ToString());
                localCache.insertElement("lastCheck", lastUpdate);
                localCache.insertElement("CRC", SMKCOM.UTIL.sha256(crcString));
                // grantedDays and authentication_type are what readFromCache uses to allow or
                // refuse offline runs.
                localCache.insertElement("grantedDays", grDays.ToString());
                localCache.insertElement("authentication_type", authType2.ToString());
                localCache.insertElement("remoteCommandInterval", remoteCommandInterval);
                localCache.insertElement("batch", batch);
                localCache.insertElement("software_types", software_types);
                localCache.insertElement("config_parameters", config_parameters);
                localCache.insertElement("guest_allowed", guest_allowed.ToString());
                localCache.insertElement("guest_name", guest_name.ToString());
                localCache.insertElement("guest_session_time", guestSessionTime.ToString());
                localCache.insertElement("guest_free_practice_state", guestFreePracticeState.ToString());
                localCache.insertElement("guest_alcohol_test_state", guestAlcoholTestState.ToString());
                localCache.insertElement("guest_formative_plan", guest_formative_plan);
                localCache.insertElement("rmtdsk", rmtdsk);
                localCache.insertElement("rmtdsk_mode", rmtdsk_mode);
                localCache.insertElement("dealerCode", dealerCode);
                localCache.insertElement("batchInterval", batchInterval);
                localCache.insertElement("AGXLicense", agxlicense);
                localCache.insertElement("sendTelemetryType", sendTelemetryType2.ToString());

                
                //Y se guardan
                localCache.save();
                // Values are only persisted by save(); an exception before it leaves the stored
                // file as it was.
                log.Info(logLoc,"Archivo de licencia local actualizado correctamente");
            }
            catch (Exception ex)
            {
                // A cache failure is logged only; the reply is still built, but an offline check
                // will then see the previous stored values.
                log.Error(logLoc, "Error al actualizar el archivo de licencia local: " + ex.Message);
            }


            try
            {
                // The launcher gets the long overload with SVN data and action flags; the
                // simulator reply takes the AGX license instead.
                if (truck)
                {
                    log.Info(logLoc,"Construyendo respuesta para actualizador...");

                    response = SoapBuilder.buildCheckSimResponse(authorized,
                                    update,
                                    svn_sim_url,
                                    svn_sim_revision,
                                    svn_sim_username,
                                    svn_sim_password,
                                    svn_ext_url,
                                    svn_ext_revision,
                                    svn_ext_username,
                                    svn_ext_password,
                                    serialNumber,
                                    wmi.hwid,
                                    testMode,
                                    batch,
                                    authType2,
                                    returnCode,
                                    swVersion,
                                    softwareVersionInternal,
                                    wmi.cpuIP,
                                    software_types,
                                    config_parameters,
                                    download,
                                    close,
                                    mute,
                                    requires_user_authorization,
                                    delete_conflicts,
                                    restart_when_ready,
                                    force_installation,
                                    version_id);   
                }
                else
                {
                    log.Info(logLoc,"Constuyendo respuesta para simulador...");

                    response = SoapBuilder.buildCheckSimResponse(authorized,
                                    update,
                                    serialNumber,
                                    wmi.hwid,
                                    testMode,
                                    batch,
                                    authType2,
                                    returnCode,
                                    swVersion,
                                    softwareVersionInternal,
                                    wmi.cpuIP,
                                    software_types,
                                    config_parameters,
                                    agxlicense);
                }

                //Newer Cloud Services related values will be stored on cache in order to use them when offline
                CloudServicesCache cloudServicesCache = new CloudServicesCache();

                // Written only after the reply is built, so a failure in building skips this save.
                cloudServicesCache.insertElement("softwareType", softwareType);
                cloudServicesCache.insertElement("softwareVersion", softwareVersion);
                cloudServicesCache.insertElement("softwareVersionInternal", softwareVersionInternal);
                cloudServicesCache.insertElement("batchInterval", batchInterval);
                cloudServicesCache.insertElement("sendTelemetryType", sendTelemetryType2.ToString());

                cloudServicesCache.save();

                // The same masking as the server log applies, to the logged copy only.
                log.Data(logLoc,"Respuesta: " + response.Replace("AGX_LICENSE_PLACEHOLDER", "###AGXLicense###"));

            }
            catch (Exception ex)
            {
                // On a build failure the method returns the empty string it started with.
                log.Error(logLoc, "Error al construir la respuesta:" + ex.Message);
            }

            return response;

        }

        //Se comprueban los datos almacenados en la caché local en caso de fallo en la conexión
        public string readFromCache()
        {
            // Builds an offline reply from LocalCache: with no stored lastCheck it returns code 18
            // and not authorized, otherwise it compares days since the last check with
            // grantedDays.
            int tmpDaysGr, authType;

            string finalData = string.Empty;
            string lastUpdate = string.Empty;
            string softwareTypes = "";
            string configParameters = "";
            string batch = "";
            string dealerCode = "";
            string agxlicense = "";

            // This local wmi hides the field, so every reply below uses this new instance's hwid
            // and cpuIP rather than those the constructor loaded.
            WMI wmi = new WMI();

            try
            {
                log.Info(logLoc, "Abriendo archivo de licencia local...");

                LocalCache localCache = new LocalCache();

                //Data to be used
                DateTime myDateTime = DateTime.Now;

                lastUpdate = localCache.selectElements("lastCheck");
                log.Info(logLoc,"Last Check: " + lastUpdate);
                agxlicense = localCache.selectElements("AGXLicense");
                // Truncate keeps only the first 10 characters in the log.
                log.Info(logLoc,"AGXLicense cache: " + agxlicense.Truncate(10));
                softwareTypes = localCache.selectElements("software_types");
                // Only &lt; and &gt; are turned back into angle brackets so the reply receives the
                // fragments as markup; other entities such as &amp; stay as they are.
                softwareTypes = softwareTypes.Replace("&lt;","<");
                softwareTypes = softwareTypes.Replace("&gt;",">");
                configParameters = localCache.selectElements("config_parameters");
                configParameters = configParameters.Replace("&lt;","<");
                configParameters = configParameters.Replace("&gt;",">");

                // "false" means no check was ever stored, so the reply is unauthorized with code
                // 18 and empty serial and batch.
                if (lastUpdate == "false")
                {
                    finalData = SoapBuilder.buildCheckSimResponse(
                        "false",
                        "false",
                        "",
                        wmi.hwid,
                        "false",
                        "",
                        0,
                        18,
                        "No existe licencia instalada ni conexión a internet",
                        "",
                        wmi.cpuIP,
                        softwareTypes,
                        configParameters,
                        agxlicense);

                    log.Info(logLoc,"No existe licencia, es necesaria conexión a Internet");

                }
                else
                {
                    //Creo un objeto DateTime a partir de la cadena fetch
                    DateTime dDate = Convert.ToDateTime(lastUpdate);

                    // Example: a stored lastCheck 2 days and 6 hours ago gives TotalDays 2.25;
                    // with grantedDays 3 that is within limit and authorizes with code 0, while
                    // 3.5 days would exceed it and return code 8.
                    TimeSpan tSpan = myDateTime.Subtract(dDate);

                    log.Info(logLoc,"Días sin validar licencia: " + tSpan);

                    //Recojo los datos de la licencia previa
                    tmpDaysGr = Convert.ToInt16(localCache.selectElements("grantedDays"));
                    // A non-numeric grantedDays or authentication_type throws and ends in the
                    // empty reply below.
                    log.Info(logLoc,"Días permitidos en offline: " + tmpDaysGr);

                    batch = Convert.ToString(localCache.selectElements("batch"));
                    // Offline replies always send dealerCode as "false" instead of reading it from
                    // the cache.
                    dealerCode = "false";
                    serialNumber = localCache.selectElements("serialNumber");
                    log.Info(logLoc,"Serial Number: " + serialNumber);
                    authType = Convert.ToInt16(localCache.selectElements("authentication_type"));

                    //Si la diferencia entre los dias que caja SFM puede permanecer en offline y la diferencia de tiempo es inferior
                    if (tSpan.TotalDays > tmpDaysGr)
                    {
                        // Expired: authorized "false", code 8, with dealerCode in the last
                        // position, so the cached AGX license is not sent.
                        finalData = SoapBuilder.buildCheckSimResponse(
                        "false",
                        "false",
                        serialNumber,
                        wmi.hwid,
                        "false",
                        batch,
                        authType,
                        8,
                        "Licencia del simulador expirada",
                        "",
                        wmi.cpuIP,
                        softwareTypes,
                        configParameters,
                        dealerCode);

                        log.Info(logLoc,"Ejecución no autorizada! La licencia ha expirado");

                    }
                    else
                    {
                        // Within the limit the reply authorizes with code 0, using a 15-argument
                        // overload that also carries the cached AGX license.
                        finalData = SoapBuilder.buildCheckSimResponse("true",
                            "false",
                            serialNumber,
                            wmi.hwid,
                            "false",
                            batch,
                            authType,
                            0,
                            "Simulador Autorizado en modo Offline",
                            "",
                            wmi.cpuIP,
                            softwareTypes,
                            configParameters,
                            dealerCode,
                            agxlicense);

                    }
                }

            }
            catch(Exception ex)
            {
               // On any error, for example an unparsable lastCheck, finalData stays empty and the
               // empty string is returned.
               log.Error(logLoc, "Error al obtener respuesta desde licencia local: " + ex.Message);
            }

            //Se devuelve la respuesta final
            return finalData;
        }

        /// <summary>
        /// Sets the system date from the server's date string, then reconfigures and resyncs
        /// Windows Time with w32tm, then sets the time zone. Each tool runs hidden, and the method
        /// waits for it to exit. Each step catches its own errors, so a failing step is logged and
        /// the next still runs; changing the system time needs a process with the matching rights.
        /// </summary>
        public void cambioFecha(string fechaSFM, string horaSFM)
        {
            log.Info(logLoc,"Comenzado proceso de hora local del simulador");

            try
            {
                char[] delimiterChars = { '-', ':' };

                // fechaSFM is split on '-' and ':' into year, month and day parts; fewer than
                // three parts makes the indexing below throw, and that is caught and logged.
                string[] fecha = fechaSFM.Split(delimiterChars);
                string[] hora = horaSFM.Split(delimiterChars);


                try
                {
                    // Example: parts year, "3" and "7" give "07-03-" followed by the year padded
                    // to four digits; how cmd's date command reads this day-month-year order
                    // depends on the machine's regional settings.
                    string fecha_update = Convert.ToInt32(fecha[2]).ToString("00") + "-" + Convert.ToInt32(fecha[1]).ToString("00") + "-" + Convert.ToInt32(fecha[0]).ToString("0000");
                    string command_text = "/C date " + fecha_update;

                    log.Info(logLoc,"command_text: \n" + command_text);

                    log.Info(logLoc,"Comienza proceso 1 cmd.exe " + command_text);

                    Process process = new Process();
                    ProcessStartInfo procInfo = new ProcessStartInfo();
                    procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    procInfo.RedirectStandardOutput = true;
                    procInfo.RedirectStandardError = true;
                    procInfo.UseShellExecute = false;
                    procInfo.CreateNoWindow = true;
                    procInfo.FileName = "cmd.exe";
                    procInfo.Arguments = command_text;
                    process.StartInfo = procInfo;
                    // The output streams are redirected but not read for this command; only
                    // completion is awaited.
                    process.Start();
                    process.WaitForExit();
                    process.Close();

                    log.Info(logLoc,"Cierro proceso 1 cmd.exe " + command_text);
                }
                catch(Exception ex) {
                    log.Info(logLoc,"Error CMD Cambiar Fecha:\n" + ex.Message + "\n===============================================\n" + ex.StackTrace);
                }

                try
                {
                    // Configures the Windows Time service with one manual peer, marks this machine
                    // as a reliable source, and /update applies the new settings.
                    log.Info(logLoc,"Comienza proceso 3 w32tm.exe /config /manualpeerlist:hora.roa.es,0x1 /syncfromflags:MANUAL /reliable:yes /update");

                    Process process = new Process();
                    ProcessStartInfo procInfo = new ProcessStartInfo();
                    procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    procInfo.RedirectStandardOutput = true;
                    procInfo.RedirectStandardError = true;
                    procInfo.UseShellExecute = false;
                    procInfo.CreateNoWindow = true;
                    procInfo.FileName = "w32tm.exe";
                    procInfo.Arguments = "/config /manualpeerlist:hora.roa.es,0x1 /syncfromflags:MANUAL /reliable:yes /update";
                    process.StartInfo = procInfo;
                    process.Start();
                    process.WaitForExit();
                    // Only the first line of each stream is read, after the process has exited,
                    // and it is logged as the tool's answer.
                    string result = process.StandardOutput.ReadLine();
                    string error = process.StandardError.ReadLine();
                    log.Info(logLoc,"Respuesta servicio w32tm >> " + result);
                    log.Info(logLoc,"Respuesta error servicio w32tm >> " + error);
                    process.Close();

                    log.Info(logLoc,"Cierro proceso 3 w32tm.exe /config /manualpeerlist:hora.roa.es,0x1 /syncfromflags:MANUAL /reliable:yes /update");

                    // /resync /rediscover makes the time service look up its sources again and
                    // sync at once, using the configuration set just before.
                    log.Info(logLoc,"Comienza proceso 4 w32tm.exe /resync /rediscover");

                    Process process2 = new Process();
                    ProcessStartInfo procInfo2 = new ProcessStartInfo();
                    procInfo2.WindowStyle = ProcessWindowStyle.Hidden;
                    procInfo2.RedirectStandardOutput = true;
                    procInfo2.RedirectStandardError = true;
                    procInfo2.UseShellExecute = false;
                    procInfo2.CreateNoWindow = true;
                    procInfo2.FileName = "w32tm.exe";
                    procInfo2.Arguments = "/resync /rediscover";
                    process2.StartInfo = procInfo2;
                    process2.Start();
                    process2.WaitForExit();
                    result = process2.StandardOutput.ReadLine();
                    error = process2.StandardError.ReadLine();
                    log.Info(logLoc,"Respuesta 2 servicio w32tm >> " + result);
                    log.Info(logLoc,"Respuesta 2 error servicio w32tm >> " + error);
                    process2.Close();

                    log.Info(logLoc,"Cierro proceso 4 w32tm.exe /resync /rediscover");
                }
                catch (Exception ex)
                {
                    log.Info(logLoc,"Error w32tm Actualizar Hora:\n" + ex.Message + "\n===============================================\n" + ex.StackTrace);
                }

                // Runs even if both steps above failed, since their exceptions are caught inside
                // them.
                this.SetSystemTimeZone("Romance Standard Time");

                log.Info(logLoc,"Finalizado proceso de hora local del simulador");
            }
            catch(Exception ex)
            {
                log.Error(logLoc, "Error al cambiar la hora local del simulador :" + ex.Message);
            }
        }

        /// <summary>
        /// Runs tzutil /s with the given Windows time zone id and waits for it; ClearCachedData
        /// makes TimeZoneInfo.Local in this process reflect the new zone. Process.Start returns
        /// null when no new process is started, and then both steps are skipped.
        /// </summary>
        public void SetSystemTimeZone(string timeZoneId)
        {
            var tzutil = Process.Start(new ProcessStartInfo
            {
                FileName = "tzutil.exe",
                Arguments = $"/s \"{timeZoneId}\"",
                UseShellExecute = false,
                CreateNoWindow = true,
            });
            if(tzutil != null)
            {
                tzutil.WaitForExit();
                TimeZoneInfo.ClearCachedData();
            }

        }
    }

    /// <summary>
    /// Holds the Truncate extension used to shorten values for logging.
    /// </summary>
    public static class StringExt
    {
        public static string Truncate(this string value, int maxLength)
        {
            // Null and empty strings come back unchanged; "abcdefghijkl" with maxLength 10 gives
            // "abcdefghij", strings of 10 characters or fewer are returned as is, and a negative
            // maxLength makes Substring throw for any non-empty input.
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
