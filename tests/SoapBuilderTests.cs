/*
 * Builds the SIM registration request from this machine's WMI and two peripherals. Checks that
 * each peripheral becomes an item and that perifericos carries the SOAP-encoding arrayType
 * xsd:string[2]. The checkWS request only has to parse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SMKCOM;
using Xunit;

namespace BraveRio.Net.Tests
{
    public class SoapBuilderTests
    {
        [Fact]
        public void registerSim_and_checkWS_requests_are_whole_xml()
        {
            XmlDocument register = new XmlDocument();
            register.LoadXml(SoapBuilder.buildRegisterSim("SN1", 1, 5000, "user", "pass", new WMI(), new List<string> { "volante", "pedales" }));

            Assert.Equal(new[] { "volante", "pedales" }, register.GetElementsByTagName("item").Cast<XmlNode>().Select(n => n.InnerText));
            XmlElement perifericos = (XmlElement)register.GetElementsByTagName("perifericos")[0];
            Assert.Equal("xsd:string[2]", perifericos.GetAttribute("arrayType", "http://schemas.xmlsoap.org/soap/encoding/"));
            // LoadXml throws on malformed XML, so parsing alone is the assertion.
            new XmlDocument().LoadXml(SoapBuilder.buildCheckWS());
        }
    }
}
