<?xml version="1.0" encoding="utf-8"?>
<!-- Ricevuta di consegna (SDI, messaggi v1.0): its fields as a table; elements are matched by local name, whatever their namespace. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/">
    <html>
      <head>
        <title>Ricevuta di consegna</title>
        <style>
          body { font-family: Arial, sans-serif; font-size: 13px; }
          table { border-collapse: collapse; }
          th, td { border: 1px solid #bbb; padding: 3px 8px; text-align: left; vertical-align: top; }
          th { background: #eef; }
        </style>
      </head>
      <body>
        <h2>Ricevuta di consegna</h2>
        <table>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'IdentificativoSdI'"/><xsl:with-param name="etichetta" select="'Identificativo SdI'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'NomeFile'"/><xsl:with-param name="etichetta" select="'Nome file'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'Hash'"/><xsl:with-param name="etichetta" select="'Hash'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'DataOraRicezione'"/><xsl:with-param name="etichetta" select="'Data e ora di ricezione'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'DataOraConsegna'"/><xsl:with-param name="etichetta" select="'Data e ora di consegna'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'Destinatario'"/><xsl:with-param name="etichetta" select="'Destinatario'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'RiferimentoArchivio'"/><xsl:with-param name="etichetta" select="'Riferimento archivio'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'MessageId'"/><xsl:with-param name="etichetta" select="'Message Id'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'PecMessageId'"/><xsl:with-param name="etichetta" select="'PEC Message Id'"/></xsl:call-template>
          <xsl:call-template name="campo"><xsl:with-param name="nome" select="'Note'"/><xsl:with-param name="etichetta" select="'Note'"/></xsl:call-template>
        </table>
      </body>
    </html>
  </xsl:template>

  <xsl:template name="campo">
    <xsl:param name="nome"/>
    <xsl:param name="etichetta"/>
    <xsl:for-each select="/*/*[local-name() = $nome]">
      <tr>
        <th><xsl:value-of select="$etichetta"/></th>
        <td>
          <xsl:choose>
            <xsl:when test="starts-with($nome, 'DataOra')"><xsl:value-of select="translate(substring(., 1, 19), 'T', ' ')"/></xsl:when>
            <xsl:when test="*"><xsl:for-each select="*"><xsl:value-of select="."/><xsl:if test="position() != last()"> - </xsl:if></xsl:for-each></xsl:when>
            <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
          </xsl:choose>
        </td>
      </tr>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
