<?xml version="1.0" encoding="utf-8"?>
<!-- Печатная форма уведомления об уточнении вида и принадлежности платежа (Rep1np18.aspx): строки выбранных документов таблицей. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-16"/>
  <xsl:template match="/">
    <html>
      <head><title>Уведомление об уточнении</title></head>
      <body>
        <p><xsl:value-of select="ds/Table[1]/Dateprop1"/></p>
        <p><xsl:value-of select="ds/Table[1]/Platname1"/><xsl:value-of select="ds/Table[1]/Platname2"/>, ИНН <xsl:value-of select="ds/Table[1]/Platinn1"/><xsl:value-of select="ds/Table[1]/Platinn2"/></p>
        <p><xsl:value-of select="ds/Table[1]/StrUt"/></p>
        <p><xsl:value-of select="ds/Table[1]/StrSum"/></p>
        <table border="1">
          <tr><th>Номер</th><th>Дата</th><th>Плательщик</th><th>ИНН</th><th>Сумма</th></tr>
          <xsl:for-each select="ds/Table">
            <tr><td><xsl:value-of select="number_pd"/></td><td><xsl:value-of select="substring(date_pd, 1, 10)"/></td><td><xsl:value-of select="plat_name"/></td><td><xsl:value-of select="plat_inn"/></td><td><xsl:value-of select="summa_pd"/></td></tr>
          </xsl:for-each>
        </table>
        <p><xsl:value-of select="ds/Table[1]/Dateprop2"/></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
