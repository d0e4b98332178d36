<?xml version="1.0" encoding="utf-8"?>
<!-- Every element of a FatturaPA file, in the order of the file, as nested blocks of name and value. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/">
    <html>
      <head>
        <title>Fattura elettronica</title>
        <style>
          body { font-family: Arial, sans-serif; font-size: 12px; }
          div.e { margin-left: 16px; padding: 1px 0; }
          div.g { border-left: 1px solid #9bb; margin: 4px 0; }
          div.g > span.n { font-weight: bold; color: #246; }
          span.n { color: #555; }
        </style>
      </head>
      <body>
        <h2>Fattura elettronica <xsl:value-of select="/*/@versione"/></h2>
        <xsl:apply-templates select="/*/*"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*[*]">
    <div class="e g">
      <span class="n"><xsl:value-of select="local-name()"/></span>
      <xsl:apply-templates select="*"/>
    </div>
  </xsl:template>

  <xsl:template match="*">
    <div class="e">
      <span class="n"><xsl:value-of select="local-name()"/>: </span>
      <xsl:choose>
        <xsl:when test="local-name() = 'Attachment'">[<xsl:value-of select="string-length(.)"/> caratteri base64]</xsl:when>
        <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
      </xsl:choose>
    </div>
  </xsl:template>
</xsl:stylesheet>
