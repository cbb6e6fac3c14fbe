<?xml version="1.0" encoding="utf-8"?>
<!-- Печатная форма справки-уведомления об изменении бюджетной росписи (izm_br.aspx): строки выбранных документов таблицей. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-16"/>
  <xsl:template match="/">
    <html>
      <head><title>Справка-уведомление</title></head>
      <body>
        <p><xsl:value-of select="ds/data[1]/Number1"/></p>
        <p><xsl:value-of select="ds/data[1]/Date4"/></p>
        <p><xsl:value-of select="ds/data[1]/Corr3_Name1"/></p>
        <p><xsl:value-of select="ds/data[1]/Source"/></p>
        <p><xsl:value-of select="ds/data[1]/Basis1"/></p>
        <p><xsl:value-of select="ds/data[1]/Note1"/></p>
        <table border="1">
          <tr><th>КБК</th><th>Сумма</th><th>I квартал</th><th>II квартал</th><th>III квартал</th><th>IV квартал</th></tr>
          <xsl:for-each select="ds/data">
            <tr><td><xsl:value-of select="kbk"/></td><td><xsl:value-of select="summa3"/></td><td><xsl:value-of select="kv_1"/></td><td><xsl:value-of select="kv_2"/></td><td><xsl:value-of select="kv_3"/></td><td><xsl:value-of select="kv_4"/></td></tr>
          </xsl:for-each>
          <tr><td>Итого</td><td><xsl:value-of select="ds/data[1]/Summa"/></td><td><xsl:value-of select="ds/data[1]/Skv1"/></td><td><xsl:value-of select="ds/data[1]/Skv2"/></td><td><xsl:value-of select="ds/data[1]/Skv3"/></td><td><xsl:value-of select="ds/data[1]/Skv4"/></td></tr>
        </table>
        <p><xsl:value-of select="ds/data[1]/Footer" disable-output-escaping="yes"/></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
