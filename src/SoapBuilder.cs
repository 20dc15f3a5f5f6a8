using SMKCOM;
using System.Collections.Generic;

namespace BraveRio.Net {
    /// <summary>
    /// Build XML messages requested
    /// </summary>
    public class SoapBuilder {
        /// <summary>
        /// Every builder is static and the class keeps no fields, so an instance carries no state.
        /// </summary>
        public SoapBuilder() { }

        /// <summary>
        /// Builds the register sim message
        /// </summary>
        /// <param name="snumber">The serial number.</param>
        /// <param name="swType">Type of the sw.</param>
        /// <param name="timeout">The Web service timeout in milliseconds.</param>
        /// <param name="username">The username of the person who is installing SIM.</param>
        /// <param name="password">The password of the person who is installing SIM.</param>
        /// <param name="wmi">The wmi class with the complete system information.</param>
        /// <param name="perifericos">The list of system peripherals.</param>
        /// <returns></returns>
        public static string buildRegisterSim(string snumber, int swType, int timeout, string username, string password, SMKCOM.WMI wmi, List<string> perifericos) {
            // Each value is pasted into the markup exactly as given, so its text becomes element
            // content with no conversion. Both wmi and perifericos must be non-null, since their
            // members are read here. The arrayType count comes from perifericos.Count and must
            // equal the number of item elements appended below. For example, three peripherals
            // give "xsd:string[3]" followed by three item elements.
            string soap = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<SOAP-ENV:Envelope SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"><SOAP-ENV:Body><ns1667:registerSim xmlns:ns1667=\"http://tempuri.org\"><__numeric_0><hwid xsi:type=\"xsd:string\">" + wmi.hwid + "</hwid><hashHwid xsi:type=\"xsd:string\">" + wmi.hwidHASH + "</hashHwid><grafica xsi:type=\"xsd:string\">" + wmi.GFX + "</grafica><hashGrafica xsi:type=\"xsd:string\">" + wmi.GFXHASH + "</hashGrafica><cpu xsi:type=\"xsd:string\">" + wmi.CPU + "</cpu><hashCpu xsi:type=\"xsd:string\">" + wmi.CPUHASH + "</hashCpu><discoDuro xsi:type=\"xsd:string\">" + wmi.SSD + "</discoDuro><hashDiscoDuro xsi:type=\"xsd:string\">" + wmi.SSDHASH + "</hashDiscoDuro><serialNumber xsi:type=\"xsd:string\">" + snumber + "</serialNumber><usuario xsi:type=\"xsd:string\">" + username + "</usuario><password xsi:type=\"xsd:string\">" + password + "</password><swType xsi:type=\"xsd:string\">" + swType + "</swType><perifericos xsi:type=\"SOAP-ENC:Array\" SOAP-ENC:arrayType=\"xsd:string[" + perifericos.Count.ToString() + "]\">";
            // Items are written in list order. An empty list yields "xsd:string[0]" and no item
            // elements, and the array element is still opened and closed.
            foreach (string p in perifericos) {
                soap += ("<item xsi:type=\"xsd:string\">" + p + "</item>");
            }
            // These closing tags must mirror, in reverse order, the elements opened in the first
            // string. Those are perifericos, __numeric_0, registerSim, Body and Envelope.
            soap += ("</perifericos></__numeric_0></ns1667:registerSim></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            return soap;
        }

        /// <summary>
        /// Builds the check sim message.
        /// </summary>
        /// <param name="wmi">The wmi with the complete machine information.</param>
        /// <param name="swVersion">The software version.</param>
        /// <param name="swType">Type of the software.</param>
        /// <param name="internalVersion">The internal version.</param>
        /// <returns></returns>
        public static string buildCheckSim(SMKCOM.WMI wmi, string swVersion, string swType, string internalVersion) {
            // This builds a flat document under checkSimNET4 rather than a SOAP envelope. Each
            // machine value is followed by its companion hash element, in a fixed order. A null
            // field or argument becomes an empty element, because string concatenation treats null
            // as empty.
            string soapRequest = "<?xml version=\"1.0\" encoding=\"utf-8\"?><checkSimNET4>" +
            "<hwid>" + wmi.hwid + "</hwid>" +
            "<hashHwid>" + wmi.hwidHASH + "</hashHwid>" +
            "<grafica>" + wmi.GFX + "</grafica>" +
            "<hashGrafica>" + wmi.GFXHASH + "</hashGrafica>" +
            "<cpu>" + wmi.CPU + "</cpu>" +
            "<hashCpu>" + wmi.CPUHASH + "</hashCpu>" +
            "<discoDuro>" + wmi.SSD + "</discoDuro>" +
            "<hashDiscoDuro>" + wmi.SSDHASH + "</hashDiscoDuro>" +
            "<biosSN>" + wmi.BiosSN + "</biosSN>" +
            "<hashBiosSN>" + wmi.BiosSNHASH + "</hashBiosSN>" +
            "<osSN>" + wmi.OSSN + "</osSN>" +
            "<hashOSSN>" + wmi.OSSNHASH + "</hashOSSN>" +
            "<fabCPU>" + wmi.CPU_Manufacturer + "</fabCPU>" +
            "<hashFabCPU>" + wmi.CPU_ManufacturerHASH + "</hashFabCPU>" +
            "<modelCPU>" + wmi.CPU_Model + "</modelCPU>" +
            "<hashModelCPU>" + wmi.CPU_ModelHASH + "</hashModelCPU>" +
            "<userRegOS>" + wmi.OSUser + "</userRegOS>" +
            "<hashUserRegOS>" + wmi.OSSNHASH + "</hashUserRegOS>" +
            "<versionOS>" + wmi.OSVersion + "</versionOS>" +
            "<hashVersionOS>" + wmi.OSVersionHASH + "</hashVersionOS>" +
            "<ultDateOS>" + wmi.OSBootTime + "</ultDateOS>" +
            "<hashUltDateOS>" + wmi.OSBootTimeHASH + "</hashUltDateOS>" +
            "<hwidNew>" + wmi.hwidSFM + "</hwidNew>" +
            "<hashHWIDNew>" + wmi.hwidSFMHASH + "</hashHWIDNew>" +
            "<softwareType>" + swType + "</softwareType>" +
            "<swVersion>" + swVersion + "</swVersion>" +
            "<internalVersion>" + internalVersion + "</internalVersion></checkSimNET4>";

            return soapRequest;
        }

        /// <summary>
        /// Builds the check sim message.
        /// </summary>
        /// <param name="wmi">The wmi with the complete machine information.</param>
        /// <param name="swVersion">The software version.</param>
        /// <param name="swType">Type of the software.</param>
        /// <param name="branch">The branch.</param>
        /// <param name="internalVersion">The internal version.</param>
        /// <param name="downloadedVersion">The downloaded version.</param>
        /// <returns></returns>
        public static string buildCheckSim(SMKCOM.WMI wmi, string swVersion, string swType, string branch, string internalVersion, string downloadedVersion) {
            // This is the same document as the four-argument overload, with branch and
            // downloaded_version appended after internalVersion. Both overloads must be kept in
            // step if a shared element changes.
            string soapRequest = "<?xml version=\"1.0\" encoding=\"utf-8\"?><checkSimNET4>" +
            "<hwid>" + wmi.hwid + "</hwid>" +
            "<hashHwid>" + wmi.hwidHASH + "</hashHwid>" +
            "<grafica>" + wmi.GFX + "</grafica>" +
            "<hashGrafica>" + wmi.GFXHASH + "</hashGrafica>" +
            "<cpu>" + wmi.CPU + "</cpu>" +
            "<hashCpu>" + wmi.CPUHASH + "</hashCpu>" +
            "<discoDuro>" + wmi.SSD + "</discoDuro>" +
            "<hashDiscoDuro>" + wmi.SSDHASH + "</hashDiscoDuro>" +
            "<biosSN>" + wmi.BiosSN + "</biosSN>" +
            "<hashBiosSN>" + wmi.BiosSNHASH + "</hashBiosSN>" +
            "<osSN>" + wmi.OSSN + "</osSN>" +
            "<hashOSSN>" + wmi.OSSNHASH + "</hashOSSN>" +
            "<fabCPU>" + wmi.CPU_Manufacturer + "</fabCPU>" +
            "<hashFabCPU>" + wmi.CPU_ManufacturerHASH + "</hashFabCPU>" +
            "<modelCPU>" + wmi.CPU_Model + "</modelCPU>" +
            "<hashModelCPU>" + wmi.CPU_ModelHASH + "</hashModelCPU>" +
            "<userRegOS>" + wmi.OSUser + "</userRegOS>" +
            "<hashUserRegOS>" + wmi.OSSNHASH + "</hashUserRegOS>" +
            "<versionOS>" + wmi.OSVersion + "</versionOS>" +
            "<hashVersionOS>" + wmi.OSVersionHASH + "</hashVersionOS>" +
            "<ultDateOS>" + wmi.OSBootTime + "</ultDateOS>" +
            "<hashUltDateOS>" + wmi.OSBootTimeHASH + "</hashUltDateOS>" +
            "<hwidNew>" + wmi.hwidSFM + "</hwidNew>" +
            "<hashHWIDNew>" + wmi.hwidSFMHASH + "</hashHWIDNew>" +
            "<softwareType>" + swType + "</softwareType>" +
            "<swVersion>" + swVersion + "</swVersion>" +
            "<internalVersion>" + internalVersion + "</internalVersion>" +
            "<branch>" + branch + "</branch>" +
            "<downloaded_version>" + downloadedVersion + "</downloaded_version></checkSimNET4>";

            return soapRequest;
        }

        /// <summary>
        /// Builds the check sim message response without the downloaded version property.
        /// </summary>
        /// <param name="active">If is active.</param>
        /// <param name="update">If has updates.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="hwid">The hwid.</param>
        /// <param name="testMode">if the instalation is for testing.</param>
        /// <param name="batch">The batch.</param>
        /// <param name="authentication_type">The authentication type.</param>
        /// <param name="returnCode">The return code.</param>
        /// <param name="returnMessage">The return message.</param>
        /// <param name="internalVersion">The internal version.</param>
        /// <param name="simip">The simip.</param>
        /// <param name="soft_types">The soft types.</param>
        /// <param name="conf_param">The conf parameters.</param>
        /// <param name="AGXLicense">The grafics license.</param>
        /// <returns></returns>
        public static string buildCheckSimResponse(string active, string update, string serialNumber, string hwid, string testMode, string batch, int authentication_type, int returnCode, string returnMessage, string internalVersion, string simip, string soft_types, string conf_param, string AGXLicense) {
            // This is a single line with no DOWNLOAD element. Apart from that, the element order
            // matches the overload that takes download, and the integer codes are written with
            // their default string form.
            string soapResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><CHECK_SIM_RESPONSE><ACTIVE>" + active + "</ACTIVE><UPDATE>" + update + "</UPDATE><AUTHENTICATION_TYPE>" + authentication_type + "</AUTHENTICATION_TYPE><SIM_INFO><SERIAL_NUMBER>" + serialNumber + "</SERIAL_NUMBER><HWID>" + hwid + "</HWID><SIM_IP>" + simip + "</SIM_IP><TEST_MODE>" + testMode + "</TEST_MODE></SIM_INFO><BATCH>" + batch + "</BATCH><INTERNAL_VERSION>" + internalVersion + "</INTERNAL_VERSION><AGXLicense>" + AGXLicense + "</AGXLicense><RETURN_CODE>" + returnCode.ToString() + "</RETURN_CODE><RETURN_MESSAGE>" + returnMessage + "</RETURN_MESSAGE><SW_TYPES>" + soft_types + "</SW_TYPES><CONFIG_PARAMETER>" + conf_param + "</CONFIG_PARAMETER></CHECK_SIM_RESPONSE>";
            return soapResponse;
        }

        /// <summary>
        /// Builds the check sim message response.
        /// </summary>
        /// <param name="active">If is active.</param>
        /// <param name="update">If has updates.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="hwid">The hwid.</param>
        /// <param name="testMode">if the instalation is for testing.</param>
        /// <param name="batch">The batch.</param>
        /// <param name="authentication_type">The authentication type.</param>
        /// <param name="returnCode">The return code.</param>
        /// <param name="returnMessage">The return message.</param>
        /// <param name="internalVersion">The internal version.</param>
        /// <param name="simip">The simip.</param>
        /// <param name="soft_types">The soft types.</param>
        /// <param name="conf_param">The conf parameters.</param>
        /// <param name="download">The download version.</param>
        /// <param name="AGXLicense">The grafics license.</param>
        /// <returns></returns>
        public static string buildCheckSimResponse(string active, string update, string serialNumber, string hwid, string testMode, string batch, int authentication_type, int returnCode, string returnMessage, string internalVersion, string simip, string soft_types, string conf_param, string download, string AGXLicense) {
            // DOWNLOAD sits directly after UPDATE and ahead of AUTHENTICATION_TYPE. Otherwise the
            // order and nesting follow the overload without it.
            string soapResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<CHECK_SIM_RESPONSE>" +
                "<ACTIVE>" + active + "</ACTIVE>" +
                "<UPDATE>" + update + "</UPDATE>" +
                "<DOWNLOAD>" + download + "</DOWNLOAD>" +
                "<AUTHENTICATION_TYPE>" + authentication_type + "</AUTHENTICATION_TYPE>" +
                "<SIM_INFO>" +
                "<SERIAL_NUMBER>" + serialNumber + "</SERIAL_NUMBER>" +
                "<HWID>" + hwid + "</HWID>" +
                "<SIM_IP>" + simip + "</SIM_IP>" +
                "<TEST_MODE>" + testMode + "</TEST_MODE>" +
                "</SIM_INFO>" +
                "<BATCH>" + batch + "</BATCH>" +
                "<INTERNAL_VERSION>" + internalVersion + "</INTERNAL_VERSION>" +
                "<AGXLicense>" + AGXLicense + "</AGXLicense>" +
                "<RETURN_CODE>" + returnCode.ToString() + "</RETURN_CODE>" +
                "<RETURN_MESSAGE>" + returnMessage + "</RETURN_MESSAGE>" +
                "<SW_TYPES>" + soft_types + "</SW_TYPES>" +
                "<CONFIG_PARAMETER>" + conf_param + "</CONFIG_PARAMETER>" +
                "</CHECK_SIM_RESPONSE>";
            return soapResponse;
        }

        /// <summary>
        /// Builds the check sim message response.
        /// </summary>
        /// <param name="active">If is active.</param>
        /// <param name="update">If has updates.</param>
        /// <param name="svnUrl">The svn simulator URL.</param>
        /// <param name="svnRevision">The svn simulator revision.</param>
        /// <param name="svn_sim_username">The svn simulator username.</param>
        /// <param name="svn_sim_password">The svn simulator password.</param>
        /// <param name="svn_ext_url">The svn simulator extended URL.</param>
        /// <param name="svn_ext_revision">The svn simulator extended revision.</param>
        /// <param name="svn_ext_username">The svn simulator extended username.</param>
        /// <param name="svn_ext_password">The svn simulator extended password.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="hwid">The hwid.</param>
        /// <param name="testMode">if the instalation is for testing.</param>
        /// <param name="batch">The batch.</param>
        /// <param name="authentication_type">The authentication type.</param>
        /// <param name="returnCode">The return code.</param>
        /// <param name="returnMessage">The return message.</param>
        /// <param name="internalVersion">The internal version.</param>
        /// <param name="simip">The simip.</param>
        /// <param name="soft_types">The soft types.</param>
        /// <param name="conf_param">The conf parameters.</param>
        /// <param name="download">The download version.</param>
        /// <param name="close">close.</param>
        /// <param name="mute">mute.</param>
        /// <param name="requires_user_authorization">requires user authorization.</param>
        /// <param name="delete_conflicts">delete conflicts.</param>
        /// <param name="restart_when_ready">restart when ready.</param>
        /// <param name="force_installation">force installation.</param>
        /// <param name="required_version_id">required version id.</param>
        /// <returns></returns>
        public static string buildCheckSimResponse(string active, string update, string svnUrl, string svnRevision, string svn_sim_username, string svn_sim_password, string svn_ext_url, string svn_ext_revision, string svn_ext_username, string svn_ext_password, string serialNumber, string hwid, string testMode, string batch, int authentication_type, int returnCode, string returnMessage, string internalVersion, string simip, string soft_types, string conf_param, string download, string close, string mute, string requires_user_authorization, string delete_conflicts, string restart_when_ready, string force_installation, string required_version_id) {
            // This overload writes no AGXLicense element. It adds the update-control flags and the
            // SVN_SIM and SVN_EXT url, revision, username and password elements ahead of SIM_INFO.
            string soapResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<CHECK_SIM_RESPONSE>" +
                "<ACTIVE>" + active + "</ACTIVE>" +
                "<UPDATE>" + update + "</UPDATE>" +
                "<DOWNLOAD>" + download + "</DOWNLOAD>" +
                "<CLOSE>" + close + "</CLOSE>" +
                "<MUTE>" + mute + "</MUTE>" +
                "<REQUIRES_USER_AUTHORIZATION>" + requires_user_authorization + "</REQUIRES_USER_AUTHORIZATION>" +
                "<RESTART_WHEN_READY>" + restart_when_ready + "</RESTART_WHEN_READY>" +
                "<DELETE_CONFLICTS>" + delete_conflicts + "</DELETE_CONFLICTS>" +
                "<FORCE_INSTALLATION>" + force_installation + "</FORCE_INSTALLATION>";
            // The literal "false" means leave REQUIRED_VERSION_ID out entirely. The comparison is
            // ordinal and case-sensitive, so "False" still emits the element. A null value also
            // emits it, because concatenating null adds nothing, which gives an empty element.
            if (required_version_id != "false") {
                soapResponse += ("<REQUIRED_VERSION_ID>" + required_version_id + "</REQUIRED_VERSION_ID>");
            }
            // When REQUIRED_VERSION_ID is present it falls between FORCE_INSTALLATION and
            // AUTHENTICATION_TYPE. Element order here is fixed by concatenation order, so any new
            // element has to be spliced in at the intended position.
            soapResponse += ("<AUTHENTICATION_TYPE>" + authentication_type + "</AUTHENTICATION_TYPE>" +
                "<SVN_SIM_URL>" + svnUrl + "</SVN_SIM_URL>" +
                "<SVN_SIM_REVISION>" + svnRevision + "</SVN_SIM_REVISION>" +
                "<SVN_SIM_USERNAME>" + svn_sim_username + "</SVN_SIM_USERNAME>" +
                "<SVN_SIM_PASSWORD>" + svn_sim_password + "</SVN_SIM_PASSWORD>" +
                "<SVN_EXT_URL>" + svn_ext_url + "</SVN_EXT_URL>" +
                "<SVN_EXT_REVISION>" + svn_ext_revision + "</SVN_EXT_REVISION>" +
                "<SVN_EXT_USERNAME>" + svn_ext_username + "</SVN_EXT_USERNAME>" +
                "<SVN_EXT_PASSWORD>" + svn_ext_password + "</SVN_EXT_PASSWORD>" +
                "<SIM_INFO>" +
                "<SERIAL_NUMBER>" + serialNumber + "</SERIAL_NUMBER>" +
                "<HWID>" + hwid + "</HWID>" +
                "<SIM_IP>" + simip + "</SIM_IP>" +
                "<TEST_MODE>" + testMode + "</TEST_MODE>" +
                "</SIM_INFO>" +
                "<BATCH>" + batch + "</BATCH>" +
                "<INTERNAL_VERSION>" + internalVersion + "</INTERNAL_VERSION>" +
                "<RETURN_CODE>" + returnCode.ToString() + "</RETURN_CODE>" +
                "<RETURN_MESSAGE>" + returnMessage + "</RETURN_MESSAGE>" +
                "<SW_TYPES>" + soft_types + "</SW_TYPES>" +
                "<CONFIG_PARAMETER>" + conf_param + "</CONFIG_PARAMETER>" +
                "</CHECK_SIM_RESPONSE>");
            return soapResponse;
        }

        /// <summary>
        /// Builds the hardware ID message response.
        /// </summary>
        /// <param name="hwid">The hardware ID.</param>
        /// <param name="res">The response.</param>
        /// <returns></returns>
        public static string buildHWID(string hwid, string res) {
            // Here RETURN_CODE takes the string res as given, whereas the other responses format
            // an int.
            string soapResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                        "<GET_HWID_RESPONSE>" +
                        "<HWID>" + hwid + "</HWID>" +
                        "<RETURN_CODE>" + res + "</RETURN_CODE>" +
                        "</GET_HWID_RESPONSE>";
            return soapResponse;
        }

        /// <summary>
        /// Builds the get serial number message request.
        /// </summary>
        /// <param name="hwid">The hardware ID.</param>
        /// <returns></returns>
        public static string buildGetSerialNumber(string hwid) {
            // Only this builder declares US-ASCII in the XML declaration; the others declare
            // UTF-8. The returned .NET string holds no encoding of its own, so the bytes depend on
            // whatever writes it out.
            string request = "<?xml version=\"1.0\" encoding=\"US-ASCII\"?>" +
                "<SOAP-ENV:Envelope SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                "<SOAP-ENV:Body>" +
                "<ns8801:getSerialNumber xmlns:ns8801=\"http://tempuri.org\">" +
                "<hwid xsi:type=\"xsd:string\">" + hwid + "</hwid></ns8801:getSerialNumber></SOAP-ENV:Body></SOAP-ENV:Envelope>";
            return request;
        }

        /// <summary>
        /// Builds the get serial number message response.
        /// </summary>
        /// <param name="hwid">The hardware ID.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="returnCode">The return code.</param>
        /// <returns></returns>
        public static string buildGetSerialNumberResponse(string hwid, string serialNumber, int returnCode) {
            // SERIAL_NUMBER comes before HWID in this response, the reverse of the argument order.
            string soapResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                       "<GET_SERIAL_NUMBER_RESPONSE>" +
                       "<SERIAL_NUMBER>" + serialNumber + "</SERIAL_NUMBER>" +
                       "<HWID>" + hwid + "</HWID>" +
                       "<RETURN_CODE>" + returnCode.ToString() + "</RETURN_CODE>" +
                       "</GET_SERIAL_NUMBER_RESPONSE>";

            return soapResponse;
        }

        /// <summary>
        /// Builds the check Web Service message.
        /// </summary>
        /// <returns></returns>
        public static string buildCheckWS() {
            // This takes no input and returns the same fixed envelope on every call, including the
            // KEY value.
            string request = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SOAP-ENV:Envelope SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"><SOAP-ENV:Body><ns3715:checkWSSoc xmlns:ns3715=\"http://tempuri.org\"><__numeric_0><KEY xsi:type=\"xsd:string\">0123456789</KEY></__numeric_0></ns3715:checkWSSoc></SOAP-ENV:Body></SOAP-ENV:Envelope>";
            return request;
        }
    }
}
