<?xml version="1.0" encoding="utf-8"?>
<!-- Печатная форма платежного поручения (Platezhka.aspx): поля документа таблицей, по строке на поле. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-16"/>
  <xsl:template match="/">
    <html>
      <head><title>Платежное поручение</title></head>
      <body>
        <table border="1">
          <xsl:for-each select="NewDataSet/data/*">
            <tr><td><xsl:value-of select="name()"/></td><td><xsl:value-of select="."/></td></tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
