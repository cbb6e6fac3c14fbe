<?xml version="1.0" encoding="utf-8"?>
<!-- Печатная форма изменения лимитов бюджетных обязательств (izm_lim_bo.aspx): строки выбранных документов таблицей. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-16"/>
  <xsl:template match="/">
    <html>
      <head><title>Изменение лимитов бюджетных обязательств</title></head>
      <body>
        <p><xsl:value-of select="ds/data[1]/Period"/></p>
        <p><xsl:value-of select="ds/data[1]/Org"/></p>
        <p><xsl:value-of select="ds/data[1]/Min"/></p>
        <table border="1">
          <tr><th>Номер</th><th>Дата</th><th>Организация</th><th>КБК</th><th>Сумма</th></tr>
          <xsl:for-each select="ds/data">
            <tr><td><xsl:value-of select="number"/></td><td><xsl:value-of select="substring(date, 1, 10)"/></td><td><xsl:value-of select="corr3_name"/></td><td><xsl:value-of select="kbk"/></td><td><xsl:value-of select="SUMMA3"/></td></tr>
          </xsl:for-each>
          <tr><td colspan="4">Итого</td><td><xsl:value-of select="ds/data[1]/Summa"/></td></tr>
        </table>
        <p><xsl:value-of select="ds/data[1]/Footer" disable-output-escaping="yes"/></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
