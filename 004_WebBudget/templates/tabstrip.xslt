<?xml version="1.0" encoding="utf-8"?>
<!-- Закладки отчета (SVod28n.aspx, DOCUMENTS_FNREP): ссылки на весь отчет и на файлы его разделов. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-16"/>
  <xsl:template match="/">
    <html>
      <head><title>Разделы отчета</title></head>
      <body>
        <a href="DOCUMENTS_FNREP.htm">Отчет</a> | <a href="DOCUMENTS_FNREP_1.htm">Раздел 1</a> | <a href="DOCUMENTS_FNREP_2.htm">Раздел 2</a> | <a href="DOCUMENTS_FNREP_3.htm">Раздел 3</a>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
