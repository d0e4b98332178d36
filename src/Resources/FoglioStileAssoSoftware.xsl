<?xml version="1.0" encoding="utf-8"?>
<!-- A FatturaPA file as a readable invoice: sender, recipient, document data, lines, VAT summary, payments and total.
     Elements are matched by local name, whatever their namespace. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:decimal-format name="it" decimal-separator="," grouping-separator="."/>

  <xsl:variable name="h" select="/*/*[local-name() = 'FatturaElettronicaHeader']"/>

  <xsl:template match="/">
    <html>
      <head>
        <title>Fattura elettronica</title>
        <style>
          body { font-family: Arial, sans-serif; font-size: 12px; }
          table { border-collapse: collapse; width: 100%; margin-bottom: 10px; }
          th, td { border: 1px solid #bbb; padding: 3px 6px; text-align: left; vertical-align: top; }
          th { background: #eef; }
          td.n { text-align: right; }
          td.s { width: 50%; }
          .tot { font-size: 15px; font-weight: bold; text-align: right; }
        </style>
      </head>
      <body>
        <table>
          <tr><th>Cedente/prestatore</th><th>Cessionario/committente</th></tr>
          <tr>
            <td class="s"><xsl:call-template name="soggetto"><xsl:with-param name="s" select="$h/*[local-name() = 'CedentePrestatore']"/></xsl:call-template></td>
            <td class="s">
              <xsl:call-template name="soggetto"><xsl:with-param name="s" select="$h/*[local-name() = 'CessionarioCommittente']"/></xsl:call-template>
              <xsl:for-each select="$h/*[local-name() = 'DatiTrasmissione']">
                Codice destinatario: <xsl:value-of select="*[local-name() = 'CodiceDestinatario']"/><br/>
                <xsl:if test="*[local-name() = 'PECDestinatario']">PEC: <xsl:value-of select="*[local-name() = 'PECDestinatario']"/><br/></xsl:if>
              </xsl:for-each>
            </td>
          </tr>
        </table>
        <xsl:apply-templates select="/*/*[local-name() = 'FatturaElettronicaBody']"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template name="soggetto">
    <xsl:param name="s"/>
    <xsl:variable name="d" select="$s/*[local-name() = 'DatiAnagrafici']"/>
    <xsl:variable name="a" select="$d/*[local-name() = 'Anagrafica']"/>
    <xsl:variable name="sede" select="$s/*[local-name() = 'Sede']/*"/>
    <b><xsl:value-of select="$a/*[local-name() = 'Denominazione']"/><xsl:value-of select="$a/*[local-name() = 'Nome']"/>&#160;<xsl:value-of select="$a/*[local-name() = 'Cognome']"/></b><br/>
    <xsl:value-of select="$sede[local-name() = 'Indirizzo']"/>&#160;<xsl:value-of select="$sede[local-name() = 'NumeroCivico']"/><br/>
    <xsl:value-of select="$sede[local-name() = 'CAP']"/>&#160;<xsl:value-of select="$sede[local-name() = 'Comune']"/>
    <xsl:if test="$sede[local-name() = 'Provincia']"> (<xsl:value-of select="$sede[local-name() = 'Provincia']"/>)</xsl:if>&#160;<xsl:value-of select="$sede[local-name() = 'Nazione']"/><br/>
    <xsl:for-each select="$d/*[local-name() = 'IdFiscaleIVA']">Partita IVA: <xsl:value-of select="*[local-name() = 'IdPaese']"/><xsl:value-of select="*[local-name() = 'IdCodice']"/><br/></xsl:for-each>
    <xsl:if test="$d/*[local-name() = 'CodiceFiscale']">Codice fiscale: <xsl:value-of select="$d/*[local-name() = 'CodiceFiscale']"/><br/></xsl:if>
    <xsl:if test="$d/*[local-name() = 'RegimeFiscale']">Regime fiscale: <xsl:value-of select="$d/*[local-name() = 'RegimeFiscale']"/><br/></xsl:if>
    <xsl:for-each select="$s/*[local-name() = 'IscrizioneREA']">REA: <xsl:value-of select="*[local-name() = 'Ufficio']"/>-<xsl:value-of select="*[local-name() = 'NumeroREA']"/><br/></xsl:for-each>
  </xsl:template>

  <xsl:template match="*[local-name() = 'FatturaElettronicaBody']">
    <xsl:variable name="g" select="*[local-name() = 'DatiGenerali']"/>
    <xsl:variable name="doc" select="$g/*[local-name() = 'DatiGeneraliDocumento']"/>
    <h3>Documento <xsl:value-of select="$doc/*[local-name() = 'TipoDocumento']"/> n. <xsl:value-of select="$doc/*[local-name() = 'Numero']"/> del <xsl:call-template name="data"><xsl:with-param name="d" select="$doc/*[local-name() = 'Data']"/></xsl:call-template></h3>
    <table>
      <tr><th>Divisa</th><td><xsl:value-of select="$doc/*[local-name() = 'Divisa']"/></td></tr>
      <xsl:for-each select="$doc/*[local-name() = 'Causale']"><tr><th>Causale</th><td><xsl:value-of select="."/></td></tr></xsl:for-each>
      <xsl:for-each select="$doc/*[local-name() = 'ScontoMaggiorazione']">
        <tr><th><xsl:value-of select="*[local-name() = 'Tipo']"/> sul documento</th><td><xsl:value-of select="*[local-name() = 'Percentuale']"/>% <xsl:value-of select="*[local-name() = 'Importo']"/></td></tr>
      </xsl:for-each>
      <xsl:for-each select="$doc/*[local-name() = 'DatiBollo']"><tr><th>Bollo</th><td><xsl:value-of select="*[local-name() = 'ImportoBollo']"/></td></tr></xsl:for-each>
      <xsl:for-each select="$doc/*[local-name() = 'DatiRitenuta']">
        <tr><th>Ritenuta <xsl:value-of select="*[local-name() = 'TipoRitenuta']"/></th><td><xsl:value-of select="*[local-name() = 'ImportoRitenuta']"/> (<xsl:value-of select="*[local-name() = 'AliquotaRitenuta']"/>%, causale <xsl:value-of select="*[local-name() = 'CausalePagamento']"/>)</td></tr>
      </xsl:for-each>
      <xsl:for-each select="$g/*[local-name() = 'DatiOrdineAcquisto' or local-name() = 'DatiContratto' or local-name() = 'DatiConvenzione' or local-name() = 'DatiRicezione' or local-name() = 'DatiDDT']">
        <tr>
          <th><xsl:value-of select="substring-after(local-name(), 'Dati')"/></th>
          <td>
            <xsl:value-of select="*[local-name() = 'IdDocumento' or local-name() = 'NumeroDDT']"/>
            <xsl:for-each select="*[local-name() = 'Data' or local-name() = 'DataDDT']"> del <xsl:call-template name="data"><xsl:with-param name="d" select="."/></xsl:call-template></xsl:for-each>
            <xsl:for-each select="*[local-name() = 'CodiceCUP' or local-name() = 'CodiceCIG']">, <xsl:value-of select="local-name()"/>&#160;<xsl:value-of select="."/></xsl:for-each>
          </td>
        </tr>
      </xsl:for-each>
    </table>

    <table>
      <tr><th>Nr</th><th>Codice</th><th>Descrizione</th><th>Quantità</th><th>UM</th><th>Prezzo</th><th>Sconto/magg.</th><th>IVA</th><th>Importo</th></tr>
      <xsl:for-each select="*[local-name() = 'DatiBeniServizi']/*[local-name() = 'DettaglioLinee']">
        <tr>
          <td><xsl:value-of select="*[local-name() = 'NumeroLinea']"/></td>
          <td><xsl:value-of select="*[local-name() = 'CodiceArticolo']/*[local-name() = 'CodiceValore']"/></td>
          <td><xsl:value-of select="*[local-name() = 'Descrizione']"/></td>
          <td class="n"><xsl:value-of select="*[local-name() = 'Quantita']"/></td>
          <td><xsl:value-of select="*[local-name() = 'UnitaMisura']"/></td>
          <td class="n"><xsl:call-template name="euro"><xsl:with-param name="v" select="*[local-name() = 'PrezzoUnitario']"/></xsl:call-template></td>
          <td><xsl:for-each select="*[local-name() = 'ScontoMaggiorazione']"><xsl:value-of select="*[local-name() = 'Tipo']"/>&#160;<xsl:value-of select="*[local-name() = 'Percentuale']"/><xsl:if test="*[local-name() = 'Percentuale']">%</xsl:if><xsl:value-of select="*[local-name() = 'Importo']"/><br/></xsl:for-each></td>
          <td class="n"><xsl:value-of select="*[local-name() = 'AliquotaIVA']"/>% <xsl:value-of select="*[local-name() = 'Natura']"/></td>
          <td class="n"><xsl:call-template name="euro"><xsl:with-param name="v" select="*[local-name() = 'PrezzoTotale']"/></xsl:call-template></td>
        </tr>
      </xsl:for-each>
    </table>

    <table>
      <tr><th>Aliquota IVA</th><th>Natura</th><th>Imponibile</th><th>Imposta</th><th>Esigibilità</th><th>Riferimento normativo</th></tr>
      <xsl:for-each select="*[local-name() = 'DatiBeniServizi']/*[local-name() = 'DatiRiepilogo']">
        <tr>
          <td class="n"><xsl:value-of select="*[local-name() = 'AliquotaIVA']"/>%</td>
          <td><xsl:value-of select="*[local-name() = 'Natura']"/></td>
          <td class="n"><xsl:call-template name="euro"><xsl:with-param name="v" select="*[local-name() = 'ImponibileImporto']"/></xsl:call-template></td>
          <td class="n"><xsl:call-template name="euro"><xsl:with-param name="v" select="*[local-name() = 'Imposta']"/></xsl:call-template></td>
          <td><xsl:value-of select="*[local-name() = 'EsigibilitaIVA']"/></td>
          <td><xsl:value-of select="*[local-name() = 'RiferimentoNormativo']"/></td>
        </tr>
      </xsl:for-each>
    </table>

    <xsl:if test="*[local-name() = 'DatiPagamento']">
      <table>
        <tr><th>Condizioni</th><th>Modalità</th><th>Scadenza</th><th>Importo</th><th>Istituto</th><th>IBAN</th></tr>
        <xsl:for-each select="*[local-name() = 'DatiPagamento']/*[local-name() = 'DettaglioPagamento']">
          <tr>
            <td><xsl:value-of select="../*[local-name() = 'CondizioniPagamento']"/></td>
            <td><xsl:value-of select="*[local-name() = 'ModalitaPagamento']"/></td>
            <td><xsl:call-template name="data"><xsl:with-param name="d" select="*[local-name() = 'DataScadenzaPagamento']"/></xsl:call-template></td>
            <td class="n"><xsl:call-template name="euro"><xsl:with-param name="v" select="*[local-name() = 'ImportoPagamento']"/></xsl:call-template></td>
            <td><xsl:value-of select="*[local-name() = 'IstitutoFinanziario']"/></td>
            <td><xsl:value-of select="*[local-name() = 'IBAN']"/></td>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>

    <xsl:for-each select="*[local-name() = 'Allegati']">
      <div>Allegato: <xsl:value-of select="*[local-name() = 'NomeAttachment']"/>&#160;<xsl:value-of select="*[local-name() = 'DescrizioneAttachment']"/></div>
    </xsl:for-each>

    <p class="tot">Totale documento: <xsl:call-template name="euro"><xsl:with-param name="v" select="$doc/*[local-name() = 'ImportoTotaleDocumento']"/></xsl:call-template>&#160;<xsl:value-of select="$doc/*[local-name() = 'Divisa']"/></p>
  </xsl:template>

  <xsl:template name="euro">
    <xsl:param name="v"/>
    <xsl:if test="string($v)"><xsl:value-of select="format-number($v, '#.##0,00', 'it')"/></xsl:if>
  </xsl:template>

  <xsl:template name="data">
    <xsl:param name="d"/>
    <xsl:value-of select="concat(substring($d, 9, 2), '/', substring($d, 6, 2), '/', substring($d, 1, 4))"/>
  </xsl:template>
</xsl:stylesheet>
