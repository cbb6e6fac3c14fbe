<?xml version="1.0" encoding="utf-8"?>
<!-- Печатная форма отчета (SVod28n.aspx, DOCUMENTS_FNREP): шапка (Header) и строки раздела 2 (data). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-16"/>
  <xsl:template match="/">
    <html>
      <head><title>Отчет</title></head>
      <body>
        <p><xsl:value-of select="NewDataSet/Header/name"/></p>
        <p>на <xsl:value-of select="substring(NewDataSet/Header/date_in, 1, 10)"/></p>
        <table border="1">
          <tr><th>Раздел</th><th>Код строки</th><th>Наименование</th><th>Сумма</th></tr>
          <xsl:for-each select="NewDataSet/data[part = 2]">
            <tr><td><xsl:value-of select="part"/></td><td><xsl:value-of select="code"/></td><td><xsl:value-of select="name"/></td><td><xsl:value-of select="summa"/></td></tr>
          </xsl:for-each>
        </table>
        <xsl:for-each select="NewDataSet/Header/*[starts-with(name(), 'Footer')]">
          <p><xsl:value-of select="."/></p>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
