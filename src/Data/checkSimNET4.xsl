<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/" xmlns:ns1="http://tempuri.org">
  <xsl:output method="xml" encoding="utf-8"/>
  <xsl:template match="/checkSimNET4">
    <SOAP-ENV:Envelope>
      <SOAP-ENV:Body>
        <ns1:checkSimNET4>
          <xsl:copy-of select="*"/>
        </ns1:checkSimNET4>
      </SOAP-ENV:Body>
    </SOAP-ENV:Envelope>
  </xsl:template>
</xsl:stylesheet>
